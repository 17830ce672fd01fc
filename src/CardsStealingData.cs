using SimpleJson;

/// <summary>
/// Card stealing balance.
/// </summary>
public class CardsStealingData : BaseGameData
{
	public int T0, Kt, X, Cd;

	/// <summary>
	/// Only the first element of the array is read; further entries are ignored.
	/// </summary>
	public CardsStealingData() : base("cards_stealing_coefficients") {}

	public override void Init(JsonArray json)
	{
		// Requires at least one element in the array, otherwise the index throws.
		JsonObject game0 = (JsonObject)json[0];
		Kt = game0.Get<int>("Kt");
		T0 = game0.Get<int>("T0");
		X = game0.Get<int>("X");
		Cd = game0.Get<int>("Cd");
	}
}
