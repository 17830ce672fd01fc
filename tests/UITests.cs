/*
 * Exercises the camp scene's interface end to end. Each test boots the game against a stub server
 * with a one-card character, then drives HUD buttons and panels through the shared TestHost
 * helpers. It checks widget state, dialog counters, stored preferences and the requests sent.
 * Static BasePanel events, the screen lock count, PlayerPrefs and the StartData table outlive a
 * single test, so tests that change them restore them in a finally block or drain them first.
 * Tweens, scene restarts and network replies are awaited by pumping frames with RunUntil or
 * RunFor, never assumed to finish at once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.TestHost;

namespace Tests
{
    /// <summary>
    /// Dialogs through BasePanel and the camp's UIManagerBase (events, dialog count, InitDialog
    /// once, alerts, screen lock), the options panel, the server-error block; tabs, bars and buttons.
    /// </summary>
    [Collection("Engine")]
    public class UITests
    {
        /// <summary>
        /// Expression-bodied, so it is evaluated on every access and after a scene restart returns
        /// whatever Instance then holds.
        /// </summary>
        static UIManagerCamp Camp => UIManagerCamp.Instance;

        /// <summary>Starts at the camp with the tutorial off.</summary>
        static GameServer.StubServer Boot()
        {
            // Cuts the stored character JSON at its "cards" key and appends a single card in decks
            // 0, 1 and 2, closing the object, so every test starts with the same deck. The key
            // must be present, since IndexOf returning -1 would make Substring throw, and
            // everything after it is dropped.
            GameConfig.IsTutorialEnabled = false;
            string character = StartData["api/character"];
            int at = character.IndexOf("\"cards\":");
            StartData["api/character"] = character.Substring(0, at) + "\"cards\":[{\"cardId\":101,\"cardLevel\":0,\"consumables\":1,\"isInDeck\":[0,1,2]}]}";
            // The finally puts the original string back even if booting throws, so later tests see
            // the untouched StartData.
            try { ItemsTests.Start(); return Server; }
            finally { StartData["api/character"] = character; }
        }

        [Fact]
        public void CampStartsWithTheHudFromTheProfile()
        {
            Boot();
            // The level label is waited for rather than read at once, so the later assertions run
            // against a filled HUD; the bars are compared with live currency and profile values
            // instead of literals.
            Assert.True(RunUntil(() => Camp.characterLevel.text == "1"));
            Assert.Equal("Hero", Camp.playerName.text);
            Assert.Equal("0", Camp.playerRating.text);
            Assert.Equal("100", Camp.sapphiresLabel.text);
            Assert.Equal(PlayerCurrencyManager.Instance.siloGoldAmount, Camp.goldBar.Value);
            Assert.Equal(PlayerCurrencyManager.Instance.goldSilo.capacity, Camp.goldBar.MaxValue);
            Assert.Equal(PlayerProfile.Instance.Experience, Camp.characterExpBar.Value);
        }

        [Fact]
        public void DialogShowsAndHidesWithItsEventsAndInitDialogRunsOnce()
        {
            Boot();
            var panel = Camp.shopPanel;
            var events = new List<string>();
            // The handlers are kept in variables so the finally block can unsubscribe exactly
            // these delegates from the static events, which would otherwise fire into later tests.
            BasePanel.DialogCallback onShow = d => events.Add("show " + d.name), onHide = d => events.Add("hide " + d.name);
            BasePanel.OnDialogShow += onShow;
            BasePanel.OnDialogHide += onHide;
            try
            {
                TapHud("shopButton");
                Assert.True(panel.gameObject.activeSelf);
                int tabs = panel.activeTabs.childCount;
                Assert.NotEqual(0, tabs); // InitDialog made the tabs
                Assert.Equal(1, Camp.shownDialogCount);
                // Single requires exactly one AudioSource under the panel, inactive ones included,
                // and the open sound must be the only clip it played.
                var audio = panel.GetComponentsInChildren<AudioSource>(true).Single();
                Assert.Equal(new[] { SoundsConfig.Instance.uiOpenDialog }, audio.oneShots);

                Tap(panel, "Hide");
                Assert.False(panel.gameObject.activeSelf);
                Assert.Equal(0, Camp.shownDialogCount);
                panel.Hide(); // not shown: nothing happens

                TapHud("shopButton");
                Assert.Equal(tabs, panel.activeTabs.childCount); // InitDialog did not run again
                // Two shows and one hide, so the Hide call on an already hidden panel raised no
                // event.
                Assert.Equal(new[] { "show " + panel.name, "hide " + panel.name, "show " + panel.name }, events);
            }
            finally
            {
                BasePanel.OnDialogShow -= onShow;
                BasePanel.OnDialogHide -= onHide;
            }
        }

        [Fact]
        public void AlertCalledWithOneArgumentShowsOkOnlyAndButtonsRunTheirCallbacks()
        {
            Boot();
            var alert = Camp.alertPanel;
            // The one-argument overload gives an alert with the cancel button hidden.
            UIManagerCamp.ShowAlert("first");
            Assert.True(alert.gameObject.activeSelf);
            Assert.Equal("first", alert.label.text);
            Assert.False(alert.buttonCancel.activeSelf);
            Tap(alert, "OnButtonOk");
            Assert.False(alert.gameObject.activeSelf);

            int ok = 0, cancel = 0;
            // With OkCancel both buttons show; tapping cancel must run only the cancel callback,
            // once, and leave no dialog counted.
            UIManagerCamp.ShowAlert("sure?", () => ok++, () => cancel++, ButtonsType.OkCancel);
            Assert.True(alert.buttonCancel.activeSelf);
            Click(alert.buttonCancel);
            Assert.Equal((0, 1), (ok, cancel));
            Assert.Equal(0, Camp.shownDialogCount);
        }

        [Fact]
        public void HideAllDialogsHidesEveryShownDialogAndTheScreenLockIsCounted()
        {
            Boot();
            // The AFK block and the alert each count as a shown dialog, giving 2.
            Camp.blockGamePanel.ShowAFK();
            UIManagerCamp.ShowAlert("text");
            Assert.Equal(2, Camp.shownDialogCount);
            Camp.HideAllDialogs();
            Assert.Equal(0, Camp.shownDialogCount);
            Assert.False(Camp.alertPanel.gameObject.activeSelf || Camp.blockGamePanel.gameObject.activeSelf);

            // The true argument includes inactive descendants, so the panel is found while hidden;
            // First throws if no object has that name.
            var lockPanel = Camp.GetComponentsInChildren<Transform>(true).First(t => t.name == "screenLockPanel").gameObject;
            // the count is the process's: locks left by earlier tests (tweens cut short by the engine reset) go first
            while (lockPanel.activeSelf)
                UIManagerBase.LockScreen(false);
            // Traced: two locks make the count 2, one release leaves 1 and the panel still shown,
            // the second makes 0 and hides it. The extra release keeps 0, so the next lock shows
            // it again, and the final release leaves 0 for later tests.
            UIManagerBase.LockScreen(true);
            UIManagerBase.LockScreen(true);
            UIManagerBase.LockScreen(false);
            Assert.True(lockPanel.activeSelf);
            UIManagerBase.LockScreen(false);
            Assert.False(lockPanel.activeSelf);
            UIManagerBase.LockScreen(false); // an extra release does not count below zero
            UIManagerBase.LockScreen(true);
            Assert.True(lockPanel.activeSelf);
            UIManagerBase.LockScreen(false);
        }

        [Fact]
        public void OptionsShowTheVersionsAndStoreTheVolumeSliders()
        {
            Boot();
            // Looked up with inactive objects included because the panel is hidden until the
            // options button is tapped.
            var options = Camp.GetComponentInChildren<OptionsPanel>(true);
            TapHud("optionsButton");
            var network = NetworkManager.Instance;
            Assert.Contains("7-1001", options.versionLabel.text);
            Assert.Contains("client v" + BuildConfig.Instance.GetVersion() + " b" + network.ResourcesVersionClient, options.versionLabel.text);
            Assert.Contains("server v1.0.0 b" + network.ResourcesVersionServer, options.versionLabel.text);
            Assert.True(options.btnLinkAccount.activeSelf); // hidden only during the tutorial

            options.musicSlider.value = 0.5f;
            options.sfxSlider.value = 0.25f;
            Tap(options, "Hide");
            // Closing the panel stores both slider values in PlayerPrefs.
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("MusicVolume"));
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("SfxVolume"));
            // the mixer, one asset across scenes, kept the volume: after a restart the slider shows it again
            SceneLoader.RestartGame();
            // The restart is complete once the profile request has gone out a second time and the
            // camp scene is active again; the options panel is then fetched anew from the new
            // scene.
            Assert.True(RunUntil(() => Requests("/api/profile/android").Count == 2 && ActiveScene == SceneType.Camp.ToString()));
            options = Camp.GetComponentInChildren<OptionsPanel>(true);
            TapHud("optionsButton");
            // Compared to three decimal places, since the slider value is read back after the
            // restart rather than being the float set above.
            Assert.Equal(0.5f, options.musicSlider.value, 3);
            Assert.Equal(0.25f, options.sfxSlider.value, 3);
        }

        [Fact]
        public void ServerErrorBlocksTheGameUntilTheRestartButtonRestartsIt()
        {
            var server = Boot();
            var panel = Camp.blockGamePanel;
            // The dust endpoint now answers 500, and the error callback returns false; the test
            // then expects the block panel with the localized error text and a visible close
            // button.
            server.SetResponse("api/currency/dust", "{}", 500);
            NetworkManager.Instance.GetCurrentDust((r, c) => { }, (r, c) => false);
            Assert.True(RunUntil(() => panel.gameObject.activeSelf));
            Assert.Equal(I2.Loc.ScriptLocalization.Get("gameError"), panel.labelInfo.text);
            Assert.True(panel.buttonClose.gameObject.activeSelf);
            Assert.True(RunUntil(() => Requests("/api/log/event").Count > 0)); // the failure was logged to the server

            // blocked: a later request is not sent
            server.SetResponse("api/currency/dust", "{\"dust\":5}");
            // The count is taken before the second call, so the check after the half-second wait
            // proves no new dust request left, even though a valid response is now set.
            int sent = Requests("/api/currency/dust").Count;
            bool answered = false;
            NetworkManager.Instance.GetCurrentDust((r, c) => answered = true, null);
            RunFor(0.5);
            Assert.False(answered);
            Assert.Equal(sent, Requests("/api/currency/dust").Count);

            // The close button restarts the game; the same call then gets its answer, so the block
            // does not outlast the restart.
            Click(panel.buttonClose.button);
            Assert.True(RunUntil(() => Requests("/api/profile/android").Count == 2 && ActiveScene == SceneType.Camp.ToString()));
            answered = false;
            NetworkManager.Instance.GetCurrentDust((r, c) => answered = true, null);
            Assert.True(RunUntil(() => answered));
        }

        [Fact]
        public void TabsTellTheirPanelsPrivateHandlerOnlyOnAChangeUnlessForced()
        {
            Boot();
            var journal = Camp.GetComponentInChildren<BattleJournalPanel>(true);
            TapHud("journalButton");
            var tabs = journal.tabsControl;
            tabs.SelectTab(0);
            // The attack tab's list is kept by reference to check later that switching back
            // restores this same object.
            var attack = journal.listView.DataSource;

            Click(tabs.tabsNotActive[1]); // the not-selected defence tab is tapped
            var defend = journal.listView.DataSource;
            Assert.NotSame(attack, defend);
            // The order is the active sprites, then the inactive ones, tab 0 before tab 1: tab 1
            // shows its active sprite and tab 0 its inactive one.
            Assert.Equal(new[] { false, true, true, false },
                tabs.tabsActive.Concat(tabs.tabsNotActive).Select(t => t.gameObject.activeSelf));

            var other = new UIWidgets.ObservableList<BattleJournalEntry>();
            // A foreign list marks whether the panel's handler runs: reselecting the current tab 1
            // leaves it in place, forcing puts back the defence list, and tab 0 returns the very
            // same attack list.
            journal.listView.DataSource = other;
            tabs.SelectTab(1);
            Assert.Same(other, journal.listView.DataSource);
            tabs.SelectTab(1, true);
            Assert.Same(defend, journal.listView.DataSource);
            tabs.SelectTab(0);
            Assert.Same(attack, journal.listView.DataSource);
        }

        [Fact]
        public void ProgressBarSnapsOnInitAndSlidesToANewValue()
        {
            Boot();
            var bar = Camp.goldBar;
            bar.animateProgress = true;
            // Max comes first, then value: 50 of 200 fills 0.25 at once, even with animation on.
            bar.InitValues(200, 50);
            Assert.Equal(0.25f, bar.fillRect.anchorMax.x, 3);
            Assert.Equal("50/200", bar.label.text);

            // Value changes at once while the fill stays at 0.25; by the time the label reads
            // 100/200 the fill has reached 0.5.
            bar.UpdateValue(100);
            Assert.Equal(100, bar.Value);
            Assert.Equal(0.25f, bar.fillRect.anchorMax.x, 3); // not there yet
            Assert.True(RunUntil(() => bar.label.text == "100/200"));
            Assert.Equal(0.5f, bar.fillRect.anchorMax.x, 3);

            // Doubling the max to 400 at the same value brings the fill back to 100/400 = 0.25.
            bar.UpdateMaxValue(400);
            Assert.True(RunUntil(() => bar.label.text == "100/400"));
            Assert.Equal(0.25f, bar.fillRect.anchorMax.x, 3);
        }

        [Fact]
        public void ButtonPricesAreColouredByWhatThePlayerCanPay()
        {
            Boot();
            var button = Camp.workshopPanel.btnUpgrade;
            double sapphires = PlayerCurrencyManager.Instance.sapphiresAmount;
            button.SetMode(UIButtonMode.LabelPrice);
            button.SetLabelText("Buy");
            // With 100 sapphires as the HUD shows, the first price is 99.5 and the second 101. The
            // first is coloured white because the player can pay it, and the second red because it
            // exceeds the balance.
            button.SetPrice(sapphires - 0.5, CurrencyType.Sapphires, true);
            button.SetSecondPrice(sapphires + 1, CurrencyType.Sapphires, true);
            Assert.True(button.priceGroup.activeSelf && button.secondPriceGroup.activeSelf);
            Assert.Equal(sapphires.ToString("F0"), button.priceLabel.text); // rounded up
            Assert.Equal(Color.white, button.priceLabel.color);
            Assert.Equal(Color.red, button.secondPriceLabel.color);

            // False skips the check, so the label stays white although the price is over the
            // balance.
            button.SetPrice(sapphires + 1, CurrencyType.Sapphires, false); // not checked
            Assert.Equal(Color.white, button.priceLabel.color);

            // Label mode hides both price groups, and the button's interactable property is passed
            // on to its inner button.
            button.SetMode(UIButtonMode.Label);
            Assert.False(button.priceGroup.activeSelf || button.secondPriceGroup.activeSelf);
            button.interactable = false;
            Assert.False(button.button.interactable);
        }
    }
}
