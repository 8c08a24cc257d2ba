// Stand-ins for outside code that no registry serves.
// UniRx: Observable.Timer on the player loop's game time, Where handed on to System.Reactive, and a
// placeholder for UniRx.Triggers. TMPro: a placeholder (the scripts import it and use nothing).
// DarkTonic.MasterAudio: the audio device's stand-in, printing what it would play.
using System;
using System.Reactive.Subjects;
using UnityEngine;

namespace UniRx
{
    public static class Observable
    {
        // Fires once, after that much game time.
        public static IObservable<long> Timer(TimeSpan dueTime)
        {
            var subject = new Subject<long>();
            var left = (float)dueTime.TotalSeconds;
            Ticker.Add(() =>
            {
                left -= Time.deltaTime;
                if (left > 1e-4f) return true;
                subject.OnNext(0);
                subject.OnCompleted();
                return false;
            });
            return subject;
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) =>
            System.Reactive.Linq.Observable.Where(source, predicate);
    }
}

namespace UniRx.Triggers
{
    public class ObservableTriggerBase { }
}

namespace TMPro
{
    public class TextMeshProUGUI { }
}

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        public static void RefillSoundGroupPool(string sType) => Console.WriteLine("MasterAudio: refill " + sType);
        public static void PlaySoundAndForget(string sType) => Console.WriteLine("MasterAudio: play " + sType);
        public static void ChangePlaylistByName(string playlistName) => Console.WriteLine("MasterAudio: playlist " + playlistName);
    }
}
