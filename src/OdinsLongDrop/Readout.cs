using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OdinsLongDrop;

/// <summary>
/// The drop-damage label, anchored to the middle of the screen. It fades in
/// and out rather than blinking, and turns red when the drop would be fatal.
/// </summary>
internal class Readout : MonoBehaviour
{
    internal const string BesideCrosshair = "BesideCrosshair";
    internal const string BelowCrosshair = "BelowCrosshair";

    /// <summary>
    /// Off the right of the ring by this much.
    /// </summary>
    private const float BesideGap = 20f;
    private const float BesideTextSize = 17f;

    // Drop and damage on two lines, the damage smaller.
    private const string DamageSize = "80%";

    private const float BelowScreenY = 0.4f; // fraction up from the bottom
    private const float BelowTextSize = 16f;

    private const float FadeIn = 0.15f;
    private const float FadeOut = 0.4f;

    /// <summary>
    /// The two places it can sit. Beside the crosshair unless the style
    /// setting asks for below it.
    /// </summary>
    internal static bool Beside => Plugin.Style.Value != BelowCrosshair;

    // One string, drop and damage, swapped in whole.
    public void Show(string drop, string damage, string line, bool fatal)
    {
        // Nothing is shown or faded until the text exists; a failed create leaves the readout
        // silent and retries on the next call.
        if (!EnsureText()) return;

        bool beside = Beside;
        // Layout runs on the first show and again only when the style setting flips between calls,
        // not every frame.
        if (!_laidOut || beside != _beside) Layout(beside);

        // Beside stacks drop over a smaller damage line; below uses the caller's single line as
        // given.
        string text = beside ? $"{drop}\n<size={DamageSize}>{damage}</size>" : line;
        // Assigning only on change avoids a text rebuild each frame while the numbers hold.
        if (_text.text != text) _text.text = text;

        _fatal = fatal;
        _wanted = true;
        _text.gameObject.SetActive(true);
    }

    public void Hide() => _wanted = false;

    private TMP_Text _text;
    private bool _beside;
    private bool _laidOut;
    private bool _wanted;
    private bool _fatal;
    private float _alpha;

    private static readonly Color Safe = new(0.92f, 0.92f, 0.88f); // cool white
    private static readonly Color Fatal = new(1f, 0.32f, 0.26f);   // red - the drop would kill

    private void Update()
    {
        if (_text == null) return;

        float target = _wanted && HudVisible() ? 1f : 0f;
        // Fade in quick, fade out slow.
        float speed = target > _alpha ? 1f / FadeIn : 1f / FadeOut;
        // Fade in covers 0 to 1 in 0.15 s, fade out in 0.4 s; at 60 fps that is about 0.11 and
        // 0.04 per frame.
        _alpha = Mathf.MoveTowards(_alpha, target, speed * Time.deltaTime);

        // While the HUD is hidden but the readout is still wanted, the object stays active at zero
        // alpha so it can fade back in.
        if (_alpha <= 0f && !_wanted)
        {
            _text.gameObject.SetActive(false);
            return;
        }

        Color c = _fatal ? Fatal : Safe;
        // SmoothStep eases the linear alpha, so the ends of a fade change slowly.
        c.a = Mathf.SmoothStep(0f, 1f, _alpha);
        _text.color = c;
    }

    private bool EnsureText()
    {
        if (_text != null) return true;
        _text = HudText.Create("OdinsLongDrop_Readout", transform);
        if (_text == null) return false;
        // Starts transparent so the first show fades in rather than popping.
        _text.color = new Color(Safe.r, Safe.g, Safe.b, 0f);
        return true;
    }

    /// <summary>
    /// Where it sits and how big, for the current style. Run only when the
    /// style changes; `_beside` remembers which layout is applied.
    ///
    /// Beside puts the right edge BesideGap off the middle of the screen,
    /// with the text right-aligned to that edge.
    ///
    /// Below centres it at BelowScreenY up the screen, wrapping.
    /// </summary>
    private void Layout(bool beside)
    {
        RectTransform rt = (RectTransform)_text.transform;

        if (beside)
        {
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(1f, 0.5f);
            rt.sizeDelta = new Vector2(180f, 60f);
            // With the right-edge pivot, the label ends 20 units left of centre, clear of the
            // ring.
            rt.anchoredPosition = new Vector2(-BesideGap, 0f);

            // Two lines in a column off the ring, right-aligned, no wrapping.
            _text.alignment = TextAlignmentOptions.Right;
            _text.textWrappingMode = TextWrappingModes.NoWrap;
            // Negative spacing pulls the smaller damage line up under the drop.
            _text.lineSpacing = -12f;
            _text.fontSize = BesideTextSize;
        }
        else
        {
            // Anchored 40% up from the bottom, so below centre.
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, BelowScreenY);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(700f, 60f);
            rt.anchoredPosition = Vector2.zero;

            _text.alignment = TextAlignmentOptions.Center;
            // Centre-aligned and wrapping, so long lines stay on screen.
            _text.textWrappingMode = TextWrappingModes.Normal;
            _text.lineSpacing = 0;
            _text.fontSize = BelowTextSize;
        }

        _beside = beside;
        _laidOut = true;
    }

    /// <summary>
    /// The readout is a HUD element and should go when the HUD does. Hud.instance
    /// may not exist yet, so it is null-checked.
    /// </summary>
    private static bool HudVisible() =>
        Hud.instance != null && !Hud.IsUserHidden() && Hud.instance.IsVisible();

    private void OnDestroy()
    {
        if (_text != null) Object.Destroy(_text.gameObject);
    }
}
