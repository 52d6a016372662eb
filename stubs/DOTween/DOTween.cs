// Stand-in for DOTween, which can't be had here. Not DOTween: tweens with only the members that
// src/ calls, each moving its value from where it stands to its target over its duration as the
// frames of the engine stand-in pass, with its ease, then calling back.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        OutBack,
        OutExpo,
    }

    public enum RotateMode
    {
        /// <summary>Angles are eased as they are, without wrapping, so -360 is a full turn.</summary>
        FastBeyond360,
    }

    public class Tweener
    {
        readonly Func<Vector3> getter;
        readonly Action<Vector3> setter;
        readonly Vector3 end;
        readonly float duration;
        Vector3 start;
        float elapsed = -1;
        Ease? ease;
        TweenCallback on_complete;

        internal Tweener(Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            TweenRunner.add(this);
        }

        public Tweener SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public Tweener OnComplete(TweenCallback action)
        {
            on_complete = action;
            return this;
        }

        /// <summary>Moves the value on by one frame; true once it is at its end.</summary>
        internal bool step(float delta)
        {
            if (elapsed < 0)
            {
                // DOTween also reads the start value when the tween first runs, but the stub has
                // no delay or other options that could change when that happens.
                start = getter();
                elapsed = 0;
            }
            elapsed += delta;
            float t = Math.Min(1, elapsed / duration);
            setter(start + (end - start) * eased(t));
            if (t < 1)
                return false;
            try
            {
                on_complete?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        float eased(float t)
        {
            const float back = 1.70158f;
            switch (ease)
            {
                case Ease.OutBack:
                    return 1 + (back + 1) * (t - 1) * (t - 1) * (t - 1) + back * (t - 1) * (t - 1);
                case Ease.OutExpo:
                    return t == 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
                // With no SetEase this stub eases linearly, unlike DOTween, whose default ease is
                // OutQuad.
                default:
                    return t;
            }
        }
    }

    /// <summary>The behaviour that steps the tweens each frame; made when the first tween needs it.</summary>
    class TweenRunner : MonoBehaviour
    {
        static TweenRunner current;
        readonly List<Tweener> tweens = new List<Tweener>();

        internal static void add(Tweener tween)
        {
            if (current == null || !current.isActiveAndEnabled)
                current = new GameObject("TweenRunner").AddComponent<TweenRunner>();
            current.tweens.Add(tween);
        }

        void Update()
        {
            foreach (Tweener tween in tweens.ToArray())
                if (tween.step(Time.deltaTime))
                    tweens.Remove(tween);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return fade(() => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return fade(() => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new Tweener(() => new Vector3(target.alpha, 0, 0), v => target.alpha = v.x,
                new Vector3(endValue, 0, 0), duration);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(() => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return new Tweener(() => new Vector3(target.position.x, 0, 0),
                v => target.position = new Vector3(v.x, target.position.y, target.position.z),
                new Vector3(endValue, 0, 0), duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return new Tweener(() => target.localScale, v => target.localScale = v,
                new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return new Tweener(() => new Vector3(target.localScale.x, 0, 0),
                v => target.localScale = new Vector3(v.x, target.localScale.y, target.localScale.z),
                new Vector3(endValue, 0, 0), duration);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            // The mode is ignored and the world eulerAngles are set here; DOTween's DOLocalRotate
            // turns the local rotation.
            return new Tweener(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration);
        }

        static Tweener fade(Func<Color> getter, Action<Color> setter, float endValue, float duration)
        {
            return new Tweener(() => new Vector3(getter().a, 0, 0), v =>
            {
                Color color = getter();
                color.a = v.x;
                setter(color);
            }, new Vector3(endValue, 0, 0), duration);
        }
    }
}
