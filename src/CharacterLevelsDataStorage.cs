/*
 * Singleton storage over the "character_levels" table that finds a row by level and keeps the
 * highest level among the objects passed to DataObjectReaded.
 */
using System.Linq;
using UnityEngine;

public class CharacterLevelsDataStorage : BaseDataStorage<CharacterLevelData>
{
    private static CharacterLevelsDataStorage instance = null;
    public int maxLevel { get; private set; }

    private CharacterLevelsDataStorage() : base("character_levels")
    {
        // Stays 0 if no object with a level above 0 is passed in.
        maxLevel = 0;
    }

    public static CharacterLevelsDataStorage Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new CharacterLevelsDataStorage();
            }
            return instance;
        }
    }

    public CharacterLevelData GetByLevel(int level)
    {
        // Returns null when no row has this level, and the first match when several do.
        return data.Values.Where(v => v.level == level).FirstOrDefault();
    }

    protected override void DataObjectReaded(CharacterLevelData obj)
    {
        // Keeps a running maximum, for example levels 3, 7, 5 leave maxLevel at 7.
        if(obj.level > maxLevel)
        {
            maxLevel = obj.level;
        }
    }
}
