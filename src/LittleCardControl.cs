/*
 * Sets a small card image: it loads the card sprite from Resources by path and picks the border
 * sprite that matches the quality. A quality other than Common, Rare or Epic leaves the previous
 * border in place.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>A small card picture: the card's sprite in the border of its quality.</summary>
public class LittleCardControl : MonoBehaviour
{
	public Image icon;
	public Image border;

	public CardQuality Quality { get; private set; }

	public void InitVisualCard(CardQuality quality, string sprite)
	{
		Quality = quality;
		icon.overrideSprite = Resources.Load<Sprite>(sprite);
		switch (quality)
		{
			case CardQuality.Common:
				border.overrideSprite = SpritesConfig.Instance.cardsBorders.common;
				break;
			case CardQuality.Rare:
				border.overrideSprite = SpritesConfig.Instance.cardsBorders.rare;
				break;
			case CardQuality.Epic:
				border.overrideSprite = SpritesConfig.Instance.cardsBorders.epic;
				break;
		}
	}
}
