// Stands in for DOTween (DG.Tweening), the tweening plug-in: To (float, Color), ToAlpha, OnComplete,
// SetDelay, Kill, defaultEaseType. Tweens advance with the frames through a hidden updater object, as DOTween's
// own; each takes its start value when its delay is over.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    /// <summary>
    /// DOTween has many more ease types. This stub has only these three, and Step treats any value
    /// other than Linear or InOutSine as OutQuad.
    /// </summary>
    public enum Ease
    {
        Linear,
        OutQuad,
        InOutSine
    }

    public class Tween
    {
        internal float delay, duration, elapsed;
        internal bool started;
        internal Ease ease;
        internal Action start;
        internal Action<float> apply;
        TweenCallback onComplete;

        public Tween OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        // Stops the tween where it is, without its OnComplete.
        public void Kill()
        {
            // DOTween's own Kill takes an optional complete flag that first jumps the tween to its
            // end. This stub has no such flag.
            DOTween.tweens.Remove(this);
        }

        public Tween SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        // Advances by deltaTime; true once complete.
        internal bool Step(float deltaTime)
        {
            elapsed += deltaTime;
            if (elapsed < delay)
            {
                return false;
            }
            if (!started)
            {
                started = true;
                start();
            }
            float t = duration <= 0 ? 1 : Mathf.Min(1, (elapsed - delay) / duration);
            apply(ease == Ease.Linear ? t : ease == Ease.InOutSine ? -(Mathf.Cos(Mathf.PI * t) - 1) / 2 : 1 - (1 - t) * (1 - t));
            if (t >= 1)
            {
                onComplete?.Invoke();
            }
            return t >= 1;
        }
    }

    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        static GameObject updater;
        internal static readonly List<Tween> tweens = new List<Tween>();

        public static void Init()
        {
            if (updater == null)
            {
                tweens.Clear(); // a fresh start of the player (Host.Reset)
                defaultEaseType = Ease.OutQuad;
                updater = new GameObject("[DOTween]");
                updater.AddComponent<DOTweenComponent>();
                UnityEngine.Object.DontDestroyOnLoad(updater);
            }
        }

        static Tween Add(float duration, Action start, Action<float> apply)
        {
            Init();
            // Each tween takes defaultEaseType when it is made. Unlike DOTween, this stub has no
            // SetEase, so changing that default is the only way to choose an ease.
            Tween tween = new Tween { duration = duration, ease = defaultEaseType, start = start, apply = apply };
            tweens.Add(tween);
            return tween;
        }

        public static Tween To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float from = 0;
            return Add(duration, () => from = getter(), t => setter(from + (endValue - from) * t));
        }

        public static Tween To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            Color from = default(Color);
            return Add(duration, () => from = getter(), t => setter(Color.Lerp(from, endValue, t)));
        }

        public static Tween ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            Color from = default(Color);
            return Add(duration, () => from = getter(), t => setter(new Color(from.r, from.g, from.b, from.a + (endValue - from.a) * t)));
        }

        internal static void Update(float deltaTime)
        {
            foreach (Tween tween in tweens.ToList())
            {
                bool complete = true;
                try
                {
                    complete = tween.Step(deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: a tween's target failed and the tween was killed: " + e.Message);
                }
                if (complete)
                {
                    tweens.Remove(tween);
                }
            }
        }
    }

    internal class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }
}
