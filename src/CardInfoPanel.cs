/*
 * Shows a detail popup for one card and performs its upgrade. Show(card) stores the card, sets the
 * type and school text, and places the description block below the creature stats when the card is
 * a creature. UpdateView then fills in the name, the upgrade button or the reason upgrading is
 * blocked, a button-less preview, the description, and creature stats with upgrade bonuses. While
 * the panel is shown it refreshes on each player level-up. UpgradeCurrentCard spends gold,
 * upgrades the card, refreshes the panel, raises OnUpgradeCard, grants experience, and outside the
 * tutorial sends the upgrade to the server.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

/// <summary>
/// Base creature stats with all equipment effects added, built by ParseCreatureStats.
/// </summary>
class CreatureStatsInfo
{
    public double damage;
    public double hpMax;
    public double critChance;
    public double avoidChance;
}

public class CardInfoPanel : BasePanel
{
    public delegate void UpgradeCard(Card card);
    public static event UpgradeCard OnUpgradeCard;

    public CardControl cardPreview;
    public TMP_Text cardNameLabel;
    public Vector2 previewSize;
    public UIButton btnUpgrade;
    public TMP_Text levelLockLabel;
    public GameObject descriptionGroup;
    public TMP_Text cardInfoLabel;
    public TMP_Text mainDesc;
    public TMP_Text secondDesc;
    public GameObject expFxAnchor;
    public AudioSource cardUpgradeSound;
    public TMP_Text upgradeExpReward;
    public GameObject upgradeExpRewardGroup;

    [Header("Creature description")]
    public GameObject creatureInfo;
    public TMP_Text creatureHp;
    public TMP_Text creatureDmg;
    public TMP_Text creatureCritChance;
    public TMP_Text creatureAvoidChance;

    private Card card;
    /// <summary>
    /// Color for the max-level label. UpdateView sets the label back to red on each run before it
    /// may apply this.
    /// </summary>
    private Color sandyColor = new Color(0.9843137f, 0.7882353f, 0.1960784f);

    public void Show(Card card)
    {
        Show();
        // The card is stored before UpdateView, which reads it throughout.
        this.card = card;

        bool creatureCard = (card.data.type == CardType.Creature);
        creatureInfo.SetActive(creatureCard);

        cardInfoLabel.text = string.Format(ScriptLocalization.Get("labelCardInfo"), ScriptLocalization.Get(card.data.type.ToString()), ScriptLocalization.Get(card.data.school.ToString()));
        mainDesc.text = ScriptLocalization.Get(card.data.description);

        if (creatureCard)
        {
            RectTransform creatureRect = creatureInfo.GetComponent<RectTransform>();
            // The description moves down by the creature block's height. With the block at y 0 and
            // 200 tall, the description goes to y -200.
            descriptionGroup.transform.localPosition = creatureInfo.transform.localPosition - new Vector3(0, creatureRect.sizeDelta.y, 0);
        }
        else
        {
            descriptionGroup.transform.localPosition = creatureInfo.transform.localPosition;
        }

        UpdateView();
    }

    protected override void OnShow()
    {
        base.OnShow();
        // Paired with the unsubscribe in OnHide, so only a visible panel refreshes on level-up.
        PlayerProfile.OnNewLevel += OnCharacterNewLevel;
    }

    protected override void OnHide()
    {
        base.OnHide();
        PlayerProfile.OnNewLevel -= OnCharacterNewLevel;
    }

    void OnCharacterNewLevel(int level)
    {
        UpdateView();
    }

    void UpdateView()
    {
        cardNameLabel.text = ScriptLocalization.Get(card.data.name);
        // These are reset first, so the lock label and reward group stay hidden unless a branch
        // below turns them on.
        levelLockLabel.gameObject.SetActive(false);
        upgradeExpRewardGroup.SetActive(false);
        levelLockLabel.color = Color.red;
        bool canUpgrade = card.CanUpgrade();

        if (canUpgrade)
        { 
            // The reward is looked up for the level the card will reach. UpgradeCurrentCard asks
            // for card.level after calling Upgrade.
            int exp = CardUpgradeRewardsStorage.Instance.GetExperienceReward(card.level + 1, card.data.quality);
            upgradeExpRewardGroup.SetActive(true);
            upgradeExpReward.text = exp.ToString();

            btnUpgrade.gameObject.SetActive(true);
            btnUpgrade.SetLabelText(ScriptLocalization.Get("buttonUpgrade"));
            btnUpgrade.SetPrice(card.GetNextLevelInfo().upgradePrice, CurrencyType.Gold, true);
        }
        else
        {
            btnUpgrade.gameObject.SetActive(false);
            levelLockLabel.gameObject.SetActive(true);

            // With 5 levels in data and the card at level 4, 4 + 1 == 5, so the label shows max
            // level in sandyColor.
            if (card.level + 1 == card.data.GetLevelsCount())
            {
                levelLockLabel.text = ScriptLocalization.Get("maxLevelLabel");
                levelLockLabel.color = sandyColor;
            }
            else if (card.level + 1 > MasterCard.Instance.levelInfo.levelNum)
            {
                levelLockLabel.text = string.Format(ScriptLocalization.Get("needLevel_MasterCard"), MasterCard.Instance.levelInfo.levelNum + 1);
            }
            else
            {
                // The label is left active with empty text.
                levelLockLabel.text = string.Empty;
            }
        }

        // A locked card the player's level can't yet reach shows the level requirement instead,
        // overriding any text set above.
        if (!card.unlocked && card.data.MinCharLevel > PlayerProfile.Instance.Level)
        {
            levelLockLabel.gameObject.SetActive(true);
            levelLockLabel.text = string.Format(ScriptLocalization.Get("cardLevelLock"), card.data.MinCharLevel);
        }

        // Collection status keeps the preview from turning gray, and Default view shows no
        // buttons.
        cardPreview.UpdateCardInfo(card, CardControlStatus.Collection);
        cardPreview.UpdateView(CardControlViewState.Default);

        BattleActionInfo actionInfo = BattleHelper.GetSpecialActionInfo(card.GetLevelInfo().actionInfoId);

        // When an upgrade is possible, the description is built from both the current and the next
        // level's action info.
        if (canUpgrade)
        {
            BattleActionInfo actionInfoUpgrade = BattleHelper.GetSpecialActionInfo(card.GetNextLevelInfo().actionInfoId);
            secondDesc.text = GameHelper.CreateCardDescription(actionInfo, ScriptLocalization.Get(card.GetLevelInfo().DescriptionFmt), actionInfoUpgrade);
        }
        else
        {
            secondDesc.text = card.GetLevelInfo().GetDescription();
        }

        // Cards that aren't creatures stop here. Their stat labels keep older text, but Show hides
        // that block.
        if (actionInfo.creatureInfo == null) return;

        CreatureStatsInfo statsUpgrade = null;

        if (canUpgrade)
        {
            BattleActionInfo actionInfoUpgrade = BattleHelper.GetSpecialActionInfo(card.GetNextLevelInfo().actionInfoId);
            statsUpgrade = ParseCreatureStats(actionInfoUpgrade.creatureInfo);
        }

        CreatureStatsInfo stats = ParseCreatureStats(actionInfo.creatureInfo);

        // Without upgrade stats, plain values are shown, with F0 dropping decimals: a crit chance
        // of 12.4 shows "12%".
        if (statsUpgrade == null)
        {
            creatureHp.text = stats.hpMax.ToString("F0");
            creatureDmg.text = stats.damage.ToString("F0");
            creatureCritChance.text = string.Format("{0:F0}%", stats.critChance);
            creatureAvoidChance.text = string.Format("{0:F0}%", stats.avoidChance);
        }
        else
        {
            // Each stat shows the gain only when it is positive. HP 100 rising to 120 shows "100"
            // followed by "+20" wrapped in the CardsUpValueColor tag.
            double bonus = statsUpgrade.hpMax - stats.hpMax;

            if (bonus > 0)
            {
                creatureHp.text = string.Format("{0:F0} <{1}>+{2:F0}</color>", stats.hpMax, GameConfig.CardsUpValueColor, bonus);
            }
            else
            {
                creatureHp.text = stats.hpMax.ToString("F0");
            }
            
            bonus = statsUpgrade.damage - stats.damage;

            if (bonus > 0)
            {
                creatureDmg.text = string.Format("{0:F0} <{1}>+{2:F0}</color>", stats.damage, GameConfig.CardsUpValueColor, bonus);
            }
            else
            {
                creatureDmg.text = stats.damage.ToString("F0");
            }
            
            bonus = statsUpgrade.critChance - stats.critChance;

            if (bonus > 0)
            {
                creatureCritChance.text = string.Format("{0:F0}% <{1}>+{2:F0}</color>", stats.critChance, GameConfig.CardsUpValueColor, bonus);
            }
            else
            {
                creatureCritChance.text = string.Format("{0:F0}%", stats.critChance);
            }
            
            bonus = statsUpgrade.avoidChance - stats.avoidChance;

            if (bonus > 0)
            {
                creatureAvoidChance.text = string.Format("{0:F0}% <{1}>+{2:F0}</color>", stats.avoidChance, GameConfig.CardsUpValueColor, bonus);
            }
            else
            {
                creatureAvoidChance.text = string.Format("{0:F0}%", stats.avoidChance);
            }
        }
    }

    /// <summary>
    /// A null equipmentEffects list leaves the base stats as they are. Otherwise each effect's four
    /// values are added in, so two effects giving +10 hp turn 100 into 120.
    /// </summary>
    CreatureStatsInfo ParseCreatureStats(BattleUnitInfo info)
    {
        var stats = new CreatureStatsInfo
        {
            damage = info.damage,
            hpMax = info.hpMax,
            critChance = info.critChance,
            avoidChance = info.avoidChance
        };

        if (info.equipmentEffects != null)
        {
            foreach (int effectId in info.equipmentEffects)
            {
                ItemEffectData effectData = BattleHelper.GetItemEffectData(effectId, false);

                stats.hpMax += effectData.hpMax;
                stats.damage += effectData.damage;
                stats.critChance += effectData.critChance;
                stats.avoidChance += effectData.avoidChance;
            }
        }

        return stats;
    }

    public void UpgradeCurrentCard()
    {
        // A card that can't be upgraded is ignored.
        if (!card.CanUpgrade()) return;
        CardLevelData upgradeLevelInfo = card.GetNextLevelInfo();
        int usedGold = upgradeLevelInfo.upgradePrice;

        // If the player can't afford it, the panel hides and nothing is spent.
        if (!PlayerCurrencyManager.Instance.CanSpendCurrency(usedGold, CurrencyType.Gold, true))
        {
            Hide();
            return;
        }

        // The snapshot from spending is kept for SyncGold when the server replies.
        var snapshot = PlayerCurrencyManager.Instance.SpendGold(usedGold);
        card.Upgrade();
        // UpdateView runs after Upgrade so the panel shows the new level and the next upgrade's
        // price.
        UpdateView();

        if (OnUpgradeCard != null)
        {
            OnUpgradeCard(card);
        }

        // This uses the level after Upgrade, the same value UpdateView showed as the reward
        // before.
        int expReward = CardUpgradeRewardsStorage.Instance.GetExperienceReward(card.level, card.data.quality);
        PlayerProfile.Instance.AddExperience(expReward);

        CurrencyFx.ShowExpFx(expFxAnchor.transform.position, expReward);
        cardUpgradeSound.Play();

        // During the tutorial no server request is sent, and only analytics records the upgrade.
        if (!TutorialManager.Instance.IsTutorialActive())
        {
            // The reply tracks the card upgraded here, not the one the panel shows by then.
            Card upgradedCard = card;
            NetworkManager.Instance.UpgradeCard(card.GetId(), (response, code) => {
                Analytics.TrackUpgradeCard(upgradedCard, usedGold);

                // The reply body is parsed and passed with the snapshot so PlayerCurrencyManager
                // can sync gold with the server.
                var respJson = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);
                PlayerCurrencyManager.Instance.SyncGold(respJson, snapshot);
            });
        }
        else
        {
            Analytics.TrackUpgradeCard(card, usedGold);
        }
    }
}
