/*
 * Parses one item's balance JSON, reading every field for all item types, including a nested
 * baseUpgrade block, a nested stats block handed to StatData, and an optional vFxCache list. It
 * also runs BattleDataParser over the same JSON to link the item to an effect uid. Init always
 * returns true; GetId serves the storage interface.
 */
using System;
using SimpleJson;
using UnityEngine;

public class ItemNewData : IDataStorageObject
{
    private int _id;

    public string Name { get; private set; }

    public string Sprite { get; private set; }

    public string Icon { get; private set; }

    public ItemType Type { get; private set; }

    public ItemQuality Quality { get; private set; }

    public string Description { get; private set; }

    public int Order { get; private set; }

    public int BaseUpgradePrice { get; private set; }

    public int BaseUpgradeTime { get; private set; }

    public int BaseUpgradeDust { get; private set; }

    public int BaseUpgradeExp { get; private set; }

    public int Weight { get; private set; }

    public string AnalyticsKey { get; private set; }

    public StatData StatData { get; private set; }

    public int ItemDataUid { get; private set; }

    public string[] VFxCache;

    public bool Init(JsonObject info)
    {
        _id = info.Get<int>("id");
        Name = info.Get<string>("name");
        AnalyticsKey = info.Get<string>("analyticsKey");
        Description = info.Get<string>("description");
        // Type and quality go through GameHelper.ParseEnum, with ItemType.Unknown and
        // ItemQuality.Undefined passed as the default arguments.
        Type = GameHelper.ParseEnum(info.Get<string>("type"), ItemType.Unknown, true);
        Quality = GameHelper.ParseEnum(info.Get<string>("quality"), ItemQuality.Undefined, true);
        Order = info.Get<int>("inventoryOrder");
        Sprite = info.Get<string>("sprite");
        Icon = info.Get<string>("icon");
        Weight = info.Get<int>("weight");
        // Price, time, dust and exp come from the nested baseUpgrade object, not from the item's
        // top level.
        JsonObject jsonObject = info.Get<JsonObject>("baseUpgrade");
        BaseUpgradePrice = jsonObject.Get<int>("price");
        BaseUpgradeTime = jsonObject.Get<int>("time");
        BaseUpgradeDust = jsonObject.Get<int>("dust");
        BaseUpgradeExp = jsonObject.Get<int>("exp");
        if (info.ContainsKey("vFxCache"))
        {
            JsonArray jsonArray = (JsonArray)info["vFxCache"];
            VFxCache = new string[jsonArray.Count];
            for (int i = 0; i < jsonArray.Count; i++)
            {
                VFxCache[i] = SimpleJsonExtensions.ParseString(jsonArray[i]);
            }
        }
        else
        {
            // Null rather than an empty array marks an item without a vFxCache key.
            VFxCache = null;
        }

        StatData = new StatData(info.Get<JsonObject>("stats"));
        // The whole item object is parsed as an effect, and only that effect's uid is kept.
        ItemDataUid = BattleDataParser.ParseItemEffect(info).uid;

        return true;
    }

    public int GetId()
    {
        return _id;
    }
}
