/// <summary>
/// Reads a character's base combat stats from JSON. Health, crit and mana values come in pairs from
/// nested hp, crit and mana objects. Init always reports success, and GetId gives the storage its
/// key.
/// </summary>
public class CharacterData : IDataStorageObject
{
    /// <summary>
    /// Fixed value that every Init copies into swarmCreaturesAmount; it is never read from the
    /// JSON.
    /// </summary>
    const int CharacterCreaturesAmount = -1;

    int id;

    public CharacterData()
    {
    }

    public string animationName {
        private set;
        get;
    }

    public string icon {
        private set;
        get;
    }

    public double damage {
        private set;
        get;
    }

    public double avoidChance {
        private set;
        get;
    }

    public double hpMax {
        private set;
        get;
    }

    public double hpRegen {
        private set;
        get;
    }

    public double critChance {
        private set;
        get;
    }

    public double critValue {
        private set;
        get;
    }

    public double manaMax {
        private set;
        get;
    }

    public double manaRegen {
        private set;
        get;
    }

    public int swarmCreaturesAmount {
        private set;
        get;
    }

	public bool Init(SimpleJson.JsonObject data)
	{
		id = data.Get<int>("id");
		icon = data.Get<string>("icon");
		damage = data.Get<double>("damage");
		avoidChance = data.Get<double>("avoidChance");

		// The hp, crit and mana objects are used directly after the cast, so a record that lacks
		// one of them fails at the Get call instead of getting defaults.
		SimpleJson.JsonObject hp = (SimpleJson.JsonObject)data["hp"];
		hpMax = hp.Get<double>("value");
		hpRegen = hp.Get<double>("regen");

		SimpleJson.JsonObject crit = (SimpleJson.JsonObject)data["crit"];
		critChance = crit.Get<double>("chance");
		critValue = crit.Get<double>("value");

		SimpleJson.JsonObject mana = (SimpleJson.JsonObject)data["mana"];
		manaMax = mana.Get<double>("max");
		manaRegen = mana.Get<double>("regen");

		animationName = data.Get<string>("animationName");

		// Characters always get -1 here, whatever the record holds.
		swarmCreaturesAmount = CharacterCreaturesAmount;

		return true;
	}

    public int GetId()
    {
        return id;
    }
}
