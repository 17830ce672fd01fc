/*
 * Singleton storage over the "gold_mine_levels" table that looks up one mine row by its level
 * number.
 */
using System.Linq;
using UnityEngine;

public class GoldMineDataStorage : BaseDataStorage<GoldMineLevelData>
{
    private static GoldMineDataStorage instance = null;

    private GoldMineDataStorage() : base("gold_mine_levels")
    {

    }

    public static GoldMineDataStorage Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GoldMineDataStorage();
            }
            return instance;
        }
    }

    public GoldMineLevelData GetInfoByLevel(int level)
    {
        // Null when no row has this levelNum, and the first match when several do.
        return data.Values.Where(v => v.levelNum == level).FirstOrDefault();
    }
}
