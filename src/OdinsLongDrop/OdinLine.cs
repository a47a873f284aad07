using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OdinsLongDrop
{
    // Odin's one-liner, soft and slightly above the middle, and only ever on bad news:
    // the landing would kill you.
    internal class OdinLine : MonoBehaviour
    {
        private const float ScreenY = 0.72f;      // fraction of screen height: clear of the readout, which sits at the crosshair
        private const float FadeIn = 0.2f;
        private const float Hold = 3.5f;
        private const float FadeOut = 0.8f;
        private const float TextSize = 21f;       // the game's reference height, multiplied by the screen scale

        private static readonly Color Tint = new Color(1f, 0.86f, 0.62f);

        private TMP_Text _text;
        /// <summary>
        /// -1 means no line is showing.
        /// </summary>
        private float _elapsed = -1f;

        public void Show(string line)
        {
            if (!EnsureText())
            {
                return;
            }

            _text.text = line;
            // Showing again mid-line restarts the fade from nothing.
            _elapsed = 0f;
            SetAlpha(0f);
            _text.gameObject.SetActive(true);
        }

        private void Update()
        {
            if (_elapsed < 0f || _text == null)
            {
                return;
            }

            _elapsed += Time.deltaTime;
            // 0.2 + 3.5 + 0.8 = 4.5 s on screen.
            float total = FadeIn + Hold + FadeOut;
            if (_elapsed >= total)
            {
                _elapsed = -1f;
                _text.gameObject.SetActive(false);
                return;
            }

            // The lower of the two ramps: 0.1 s in gives 0.5, and 4.1 s in gives (4.5 − 4.1) / 0.8
            // = 0.5.
            float wanted = Mathf.Min(Mathf.Clamp01(_elapsed / FadeIn), Mathf.Clamp01((total - _elapsed) / FadeOut));

            // The line is narration, not information: while the HUD is hidden it stays hidden.
            if (!HudVisible())
            {
                // The timer keeps running, so a line can expire while the HUD is hidden and never
                // be seen.
                wanted = 0f;
            }

            SetAlpha(Mathf.SmoothStep(0f, 1f, wanted));
        }

        private void SetAlpha(float alpha)
        {
            Color c = Tint;
            c.a = alpha;
            _text.color = c;
        }

        private bool EnsureText()
        {
            if (_text != null)
            {
                return true;
            }

            _text = HudText.Create("OdinsLongDrop_Line", transform);
            // No font yet. _text stays null, so the next Show tries again.
            if (_text == null)
            {
                return false;
            }

            var rect = (RectTransform)_text.transform;
            rect.anchorMin = new Vector2(0.5f, ScreenY);
            rect.anchorMax = new Vector2(0.5f, ScreenY);
            // The box is in canvas units before scaling. Lines wrap at 1400.
            rect.sizeDelta = new Vector2(1400f, 160f);
            _text.fontSize = TextSize;
            return true;
        }

        private static bool HudVisible()
        {
            return Hud.instance != null && !Hud.IsUserHidden() && Hud.instance.IsVisible();
        }

        private void OnDestroy()
        {
            if (_text != null)
            {
                // The text sits under the shared canvas, not under this object, so destroying this
                // component alone would leave it behind.
                Object.Destroy(_text.gameObject);
            }
        }
    }
}
