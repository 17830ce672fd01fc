/*
 * Holds one battle journal record built from a server JSON object, seen from the local player's
 * side. UpdateInfo compares the attacking id with the player's character id. It then fills the
 * player and opponent fields from either the attacking or the defending keys. After that it works
 * out the gold and honor change from the chosen side's honor and win flag. The card arrays are
 * created in the constructor and filled in the order the JSON yields its entries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleJournalEntry
{
	public string playerLevelAtm { get; private set; }
	public int playerHonorAtm { get; private set; }
	public BattleJournalEntryCardInfo[] playerCards { get; private set; }

	public string opponentProfileId { get; private set; }
	public string opponentName { get; private set; }
	public string opponentLevelAtm { get; private set; }
	public string opponentHonorAtm { get; private set; }
	public string opponentSocId { get; private set; }
	public BattleJournalEntryCardInfo[] opponentCards { get; private set; }
	public bool opponentIsBot { get; private set; }
	public int opponentCharId { get; private set; }

	public int goldChange { get; private set; }
	public int honorChange { get; private set; }

	public bool isPlayerAttacking { get; private set; }
	public bool isPlayerWon { get; private set; }
    public bool isNew { get; private set; }

    public BattleJournalEntry ()
	{
		// Each side gets six slots, filled by position in JSON order; any slot the JSON does not
		// fill stays null.
		playerCards = new BattleJournalEntryCardInfo[6];
		opponentCards = new BattleJournalEntryCardInfo[6];
        isNew = false;
    }

    public string endsWhen { get; private set; }

    /// <summary>
    /// Needs PlayerProfile.Instance to be set, since it decides which side the player is on. The
    /// side helper must run before the honor step, because it sets isPlayerWon and playerHonorAtm,
    /// which that step reads.
    /// </summary>
    public void UpdateInfo (SimpleJson.JsonObject data)
	{
		string atkingId = data.Get<string> ("attackingId");
		if (PlayerProfile.Instance.CharacterSysId == atkingId) {
			UpdateInfoPlayerAttacking (data);
		}else {
			UpdateInfoPlayerDefending (data);
		}
        // Keeps the raw text of unixWhen rather than a parsed time.
        endsWhen = data["unixWhen"].ToString();
		goldChange = 0;
		// goldStolen is optional: if it is missing or null, goldChange stays 0. Otherwise its
		// value is taken as is, whichever side the player was on.
		if (data.ContainsKey ("goldStolen") && data ["goldStolen"] != null) {
			goldChange = int.Parse (data ["goldStolen"].ToString ());
		}

		int receivedHonor = data.Get<int> ("receivedHonor");
		int lostHonor = data.Get<int> ("lostHonor");
		// A loss can never take more honor than the player had. With playerHonorAtm 5 and
		// lostHonor 8, a loss gives -5; with playerHonorAtm 10 it gives -8. At zero or less honor
		// a loss changes nothing, and a win always gives receivedHonor.
		if (playerHonorAtm > 0) {
			if (playerHonorAtm > lostHonor) {
				honorChange = isPlayerWon ? receivedHonor : -lostHonor;
			} else {
				honorChange = isPlayerWon ? receivedHonor : -playerHonorAtm;
			}
		}else {
			honorChange = isPlayerWon ? receivedHonor : 0;
		}
	}

    public int opponentClanIc { get; private set; }
    public string opponentClanNm { get; private set; }
    public int opponentClid { get; private set; }

    /// <summary>
    /// Used when the local player attacked: player fields come from attacking* keys and opponent
    /// fields from defending* keys. Only this path reads isBot. Missing clan keys default to icon
    /// 1, an empty name and id 0.
    /// </summary>
    private void UpdateInfoPlayerAttacking (SimpleJson.JsonObject data)
	{
		isPlayerAttacking = true;
		// isAttackingWon equal to 1 means the attacker won, so here the player won.
		isPlayerWon = (data.Get<int> ("isAttackingWon") == 1) ? true : false;
		playerLevelAtm = data ["attackingLevelAtm"].ToString();
		playerHonorAtm = data.Get<int> ("attackingHonorAtm");
		IDictionary<string, object> cardsIds = (IDictionary<string, object>)data ["attackingCards"];
		int i = 0;
		foreach (KeyValuePair<string, object> entry in cardsIds) 
		{
			// Card JSON maps each card id, held as the key string, to its level; a non-numeric key
			// makes int.Parse throw.
			int cardId = int.Parse (entry.Key);
			int cardLvl = entry.Value.ParseInt ();
			playerCards[i] = new BattleJournalEntryCardInfo (cardId, cardLvl);
			i++;
		}

		opponentProfileId = data.Get<string> ("defendingId");
		opponentName = data.Get<string> ("defendingCharName");
		opponentLevelAtm = data ["defendingLevelAtm"].ToString();
		opponentHonorAtm = data["defendingHonorAtm"].ToString();
		opponentSocId = data.Get<string> ("defendingVk");
		opponentIsBot = data.Get<bool> ("isBot");
		opponentCharId = data.Get<int> ("defendingCharacterId");

        opponentClanIc = data.ContainsKey("defendingClanIc") ? data.Get<int>("defendingClanIc") : 1;
        opponentClanNm = data.ContainsKey("defendingClanNm") ? data["defendingClanNm"].ToString() : string.Empty;

        Debug.Log("defendingClid: " + data.ContainsKey("defendingClid"));

        opponentClid = data.ContainsKey("defendingClid") ? data.Get<int>("defendingClid") : 0;

        //DEFEND CARDS
        cardsIds = (IDictionary<string, object>)data ["defendingCards"];
		i = 0;
		foreach (KeyValuePair<string, object> entry in cardsIds) 
		{
			int cardId = int.Parse (entry.Key);
			int cardLvl = entry.Value.ParseInt ();
			opponentCards[i] = new BattleJournalEntryCardInfo (cardId, cardLvl);
			i++;
		}
	}

	/// <summary>
	/// Mirror of the attacking path with the keys swapped. The win flag is inverted, and
	/// opponentIsBot is set to false without reading isBot.
	/// </summary>
	private void UpdateInfoPlayerDefending (SimpleJson.JsonObject data)
	{
		isPlayerAttacking = false;
		isPlayerWon = (data.Get<int> ("isAttackingWon") == 1) ? false : true;

		playerLevelAtm = data ["defendingLevelAtm"].ToString();
		playerHonorAtm = data.Get<int> ("defendingHonorAtm");
		IDictionary<string, object> cardsIds = (IDictionary<string, object>)data ["defendingCards"];
		int i = 0;
		foreach (KeyValuePair<string, object> entry in cardsIds) 
		{
			int cardId = int.Parse (entry.Key);
			int cardLvl = entry.Value.ParseInt ();
			playerCards[i] = new BattleJournalEntryCardInfo (cardId, cardLvl);
			i++;
		}

		opponentProfileId = data.Get<string> ("attackingId");
		opponentName = data.Get<string> ("attackingCharName");
		opponentLevelAtm = data ["attackingLevelAtm"].ToString();
		opponentHonorAtm = data["attackingHonorAtm"].ToString();
		opponentSocId = data.Get<string> ("attackingVk");
		opponentIsBot = false;
		opponentCharId = data.Get<int> ("attackingCharacterId");

        opponentClanIc = data.ContainsKey("attackingClanIc") ? data.Get<int>("attackingClanIc") : 1;
        opponentClanNm = data.ContainsKey("attackingClanNm") ? data["attackingClanNm"].ToString() : string.Empty;

        opponentClid = data.ContainsKey("attackingClid") ? data.Get<int>("attackingClid") : 0;

        //ATTACK CARDS
        cardsIds = (IDictionary<string, object>)data ["attackingCards"];
		i = 0;
		foreach (KeyValuePair<string, object> entry in cardsIds) 
		{
			int cardId = int.Parse (entry.Key);
			int cardLvl = entry.Value.ParseInt ();
			opponentCards[i] = new BattleJournalEntryCardInfo (cardId, cardLvl);
			i++;
		}
	}

    /// <summary>
    /// The only way to change isNew after construction; the constructor starts it at false.
    /// </summary>
    public void setNew(bool value) {
        isNew = value;
    }
}
