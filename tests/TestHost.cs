using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BestHTTP;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests
{
    /// <summary>
    /// Shared test host: a clean engine, the game-server stand-in on a temporary data folder that
    /// holds the start's replies (tests change them with Server.SetResponse), BuildConfig pointed at
    /// it, and the start from the SceneLoader scene.
    /// </summary>
    public static class TestHost
    {
        public const long ServerNow = 1765584000000;
        public static StubServer Server;

        /// <summary>The replies the start needs, by request path.</summary>
        public static readonly Dictionary<string, string> StartData = new Dictionary<string, string>
        {
            ["api/time"] = "{\"timestamp\":" + ServerNow + "}",
            ["api/profile/android"] = "{\"unicorn\":\"u1\",\"profileId\":7,\"characterSysId\":\"1001\"}",
            ["api/character"] = "{\"sysid\":1001,\"characterId\":1,\"characterName\":\"Hero\",\"levelCounter\":1,\"experienceCounter\":0,\"honor\":0,"
                + "\"battleCount\":0,\"numOfWins\":0,\"clanId\":-1,\"creationTimestamp\":" + (ServerNow - 86400000) + ",\"bobSeed\":123,\"runesPowerTs\":null,"
                + "\"kingChestWins\":0,\"kingChestTs\":" + (ServerNow - 86400000) + ",\"dailyChestTs\":" + (ServerNow - 86400000) + ",\"shopPurchases\":{},"
                + "\"activeDeckNum\":0,\"cards\":[{\"cardId\":101,\"cardLevel\":0,\"consumables\":2,\"isInDeck\":[0,1,2]},{\"cardId\":102,\"cardLevel\":0,\"consumables\":2,\"isInDeck\":[0,1,2]}]}",
            ["api/gold-mine/info"] = "{\"levelCounter\":1,\"upgradeStartTimestamp\":null,\"goldSnapshotAmount\":50,\"goldSnapshotTimestamp\":" + (ServerNow - 3600000) + "}",
            ["api/gold-silo/info"] = "{\"levelCounter\":1,\"upgradeStartTimestamp\":null,\"goldSnapshotAmount\":200,\"aboveGold\":0}",
            ["api/currency/dust"] = "{\"dust\":30}",
            ["api/currency/sapphires"] = "{\"sapphires\":100}",
            ["api/master-card/info"] = "{\"levelCounter\":1,\"upgradeStartTimestamp\":null,\"chestsCapacity\":3}",
            ["api/chests/info"] = "{\"cardsChestListing\":[]}",
            ["api/chests/epic/available"] = "{\"now\":" + ServerNow + ",\"reloadingStart\":" + (ServerNow - 86400000) + "}",
            ["api/chests/epic/guaranteed-card"] = "{\"cardId\":107,\"endTimestamp\":" + (ServerNow + 86400000) + "}",
            ["api/workshop/info"] = "{\"levelCounter\":1,\"upgradeStartTimestamp\":null,\"items\":[{\"dbId\":1,\"itemId\":101,\"level\":0,\"slotNum\":0},"
                + "{\"dbId\":2,\"itemId\":102,\"level\":0,\"slotNum\":-1}],\"workshopItem\":null}",
            ["api/runes/list"] = "{\"runes\":[{\"dbId\":11,\"itemId\":1,\"slotNum\":0,\"decayLastSnapshotTs\":0,\"decayLastSnapshotValue\":-1},"
                + "{\"dbId\":12,\"itemId\":2,\"slotNum\":-1,\"decayLastSnapshotTs\":1,\"decayLastSnapshotValue\":-1}]}",
            ["api/runes/slots"] = "{\"openedSlots\":1}",
            ["api/profile/friends"] = "[{\"socialId\":\"101\",\"profileId\":11,\"name\":\"Mira Stone\",\"level\":3,\"honor\":120}]",
            ["api/journal/unseen"] = "{\"unseen\":0}",
            ["api/cards/assortment"] = "{\"assortmentIds\":[103,104,105],\"yourNs\":[0,0,0],\"_auctionEndTs\":" + (ServerNow + 86400000) + "}",
            ["api/live-updates"] = "{}",
            ["api/log/event"] = "{}",
        };

        /// <summary>Resets the engine and the session, starts a fresh server and, if asked, runs the start to scene.</summary>
        public static StubServer Start(string bootTo = "Camp")
        {
            Server?.Stop();
            EngineLoop.Reset();
            HTTPManager.Pending.Clear();
            SceneLoader.ResetSession();
            var dir = Path.Combine(Path.GetTempPath(), "gameserver-" + Guid.NewGuid().ToString("N"));
            Server = new StubServer(dir) { LogToConsole = false };
            foreach (var kv in StartData) Server.SetResponse(kv.Key, kv.Value);
            File.WriteAllText(Path.Combine(dir, "_headers.txt"), "X-API-Version: 1.0.0\nX-Balance-Version: 1\n");
            Server.Start();
            BuildConfig.Instance.SetServerUrl(Server.BaseUrl);
            GameScenes.Register();
            if (bootTo != null)
            {
                SceneManager.LoadScene(SceneType.SceneLoader.ToString());
                if (!RunUntil(() => ActiveScene == bootTo)) throw new Exception("start did not reach " + bootTo + ": " + string.Join("\n", UnityEngine.Debug.logged));
            }
            return Server;
        }

        public static string ActiveScene => SceneManager.GetActiveScene().name;

        /// <summary>
        /// Steps frames until done, for at most the given game seconds (so the 28 s live updates stay out of a
        /// test): about real time while a reply is awaited (replies come from another thread; the chat's long poll,
        /// which the server holds open, aside), else at most 20 times real time (server time follows the real clock).
        /// </summary>
        public static bool RunUntil(Func<bool> done, double seconds = 10)
        {
            var sw = Stopwatch.StartNew();
            for (double t = 0; t < seconds; t += EngineLoop.frameTime)
            {
                EngineLoop.Step();
                if (done()) return true;
                if (HTTPManager.Pending.Exists(r => !r.Uri.AbsolutePath.EndsWith("chat/poll"))) Thread.Sleep(10);
                else if (sw.Elapsed.TotalSeconds * 20 < t) Thread.Sleep(1);
            }
            return false;
        }

        /// <summary>Steps frames for the given game seconds.</summary>
        public static void RunFor(double seconds) => RunUntil(() => false, seconds);

        public static List<StubServer.Request> Requests(string path) => Server.Requests.FindAll(r => r.Path == path);

        /// <summary>Taps the button at the path under the object (a layout names a panel's own buttons after their handlers).</summary>
        public static void Tap(Component parent, string path, bool cheat = false) => Click(parent.transform.Find(path).gameObject, cheat);

        /// <summary>
        /// Taps the object's button as a player would: only a shown, interactable one (cheat: the cheats' controls,
        /// which the first commit hides, are tapped as they are).
        /// </summary>
        public static void Click(GameObject control, bool cheat = false)
        {
            var button = control.GetComponent<UnityEngine.UI.Button>();
            if (!cheat) Xunit.Assert.True(button.interactable && button.isActiveAndEnabled, control.name + " is hidden or not interactable");
            button.onClick.Invoke();
        }

        public static void Click(Component control, bool cheat = false) => Click(control.gameObject, cheat);

        /// <summary>Taps the camp HUD's button of that name.</summary>
        public static void TapHud(string name) => Tap(UIManagerCamp.Instance, name);

        /// <summary>An inventory slot dragged onto the target slot as a finger does it: pressed, then the drag ends over the target.</summary>
        public static void Drop(InventorySlotControl slot, InventorySlotControl target)
        {
            slot.OnPointerDown(null);
            var p = target.rectTransform.position;
            slot.OnEndDrag(new UnityEngine.EventSystems.PointerEventData(null) { position = new Vector2(p.x, p.y) });
        }

        /// <summary>The battle's end-turn button (shown in the tutorial only), tapped.</summary>
        public static void EndTurn() => Click(UnityEngine.Object.FindObjectOfType<GameController>().tutorialButton);

        /// <summary>The level-up clip's end event (OnAnimationEnd), raised on the panel by its name as the animator raises it.</summary>
        public static void LevelUpClipEnds(LevelUpPanel panel) =>
            typeof(LevelUpPanel).GetMethod("OnAnimationEnd", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(panel, null);

        /// <summary>A hand card pressed and released, as the event system delivers the pointer to it.</summary>
        public static void Press(GameController gc, int index) => gc.playerCards[index].GetComponent<UnityEngine.EventSystems.IPointerDownHandler>().OnPointerDown(null);
        public static void Release(GameController gc, int index) => gc.playerCards[index].GetComponent<UnityEngine.EventSystems.IPointerUpHandler>().OnPointerUp(null);
    }
}
