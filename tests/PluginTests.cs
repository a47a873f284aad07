/*
 * Runs the plugin end to end: each test builds a World with a ledge drop and an optional config
 * text, advances frames with Run, and reads back the readout's text, its colour and Odin's line.
 * Shown folds that common path into one call and returns a tuple, so one assertion can check text,
 * red tint and message together. Expected strings pin exact rounded numbers, such as 12 m giving
 * about 50 damage, so any change to distance or damage rounding shows up here. xUnit runs the
 * methods of one class one after another, so statics set by one test, such as the Screen size, are
 * never changed mid-run by another.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test a job through Plugin, then the rules the jobs rest on. All in one class: they share the hosts' statics.
public class PluginTests
{
    /// <summary>
    /// The expected two-line readout for the default 12 m ledge: the distance, then the damage
    /// estimate at 80% size.
    /// </summary>
    private const string Ledge12 = "12 m\n<size=80%>~50 dmg</size>";
    /// <summary>
    /// About 5.7 degrees below the horizon (asin of 0.1 over a length of about 1.005), so the
    /// player looks out over the edge instead of down it.
    /// </summary>
    private static readonly Vector3 Level = new Vector3(0f, -0.1f, 1f);

    // The readout half a second after loading at the edge, and Odin's line, each null when not on screen.
    private static (string Text, bool Red, string Line) Shown(float drop, Action<World> setup = null, string config = "")
    {
        using var w = new World(drop, config);
        setup?.Invoke(w);
        w.Run(0.5f);
        // The tuple is built before the using disposes w. With no readout, color.g is null, and
        // the lifted comparison with null gives false, so Red is false rather than throwing.
        return (w.Readout?.text, w.Readout?.color.g < 0.5f, w.Line?.text);
    }

    [Fact]
    public void Load_binds_the_settings_takes_the_file_over_defaults_and_logs()
    {
        using var w = new World(config: "[Readout]\nMinDrop = 6\n");
        // Bind hands back the entry already bound under the same section and key, so this false
        // default is ignored and the value read is the one the plugin bound.
        Assert.True(w.Plugin.Config.Bind("General", "Enabled", false).Value);
        Assert.Equal(6f, w.Plugin.Config.Bind("Readout", "MinDrop", 0f).Value);
        Assert.Contains("Odin's Long Drop 0.1.0 loaded.", w.Log);
    }

    [Fact]
    public void At_a_ledge_looking_down_the_drop_and_damage_show_beside_the_crosshair()
    {
        Assert.Equal((Ledge12, false, null), Shown(12f));
    }

    [Fact]
    public void Falling_counts_the_drop_from_the_peak_to_the_surface_below()
    {
        using var w = new World();
        w.Player.OnGround = false;
        w.Put(0f, 10f, 5f);
        w.Run(0.1f);
        w.Put(0f, 4f, 5f);
        w.Run(0.5f);
        // With the surface 12 m below y 0, as in the default World, counting from the peak gives
        // 10 + 12 = 22 m, not the 4 + 12 = 16 m from where the player is now.
        Assert.Equal("22 m\n<size=80%>~100 dmg</size>", w.Readout.text);
    }

    [Fact]
    public void A_fatal_landing_turns_red_and_Odin_speaks_once_for_that_drop()
    {
        using var w = new World(30f);
        w.Player.Health = 50f;
        w.Run(0.5f);
        // Precision 2 accepts a green of 0.315 up to 0.325; anything under 0.5 is what Shown calls
        // red.
        Assert.Equal(0.32f, w.Readout.color.g, 2);
        Assert.Contains("30 metres", w.Line.text);
        w.Run(5f);
        Assert.Null(w.Line);
    }

    [Fact]
    public void BelowCrosshair_gives_one_line_with_the_health_left_and_Units_feet()
    {
        Assert.Equal("39 ft drop, about 50 damage, 50 health left",
            Shown(12f, config: "[Readout]\nStyle = BelowCrosshair\nUnits = feet\n").Text);
    }

    [Fact]
    public void Text_scale_follows_the_screen_the_game_GUI_scale_and_TextScale()
    {
        Screen.width = 3440;
        Screen.height = 1440;
        GuiScaler.SetLargeGuiScale(1.1f);
        using var w = new World(config: "[Readout]\nTextScale = 1.5\n");
        w.Run(0.5f);
        // 2.2 is 1440 / 1080 = 1.333, times the GUI scale 1.1, times TextScale 1.5, so the factor
        // follows the screen height, not the 3440 width.
        Assert.Equal(2.2f, GameObject.Find("OdinsLongDrop_Canvas").GetComponent<CanvasScaler>().scaleFactor, 3);
    }

    [Fact]
    public void A_menu_the_inventory_the_map_or_death_hide_the_readout_at_once_and_Enabled_off_shows_none()
    {
        foreach (Action<World> busy in new Action<World>[]
                 {
                     _ => Menu.Visible = true, _ => InventoryGui.Visible = true, _ => Minimap.Open = true, w => w.Player.Dead = true
                 })
        {
            using var w = new World();
            w.Run(0.5f);
            busy(w);
            // A lingering readout would still be fading out here.
            w.Run(0.6f);
            Assert.Null(w.Readout);
        }

        Assert.Null(Shown(12f, config: "[General]\nEnabled = false\n").Text);
    }

    [Fact]
    public void DebugLog_says_why_a_ledge_did_or_did_not_count_with_the_profile()
    {
        using var w = new World(config: "[Debug]\nDebugLog = true\n");
        w.Run(0.2f);
        Assert.Contains("standing on Cliff (terrain) at y 0.0", w.Log);
        // The profile shows flat ground out to 1 m and the 12 m fall starting 1.5 m out.
        Assert.Contains("12.0 m down. A ledge. Profile (m out: m down): 0.5: 0.0 1: 0.0 1.5: 12.0", w.Log);
        w.Put(0f, 0f, -10f);
        w.Run(1.1f);
        Assert.Contains("standable ground for 3 m: not at an edge.", w.Log);
    }

    [Fact]
    public void Destroying_the_plugin_takes_its_LongDrop_and_stops_the_readouts()
    {
        Assert.Null(Shown(12f, w => UnityEngine.Object.Destroy(w.Plugin)).Text);
    }

    [Fact]
    public void Damage_follows_the_fall_curve_the_damage_taken_rate_and_status_effects()
    {
        Assert.Equal("4 m\n<size=80%>no dmg</size>", Shown(4f).Text);
        Assert.Equal("25 m\n<size=80%>~100 dmg</size>", Shown(25f).Text);
        Assert.Equal("12 m\n<size=80%>~25 dmg</size>", Shown(12f, _ => Game.m_localDamgeTakenRate = 0.5f).Text);
        Assert.Equal("12 m\n<size=80%>no dmg</size>", Shown(12f, w => w.Player.SEMan.FallDamageFactor = 0f).Text);
        // God mode keeps the full damage estimate but neither turns the readout red nor lets Odin
        // speak, even though 100 damage exceeds the 50 health.
        Assert.Equal(("30 m\n<size=80%>~100 dmg</size>", false, null), Shown(30f, w => (w.Player.Health, w.Player.GodMode) = (50f, true)));
    }

    [Fact]
    public void No_readout_where_there_is_no_ledge_to_fall_from()
    {
        Assert.Null(Shown(12f, w => w.Player.LookDir = Level).Text);
        Assert.Null(Shown(12f, w => w.Box("Wall", "Default", 3f, -0.6f, -0.4f)).Text);
        Assert.Null(Shown(12f, w =>
        {
            // Steps of 0.3 m every 0.5 m: a slope under the 38 degree limit.
            for (int k = 0; k < 20; k++) w.Box("Step", "terrain", -0.3f * (k + 1), 0.5f * k, 0.5f * (k + 1));
        }).Text);
        // Four metres back from the edge there is no ledge within reach of the readout.
        Assert.Null(Shown(12f, w => w.Put(0f, 0f, -4f)).Text);
        Assert.Null(Shown(3f).Text);
        Assert.Null(Shown(12f, config: "[Readout]\nShowAtLedge = false\n").Text);
    }

    [Fact]
    public void Water_ends_a_drop_at_its_surface()
    {
        // The Sea box is made a trigger, yet the expected 7 m shows the drop ends at its top face
        // rather than at the ground 12 m down.
        Assert.Equal("7 m\n<size=80%>~19 dmg</size>", Shown(12f, w => w.Box("Sea", "Water", -7f, 0f, 100f).isTrigger = true).Text);
    }

    [Fact]
    public void A_fall_shows_only_past_MinDrop_and_over_a_surface()
    {
        foreach (float z in new[] { 5f, 500f })
        {
            using var w = new World();
            w.Player.OnGround = false;
            w.Put(0f, 10f, z);
            w.Run(0.1f);
            // At z 5 the player has fallen only 3 m (10 to 7), where the falling test fell 6 m; z
            // 500 is the spot with no surface below.
            w.Put(0f, z > 100f ? 0f : 7f, z);
            w.Run(0.5f);
            Assert.Null(w.Readout);
        }
    }

    [Fact]
    public void Odin_keeps_a_cooldown_across_drops_and_keeps_quiet_with_WarnIfFatal_off()
    {
        using (var w = new World(30f))
        {
            w.Player.Health = 50f;
            w.Run(0.5f);
            Assert.NotNull(w.Line);
            foreach (bool cooled in new[] { false, true })
            {
                w.Put(0f, 0f, -10f);
                // The first return, 5 s later, must stay silent; the second, 6 s after that, must
                // speak again, so the cooldown outlasts leaving the ledge.
                w.Run(cooled ? 6f : 5f);
                w.Put(0f, 0f, -1f);
                w.Run(0.5f);
                Assert.Equal(cooled, w.Line != null);
            }
        }

        var quiet = Shown(30f, w => w.Player.Health = 50f, "[Messages]\nWarnIfFatal = false\n");
        Assert.True(quiet.Red);
        Assert.Null(quiet.Line);
    }

    [Fact]
    public void A_hidden_HUD_fades_the_readout_out_and_back_in()
    {
        using var w = new World();
        w.Run(0.5f);
        Hud.UserHidden = true;
        w.Run(0.5f);
        // Half a second is enough to reach full transparency, and the same again restores full
        // opacity below.
        Assert.Equal(0f, w.Readout.color.a);
        Hud.UserHidden = false;
        w.Run(0.5f);
        Assert.Equal(1f, w.Readout.color.a);
    }

    [Fact]
    public void The_readout_lingers_across_a_short_gap_and_goes_after_a_long_one()
    {
        using var w = new World();
        w.Run(0.5f);
        w.Player.LookDir = Level;
        w.Run(0.25f);
        // A 0.25 s gap leaves the readout fully opaque; the 1 s gap that follows removes it.
        Assert.Equal(1f, w.Readout.color.a);
        w.Run(1f);
        Assert.Null(w.Readout);
    }
}
