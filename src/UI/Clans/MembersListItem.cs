using I2.Loc;
using TMPro;
using UIWidgets;
using UnityEngine;

namespace UI.Clans
{
	/// <summary>
	/// One member row: name, rank and honor. In the president's own clan the row carries the actions:
	/// accept or decline a prospect, or kick, promote or demote a member (never oneself).
	/// </summary>
	public class MembersListItem : ListViewItem
	{
		public TMP_Text memberName;
		public TMP_Text rank;
		public TMP_Text honor;
		public GameObject prospectButtons;
		public GameObject memberButtons;

		private MemberEntry _data;

		public void SetData(MemberEntry data)
		{
			_data = data;
			memberName.text = data.name;
			rank.text = ScriptLocalization.Get(data.isProspect ? "clan/prospectText" : "clan/" + data.rank);
			honor.text = data.honor.ToString();
			var canManage = IsOwnClanPresident() && data.stringId != PlayerProfile.Instance.CharacterSysId;
			prospectButtons.SetActive(canManage && data.isProspect);
			memberButtons.SetActive(canManage && !data.isProspect);
		}

		private bool IsOwnClanPresident()
		{
			var info = global::Clans.Instance.playerClanInfo;
			return info != null && info.rank == Ranks.President && GetComponentInParent<ClansPanel>() != null;
		}

		public void OnAccept() { global::Clans.Instance.AcceptRequest(_data); }
		public void OnDecline() { global::Clans.Instance.DeclineRequest(_data); }
		public void OnKick() { global::Clans.Instance.KickMember(_data); }
		public void OnPromote() { global::Clans.Instance.PromoteMember(_data); }
		public void OnDemote() { global::Clans.Instance.DemoteMember(_data); }
	}
}
