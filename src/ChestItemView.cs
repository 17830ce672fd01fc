using UnityEngine;
using UnityEngine.UI;

/// <summary>An item from an opened chest: its icon in the border of its quality.</summary>
public class ChestItemView : MonoBehaviour
{
	public Image icon;
	public Image border;

	public void UpdateInfo(ItemNewData data)
	{
		icon.overrideSprite = Resources.Load<Sprite>(GameConfig.ItemIconsPath + data.Icon);
		border.overrideSprite = SpritesConfig.Instance.GetSlotBorder((int)data.Quality);
	}
}
