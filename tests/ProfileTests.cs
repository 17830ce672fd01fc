/*
 * Drives the game through TestHost against a scripted server to check the player's profile. The
 * tests go from the loader scene through character creation into the camp, then check how local
 * currencies merge the server's gold, dust and silo replies, and how experience crosses level
 * thresholds and pays a sapphire reward. Each test sets a canned reply with SetResponse before the
 * action that sends the request. It then waits with RunUntil or RunFor so replies and frames are
 * processed. Static events and the social profile's sex are restored in finally blocks so later
 * tests in the Engine collection start from the usual state.
 */
using System.Linq;
using SimpleJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Character creation, the currencies following the server, and the level-up reward.
    /// </summary>
    [Collection("Engine")]
    public class ProfileTests
    {
        [Fact]
        public void CreateCharacterChecksTheNameSendsAddCharacterAndOpensCamp()
        {
            // Start gets null here, unlike the other tests, and the profile reply has a null
            // characterSysId; the test then expects the creation scene rather than the camp.
            var server = TestHost.Start(null);
            server.SetResponse("api/profile/android", "{\"unicorn\":\"u1\",\"profileId\":7,\"characterSysId\":null}");
            SceneManager.LoadScene(SceneType.SceneLoader.ToString());
            // This is set before the loader runs and put back to Male in the finally below, even
            // when the wait fails.
            SocialInterface.Instance.playerProfile.sex = UserSex.Female; // a woman's social profile, read when the scene starts
            CreateCharacterScene scene = null;
            // The wait ends only when the scene exists and its name field already holds "Alex", so
            // the scene's start-up has run before anything is asserted.
            try { Assert.True(TestHost.RunUntil(() => (scene = Object.FindObjectOfType<CreateCharacterScene>()) != null && scene.nameField.text == "Alex")); }
            finally { SocialInterface.Instance.playerProfile.sex = UserSex.Male; }
            var dialogs = Object.FindObjectOfType<UIManagerBase>();
            Assert.False(scene.characterManButton.particles.activeSelf || scene.tooltip.gameObject.activeSelf
                || dialogs.blockGamePanel.gameObject.activeSelf || dialogs.updateClientPanel.gameObject.activeSelf); // hidden until needed
            Assert.True(scene.characterWomanButton.particles.activeSelf); // she is picked, her avatar shows
            Assert.Same(SpritesConfig.Instance.characterAvatars.female, scene.photo.photo.overrideSprite);

            // Too short: the hint shows and nothing is sent.
            scene.nameField.text = "A";
            // A one-character name is rejected at once: the tooltip is checked right after the
            // click, with no frames run.
            TestHost.Click(scene.startButton);
            Assert.True(scene.tooltip.gameObject.activeSelf);
            // Frames run for a while so that a request sent late would still be recorded before
            // the empty check.
            TestHost.RunFor(0.2);
            Assert.Empty(TestHost.Requests("/api/character/add"));

            // 403: the name is taken; the controls come back.
            server.SetResponse("api/character/add", "{\"code\":1}", 403);
            scene.nameField.text = "Aria";
            TestHost.Click(scene.startButton);
            // The start button is disabled while the add request is in flight and comes back only
            // after the 403 reply is handled.
            Assert.False(scene.startButton.interactable);
            Assert.True(TestHost.RunUntil(() => scene.nameWarningLabel.gameObject.activeSelf));
            Assert.Equal(I2.Loc.ScriptLocalization.Get("characterNameTaken"), scene.nameWarningLabel.text);
            Assert.True(scene.startButton.interactable);

            // The man this time; the camp opens only once the character's state is loaded, as from the start.
            server.SetResponse("api/character/add", TestHost.StartData["api/character"]);
            TestHost.Click(scene.characterManButton.button);
            Assert.Same(SpritesConfig.Instance.characterAvatars.male, scene.photo.photo.overrideSprite);
            Assert.False(scene.characterWomanButton.particles.activeSelf);
            TestHost.Click(scene.startButton);
            Assert.True(TestHost.RunUntil(() => TestHost.ActiveScene == SceneType.Camp.ToString()));
            // Both add requests are parsed, the failed female attempt first and the male one
            // second.
            var bodies = TestHost.Requests("/api/character/add").Select(r => SimpleJson.SimpleJson.DeserializeObject<JsonObject>(r.Body)).ToList();
            // The field still holds "Aria", yet the profile below takes "Hero" from the server's
            // reply, not the typed name.
            Assert.Equal("Aria", bodies.Last().Get<string>("characterName"));
            // The first body carries FemaleCharacterId and the second 0, once the man's button was
            // pressed.
            Assert.Equal(new[] { AvatarImage.FemaleCharacterId, 0 }, bodies.Select(b => b.Get<int>("characterId")));
            Assert.Equal("Hero", PlayerProfile.Instance.characterInfo.name);
            Assert.Equal(1001, PlayerProfile.Instance.CharacterSysIdInt);
            Assert.Equal(100, PlayerCurrencyManager.Instance.sapphiresAmount);
            Assert.Equal(1, Workshop.Instance.levelInfo.levelNum);
            Assert.Single(PlayerItemsManager.Instance.equipmentItems);
            Assert.Single(PlayerItemsManager.Instance.equipmentRunes);
            Assert.True(PlatformPlugins.Instance.payment.IsLoaded());
            var ui = UIManagerCamp.Instance;
            // The camp HUD fills in over later frames, so the level label is awaited before the
            // bars are read; the gold bar shows the 200 silo gold.
            Assert.True(TestHost.RunUntil(() => ui.characterLevel.text == "1"));
            Assert.Equal(100, ui.characterExpBar.MaxValue);
            Assert.Equal(1000, ui.goldBar.MaxValue);
            Assert.Equal(200, ui.goldBar.Value);
        }

        [Fact]
        public void CurrenciesFollowTheServerSnapshots()
        {
            // The default start data gives 100 sapphires, 30 dust and 200 silo gold.
            var server = TestHost.Start();
            var pcm = PlayerCurrencyManager.Instance;
            Assert.Equal(100, pcm.sapphiresAmount);
            Assert.Equal(30, pcm.Dust);
            Assert.Equal(200, pcm.siloGoldAmount);

            // Gold spent locally after the snapshot stays spent; only the server's change applies.
            var snapshot = pcm.GetGoldSnapshot();
            double mine = pcm.GetGoldMineGoldAmount();
            // Spending all the mine's gold plus 20 takes 20 from the silo, leaving 180.
            pcm.SpendGold(mine + 20);
            var reply = SimpleJson.SimpleJson.DeserializeObject<JsonObject>("{\"goldSiloSnapshot\":{\"goldAmount\":260,\"aboveGold\":15}}");
            pcm.SyncGold(reply, snapshot);
            // The snapshot held 200 and the server reports 260, a change of 60, plus 15 above
            // gold: 180 + 60 + 15 = 255.
            Assert.Equal(200 - 20 + 60 + 15, pcm.siloGoldAmount);
            Assert.Equal(15, pcm.SiloGoldAbove);
            // Above gold spent after the snapshot is not counted again in the base amount.
            snapshot = pcm.GetGoldSnapshot();
            pcm.SpendGold(pcm.GetGoldMineGoldAmount() + 10);
            pcm.SyncGold(SimpleJson.SimpleJson.DeserializeObject<JsonObject>("{\"goldSiloSnapshot\":{\"goldAmount\":240,\"aboveGold\":15}}"), snapshot);
            // The 10 spent comes out of the 15 above gold, so the result is the server's 240 plus
            // the 5 above gold left, 245.
            Assert.Equal(240 + 5, pcm.siloGoldAmount);

            server.SetResponse("api/currency/dust", "{\"dust\":75}");
            server.SetResponse("api/gold-silo/info", "{\"levelCounter\":2,\"upgradeStartTimestamp\":null,\"goldSnapshotAmount\":900,\"aboveGold\":0}");
            // Both reloads are started before waiting, so their requests overlap; each callback
            // flags its own reply.
            bool dust = false, silo = false;
            pcm.ReloadDustInfo(ok => dust = ok);
            pcm.ReloadGoldSiloInfo(ok => silo = ok);
            Assert.True(TestHost.RunUntil(() => dust && silo));
            Assert.Equal(75, pcm.Dust);
            Assert.Equal(900, pcm.siloGoldAmount);
            // A level counter of 2 in the silo reply is asserted to give a capacity of 3000.
            Assert.Equal(3000, pcm.goldSilo.capacity);
        }

        [Fact]
        public void LevelUpShowsThePanelAndClosingItAddsTheSapphireReward()
        {
            TestHost.Start();
            var profile = PlayerProfile.Instance;
            var panel = UIManagerCamp.Instance.levelUpPanel;
            // As in the scene, the dialog starts hidden.
            panel.gameObject.SetActive(false);
            int newLevel = 0, expChanges = 0;
            PlayerProfile.LevelCallback onLevel = l => newLevel = l;
            PlayerProfile.Callback onExp = () => expChanges++;
            PlayerProfile.OnNewLevel += onLevel;
            PlayerProfile.OnExpChaged += onExp;
            try
            {
                // 60 stays below level 1's threshold of 100, so no level event fires.
                profile.AddExperience(60);
                Assert.Equal(1, profile.Level);
                Assert.Equal(0, newLevel);

                // 60 + 70 passes level 1's 100: level 2 with 30 left over.
                profile.AddExperience(70);
                Assert.Equal(2, newLevel);
                Assert.Equal(2, profile.Level);
                Assert.Equal(30, profile.Experience);
                // The experience event fires once for each AddExperience call, including the one
                // that levels up.
                Assert.Equal(2, expChanges);
            }
            finally
            {
                PlayerProfile.OnNewLevel -= onLevel;
                PlayerProfile.OnExpChaged -= onExp;
            }
            Assert.True(panel.gameObject.activeSelf);
            Assert.Equal("2", panel.levelNum.text);
            Assert.Equal("+10", panel.sapphiresReward.text);

            // The close button stays disabled until the level-up clip's end event.
            Assert.False(panel.buttonClose.interactable);
            // the clip's end event, as the animator raises it, makes the close button usable
            TestHost.LevelUpClipEnds(panel);
            TestHost.Click(panel.buttonClose);
            // Closing adds the panel's +10 to the starting 100 sapphires.
            Assert.Equal(110, PlayerCurrencyManager.Instance.sapphiresAmount);
        }

        [Fact]
        public void ExperienceStopsLevellingAtTheLastLevel()
        {
            TestHost.Start();
            var profile = PlayerProfile.Instance;
            // 100 + 200 + 400 + 800 reach level 5, the table's last; the rest stays as experience.
            profile.AddExperience(100 + 200 + 400 + 800 + 5000);
            Assert.Equal(5, profile.Level);
            Assert.Equal(5000, profile.Experience);
            // A building that needs level 6 is out of reach, while level 5 is enough.
            Assert.False(profile.HasLevelForUpgradeBuilding(6));
            Assert.True(profile.HasLevelForUpgradeBuilding(5));
        }
    }
}
