// Stand-in for Unity's UI (assembly UnityEngine.UI), not the UI: the canvas scaler's settings, with no layout.
namespace UnityEngine.UI
{
    public sealed class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize }

        public ScaleMode uiScaleMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }
}
