// Stand-in for DOTween (DG.Tweening): a small working replacement. Tweens run on game time from
// the player loop, move linearly from the value at their start to the end value (eases are taken
// and not applied: no renderer here), set the end value when done, then call OnComplete.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { Linear, OutBounce, InOutBack, OutExpo, OutBack, InExpo, InOutExpo }

    public delegate void TweenCallback();

    public class Tween
    {
        internal const float Eps = 1e-4f;
        internal object target;
        internal float duration, time;
        internal bool relative, started, done, killed;
        internal Func<bool, Action<float>> setup;
        internal TweenCallback onComplete;
        Action<float> apply;

        internal Tween(object target, float duration, Func<bool, Action<float>> setup)
        {
            this.target = target;
            this.duration = duration;
            this.setup = setup;
            Ticker.Add(Tick);
        }

        bool Tick()
        {
            if (killed) return false;
            time += Time.deltaTime;
            return !Goto(time);
        }

        // Moves the tween to t seconds after its start; true once it is complete.
        internal virtual bool Goto(float t)
        {
            if (done) return true;
            if (!started) { started = true; apply = setup?.Invoke(relative); }
            done = t >= duration - Eps;
            apply?.Invoke(done ? 1f : t / duration);
            if (done) onComplete?.Invoke();
            return done;
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(object target, float duration, Func<bool, Action<float>> setup) : base(target, duration, setup) { }
    }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();
        readonly HashSet<int> fired = new HashSet<int>();
        float lastStart;

        internal Sequence() : base(null, 0, null) { }

        Sequence Add(float at, Tween tween, TweenCallback callback, float length)
        {
            if (tween != null) tween.killed = true; // the sequence runs it from now on
            items.Add((at, tween, callback));
            lastStart = at;
            duration = Math.Max(duration, at + length);
            return this;
        }

        public Sequence Append(Tween t) => Add(duration, t, null, t.duration);
        public Sequence Join(Tween t) => Add(lastStart, t, null, t.duration);
        public Sequence AppendInterval(float interval) => Add(duration, null, null, interval);
        public Sequence AppendCallback(TweenCallback callback) => Add(duration, null, callback, 0);

        internal override bool Goto(float t)
        {
            if (done) return true;
            for (int i = 0; i < items.Count; i++)
            {
                var (at, tween, callback) = items[i];
                if (t < at - Eps) continue;
                if (tween != null) tween.Goto(t - at);
                else if (callback != null && fired.Add(i)) callback();
            }
            done = t >= duration - Eps;
            if (done) onComplete?.Invoke();
            return done;
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();
    }

    public static class TweenExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween => t;
        public static T SetRelative<T>(this T t) where T : Tween { t.relative = true; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static Sequence Play(this Sequence s) => s;

        // Kills the running tweens whose target is this object, completing them first when asked.
        public static int DOKill(this Component target, bool complete = false)
        {
            var tweens = Ticker.Get().jobs.Select(j => j.Target).OfType<Tween>().Where(t => t.target == (object)target && !t.killed).ToList();
            foreach (var t in tweens)
            {
                if (complete) t.Goto(float.MaxValue);
                t.killed = true;
            }
            return tweens.Count;
        }

        static Tweener To(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration) =>
            new Tweener(target, duration, relative =>
            {
                var from = get();
                var to = relative ? from + end : end;
                return p => set(Vector3.Lerp(from, to, p));
            });

        // Shakes and punches swing around the start value and leave the target as it was.
        static Tweener Punch(object target, Func<Vector3> get, Action<Vector3> set, Vector3 punch, float duration, int vibrato) =>
            new Tweener(target, duration, relative =>
            {
                var from = get();
                return p => set(from + punch * (MathF.Sin(p * MathF.PI * Math.Max(vibrato, 1)) * (1 - p)));
            });

        static Vector3 V(float x) => new Vector3(x, 0, 0);

        public static Tweener DOScale(this Transform t, Vector3 end, float duration) => To(t, () => t.localScale, v => t.localScale = v, end, duration);
        public static Tweener DOScale(this Transform t, float end, float duration) => t.DOScale(Vector3.one * end, duration);
        public static Tweener DOMove(this Transform t, Vector3 end, float duration) => To(t, () => t.position, v => t.position = v, end, duration);
        public static Tweener DOMoveY(this Transform t, float end, float duration) =>
            To(t, () => V(t.position.y), v => t.position = new Vector3(t.position.x, v.x, t.position.z), V(end), duration);
        /// <summary>
        /// elasticity is ignored here; in DOTween it sets how far the punch swings back past the
        /// start value.
        /// </summary>
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
            Punch(t, () => t.localScale, v => t.localScale = v, punch, duration, vibrato);
        /// <summary>
        /// Nothing turns in this stub: the start reads as zero and the setter discards every value,
        /// so the rotation never changes. DOTween punches the transform's rotation and brings it
        /// back.
        /// </summary>
        public static Tweener DOPunchRotation(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
            Punch(t, () => Vector3.zero, v => { }, punch, duration, vibrato);
        public static Tweener DOAnchorPosY(this RectTransform t, float end, float duration) =>
            To(t, () => V(t.anchoredPosition.y), v => t.anchoredPosition = new Vector2(t.anchoredPosition.x, v.x), V(end), duration);
        public static Tweener DOFade(this CanvasGroup g, float end, float duration) => To(g, () => V(g.alpha), v => g.alpha = v.x, V(end), duration);
        public static Tweener DOFade(this Graphic g, float end, float duration) =>
            To(g, () => V(g.color.a), v => g.color = new Color(g.color.r, g.color.g, g.color.b, v.x), V(end), duration);
        public static Tweener DOOrthoSize(this Camera c, float end, float duration) =>
            To(c, () => V(c.orthographicSize), v => c.orthographicSize = v.x, V(end), duration);
        /// <summary>
        /// Here the camera swings only along x, by strength, in a fixed sine, with randomness and
        /// snapping ignored; DOTween's shake moves in random directions.
        /// </summary>
        public static Tweener DOShakePosition(this Camera c, float duration, float strength = 3, int vibrato = 10, float randomness = 90, bool snapping = false) =>
            Punch(c, () => c.transform.position, v => c.transform.position = v, V(strength), duration, vibrato);
    }
}
