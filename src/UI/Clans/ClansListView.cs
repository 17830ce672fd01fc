using UIWidgets;

namespace UI.Clans
{
	/// <summary>The clan ranking (and search result) list; rows draw themselves from their entry.</summary>
	public class ClansListView : ListViewCustom<ClansListItem, ClanEntry>
	{
		protected override void SetData(ClansListItem component, ClanEntry data)
		{
			component.SetData(data);
		}
	}
}
