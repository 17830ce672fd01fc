/*
 * Loads chest experience rewards from the first object of the chest_configs array, one integer
 * each for common, rare and epic chests. Any later array entries are ignored.
 */
using SimpleJson;

public class ChestConfigs : BaseGameData
{
    public ChestConfigs() : base("chest_configs") { }

    public int expForCommon {
        get;
        private set;
    }

    public int expForRare {
        get;
        private set;
    }

    public int expForEpic {
        get;
        private set;
    }

    public override void Init(JsonArray json)
    {
        JsonObject data = (JsonObject) json[0];
        this.expForCommon = data.Get<int>("expForCommon");
        this.expForRare = data.Get<int>("expForRare");
        this.expForEpic = data.Get<int>("expForEpic");
    }
}
