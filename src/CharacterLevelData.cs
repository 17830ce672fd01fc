/// <summary>
/// One row of the character level table: the level, the experience needed for it and the sapphire
/// reward, read from flat JSON fields. Init always succeeds, so every row is stored by its id.
/// </summary>
public class CharacterLevelData : IDataStorageObject
{
    int id;

    public CharacterLevelData()
    {
    }

    public int level {
        private set;
        get;
    }

    public int experienceNeeded {
        private set;
        get;
    }

    public int sapphiresReward {
        private set;
        get;
    }

    public bool Init(SimpleJson.JsonObject data)
    {
        id = data.Get<int>("id");
        level = data.Get<int>("level");
        experienceNeeded = data.Get<int>("experienceNeeded");
        sapphiresReward = data.Get<int>("sapphiresReward");
        return true;
    }

    public int GetId()
    {
        return id;
    }
}
