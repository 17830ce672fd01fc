// The example does Unity's part: it registers the project's scenes (GameScenes), loads the boot scene (SceneLoader)
// and steps frames against the game-server stand-in, printing the log and the texts the scene shows.
// Usage: dotnet run --project example -- [serverUrl] [seconds]   (default: BuildConfig's URL, 20 s)
//        dotnet run --project example -- tool [unit [weapon [armour [x y]]]]
// "tool" opens the equipment positions tool's scene as the editor does, the working folder standing for the Unity project
// root: it picks the unit and spawns it, picks the weapon and the armour (each the first option if not given), moves the
// weapon to x, y as a drag in the editor would, and dumps Assets/ResourcesLocal/config_equipment.json (a folder with
// none starts from the game's config_equipment.json).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// An unknown name or a number that does not parse ends the tool with its message.
if (args.Length > 0 && args[0] == "tool")
    try { return EquipmentTool(args.Skip(1).ToArray()); }
    catch (Exception e) when (e is ArgumentException || e is FormatException) { Console.Error.WriteLine(e.Message); return 1; }
if (args.Length > 0) BuildConfig.Instance.SetServerUrl(args[0]);
var seconds = args.Length > 1 ? double.Parse(args[1]) : 20;
Console.WriteLine("Server: " + BuildConfig.Instance.GetServerUrl());

GameScenes.Register();
SceneManager.LoadScene(SceneType.SceneLoader.ToString());

// Replies come from other threads, so frames are stepped in real time until a scene past the boot is up.
var clock = Stopwatch.StartNew();
var scene = SceneType.SceneLoader.ToString();
while (clock.Elapsed.TotalSeconds < seconds && scene == SceneType.SceneLoader.ToString())
{
    EngineLoop.Step();
    scene = SceneManager.GetActiveScene().name;
    Thread.Sleep(5);
}
// The scene's own start (its requests) settles.
for (clock.Restart(); clock.Elapsed.TotalSeconds < 2; Thread.Sleep(5)) EngineLoop.Step();

Console.WriteLine("Scene: " + scene);
foreach (var text in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>().Where(t => t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text)))
    Console.WriteLine("  " + text.name + ": " + text.text.Replace("\n", " / "));
foreach (var text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text)))
    Console.WriteLine("  " + text.name + ": " + text.text.Replace("\n", " / "));
return scene == SceneType.SceneLoader.ToString() ? 1 : 0;

// The editor's part for the equipment positions tool: its scene, then a user's picks, Spawn, the weapon's drag and Dump.
int EquipmentTool(string[] picks)
{
    var config = GameConfig.LocalEquipmentConfigPath;
    if (!File.Exists(config))
    {
        Directory.CreateDirectory(Path.GetDirectoryName(config));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "config_equipment.json"), config);
    }
    GameScenes.Register();
    SceneManager.LoadScene("EquipmentTool");
    EngineLoop.Step();
    var tool = UnityEngine.Object.FindObjectOfType<Tools.EquipmentParser>();
    Pick(tool.charactersList, picks, 0);
    tool.SpawnUnit();
    EngineLoop.Step();
    var unit = UnityEngine.Object.FindObjectOfType<UnitViewSpine>();
    Show("Spawned", unit);
    Pick(tool.weaponsList, picks, 1);
    Pick(tool.armorsList, picks, 2);
    Show("Picked", unit);
    if (picks.Length > 4)
    {
        unit.spriteWeapon.transform.localPosition = new Vector3(float.Parse(picks[3], CultureInfo.InvariantCulture), float.Parse(picks[4], CultureInfo.InvariantCulture), 0f);
        Show("Moved", unit);
    }
    tool.DumpPositions();
    EngineLoop.Step(60); // the status fades in and out
    Console.WriteLine("Dump: " + tool.statusLabel.text + " -> " + Path.GetFullPath(config));
    var key = tool.weaponsList.captionText.text + "_" + unit.PrefabName;
    Console.WriteLine("  " + key + ": " + SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(File.ReadAllText(config))[key]);
    return tool.statusLabel.text == "config updated" ? 0 : 1;
}

// A pick in the dropdown by its caption.
void Pick(Dropdown list, string[] picks, int i)
{
    if (i >= picks.Length) return;
    int option = list.options.FindIndex(o => o.text == picks[i]);
    if (option < 0) throw new ArgumentException(picks[i] + " is not one of: " + string.Join(", ", list.options.Select(o => o.text)));
    list.value = option;
}

void Show(string what, UnitViewSpine unit)
{
    var weapon = unit.spriteWeapon.transform.localPosition;
    Console.WriteLine(what + ": " + unit.PrefabName + ", skin " + unit.GetComponent<Spine.Unity.SkeletonAnimation>().skeleton.Skin + ", weapon "
        + unit.spriteWeapon.sprite.name + " at " + weapon.x.ToString(CultureInfo.InvariantCulture) + ", " + weapon.y.ToString(CultureInfo.InvariantCulture)
        + ", shield " + unit.spriteShield.sprite.name);
}
