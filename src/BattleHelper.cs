using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;
using UnityEngine;

/// <summary>
/// Shared helpers of the battle rules: the battle data registry (cards, actions, effects, item
/// effects and combos register into it while the balance loads), the seeded random numbers, the
/// animation durations in ticks, and small maths, list and sort helpers. Everything here is
/// deterministic, so a battle re-simulated from the same seeds and inputs ends the same way.
/// </summary>
public static class BattleHelper
{
    /// <summary>
    /// Resources text asset: an object of animation name -> duration in ticks (50 per second).
    /// </summary>
    public const string AnimationsConfigName = "config_animations";

    public static BattleData battleData = new BattleData();

    private static fgRandom random = new fgRandom(0);
    private static Dictionary<string, int> animations;

    #region Lookups
    public static BattleCardInfo GetBattleCard(int uid)
    {
        BattleCardInfo info;
        battleData.cardsInfo.TryGetValue(uid, out info);
        return info;
    }

    public static BattleActionInfo GetSpecialActionInfo(int uid)
    {
        BattleActionInfo info;
        battleData.actions.TryGetValue(uid, out info);
        return info;
    }

    public static EffectInfo GetEffectInfo(int uid)
    {
        EffectInfo info;
        battleData.effects.TryGetValue(uid, out info);
        return info;
    }

    /// <summary>
    /// By default the original entry (its subclass carries the special effect data); with dynamic
    /// set, the level-scaled base-class copy that SetItemStat writes.
    /// </summary>
    public static ItemEffectData GetItemEffectData(int uid, bool dynamic = false)
    {
        ItemEffectData data;
        (dynamic ? battleData.itemEffectsDynamic : battleData.itemEffects).TryGetValue(uid, out data);
        return data;
    }

    public static ComboInfo[] GetAllCombos()
    {
        return battleData.combos.Values.ToArray();
    }

    /// <summary>
    /// True for effects that are not the stats of an equipment item (items_new, whose uid is the item
    /// id): those stats come through GetItemStat instead, so they are not counted twice.
    /// </summary>
    public static bool IsNotEquip(int effUid)
    {
        return ItemsNewDataStorage.Instance.GetById(effUid) == null;
    }

    /// <summary>
    /// Stats of an equipped item for the owner with the given id, or null when the item has no stat
    /// data. The player's stats are the ones SetItemStat already rolled; others are rolled here
    /// the same way, from the owner's seed and the item id, and scaled by 1.11 per level.
    /// </summary>
    public static ItemStats GetItemStat(int id, int itemId, int level, bool isPlayer)
    {
        ItemNewData item = ItemsNewDataStorage.Instance.GetById(itemId);
        if (item == null || item.StatData == null) return null;
        StatData data = item.StatData;
        ItemStats stats = new ItemStats { critMultoplayer = data.CritMultiplier, hpRegen = data.HpRegen, manaMax = data.ManaMax, manaRegen = data.ManaRegen, manaValue = data.ManaValue };
        ItemEffectData rolled;
        if (isPlayer && battleData.itemEffectsDynamic.TryGetValue(item.ItemDataUid, out rolled))
        {
            stats.damage = rolled.damage;
            stats.hpMax = rolled.hpMax;
            stats.critChance = rolled.critChance;
            stats.avoidChance = rolled.avoidChance;
            return stats;
        }
        fgRandom rnd = new fgRandom(GetSeedByCharacterId(id) + (uint)itemId);
        double[] v = { Roll(rnd, data.DamageMin, data.DamageMax), Roll(rnd, data.HpMin, data.HpMax), Roll(rnd, data.CritChanceMin, data.CritChanceMax), Roll(rnd, data.AvoidChanceMin, data.AvoidChanceMax) };
        for (int i = 0; i < level; i++)
            for (int j = 0; j < v.Length; j++)
                v[j] = i + 1 == level ? Mathf.CeilToInt((float)v[j] * GameConfig.UpgradeCoefficient) : (float)v[j] * GameConfig.UpgradeCoefficient;
        stats.damage = v[0];
        stats.hpMax = v[1];
        stats.critChance = v[2];
        stats.avoidChance = v[3];
        return stats;
    }

    static int Roll(fgRandom rnd, int min, int max)
    {
        return Mathf.CeilToInt((float)rnd.NextUInt() / (float)uint.MaxValue * (max - min)) + min;
    }
    #endregion

    #region Random
    public static void InitRandom(uint seed)
    {
        random = new fgRandom(seed);
    }

    /// <summary>
    /// An int in [min, maxExclusive); min when the range is empty (no draw is taken then).
    /// </summary>
    public static int RandomRange(BattleModel model, int min, int maxExclusive)
    {
        if (maxExclusive <= min) return min;
        model.randomCounter++;
        return min + (int)(random.NextUInt() % (uint)(maxExclusive - min));
    }

    /// <summary>
    /// Rolls a chance given in percent, to 0.01%. 0 or less never hits and 100 or more always does,
    /// both without a draw.
    /// </summary>
    public static bool CheckChance(BattleModel model, double percent)
    {
        if (percent <= 0) return false;
        if (percent >= 100) return true;
        return RandomRange(model, 0, 10000) < percent * 100;
    }

    public static uint GetSeedByCharacterId(int id)
    {
        return unchecked((uint)id * 2654435761u + 0x6D2B79F5u);
    }
    #endregion

    /// <summary>
    /// Duration in ticks from the animations config, 0 for an unknown name (callers use 0 to tell
    /// that an animation does not exist).
    /// </summary>
    public static int GetAnimationDuration(string name)
    {
        if (animations == null)
        {
            animations = new Dictionary<string, int>();
            TextAsset asset = Resources.Load<TextAsset>(AnimationsConfigName);
            if (asset != null)
                foreach (KeyValuePair<string, object> entry in SimpleJson.SimpleJson.DeserializeObject<JsonObject>(asset.text))
                    animations[entry.Key] = Convert.ToInt32(entry.Value);
        }
        int ticks;
        return name != null && animations.TryGetValue(name, out ticks) ? ticks : 0;
    }

    #region Maths, lists, sorting
    /// <summary>
    /// Rounds to 2 decimals, halves away from zero.
    /// </summary>
    public static double RoundDouble(double value)
    {
        return Math.Round(value, 2, MidpointRounding.AwayFromZero);
    }

    public static double Abs(double value)
    {
        return Math.Abs(value);
    }

    public static double Clamp(double value, double min, double max)
    {
        return value < min ? min : (value > max ? max : value);
    }

    public static int Min(int a, int b)
    {
        return Math.Min(a, b);
    }

    public static double GetPercent(double value)
    {
        return value / 100;
    }

    public static bool ListContains<T>(List<T> list, T item)
    {
        return list != null && list.Contains(item);
    }

    public static void SortBattleCards(int[] cards, bool ascending)
    {
        Array.Sort(cards);
        if (!ascending) Array.Reverse(cards);
    }

    /// <summary>
    /// Stable sort by hp, highest first unless ascending; equal units keep their slot order.
    /// </summary>
    public static List<UnitModel> SortUnitsByHp(List<UnitModel> units, bool ascending = false)
    {
        return ascending ? units.OrderBy(u => u.hp).ToList() : units.OrderByDescending(u => u.hp).ToList();
    }

    public static List<UnitModel> SortUnitsByPriority(List<UnitModel> units)
    {
        return units.OrderBy(u => u.priority).ToList();
    }
    #endregion

    public static void Log(string message)
    {
        Debug.Log(message);
    }
}
