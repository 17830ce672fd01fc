/*
 * Loads four integer multipliers for the wild magic mode from the "configs_player" balance entry,
 * filling its public fields when Init runs.
 */
using SimpleJson;

/// <summary>
/// Constants.
/// </summary>
public class ConfigsPlayerData : BaseGameData
{
	public ConfigsPlayerData() : base("configs_player") {}

	public int wildMagicChestOpenTimeMultiplier;
	public int wildMagicChestInstantOpenPriceMultiplier;
	public int wildMagicExpRewardMultiplier;
	public int wildMagicCardsMultiplier;

	public override void Init(JsonArray json)
	{
		// Only the first element of the array is read; any further objects are ignored.
		JsonObject data = (JsonObject)json[0];
		wildMagicChestOpenTimeMultiplier = data.Get<int>("wildMagicChestOpenTimeMultiplier");
		wildMagicChestInstantOpenPriceMultiplier = data.Get<int>("wildMagicChestInstantOpenPriceMultiplier");
		wildMagicExpRewardMultiplier = data.Get<int>("wildMagicExpRewardMultiplier");
		wildMagicCardsMultiplier = data.Get<int>("wildMagicCardsMultiplier");
	}
}
