/*
 * Builds every server request URL as a string. Each public method names an api path and its
 * arguments, and the private Url method joins them onto the server base URL with an escaped query.
 * Arguments are passed as alternating name and value entries: values are formatted
 * culture-independently, bools are lower-cased and null values are dropped. Nothing here sends a
 * request or keeps state; each call rebuilds its URL from the current BuildConfig and platform
 * values.
 */
using System;
using System.Globalization;
using System.Text;

/// <summary>
/// The server's request URLs: absolute, on BuildConfig's server base URL, arguments in the query
/// (escaped). The profile request carries the device's client id and secret when it has them.
/// </summary>
public static class HttpRequestsHelper
{
	/// <summary>
	/// Appends "api/" and the path straight after GetServerUrl(), with no separator added, then
	/// adds the query pairs. Example: Url("cards/buy", "id", 5, "n", 2) gives the server URL
	/// followed by api/cards/buy?id=5&amp;n=2.
	/// </summary>
	private static string Url(string path, params object[] query)
	{
		var sb = new StringBuilder(BuildConfig.Instance.GetServerUrl()).Append("api/").Append(path);
		// Steps two entries at a time: query[i] is the name and query[i + 1] its value. With an
		// odd count the last name has no value and is never read.
		for (int i = 0; i + 1 < query.Length; i += 2)
		{
			// A null value drops the whole pair, name included, so an optional argument such as a
			// missing client id leaves no trace in the URL.
			if (query[i + 1] == null)
			{
				continue;
			}
			// The separator depends on whether the text built so far already holds '?': the first
			// written pair gets '?' and each later pair gets '&'. Names are appended as given,
			// without escaping; only values are escaped.
			sb.Append(sb.ToString().Contains("?") ? '&' : '?').Append(query[i]).Append('=');
			// bool.ToString() gives "True" or "False", so bools are lower-cased to true or false.
			// Other values use the invariant culture, so 1.5 stays "1.5" even where the local
			// culture writes a comma. An enum formats to its member name.
			var value = query[i + 1] is bool ? query[i + 1].ToString().ToLowerInvariant() : Convert.ToString(query[i + 1], CultureInfo.InvariantCulture);
			// Percent-escapes the value, so a space, '&', '=' or '#' inside user text stays part
			// of this one value. For example, "a b" is sent as a%20b.
			sb.Append(Uri.EscapeDataString(value));
		}
		return sb.ToString();
	}

	/// <summary>
	/// Paths with no arguments return only the base URL with api/ and the path, e.g. the base URL
	/// followed by api/time.
	/// </summary>
	public static string GetApiPathServerTime() { return Url("time"); }
	public static string GetApiPathPing() { return Url("ping"); }
	public static string GetApiPathLogEvent() { return Url("log/event"); }
	public static string GetApiPathLiveUpdates() { return Url("live-updates"); }
	public static string GetApiPathGetProfileAndroid()
	{
		var platform = PlatformPlugins.Instance.platform;
		// Both values come from the platform plugin on every call. If either is null, that pair is
		// left out and the request carries whichever one remains.
		return Url("profile/android", "clientId", platform.GetClientId(), "clientSecret", platform.GetClientSecret());
	}

	public static string GetApiPathGetPublicProfile(string profileId) { return Url("profile/public", "id", profileId); }
	/// <summary>
	/// ids is a single string and is escaped as one value, so any separators inside it are escaped
	/// along with the rest.
	/// </summary>
	public static string GetApiPathListFriends(string ids) { return Url("profile/friends", "ids", ids); }
	public static string GetApiPathGetCurrentSapphires() { return Url("currency/sapphires"); }
	public static string GetApiPathGetCurrentDust() { return Url("currency/dust"); }
	public static string GetApiPathGetUserCharacter() { return Url("character"); }
	public static string GetApiPathAddUserCharacter() { return Url("character/add"); }
	public static string GetApiPathGetRunesPowerTs() { return Url("character/runes-power"); }
	/// <summary>
	/// The TutorialGroup value goes into the query by its member name, not its number.
	/// </summary>
	public static string GetApiPathTutorialIncr(TutorialGroup group) { return Url("character/tutorial", "group", group); }
	/// <summary>
	/// Leaderboards passes the number of rows it already holds as skip and
	/// GameConfig.PaginationLimit as limit, so successive calls ask for successive pages.
	/// </summary>
	public static string GetApiPathLeaderboardAll(int skip, int limit) { return Url("leaderboard/all", "skip", skip, "limit", limit); }
	/// <summary>
	/// The two friends overloads share one path: one sends a crc integer, the other the ids string.
	/// A null ids drops that pair entirely.
	/// </summary>
	public static string GetApiPathLeaderboardFriends(int skip, int limit, int crc) { return Url("leaderboard/friends", "skip", skip, "limit", limit, "crc", crc); }
	public static string GetApiPathLeaderboardFriends(int skip, int limit, string ids) { return Url("leaderboard/friends", "skip", skip, "limit", limit, "ids", ids); }
	public static string GetApiPathCountUnseen() { return Url("journal/unseen"); }
	public static string GetApiPathBattleJournalList() { return Url("journal/list"); }
	public static string GetApiPathSwitchDeck(int deckId) { return Url("cards/switch-deck", "deck", deckId); }
	public static string GetApiPathSwapDeckCards(int deckCardId, int collectionCardId) { return Url("cards/swap", "deckCard", deckCardId, "collectionCard", collectionCardId); }
	public static string GetApiPathUpgradeCard(int cardId) { return Url("cards/upgrade", "id", cardId); }
	public static string GetApiPathCardsAssortment() { return Url("cards/assortment"); }
	public static string GetApiPathBuyCard(int cardId, int nCards) { return Url("cards/buy", "id", cardId, "n", nCards); }
	public static string GetApiPathMasterCardInfo() { return Url("master-card/info"); }
	public static string GetApiPathUpgradeMasterCard() { return Url("master-card/upgrade"); }
	public static string GetApiPathUpgradeMasterCardInstantly() { return Url("master-card/upgrade-instantly"); }
	public static string GetApiPathFinishUpgradeMasterCard() { return Url("master-card/finish-upgrade"); }
	public static string GetApiPathChestsInfo() { return Url("chests/info"); }
	public static string GetApiPathBuyChestSlot() { return Url("chests/buy-slot"); }
	public static string GetApiPathDecryptChest(int chestId) { return Url("chests/decrypt", "id", chestId); }
	public static string GetApiPathDecryptInstantlyChest(int chestId) { return Url("chests/decrypt-instantly", "id", chestId); }
	public static string GetApiPathOpenChest(int chestId) { return Url("chests/open", "id", chestId); }
	public static string GetApiPathUnstashChest() { return Url("chests/unstash"); }
	public static string GetApiPathOpenDailyChest() { return Url("chests/open-daily"); }
	public static string GetApiPathOpenKingChest() { return Url("chests/open-king"); }
	public static string GetApiPathDailyAcceleration() { return Url("chests/daily-acceleration"); }
	public static string GetApiPathBuyInstantChest(int chestId) { return Url("chests/buy-instant", "id", chestId); }
	public static string GetApiPathGetDailyEpicChestGuaranteedCard(int chestId) { return Url("chests/epic/guaranteed-card", "id", chestId); }
	public static string GetApiPathGetDailyEpicChestIsAvailable() { return Url("chests/epic/available"); }
	public static string GetApiPathBuyDailyEpicChest(int chestId) { return Url("chests/epic/buy", "id", chestId); }
	public static string GetApiPathGoldMineInfo() { return Url("gold-mine/info"); }
	public static string GetApiPathMoveMineGoldToSilo() { return Url("gold-mine/move-to-silo"); }
	public static string GetApiPathUpgradeGoldMine() { return Url("gold-mine/upgrade"); }
	public static string GetApiPathUpgradeGoldMineInstantly() { return Url("gold-mine/upgrade-instantly"); }
	public static string GetApiPathFinishUpgradeGoldMine() { return Url("gold-mine/finish-upgrade"); }
	public static string GetApiPathGoldSiloInfo() { return Url("gold-silo/info"); }
	public static string GetApiPathUpgradeGoldSilo() { return Url("gold-silo/upgrade"); }
	public static string GetApiPathUpgradeGoldSiloInstantly() { return Url("gold-silo/upgrade-instantly"); }
	public static string GetApiPathFinishUpgradeGoldSilo() { return Url("gold-silo/finish-upgrade"); }
	public static string GetApiPathWorkshopInfo() { return Url("workshop/info"); }
	public static string GetApiPathUpgradeWorkshop() { return Url("workshop/upgrade"); }
	public static string GetApiPathUpgradeWorkshopInstantly() { return Url("workshop/upgrade-instantly"); }
	public static string GetApiPathFinishUpgradeWorkshop() { return Url("workshop/finish-upgrade"); }
	public static string GetApiPathSwapItems(int currItemDbId, int newItemDbId) { return Url("items/swap", "current", currItemDbId, "new", newItemDbId); }
	public static string GetApiPathUpgradeItem(int itemDbId) { return Url("items/upgrade", "id", itemDbId); }
	public static string GetApiPathUpgradeItemInstantly() { return Url("items/upgrade-instantly"); }
	public static string GetApiPathCancelItemUpgrade() { return Url("items/cancel-upgrade"); }
	public static string GetApiPathMoveUpgradedItemToInventory() { return Url("items/take-upgraded"); }
	public static string GetApiPathBreakItem(int itemDbId) { return Url("items/break", "id", itemDbId); }
	public static string GetApiPathRunesList() { return Url("runes/list"); }
	public static string GetApiPathPutRuneInSlot(int runeDbId, int slotNum) { return Url("runes/equip", "id", runeDbId, "slot", slotNum); }
	public static string GetApiPathUnequipRune(int slotNum) { return Url("runes/unequip", "slot", slotNum); }
	public static string GetApiPathSwapRunes(int newRuneDbId, int slotNum) { return Url("runes/swap", "id", newRuneDbId, "slot", slotNum); }
	public static string GetApiPathChargeRune(int runeDbId) { return Url("runes/charge", "id", runeDbId); }
	public static string GetApiPathChargeRuneInstantly() { return Url("runes/charge-instantly"); }
	public static string GetApiPathMoveChargedRuneToInventory() { return Url("runes/take-charged"); }
	public static string GetApiPathCancelRuneCharge() { return Url("runes/cancel-charge"); }
	public static string GetApiPathRunesSlotsInfo() { return Url("runes/slots"); }
	public static string GetApiPathBuyRuneSlot(int slotNum) { return Url("runes/buy-slot", "slot", slotNum); }
	public static string GetApiPathShopInfo() { return Url("shop/info"); }
	public static string GetApiPathBuyShopSlot(int slotId) { return Url("shop/buy-slot", "id", slotId); }
	public static string GetApiPathMakeMePurchase() { return Url("shop/purchase"); }
	public static string GetApiPathFindBattle() { return Url("battle/find"); }
	public static string GetApiPathStartBattle() { return Url("battle/start"); }
	/// <summary>
	/// All three round values are plain integers placed in the query; no request body is built
	/// here.
	/// </summary>
	public static string GetApiPathPlayRound(int discardTick, int cardIndex, int cardTick) { return Url("battle/round", "discardTick", discardTick, "cardIndex", cardIndex, "cardTick", cardTick); }
	public static string GetApiPathBattleSync() { return Url("battle/sync"); }
	public static string GetApiPathBattleFinalSync() { return Url("battle/final-sync"); }
	public static string GetApiPathGetAccountLinkData() { return Url("account/link-data"); }
	public static string GetApiPathGenerateAccountLinkCode() { return Url("account/link-code"); }
	/// <summary>
	/// A code typed by the user is escaped like any other value, so stray characters cannot add
	/// extra query parameters.
	/// </summary>
	public static string GetApiPathAccountLink(string code) { return Url("account/link", "code", code); }
	public static string GetApiPathAccountUnlink() { return Url("account/unlink"); }
	public static string GetApiPathMakeNewClan() { return Url("clans/create"); }
	/// <summary>
	/// The clan id is taken as a string; ModifyClanPanel passes clanId.ToString().
	/// </summary>
	public static string GetApiPathModifyClan(string clid) { return Url("clans/modify", "clid", clid); }
	public static string GetApiPathGetClan(string clanId) { return Url("clans/get", "clid", clanId); }
	public static string GetApiPathJoinInClan(string clanId) { return Url("clans/join", "clid", clanId); }
	public static string GetApiPathApplyRequest(string clanId) { return Url("clans/apply", "clid", clanId); }
	public static string GetApiPathGetCurrentRequest() { return Url("clans/current-request"); }
	public static string GetApiPathWithdrawRequest() { return Url("clans/withdraw-request"); }
	public static string GetApiPathListRequests(int skip, int limit) { return Url("clans/requests", "skip", skip, "limit", limit); }
	public static string GetApiPathListMembers(string clid, int skip, int limit) { return Url("clans/members", "clid", clid, "skip", skip, "limit", limit); }
	public static string GetApiPathDeclineRequest(string cid) { return Url("clans/decline", "cid", cid); }
	public static string GetApiPathAcceptRequest(string cid) { return Url("clans/accept", "cid", cid); }
	public static string GetApiPathLeaveClan() { return Url("clans/leave"); }
	public static string GetApiPathKickMember(string cid) { return Url("clans/kick", "cid", cid); }
	public static string GetApiPathImproveMember(string cid) { return Url("clans/promote", "cid", cid); }
	public static string GetApiPathLowerMember(string cid) { return Url("clans/demote", "cid", cid); }
	public static string GetApiPathDissolveClan() { return Url("clans/dissolve"); }
	public static string GetApiPathListClans(int skip, int limit) { return Url("clans/list", "skip", skip, "limit", limit); }
	/// <summary>
	/// Free search text from the user; escaping keeps characters such as '&amp;' or '#' inside the
	/// q value.
	/// </summary>
	public static string GetApiPathSearchForClansList(string query) { return Url("clans/search", "q", query); }
	/// <summary>
	/// The proposed clan name is escaped whole, spaces included.
	/// </summary>
	public static string GetApiPathCheckClanName(string name) { return Url("clans/check-name", "name", name); }
	/// <summary>
	/// cardId is a string here, unlike the int card ids the cards/ paths take.
	/// </summary>
	public static string GetApiPathMakeAlms(string cardId) { return Url("clans/alms/ask", "card", cardId); }
	public static string GetApiPathListAlms(int skip, int limit) { return Url("clans/alms/list", "skip", skip, "limit", limit); }
	public static string GetApiPathGiveAlms(string cid) { return Url("clans/alms/give", "cid", cid); }
	public static string GetApiPathAlmsStats() { return Url("clans/alms/stats"); }
	public static string GetApiPathFetchMessagesSubscribe() { return Url("chat/subscribe"); }
	public static string GetApiPathFetchMessagesLP() { return Url("chat/poll"); }
	/// <summary>
	/// fromcat is a double; invariant formatting keeps '.' as the decimal separator, e.g. 1234.5 is
	/// sent as from=1234.5.
	/// </summary>
	public static string GetApiPathListMessages(double fromcat, int skip, int limit) { return Url("chat/list", "from", fromcat, "skip", skip, "limit", limit); }
	public static string GetApiPathPostMessage() { return Url("chat/post"); }
	/// <summary>
	/// Each cheat path with a bool sends it lower-cased, e.g. cheats/inf-gold?enable=true.
	/// </summary>
	public static string GetApiPathCheatContentLockdown(bool disable) { return Url("cheats/content-lockdown", "disable", disable); }
	public static string GetApiPathCheatExpReward(bool disable) { return Url("cheats/exp-reward", "disable", disable); }
	public static string GetApiPathCheatAlwaysWildMagic(bool enable) { return Url("cheats/always-wild-magic", "enable", enable); }
	public static string GetApiPathCheatNeverWildMagic(bool disable) { return Url("cheats/never-wild-magic", "disable", disable); }
	public static string GetApiPathCheatAlwaysWin(bool enable) { return Url("cheats/always-win", "enable", enable); }
	public static string GetApiPathCheatUnlockRunesSlots(bool unlock) { return Url("cheats/unlock-rune-slots", "unlock", unlock); }
	public static string GetApiPathCheatInfCards(bool enable) { return Url("cheats/inf-cards", "enable", enable); }
	public static string GetApiPathCheatInfDust(bool enable) { return Url("cheats/inf-dust", "enable", enable); }
	public static string GetApiPathCheatInfGold(bool enable) { return Url("cheats/inf-gold", "enable", enable); }
	public static string GetApiPathCheatInfSapphires(bool enable) { return Url("cheats/inf-sapphires", "enable", enable); }
	public static string GetApiPathCheatDropProfile() { return Url("cheats/drop-profile"); }
	public static string GetApiPathCheatDust(int dust) { return Url("cheats/dust", "amount", dust); }
	public static string GetApiPathCheatGold(int gold) { return Url("cheats/gold", "amount", gold); }
	/// <summary>
	/// The sapphire amount is a double and is formatted like fromcat, whereas the gold and dust
	/// amounts above are ints.
	/// </summary>
	public static string GetApiPathCheatSapphires(double sapphires) { return Url("cheats/sapphires", "amount", sapphires); }
	public static string GetApiPathCheatAddCards() { return Url("cheats/add-cards"); }
	public static string GetApiPathCheatDropTutorial() { return Url("cheats/drop-tutorial"); }
	public static string GetApiPathCheatDeactivateBots() { return Url("cheats/deactivate-bots"); }
	public static string GetApiPathCheatProduceBots() { return Url("cheats/produce-bots"); }
}
