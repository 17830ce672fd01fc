/*
 * Binds each chat message entry to its item component through ChatMessageItem.SetData, and
 * overrides the three coloring hooks with empty bodies so no coloring is applied when items are
 * selected or highlighted.
 */
using UIWidgets;

namespace UI.Clans
{
	public class ChatListView : ListViewCustom<ChatMessageItem, ChatMessageEntry>
	{
		protected override void SetData(ChatMessageItem component, ChatMessageEntry data)
		{
			component.SetData(data);
		}
		protected override void DefaultColoring(ChatMessageItem component)
		{
			//do nothing
		}

		protected override void SelectColoring(ChatMessageItem component)
		{
			//do nothing
		}

		protected override void HighlightColoring(ChatMessageItem component)
		{
			//do nothing
		}
	}
}
