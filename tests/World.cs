using System;
using System.Collections.Generic;
using System.IO;
using OdinsLongDrop;
using TMPro;
using UnityEngine;

// What the game and the loader lay out for a test: the HUD, a cliff whose top at y 0 ends 1 m ahead of the
// player, who looks 30 degrees down over it, the landing `drop` lower, and Plugin loaded with `config` as its
// file. Disposing it destroys all that and puts the hosts' statics back.
internal sealed class World : IDisposable
{
    private const string ConfigPath = "BepInEx/config/" + Plugin.Guid + ".cfg";
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _log = new StringWriter();
    private readonly List<GameObject> _made = new List<GameObject>();
    private readonly Transform _camera;

    public readonly Player Player;
    public readonly Plugin Plugin;

    public World(float drop = 12f, string config = "")
    {
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText(ConfigPath, config);
        Console.SetOut(_log);
        Make("Hud").AddComponent<Hud>();
        Make("MessageHud").AddComponent<MessageHud>();
        _camera = Make("GameCamera").AddComponent<GameCamera>().transform;
        Player = Make("Player").AddComponent<Player>();
        Player.m_localPlayer = Player;
        Player.LastGroundCollider = Box("Cliff", "terrain", 0f, -50f, 0f);
        Box("Landing", "terrain", -drop, 0f, 100f);
        Player.LookDir = _camera.forward = new Vector3(0f, -0.5f, 0.866f);
        Put(0f, 0f, -1f);
        Plugin = Make("BepInEx_Manager").AddComponent<Plugin>();
    }

    public string Log => _log.ToString();
    public TMP_Text Readout => Text("OdinsLongDrop_Readout");
    public TMP_Text Line => Text("OdinsLongDrop_Line");

    private static TMP_Text Text(string name) => GameObject.Find(name)?.GetComponent<TMP_Text>();

    // A box 100 m deep with its top at `top`, from `fromZ` to `toZ` across the player's path.
    public BoxCollider Box(string name, string layer, float top, float fromZ, float toZ)
    {
        GameObject go = Make(name);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = new Vector3(0f, top - 50f, (fromZ + toZ) / 2f);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(40f, 100f, toZ - fromZ);
        return box;
    }

    public void Put(float x, float y, float z)
    {
        Player.transform.position = new Vector3(x, y, z);
        _camera.position = new Vector3(x, y + 1.8f, z);
    }

    public void Run(float seconds)
    {
        for (int frame = 0; frame < Math.Round(seconds * 60f); frame++) Time.Step(1f / 60f);
    }

    private GameObject Make(string name)
    {
        var go = new GameObject(name);
        _made.Add(go);
        return go;
    }

    public void Dispose()
    {
        _made.ForEach(UnityEngine.Object.Destroy);
        File.Delete(ConfigPath);
        Console.SetOut(_console);
        Menu.Visible = InventoryGui.Visible = Minimap.Open = Hud.UserHidden = false;
        Game.m_localDamgeTakenRate = 1f;
        GuiScaler.SetLargeGuiScale(1f);
        Screen.width = 1920;
        Screen.height = 1080;
    }
}
