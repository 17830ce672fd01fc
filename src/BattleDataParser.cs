/*
 * Turns JSON battle descriptions into item-effect, action, effect, unit and user records, and
 * registers most of them in BattleHelper.battleData as it parses. ParseUserInfo builds the
 * character through ParseUnitInfo. For creatures, ParseUnitInfo parses special and death actions
 * through ParseActionInfo, which parses nested effects through ParseEffectInfo and summoned
 * creatures through ParseUnitInfo again. Records therefore refer to one another by uid, and each
 * nested record is registered before its parent. GetPlayerBattleInfo builds the local player from
 * profile, storage and item-manager state instead of JSON. SetItemStat rolls seeded item stats
 * into the two per-id effect tables that ParseItemEffect registers into.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;

public class BattleDataParser
{
    /// <summary>
    /// Accepts two layouts. With "uid", the effect object sits at the top level and base stats sit
    /// under "data". Without it, both sit under "stats" and the id comes from "id". A subclass is
    /// chosen by the effect's type string, base stats are filled in, and a clone and the original
    /// are registered with battleData before the original is returned.
    /// </summary>
    public static ItemEffectData ParseItemEffect(JsonObject info)
    {
        ItemEffectData itemEffect, itemEffectClone;

        JsonObject effect;

        // The same "uid" test later picks the stat source, so both halves of the method must agree
        // on the layout.
        if (info.ContainsKey("uid")) 
            effect = info.Get<JsonObject>("effect");
        else {
            JsonObject stats = info.Get<JsonObject>("stats");
            effect = stats.Get<JsonObject>("effect");
        }
        // Without an effect object the result is a plain ItemEffectData with no description,
        // carrying only base stats.
        if (effect != null)
        {
            // A missing or unrecognised type string falls back to None, which reaches the default
            // case and yields a plain ItemEffectData.
            ItemSpecialType itemSpecialType = GameHelper.ParseEnum(effect.Get<string>("type"), ItemSpecialType.None);
            switch (itemSpecialType)
            {
                case ItemSpecialType.FreeCard:
                    ItemEffectFreeCardData itemEffectFreeCard = new ItemEffectFreeCardData();
                    itemEffectFreeCard.freeCardChance = effect.Get<double>("chance");
                    itemEffect = itemEffectFreeCard;
                    break;
                case ItemSpecialType.Damage:
                    ItemEffectDamageData itemEffectDamage = new ItemEffectDamageData();
                    itemEffectDamage.effectDamage = effect.Get<double>("effectDamage");
                    itemEffectDamage.lifeSteal = effect.Get<double>("lifeSteal");
                    itemEffectDamage.manaBurn = effect.Get<double>("manaBurn");
                    itemEffectDamage.dispell = effect.Get<bool>("dispell");
                    itemEffectDamage.effectsChance = effect.Get<double>("effectsChance");
                    itemEffectDamage.purge = effect.Get<bool>("purge");
                    itemEffectDamage.precision = effect.Get<double>("precision");
                    // Each nested effect is parsed and registered by ParseEffectInfo, and only its
                    // uid is kept here, so the effect record is reached through battleData by uid.
                    if (effect.ContainsKey("effects"))
                    {
                        JsonArray effects = (JsonArray)effect["effects"];
                        for (int i = 0; i < effects.Count; i++)
                        {
                            EffectInfo effectInfo = ParseEffectInfo((JsonObject)effects[i]);
                            itemEffectDamage.effects.Add(effectInfo.uid);
                        }
                    }
                    itemEffect = itemEffectDamage;
                    break;
                case ItemSpecialType.Revenge:
                    ItemEffectRevengeData itemEffectRevenge = new ItemEffectRevengeData();
                    // Revenge reads the same "effectDamage" key that the Damage case reads.
                    itemEffectRevenge.revengeDamage = effect.Get<double>("effectDamage");
                    itemEffect = itemEffectRevenge;
                    break;
                case ItemSpecialType.CardSchool:
                    ItemEffectCardSchoolData itemEffectCardSchool = new ItemEffectCardSchoolData();
                    itemEffectCardSchool.factor = effect.Get<double>("factor");
                    itemEffectCardSchool.school = GameHelper.ParseEnum(effect.Get<string>("school"), CardSchool.Unknown);
                    itemEffectCardSchool.actionType = GameHelper.ParseEnum(effect.Get<string>("specialType"), ActionType.Unknown);
                    itemEffectCardSchool.team = GameHelper.ParseEnum(effect.Get<string>("team"), TeamTarget.None);
                    itemEffect = itemEffectCardSchool;
                    break;
                case ItemSpecialType.ChangeManacost:
                    ItemEffectChangeManacostData itemEffectChangeManacost = new ItemEffectChangeManacostData();
                    itemEffectChangeManacost.factor = effect.Get<double>("factor");
                    itemEffectChangeManacost.cardTypeTarget = GameHelper.ParseEnum(effect.Get<string>("cardType"), CardTypeTarget.None);
                    itemEffectChangeManacost.teamTarget = GameHelper.ParseEnum(effect.Get<string>("team"), TeamTarget.None);
                    itemEffectChangeManacost.cardSchool = GameHelper.ParseEnum(effect.Get<string>("school"), CardSchool.Unknown);
                    itemEffect = itemEffectChangeManacost;
                    break;
                case ItemSpecialType.MagicImmunity:
                    ItemEffectMagicImmunityData itemEffectMagicImmunity = new ItemEffectMagicImmunityData();
                    itemEffectMagicImmunity.immunitychance = effect.Get<double>("chance");
                    itemEffectMagicImmunity.cardSchool = GameHelper.ParseEnum(effect.Get<string>("school"), CardSchool.Unknown);
                    itemEffect = itemEffectMagicImmunity;
                    break;
                case ItemSpecialType.MagicEchoe:
                    ItemEffectMagicEchoeData itemEffectMagicEchoe = new ItemEffectMagicEchoeData();
                    itemEffectMagicEchoe.echoeChance = effect.Get<double>("chance");
                    itemEffectMagicEchoe.cardTarget = GameHelper.ParseEnum(effect.Get<string>("cardType"), CardTypeTarget.None);
                    itemEffect = itemEffectMagicEchoe;
                    break;
                case ItemSpecialType.Shield:
                    ItemEffectShieldData itemEffectShield = new ItemEffectShieldData();
                    itemEffectShield.shieldChance = effect.Get<double>("chance");
                    // Only the exact string "enemy" sets targetEnemy; any other team value, or no
                    // team key, leaves it false.
                    itemEffectShield.targetEnemy = effect.Get<string>("team") == "enemy";
                    itemEffect = itemEffectShield;
                    break;
                case ItemSpecialType.BloodRage:
                    ItemEffectBloodRageData itemEffectBloodRage = new ItemEffectBloodRageData();
                    itemEffectBloodRage.rageDamage = effect.Get<double>("damage");
                    itemEffectBloodRage.rageCritChance = effect.Get<double>("critChance");
                    itemEffectBloodRage.rageAvoidChance = effect.Get<double>("avoidChance");
                    itemEffect = itemEffectBloodRage;
                    break;
                case ItemSpecialType.SkeletonPower:
                    ItemEffectSkeletonPowerData itemEffectSkeletonPower = new ItemEffectSkeletonPowerData();
                    // Both factors come from the single "factor" key, so HP and damage scale by
                    // the same amount.
                    itemEffectSkeletonPower.hpFactor = effect.Get<double>("factor");
                    itemEffectSkeletonPower.damageFactor = effect.Get<double>("factor");
                    itemEffect = itemEffectSkeletonPower;
                    break;
                case ItemSpecialType.WaterPurge:
                    ItemEffectWaterPurgeData itemEffectWaterPurge = new ItemEffectWaterPurgeData();
                    itemEffectWaterPurge.purge = effect.Get<bool>("purge");
                    itemEffectWaterPurge.team = GameHelper.ParseEnum(effect.Get<string>("team"), TeamTarget.None);
                    itemEffect = itemEffectWaterPurge;
                    break;
                case ItemSpecialType.StormDispell:
                    ItemEffectStormDispellData itemEffectStormDispell = new ItemEffectStormDispellData();
                    itemEffectStormDispell.dispell = effect.Get<bool>("dispell");
                    itemEffectStormDispell.team = GameHelper.ParseEnum(effect.Get<string>("team"), TeamTarget.None);
                    itemEffect = itemEffectStormDispell;
                    break;
                default:
                    itemEffect = new ItemEffectData();
                    break;
            }
            // Runs for every type that was present, including the default case, so even untyped
            // effects keep their description.
            itemEffect.description = effect.Get<string>("description");
        }
        else
        {
            itemEffect = new ItemEffectData();
        }

        // The id check comes after the effect part has already been read, so the error names the
        // whole object that lacked both keys.
        if (!info.ContainsKey("uid") && !info.ContainsKey("id"))
            throw new Exception("Effect hasn't uid or id:\n" + info.ToString());

        // The "uid" layout supplies the full stat set, including hpMax, damage, critChance and
        // avoidChance.
        if (info.ContainsKey("uid")){
            itemEffect.uid = info.Get<int>("uid");
            JsonObject data = (JsonObject)info["data"];
            itemEffect.hpMax = data.Get<double>("hpMax");
            itemEffect.hpRegen = data.Get<double>("hpRegen");

            itemEffect.manaMax = data.Get<double>("manaMax");
            itemEffect.manaRegen = data.Get<double>("manaRegen");
            itemEffect.manaValue = data.Get<double>("manaValue");
            itemEffect.damage = data.Get<double>("damage");

            itemEffect.critChance = data.Get<double>("critChance");
            itemEffect.critMultiplier = data.Get<double>("critMultiplier");
            itemEffect.avoidChance = data.Get<double>("avoidChance");

            // The clone and the original are registered together under this uid; SetItemStat later
            // writes into two per-id tables of battleData, itemEffectsDynamic and itemEffects.
            itemEffectClone = itemEffect.Clone();
            BattleHelper.battleData.AddItemEffectData( itemEffectClone, itemEffect );
        }
        else {
            // The "id" layout reads only these stats. hpMax, damage, critChance and avoidChance
            // keep their defaults here and are filled by SetItemStat from the item's StatData.
            itemEffect.uid = info.Get<int>("id");
            JsonObject data = (JsonObject)info["stats"];

            itemEffect.hpRegen = data.Get<double>("hpRegen");

            itemEffect.manaMax = data.Get<double>("manaMax");
            itemEffect.manaRegen = data.Get<double>("manaRegen");
            itemEffect.manaValue = data.Get<double>("manaValue");

            itemEffect.critMultiplier = data.Get<double>("critMultiplier");

            itemEffectClone = itemEffect.Clone();
            BattleHelper.battleData.AddItemEffectData( itemEffectClone, itemEffect );
        }

        return itemEffect;
    }

    /// <summary>
    /// Rolls damage, HP, crit chance and avoid chance inside the StatData ranges and copies the
    /// fixed stats. It writes all of them into the itemEffects entry for itemId. Unless onlyDefault
    /// is set, it also writes them into the itemEffectsDynamic entry and scales that entry once per
    /// level by GameConfig.UpgradeCoefficient. Both tables are indexed directly by itemId, so
    /// entries for it must already exist.
    /// </summary>
    public static void SetItemStat(int itemId, int level, StatData data, uint seed, bool onlyDefault = false)
    {
        ItemEffectData itemEffect = BattleHelper.battleData.itemEffectsDynamic[itemId];
        ItemEffectData itemDefaulEffect = BattleHelper.battleData.itemEffects[itemId];
        // The generator is seeded from the current profile character id plus itemId, so the rolls
        // depend on the character and the item.
        seed = BattleHelper.GetSeedByCharacterId(PlayerProfile.Instance.CharacterSysIdInt) + (uint)itemId;
        fgRandom random = new fgRandom(seed);
        // NextUInt divided by uint.MaxValue gives a fraction from 0 to 1. For example, with
        // DamageMin 10, DamageMax 20 and a fraction of 0.42, 0.42*10 = 4.2 rounds up to 5, giving
        // 15. A fraction of 0 gives exactly the minimum and 1 gives the maximum. The four draws
        // are taken in the order damage, HP, crit, avoid, so reordering these lines changes every
        // rolled value.
        int damageValue = Mathf.CeilToInt((float)random.NextUInt() / (float)uint.MaxValue * (data.DamageMax - data.DamageMin)) + data.DamageMin;
        int hpValue = Mathf.CeilToInt((float)random.NextUInt() / (float)uint.MaxValue * (data.HpMax - data.HpMin)) + data.HpMin;
        int critChanceValue = Mathf.CeilToInt((float)random.NextUInt() / (float)uint.MaxValue * (data.CritChanceMax - data.CritChanceMin)) + data.CritChanceMin;
        int avoidChanceValue = Mathf.CeilToInt((float)random.NextUInt() / (float)uint.MaxValue * (data.AvoidChanceMax - data.AvoidChanceMin)) + data.AvoidChanceMin;
        itemDefaulEffect.damage = damageValue;
        itemDefaulEffect.hpMax = hpValue;
        itemDefaulEffect.critChance = critChanceValue;
        itemDefaulEffect.avoidChance = avoidChanceValue;
        itemDefaulEffect.critMultiplier = data.CritMultiplier;
        itemDefaulEffect.hpRegen = data.HpRegen;
        itemDefaulEffect.manaMax = data.ManaMax;
        itemDefaulEffect.manaRegen = data.ManaRegen;
        itemDefaulEffect.manaValue = data.ManaValue;
        // With onlyDefault the dynamic entry keeps whatever values it already had.
        if (onlyDefault) {
            return;
        }
        itemEffect.damage = damageValue;
        itemEffect.hpMax = hpValue;
        itemEffect.critChance = critChanceValue;
        itemEffect.avoidChance = avoidChanceValue;

        itemEffect.critMultiplier = data.CritMultiplier;
        itemEffect.hpRegen = data.HpRegen;

        itemEffect.manaMax = data.ManaMax;
        itemEffect.manaRegen = data.ManaRegen;
        itemEffect.manaValue = data.ManaValue;
        
        // Intermediate levels keep fractional values, and only the final step rounds up. For
        // example, damage 15, coefficient 1.1 and level 2 give 16.5, then 18.15, which rounds up
        // to 19. Level 0 or below leaves the unscaled rolls in place.
        for (int i = 0; i < level; i++)
        {
            if (i + 1 == level)
            {
                itemEffect.damage = Mathf.CeilToInt((float)itemEffect.damage * GameConfig.UpgradeCoefficient);
                itemEffect.hpMax = Mathf.CeilToInt((float)itemEffect.hpMax * GameConfig.UpgradeCoefficient);
                itemEffect.critChance = Mathf.CeilToInt((float)itemEffect.critChance * GameConfig.UpgradeCoefficient);
                itemEffect.avoidChance = Mathf.CeilToInt((float)itemEffect.avoidChance * GameConfig.UpgradeCoefficient);
            }
            else
            {
                itemEffect.damage = (float)itemEffect.damage * GameConfig.UpgradeCoefficient;
                itemEffect.hpMax = (float)itemEffect.hpMax * GameConfig.UpgradeCoefficient;
                itemEffect.critChance = (float)itemEffect.critChance * GameConfig.UpgradeCoefficient;
                itemEffect.avoidChance = (float)itemEffect.avoidChance * GameConfig.UpgradeCoefficient;
            }
        }
    }

    /// <summary>
    /// Requires "uid" and a nested "target" object. It reads the scalar fields, the optional visual
    /// effect, the nested effects and an optional summoned creature, then registers the action with
    /// battleData. The creature is parsed as a non-character unit, which can in turn parse further
    /// actions.
    /// </summary>
    public static BattleActionInfo ParseActionInfo(JsonObject json)
    {
        BattleActionInfo actionInfo = new BattleActionInfo();

        if (!json.ContainsKey("uid"))
        {
            throw new Exception("There is no uid for action:\n" + json.ToString());
        }

        actionInfo.uid = json.Get<int>("uid");
        actionInfo.manaCost = json.Get<double>("manaCost");
        actionInfo.isSacrifice = json.Get<bool>("sacrifice");
        actionInfo.ignoreMiss = json.Get<bool>("ignoreMiss");
        actionInfo.chance = json.Get<double>("chance");
        actionInfo.useQueue = json.Get<bool>("useQueue");

        JsonObject target = (JsonObject)json["target"];
        actionInfo.targetType = GameHelper.ParseEnum(target.Get<string>("type"), ActionTarget.None);
        // Same rule as item shields: only "enemy" marks the enemy team.
        actionInfo.targetEnemy = target.Get<string>("team") == "enemy";
        actionInfo.targetCount = target.Get<int>("amount");
        actionInfo.targetManaCost = target.Get<double>("targetManaCost");

        actionInfo.type = GameHelper.ParseEnum(json.Get<string>("type"), ActionType.Unknown);
        actionInfo.damage = json.Get<double>("damage");

        actionInfo.manaBurn = json.Get<double>("manaBurn");
        actionInfo.lifeSteal = json.Get<double>("lifeSteal");
        actionInfo.dispell = json.Get<bool>("dispell");

        actionInfo.healPoints = json.Get<double>("healPoints");

        actionInfo.purge = json.Get<bool>("purge");
        actionInfo.precision = json.Get<double>("precision");

        // A missing "vFx" key is stored as null rather than left to Get.
        if (json.ContainsKey("vFx")) actionInfo.vFx = json.Get<string>("vFx");
        else actionInfo.vFx = null;

        // Keeps a distinction between absent and empty. With no "effects" array the list is null;
        // an empty array gives an empty list. Code that reads actionInfo.effects must handle both.
        JsonArray effects = json.Get<JsonArray>("effects");
        if (effects != null)
        {
            actionInfo.effects = new List<int>();

            for (int i = 0; i < effects.Count; i++)
            {
                EffectInfo effectInfo = ParseEffectInfo((JsonObject)effects[i]);
                actionInfo.effects.Add(effectInfo.uid);
            }
        }
        else {
            actionInfo.effects = null;
        }

        // Without "creature", creatureInfo and creaturesAmount keep their defaults.
        if (json.ContainsKey("creature"))
        {
            actionInfo.creatureInfo = ParseUnitInfo((JsonObject)json["creature"], false);
            int creaturesAmount = json.Get<int>("amount");
            // A zero, negative or missing amount becomes 1. For example, amount 0 gives 1 and
            // amount 3 gives 3.
            actionInfo.creaturesAmount = creaturesAmount > 0 ? creaturesAmount : 1;
        }

        actionInfo.textLabel = json.Get<string>("infoLabel");

        // Registration happens after the nested effects and the creature's own actions have been
        // registered, so those uids are already in battleData.
        BattleHelper.battleData.AddSpecialActionInfo( actionInfo );

        return actionInfo;
    }

    public static EffectInfo ParseEffectInfo(JsonObject json)
    {
        EffectInfo effectInfo = new EffectInfo();

        // The name is read before the uid check so the error message can include it.
        effectInfo.name = json.Get<string>("name");
        if (!json.ContainsKey("uid"))
        {
            throw new Exception("There is no uid for effect: " + effectInfo.name);
        }

        effectInfo.uid = json.Get<int>("uid");
        effectInfo.lifeTime = json.Get<int>("lifetime");
        // A lifetime of -1 in the data is stored as int.MaxValue. Every other value, including 0,
        // is kept as given.
        if (effectInfo.lifeTime == -1) effectInfo.lifeTime = int.MaxValue;
        EffectType type = GameHelper.ParseEnum(json.Get<string>("type"), EffectType.Unknown);
        effectInfo.type = type;

        // Only the fields listed for each type are read. Types not listed here, including Unknown,
        // keep only name, uid, lifetime and type.
        switch (type)
        {
            case EffectType.DoT:
                // DoT damage, and HoT heal points further down, are passed through
                // BattleHelper.Abs. Revenge, Lifesteal, Buff, Debuff, Fury and SuddenDeath damage
                // are stored exactly as given.
                effectInfo.damage = BattleHelper.Abs(json.Get<double>("damage"));
                break;
            case EffectType.Revenge:
            case EffectType.Lifesteal:
                effectInfo.damage = json.Get<double>("damage");
                break;
            case EffectType.Buff:
            case EffectType.Debuff:
            case EffectType.Fury:
                effectInfo.damage = json.Get<double>("damage");
  
                effectInfo.critChance = json.Get<double>("critChance");
                effectInfo.critMultiplier = json.Get<double>("critMultiplier");
                effectInfo.avoidChance = json.Get<double>("avoidChance");
                break;
            case EffectType.Stun:
                // The stun flag comes from the type itself rather than from the JSON; only the
                // chance is read.
                effectInfo.stun = true;
                effectInfo.stunChance = json.Get<double>("stunChance");
                break;
            case EffectType.SuddenDeath:
                effectInfo.damage = json.Get<double>("damage");
                effectInfo.suddenDeathMultiplier = json.Get<double>("damageMultiplier");
                break;
            case EffectType.HoT:
                effectInfo.healPoints = BattleHelper.Abs(json.Get<double>("healPoints"));
                break;
            case EffectType.ManaRegen:
                effectInfo.manaPoints = json.Get<double>("manaPoints");
                break;
            case EffectType.ManaRegenChange:
                effectInfo.manaPoints = json.Get<double>("manaPoints");
                break;
        }

        BattleHelper.battleData.AddEffectInfo( effectInfo );
        return effectInfo;
    }

    /// <summary>
    /// With character set, base stats come from CharactersDataStorage by the JSON "id", mana starts
    /// at 1 and there is no death action; the JSON stat fields are not read. Otherwise stats come
    /// from the nested "hp", "mana" and "crit" objects, which must be present, and special and
    /// death actions are parsed and registered. Equipment is parsed for both kinds.
    /// </summary>
    public static BattleUnitInfo ParseUnitInfo(JsonObject json, bool character)
    {
        BattleUnitInfo unitInfo = new BattleUnitInfo();

        if (character)
        {
            int characterId = json.Get<int>("id");
            CharacterData datacharacter = CharactersDataStorage.Instance.GetById( characterId );

            unitInfo.hasNormalAttack = true;
            unitInfo.animationName = datacharacter.animationName;

            unitInfo.hpMax = datacharacter.hpMax;
            unitInfo.hpRegeneration = datacharacter.hpRegen;

            unitInfo.manaMax = datacharacter.manaMax;
            unitInfo.manaValue = 1;
            unitInfo.manaRegeneration = datacharacter.manaRegen;
            unitInfo.damage = datacharacter.damage;
            unitInfo.critChance = datacharacter.critChance;
            unitInfo.critMultiplier = datacharacter.critValue;
            unitInfo.avoidChance = datacharacter.avoidChance;
            // A character never gets a special or death action from this method. specialActionUID
            // is not set in this branch.
            unitInfo.deathActionUID = -1;
            unitInfo.swarmCreaturesAmount = datacharacter.swarmCreaturesAmount;
        }
        else {
            unitInfo.hasNormalAttack = json.Get<bool>("hasNormalAttack");
            unitInfo.animationName = json.Get<string>("animationName");

            JsonObject hp = (JsonObject)json["hp"];
            unitInfo.hpMax = hp.Get<double>("value");
            unitInfo.hpRegeneration = hp.Get<double>("regen");

            JsonObject mana = (JsonObject)json["mana"];
            unitInfo.manaMax = mana.Get<double>("max");
            unitInfo.manaRegeneration = mana.Get<double>("regen");
            unitInfo.damage = json.Get<double>("damage");

            JsonObject crit = (JsonObject)json["crit"];
            unitInfo.critChance = crit.Get<double>("chance");
            unitInfo.critMultiplier = crit.Get<double>("value");
            unitInfo.avoidChance = json.Get<double>("avoidChance");

            unitInfo.manaValue = mana.Get<double>("value");
            unitInfo.isTank = json.Get<bool>("isTank");
            unitInfo.name = json.Get<string>("name");
            // deathDuration is filled from the "deathPriority" key.
            unitInfo.deathDuration = json.Get<int>("deathPriority");
            unitInfo.swarmCreaturesAmount = json.Get<int>("swarmCreaturesAmount");

            // -1 marks a unit without a special action; the same convention is used for
            // deathActionUID.
            if (json.ContainsKey("special"))
            {
                BattleActionInfo specialActionInfo = ParseActionInfo((JsonObject)json["special"]);
                unitInfo.specialActionUID = specialActionInfo.uid;
            }
            else {
                unitInfo.specialActionUID = -1;
            }

            if (json.ContainsKey("deathSpecial"))
            {
                BattleActionInfo deathActionInfo = ParseActionInfo((JsonObject)json["deathSpecial"]);
                unitInfo.deathActionUID = deathActionInfo.uid;
            }
            else {
                unitInfo.deathActionUID = -1;
            }
        }


        // Ids above 99 are looked up in ItemsNewDataStorage. These items must have StatData,
        // record their level in the equipment dictionary and add their mForce and pForce to the
        // unit. Ids of 99 and below use ItemsDataStorage and its level table and contribute only
        // an effect id, a sprite and the item id. Without an "equipment" array, all four
        // collections stay null.
        JsonArray equipment = json.Get<JsonArray>("equipment");
        if (equipment != null)
        {
            unitInfo.equipmentEffects = new List<int>();
            unitInfo.equipment = new Dictionary<int, int>();
            // Only characters get a visual map, so equipmentVisual stays null for creatures.
            if (character) unitInfo.equipmentVisual = new Dictionary<ItemType, string>();
            unitInfo.itemsId = new List<int>();

            for (int i = 0; i < equipment.Count; i++)
            {
                JsonObject item = (JsonObject)equipment[i];
                int itemId = item.Get<int>("id");
                
                if (itemId > 99) {
                    ItemNewData itemData = ItemsNewDataStorage.Instance.GetById(itemId);
                    if (itemData == null) {
                        throw new Exception("Unknown item id: " + itemId);
                    }

                    StatData statData = itemData.StatData;
                    if (statData == null) {
                        throw new Exception(string.Format("Unknown stat data '{0}' for item id = {1}", item["level"], item["id"]));
                    }
                    // Dictionary.Add throws on a repeated key, so the same item id twice in one
                    // equipment list ends parsing with an exception.
                    unitInfo.equipment.Add(itemId, item.Get<int>("level"));
                    unitInfo.equipmentEffects.Add(itemData.ItemDataUid);
                    unitInfo.mForce += statData.MForce;
                    unitInfo.pForce += statData.PForce;
                    // A later item of the same Type overwrites the earlier item's sprite for that
                    // slot.
                    if (character) unitInfo.equipmentVisual[itemData.Type] = itemData.Sprite;
                    if (itemData!=null)
                        unitInfo.itemsId.Add( itemId );
                } else {
                    ItemData itemData = ItemsDataStorage.Instance.GetById(itemId);
                    if (itemData == null) {
                        throw new Exception("Unknown item id: " + itemId);
                    }

                    ItemLevelData itemLevel = itemData.GetInfoByLevel(item.Get<int>("level"));
                    unitInfo.equipmentEffects.Add(itemLevel.itemDataId);
                    if (character) unitInfo.equipmentVisual[itemData.type] = itemData.sprite;
                    if (itemData!=null)
                        unitInfo.itemsId.Add( itemId );
                }
            }
        }
        return unitInfo;
    }

    /// <summary>
    /// Builds the character from "character" and turns each card id and level into the uid of that
    /// card level. The deck keeps the JSON order. An unknown card or level throws with the id in
    /// the message.
    /// </summary>
    public static BattleUserInfo ParseUserInfo(JsonObject json)
    {
        BattleUserInfo battleUserInfo = new BattleUserInfo();
        battleUserInfo.characterInfo = ParseUnitInfo((JsonObject)json["character"], true);
        battleUserInfo.sysId = json.Get<int>("sysid");

        JsonArray cards = (JsonArray)json["cards"];
        battleUserInfo.deck = new int[cards.Count];
        for (int i = 0; i < cards.Count; i++)
        {
            JsonObject cjson = (JsonObject)cards[i];
            int cardId = cjson.Get<int>("id");
            int cardLevel = cjson.Get<int>("level");

            CardData cardData = CardsDataStorage.Instance.GetById(cardId);
			if (cardData == null)
				throw new Exception("Unknown card: " + cardId);

            CardLevelData levelData = cardData.GetInfoByLevel(cardLevel);
            if (levelData == null)
                throw new Exception(string.Format("Unknown card level '{0}' for id = {1}", cardLevel, cardId));

            battleUserInfo.deck[i] = levelData.uid;
        }

        return battleUserInfo;
    }
    /// <summary>
    /// Builds the local player's record from the profile's character data rather than from JSON,
    /// mirroring the character branch of ParseUnitInfo. Items are loaded before runes. Runes
    /// therefore overwrite item sprites of the same ItemType. Both add to the same equipment
    /// dictionary by item id, so a rune sharing an item's id would throw.
    /// </summary>
    public static BattleUserInfo GetPlayerBattleInfo(DateTime battleStartTs) 
    {
        BattleUserInfo battleUserInfo = new BattleUserInfo();
        BattleUnitInfo unitInfo =  new BattleUnitInfo();
        battleUserInfo.characterInfo = unitInfo;

        CharacterData datacharacter = CharactersDataStorage.Instance.GetById(PlayerProfile.Instance.characterInfo.id);

        unitInfo.hasNormalAttack = true;
        unitInfo.animationName = datacharacter.animationName;

        unitInfo.hpMax = datacharacter.hpMax;
        unitInfo.hpRegeneration = datacharacter.hpRegen;

        unitInfo.manaMax = datacharacter.manaMax;
        unitInfo.manaValue = 1;
        unitInfo.manaRegeneration = datacharacter.manaRegen;
        unitInfo.damage = datacharacter.damage;
        unitInfo.critChance = datacharacter.critChance;
        unitInfo.critMultiplier = datacharacter.critValue;
        unitInfo.avoidChance = datacharacter.avoidChance;
        unitInfo.deathActionUID = -1;
        unitInfo.swarmCreaturesAmount = datacharacter.swarmCreaturesAmount;
        unitInfo.equipmentEffects = new List<int>();
        unitInfo.equipmentVisual = new Dictionary<ItemType, string>();
        unitInfo.equipment = new Dictionary<int, int>();

        List<PlayerItem> equipmentItems = PlayerItemsManager.Instance.equipmentItems;
        LoadCharacterEquipment(equipmentItems, unitInfo, battleStartTs, false);
        List<PlayerItem> equipmentRunes = PlayerItemsManager.Instance.equipmentRunes;
        LoadCharacterEquipment(equipmentRunes, unitInfo, battleStartTs, true);

        Debug.Log("=== player cards");
        List<Card> cards = MasterCard.Instance.GetActiveDeck();

        battleUserInfo.deck = new int[cards.Count];
        for (int i = 0; i < cards.Count; i++)
        {
            Card card = cards[i];
            Debug.Log(string.Concat("card id: ", card.GetId(), " level: ", card.level));
            // Each deck entry is the uid of the card's current level, the same form ParseUserInfo
            // produces.
            battleUserInfo.deck[i] = card.data.GetInfoByLevel(card.level).uid;
        }

        return battleUserInfo;
    }

    /// <summary>
    /// Skips anything not available at battleStartTs. The item id and level are added to the
    /// equipment dictionary before the rune lookups. A rune skipped for missing item or level data
    /// therefore still appears there, but adds no effect or sprite. Non-rune items also have their
    /// stats rolled and scaled.
    /// </summary>
    static void LoadCharacterEquipment(List<PlayerItem> equipment, BattleUnitInfo unit, DateTime battleStartTs, bool isRune) {
        for (int i = 0; i < equipment.Count; i++) {
            PlayerItem item = equipment[i];

            if (!item.IsAvailableForBattle(battleStartTs)) continue;
            unit.equipment.Add(item.itemId, item.level);
            if (isRune)
            {
                ItemData itemData = ItemsDataStorage.Instance.GetById(item.itemId);
                if (itemData == null)
                {
                    continue;
                }

                // The rune's level table comes from item.runeData, while its sprite and type come
                // from the ItemsDataStorage entry looked up above.
                ItemLevelData itemLevel = item.runeData.GetInfoByLevel(item.level);

                if (itemLevel == null)
                {
                    continue;
                }

                unit.equipmentEffects.Add(itemLevel.itemDataId);
                unit.equipmentVisual[itemData.type] = itemData.sprite; 
            }
            else {
                unit.equipmentEffects.Add(item.data.ItemDataUid);
                unit.equipmentVisual[item.data.Type] = item.data.Sprite;
                // onlyDefault is false here, so both table entries for the item's uid are rolled
                // and the dynamic one is scaled by the item level. These entries must already have
                // been registered, for example by ParseItemEffect, because SetItemStat indexes
                // both tables directly.
                SetItemStat( item.data.ItemDataUid, item.level, item.data.StatData, PlayerProfile.Instance.bobSeed );
            }
        }
    }
}
