/*
 * Keeps one shared, lazily created cache of the player's battle journal, split into battles the
 * player attacked and battles they defended, plus a count of unseen battles capped at 20.
 * GetUnseenBattlesCount refreshes that count from the server, and GetBattleJournalList then
 * rebuilds both lists, flagging the earliest defend entries in server order as new, up to that
 * count. Results reach listeners through two static events rather than return values.
 */
using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

public class BattleJournal {
    private static BattleJournal instance = null;
    public delegate void Callback();
    public delegate void GotBattleJournalList(bool success);

    public static BattleJournal Instance {
        get {
            if (instance == null) {
                instance = new BattleJournal();
            }
            return instance;
        }
    }

    /// <summary>
    /// Set before the list request is sent and cleared by both of its callbacks, so a second call
    /// while one is in flight returns without sending another request or raising the event.
    /// </summary>
    private bool isGetJournalListRequestActive;


    public int unseenBattlesCount { get; private set; }
    public List<BattleJournalEntry> journalAttack { get; private set; }
    public List<BattleJournalEntry> journalDefend { get; private set; }
    /// <summary>
    /// Set only by a successful list load; together with a zero unseen count, it lets
    /// GetBattleJournalList answer from the cache.
    /// </summary>
    public bool isActual;

    public static event GotBattleJournalList OnGotBattleJournalList;
    public static event Callback OnUnseenBattlesCountChanged;


    private BattleJournal() {
        unseenBattlesCount = 0;
        journalAttack = null;
        journalDefend = null;
        isGetJournalListRequestActive = false;
    }

    /// <summary>
    /// Also clears isActual, so the next GetBattleJournalList always goes to the server.
    /// </summary>
    public void Reset() {
        isActual = false;
        unseenBattlesCount = 0;
        journalAttack = null;
        journalDefend = null;
        isGetJournalListRequestActive = false;
    }

    /// <summary>
    /// Both lists must already exist, from a successful or 404 list load, because they are walked
    /// without null checks.
    /// </summary>
    public void ResetUnseenBattlesCount() {
        unseenBattlesCount = 0;
        for (int i = 0; i < journalAttack.Count; i++) {
            journalAttack[i].setNew(false);
        }
        for (int i = 0; i < journalDefend.Count; i++) {
            journalDefend[i].setNew(false);
        }
        if (OnUnseenBattlesCountChanged != null) {
            OnUnseenBattlesCountChanged();
        }
    }

    public void GetUnseenBattlesCount(System.Action<bool> callbackResult) {
        NetworkManager.Instance.GetUnseenBattlesCount(
        (string response, int code) => {

            JsonObject data = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
            // For example, if the server reports 35 unseen, 20 is stored; this number later limits
            // how many defend entries are flagged new.
            unseenBattlesCount = Mathf.Min(data.Get<int>("unseen"), 20);
            if (OnUnseenBattlesCountChanged != null) {
                OnUnseenBattlesCountChanged();
            }

            if (callbackResult != null) {
                callbackResult(true);
            }
        },
        (string data, int code) => {

            if (callbackResult != null) {
                callbackResult(false);
            }


            // The error handler returns false for every failure here, whereas the journal list
            // handler returns true for a 404.
            return false;
        }
        );
    }

    public void GetBattleJournalList() {
        // If have no unseen battles & journals actual, no need to load once again
        if (unseenBattlesCount == 0 && isActual && journalAttack != null && journalDefend != null) {
            // On the cached path, an empty journal is reported as false, the same as a failed
            // load.
            if (journalAttack.Count == 0 && journalDefend.Count == 0) {
                if (OnGotBattleJournalList != null) {
                    OnGotBattleJournalList.Invoke(false);
                }
            } else {
                if (OnGotBattleJournalList != null) {
                    OnGotBattleJournalList.Invoke(true);
                }
            }

            return;
        }

        if (isGetJournalListRequestActive) {
            return;
        }
        isGetJournalListRequestActive = true;

        NetworkManager.Instance.GetBattleJournalList(
        (string response, int code) => {
            JsonArray data = SimpleJson.SimpleJson.DeserializeObject<JsonArray>(response);

            isActual = true;
            // Existing list objects are reused, so any reference taken earlier from the properties
            // sees the new contents.
            if (journalAttack != null) {
                journalAttack.Clear();
            } else {
                journalAttack = new List<BattleJournalEntry>();
            }
            if (journalDefend != null) {
                journalDefend.Clear();
            } else {
                journalDefend = new List<BattleJournalEntry>();
            }

            if (data != null) {
                // With an unseen count of 3 and defend entries D1 to D5, entries D1 to D3 are
                // flagged new and D4 and D5 are not; attack entries never use up the count.
                int newBattlesInJournalDefend = unseenBattlesCount;
                for (int i = 0; i < data.Count; ++i) {
                    JsonObject battleJournal = (JsonObject)data[i];

                    BattleJournalEntry entry = new BattleJournalEntry();
                    entry.UpdateInfo(battleJournal);

                    // If player attacking, put it to attack journal
                    if (entry.isPlayerAttacking) {
                        journalAttack.Add(entry);
                    }
                    // Defend
                    // Put to journal entry with isNew flag 
                    else {
                        if (newBattlesInJournalDefend > 0) {
                            newBattlesInJournalDefend--;
                            entry.setNew(true);
                        }
                        journalDefend.Add(entry);
                    }
                }
            }

            if (OnGotBattleJournalList != null) {
                OnGotBattleJournalList.Invoke(true);
            }

            isGetJournalListRequestActive = false;
        },
        (string data, int code) => {

            bool isNotFoundError = false;

            // A 404 is treated as an empty journal: both lists become empty, isActual is left
            // unchanged, listeners get false, and the handler returns true.
            if (code == 404) {
                journalAttack = new List<BattleJournalEntry>();
                journalDefend = new List<BattleJournalEntry>();
                isNotFoundError = true;
            }

            if (OnGotBattleJournalList != null) {
                OnGotBattleJournalList.Invoke(false);
            }

            isGetJournalListRequestActive = false;

            return isNotFoundError;
        }
        );
    }
}
