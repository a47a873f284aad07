// The host's part, for trying the plugin on the stand-ins: the game's HUD, a cliff with the player at its edge,
// the loader's GameObject with Plugin on it, then frames while the player walks off, falls and lands.
// dotnet run --project example -- [--drop 12] [--health 100] [--water]
using System;
using System.Globalization;
using OdinsLongDrop;
using TMPro;
using UnityEngine;

const float Frame = 1f / 60f;

float Arg(string name, float fallback) =>
    Array.IndexOf(args, name) is int i and >= 0 ? float.Parse(args[i + 1], CultureInfo.InvariantCulture) : fallback;

float drop = Arg("--drop", 12f);
bool water = Array.IndexOf(args, "--water") >= 0;

new GameObject("Hud").AddComponent<Hud>();
new GameObject("MessageHud").AddComponent<MessageHud>();
Transform camera = new GameObject("GameCamera").AddComponent<GameCamera>().transform;

// The cliff's top is at y 0 up to z 0; beyond it lies the landing, or deep water, `drop` lower.
BoxCollider cliff = Box("Cliff", "terrain", 0f, -50f, 0f);
Box(water ? "Sea" : "Landing", water ? "Water" : "terrain", -drop, 0f, 100f).isTrigger = water;

Player player = new GameObject("Player").AddComponent<Player>();
Player.m_localPlayer = player;
player.Health = Arg("--health", 100f);
player.LastGroundCollider = cliff;
player.transform.position = new Vector3(0f, 0f, -1f);
// Facing the edge 1 m away, looking 30 degrees down, and the camera aimed the same way.
player.LookDir = camera.forward = new Vector3(0f, -0.5f, 0.866f);

new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// Two seconds at the edge, then a walk off it at 4 m/s, the fall under gravity, and a second after landing,
// when the end is set.
float end = float.PositiveInfinity, fallSpeed = 0f;
string screen = null;
while (Time.time < end)
{
    Vector3 p = player.transform.position;
    if (Time.time >= 2f && float.IsPositiveInfinity(end))
    {
        p.z += 4f * Frame;
        float floor = Floor(p);
        if (p.y > floor)
        {
            fallSpeed -= 9.81f * Frame;
            p.y = Math.Max(p.y + fallSpeed * Frame, floor);
        }

        bool down = p.y <= floor;
        if (down && !player.OnGround)
        {
            end = Time.time + 1f;
            player.Swimming = water;
        }

        player.OnGround = down && !player.Swimming;
    }

    player.transform.position = p;
    camera.position = p + Vector3.up * 1.8f;
    Time.Step(Frame);

    string now = $"readout: {Shown("OdinsLongDrop_Readout", "hidden")}  |  Odin: {Shown("OdinsLongDrop_Line", "none")}";
    if (now != screen) Console.WriteLine($"{Time.time,5:0.00} s  {screen = now}");
}

BoxCollider Box(string name, string layer, float top, float fromZ, float toZ)
{
    var go = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
    go.transform.position = new Vector3(0f, top - 50f, (fromZ + toZ) / 2f);
    BoxCollider box = go.AddComponent<BoxCollider>();
    box.size = new Vector3(40f, 100f, toZ - fromZ);
    return box;
}

// The highest ground or water surface under the feet.
float Floor(Vector3 feet) =>
    Physics.Raycast(feet + Vector3.up * 0.1f, Vector3.down, out RaycastHit hit, 1000f, LayerMask.GetMask("terrain", "Water"), QueryTriggerInteraction.Collide)
        ? hit.point.y
        : float.MinValue;

string Shown(string name, string none)
{
    TMP_Text text = GameObject.Find(name)?.GetComponent<TMP_Text>();
    return text == null ? none : $"\"{text.text.Replace("\n", " / ")}\" ({text.color.r:0.00}, {text.color.g:0.00}, {text.color.b:0.00})";
}
