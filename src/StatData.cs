/*
 * Reads an item's combat stats from a JSON object in the constructor: seven single values plus
 * four min and max pairs taken from nested objects, all as integers.
 */
using SimpleJson;

public class StatData
{
	public int CritMultiplier { get; private set; }

	public int HpRegen { get; private set; }

	public int ManaMax { get; private set; }

	public int ManaRegen { get; private set; }

	public int MForce { get; private set; }

	public int PForce { get; private set; }

	public int ManaValue { get; private set; }

	public int DamageMin { get; private set; }

	public int DamageMax { get; private set; }

	public int HpMin { get; private set; }

	public int HpMax { get; private set; }

	public int CritChanceMin { get; private set; }

	public int CritChanceMax { get; private set; }

	public int AvoidChanceMin { get; private set; }

	public int AvoidChanceMax { get; private set; }

	public StatData(JsonObject info)
	{
		CritMultiplier = info.Get<int>("critMultiplier");
		HpRegen = info.Get<int>("hpRegen");
		ManaMax = info.Get<int>("manaMax");
		ManaRegen = info.Get<int>("manaRegen");
		// The JSON keys mforc and pforc fill MForce and PForce.
		MForce = info.Get<int>("mforc");
		PForce = info.Get<int>("pforc");
		ManaValue = info.Get<int>("manaValue");
		// damage, hp, critChance and avoidChance each hold a nested object with min and max keys;
		// one local is reused for all four.
		JsonObject jsonObject = info.Get<JsonObject>("damage");
		DamageMin = jsonObject.Get<int>("min");
		DamageMax = jsonObject.Get<int>("max");
		jsonObject = info.Get<JsonObject>("hp");
		HpMin = jsonObject.Get<int>("min");
		HpMax = jsonObject.Get<int>("max");
		jsonObject = info.Get<JsonObject>("critChance");
		CritChanceMin = jsonObject.Get<int>("min");
		CritChanceMax = jsonObject.Get<int>("max");
		jsonObject = info.Get<JsonObject>("avoidChance");
		AvoidChanceMin = jsonObject.Get<int>("min");
		AvoidChanceMax = jsonObject.Get<int>("max");
	}
}
