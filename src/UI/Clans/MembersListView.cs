using UIWidgets;

namespace UI.Clans
{
	/// <summary>A clan's members (and, for its president, the prospects); rows draw themselves from their entry.</summary>
	public class MembersListView : ListViewCustom<MembersListItem, MemberEntry>
	{
		protected override void SetData(MembersListItem component, MemberEntry data)
		{
			component.SetData(data);
		}
	}
}
