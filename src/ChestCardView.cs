using TMPro;
using UnityEngine;

/// <summary>A card in an opened chest's summary: the small card and the number of copies, e.g. "x3".</summary>
public class ChestCardView : MonoBehaviour
{
	public LittleCardControl card;
	public TMP_Text countLabel;

	public void UpdateInfo(Card card, int count)
	{
		this.card.InitVisualCard(card.data.quality, card.data.sprite);
		countLabel.text = "x" + count;
	}
}
