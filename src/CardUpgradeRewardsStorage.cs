/*
 * Singleton lookup over the "cards_upgrade_exp_rewards" table held in the inherited data
 * dictionary, turning a card level and quality into an experience reward. The single instance is
 * created on first access to Instance.
 */
using System.Linq;
using UnityEngine;

public class CardUpgradeRewardsStorage : BaseDataStorage<CardUpgradeRewardData>
{
    private static CardUpgradeRewardsStorage instance = null;

    private CardUpgradeRewardsStorage() : base("cards_upgrade_exp_rewards")
    {

    }

    public static CardUpgradeRewardsStorage Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new CardUpgradeRewardsStorage();
            }
            return instance;
        }
    }

    public int GetExperienceReward(int level, CardQuality quality)
    {
        // The reward row is keyed by the next level, so level 2 looks for a row whose level is 3.
        int cardLevel = level + 1;
        // If several rows share that level, only the first in the dictionary's enumeration order
        // is used.
        var bonus = data.Values.Where(v => v.level == cardLevel).FirstOrDefault();
        if(bonus != null)
        {
            switch (quality)
            {
                case CardQuality.Common:
                    return bonus.expForCommon;
                case CardQuality.Rare:
                    return bonus.expForRare;
                case CardQuality.Epic:
                    return bonus.expForEpic;
            }
        }
        // Reached both when no row matches and when the quality is not Common, Rare or Epic.
        return 0;
    }
}
