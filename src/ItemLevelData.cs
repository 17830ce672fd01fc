/*
 * Parses one item level from JSON. It reads the weight, two force values and optional upgrade
 * terms, plus the id of the item effect that BattleDataParser parses from the same object.
 */
using System;

public class ItemLevelData
{
    public ItemLevelData(SimpleJson.JsonObject info)
    {
        levelWeight = info.Get<int>("levelWeight");
        MForce = info.Get<int>("mforc");
        PForce = info.Get<int>("pforc");

        SimpleJson.JsonObject upgrade = info.Get<SimpleJson.JsonObject>("upgrade");
        // Without an upgrade object the upgrade properties keep their defaults: zero prices and
        // experience, TimeSpan.Zero and the enum's default value.
        if (upgrade != null) {
            upgradePrice = upgrade.Get<double>("upgradePrice");
            upgradeSpeedUpPrice = upgrade.Get<double>("speedUpPrice");
            // time is in seconds, so 3600 becomes one hour.
            upgradeTime = new TimeSpan(0, 0, upgrade.Get<int>("time"));
            upgradeCurrency = GameHelper.ParseEnum(upgrade.Get<string>("upgradeCurrency"), CurrencyType.Gold);
            experienceReward = upgrade.Get<int>("upgradeExp");
        }

        // Эффект
        itemDataId = BattleDataParser.ParseItemEffect(info).uid;
    }

    public double upgradePrice {
        private set;
        get;
    }

    public double upgradeSpeedUpPrice {
        private set;
        get;
    }

    public TimeSpan upgradeTime {
        private set;
        get;
    }

    public CurrencyType upgradeCurrency {
        private set;
        get;
    }

    public int itemDataId {
        private set;
        get;
    }

    public int experienceReward {
        private set;
        get;
    }

    public int levelWeight {
        private set;
        get;
    }

    public int MForce {
        private set;
        get;
    }

    public int PForce {
        private set;
        get;
    }
}
