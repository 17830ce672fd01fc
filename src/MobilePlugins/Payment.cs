/*
 * Connects Unity IAP purchases to server-side validation before they are credited. LoadStore
 * registers each consumable and non-consumable lot with Unity Purchasing; OnInitialized keeps the
 * controller and writes localized prices into the lots. BuyInapp starts a purchase and remembers
 * the lot in processingInapp. ProcessPurchase pulls the Google Play signed data and signature out
 * of the receipt, sends them to the server and keeps the purchase pending until the reply arrives.
 * OnPurchaseInapp sends purchases reported by the native side through the same server call.
 */
using I2.Loc;
using NativePlugins;
using SimpleJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace MobilePlugins
{
    public class Payment : PaymentBase, IPayment, IStoreListener
    {
        /// <summary>
        /// Set after both a successful and a failed initialization, so IsLoaded means an attempt
        /// has finished; IsInitialized checks whether a store controller is actually available.
        /// </summary>
        private bool _inited = false;

        private IStoreController m_StoreController;
        /// <summary>
        /// Static, so it is shared by all instances; IsInitialized needs it as well as the
        /// controller.
        /// </summary>
        private static IExtensionProvider m_StoreExtensionProvider;

        public Payment()
        {
        }

        /// <summary>
        /// An uninitialized store or an unknown or unavailable product fails at once, raising the
        /// failure event and alert without contacting the store.
        /// </summary>
        public void BuyInapp(InAppLots.Lot inapp)
        {
            if (IsInitialized() == false)
            {
                ProcessFailedInapp();
                return;
            }
         
            Product product = m_StoreController.products.WithID(inapp.itemId);

            if (product != null && product.availableToPurchase)
            {
                m_StoreController.InitiatePurchase(product);
                // Recorded so that ProcessSuccessfulInapp can report which lot was bought.
                processingInapp = inapp;
                return;
            }
            else
            {
                ProcessFailedInapp();
                return;
            }
        }

        /// <summary>
        /// Once an initialization attempt has finished, later calls only refresh prices.
        /// Initialization itself is asynchronous and reports back through OnInitialized or
        /// OnInitializeFailed; lots of any other inapp type are not registered.
        /// </summary>
        public void LoadStore()
        {
            if (IsLoaded())
            {
                UpdateLocalizedPrices();
                return;
            }

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            var lots = GameData.Instance.inAppLots.lots;

            for (int i = 0; i < lots.Count; i ++)
            {
                InAppLots.Lot inappLot = lots[i];

                if (inappLot.inappType == InappType.Consumable)
                {
                    builder.AddProduct(inappLot.itemId, ProductType.Consumable);
                }
                else if (inappLot.inappType == InappType.NonConsumable)
                {
                    builder.AddProduct(inappLot.itemId, ProductType.NonConsumable);
                }
            }

            UnityPurchasing.Initialize(this, builder);
        }
        
        public bool IsLoaded()
        {
            return _inited;
        }

        #region IStoreListener

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            Product processingProduct = args.purchasedProduct;

            // The Unity IAP receipt is a JSON wrapper whose Payload, on Google Play, is itself
            // JSON holding the purchase data and signature; a missing key throws here.
            IDictionary<string, object> wrapper = (IDictionary<string, object>)SimpleJson.SimpleJson.DeserializeObject(processingProduct.receipt); ;

            string signedData;
            string signature;

            {
                IDictionary<string, object> data = (IDictionary<string, object>)SimpleJson.SimpleJson.DeserializeObject((string)wrapper["Payload"]);

                signedData = (string)data["json"];
                signature = (string)data["signature"];
            }

            NetworkManager.Instance.MakeMePurchase(signedData, signature,
                delegate(string response, int code)
                {
                    // Updating sapphires is best-effort: an unparsable reply or a missing field is
                    // swallowed, and the purchase is still confirmed and reported as successful.
                    try
                    {
                        JsonObject data = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
                        PlayerCurrencyManager.Instance.UpdateActualSapphires(data.Get<int>("actualSapphires"));
                    }
                    catch
                    {
                    }

                    // Confirmation happens only after the server accepts; on the error path the
                    // purchase stays pending in Unity IAP.
                    m_StoreController.ConfirmPendingPurchase(processingProduct);
                    ProcessSuccessfulInapp();
                },
                delegate(string data, int code)
                {
                    ProcessFailedInapp();

                    return true;
                });

            // Pending leaves the transaction unconfirmed until ConfirmPendingPurchase runs in the
            // server callback.
            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.LogError(String.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                product.definition.storeSpecificId, failureReason));

            ProcessFailedInapp();
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
            _inited = true;
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;

            UpdateLocalizedPrices();

            _inited = true;
        }

        private void UpdateLocalizedPrices()
        {
            if (m_StoreController == null)
            {
                return;
            }

            var lots = GameData.Instance.inAppLots.lots;

            for (int i = 0; i < lots.Count; i++)
            {
                InAppLots.Lot inappLot = lots[i];

                var product = m_StoreController.products.WithID(inappLot.itemId);

                if (product != null)
                {
                    // Example: a price of 0.99 with currency code USD becomes "0.99 USD"; lots the
                    // store does not know keep their previous text.
                    inappLot.LocalizedPrice = String.Format("{0} {1}", product.metadata.localizedPrice, product.metadata.isoCurrencyCode);
                }
            }
        }

        #endregion

        /// <summary>
        /// A purchase the native side reports goes to the server as ProcessPurchase's does; it is
        /// paid only when the server accepts it.
        /// </summary>
        public void OnPurchaseInapp(JsonObject data)
        {
            // Unlike ProcessPurchase, the reply is checked for null and for the sapphire field,
            // and nothing is confirmed with the store controller.
            NetworkManager.Instance.MakeMePurchase(data.Get<string>("json"), data.Get<string>("signature"),
                delegate(string response, int code)
                {
                    JsonObject reply = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
                    if (reply != null && reply.ContainsKey("actualSapphires"))
                    {
                        PlayerCurrencyManager.Instance.UpdateActualSapphires(reply.Get<int>("actualSapphires"));
                    }
                    ProcessSuccessfulInapp();
                },
                delegate(string response, int code)
                {
                    ProcessFailedInapp();
                    return true;
                });
        }

        private bool IsInitialized()
        {
            // Both are assigned together in OnInitialized, so either both are set or neither is.
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }
    }
}
