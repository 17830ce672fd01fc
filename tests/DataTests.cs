/*
 * Checks that the shipped balance fills the data storages and GameData, and that a second load
 * after DataStorageManager.ResetAll gives the same tables. Tables reads a fixed selection of
 * values from every storage into one string. Both tests reset the engine loop and load the balance
 * themselves, so neither depends on state left by the other. The second test checks card
 * descriptions built from the loaded data.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The balance shipped in Resources loads into every storage and table, and a reload
    /// after ResetAll gives the same tables.
    /// </summary>
    [Collection("Engine")]
    public class DataTests
    {
        /// <summary>
        /// Builds a fingerprint with one or more values from each storage, joined by "|". A table
        /// that reloads differently changes the string, for example a list that doubles or a
        /// missing entry. It must run only after BalanceLoader.Load: an unloaded storage returns
        /// null from GetById, as the ResetAll check shows, so the field reads here would throw.
        /// </summary>
        static string Tables()
        {
            var d = GameData.Instance;
            var values = new List<object>
            {
                CharactersDataStorage.Instance.GetById(1).hpMax,
                ItemsDataStorage.Instance.GetData().Count, ItemsDataStorage.Instance.GetRunesForWorkshopLevel(1).Count,
                ItemsDataStorage.Instance.GetById(2).GetInfoByLevel(2).upgradeCurrency,
                ItemsNewDataStorage.Instance.GetById(103).Quality, ItemsNewDataStorage.Instance.GetById(101).StatData.DamageMax,
                CardsDataStorage.Instance.GetData().Count, CardsDataStorage.Instance.GetCardsByCharLevel(1).Count,
                CardsDataStorage.Instance.GetById(107).quality, CardsDataStorage.Instance.GetById(102).GetInfoByLevel(2).upgradePrice,
                CardsDataStorage.Instance.GetById(105).GetInfoByLevel(1).manaCost,
                CardUpgradeRewardsStorage.Instance.GetExperienceReward(1, CardQuality.Epic),
                CharacterLevelsDataStorage.Instance.maxLevel, CharacterLevelsDataStorage.Instance.GetByLevel(3).sapphiresReward,
                MasterCardDataStorage.Instance.GetInfoByLevel(2).upgradePrice, WorkshopDataStorage.Instance.GetLevelsCount(),
                GoldMineDataStorage.Instance.GetInfoByLevel(2).goldPerHour, GoldSiloDataStorage.Instance.GetInfoByLevel(3).capacity,
                ShopCategoriesStorage.Instance.HasCategory(ShopCategoriesStorage.ChestsCategoryNum),
                ShopSlotsDataStorage.Instance.GetLotsByCategory(0).Count, ShopSlotsDataStorage.Instance.GetMaxLotsInCategory(),
                d.cardsStealingData.T0, d.configsPlayerData.wildMagicCardsMultiplier, d.configsCoefficients.playerK,
                d.slotsUnlockPrices.chestSlot, d.inAppLots.lots.Count, d.chestConfigs.expForEpic, d.ChestShopLotsData.lots.Length,
                d.KingAndDailyChest.WinsToUnlockKing, d.AfterBattleChests.GetData(AfterBattleChests.Big).T0,
                d.SocialSharing.GetPostData("new_card102") != null, d.subscribeLots.period, d.runesPower.chestReloadingSeconds,
                d.epicChestShopLotData.epicLots.Length, d.comboAttacksConfig != null, d.clanAlmsConfigsData.epicPlusGold,
                d.clanAlmsCardsConfigsData.GetCardCount(2, CardQuality.Rare, false),
                BattleHelper.GetSpecialActionInfo(10210).damage, BattleHelper.GetEffectInfo(106001).stunChance,
                BattleHelper.battleData.combos.Count, NetworkManager.Instance.ResourcesVersionClient
            };
            // string.Join calls ToString on each boxed value, so booleans print as True or False.
            // The fixed order of the list is what makes two strings comparable.
            return string.Join("|", values);
        }

        [Fact]
        public void BalanceLoadsIntoEveryTableAndReloadsTheSame()
        {
            EngineLoop.Reset();
            BalanceLoader.Load();
            string first = Tables();
            // These asserts pin the shipped balance: client resources version 1, 9 cards, 1 rune
            // for workshop level 1 and 3 in-app lots.
            Assert.Equal(1, NetworkManager.Instance.ResourcesVersionClient);
            Assert.Equal(9, CardsDataStorage.Instance.GetData().Count);
            Assert.Equal(1, ItemsDataStorage.Instance.GetRunesForWorkshopLevel(1).Count);
            Assert.Equal(3, GameData.Instance.inAppLots.lots.Count);
            Assert.NotNull(GameController.GetItemVisualInfo("sword_01_hero_male"));

            // ResetAll empties the storages, and the null lookup for card 101 proves it. The
            // equality below therefore compares a fresh load against the first one.
            DataStorageManager.Instance.ResetAll();
            Assert.Null(CardsDataStorage.Instance.GetById(101));
            BalanceLoader.Load();
            // The runes per workshop level are not listed twice after the reload.
            Assert.Equal(first, Tables());
        }

        [Fact]
        public void CardDescriptionShowsTheCreatureItemPrecision()
        {
            EngineLoop.Reset();
            BalanceLoader.Load();
            // The golem's dagger has precision 90 while the summon itself has none.
            Assert.Equal("Summons a golem whose venom dagger hits with 90% precision.",
                CardsDataStorage.Instance.GetById(104).GetInfoByLevel(0).GetDescription());
            // A plain damage card fills its damage value into the text at level 0.
            Assert.Equal("Deals 20 damage to an enemy.", CardsDataStorage.Instance.GetById(102).GetInfoByLevel(0).GetDescription());
        }
    }
}
