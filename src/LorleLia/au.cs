/*
 * Gives every script static access to one shared set of services. The first use of any property
 * creates a Services component on a new object and runs Init, which subscribes localization and
 * monetization to the fresh bus. If that object is destroyed, Unity's overloaded == makes services
 * equal null, so the next access builds a new set with a new bus and new subscriptions. GameData
 * and SaveData are found by type on first use and cached on Services.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using LorleLia;
using UnityEngine;

/// <summary>
/// The static entry point of every script. The services live on a hidden object of the scene,
/// so a new scene starts them afresh.
/// </summary>
public static class au
{
    static Services services;

    static Services s
    {
        get
        {
            if (services == null)
            {
                services = new GameObject("[au]").AddComponent<Services>();
                services.Init();
            }
            return services;
        }
    }

    public static MessageBus bus => s.bus;
    public static UI ui => s.ui;
    public static Sound sound => s.sound;
    public static Localization loc => s.loc;
    public static Config config => s.config;
    public static IAnalyticsService analytics => s.analytics;
    /// <summary>
    /// Unity's bool conversion is false for a missing or destroyed object, so the search repeats
    /// until one is found, and again after it is destroyed.
    /// </summary>
    public static GameData game => s.game ? s.game : s.game = UnityEngine.Object.FindObjectOfType<GameData>();
    public static SaveData save => s.save ? s.save : s.save = UnityEngine.Object.FindObjectOfType<SaveData>();
}

namespace LorleLia
{
    public class Services : MonoBehaviour
    {
        public MessageBus bus = new MessageBus();
        public UI ui = new UI();
        public Sound sound = new Sound();
        public Localization loc = new Localization();
        public Config config = new Config();
        public IAnalyticsService analytics = new UnityAnalyticsService();
        public GameData game;
        public SaveData save;

        public void Init()
        {
            loc.Listen();
            Monetization.Listen();
        }
    }

    /// <summary>
    /// Subscribers of an event type are called at once, in the order they subscribed.
    /// </summary>
    public class MessageBus
    {
        readonly Dictionary<Type, object> subjects = new Dictionary<Type, object>();

        /// <summary>
        /// One Subject per exact event type, made on the first Receive or Publish. Publishing a
        /// type nobody receives creates an empty subject and reaches no one, and a subclass
        /// published as its own type does not reach subscribers of its base type.
        /// </summary>
        Subject<T> Get<T>()
        {
            if (!subjects.TryGetValue(typeof(T), out var subject))
                subjects[typeof(T)] = subject = new Subject<T>();
            return (Subject<T>)subject;
        }

        public IObservable<T> Receive<T>() => Get<T>();
        /// <summary>
        /// Delivery is synchronous: all subscribers have run when Publish returns.
        /// </summary>
        public void Publish<T>(T evt) => Get<T>().OnNext(evt);
    }

    public class Config
    {
        // seconds of the fade-in at the scene's start
        public float SceneFadeInterval = 0.5f;
    }

    public class Sound
    {
        /// <summary>
        /// Plays by name without keeping a handle to the sound.
        /// </summary>
        public void PlaySound(string name) => DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(name);
        public void ChangePlaylist(string name) => DarkTonic.MasterAudio.MasterAudio.ChangePlaylistByName(name);
    }

    public interface IAnalyticsService
    {
        void InitializeAnalytics();
        void SendEvent(string actionName, Dictionary<string, object> parameters);
        void SendTransaction(string productID, float price, string currency, string receipt, string signature);
    }
}

public class SceneController : MonoBehaviour
{
}

public enum GameType
{
    Single,
    Hotseat,
    MainMenu
}

public class ButtonPressedEvent
{
    public GameObject button;
}

public class OpenWindowMotion
{
    public GameObject window;
}

public class CloseWindowMotion
{
    public GameObject window;
}

public class PurchaseSuccessEvent
{
}

public class RewardForVideoAdEvent
{
    public bool isSuccessful;
}
