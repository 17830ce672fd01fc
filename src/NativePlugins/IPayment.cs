using SimpleJson;

namespace NativePlugins
{
    /// <summary>
    /// In-app purchases: the store is loaded once at the start; a purchase, from the store or
    /// reported by the native side, is paid for only when the server accepts its receipt.
    /// </summary>
    public interface IPayment
    {
        void BuyInapp(InAppLots.Lot inapp);
        void LoadStore();
        bool IsLoaded();
        /// <summary>A purchase the native side reports: {"json": signed purchase data, "signature"}.</summary>
        void OnPurchaseInapp(JsonObject data);
    }
}
