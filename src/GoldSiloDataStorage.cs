/*
 * Singleton storage over the "gold_silo_levels" table that looks up one silo row by its level
 * number.
 */
using System.Linq;
using UnityEngine;

public class GoldSiloDataStorage : BaseDataStorage<GoldSiloLevelData>
{
    private static GoldSiloDataStorage instance = null;

    private GoldSiloDataStorage() : base("gold_silo_levels")
    {

    }

    public static GoldSiloDataStorage Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GoldSiloDataStorage();
            }
            return instance;
        }
    }

    public GoldSiloLevelData GetInfoByLevel(int level)
    {
        // Null when no row has this levelNum, and the first match when several do.
        return data.Values.Where(v => v.levelNum == level).FirstOrDefault();
    }
}
