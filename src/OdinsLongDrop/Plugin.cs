/*
 * Binds the mod's settings to static config entries and adds the LongDrop component that uses
 * them. LongDrop, HudText and the readout read these entries, and they read .Value at the moment
 * of use, so a changed setting applies on the next check. Awake sets Log first, then binds every
 * setting, then adds LongDrop, so everything it reads already exists by its first Update.
 * OnDestroy removes that component again.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace OdinsLongDrop
{
    // Briefly names the drop ahead: height, and what landing in it would cost.
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// BepInEx names the plugin's config file after this GUID, so changing it starts a fresh
        /// config file with default values.
        /// </summary>
        public const string Guid = "talvira.valheim.odinslongdrop";
        public const string Name = "Odin's Long Drop";
        public const string Version = BuildInfo.Version;

        /// <summary>
        /// Shared log for every class in the mod. It is null until Awake runs.
        /// </summary>
        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> ShowAtLedge;
        internal static ConfigEntry<bool> ShowWhileFalling;
        internal static ConfigEntry<float> MinDrop;
        internal static ConfigEntry<bool> WarnIfFatal;
        /// <summary>
        /// LongDrop.Height checks for the exact string "feet", and any other value falls back to
        /// metres. The accepted values below must keep that spelling.
        /// </summary>
        internal static ConfigEntry<string> Units;
        internal static ConfigEntry<string> Style;
        internal static ConfigEntry<float> TextScale;
        internal static ConfigEntry<float> SlopeAngle;
        internal static ConfigEntry<float> LookDownAngle;
        internal static ConfigEntry<bool> DebugLog;

        private LongDrop _longDrop;

        private void Awake()
        {
            Log = Logger;

            Enabled = Config.Bind("General", "Enabled", true,
                new ConfigDescription("Master switch."));

            ShowAtLedge = Config.Bind("Readout", "ShowAtLedge", true,
                new ConfigDescription("Show the readout when you stand at an edge and look down over a drop of at least MinDrop."));

            // LongDrop turns this angle into a height threshold across two probes half a metre
            // apart: tan(38°) × 0.5 × 2 ≈ 0.78 m. Ground that falls faster than that over those
            // probes counts as part of a drop.
            SlopeAngle = Config.Bind("Readout", "SlopeAngle", 38f,
                new ConfigDescription("Ground steeper than this, in degrees, counts as part of a drop, 20 to 80. 38 is the game's own limit: anything steeper and you slide down it instead of standing on it. Higher = only steeper slopes and cliffs count.",
                    new AcceptableValueRange<float>(20f, 80f)));

            // Compared with the angle of the look direction below level. A view flatter than this
            // skips the ledge scan entirely.
            LookDownAngle = Config.Bind("Readout", "LookDownAngle", 14f,
                new ConfigDescription("How far below level, in degrees, you have to look for the ledge readout to check the ground ahead, 5 to 60.",
                    new AcceptableValueRange<float>(5f, 60f)));

            ShowWhileFalling = Config.Bind("Readout", "ShowWhileFalling", true,
                new ConfigDescription("Show the readout once you've been falling for at least MinDrop."));

            // Also gates the falling readout, which only appears once the player is this far below
            // the highest point of the jump or fall.
            MinDrop = Config.Bind("Readout", "MinDrop", 4f,
                new ConfigDescription("Smallest drop worth showing, in metres, 1 to 20. The game starts to hurt you above 4; below that the readout just says \"no damage\".",
                    new AcceptableValueRange<float>(1f, 20f)));

            Units = Config.Bind("Readout", "Units", "metres",
                new ConfigDescription("Show heights in metres or feet.",
                    new AcceptableValueList<string>("metres", "feet")));

            Style = Config.Bind("Readout", "Style", Readout.BesideCrosshair,
                new ConfigDescription("Where the readout goes. BesideCrosshair: two short lines just left of the crosshair, the drop and the damage. BelowCrosshair: one line under the crosshair with the drop, the damage and the health you'd have left.",
                    new AcceptableValueList<string>(Readout.BesideCrosshair, Readout.BelowCrosshair)));

            TextScale = Config.Bind("Readout", "TextScale", 1f,
                new ConfigDescription("Size of the readout and Odin's warning line, 0.5 to 2. 1 = sized to match the game's own HUD, which already follows your screen height and the game's GUI scale setting.",
                    new AcceptableValueRange<float>(0.5f, 2f)));

            WarnIfFatal = Config.Bind("Messages", "WarnIfFatal", true,
                new ConfigDescription("When the landing would kill you, Odin says so in one line, once per drop. Off = the readout still turns red, Odin keeps quiet."));

            DebugLog = Config.Bind("Debug", "DebugLog", false,
                new ConfigDescription("Write each readout Odin starts (drop, damage, health), each warning, the text scale, and, at most once a second while you look down, why a ledge did or didn't count (what each probe hit, its layer and the drop) to the BepInEx log."));

            // Added only after every entry is bound, because LongDrop's Update reads them every
            // scan.
            _longDrop = gameObject.AddComponent<LongDrop>();

            Logger.LogInfo($"{Name} {Version} loaded. Odin has done the sums.");
        }

        private void OnDestroy()
        {
            if (_longDrop != null)
            {
                // LongDrop's own OnDestroy then clears its static Instance.
                Object.Destroy(_longDrop);
            }
        }
    }
}
