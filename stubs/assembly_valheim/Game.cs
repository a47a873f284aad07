// Stand-in for the game (assembly assembly_valheim), not the game: the state the plugin reads, as plain fields
// that the example and the tests set. The one rule it keeps is the character's highest y in the air.
using TMPro;
using UnityEngine;

public class Character : MonoBehaviour
{
    public bool OnGround = true;

    // The highest y reached since the character left the ground; the plugin reads it by name.
    private float m_maxAirAltitude;

    public bool IsOnGround() => OnGround;

    private void Update()
    {
        float y = transform.position.y;
        m_maxAirAltitude = OnGround ? y : System.Math.Max(m_maxAirAltitude, y);
    }
}

public class Player : Character
{
    public static Player m_localPlayer;

    public bool Swimming, Attached, Dead, Teleporting, Cutscene, Intro, DebugFlying, GodMode, GhostMode;
    public float Health = 100f;
    public Vector3 LookDir = new Vector3(0f, 0f, 1f);
    public Collider LastGroundCollider;
    public readonly SEMan SEMan = new SEMan();

    public bool IsSwimming() => Swimming;
    public bool IsAttached() => Attached;
    public bool IsDead() => Dead;
    public bool IsTeleporting() => Teleporting;
    public bool InCutscene() => Cutscene;
    public bool InIntro() => Intro;
    public bool IsDebugFlying() => DebugFlying;
    public bool InGodMode() => GodMode;
    public bool InGhostMode() => GhostMode;
    public Vector3 GetLookDir() => LookDir;
    public float GetHealth() => Health;
    public Collider GetLastGroundCollider() => LastGroundCollider;
    public SEMan GetSEMan() => SEMan;
}

public class SEMan
{
    // Stands in for the status effects that change fall damage.
    public float FallDamageFactor = 1f;

    public void ModifyFallDamage(float baseDamage, ref float damage) => damage *= FallDamageFactor;
}

public static class Game
{
    public static float m_localDamgeTakenRate = 1f;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;
}

public class MessageHud : MonoBehaviour
{
    public static MessageHud instance;
    public TMP_Text m_messageCenterText;

    private void Awake()
    {
        instance = this;
        m_messageCenterText = gameObject.AddComponent<TextMeshProUGUI>();
        m_messageCenterText.font = new TMP_FontAsset();
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public static bool UserHidden;
    public bool Visible = true;

    private void Awake() => instance = this;

    public bool IsVisible() => Visible;

    public static bool IsUserHidden() => UserHidden;
}

public static class GuiScaler
{
    private static float m_largeGuiScale = 1f;

    public static void SetLargeGuiScale(float scale) => m_largeGuiScale = scale;
}

public static class Menu
{
    public static bool Visible;

    public static bool IsVisible() => Visible;
}

public static class InventoryGui
{
    public static bool Visible;

    public static bool IsVisible() => Visible;
}

public static class Minimap
{
    public static bool Open;

    public static bool IsOpen() => Open;
}
