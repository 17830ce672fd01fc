/*
 * Shows a single shop lot in the list view, which may be a shop slot, an in-app lot, a chest lot
 * or an epic chest lot. SetData sends the item to the UpdateInfo overload for its type; each
 * overload stores its lot in its own property, clears the other three, and then fills in the name,
 * icon, price and glow. While enabled, the control listens for currency changes so the price
 * colour shows whether the player can afford the lot. Clicking raises the info event for the lot's
 * type and then OnSlotSelected, which ShopPanel uses to record the selection that UpdateGlow
 * compares against.
 */
using DG.Tweening;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

public class ShopSlotControl : ListViewItem
{
    public Sprite spriteGold;
    public Sprite spriteSapphires;
    public Image glow;

    public TMP_Text nameLabel;
    public Image currencyIcon;
    public TMP_Text priceLabel;
    public Image icon;
    public Image borderImage;
    public Image iconCurrency;
    public Image slotImage;
    public TMP_Text priceSingle;
    public GameObject priceGroup;

    public Color defaultTextColor;

    /// <summary>
    /// At most one of these four properties is non-null at a time; a null lot leaves all four null
    /// and hides the object.
    /// </summary>
    public ShopSlotData shopData { get; private set; }
    public InAppLots.Lot inAppData { get; private set; }
    public ChestShopLots.Lot ChestData { get; private set; }
    public EpicChestShopLots.Lot EpicChestData { get; private set; }

    public delegate void ShowShopSlotInfo(ShopSlotData shopSlot);
    public static event ShowShopSlotInfo OnShowShopSlotInfo;
    
    public delegate void ShowInAppLotInfo(InAppLots.Lot lot);
    public static event ShowInAppLotInfo OnShowInAppLotInfo;

    public delegate void ShowChestLotInfo(ChestShopLots.Lot lot);
    public static event ShowChestLotInfo OnShowChestLotInfo;

    public delegate void ShowEpicChestLotInfo(EpicChestShopLots.Lot lot);
    public static event ShowEpicChestLotInfo OnShowEpicChestLotInfo;

    public delegate void SlotSelected(ShopSlotControl slot);
    public static event SlotSelected OnSlotSelected;
    
    /// <summary>
    /// Any change to sapphires or gold recolours the price label; the handlers are removed in
    /// OnDisable.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        
        PlayerCurrencyManager.OnSapphiresAmountChanged += UpdatePriceLabel;
        PlayerCurrencyManager.OnGoldMineAmountChanged += UpdatePriceLabel;
        PlayerCurrencyManager.OnGoldSiloAmountChanged += UpdatePriceLabel;
        GoldMine.OnGoldAmountChangedEvent += UpdatePriceLabel;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        
        PlayerCurrencyManager.OnSapphiresAmountChanged -= UpdatePriceLabel;
        PlayerCurrencyManager.OnGoldMineAmountChanged -= UpdatePriceLabel;
        PlayerCurrencyManager.OnGoldSiloAmountChanged -= UpdatePriceLabel;
        GoldMine.OnGoldAmountChangedEvent -= UpdatePriceLabel;
    }

    public void SetData(IShopItem slotInfo)
    {
        // Item types with no case here leave the control unchanged.
        switch (slotInfo.GetItemType())
        {
            case ShopItemType.ShopSlotData:
                UpdateInfo((ShopSlotData) slotInfo);
                break;
            case ShopItemType.InAppLot:
                UpdateInfo((InAppLots.Lot) slotInfo);
                break;
            case ShopItemType.ChestLot:
                UpdateInfo((ChestShopLots.Lot) slotInfo);
                break;
            case ShopItemType.EpicChestLot:
                UpdateInfo((EpicChestShopLots.Lot) slotInfo);
                break;
        }
    }

    public void UpdateInfo(ShopSlotData data)
    {
        // The lot is stored before the price helpers run, because they read these properties.
        shopData = data;
        inAppData = null;
        ChestData = null;
        EpicChestData = null;

        borderImage.gameObject.SetActive(true);
        
        // A null lot hides the whole item after clearing all data.
        if (data == null)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        iconCurrency.gameObject.SetActive(false);

        UpdatePriceGroup();

        UpdatePriceLabel();
        
        // Gold is shown when its price is positive; otherwise the sapphire price is shown, even if
        // it is zero.
        if (data.priceGold > 0)
        {
            priceLabel.text = data.priceGold.ToString("F0");
            currencyIcon.overrideSprite = spriteGold;
        }
        else
        {
            priceLabel.text = data.priceSapphires.ToString("F0");
            currencyIcon.overrideSprite = spriteSapphires;
        }

        // A lot holding exactly one item uses that item's icon, its quality border and its quality
        // name colour.
        if (data.lots.Count == 1 && data.lots[0].lotType == ShopLotType.Item)
        {
            icon.gameObject.SetActive(true);
            ItemNewData item = ItemsNewDataStorage.Instance.GetById(data.lots[0].itemId);
            icon.overrideSprite = Resources.Load<Sprite>(GameConfig.ItemIconsPath + item.Icon);
            borderImage.overrideSprite = SpritesConfig.Instance.GetShopItemSlotBorder((int)item.Quality);

            nameLabel.text = I2.Loc.ScriptLocalization.Get(item.Name);
            nameLabel.color = SpritesConfig.Instance.GetProperColorForItemName((int) item.Quality);
        }
        else
        {
            // Other lots use their own icon path and hide the border; if no sprite loads, no icon
            // is shown.
            Sprite sprite = Resources.Load<Sprite>(data.icon);
            borderImage.gameObject.SetActive(false);

            nameLabel.color = defaultTextColor;
            
            if (sprite != null)
            {
                // A single currency lot shows its sprite in the currency icon slot rather than the
                // main icon.
                if (data.lots.Count == 1 && data.lots[0].lotType == ShopLotType.Currency)
                {
                    icon.gameObject.SetActive(false);
                    iconCurrency.gameObject.SetActive(true);
                    iconCurrency.overrideSprite = sprite;
                }
                else
                {
                    icon.gameObject.SetActive(true);
                    icon.overrideSprite = sprite;
                }

            }
            else
            {
                icon.gameObject.SetActive(false);
            }

            nameLabel.text = I2.Loc.ScriptLocalization.Get(data.name);
        }

        UpdateGlow();
    }

    /// <summary>
    /// In-app lots show one localized price string instead of the coin price group, and their price
    /// colour is not changed.
    /// </summary>
    public void UpdateInfo(InAppLots.Lot data)
    {
        shopData = null;
        ChestData = null;
        EpicChestData = null;
        inAppData = data;
        
        if (data == null)
        {
            gameObject.SetActive(false);
            return;
        }
        
        UpdatePriceGroup();

        gameObject.SetActive(true);
        borderImage.gameObject.SetActive(false);
        
        nameLabel.text = I2.Loc.ScriptLocalization.Get(data.name);
        nameLabel.color = defaultTextColor;

        icon.gameObject.SetActive(false);
        iconCurrency.gameObject.SetActive(true);
        iconCurrency.overrideSprite = Resources.Load<Sprite>(data.icon);
        // The text is the lot's LocalizedPrice as given.
        priceSingle.text = data.LocalizedPrice;

        UpdateGlow();
    }

    /// <summary>
    /// Chest and epic chest lots are drawn the same way, using the same price rule as shop slots
    /// and always showing the currency icon.
    /// </summary>
    private void UpdateInfo(ChestShopLots.Lot data)
    {
        ChestData = data;
        shopData = null;
        inAppData = null;
        EpicChestData = null;

        if (data == null)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        borderImage.gameObject.SetActive(false);
        iconCurrency.gameObject.SetActive(false);
        
        UpdatePriceGroup();

        UpdatePriceLabel();

        if (data.PriceGold > 0)
        {
            priceLabel.text = data.PriceGold.ToString("F0");
            currencyIcon.overrideSprite = spriteGold;
        }
        else
        {
            priceLabel.text = data.PriceGems.ToString("F0");
            currencyIcon.overrideSprite = spriteSapphires;
        }
        
        icon.gameObject.SetActive(false);
        iconCurrency.gameObject.SetActive(true);
        iconCurrency.overrideSprite = Resources.Load<Sprite>(data.Icon);
        nameLabel.text = I2.Loc.ScriptLocalization.Get(data.Name);
        nameLabel.color = defaultTextColor;

        UpdateGlow();
    }

    private void UpdateInfo(EpicChestShopLots.Lot data)
    {
        EpicChestData = data;
        shopData = null;
        inAppData = null;
        ChestData = null;

        if (data == null)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        borderImage.gameObject.SetActive(false);
        iconCurrency.gameObject.SetActive(false);
        
        UpdatePriceGroup();

        UpdatePriceLabel();

        if (data.PriceGold > 0)
        {
            priceLabel.text = data.PriceGold.ToString("F0");
            currencyIcon.overrideSprite = spriteGold;
        }
        else
        {
            priceLabel.text = data.PriceGems.ToString("F0");
            currencyIcon.overrideSprite = spriteSapphires;
        }
        
        icon.gameObject.SetActive(false);
        iconCurrency.gameObject.SetActive(true);
        iconCurrency.overrideSprite = Resources.Load<Sprite>(data.Icon);
        nameLabel.text = I2.Loc.ScriptLocalization.Get(data.Name);
        nameLabel.color = defaultTextColor;

        UpdateGlow();
    }

    /// <summary>
    /// Exactly one of the two price displays is visible: the single price for in-app lots, the
    /// price group for all other lots.
    /// </summary>
    private void UpdatePriceGroup()
    {
        priceGroup.SetActive(inAppData == null);
        priceSingle.gameObject.SetActive(inAppData != null);
    }
    
    /// <summary>
    /// Tints the price by affordability; in-app lots and empty slots keep their current colour.
    /// </summary>
    private void UpdatePriceLabel()
    {
        if (shopData != null)
        {
            // Both the gold and the sapphire price must be spendable, so a lot priced in one
            // currency also needs the other price, usually zero, to pass.
            if (PlayerCurrencyManager.Instance.CanSpendCurrency(shopData.priceGold, CurrencyType.Gold, false) &&
                PlayerCurrencyManager.Instance.CanSpendCurrency(shopData.priceSapphires, CurrencyType.Sapphires, false))
            {
                priceLabel.color = GameConfig.enoughCurrencyPriceLabelColor;
            }
            else
            {
                priceLabel.color = GameConfig.notEnoughCurrencyPriceLabelColor;
            }
        }
        else if (ChestData != null)
        {
            // Chest lots, like shop slots, are coloured affordable only when both prices pass.
            if (PlayerCurrencyManager.Instance.CanSpendCurrency(ChestData.PriceGold, CurrencyType.Gold, false) &&
                PlayerCurrencyManager.Instance.CanSpendCurrency(ChestData.PriceGems, CurrencyType.Sapphires, false))
            {
                priceLabel.color = GameConfig.enoughCurrencyPriceLabelColor;
            }
            else
            {
                priceLabel.color = GameConfig.notEnoughCurrencyPriceLabelColor;
            }
        } 
        else if (EpicChestData != null)
        {
            if (PlayerCurrencyManager.Instance.CanSpendCurrency(EpicChestData.PriceGold, CurrencyType.Gold, false) &&
                PlayerCurrencyManager.Instance.CanSpendCurrency(EpicChestData.PriceGems, CurrencyType.Sapphires, false))
            {
                priceLabel.color = GameConfig.enoughCurrencyPriceLabelColor;
            }
            else
            {
                priceLabel.color = GameConfig.notEnoughCurrencyPriceLabelColor;
            }
        }
    }

    public void OnClickLot()
    {
        // Only the first branch whose event has listeners and whose lot is set fires; because only
        // one lot is ever set, at most one info event is raised.
        if (OnShowShopSlotInfo != null && shopData != null)
        {
            OnShowShopSlotInfo(shopData);
        }
        else if (OnShowInAppLotInfo != null && inAppData != null)
        {
            OnShowInAppLotInfo(inAppData);
        }
        else if (OnShowChestLotInfo != null && ChestData != null)
        {
            OnShowChestLotInfo(ChestData);
        }
        else if (OnShowEpicChestLotInfo != null && EpicChestData != null)
        {
            OnShowEpicChestLotInfo(EpicChestData);
        }

        // Selection is raised after the info event, whatever lot type the slot holds.
        if (OnSlotSelected != null)
        {
            OnSlotSelected(this);
        }
    }

    public void UpdateGlow()
    {
        // The glow is on only when the panel's selected item is this slot's lot; a slot with no
        // lot keeps its glow as it was.
        if (shopData != null)
        {
            glow.gameObject.SetActive(ShopPanel.selectedItemSlot == shopData);
        }
        else if (inAppData != null)
        {
            glow.gameObject.SetActive(ShopPanel.selectedItemSlot == inAppData);
        }
        else if (ChestData != null)
        {
            glow.gameObject.SetActive(ShopPanel.selectedItemSlot == ChestData);
        }
        else if (EpicChestData != null)
        {
            glow.gameObject.SetActive(ShopPanel.selectedItemSlot == EpicChestData);
        }
    }
}
