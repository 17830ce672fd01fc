using SimpleJson;
using UnityEngine;

/// <summary>
/// Loads the balance bundled in Resources: one JSON array per deploy name, and its version in
/// balance_version. Each call starts over, so a restart reloads the same tables.
/// </summary>
public static class BalanceLoader
{
    public static void Load()
    {
        // Storages ignore Init until reset; cards, items and combos register into a fresh
        // battleData, which keeps the first entry per uid.
        DataStorageManager.Instance.ResetAll();
        BattleHelper.battleData = new BattleData();

        // Characters and items first: summoned creatures in the cards look up their equipment.
        IDataStorage[] storages =
        {
            CharactersDataStorage.Instance, ItemsDataStorage.Instance, ItemsNewDataStorage.Instance,
            CardsDataStorage.Instance, CardUpgradeRewardsStorage.Instance, CharacterLevelsDataStorage.Instance,
            MasterCardDataStorage.Instance, WorkshopDataStorage.Instance, GoldMineDataStorage.Instance,
            GoldSiloDataStorage.Instance, ShopCategoriesStorage.Instance, ShopSlotsDataStorage.Instance
        };
        foreach (IDataStorage storage in storages)
        {
            storage.Init(Read(storage.GetDeployFileName()));
        }

        GameData data = GameData.Instance;
        BaseGameData[] tables =
        {
            data.cardsStealingData, data.configsPlayerData, data.configsCoefficients, data.slotsUnlockPrices,
            data.inAppLots, data.chestConfigs, data.ChestShopLotsData, data.KingAndDailyChest,
            data.AfterBattleChests, data.SocialSharing, data.subscribeLots, data.runesPower,
            data.epicChestShopLotData, data.comboAttacksConfig, data.clanAlmsConfigsData, data.clanAlmsCardsConfigsData
        };
        foreach (BaseGameData table in tables)
        {
            table.Init(Read(table.deployName));
        }

        NetworkManager.Instance.ResourcesVersionClient = int.Parse(Resources.Load<TextAsset>("balance_version").text.Trim());
        GameController.LoadEquipmentConfig(Resources.Load<TextAsset>("config_equipment").text);
    }

    static JsonArray Read(string deployName)
    {
        return SimpleJson.SimpleJson.DeserializeObject<JsonArray>(Resources.Load<TextAsset>(deployName).text);
    }
}
