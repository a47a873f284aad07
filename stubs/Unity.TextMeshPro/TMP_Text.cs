// Stand-in for TextMeshPro (assembly Unity.TextMeshPro), not the text engine: a text's settings, drawn nowhere.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : Object { }

    public enum TextAlignmentOptions { Center, Right }

    public enum TextWrappingModes { NoWrap, Normal }

    /// <summary>
    /// TextMeshPro's TMP_Text is abstract and derives from a UI graphic; this one is a plain
    /// concrete behaviour.
    /// </summary>
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; }
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public Color color { get; set; }
        public float fontSize { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
        public float lineSpacing { get; set; }
        public bool raycastTarget { get; set; }
        public float outlineWidth { get; set; }
        public Color32 outlineColor { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
