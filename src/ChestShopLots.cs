/*
 * Builds the chest shop's lots from a JSON array and turns each lot's reward ranges into
 * player-facing text. Init creates one Lot per array entry, in array order. Each Lot keeps a table
 * of reward ranges keyed by target character level. GetDescription later picks the row for the
 * player's current level and pastes its numbers into the localized description format.
 */
using System;
using System.Collections.Generic;
using System.Text;
using I2.Loc;
using Inner;
using SimpleJson;

public class ChestShopLots : BaseGameData
{
    public class Lot : IShopItem
    {
        /// <summary>
        /// Display sort key from the JSON "order" field; the lots array itself keeps the JSON
        /// order.
        /// </summary>
        private int _order;
        private bool _isIgnoreLvlLimit;
        /// <summary>
        /// Localization key rather than final text; GetDescription resolves it through
        /// ScriptLocalization before filling tokens.
        /// </summary>
        private string _descriptionFmt;

        /// <summary>
        /// Reward ranges keyed by targetCharacterLevel; a level with no entry makes GetDescription
        /// return an empty string.
        /// </summary>
        private Dictionary<int, ShopChestLevel> _levels;


        public int Id
        {
            get;
            private set;
        }

        public int PriceGems
        {
            get;
            private set;
        }

        public int PriceGold
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public string Icon
        {
            get;
            private set;
        }

        public string AnalyticsKey
        {
            get;
            private set;
        }

        public void Init(JsonObject json)
        {
            Id = json.Get<int>("id");
            PriceGems = ((JsonObject)json["price"]).Get<int>("sapphires");
            PriceGold = ((JsonObject)json["price"]).Get<int>("gold");
            _order = json.Get<int>("order");
            Name = (string)json["header"];
            Icon = (string)json["icon"];
            _descriptionFmt = (string)json["description"];
            _levels = new Dictionary<int, ShopChestLevel>();
            AnalyticsKey = (string)json["analyticsKey"];
            _isIgnoreLvlLimit = json.Get<bool>("ignoreLvlLimit");

            // Each content entry describes one character level. The gold and sapphires blocks are
            // optional, but the cards object and its three quality blocks are read
            // unconditionally.
            JsonArray content = (JsonArray)json["content"];
            for (int i = 0; i < content.Count; i++)
            {
                var gold = ((JsonObject) content[i]).ContainsKey("gold")
                    ? (JsonObject) ((JsonObject) content[i])["gold"]
                    : null;

                var saphires = ((JsonObject) content[i]).ContainsKey("sapphires")
                    ? (JsonObject)
                    ((JsonObject) content[i])["sapphires"]
                    : null;

                JsonObject cards = (JsonObject)((JsonObject)content[i])["cards"];
                JsonObject commonCards = (JsonObject)cards["commonCards"];
                JsonObject rareCards = (JsonObject)cards["rareCards"];
                JsonObject epicCards = (JsonObject)cards["epicCards"];

                // Values are kept as strings because they are only pasted into text. A missing
                // gold or sapphires block yields "0" for both ends, e.g. an entry with only cards
                // shows gold 0-0.
                var level = new ShopChestLevel
                {
                    GoldFrom = gold != null ? gold["from"].ToString() : "0",
                    GoldTo = gold != null ? gold["to"].ToString() : "0",
                    SapphiresFrom = saphires != null ? saphires["from"].ToString() : "0",
                    SapphiresTo = saphires != null ? saphires["to"].ToString() : "0",
                    CommonCardsFrom = commonCards["from"].ToString(),
                    CommonCardsTo = commonCards["to"].ToString(),
                    RareCardsFrom = rareCards["from"].ToString(),
                    RareCardsTo = rareCards["to"].ToString(),
                    EpicCardsFrom = epicCards["from"].ToString(),
                    EpicCardsTo = epicCards["to"].ToString()
                };
                // Indexer assignment instead of Add means a repeated targetCharacterLevel replaces
                // the earlier row, so the last entry wins.
                _levels[((JsonObject)content[i]).Get<int>("targetCharacterLevel")] = level;
            }
        }

        public ShopItemType GetItemType()
        {
            return ShopItemType.ChestLot;
        }

        public int GetDisplayOrder()
        {
            return _order;
        }

        public string GetDescription()
        {
            ShopChestLevel lightLevelData;
            // Matches the player's current level exactly, with no fallback to a nearby level, so a
            // level without a row gets no description.
            if (!_levels.TryGetValue(PlayerProfile.Instance.Level, out lightLevelData))
            {
                return string.Empty;
            }

            // No token is a prefix of another, so the order of replacement does not change the
            // result.
            var replaces = new Dictionary<string, string>()
            {
                {"@goldFrom", lightLevelData.GoldFrom},
                {"@goldTo", lightLevelData.GoldTo},
                {"@sapphiresFrom", lightLevelData.SapphiresFrom},
                {"@sapphiresTo", lightLevelData.SapphiresTo},
                {"@commonCardsFrom", lightLevelData.CommonCardsFrom},
                {"@commonCardsTo", lightLevelData.CommonCardsTo},
                {"@rareCardsFrom", lightLevelData.RareCardsFrom},
                {"@rareCardsTo", lightLevelData.RareCardsTo},
                {"@epicCardsFrom", lightLevelData.EpicCardsFrom},
                {"@epicCardsTo", lightLevelData.EpicCardsTo}
            };


            // Literal backslash-n pairs in the localized text become real line breaks before
            // tokens are replaced. Example: a row with GoldFrom "10" and GoldTo "25" turns "Gold
            // @goldFrom-@goldTo" into "Gold 10-25".
            var description = new StringBuilder(ScriptLocalization.Get(_descriptionFmt).Replace("\\n", Environment.NewLine));
            foreach (var pair in replaces)
                description = description.Replace(pair.Key, pair.Value);

            return description.ToString();
        }
    }
    /// <summary>
    /// One Lot per JSON entry in the same order, rebuilt from scratch on each Init.
    /// </summary>
    public Lot[] lots;

    public ChestShopLots() : base("chest_shop_lots") { }

    public override void Init(JsonArray json)
    {
        lots = new Lot[json.Count];
        for (int i = 0; i < json.Count; i++)
        {
            lots[i] = new Lot();
            lots[i].Init((JsonObject)json[i]);
        }
    }
}
