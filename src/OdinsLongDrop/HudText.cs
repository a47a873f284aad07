using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OdinsLongDrop
{
    // Text in a plain UI canvas, scaled with the game: the current screen height and
    // the game's GUI scale. Shared by the readout and the line.
    internal static class HudText
    {
        /// <summary>
        /// One canvas for every text this add-on makes. It is created lazily under the first owner
        /// passed, and later owners just share it.
        /// </summary>
        private static Canvas _canvas;

        public static TMP_Text Create(string name, Transform owner)
        {
            // Borrow the font the game uses for its own messages, so this text matches
            // and doesn't cost another font load.
            TMP_Text likeTheGameMessages = MessageHud.instance != null ? MessageHud.instance.m_messageCenterText : null;
            // Null until the game's message text and its font exist. Callers keep their text null
            // and try again on their next show.
            if (likeTheGameMessages == null || likeTheGameMessages.font == null || !EnsureCanvas(owner))
            {
                return null;
            }

            var go = new GameObject(name, typeof(RectTransform));
            // False keeps the new object's local layout instead of converting it from world space.
            go.transform.SetParent(_canvas.transform, false);

            TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
            text.font = likeTheGameMessages.font;
            text.fontSharedMaterial = likeTheGameMessages.fontSharedMaterial;
            text.alignment = TextAlignmentOptions.Center;
            text.textWrappingMode = TextWrappingModes.Normal;
            // The text never catches clicks meant for the game's own UI.
            text.raycastTarget = false;
            text.outlineWidth = 0.15f;
            text.outlineColor = new Color32(0, 0, 0, 200);

            var rect = (RectTransform)go.transform;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            return text;
        }

        // The scale, as a multiple of the screen height. One frame behind whenever the
        // game changes its GUI scale, which nobody notices.
        private sealed class Scale : MonoBehaviour
        {
            private const float ReferenceWidth = 1920f;
            private const float ReferenceHeight = 1080f;

            /// <summary>
            /// Null when the game's field can't be read, and Update then uses 1.
            /// </summary>
            private static readonly AccessTools.FieldRef<float> GameGuiScale = TryFindGuiScale();

            internal CanvasScaler Scaler;
            private float _logged = -1f;

            private void Update()
            {
                if (Scaler == null)
                {
                    return;
                }

                float guiScale = GameGuiScale != null ? GameGuiScale() : 1f;
                // A zero or negative scale would shrink the text to nothing, so it falls back to
                // 1.
                if (guiScale <= 0f)
                {
                    guiScale = 1f;
                }

                // The smaller ratio wins. At 3440x1440 that is min(1.79, 1.33) = 1.33, and with a
                // game scale of 1.1 and TextScale 1 it comes to 1.47.
                float factor = Mathf.Min(Screen.width / ReferenceWidth, Screen.height / ReferenceHeight)
                               * guiScale * Plugin.TextScale.Value;
                // Written only on a real change, so the canvas isn't marked for re-layout every
                // frame.
                if (Mathf.Abs(Scaler.scaleFactor - factor) > 0.0001f)
                {
                    Scaler.scaleFactor = factor;
                }

                // _logged starts at -1, so the first frame always logs.
                if (Plugin.DebugLog.Value && Mathf.Abs(_logged - factor) > 0.0001f)
                {
                    _logged = factor;
                    Plugin.Log.LogInfo($"Text scale {factor:0.###}: screen {Screen.width}x{Screen.height}, game GUI scale {guiScale:0.##}, TextScale {Plugin.TextScale.Value:0.##}.");
                }
            }
        }

        private static AccessTools.FieldRef<float> TryFindGuiScale()
        {
            // One place where the game's scale lives, and one way to read it.
            FieldInfo field = AccessTools.Field(typeof(GuiScaler), "m_largeGuiScale");
            if (field == null || field.FieldType != typeof(float) || !field.IsStatic)
            {
                Plugin.Log.LogWarning("Couldn't find the game's GUI scale; text follows the screen size only.");
                return null;
            }

            return AccessTools.StaticFieldRefAccess<float>(field);
        }

        private static bool EnsureCanvas(Transform owner)
        {
            if (_canvas != null)
            {
                return true;
            }

            var go = new GameObject("OdinsLongDrop_Canvas");
            go.transform.SetParent(owner, false);
            _canvas = go.AddComponent<Canvas>();
            _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Drawn above canvases with a lower sorting order.
            _canvas.sortingOrder = 5000;

            var scaler = go.AddComponent<CanvasScaler>();
            // Constant pixel size lets Scale set scaleFactor directly, with no reference
            // resolution in between.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
            go.AddComponent<Scale>().Scaler = scaler;
            Plugin.Log.LogInfo("On-screen text layer created.");
            return true;
        }
    }
}
