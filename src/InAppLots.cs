/*
 * Builds the list of in-app purchase lots for the running app. Init keeps only the JSON entries
 * whose targetBundleId equals the platform's bundle id and creates a Lot for each. Each Lot copies
 * its fields once and exposes its kind and sort order through IShopItem.
 */
using System.Collections.Generic;
using SimpleJson;

public class InAppLots : BaseGameData
{
    public class Lot : IShopItem
    {
        private int order;

        public string itemId
        {
            get;
            private set;
        }

        public string icon
        {
            get;
            private set;
        }

        public string name
        {
            get;
            private set;
        }

        public string description
        {
            get;
            private set;
        }

        public int price
        {
            get;
            private set;
        }

        public InappType inappType
        {
            get;
            private set;
        }

        public string AnalyticsKey
        {
            get;
            private set;
        }

        public int Sapphires
        {
            get;
            private set;
        }

        /// <summary>
        /// The only Lot property with a public setter; Init leaves it unset, so it stays null until
        /// something assigns it.
        /// </summary>
        public string LocalizedPrice
        {
            get;
            set;
        }

        public void Init(JsonObject data)
        {
            itemId = data.Get<string>("itemId");
            icon = data.Get<string>("icon");
            name = data.Get<string>("name");
            description = data.Get<string>("description");
            price = data.Get<int>("price");
            order = data.Get<int>("order");
            inappType = GameHelper.ParseEnum(data.Get<string>("type"), InappType.Unknown);
            AnalyticsKey = data.Get<string>("analyticsKey");
            Sapphires = data.Get<int>("sapphires");
        }

        public ShopItemType GetItemType()
        {
            return ShopItemType.InAppLot;
        }

        public int GetDisplayOrder()
        {
            return order;
        }
    }

    public InAppLots() : base("in_app_lots") { }

    public List<InAppLots.Lot> lots
    {
        get;
        private set;
    }

    public override void Init(JsonArray json)
    {
        // The list is recreated on each Init, so lots from an earlier call are dropped.
        lots = new List<InAppLots.Lot>();

        for (int i = 0; i < json.Count; i++)
        {
            JsonObject lotData = (JsonObject)json[i];
            // Exact, case-sensitive string comparison. For example, an entry aimed at another
            // bundle id is skipped, so the list can end up empty when no entry matches.
            if (lotData.Get<string>("targetBundleId") != Singleton<PlatformPlugins>.Instance.platform.GetBundleId())
            {
                continue;
            }
            Lot lot = new Lot();
            lot.Init(lotData);
            lots.Add(lot);
        }
    }
}
