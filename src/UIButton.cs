using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button with a label and up to two prices. SetMode shows the first price in LabelPrice mode
/// and hides the second, which SetSecondPrice shows. A price is rounded up and, when asked,
/// coloured by whether the player can pay it (GameConfig's enough / not-enough colours).
/// </summary>
public class UIButton : MonoBehaviour
{
    public Button button;
    public TMP_Text label;
    public GameObject priceGroup;
    public TMP_Text priceLabel;
    public Image priceIcon;
    public GameObject secondPriceGroup;
    public TMP_Text secondPriceLabel;
    public Image secondPriceIcon;

    public bool interactable
    {
        get { return button.interactable; }
        set { button.interactable = value; }
    }

    public void SetMode(UIButtonMode mode)
    {
        priceGroup.SetActive(mode == UIButtonMode.LabelPrice);
        secondPriceGroup.SetActive(false);
    }

    public void SetLabelText(string text)
    {
        label.text = text;
    }

    public void SetPrice(double price, CurrencyType currency, bool checkCurrency)
    {
        ShowPrice(priceLabel, priceIcon, price, currency, checkCurrency);
    }

    public void SetSecondPrice(double price, CurrencyType currency, bool checkCurrency)
    {
        secondPriceGroup.SetActive(true);
        ShowPrice(secondPriceLabel, secondPriceIcon, price, currency, checkCurrency);
    }

    private static void ShowPrice(TMP_Text text, Image icon, double price, CurrencyType currency, bool checkCurrency)
    {
        price = Math.Ceiling(price);
        text.text = price.ToString("F0");
        text.color = !checkCurrency || PlayerCurrencyManager.Instance.CanSpendCurrency(price, currency, false)
            ? GameConfig.enoughCurrencyPriceLabelColor
            : GameConfig.notEnoughCurrencyPriceLabelColor;
        icon.overrideSprite = Resources.Load<Sprite>("Sprites/Currency/" + currency);
    }
}
