/*
 * Debug panel that changes the player's currencies, cards, tutorial state and platform login, and
 * sets flags on the static Cheats class. Currency and card actions parse a text field, apply the
 * amount to the local manager first, then send the same amount through NetworkManager. For gold,
 * the server's reply is reconciled against a snapshot taken when the local add happened. Every
 * action reports through LogCheat, which fades one status label in and out. InitDialog fills the
 * card combobox with "id name" strings, ComboboxOnSelect reads the id back into cardId, and
 * AddCards uses that id.
 */
using System;
using DG.Tweening;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using I2.Loc;
using SimpleJson;
using TMPro;
using UIWidgets;
using UI.Clans;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class CheatsPanel : BasePanel
{
	public TMP_InputField dustValue;

	public TMP_InputField goldValue;

	public TMP_InputField sapphiresValue;

	public TMP_Text status;

	public Switch switchInfGold;

	public Switch switchInfSapphires;

	public Switch switchInfCards;

	public Switch switchInfDust;

	public Switch switchNoExp;

	public Switch switchNoContentLockdown;

	public Switch switchUnlockRunesSlots;

	public Switch switchAlwaysWin;

	public Switch switch100WildMagic;

	public Switch switch0WildMagic;

	public GameObject botsButtonsGroup;

	public Combobox combobox;

	public InputField inputFieldCardCount;

	public TMP_Text labelTutorButton;

	/// <summary>
	/// Each entry is "id localized-name"; ComboboxOnSelect depends on the id coming before the
	/// first space.
	/// </summary>
	private ObservableList<string> list = new ObservableList<string>();

	/// <summary>
	/// Set only by ComboboxOnSelect; AddCards sends whatever value it holds, which is 0 until an
	/// entry is picked.
	/// </summary>
	private int cardId;

	protected override void InitDialog()
	{
		base.InitDialog();

		foreach (var card in MasterCard.Instance.collection)
		{
			string value = $"{card.GetId()} {ScriptLocalization.Get(card.data.name)}";
			list.Add(value);
		}

		foreach (var card in MasterCard.Instance.unavailable)
		{
			string value = $"{card.GetId()} {ScriptLocalization.Get(card.data.name)}";
			list.Add(value);
		}

		// Available and unavailable cards share one list, so either kind can be granted.
		this.combobox.ListView.DataSource = this.list;
		
		botsButtonsGroup.SetActive(false);
	}

	protected override void OnShow()
	{
		base.OnShow();
		Cheats.ResetMirrorFight();

		Hide();
	}

	protected override void OnHide()
	{
		base.OnHide();
		
		// Clears every listener on these switches, whoever added it, so none of their handlers run
		// after the panel is hidden.
		switchInfSapphires.OnValueChanged.RemoveAllListeners();
		switchInfGold.OnValueChanged.RemoveAllListeners();
		switchInfCards.OnValueChanged.RemoveAllListeners();
		switchNoContentLockdown.OnValueChanged.RemoveAllListeners();
		switchNoExp.OnValueChanged.RemoveAllListeners();
		switch100WildMagic.OnValueChanged.RemoveAllListeners();
		switch0WildMagic.OnValueChanged.RemoveAllListeners();
		switchAlwaysWin.OnValueChanged.RemoveAllListeners();
		switchUnlockRunesSlots.OnValueChanged.RemoveAllListeners();
	}

	public void AddDust()
	{
		// Text that is not a whole number does nothing and logs nothing; the same holds for gold,
		// sapphires and cards.
		if (int.TryParse(dustValue.text, out var count))
		{
			PlayerCurrencyManager.Instance.AddDust(count);
			NetworkManager.Instance.CheatAddDust(count);
			LogCheat("added dust!");
		}
	}

	public void AddGold()
	{
		if (int.TryParse(goldValue.text, out var count))
		{
			// The snapshot from the local add is kept for the server callback, which wraps the
			// reply as "goldSiloSnapshot" and hands both to SyncGold.
			var snapshot = PlayerCurrencyManager.Instance.AddGold(count);

			NetworkManager.Instance.CheatAddGold(count, (response, code) =>
			{
				var jsonObject = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);

				var syncJson = new JsonObject
				{
					{"goldSiloSnapshot", jsonObject}
				};

				PlayerCurrencyManager.Instance.SyncGold(syncJson, snapshot);
			});
			// Logged right away, before the server answers, so the message does not confirm the
			// server accepted the change.
			LogCheat("added gold!");
		}
	}

	public void AddSapphires()
	{
		if (int.TryParse(sapphiresValue.text, out var count))
		{
			PlayerCurrencyManager.Instance.AddSapphires(count);
			NetworkManager.Instance.CheatAddSapphires(count);
			LogCheat("added sapphires!");
		}
	}

	public void ResetProfile()
	{
		UIManagerCamp.ShowWait(true);
		// The callback ignores the response and code. With the tutorial enabled it restarts at
		// once; otherwise it drops the tutorial first and restarts from that call's callback.
		NetworkManager.Instance.CheatDropProfile((data, code) =>
		{
			LogCheat("ok");
			RateGamePanel.Reset();

			if (GameConfig.IsTutorialEnabled)
			{
				SceneLoader.RestartGame();
			}
			else
			{
				TutorialManager.Instance.DropTutorial(SceneLoader.RestartGame);
			}
		});
	}

	public void LogCheat(string msg, bool error = false)
	{
		// Kills running tweens so a fade-out from an earlier message cannot hide this one. The
		// label fades in over 0.25 s, waits 0.5 s, then fades out over 0.5 s, about 1.25 s in all.
		status.DOKill();
		status.color = error ? Color.red : Color.white;
		status.alpha = 0f;
		status.DOFade(1f, 0.25f).OnComplete(delegate
		{
			status.DOFade(0f, 0.5f).SetDelay(0.5f);
		});
		status.text = "> " + msg;
	}

	/// <summary>
	/// Each switch handler passes the new state straight to the matching Cheats call.
	/// </summary>
	private void OnSwitchInfGold(bool status)
	{
		Cheats.EnableInfinityGold(status);
	}

	private void OnSwitchInfSapphires(bool status)
	{
		Cheats.EnableInfinitySapphires(status);
	}

	private void OnSwitchInfCards(bool status)
	{
		Cheats.EnableInfinityCards(status);
	}

	private void OnSwitchInfDust(bool status)
	{
		Cheats.EnableInfinityDust(status);
	}

	private void OnSwitchNoExp(bool status)
	{
		Cheats.DisableExpReward(status);
	}

	private void OnSwitchNoContentLockdown(bool status)
	{
		Cheats.DisableContentLockdown(status);
	}

	private void OnSwitchUnlockRunesSlots(bool status)
	{
		Cheats.UnlockRunesSlots(status);
	}

	private void OnSwitchAlwaysWin(bool status)
	{
		Cheats.EnableAlwaysWin(status);
	}

	private void OnSwitch100WildMagic(bool status)
	{
		Cheats.EnableWildMagicAlways(status);
	}

	private void OnSwitch0WildMagic(bool status)
	{
		Cheats.DisableWildMagic(status);
	}

	public void OnSwitchMirrorFight(bool status)
	{
		Cheats.EnableMirrorFight(status);
	}

	public void AddCards()
	{
		if (int.TryParse(inputFieldCardCount.text, out var count))
		{
			var obj = new JsonObject();
			// The body maps the card id, as a string, to the count; for example card 42 with count
			// 3 gives {"42": 3}.
			obj[cardId.ToString()] = count;
			MasterCard.Instance.AddCard(cardId, count);

			// The callback logs success whatever code comes back; the local add has already been
			// done.
			NetworkManager.Instance.CheatAddCards(obj.ToString(), (data, code) =>
			{
				LogCheat("cards added!");
			});
		}
	}

	public void ComboboxOnSelect(int index, string value)
	{
		var str = value.Split(' ');
		// A failed parse sets cardId to 0, because TryParse always writes its out value.
		int.TryParse(str[0], out this.cardId);
	}

	public void DeactivateAllBots()
	{
		NetworkManager.Instance.CheatDeactivateAllBots((data, code) =>
		{
			LogCheat("bots deactivated");
		});
	}

	public void AddBotsFromFiles()
	{
		LogCheat("Error: not implemented");
	}

	public void DropAndroidProfile()
	{
		if (Social.localUser.authenticated)
		{
			var savedGameClient = PlayGamesPlatform.Instance.SavedGame;
			UIManagerCamp.ShowWait(true);
			// Opens the "settings" saved game and resolves conflicts by longest playtime. Success
			// deletes it, wipes PlayerPrefs and quits, so the wait indicator is hidden only on
			// failure.
			savedGameClient.OpenWithAutomaticConflictResolution
			(
				"settings", 
				DataSource.ReadCacheOrNetwork, 
				ConflictResolutionStrategy.UseLongestPlaytime,
				(requestStatus, data) =>
			{
				if (requestStatus == SavedGameRequestStatus.Success)
				{
					savedGameClient.Delete(data);
					PlayerPrefs.DeleteAll();
					Application.Quit();
				}
				else
				{
					UIManagerCamp.ShowWait(false);
					LogCheat("cannot open saved game");
				}
			});
		}
		else
		{
			LogCheat("error: you need to be logged in GPG");
		}
	}

	public void LogoutAndroid()
	{
		if (!Social.localUser.authenticated)
		{
			LogCheat("error: you need to be logged in GPG");
			return;
		}

		// Quits right after sign-out; the app is not reloaded in place.
		PlayGamesPlatform.Instance.SignOut();
		Application.Quit();
	}

	public void UnlinkDevice()
	{
		UIManagerCamp.ShowWait(true);
		// Restarts whatever the response, so a failed unlink still reloads the game.
		NetworkManager.Instance.UnlinkCurrentAccount((resp, code) =>
		{
			UIManagerCamp.ShowWait(false);
			SceneLoader.RestartGame();
		});
	}

	public void OnSwitchTutorialState()
	{
		GameConfig.IsTutorialEnabled = !GameConfig.IsTutorialEnabled;

		var status = GameConfig.IsTutorialEnabled ? "ON" : "OFF";
		// The label is updated before the early return, so it shows the new flag even when every
		// tutorial is finished and nothing restarts.
		labelTutorButton.text = "Tutorial - " + status;

		if (TutorialManager.Instance.IsAllTutorialsFinished()) return;
			
		// Turning the tutorial off drops its progress before restarting; turning it on only
		// restarts.
		if (!GameConfig.IsTutorialEnabled)
		{
			TutorialManager.Instance.DropTutorial(SceneLoader.RestartGame);
		}
		else
		{
			SceneLoader.RestartGame();
		}
	}

	public void DeactivateBots()
	{
		LogCheat("N E D O Z V O L E N O");
	}
}
