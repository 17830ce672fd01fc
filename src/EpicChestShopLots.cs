/*
 * Builds the epic chest shop lots from JSON and tracks whether the epic offer should be flagged as
 * unseen. Each Lot reads prices, timing values and per-level guaranteed card counts, while its
 * icon, name and description keys are fixed. The outer class keeps availability and cached card
 * and end-time fields that Init does not fill. SetIsSaw and GetIsSaw persist and compare a seen
 * marker through ObscuredPrefs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using Inner;
using SimpleJson;

public class EpicChestShopLots : BaseGameData
{
    public class Lot : IShopItem
    {
        /// <summary>
        /// Guaranteed counts and amount ranges keyed by targetCharacterLevel; GetEpicDescription
        /// reads only the level 1 row.
        /// </summary>
        private Dictionary<int, EpicChesShopLevel> _levels;
        private int _order;
        private string _descriptionFmt;
     
        public int Id { get; private set; }
        public int PriceGems { get; private set; }
        public int PriceGold { get; private set; }
        public int StartTimestamp { get; private set; }
        public int RestartEveryMs { get; private set; }
        public int AvailabilityReloadingMs { get; private set; }
        public string Name { get; private set; }
        public string Icon { get; private set; }

        /// <summary>
        /// Set only through SetCardAndTime, not by Init.
        /// </summary>
        public DateTime cachedEndTime { get; private set; }
        public CardData cachedCardData { get; private set; }

        public string AnalyticsKey { get; private set; }

        public void Init(JsonObject json)
        {
            Id = json.Get<int>("id");
            PriceGems = ((JsonObject)json["price"]).Get<int>("sapphires");
            PriceGold = ((JsonObject)json["price"]).Get<int>("gold");
            StartTimestamp = json.Get<int>("startTimestamp");
            RestartEveryMs = json.Get<int>("restartEveryMs");
            AvailabilityReloadingMs = json.Get<int>("availabilityReloadingMs");
            // Icon and localization keys are fixed, so every epic lot shares the same art and text
            // whatever its JSON holds.
            Icon = "Sprites/ShopIcons/Chest6";
            Name = "shopLots/chest_6_name";
            _descriptionFmt = "shopLots/chest_6_desc";
            _levels = new Dictionary<int, EpicChesShopLevel>();

            JsonArray content = (JsonArray)json["content"];
            for (int i = 0; i < content.Count; i++)
            {
                var gold = ((JsonObject)content[i]).ContainsKey("gold")
                    ? (JsonObject)((JsonObject)content[i])["gold"]
                    : null;

                var saphires = ((JsonObject)content[i]).ContainsKey("sapphires")
                    ? (JsonObject)
                    ((JsonObject)content[i])["sapphires"]
                    : null;

                // guaranteedAmount is read unconditionally for every content entry, together with
                // its common, rare and epic values.
                JsonObject guaranteedAmount = (JsonObject)((JsonObject)content[i])["guaranteedAmount"];

                var level = new EpicChesShopLevel
                {
                    GoldFrom = gold != null ? gold["from"].ToString() : "0",
                    GoldTo = gold != null ? gold["to"].ToString() : "0",
                    SapphiresFrom = saphires != null ? saphires["from"].ToString() : "0",
                    SapphiresTo = saphires != null ? saphires["to"].ToString() : "0",
                    GuarantedCommon = guaranteedAmount["common"].ToString(),
                    GuarantedRare = guaranteedAmount["rare"].ToString(),
                    GuarantedEpic = guaranteedAmount["epic"].ToString()
                };
                _levels[((JsonObject)content[i]).Get<int>("targetCharacterLevel")] = level;
            }
        }

        public void SetCardAndTime(DateTime dateTime, CardData cardData)
        {
            cachedCardData = cardData;
            cachedEndTime = dateTime;
        }

        public ShopItemType GetItemType()
        {
            return ShopItemType.EpicChestLot;
        }

        public int GetDisplayOrder()
        {
            return _order;
        }

        public string GetEpicDescription(string name, CardQuality cardQuality)
        {
            EpicChesShopLevel lightLevelData;
            // Always looks up level 1 rather than the player's level; without a level 1 row the
            // description is empty.
            if (!_levels.TryGetValue(1, out lightLevelData))
            {
                return string.Empty;
            }

            var replaces = new Dictionary<string, string>
            {
                {"@name", name},
            };

            // Only Common, Rare and Epic add @count; any other quality leaves the @count token in
            // the text. Example: name "Dragon" with Rare and GuarantedRare "2" turns "@name
            // x@count" into "Dragon x2".
            if (cardQuality == CardQuality.Common)
            {
                replaces.Add("@count", lightLevelData.GuarantedCommon);
            }
            else if (cardQuality == CardQuality.Rare)
            {
                replaces.Add("@count", lightLevelData.GuarantedRare);
            }
            else if (cardQuality == CardQuality.Epic)
            {
                replaces.Add("@count", lightLevelData.GuarantedEpic);
            }


            // Literal backslash-n pairs become real line breaks before tokens are substituted.
            var description =
                new StringBuilder(ScriptLocalization.Get(_descriptionFmt).Replace("\\n", Environment.NewLine));
            foreach (var pair in replaces)
                description = description.Replace(pair.Key, pair.Value);

            return description.ToString();
        }
    }

    public EpicChestShopLots() : base("epic_chest_shop_lot") { }

    public Lot[] epicLots;
    private bool _isAvailable;
    public DateTime endReloading;

    public CardData cachedCardData;
    /// <summary>
    /// Outer-level end time, separate from each Lot's cachedEndTime. SetIsSaw persists this one, so
    /// it has to be set before SetIsSaw is called.
    /// </summary>
    public DateTime cachedEndTime;

    public bool IsAvailable
    {
        get
        {
            return _isAvailable;
        }
        set
        {
            _isAvailable = value;
        }
    }

    public override void Init(JsonArray json)
    {
        epicLots = new Lot[json.Count];
        for (int i = 0; i < json.Count; i++)
        {
            epicLots[i] = new Lot();
            epicLots[i].Init((JsonObject)json[i]);
        }
    }

    public void SetIsSaw()
    {
        // Stores the seen flag and the cached end time as a timestamp, so that GetIsSaw can later
        // tell when that offer period has passed.
        ObscuredPrefs.SetBool("IsSaw",true);
        ObscuredPrefs.SetDouble("LastSawTime", GameHelper.DateTimeToTimestamp(cachedEndTime));
    }

    public bool GetIsSaw()
    {
        bool isSaw = ObscuredPrefs.GetBool("IsSaw");
        if (_isAvailable)
        {
            // While the offer is available, reports it as unseen if the flag was never set or the
            // saved end time is before server now. Example: saved end 18:00 and server time 19:00
            // give a negative comparison, so it returns true again.
            if (GameHelper.ParseDateTime(ObscuredPrefs.GetDouble("LastSawTime")).CompareTo(ServerTime.Instance.Now()) < 0 || !isSaw)
            {
                return true;
            }
            return  false;
        }
        return false;
    }
}
