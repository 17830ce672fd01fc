// The example does Unity's part: it registers what each scene holds, loads the boot scene (SceneLoader)
// and steps frames against the game-server stand-in, printing the log and the texts the scene shows.
// Usage: dotnet run --project example -- [serverUrl] [seconds]   (default: BuildConfig's URL, 20 s)
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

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
