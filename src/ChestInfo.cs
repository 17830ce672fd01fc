using SimpleJson;
using System;
using Inner;

/// <summary>
/// A battle chest in a slot or in the stash. Its type ("comn", "big", "magc") picks its row in
/// GameData.AfterBattleChests: T0 is the decrypt time in seconds, Cd the gold price to start
/// decrypting and Kt the sapphires per started hour of decrypt time for an instant decrypt. A
/// legacy wild chest ("lgcy") takes the magic chest's row times the wild-magic multipliers of
/// configs_player. The server's chest object: {"id", "chestType", "beginDecryptTs" (ms or null)}.
/// </summary>
public class ChestInfo
{
	public int dbId;
	public string chestType;
	/// <summary>Null until decrypting starts; the chest is decrypted decryptETA later.</summary>
	public DateTime? beginDecryptTs;
	public TimeSpan decryptETA;

	public bool IsLegacyWild
	{
		get { return chestType == AfterBattleChests.Legacy; }
	}

	public ChestInfo()
	{
	}

	/// <summary>A chest known only by its type, as a battle reply stashes it.</summary>
	public ChestInfo(string chestType)
	{
		SetType(chestType);
	}

	public void Init(JsonObject json)
	{
		dbId = json.Get<int>("id");
		SetType(json.Get<string>("chestType"));
		UpdateStartDecryptStatus(json);
	}

	private void SetType(string type)
	{
		chestType = type;
		decryptETA = TimeSpan.FromSeconds(GetConfig().T0 * (IsLegacyWild ? GameData.Instance.configsPlayerData.wildMagicChestOpenTimeMultiplier : 1));
	}

	private BattleChestConfig GetConfig()
	{
		return GameData.Instance.AfterBattleChests.GetData(IsLegacyWild ? AfterBattleChests.Magic : chestType);
	}

	public ChestStatus GetStatus()
	{
		if (!beginDecryptTs.HasValue)
			return ChestStatus.Encrypted;

		return GetTimeToDecrypt() > TimeSpan.Zero ? ChestStatus.Decrypting : ChestStatus.Decrypted;
	}

	public TimeSpan CalculateDecryptEta()
	{
		return decryptETA;
	}

	/// <summary>The time left, never below zero; the whole decrypt time before decrypting starts.</summary>
	public TimeSpan GetTimeToDecrypt()
	{
		if (!beginDecryptTs.HasValue)
			return decryptETA;

		TimeSpan left = beginDecryptTs.Value.Add(decryptETA).Subtract(ServerTime.Instance.Now());
		return left > TimeSpan.Zero ? left : TimeSpan.Zero;
	}

	/// <summary>Gold to start decrypting.</summary>
	public int CalculateDecryptPrice()
	{
		return GetConfig().Cd;
	}

	/// <summary>
	/// Sapphires to decrypt at once from the start, e.g. 2 per hour for a 3 h chest gives 6; the
	/// caller scales it down by the time already spent.
	/// </summary>
	public double CalculateInstaDecryptPrice()
	{
		double price = GetConfig().Kt * Math.Ceiling(decryptETA.TotalHours);
		return IsLegacyWild ? price * GameData.Instance.configsPlayerData.wildMagicChestInstantOpenPriceMultiplier : price;
	}

	public void StartDecrypt()
	{
		beginDecryptTs = ServerTime.Instance.Now();
	}

	/// <summary>Moves the start back by the whole decrypt time, so the chest is decrypted now.</summary>
	public void DecryptInstantly()
	{
		beginDecryptTs = ServerTime.Instance.Now().Subtract(decryptETA);
	}

	/// <summary>Takes the server's start of decrypting (the DecryptChest reply's chest object).</summary>
	public void UpdateStartDecryptStatus(JsonObject json)
	{
		beginDecryptTs = GameHelper.ParseDateTimeOrNull(json.Get<object>("beginDecryptTs"));
	}

	public string GetAnalyticsKey()
	{
		return GetConfig().AnalyticsKey;
	}

	/// <summary>
	/// The opening animation: CommonPrefabId (-1) the common chest, BigPrefabId (-2) the wild chest
	/// (big and legacy wild chests), MagicPrefabId the first shop chest.
	/// </summary>
	public int GetAnimationPrefabId()
	{
		if (chestType == AfterBattleChests.Common)
			return AfterBattleChests.CommonPrefabId;
		if (chestType == AfterBattleChests.Big || IsLegacyWild)
			return AfterBattleChests.BigPrefabId;
		return AfterBattleChests.MagicPrefabId;
	}
}
