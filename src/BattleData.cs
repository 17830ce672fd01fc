/*
 * Holds battle configuration data: unit stat templates, cards, special actions and effect
 * instances, plus BattleData, which stores looked-up definitions by uid.
 * BattleController.SpawnUnit copies a BattleUnitInfo into a live unit and adds its equipment
 * bonuses. The Add methods on BattleData keep the first definition registered under each uid and
 * ignore later duplicates.
 */
using System.Collections.Generic;

public class BattleUnitInfo
{
    public string animationName;
    public string name;
    public bool isTank;
    public int deathDuration;
    public int specialActionUID;
    public int deathActionUID;
    public List<int> equipmentEffects;
    /// <summary>
    /// SpawnUnit reads this only for the character. Keys below 99 are skipped, and each key and
    /// value pair is passed to BattleHelper.GetItemStat.
    /// </summary>
    public Dictionary<int, int> equipment;
    public Dictionary<ItemType, string> equipmentVisual;
    public List<int> itemsId;

    public double hpMax;
    public double hpRegeneration;
    public double manaMax;
    public double manaRegeneration;
    /// <summary>
    /// SpawnUnit copies this into the unit's starting mana before item bonuses, so a unit starts
    /// with 1 mana unless the value is overridden.
    /// </summary>
    public double manaValue = 1;
    public double damage;
    public double critChance;
    public double critMultiplier;
    public double avoidChance;
    public bool hasNormalAttack;

    /// <summary>
    /// For the enemy character, CreateBattleModel copies these into the model, where they set the
    /// enemy's card-swap chance.
    /// </summary>
    public int pForce;
    public int mForce;

    public int swarmCreaturesAmount;
}

public class BattleCardInfo
{
    public int uid;
    public int id;
    public int level;
    public int actionUID;
    public CardSchool cardSchool;
    public CardType cardType;
    public string[] vFxCache;
}

public class BattleActionInfo
{
    public int uid;
    public ActionType type;

    //UI
    public double manaCost;
    public bool isSacrifice;

    //Target
    public ActionTarget targetType;
    public bool targetEnemy;
    public int targetCount;

    //Damage
    public double damage;
    public double manaBurn;
    public double lifeSteal;
    public bool dispell;

    //Heal
    public double healPoints;

    //Effect
    public List<int> effects;

    //Summon
    public BattleUnitInfo creatureInfo;
    public int creaturesAmount;

    //Buff
    public bool purge;
    public double precision;
    public double targetManaCost;

    //Common
    public string vFx;
    public bool useQueue;

    //Label
    public string textLabel;

    //Creature
    public bool ignoreMiss;

    public double chance;
}

public class EffectObject
{
    public int effectUID;
    public int ownerId;

    public EffectInfo bonus;
    public int lifeTime;
}

public class UnitVO
{
    public double hp;
    public double mp;
}

public class BattleData
{
    /// <summary>
    /// Every registry is keyed by the uid field of the object it stores.
    /// </summary>
    public Dictionary<int, EffectInfo> effects = new Dictionary<int, EffectInfo>();
    public Dictionary<int, BattleActionInfo> actions = new Dictionary<int, BattleActionInfo>();
    public Dictionary<int, ItemEffectData> itemEffects = new Dictionary<int, ItemEffectData>();
    public Dictionary<int, ItemEffectData> itemEffectsDynamic = new Dictionary<int, ItemEffectData>();
    public Dictionary<int, BattleCardInfo> cardsInfo = new Dictionary<int, BattleCardInfo>();
    public Dictionary<int, ComboInfo> combos = new Dictionary<int, ComboInfo>();

    /// <summary>
    /// The first registration wins. A later object with the same uid is silently dropped, so data
    /// loaded earlier cannot be overwritten.
    /// </summary>
    public void AddEffectInfo(EffectInfo eff)
    {
        if (!effects.ContainsKey(eff.uid))
            effects.Add(eff.uid, eff);
    }
    public void AddSpecialActionInfo(BattleActionInfo action)
    {
        if (!actions.ContainsKey(action.uid))
            actions.Add(action.uid, action);
    }
    /// <summary>
    /// The dynamic and default versions go into separate dictionaries, each keyed by its own uid. A
    /// duplicate in one does not block adding to the other.
    /// </summary>
    public void AddItemEffectData(ItemEffectData dataDynamic, ItemEffectData dataDefault)
    {
        if (!itemEffectsDynamic.ContainsKey(dataDynamic.uid))
            itemEffectsDynamic.Add(dataDynamic.uid, dataDynamic);
        if (!itemEffects.ContainsKey(dataDefault.uid))
            itemEffects.Add(dataDefault.uid, dataDefault);
    }
    public void AddBattleCardInfo(BattleCardInfo card)
    {
        if (!cardsInfo.ContainsKey(card.uid))
            cardsInfo.Add(card.uid, card);
    }
    public void AddComboInfo(ComboInfo combo)
    {
        if (!combos.ContainsKey(combo.uid))
            combos.Add(combo.uid, combo);
    }
}
