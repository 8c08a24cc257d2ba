/*
 * Hooks two buttons to the store and the ad service through the bus. A paid donation is reported
 * to analytics and announced as PurchaseSuccessEvent, and the outcome of a rewarded video is
 * announced as RewardForVideoAdEvent. Listen runs from Services.Init, so each new set of services
 * subscribes again on its own bus.
 */
using System;
using UniRx;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;

namespace LorleLia
{
    /// <summary>
    /// The donation (ButtonDonation asks the store) and the rewarded video (ButtonVideoAd asks the
    /// ad service).
    /// </summary>
    public static class Monetization
    {
        public const string donationProductID = "donation";
        public const float donationPrice = 0.99f;
        public const string donationCurrency = "USD";

        public static void Listen()
        {
            au.bus.Receive<ButtonPressedEvent>()
                .Where(evt => evt.button.name == "ButtonDonation")
                .Subscribe(evt => Store.Purchase(donationProductID, (paid, receipt) =>
                {
                    // A purchase that is not paid sends no transaction and publishes nothing.
                    if (!paid)
                        return;
                    au.analytics.SendTransaction(donationProductID, donationPrice, donationCurrency, receipt, null);
                    au.bus.Publish(new PurchaseSuccessEvent());
                }));

            au.bus.Receive<ButtonPressedEvent>()
                .Where(evt => evt.button.name == "ButtonVideoAd")
                .Subscribe(evt => Advertisement.ShowRewardedVideo(watched =>
                    au.bus.Publish(new RewardForVideoAdEvent { isSuccessful = watched })));
        }
    }
}
