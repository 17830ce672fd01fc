/// <summary>
/// Holds one row of card upgrade rewards: a level and the experience given for common, rare and
/// epic cards, read from flat JSON fields. Init always succeeds, so every row is stored under its
/// id.
/// </summary>
public class CardUpgradeRewardData : IDataStorageObject
{
    public CardUpgradeRewardData()
    {
    }

    public int expForCommon {
        private set;
        get;
    }

    public int expForRare {
        private set;
        get;
    }

    public int expForEpic {
        private set;
        get;
    }

    public int level {
        private set;
        get;
    }

    int id;

    public bool Init(SimpleJson.JsonObject info)
    {
        id = info.Get<int>("id");
        expForCommon = info.Get<int>("expForCommon");
        expForRare = info.Get<int>("expForRare");
        expForEpic = info.Get<int>("expForEpic");
        level = info.Get<int>("level");
        return true;
    }

    public int GetId()
    {
        return id;
    }
}
