/*
 * Holds four integer card-stealing coefficients read from the first object of the
 * "cards_stealing_coefficients" balance array.
 */
using SimpleJson;

/// <summary>
/// Card stealing balance.
/// </summary>
public class CardsStealingData : BaseGameData
{
	public int T0, Kt, X, Cd;

	public CardsStealingData() : base("cards_stealing_coefficients") {}

	public override void Init(JsonArray json)
	{
		JsonObject data = (JsonObject)json[0];
		Kt = data.Get<int>("Kt");
		T0 = data.Get<int>("T0");
		X = data.Get<int>("X");
		Cd = data.Get<int>("Cd");
	}
}
