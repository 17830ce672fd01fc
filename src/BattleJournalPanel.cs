/// <summary>
/// Shows the player's battle journal in attack and defend tabs, fed by the BattleJournal singleton.
/// Showing the panel subscribes to the list callback, shows a loading label and requests the list.
/// A successful callback copies both journal lists into the panel's own observable lists, selects
/// the first tab and reveals the info block; a failed one only changes the label text. Hiding
/// unsubscribes, and resets the unseen-battle count only if a list was displayed.
/// </summary>
public class BattleJournalPanel : BasePanel {
	public TabsControl tabsControl;
	public BattleJournalView.JournalListView listView;
	public TMPro.TMP_Text gettingInfoLabel;
	public UnityEngine.GameObject info;

	private BattleJournalTabs activeTab;
	private bool journalSeen;
	private UIWidgets.ObservableList<BattleJournalEntry> attackList = new UIWidgets.ObservableList<BattleJournalEntry>(false);
	private UIWidgets.ObservableList<BattleJournalEntry> defendList = new UIWidgets.ObservableList<BattleJournalEntry>(false);

	protected override void OnShow() {
		base.OnShow();

		BattleJournal.OnGotBattleJournalList += this.OnGetBattleJournalList;

		this.gettingInfoLabel.text = I2.Loc.ScriptLocalization.Get("labelGettingJournalInfo");
		this.gettingInfoLabel.gameObject.SetActive(true);
		this.info.SetActive(false);

		// Reset on every show, so the unseen count is cleared on hide only when this showing
		// actually displayed a list.
		this.journalSeen = false;
		BattleJournal.Instance.GetBattleJournalList();
	}

	protected override void OnHide() {
		base.OnHide();

		BattleJournal.OnGotBattleJournalList -= this.OnGetBattleJournalList;

		if (this.journalSeen) {
			BattleJournal.Instance.ResetUnseenBattlesCount();
		}
	}

	private void OnTabSelected(int index) {
		// The tab index is cast straight to BattleJournalTabs; any value other than Attack shows
		// the defend list.
		this.activeTab = (BattleJournalTabs)index;
		if (this.activeTab == BattleJournalTabs.Attack) {
			this.listView.DataSource = this.attackList;
		} else {
			this.listView.DataSource = this.defendList;
		}
	}

	private void OnGetBattleJournalList(bool success) {
		if (success) {
			this.UpdateInfo();
		} else {
			System.Collections.Generic.List<BattleJournalEntry> attackNew = BattleJournal.Instance.journalAttack;
			System.Collections.Generic.List<BattleJournalEntry> defendNew = BattleJournal.Instance.journalDefend;
			// The failed text is used only when both lists are null; if either is set, the empty
			// text is shown instead.
			if (attackNew == null && defendNew == null) {
				this.gettingInfoLabel.text = I2.Loc.ScriptLocalization.Get("labelGettingJournalInfoFailed");
			} else {
				this.gettingInfoLabel.text = I2.Loc.ScriptLocalization.Get("labelGettingJournalInfoEmpty");
			}
		}
	}

	private void UpdateInfo() {
		// Cleared first so a repeated callback replaces the entries instead of appending
		// duplicates.
		this.attackList.Clear();
		this.defendList.Clear();

		System.Collections.Generic.List<BattleJournalEntry> entries = BattleJournal.Instance.journalAttack;
		for (int indexEntry = 0; indexEntry < entries.Count; indexEntry++) {
			this.attackList.Add(entries[indexEntry]);
		}

		entries = BattleJournal.Instance.journalDefend;
		for (int indexEntry = 0; indexEntry < entries.Count; indexEntry++) {
			this.defendList.Add(entries[indexEntry]);
		}

		this.journalSeen = true;

		this.tabsControl.SelectTab(0, true);
		this.gettingInfoLabel.gameObject.SetActive(false);
		this.info.SetActive(true);
	}
}
