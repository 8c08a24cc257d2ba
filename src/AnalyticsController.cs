/*
 * Turns messages from the bus into named analytics events. Start initializes the service, then
 * subscribes one handler per event type, and each handler sends a fixed event name with no
 * parameters.
 */
using System;
using UnityEngine;
using UniRx;
using LorleLia;

public class AnalyticsController : SceneController
{
    // Start is called before the first frame update
    void Start()
    {
        // Initialization comes before the subscriptions, so every event sent here follows it.
        au.analytics.InitializeAnalytics();

        au.bus.Receive<SingleStartedEvent>().Subscribe(evt => { au.analytics.SendEvent("single player started", null); });
        au.bus.Receive<HotseatStartedEvent>().Subscribe(evt => { au.analytics.SendEvent("hotseat game started", null); });
        // Both button handlers filter the same ButtonPressedEvent stream by GameObject name.
        // Renaming ButtonDonation or ButtonRate in the scene quietly stops these events.
        au.bus.Receive<ButtonPressedEvent>().Where(evt => evt.button.name == "ButtonDonation").Subscribe(evt => { au.analytics.SendEvent("donation inited", null); });
        au.bus.Receive<PurchaseSuccessEvent>().Subscribe(evt => { au.analytics.SendEvent("donation finished", null); });
        au.bus.Receive<ButtonPressedEvent>().Where(evt => evt.button.name == "ButtonRate").Subscribe(evt => { au.analytics.SendEvent("rating inited", null); });


    }
}
