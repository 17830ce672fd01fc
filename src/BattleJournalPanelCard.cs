/// <summary>
/// Renders one card slot from a card id and level. It looks the card up, shows that level's mana
/// cost and the level plus one (stored level 0 reads "1"), and loads the icon from Resources by
/// sprite path. The border is chosen by quality; any other quality keeps the previous border.
/// </summary>
public class BattleJournalPanelCard : UnityEngine.MonoBehaviour {
	public UnityEngine.UI.Image icon;
	public UnityEngine.UI.Image border;
	public TMPro.TMP_Text manacostText;
	public TMPro.TMP_Text levelText;

	public void UpdateInfo(BattleJournalEntryCardInfo data) {
		CardData cardData = CardsDataStorage.Instance.GetById(data.cardId);
		CardLevelData levelData = cardData.GetInfoByLevel(data.cardLevel);

		this.manacostText.text = levelData.manaCost.ToString();
		this.levelText.text = (data.cardLevel + 1).ToString();
		this.icon.overrideSprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(cardData.sprite);

		switch (cardData.quality) {
			case CardQuality.Common:
				this.border.overrideSprite = SpritesConfig.Instance.cardsBorders.common;
				break;
			case CardQuality.Rare:
				this.border.overrideSprite = SpritesConfig.Instance.cardsBorders.rare;
				break;
			case CardQuality.Epic:
				this.border.overrideSprite = SpritesConfig.Instance.cardsBorders.epic;
				break;
		}
	}
}
