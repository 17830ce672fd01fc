using TMPro;
using UIWidgets;
using UnityEngine.UI;

namespace UI.Clans
{
	/// <summary>One ranking row: place, blazon, name and honor; a tap opens the clan's ClanInfoPanel.</summary>
	public class ClansListItem : ListViewItem
	{
		public TMP_Text position;
		public TMP_Text clanName;
		public TMP_Text honor;
		public Image blazon;

		private ClanEntry _data;

		public void SetData(ClanEntry data)
		{
			_data = data;
			position.text = $"{Index + 1}.";
			clanName.text = data.name;
			honor.text = data.honor.ToString();
			blazon.overrideSprite = SpritesConfig.Instance.GetBlazonIcon(data.ico - 1);
		}

		public void OnClick()
		{
			if (_data != null)
			{
				UIManagerCamp.Instance.clanInfoPanel.Show(_data.id);
			}
		}
	}
}
