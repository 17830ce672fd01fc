/*
 * Boots the game against the test server and checks the network layer. That covers the request
 * sequence number in X-Req-Seq, the request signature, resends after 503 replies, sequence
 * rewinds, read-timeout reconnection, restart and update prompts, native platform messages and the
 * idle block. Start returns the server, whose SetResponse changes replies partway through a test,
 * and Requests lists in order what was sent to a path. Tests that change global timeouts,
 * StartData or static event handlers restore them in finally, since the Engine collection shares
 * them.
 */
using System;
using System.Linq;
using BestHTTP;
using UnityEngine;
using Xunit;
using static Tests.TestHost;

namespace Tests
{
    /// <summary>The start, request recovery and native messages, against the server stand-in.</summary>
    [Collection("Engine")]
    public class StartupTests
    {
        const string Dust = "/api/currency/dust";

        /// <summary>
        /// Reads the sequence number header, or null when a request carried none, so a comparison
        /// fails instead of throwing.
        /// </summary>
        static string Seq(GameServer.StubServer.Request r) => r.Headers.TryGetValue("X-Req-Seq", out var s) ? s : null;

        [Fact]
        public void StartReachesCampWithSequencedSignedRequests()
        {
            var server = Start();
            var paths = server.Requests.Select(r => r.Path).ToList();
            Assert.Equal("/api/time", paths[0]);
            var profile = Requests("/api/profile/android")[0];
            var character = Requests("/api/character")[0];
            // The profile request is numbered 0 and the character request 1: numbering starts at
            // the first signed request of the boot.
            Assert.Equal("0", Seq(profile));
            Assert.Equal("1", Seq(character));
            // path + seq + Unicorn (known only after the profile) + key
            Assert.Equal(GameHelper.sha256_hash("/api/profile/android0" + BuildConfig.Instance.GetHmacKey()), profile.Headers["X-Request-Sign"]);
            Assert.Equal(GameHelper.sha256_hash("/api/character1u1" + BuildConfig.Instance.GetHmacKey()), character.Headers["X-Request-Sign"]);
            Assert.Equal("u1", character.Headers["X-Unicorn"]);
            Assert.Equal(BuildConfig.Instance.GetPlatformVersion(), character.Headers["X-Platform-Version"]);
            Assert.Contains(Dust, paths);
            Assert.Contains("/api/master-card/info", paths);
            // server time is the server's
            Assert.InRange((ServerTime.Instance.Now() - GameHelper.ParseDateTime(ServerNow)).TotalSeconds, -1, 30);
            // the camp is not covered by the wait overlay once its requests are answered
            Assert.True(RunUntil(() => !UIManagerCamp.Instance.waitPanel.activeSelf));
        }

        [Fact]
        public void ProfileWithoutCharacterOpensCharacterCreation()
        {
            // A null characterSysId sends the start to the CreateCharacter scene. The profile
            // reply is restored in finally to the value the other tests boot with.
            StartData["api/profile/android"] = "{\"unicorn\":\"u2\",\"profileId\":8,\"characterSysId\":null}";
            try { Start("CreateCharacter"); }
            finally { StartData["api/profile/android"] = "{\"unicorn\":\"u1\",\"profileId\":7,\"characterSysId\":\"1001\"}"; }
            Assert.Empty(Requests("/api/character"));
        }

        [Fact]
        public void BusyReplyIsSentAgainAfterItsDelay()
        {
            var server = Start();
            // Counts the earlier dust requests, so only the ones this test causes are checked.
            var before = Requests(Dust).Count;
            server.SetResponse("api/currency/dust", "{\"code\":936}", 503);
            string got = null;
            NetworkManager.Instance.GetCurrentDust((r, c) => got = r, (r, c) => false);
            Assert.True(RunUntil(() => Requests(Dust).Count == before + 1));
            // Marks when the reply with code 936 came back; the resend must come at least 400 ms
            // later.
            var parkedAt = ServerTime.Instance.Now();
            server.SetResponse("api/currency/dust", "{\"dust\":5}");
            Assert.True(RunUntil(() => got != null, 60)); // the repeat waits on the real clock, not on a reply
            Assert.True((ServerTime.Instance.Now() - parkedAt).TotalMilliseconds >= 400);
            var sent = Requests(Dust).Skip(before).ToList();
            Assert.Equal(2, sent.Count);
            // The resend takes a fresh sequence number, one past the attempt that got the 503.
            Assert.Equal(int.Parse(Seq(sent[0])) + 1, int.Parse(Seq(sent[1])));
        }

        [Fact]
        public void SequenceMismatchRewindsTheSequence()
        {
            var server = Start();
            // A 400 carrying code 611 reaches the error callback. The next request must then reuse
            // the rejected request's sequence number.
            server.SetResponse("api/currency/dust", "{\"code\":611}", 400);
            var handled = false;
            NetworkManager.Instance.GetCurrentDust((r, c) => { }, (r, c) => handled = true);
            Assert.True(RunUntil(() => handled));
            var rejected = Seq(Requests(Dust).Last());
            server.SetResponse("api/currency/dust", "{\"dust\":5}");
            string got = null;
            NetworkManager.Instance.GetCurrentDust((r, c) => got = r, null);
            Assert.True(RunUntil(() => got != null));
            Assert.Equal(rejected, Seq(Requests(Dust).Last()));
        }

        [Fact]
        public void ReadTimeoutPingsAndResendsTheHeldRequest()
        {
            var server = Start();
            var timeout = HTTPManager.RequestTimeout;
            // A 300 ms timeout, restored in finally, makes the reply delayed by 2000 ms count as a
            // read timeout.
            HTTPManager.RequestTimeout = TimeSpan.FromMilliseconds(300);
            try
            {
                var seq = NetworkManager.Instance.requestSeq;
                // The server says it never got the request: its last number is the one before.
                server.SetResponse("api/ping", "{\"xrs\":" + (seq - 1) + "}");
                server.SetResponse("api/currency/dust", "{\"dust\":5}", 200, "X-Stub-Delay: 2000");
                var reconnect = 0;
                // Counts reconnect callbacks. The test expects two of them and a single ping
                // before the held request is resent under the same sequence number.
                NetworkManager.ReconnectCallback onReconnect = inProgress => reconnect++;
                NetworkManager.OnReconnectCallback += onReconnect;
                string got = null;
                NetworkManager.Instance.GetCurrentDust((r, c) => got = r, null);
                // Waits until the dust request with the current number has gone out, then removes
                // the delay so the resend is answered.
                Assert.True(RunUntil(() => Requests(Dust).Count > 0 && Seq(Requests(Dust).Last()) == seq.ToString()));
                server.SetResponse("api/currency/dust", "{\"dust\":5}");
                Assert.True(RunUntil(() => got != null));
                NetworkManager.OnReconnectCallback -= onReconnect;
                Assert.Equal(2, reconnect);
                Assert.Single(Requests("/api/ping"));
                Assert.Equal(new[] { seq.ToString(), seq.ToString() }, Requests(Dust).Skip(Requests(Dust).Count - 2).Select(Seq));
                // The game's time scale must be back at 1 once the resent request is answered.
                Assert.Equal(1f, Time.timeScale);
            }
            finally { HTTPManager.RequestTimeout = timeout; }
        }

        [Fact]
        public void NeedRestartAndNeedUpdateRepliesOpenTheirPanels()
        {
            var server = Start();
            // A reply carrying X-API-Version 1.1.0 opens the update panel with the RestartClient
            // text.
            server.SetResponse("api/currency/dust", "{\"dust\":5}", 200, "X-API-Version: 1.1.0");
            NetworkManager.Instance.GetCurrentDust((r, c) => { }, null);
            var panel = UIManagerCamp.Instance.updateClientPanel;
            Assert.True(RunUntil(() => panel.gameObject.activeSelf && panel.label.text == I2.Loc.ScriptLocalization.Get("RestartClient")));

            // A 400 with code 612 brings up the update alert, which is logged as ShowUpdateAlert.
            server.SetResponse("api/currency/dust", "{\"code\":612}", 400);
            Debug.logged.Clear();
            NetworkManager.Instance.GetCurrentDust((r, c) => { }, null);
            Assert.True(RunUntil(() => Debug.logged.Any(l => l.Contains("ShowUpdateAlert"))));
            Click(panel.button.button); // the restart panel's button
            Assert.Contains("Restart game", Debug.logged);
        }

        [Fact]
        public void NewBalanceAsksForRestartDespiteAnApiPatchChange()
        {
            // The API-version branch overwrote the balance check
            var server = Start();
            var restarts = 0;
            NetworkManager.Callback onRestart = () => restarts++;
            NetworkManager.OnNeedRestart += onRestart;
            try
            {
                // The reply changes only the API patch number, while the balance version is one
                // past the client's resources version. OnNeedRestart must still fire exactly once.
                server.SetResponse("api/currency/dust", "{\"dust\":5}", 200, "X-API-Version: 1.0.1",
                    "X-Balance-Version: " + (NetworkManager.Instance.ResourcesVersionClient + 1));
                var done = false;
                NetworkManager.Instance.GetCurrentDust((r, c) => done = true, null);
                Assert.True(RunUntil(() => done));
                Assert.Equal(1, restarts);
            }
            finally { NetworkManager.OnNeedRestart -= onRestart; }
        }

        [Fact]
        public void ResetDropsAParkedBusyRequest()
        {
            // A request parked by a 503 survived Reset and was sent later
            var server = Start();
            var before = Requests(Dust).Count;
            server.SetResponse("api/currency/dust", "{\"code\":936}", 503);
            NetworkManager.Instance.GetCurrentDust((r, c) => { }, null);
            Assert.True(RunUntil(() => Requests(Dust).Count == before + 1));
            RunFor(0.2); // the reply parks it; the repeat is due 500 ms later
            // Resetting after the request is parked means that, within the following second, no
            // repeat may reach the server.
            NetworkManager.Instance.Reset();
            server.SetResponse("api/currency/dust", "{\"dust\":5}");
            RunFor(1);
            Assert.Equal(before + 1, Requests(Dust).Count);
        }

        [Fact]
        public void RestartGameStartsOver()
        {
            Start();
            // A restart passes through the SceneLoader scene back to Camp, asking for time and the
            // profile again, and the sequence starts over from 0.
            SceneLoader.RestartGame();
            Assert.True(RunUntil(() => ActiveScene == SceneType.SceneLoader.ToString()));
            Assert.True(RunUntil(() => ActiveScene == SceneType.Camp.ToString()));
            Assert.Equal(2, Requests("/api/time").Count);
            Assert.Equal(2, Requests("/api/profile/android").Count);
            Assert.Equal("0", Seq(Requests("/api/profile/android")[1]));
        }

        [Fact]
        public void NativeAfkCheckRestartsOnlyAfterLongAbsence()
        {
            Start();
            var plugins = Singleton<PlatformPlugins>.Instance;
            // An absence of 5 s changes nothing. An absence of 28 s restarts, which shows as a
            // second time request and a return to Camp.
            plugins.ProcessNativeMessage("{\"module\":\"Platform\",\"method\":\"CheckAppAfk\",\"data\":{\"seconds\":5}}");
            RunFor(0.2);
            Assert.Single(Requests("/api/time"));
            plugins.ProcessNativeMessage("{\"module\":\"Platform\",\"method\":\"CheckAppAfk\",\"data\":{\"seconds\":28}}");
            Assert.True(RunUntil(() => Requests("/api/time").Count == 2 && ActiveScene == SceneType.Camp.ToString()));
        }

        [Fact]
        public void NativeAlertResultReachesListenersOrReopensTheUpdatePrompt()
        {
            Start();
            var plugins = Singleton<PlatformPlugins>.Instance;
            NativePlugins.NativeAlertCode? heard = null;
            PlatformPlugins.AlertCallback onAlert = code => heard = code;
            PlatformPlugins.OnAlertCallback += onAlert;
            try
            {
                Debug.logged.Clear();
                // The UpdateGame result reopens the update prompt without calling listeners, while
                // Cancel reaches them as Undefined.
                plugins.ProcessNativeMessage("{\"module\":\"Platform\",\"method\":\"OnAlertResult\",\"data\":{\"code\":\"UpdateGame\"}}");
                Assert.Null(heard);
                Assert.Contains(Debug.logged, l => l.Contains("ShowUpdateAlert"));
                plugins.ProcessNativeMessage("{\"module\":\"Platform\",\"method\":\"OnAlertResult\",\"data\":{\"code\":\"Cancel\"}}");
                Assert.Equal(NativePlugins.NativeAlertCode.Undefined, heard);
            }
            finally { PlatformPlugins.OnAlertCallback -= onAlert; }
        }

        [Fact]
        public void IdlePlayerGetsTheAfkBlock()
        {
            Start();
            var afk = GameConfig.AFKTimerInSeconds;
            // The idle timer is cut to half a second so the block appears within RunUntil's wait,
            // and the old value is restored in finally.
            GameConfig.AFKTimerInSeconds = 0.5f;
            try
            {
                var panel = UIManagerCamp.Instance.blockGamePanel;
                Assert.True(RunUntil(() => panel.gameObject.activeSelf && panel.labelInfo.text == I2.Loc.ScriptLocalization.Get("gameErrorAfk")));
            }
            finally { GameConfig.AFKTimerInSeconds = afk; }
        }

        [Fact]
        public void TimedOutChatPollIsSentAgainWithoutReconnectOrError()
        {
            // A chat long poll that hit its 20 s timeout went to Reconnect (ping, timeScale 0),
            // then failed with a server error that blocked the game
            var server = Start();
            Assert.True(RunUntil(() => HTTPManager.Pending.Count == 0)); // the camp's own requests are answered (the poll would wait behind them)
            // The 30 s delay outlasts the 300 ms timeout set on the poll below, so the first poll
            // times out.
            server.SetResponse("api/chat/poll", "[]", 200, "X-Stub-Delay: 30000");
            var reconnects = 0;
            int? status = null;
            string got = null;
            NetworkManager.ReconnectCallback onReconnect = inProgress => reconnects++;
            NetworkManager.ServerError onError = (data, code, error) => status = code;
            NetworkManager.OnReconnectCallback += onReconnect;
            NetworkManager.OnServerError += onError;
            try
            {
                NetworkManager.Instance.FetchMessagesLP((r, c) => got = r, (r, c) => true);
                // The poll's HTTPRequest is read through reflection right after the call, so its
                // timeout is shortened before any reply can arrive.
                ClansTests.Field<HTTPRequest>(NetworkManager.Instance, "_chatRequest").Timeout = TimeSpan.FromMilliseconds(300); // the poll's own timeout, short
                Assert.True(RunUntil(() => Requests("/api/chat/poll").Count == 1));
                // The first poll has timed out or is about to, so this reply goes to the poll that
                // is sent again.
                server.SetResponse("api/chat/poll", "[1]"); // for the poll sent again
                Assert.True(RunUntil(() => got != null || status != null, 30));
                Assert.Equal("[1]", got);
                // The timed-out poll must be resent quietly: no server error, no reconnect, no
                // ping, and the time scale left at 1.
                Assert.Null(status);
                Assert.Equal(0, reconnects);
                Assert.Empty(Requests("/api/ping"));
                Assert.Equal(1f, Time.timeScale);
            }
            finally
            {
                NetworkManager.OnReconnectCallback -= onReconnect;
                NetworkManager.OnServerError -= onError;
            }
        }

        [Fact]
        public void NewAccountCredentialsAreKeptLocallyAndSentWithTheProfileRequest()
        {
            // Not signed in to the cloud: the platform keeps the credentials in PlayerPrefs.
            StartData["api/profile/android"] = "{\"unicorn\":\"u1\",\"profileId\":7,\"characterSysId\":\"1001\",\"clientId\":\"c1\",\"clientSecret\":\"s 2\"}";
            try { Start(); }
            finally { StartData["api/profile/android"] = "{\"unicorn\":\"u1\",\"profileId\":7,\"characterSysId\":\"1001\"}"; }
            // The first profile request carries no credentials, and the client id from the reply
            // is kept in PlayerPrefs. After the restart, both values go with the profile request,
            // with the secret URL-encoded so "s 2" becomes s%202.
            Assert.Equal("", Requests("/api/profile/android")[0].Query);
            Assert.Equal("c1", PlayerPrefs.GetString("ClientId"));
            SceneLoader.RestartGame();
            Assert.True(RunUntil(() => Requests("/api/profile/android").Count == 2));
            Assert.Equal("?clientId=c1&clientSecret=s%202", Requests("/api/profile/android")[1].Query);
        }
    }
}
