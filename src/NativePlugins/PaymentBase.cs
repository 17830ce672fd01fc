/*
 * Shared purchase-outcome reporting for payment implementations: static events announce in-app
 * success, subscription success and failure, and processingInapp holds the lot whose purchase is
 * under way.
 */
using UnityEngine;

namespace NativePlugins
{
    public class PaymentBase
    {
        /// <summary>
        /// Set by subclasses when a purchase starts; cleared on both the success and the failure
        /// path.
        /// </summary>
        protected InAppLots.Lot processingInapp;

        public delegate void Callback();

        /// <summary>
        /// Static events, so subscribers hear outcomes from any payment instance without holding a
        /// reference to it.
        /// </summary>
        public static event Callback OnBuyInAppSuccess;
        public static event Callback OnBuySubscribeSuccess;
        public static event Callback OnBuyInAppFail;

        public PaymentBase()
        {
        }

        /// <summary>
        /// Success clears processingInapp after tracking, so a later delivery is not reported as
        /// this lot.
        /// </summary>
        protected void ProcessSuccessfulInapp()
        {
            if (processingInapp != null)
            {
                Analytics.TrackSapphiresIncomeShop(processingInapp);
                processingInapp = null;
            }

            Debug.Log("SUCCES");

            if (OnBuyInAppSuccess != null)
            {
                OnBuyInAppSuccess();
            }
        }

        protected void ProcessSuccessfulSubscribe()
        {
            Debug.Log("SUCCES");

            if (OnBuySubscribeSuccess != null)
            {
                OnBuySubscribeSuccess();
            }
        }

        protected void ProcessFailedInapp()
        {
            Debug.Log("FAIL");

            // Cleared before listeners run, so a later success cannot be tracked as this failed
            // lot.
            processingInapp = null;

            if (OnBuyInAppFail != null)
            {
                OnBuyInAppFail();
            }

            // Every failure shows the localized alert, including purchases rejected before
            // reaching the store.
            UIManagerCamp.ShowAlert(I2.Loc.ScriptLocalization.Get("purchaseError"));
        }
    }
}
