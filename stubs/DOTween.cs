// A small working replacement of DOTween (DG.Tweening), written from what the game's scripts call and
// not from DOTween's source. Tweens and sequences really run over the engine stand-in's frame loop:
// a tween plays from the frame after it is made, takes its start value when it starts, and a tween
// put into a sequence is played by that sequence.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        OutQuad,
        InExpo,
        OutBack
    }

    public abstract class Tween
    {
        internal float duration;
        internal float elapsed;
        internal bool isRelative;
        internal bool complete;
        internal Ease ease = Ease.OutQuad;

        protected Tween()
        {
            TweenManager.Add(this);
        }

        /// <summary>Puts the tween at that time from its start; the first call starts it.</summary>
        internal abstract void Goto(float time);

        public bool IsComplete()
        {
            return complete;
        }

        internal float Eased(float t)
        {
            switch (ease)
            {
                case Ease.InExpo:
                    return t <= 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutBack:
                    const float s = 1.70158f;
                    return (t - 1) * (t - 1) * ((s + 1) * (t - 1) + s) + 1;
                default:
                    return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public class Tweener : Tween
    {
        readonly Func<Vector3> getter;
        readonly Action<Vector3> setter;
        readonly Vector3 endValue;
        readonly Func<Vector3, float, Vector3> shape;
        bool started;
        Vector3 from;
        Vector3 to;

        /// <summary>
        /// Without a shape it eases from the start value to the end value; a shape gives the value
        /// from the start value and the share of the time gone.
        /// </summary>
        internal Tweener(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration, Func<Vector3, float, Vector3> shape = null)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.shape = shape;
        }

        internal override void Goto(float time)
        {
            if (!started)
            {
                started = true;
                from = getter();
                to = isRelative ? from + endValue : endValue;
            }
            var t = duration > 0 ? Math.Min(time / duration, 1f) : 1f;
            setter(shape != null ? shape(from, t) : from + (to - from) * Eased(t));
            complete = t >= 1f;
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        readonly List<Item> items = new List<Item>();
        float lastAt;

        internal Sequence()
        {
        }

        public Sequence Append(Tween tween)
        {
            lastAt = duration;
            return Insert(duration, tween);
        }

        public Sequence Join(Tween tween)
        {
            return Insert(lastAt, tween);
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            items.Add(new Item { at = duration, callback = callback });
            return this;
        }

        Sequence Insert(float at, Tween tween)
        {
            TweenManager.Remove(tween);
            items.Add(new Item { at = at, tween = tween });
            duration = Math.Max(duration, at + tween.duration);
            return this;
        }

        internal override void Goto(float time)
        {
            foreach (var item in items)
            {
                if (item.done || time < item.at) continue;
                if (item.callback != null)
                {
                    item.done = true;
                    item.callback();
                }
                else
                {
                    item.tween.Goto(time - item.at);
                    item.done = item.tween.complete;
                }
            }
            complete = time >= duration;
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static int TotalPlayingTweens()
        {
            return TweenManager.Count;
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>The end value becomes an offset from the value the tween starts at.</summary>
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            t.isRelative = isRelative;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>Tweens play on their own from the next frame, so this only hands the tween back.</summary>
        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener Float(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            return new Tweener(() => new Vector3(getter(), 0, 0), v => setter(v.x), new Vector3(endValue, 0, 0), duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Float(() => target.color.a, a => target.color.a = a, endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Float(() => target.alpha, a => target.alpha = a, endValue, duration);
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return Float(() => target.volume, v => target.volume = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(() => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Float(() => target.localScale.y, y => target.localScale = new Vector3(target.localScale.x, y, target.localScale.z), endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(() => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return Float(() => target.localPosition.x, x => target.localPosition = new Vector3(x, target.localPosition.y, target.localPosition.z), endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Float(() => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration);
        }

        /// <summary>Shakes the position around where it starts and ends there.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            var options = new ShakeOptions(strength, vibrato, randomness, snapping, fadeOut);
            return new Tweener(() => target.localPosition, v => target.localPosition = v, Vector3.zero, duration,
                (from, t) => t >= 1 ? from : from + options.Offset(t, duration));
        }

        /// <summary>Swings the scale by punch and back, ever less, and ends where it started.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return new Tweener(() => target.localScale, v => target.localScale = v, Vector3.zero, duration, (from, t) =>
            {
                // The swing is a sine that fades straight down to zero, not DOTween's own punch
                // path, so only the start and end values match DOTween's.
                var swing = (float)Math.Sin(t * Math.PI * vibrato) * (1 - t);
                return from + punch * (swing < 0 ? swing * elasticity : swing);
            });
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>
    /// Plays every tween that is not inside a sequence, once a frame, from a behaviour on its own
    /// object that the engine updates.
    /// </summary>
    public static class TweenManager
    {
        static readonly List<Tween> playing = new List<Tween>();
        static TweenUpdater updater;

        internal static int Count
        {
            get { return playing.Count; }
        }

        internal static void Add(Tween tween)
        {
            if (updater == null) updater = new GameObject("[DOTween]").AddComponent<TweenUpdater>();
            playing.Add(tween);
        }

        internal static void Remove(Tween tween)
        {
            playing.Remove(tween);
        }

        /// <summary>
        /// Time passes by exactly the deltaTime given, with none of the time scaling that DOTween
        /// offers, globally or per tween.
        /// </summary>
        internal static void Update(float deltaTime)
        {
            foreach (var tween in playing.ToArray())
            {
                tween.elapsed += deltaTime;
                tween.Goto(tween.elapsed);
                if (tween.complete) playing.Remove(tween);
            }
        }
    }

    sealed class TweenUpdater : MonoBehaviour
    {
        void Update()
        {
            TweenManager.Update(Time.deltaTime);
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>How a shake moves: a new direction vibrato times a second, fading out if asked.</summary>
    public sealed class ShakeOptions
    {
        readonly float strength;
        readonly int vibrato;
        readonly float randomness;
        readonly bool snapping;
        readonly bool fadeOut;
        /// <summary>
        /// The fixed seed of 0 makes every shake take the same directions on every run, unlike
        /// DOTween, which draws them from the engine's random numbers.
        /// </summary>
        readonly System.Random random = new System.Random(0);
        int shake = -1;
        float angle;

        internal ShakeOptions(float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            this.strength = strength;
            this.vibrato = vibrato;
            this.randomness = randomness;
            this.snapping = snapping;
            this.fadeOut = fadeOut;
        }

        /// <summary>The offset at share t of a shake that lasts duration seconds.</summary>
        internal Vector3 Offset(float t, float duration)
        {
            var current = (int)(t * duration * vibrato);
            if (current != shake)
            {
                shake = current;
                angle += 180 + (float)(random.NextDouble() * 2 - 1) * randomness;
            }
            var power = fadeOut ? strength * (1 - t) : strength;
            var radians = angle * Math.PI / 180;
            // The offset lies in x and y only, with z left as it started, while DOTween's
            // DOShakePosition on a Transform shakes along z as well.
            var offset = new Vector3((float)Math.Cos(radians) * power, (float)Math.Sin(radians) * power);
            return snapping ? new Vector3((float)Math.Round(offset.x), (float)Math.Round(offset.y)) : offset;
        }
    }
}
