/*
 * The item renders one leaderboard row. A null entry shows a stub; otherwise it shows position,
 * name, level, rating, a trend marker and clan details. The player's own row gets a dedicated
 * background, while other rows alternate between opaque and transparent by list index. Clicking
 * opens the player's public profile or, for clan members, the clan info.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UIWidgets;

namespace UI.Leaderboards
{
    public class LeaderboardListItem : ListViewItem
    {
        public Image dynamicsImage;
        public TMP_Text position;
        public TMP_Text[] characterName;
        public TMP_Text rating;
        public TMP_Text level;
        public GameObject viewObject;
        public GameObject stubObject;

        public GameObject _nameWithClan;
        public GameObject _nameWithOutClan;
        public Image _clanImage;
        public TMP_Text _clanName;

        LeaderboardEntry _data;
        private int _index;

        /// <summary>
        /// These values index characterName, so that array needs the clanless name label at 0 and
        /// the clan name label at 1.
        /// </summary>
        private readonly int NoClan = 0;
        private readonly int InClan = 1;

        public void SetData(LeaderboardEntry data)
        {
            _data = data;
            // An entry counts as in a clan only when clid is positive.
            _index = _data != null && _data.clid > 0 ? InClan : NoClan;

            Background.overrideSprite = null;
            // The background is reset before the own-player check so an earlier highlight does not
            // persist when SetData runs again; even indices get alpha 1 and odd indices alpha 0.
            Background.color = new Color(1f,1f,1f, Index % 2 == 0 ? 1 : 0);

            if (_data == null)
            {
                viewObject.SetActive(false);
                stubObject.SetActive(true);
                return;
            }

            viewObject.SetActive(true);
            stubObject.SetActive(false);

            if(data.profileId == PlayerProfile.Instance.CharacterSysId)
            {
                Background.overrideSprite = SpritesConfig.Instance.ratings.playerBackground;
                Background.color = Color.white;
            }

            Sprite sprite;
            // A positive dynamics value selects the up mark, a negative one the down mark, and
            // zero the neutral mark.
            if (data.dynamics > 0)
            {
                sprite = SpritesConfig.Instance.ratings.markUp;
            }
            else if (data.dynamics < 0)
            {
                sprite = SpritesConfig.Instance.ratings.markDown;
            }
            else
            {
                sprite = SpritesConfig.Instance.ratings.markNone;
            }

            dynamicsImage.overrideSprite = sprite;
            dynamicsImage.SetNativeSize();

            position.text = $"{_data.position}.";
            characterName[_index].text = data.name;
            level.text = data.level.ToString();
            rating.text = data.honor.ToString();

            _nameWithClan.SetActive(_index == InClan);
            _nameWithOutClan.SetActive(_index == NoClan);
            // The clan icon and name are assigned even for clanless rows; only the container
            // visibility above differs.
            _clanImage.overrideSprite = SpritesConfig.Instance.GetBlazonIcon(data.clanIc - 1);
            _clanName.text = data.clanNm;
        }
        
        public void OnClick()
        {
            if (_data == null)
            {
                return;
            }

            UIManagerCamp.Instance.playerPublicProfilePanel.Show(_data.profileId);
        }

        public void OnClanClick()
        {
            // Stub rows and clanless rows ignore clan clicks.
            if (_data == null || _index == NoClan)
            {
                return;
            }

            UIManagerCamp.Instance.clanInfoPanel.Show(_data.clid.ToString());
        }
    }
}
