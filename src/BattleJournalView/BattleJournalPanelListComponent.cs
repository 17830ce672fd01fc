/*
 * Draws one row of the battle journal list. JournalListView passes each BattleJournalEntry to its
 * row component through SetData. SetData fills the left side from the local player's profile and
 * clan state plus the entry's player snapshot, and the right side from the entry's opponent
 * fields. It then sets the elapsed time, gold and honor changes, the result label and the new
 * ribbon. The row keeps its entry so a later clan click can open the opponent's clan.
 */
using System;
using I2.Loc;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace BattleJournalView {
	public class JournalEntryComponent : ListViewItem {
		public TMP_Text leftName;
		public TMP_Text leftLevel;
		public TMP_Text leftHonor;
		public AvatarImage leftAvatar;
		public BattleJournalPanelCard[] leftCards;

		public GameObject leftClanPanel;
		public Image leftClanImage;
		public TMP_Text leftClanName;

		public TMP_Text rightName;
		public TMP_Text rightLevel;
		public TMP_Text rightHonor;
		public AvatarImage rightAvatar;
		public BattleJournalPanelCard[] rightCards;

		public GameObject rightClanPanel;
		public Image rightClanImage;
		public TMP_Text rightClanName;

		public TMP_Text endTime;
		public TMP_Text honorChanges;
		public TMP_Text goldChanges;

		public Text winLabel;
		public Font winFont;
		public Font loseFont;

		public GameObject ribbonNew;

		/// <summary>
		/// Set by SetData; an opponent clan click does nothing while this is still null.
		/// </summary>
		private BattleJournalEntry _battleJournalEntry;

		public void SetData(BattleJournalEntry data) {
			this._battleJournalEntry = data;
			DateTime dateResult = GameHelper.ParseDateTimeFromSeconds(data.endsWhen);
			DateTime nowTime = ServerTime.Instance.Now();
			// Elapsed time is measured against server time rather than the device clock, then
			// formatted with a space separator into the localized "time ago" template.
			TimeSpan elapsedTime = nowTime.Subtract(dateResult);
			string elapsedString = GameHelper.TimeSpanToString(elapsedTime, " ");
			this.endTime.text = string.Format(ScriptLocalization.Get("labelBattleTimeAgo"), elapsedString);

			// Name, avatar and clan on the left come from the current profile and clan state, not
			// from the entry; only level and honor are the values stored in the entry.
			this.leftName.text = PlayerProfile.Instance.characterInfo.name;
			this.leftLevel.text = data.playerLevelAtm;
			this.leftHonor.text = data.playerHonorAtm.ToString();
			this.leftAvatar.SetDefaultAvatar(PlayerProfile.Instance.characterInfo.id);
			this.leftAvatar.LoadUserSocialPhoto(SocialInterface.Instance.playerProfile.id);

			this.leftClanPanel.SetActive(PlayerProfile.Instance.inClan > 0);
			// The blazon is looked up at the stored clan icon minus one, and the sprite is set
			// even when the clan panel is hidden.
			this.leftClanImage.overrideSprite = SpritesConfig.Instance.GetBlazonIcon(Clans.Instance.ClanIcon - 1);
			this.leftClanName.text = Clans.Instance.ClanName;

			BattleJournalEntryCardInfo[] cards = data.playerCards;
			// Card slots map by index to leftCards, so the entry must not hold more cards than the
			// prefab has slots. The card views of null or missing slots are hidden.
			foreach (BattleJournalPanelCard cardView in this.leftCards) {
				cardView.gameObject.SetActive(false);
			}
			for (int indexCard = 0; indexCard < cards.Length; indexCard++) {
				if (cards[indexCard] == null) {
					continue;
				}
				this.leftCards[indexCard].gameObject.SetActive(true);
				this.leftCards[indexCard].UpdateInfo(cards[indexCard]);
			}

			this.rightName.text = data.opponentName;
			this.rightLevel.text = data.opponentLevelAtm;
			this.rightHonor.text = data.opponentHonorAtm;
			this.rightAvatar.SetDefaultAvatar(data.opponentCharId);

			this.rightClanPanel.SetActive(data.opponentClid > 0);
			this.rightClanImage.overrideSprite = SpritesConfig.Instance.GetBlazonIcon(data.opponentClanIc - 1);
			this.rightClanName.text = data.opponentClanNm;

			// Real opponents get their social photo; bots get a photo loaded from the bot avatar
			// URL template, filled with the opponent's profile id.
			if (!data.opponentIsBot) {
				this.rightAvatar.LoadUserSocialPhoto(data.opponentSocId);
			} else {
				string url = String.Format(GameConfig.BotAvatarUrl, _battleJournalEntry.opponentProfileId);
				rightAvatar.LoadPhoto(url);
			}
			
			cards = data.opponentCards;
			foreach (BattleJournalPanelCard cardView in this.rightCards) {
				cardView.gameObject.SetActive(false);
			}
			for (int indexCard = 0; indexCard < cards.Length; indexCard++) {
				if (cards[indexCard] == null) {
					continue;
				}
				this.rightCards[indexCard].gameObject.SetActive(true);
				this.rightCards[indexCard].UpdateInfo(cards[indexCard]);
			}
			
			// A zero gold change hides the gold label's whole parent object, while honor is always
			// shown.
			if (data.goldChange == 0) {
				this.goldChanges.gameObject.transform.parent.gameObject.SetActive(false);
			} else {
				this.goldChanges.gameObject.transform.parent.gameObject.SetActive(true);
				// The "+#;-#;0" format gives 25 → "+25", -10 → "-10" and 0 → "0".
				this.goldChanges.text = data.goldChange.ToString("+#;-#;0");
			}

			this.honorChanges.text = data.honorChange.ToString("+#;-#;0");

			if (data.isPlayerWon) {
				this.winLabel.font = this.winFont;
				this.winLabel.text = ScriptLocalization.Get("textVictory");
			} else {
				this.winLabel.font = this.loseFont;
				this.winLabel.text = ScriptLocalization.Get("textDefeat");
			}

			if (data.isNew) {
				this.ribbonNew.SetActive(true);
			} else {
				this.ribbonNew.SetActive(false);
			}
		}

		/// <summary>
		/// For the opponent, the stored entry's clan id is opened. For the player, their own clan
		/// opens only when inClan is above zero; otherwise nothing happens.
		/// </summary>
		public void OnClanClick(bool isOpponent) {
			if (isOpponent) {
				if (this._battleJournalEntry == null) {
					return;
				}
				UIManagerCamp.Instance.clanInfoPanel.Show(_battleJournalEntry.opponentClid.ToString());
			} else {
				if (PlayerProfile.Instance.inClan <= 0) {
					return;
				}
				UIManagerCamp.Instance.clanInfoPanel.Show(PlayerProfile.Instance.inClan.ToString());
			}
		}
	}

	/// <summary>
	/// Binds journal entries to rows by forwarding each item to the row component's SetData.
	/// </summary>
	public class JournalListView : ListViewCustom<JournalEntryComponent, BattleJournalEntry> {
		protected override void SetData(JournalEntryComponent component, BattleJournalEntry data) {
			component.SetData(data);
		}
	}
}
