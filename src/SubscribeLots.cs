/*
 * Reads a single subscription lot from the first JSON object: id, store item id, price and period.
 * localizedPrice has a public setter and is not filled by Init.
 */
using SimpleJson;

public class SubscribeLots : BaseGameData
{
    public SubscribeLots() : base("subscription_lots") { }

    public int id {
        get;
        private set;
    }

    public string itemId {
        get;
        private set;
    }

    public int price {
        get;
        private set;
    }

    public int period {
        get;
        private set;
    }

    public string localizedPrice
    {
        get;
        set;
    }

    public override void Init(JsonArray json)
    {
        JsonObject data = (JsonObject) json[0];
        this.id = data.Get<int>("id");
        this.itemId = data.Get<string>("itemId");
        this.price = data.Get<int>("price");
        this.period = data.Get<int>("period");
    }
}
