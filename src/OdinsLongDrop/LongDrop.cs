using System.Text;
using HarmonyLib;
using UnityEngine;

namespace OdinsLongDrop
{
    // Watches over the player and shows a readout when the ground runs out, or isn't there at all.
    internal sealed class LongDrop : MonoBehaviour
    {
        private const float ScanInterval = 0.1f;
        private const float RayLift = 0.1f;          // the falling ray starts this far above the feet
        private const float NegligibleDamage = 0.1f; // this much or less counts as no damage

        private enum Kind
        {
            None,
            Ledge,
            Falling
        }

        /// <summary>
        /// Curve worked through: 4 m gives 0, 12 m gives (8 / 16) × 100 = 50, and 20 m or more
        /// gives the full 100.
        /// </summary>
        private const float SafeDrop = 4f;
        private const float FullDamageAfter = 16f;
        private const float FullDamage = 100f;

        private const float ProbeHeight = 0.6f;   // hip height: low enough to have felt the lip, clear of knee-high rocks
        private const float Step = 0.5f;
        private const int SlopeWindow = 2;      // adjacent probes: ±1 m for the test, enough for any real cliff
        private const float LandingRun = 1.5f;  // carry on past the ground you jumped from until the ground below levels off
        private const float MaxLipDistance = 3f;
        private const float MinReach = 6f;
        private const float MaxReach = 60f;
        private const float AimRange = 200f;
        private const int ProfilePoints = 24;   // coarse picture of the line in the log, not the whole line
        private const float LedgeLogEvery = 1f; // why a ledge did or didn't count, at most this often

        private const float MaxRay = 1000f;
        private const float Linger = 0.35f;        // hold the readout this long
        private const float NewDropAfter = 2f;     // this long out of sight and a new drop brings Odin back

        private Readout _readout;
        private OdinLine _line;
        private int _groundMask;
        private int _waterMask;
        private int _blockMask;

        private float _nextScan;
        /// <summary>
        /// Starts far in the past, so the very first drop counts as a new one (more than
        /// NewDropAfter since last seen).
        /// </summary>
        private float _lastSeen = -100f;
        private Kind _showing = Kind.None;
        private bool _showingFatal;
        private bool _warned;
        private float _nextRemarkAt;
        private string _lastRemark;
        private float _nextLedgeLog;
        private readonly StringBuilder _why = new StringBuilder();

        /// <summary>
        /// Highest point the character reached while airborne, read from the game's private field.
        /// </summary>
        private static readonly AccessTools.FieldRef<Character, float> MaxAirAltitude = AccessTools.FieldRefAccess<Character, float>("m_maxAirAltitude");

        // One says what a long fall will cost. The other warns it might be yours.
        private static readonly string[] LedgeLines =
        {
            "{0}. About {1} damage. You have {2}. Odin would take the stairs.",
            "{0} down, {2} health to pay with. The ground charges {1}.",
            "{0}. About {1} damage, and you have {2}. Odin is only mentioning it.",
            "That's {0}. The landing costs about {1}. You have {2}. Odin has done the sums."
        };

        private static readonly string[] FallingLines =
        {
            "{0}. About {1} damage. You have {2}. Too late for the stairs.",
            "About {1} damage on the way, {2} health to meet it. Odin will tell the skalds it was deliberate.",
            "{0}, {1} damage, {2} health. Odin did mention it. Well, he's mentioning it now."
        };

        internal static LongDrop Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            _readout = gameObject.AddComponent<Readout>();
            _line = gameObject.AddComponent<OdinLine>();
            // The block mask lacks "blocker" and "vehicle". The forward line at hip height passes
            // through those, while the downward rays still land on them.
            _groundMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "blocker", "vehicle");
            _waterMask = LayerMask.GetMask("Water");
            _blockMask = LayerMask.GetMask("piece", "Default", "static_solid", "Default_small", "terrain");
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            // Scans at most ten times a second, whatever the frame rate.
            if (Time.time < _nextScan)
            {
                return;
            }

            _nextScan = Time.time + ScanInterval;
            Player player = Player.m_localPlayer;
            if (player == null || !Plugin.Enabled.Value || Busy(player))
            {
                // True hides at once and skips the linger.
                Clear(true);
                return;
            }


            Kind kind = Look(player, out float drop);
            if (kind == Kind.None)
            {
                // Keeping _lastSeen fresh holds a ledge readout up after you step off, until the
                // falling readout takes over.
                if (_showing == Kind.Ledge && !player.IsOnGround() && !player.IsSwimming())
                {
                    _lastSeen = Time.time; // still going down, still going to go down
                }
                Clear(false);
                return;
            }

            Show(player, kind, drop);
        }

        private Kind Look(Player player, out float drop)
        {
            drop = 0f;

            // Attached to something, or swimming: the ground below is irrelevant.
            if (player.IsAttached() || player.IsSwimming())
            {
                return Kind.None;
            }

            Vector3 feet = player.transform.position;
            float min = Plugin.MinDrop.Value;

            if (!player.IsOnGround())
            {
                if (!Plugin.ShowWhileFalling.Value)
                {
                    return Kind.None;
                }

                // Only once there's a surface to drop onto: no false alarm off a ledge you stepped off, and no
                // count-up while the world's still loading you in and the ground under your spawn point isn't there yet.
                float peak = MaxAirAltitude(player);
                // A fall shows only after you've already dropped MinDrop from your peak.
                if (peak - feet.y < min || !SurfaceBelow(feet + Vector3.up * RayLift, out float now))
                {
                    return Kind.None;
                }

                // Measured from the peak, not the feet: a peak at y 50 over ground at y 20 reads
                // 30 m for the whole fall.
                drop = peak - now;
                return Kind.Falling;
            }

            // On the ground, maybe at an edge.
            bool log = Plugin.DebugLog.Value && Time.time >= _nextLedgeLog;
            _why.Length = 0;
            Kind kind = Ledge(player, feet, min, log, out drop);
            if (log && _why.Length > 0)
            {
                // The slot advances only when something was written, so a silent scan doesn't use
                // up the once-a-second log.
                _nextLedgeLog = Time.time + LedgeLogEvery;
                Plugin.Log.LogInfo(_why.ToString());
            }
            return kind;
        }

        // Is there a drop ahead: is the ground falling away in the direction you're looking?
        private Kind Ledge(Player player, Vector3 feet, float min, bool log, out float drop)
        {
            drop = 0f;

            // Looking more or less level and there's nothing to say: most steps are walked down, and most of what's ahead is a slope plus a bit of rock, not a wall.
            Vector3 look = player.GetLookDir();
            // Degrees below level: look.y of -0.5 gives 30. The clamp keeps Asin inside its domain
            // when rounding pushes past ±1.
            float depression = Mathf.Asin(Mathf.Clamp(-look.y, -1f, 1f)) * Mathf.Rad2Deg;
            float needed = Plugin.LookDownAngle.Value;
            if (depression < needed)
            {
                return Kind.None;
            }

            if (!Plugin.ShowAtLedge.Value)
            {
                if (log) _why.Append("Ledge check: looking down, but ShowAtLedge is off in the config.");
                return Kind.None;
            }

            // Where you're looking, flattened; straight down falls back to where you face.
            Vector3 dir = new Vector3(look.x, 0f, look.z);
            if (dir.sqrMagnitude < 0.0001f)
            {
                dir = new Vector3(player.transform.forward.x, 0f, player.transform.forward.z);
            }
            // Facing straight down too leaves no horizontal direction to probe.
            if (dir.sqrMagnitude < 0.0001f)
            {
                return Kind.None;
            }

            dir.Normalize();

            // What counts as ground: the game's own slope limit, by default. Playable ground runs out at that angle;
            // anything steeper is a slide, which reads fine as a drop.
            float slope = Plugin.SlopeAngle.Value;
            // Height allowed across the SlopeWindow probes. At the default 38 degrees: tan 38 ×
            // 0.5 × 2 ≈ 0.78 m over 1 m.
            float slopeOverStep = Mathf.Tan(slope * Mathf.Deg2Rad) * Step * SlopeWindow;
            float reach = Reach(feet, out string aim);

            // One probe per 0.5 m: a reach of 6 gives 12 probes, and 60 gives 120.
            int last = Mathf.CeilToInt(reach / Step);
            if (log)
            {
                _why.Append($"Ledge check, looking {depression:0} deg down (needs {needed:0}), slope limit {slope:0} deg, standing on {Describe(player.GetLastGroundCollider())} at y {feet.y:0.0}, {aim}:");
            }

            // heights[i] is the surface under the probe i × Step out. Index 0 is where you stand.
            var heights = new float[last + 1];
            heights[0] = feet.y;

            Vector3 prev = feet + Vector3.up * ProbeHeight;
            Vector3 probe = prev;
            int lip = -1;  // first probe on the air side of the edge
            int landed = -1; // last probe on the landing below the edge
            int below = 0; // probes in a row down there
            string landingState = null;

            for (int i = 1; i <= last; i++)
            {
                float run = i * Step;
                // next is measured from the fixed start, while prev follows along. Each linecast
                // covers just the latest 0.5 m at hip height.
                Vector3 next = probe + dir * run;

                if (Physics.Linecast(prev, next, out RaycastHit hit, _blockMask, QueryTriggerInteraction.Ignore))
                {
                    // A wall or a rise before any edge means you aren't looking over a drop.
                    if (lip < 0)
                    {
                        if (log) _why.Append($" {run:0.0} m: blocked by {Describe(hit.collider)} before any edge. No ledge.");
                        return Kind.None;
                    }

                    // What's ahead now is already ground, so the drop is whatever it is, out to the wall.
                    landed = i - 1;
                    landingState = $"runs into {Describe(hit.collider)} at {run:0.0} m";
                    break;
                }

                prev = next;
                if (!SurfaceBelow(next, out float dropped, out string what))
                {
                    dropped = heights[i - 1]; // off the loaded world: treat as a step, not a wall
                }

                heights[i] = dropped;

                // Dropped over a real mouthful of air in the last SlopeWindow probes: a step isn't steeper than the slope limit
                // and doesn't trip this, a cliff does.
                int windowStart = Mathf.Max(0, i - SlopeWindow);
                // The limit scales with the probes actually available. At i = 1 only half of the
                // 0.78 m applies.
                bool drops = heights[windowStart] - dropped > slopeOverStep * (i - windowStart) / SlopeWindow;

                if (lip < 0)
                {
                    if (drops)
                    {
                        lip = i;
                    }
                    else if (run > MaxLipDistance)
                    {
                        if (log) _why.Append($" standable ground for {MaxLipDistance:0} m: not at an edge.{Profile(heights, feet.y, i)}");
                        return Kind.None;
                    }
                }
                else if (drops)
                {
                    // Still dropping, so the count of level probes starts over.
                    below = 0;
                }
                else if (++below * Step >= LandingRun)
                {
                    landed = i - below + 1;
                    landingState = $"levels out at {landed * Step:0.0} m on {what}";
                    break;
                }
            }

            if (lip < 0)
            {
                if (log) _why.Append($" no edge within {reach:0} m.{Profile(heights, feet.y, last)}");
                return Kind.None;
            }

            if (landed < 0)
            {
                landed = last;
                landingState = $"still going at {last * Step:0.0} m, so counted to the end of the line";
            }

            // Height of the last probe before the edge. If the edge is the first probe, this is
            // where you stand.
            float top = heights[Mathf.Max(0, lip - 1)];
            drop = top - heights[landed];
            if (log) _why.Append($" edge at {(lip - 1) * Step:0.0} m (y {top:0.0}), {landingState}, y {heights[landed]:0.0}: {drop:0.0} m down");
            if (drop < min)
            {
                if (log) _why.Append($", under MinDrop {min:0.#} m. No readout.{Profile(heights, feet.y, landed)}");
                drop = 0f;
                return Kind.None;
            }

            if (log) _why.Append($". A ledge.{Profile(heights, feet.y, landed)}");
            return Kind.Ledge;
        }

        // How far ahead is worth probing: up to where you're aiming, if you're aiming past the ground ahead.
        private float Reach(Vector3 feet, out string aim)
        {
            GameCamera cam = GameCamera.instance;
            if (cam == null)
            {
                aim = "no camera";
                return MinReach;
            }

            Transform t = cam.transform;
            if (Physics.Raycast(t.position, t.forward, out RaycastHit hit, AimRange, _groundMask, QueryTriggerInteraction.Ignore))
            {
                Vector3 d = hit.point - feet;
                d.y = 0f;
                float distance = d.magnitude;
                aim = $"crosshair on {Describe(hit.collider)} {distance:0.0} m out, {feet.y - hit.point.y:0.0} m down";
                // Aiming 2 m out still probes 6 m. Aiming 100 m out stops at 60.
                return Mathf.Clamp(distance + Step, MinReach, MaxReach);
            }

            aim = "crosshair on nothing";
            // Nothing hit within 200 m, such as the sky, probes the full reach.
            return MaxReach;
        }

        // A coarse picture of the line being checked, so that "why not" is readable without replaying it number by number.
        private static string Profile(float[] heights, float feet, int last)
        {
            if (!Plugin.DebugLog.Value || last < 1)
            {
                return "";
            }

            var s = new StringBuilder(" Profile (m out: m down):");
            // At most about 24 points: 120 probes print every fifth.
            int every = Mathf.Max(1, Mathf.CeilToInt(last / (float)ProfilePoints));
            for (int i = every; i <= last; i += every)
            {
                s.Append($" {i * Step:0.#}: {feet - heights[i]:0.0}");
            }

            return s.ToString();
        }

        private static string Describe(Collider collider)
        {
            if (collider == null)
            {
                return "nothing known";
            }

            string layer = LayerMask.LayerToName(collider.gameObject.layer);
            Transform root = collider.transform.root;
            return root != null && root != collider.transform
                ? $"{collider.name} ({layer}, in {root.name})"
                : $"{collider.name} ({layer})";
        }

        // Returns whether anything passed through the sample. If nothing did, the world isn't loaded there yet.
        private bool SurfaceBelow(Vector3 from, out float height)
        {
            return SurfaceBelow(from, out height, out _);
        }

        // Highest surface below, with what it was when there's a point to it.
        private bool SurfaceBelow(Vector3 from, out float height, out string what)
        {
            // MinValue lets any hit win. With no hit the method returns false and height stays at
            // MinValue, so callers must check the result.
            height = float.MinValue;
            what = null;
            bool any = false;
            if (Physics.Raycast(from, Vector3.down, out RaycastHit g, MaxRay, _groundMask, QueryTriggerInteraction.Ignore))
            {
                height = g.point.y;
                what = Plugin.DebugLog.Value ? Describe(g.collider) : null;
                any = true;
            }

            // Water as ground: standing off a dock over it means the fall ends in the deep, not on nothing.
            if (Physics.Raycast(from, Vector3.down, out RaycastHit w, MaxRay, _waterMask, QueryTriggerInteraction.Collide) && w.point.y > height)
            {
                height = w.point.y;
                what = "water";
                any = true;
            }

            return any;
        }

        // What the game would actually deduct for a fall of this length: the fall-damage curve through ModifyFallDamage
        // (nothing below 4 m, full from 20 m) times the local damage-taken rate.
        private static float Damage(Player player, float drop)
        {
            if (drop <= SafeDrop)
            {
                return 0f;
            }

            float curve = Mathf.Clamp01((drop - SafeDrop) / FullDamageAfter) * FullDamage;
            float dealt = curve;
            // The game's status-effect hook may change dealt. Zero or less means no damage.
            player.GetSEMan().ModifyFallDamage(curve, ref dealt);
            if (dealt <= 0f)
            {
                return 0f;
            }

            dealt *= Game.m_localDamgeTakenRate;
            return dealt > NegligibleDamage ? dealt : 0f;
        }

        private void Show(Player player, Kind kind, float drop)
        {
            float health = player.GetHealth();
            float damage = Damage(player, drop);

            // In god or ghost mode nothing is taken, so only actual lethal damage counts.
            bool fatal = damage > 0f && health - damage <= 0f && !player.InGodMode() && !player.InGhostMode();

            // At least 1, so a small hit never reads "about 0". Health rounds up: 0.3 shows as 1.
            int rounded = Mathf.Max(1, Mathf.RoundToInt(damage));
            int left = Mathf.CeilToInt(health);
            string size = Height(drop, false);
            string message = damage <= 0f
                ? $"{size} drop, no damage"
                : fatal
                    ? $"{size} drop, about {rounded} damage, you have {left}"
                    : $"{size} drop, about {rounded} damage, {Mathf.Max(1, Mathf.CeilToInt(health - damage))} health left";

            string description = damage <= 0f ? "no dmg" : $"~{rounded} dmg";
            _readout.Show(size, description, message, fatal);

            // Checked against the previous _showing, so this must run before _showing is updated
            // below.
            if (_showing == Kind.None && Time.time - _lastSeen > NewDropAfter)
            {
                _warned = false; // you climbed away from a drop that mattered and came back: that's a new drop
            }

            // Logged only when the kind or the fatality changes, not on every scan.
            if (kind != _showing || fatal != _showingFatal)
            {
                Note($"{kind}: {drop:0.0} m, {damage:0.0} damage, {health:0.0} health{(fatal ? ", would kill you" : "")}.");
            }

            _showing = kind;
            _showingFatal = fatal;
            _lastSeen = Time.time;

            if (fatal && !_warned)
            {
                // Set before Warn. If Warn stays quiet because it is switched off or cooling down,
                // this drop still counts as warned.
                _warned = true;
                Warn(kind, Height(drop, true), rounded, left);
            }
        }

        private void Clear(bool now)
        {
            if (_showing == Kind.None)
            {
                return;
            }

            // A brief gap of less than Linger keeps the readout, so it doesn't flicker between
            // scans.
            if (!now && Time.time - _lastSeen < Linger)
            {
                return;
            }

            _readout.Hide();
            _showing = Kind.None;
            _showingFatal = false;
            // _warned deliberately survives the gap, so climbing back to the same edge doesn't set Odin off again.
        }

        // Odin only talks when the landing would kill you, and then only once per drop.
        private void Warn(Kind kind, string height, int damage, int health)
        {
            if (!Plugin.WarnIfFatal.Value)
            {
                return;
            }

            // The cooldown spans drops, so two fatal edges within 10 s get one line.
            if (Time.time < _nextRemarkAt)
            {
                // Said out loud for himself, not Odin's line: this one goes to the log, and only when someone has turned the log on.
                Note("Would kill you, but Odin spoke a moment ago. He's letting the red do the talking.");
                return;
            }

            string[] lines = kind == Kind.Falling ? FallingLines : LedgeLines;
            string line = null;
            // Up to 8 draws to avoid repeating the last line word for word. After that a repeat
            // can stand.
            for (int tries = 0; tries < 8 && (line == null || line == _lastRemark); tries++)
            {
                line = string.Format(lines[Random.Range(0, lines.Length)], Capitalise(height), damage, health);
            }

            _lastRemark = line;
            _nextRemarkAt = Time.time + RemarkCooldown;
            _line.Show(line);
            Note("Odin warned you: \"" + line + "\"");
        }

        // "2 m" on screen, "2 metres" spoken, with feet down the same two paths.
        private static string Height(float metres, bool spoken)
        {
            // Only the exact value "feet" switches units. Anything else is metres.
            bool feet = Plugin.Units.Value == "feet";
            // 4.2 m in feet is 13.78, shown as 14. Never less than 1.
            int n = Mathf.Max(1, Mathf.RoundToInt(feet ? metres * FeetPerMetre : metres));
            if (!spoken)
            {
                return feet ? $"{n} ft" : $"{n} m";
            }

            return feet
                ? $"{n} {(n == 1 ? "foot" : "feet")}"
                : $"{n} metre{(n == 1 ? "" : "s")}";
        }

        private const float RemarkCooldown = 10f;
        private const float FeetPerMetre = 3.28084f;

        private static string Capitalise(string s)
        {
            // An empty string comes back unchanged.
            return s.Length > 0 ? char.ToUpperInvariant(s[0]) + s.Substring(1) : s;
        }

        private static bool Busy(Player player)
        {
            return player.IsDead()
                   || player.IsTeleporting()
                   || player.InCutscene()
                   || player.InIntro()
                   || player.IsDebugFlying()
                   || Menu.IsVisible()
                   || InventoryGui.IsVisible()
                   || Minimap.IsOpen();
        }

        private static void Note(string message)
        {
            if (Plugin.DebugLog.Value)
            {
                Plugin.Log.LogInfo(message);
            }
        }
    }
}
