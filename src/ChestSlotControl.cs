/*
 * Drives one chest slot in the camp UI. UpdateInfo stores a ChestSlot, and ReloadView redraws the
 * icons, labels, price and animator flags from the slot's status. A click is routed by slot status
 * and chest status to one of four actions: buying the slot, starting a gold decrypt, paying
 * sapphires to finish a decrypt, or opening the chest. Most actions change local state, redraw at
 * once and then send a NetworkManager request, with the gold decrypt syncing again on the reply.
 * The price and priceType fields are shared by ReloadView, the timer coroutine and
 * UpdatePriceLabel, which recolours the price label whenever a currency event fires while the slot
 * is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using SimpleJson;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class ChestSlotControl : MonoBehaviour
{
    /// <summary>
    /// Subscribers receive the slot's chest. OnChestStartDecrypt fires only on the non-tutorial
    /// gold decrypt, OnChestEndDecrypt only on the paid non-tutorial instant decrypt, and
    /// OnChestOpen on every open.
    /// </summary>
    public delegate void ChestStatusCallback(ChestInfo chest);

    public static event ChestStatusCallback OnChestStartDecrypt;
    public static event ChestStatusCallback OnChestEndDecrypt;
    public static event ChestStatusCallback OnChestOpen;

    public Button button;
    public TMP_Text openLabel;
    public TMP_Text timerLabel;
    public Image chestIcon;
    public Image iconEmptyOrLock;
    public Sprite spriteChest;
    public Sprite spriteChestMagic;
    public Sprite spriteLock;
    public Sprite spriteEmpty;
    public GameObject priceGroup;
    public TMP_Text priceLabel;
    public Image priceIcon;
    public Sprite priceGold;
    public Sprite priceSapphire;
    public Image back;
    public Sprite backLight;
    public Sprite backDark;

    [Space(10)]
    public Animator myAnimator;
    public Sprite decryptProcessBackSprite;
    public Sprite decryptDoneBackSprite;
    public GameObject[] decryptionEffects;

    /// <summary>
    /// UpdateInfo sets this field. It must be set before OnClick or ReloadView runs, because both
    /// read it without a null check.
    /// </summary>
    private ChestSlot slotData;
    /// <summary>
    /// Holds the running UpdateDecryptTimer, if any. ReloadView stops it before possibly starting a
    /// new one, so at most one coroutine writes to the labels.
    /// </summary>
    private Coroutine updateTimerJob;
    /// <summary>
    /// This is the price last shown, and UpdatePriceLabel compares it with the balance. Every
    /// ReloadView branch that shows a price sets both price and priceType before calling
    /// UpdatePriceLabel.
    /// </summary>
    private double price;
    private CurrencyType priceType;

    /// <summary>
    /// Subscribes to the currency events so the price colour follows the balance. OnDisable removes
    /// the same four handlers, which keeps the static events from holding on to this slot.
    /// </summary>
    private void OnEnable()
    {
        PlayerCurrencyManager.OnSapphiresAmountChanged += UpdatePriceLabel;
        PlayerCurrencyManager.OnGoldMineAmountChanged += UpdatePriceLabel;
        PlayerCurrencyManager.OnGoldSiloAmountChanged += UpdatePriceLabel;
        GoldMine.OnGoldAmountChangedEvent += UpdatePriceLabel;
    }

    private void OnDisable()
    {
        PlayerCurrencyManager.OnSapphiresAmountChanged -= UpdatePriceLabel;
        PlayerCurrencyManager.OnGoldMineAmountChanged -= UpdatePriceLabel;
        PlayerCurrencyManager.OnGoldSiloAmountChanged -= UpdatePriceLabel;
        GoldMine.OnGoldAmountChangedEvent -= UpdatePriceLabel;

        // Dropping the handle means the next ReloadView will not call StopCoroutine on a coroutine
        // from before the disable.
        updateTimerJob = null;
    }

    public void UpdateInfo(ChestSlot data)
    {
        slotData = data;
        ReloadView();
    }

    /// <summary>
    /// Slot statuses other than ForSale and Occupied do nothing here. ReloadView also leaves the
    /// button non-interactable for them.
    /// </summary>
    public void OnClick()
    {
        if (slotData.status == ChestSlotStatus.ForSale)
            BuyChestSlot();
        else if (slotData.status == ChestSlotStatus.Occupied)
        {
            switch (slotData.chest.GetStatus())
            {
                case ChestStatus.Encrypted:

                    // If MasterCard refuses, only an alert is shown, and the chest and gold are
                    // left unchanged.
                    if(MasterCard.Instance.CanDecryptChest())
                        DecryptChest(slotData.chest.dbId);
                    else
                        UIManagerCamp.ShowAlert(ScriptLocalization.Get("alertAnotherChestDecrypt"));
                    break;
                case ChestStatus.Decrypting:
                    DecryptChestInstantly(slotData.chest);
                    break;
                case ChestStatus.Decrypted:
                    OpenChest(slotData.chest);
                    break;
            }
        }
    }

    /// <summary>
    /// Resets every widget to the empty-slot look, then lets the switch turn on what the current
    /// status needs. Because of this reset, a status change never leaves labels from the previous
    /// state visible.
    /// </summary>
    private void ReloadView()
    {
        if (updateTimerJob != null)
        {
            StopCoroutine(updateTimerJob);
            updateTimerJob = null;
        }

        // This is true only for an occupied slot. It picks the chest icon over the empty or lock
        // icon, and it decides whether the back sprite is reset to backLight.
        bool chestMode = false;
        iconEmptyOrLock.overrideSprite = spriteEmpty;
        iconEmptyOrLock.SetNativeSize();
        openLabel.gameObject.SetActive(false);
        timerLabel.gameObject.SetActive(false);
        priceGroup.SetActive(false);
        button.interactable = false;

        switch (slotData.status)
        {
            case ChestSlotStatus.ForSale:
                button.interactable = true;
                iconEmptyOrLock.overrideSprite = spriteLock;
                iconEmptyOrLock.SetNativeSize();
                openLabel.text = ScriptLocalization.Get("buttonBuySlot");
                // The unlock price comes from GameData and is shown in sapphires. It matches the
                // amount that BuyChestSlot checks and spends.
                price = GameData.Instance.slotsUnlockPrices.chestSlot;
                priceType = CurrencyType.Sapphires;
                priceIcon.overrideSprite = priceSapphire;
                priceLabel.text = price.ToString();
                UpdatePriceLabel();
                priceGroup.SetActive(true);
                openLabel.gameObject.SetActive(true);
                break;
            case ChestSlotStatus.Occupied:
                chestMode = true;
                chestIcon.overrideSprite = SpritesConfig.Instance.GetChestIcon(slotData.chest);
                button.interactable = true;
                timerLabel.gameObject.SetActive(true);
                // There are three cases. A decrypted chest shows "open", a decrypting chest shows
                // "accelerate" with a sapphire price, and any other status shows "open" with a
                // gold decrypt price.
                ChestStatus chestStatus = slotData.chest.GetStatus();
                if (chestStatus == ChestStatus.Decrypted)
                {
                    myAnimator.SetBool("isdecrypting", false);
                    myAnimator.SetBool("decrypted", true);
                    back.overrideSprite = decryptDoneBackSprite;
                    openLabel.text = ScriptLocalization.Get("buttonOpen");
                    openLabel.gameObject.SetActive(true);
                    timerLabel.gameObject.SetActive(false);
                }
                else if (chestStatus == ChestStatus.Decrypting)
                {
                    myAnimator.SetBool("decrypted", false);
                    myAnimator.SetBool("isdecrypting", true);
                    back.overrideSprite = decryptProcessBackSprite;
                    openLabel.text = ScriptLocalization.Get("buttonAccelerate");
                    openLabel.gameObject.SetActive(true);
                    // During a tutorial no timer coroutine runs. The price and the remaining time
                    // are computed once here and stay frozen until the next ReloadView.
                    if (!TutorialManager.Instance.IsTutorialActive())
                    {
                        updateTimerJob = StartCoroutine(UpdateDecryptTimer());
                    }
                    else
                    {
                        // The sapphire price for finishing now comes from the decrypt ETA, the
                        // decrypt start timestamp and the chest's base instant price. It is the
                        // same formula the timer coroutine and DecryptChestInstantly use.
                        price = PlayerCurrencyManager.CalculateInstantUpgradePrice(slotData.chest.CalculateDecryptEta(),
                            (DateTime) slotData.chest.beginDecryptTs,slotData.chest.CalculateInstaDecryptPrice());
                        priceType = CurrencyType.Sapphires;
                        priceLabel.text = price.ToString();
                        priceIcon.overrideSprite = priceSapphire;
                        UpdatePriceLabel();
                        TimeSpan time = slotData.chest.GetTimeToDecrypt();
                        timerLabel.text = GameHelper.TimeSpanToString(time);
                    }
                    // The price group is shown for a decrypting chest both in the tutorial and
                    // while the timer coroutine is ticking.
                    priceGroup.SetActive(true);
                }
                else
                {
                    myAnimator.SetBool("decrypted", false);
                    myAnimator.SetBool("isdecrypting", false);
                    
                    openLabel.text = ScriptLocalization.Get("buttonOpen");
                    // The gold price decides whether the price group is shown. With a price of 0
                    // it stays hidden, but the "open" label still shows.
                    price = slotData.chest.CalculateDecryptPrice();
                    priceGroup.SetActive(price > 0);
                    priceType = CurrencyType.Gold;
                    priceLabel.text = price.ToString();
                    priceIcon.overrideSprite = priceGold;
                    UpdatePriceLabel();
                    // An encrypted chest shows the full decrypt duration as a static timer, which
                    // does not tick.
                    timerLabel.text = GameHelper.TimeSpanToString(slotData.chest.CalculateDecryptEta());
                    openLabel.gameObject.SetActive(true);
                }
                break;
        }

        // Only empty and for-sale slots get backLight here. An encrypted chest keeps whichever
        // back sprite it was last given.
        if (!chestMode)
        {
            back.overrideSprite = backLight;
        }
        chestIcon.gameObject.SetActive(chestMode);
        iconEmptyOrLock.gameObject.SetActive(!chestMode);
    }

    /// <summary>
    /// Each real second, this refreshes the remaining time and the sapphire price, which depends on
    /// that time. After the last tick it clears its own handle before calling ReloadView, so that
    /// ReloadView does not try to stop the coroutine that is calling it.
    /// </summary>
    private IEnumerator UpdateDecryptTimer()
    {
        while (true)
        {
            TimeSpan time = slotData.chest.GetTimeToDecrypt();
            timerLabel.text = GameHelper.TimeSpanToString(time);
            price = PlayerCurrencyManager.CalculateInstantUpgradePrice(slotData.chest.CalculateDecryptEta(),
                (DateTime) slotData.chest.beginDecryptTs,slotData.chest.CalculateInstaDecryptPrice());
            priceType = CurrencyType.Sapphires;
            priceLabel.text = price.ToString();
            priceIcon.overrideSprite = priceSapphire;
            UpdatePriceLabel();
            // The loop ends only when the remaining time equals TimeSpan.Zero exactly. The redraw
            // after the loop then reflects the chest's status at that moment.
            if (time.Equals(TimeSpan.Zero))
                break;
            // The realtime wait keeps the countdown running even when Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(1f);
        }

        updateTimerJob = null;
        ReloadView();
    }

    /// <summary>
    /// In the two tutorial decrypt steps, gold is spent with no affordability check, no server
    /// request and no OnChestStartDecrypt event.
    /// </summary>
    private void DecryptChest(int chestId)
    {
        if (TutorialManager.Instance.activeTutorialStep == TutorialStep.decryptChest
            || TutorialManager.Instance.activeTutorialStep == TutorialStep.decryptSecondChest)
        {
            PlayerCurrencyManager.Instance.SpendGold(slotData.chest.CalculateDecryptPrice());

            slotData.chest.StartDecrypt();
            ReloadView();

            return;
        }
        
        // The gold is checked and spent as the tutorial spends it. Local state changes first so the
        // view updates at once; the server reply then syncs the gold and fills in the chest data.
        int decryptPrice = slotData.chest.CalculateDecryptPrice();
        // If the player cannot afford it, the method returns silently, and nothing is spent or
        // changed.
        if (!PlayerCurrencyManager.Instance.CanSpendCurrency(decryptPrice, CurrencyType.Gold))
            return;
        // The snapshot taken while spending is handed to SyncGold with the server reply, so the
        // local deduction can be reconciled against the server's figure.
        GoldSnapshot snapshot = PlayerCurrencyManager.Instance.SpendGold(decryptPrice);
        slotData.chest.StartDecrypt();
        ReloadView();

        if (OnChestStartDecrypt != null)
            OnChestStartDecrypt(slotData.chest);

        NetworkManager.Instance.DecryptChest(chestId,
            (string response, int code) =>
            {
                JsonObject resp = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
                PlayerCurrencyManager.Instance.SyncGold(resp, snapshot);
                slotData.chest.UpdateStartDecryptStatus(resp.Get<JsonObject>("cardsChestData"));
            });
    }

    /// <summary>
    /// The price is cast to int, so any fractional part is dropped. The tutorial steps skip the
    /// balance check and the request. Otherwise the request is sent, then sapphires are spent and
    /// the chest is decrypted locally without waiting for the reply. Analytics is recorded on the
    /// reply. An unaffordable click does nothing.
    /// </summary>
    private void DecryptChestInstantly(ChestInfo chest)
    {
        int price = (int) PlayerCurrencyManager.CalculateInstantUpgradePrice(slotData.chest.CalculateDecryptEta(),
            (DateTime) slotData.chest.beginDecryptTs,slotData.chest.CalculateInstaDecryptPrice());
        if (TutorialManager.Instance.activeTutorialStep == TutorialStep.decryptChestInstantly
            || TutorialManager.Instance.activeTutorialStep == TutorialStep.decryptSecondChestInst)
        {
            slotData.chest.DecryptInstantly();
            PlayerCurrencyManager.Instance.SpendSapphires(price);
            ReloadView();
        }
        else if (PlayerCurrencyManager.Instance.CanSpendCurrency(price, CurrencyType.Sapphires))
        {
            NetworkManager.Instance.DecryptChestInstantly(chest.dbId,
                (string resp, int code) =>
                {
                    Analytics.TrackBattleChestInstantOpen(chest.GetAnalyticsKey(), price);
                });

            PlayerCurrencyManager.Instance.SpendSapphires(price);
            slotData.chest.DecryptInstantly();
            ReloadView();

            if (OnChestEndDecrypt != null)
                OnChestEndDecrypt(slotData.chest);
        }
    }

    /// <summary>
    /// In the tutorial open steps, this sends both the decrypt and the instant-decrypt requests. It
    /// takes a gold snapshot without spending, for SyncGold to use, and saves tutorial progress.
    /// Every path then shows the chest reward, calls PlaceChest, redraws, raises OnChestOpen and
    /// notifies RateGamePanel.
    /// </summary>
    private void OpenChest(ChestInfo chest)
    {
        if (TutorialManager.Instance.activeTutorialStep == TutorialStep.openChest
            || TutorialManager.Instance.activeTutorialStep == TutorialStep.secondChestOpen)
        {
            int price = (int) PlayerCurrencyManager.CalculateInstantUpgradePrice(chest.CalculateDecryptEta(), (DateTime) chest.beginDecryptTs, chest.CalculateInstaDecryptPrice());
            GoldSnapshot snapshot = PlayerCurrencyManager.Instance.GetGoldSnapshot();

            NetworkManager.Instance.DecryptChest(chest.dbId,
                (string response, int code) =>
                {
                    JsonObject resp = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
                    PlayerCurrencyManager.Instance.SyncGold(resp, snapshot);
                });

            NetworkManager.Instance.DecryptChestInstantly(chest.dbId,
                (string resp, int code) =>
                {
                    Analytics.TrackBattleChestInstantOpen(chest.GetAnalyticsKey(), price);
                });

            UIManagerCamp.Instance.shopChests.BattleChest(chest);

            TutorialManager.Instance.SaveActiveTutorial();
        }
        else
            UIManagerCamp.Instance.shopChests.BattleChest(chest);

        // The slot's data is updated before ReloadView, so the redraw reflects the slot after
        // opening rather than the opened chest.
        slotData.PlaceChest();
        ReloadView();

        if (OnChestOpen != null)
            OnChestOpen(chest);

        RateGamePanel.OnChestWasOpened();
    }

    /// <summary>
    /// When the slot is affordable, this sends the purchase request and spends the sapphires
    /// locally. It then marks the slot bought and redraws before asking MasterCard to unstash a
    /// chest.
    /// </summary>
    private void BuyChestSlot()
    {
        if (PlayerCurrencyManager.Instance.CanSpendCurrency(GameData.Instance.slotsUnlockPrices.chestSlot, CurrencyType.Sapphires))
        {
            NetworkManager.Instance.BuyChestSlot();
            PlayerCurrencyManager.Instance.SpendSapphires(GameData.Instance.slotsUnlockPrices.chestSlot);

            slotData.BuySlot();
            ReloadView();
            MasterCard.Instance.UnstashChest();
        }
    }

    /// <summary>
    /// This colours the label by whether price can be paid in priceType. It is also called by
    /// currency events while the price group is hidden, and it then uses whatever price the last
    /// view set.
    /// </summary>
    private void UpdatePriceLabel()
    {
        if (PlayerCurrencyManager.Instance.CanSpendCurrency(price, priceType, false))
            priceLabel.color = GameConfig.enoughCurrencyPriceLabelColor;
        else
            priceLabel.color = GameConfig.notEnoughCurrencyPriceLabelColor;
    }
}
