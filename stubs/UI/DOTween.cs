// Stand-in for DOTween (namespace DG.Tweening): float/vector tweens advanced by the engine loop's simulated time.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only a few eases exist here, with none of DOTween's InOut, elastic or bounce curves, so
    /// members past OutSine have other numeric values than in DOTween's enum.
    /// </summary>
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InQuad,
        OutQuad,
        InCubic,
        OutCubic,
    }

    /// <summary>
    /// A running tween. It starts on the first DOTween.ManualUpdate after it is made (the start value
    /// is read then), fires OnComplete once when its duration has elapsed and is then killed (unless
    /// SetAutoKill(false), in which case it just stops). A tween whose target Object was destroyed stops.
    /// </summary>
    public abstract class Tween
    {
        /// <summary>
        /// There is no delay, loop, pause or restart on a tween here, unlike DOTween.
        /// </summary>
        internal UnityEngine.Object target;
        internal float duration;
        internal float elapsed;
        internal Ease easeType = Ease.OutQuad;
        internal bool autoKill = true;
        internal TweenCallback onComplete;
        internal bool active = true;
        // Reads the start value and returns the function that applies an eased fraction 0..1.
        internal Func<Action<float>> startup;
        private Action<float> m_Apply;

        public void Kill(bool complete = false)
        {
            if (!active)
            {
                return;
            }
            if (complete)
            {
                Finish();
            }
            active = false;
            DOTween.s_Tweens.Remove(this);
        }

        /// <summary>Advances by deltaTime; returns false when the tween is over.</summary>
        internal bool Advance(float deltaTime)
        {
            if (!ReferenceEquals(target, null) && target == null)
            {
                return false;
            }
            if (m_Apply == null)
            {
                m_Apply = startup();
            }
            elapsed += deltaTime;
            if (elapsed < duration)
            {
                m_Apply(DOTween.Evaluate(easeType, elapsed / duration));
                return true;
            }
            Finish();
            return false;
        }

        private void Finish()
        {
            if (m_Apply == null)
            {
                m_Apply = startup();
            }
            m_Apply(1f);
            TweenCallback callback = onComplete;
            onComplete = null;
            if (callback != null)
            {
                callback();
            }
        }
    }

    public class Tweener : Tween
    {
    }

    public static class DOTween
    {
        internal static readonly List<Tween> s_Tweens = new List<Tween>();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(null, duration, () =>
            {
                float start = getter();
                return t => setter(start + (endValue - start) * t);
            });
        }

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return Add(null, duration, () => t => setter(startValue + (endValue - startValue) * t));
        }

        internal static Tweener Add(UnityEngine.Object target, float duration, Func<Action<float>> startup)
        {
            Tweener tweener = new Tweener { target = target, duration = duration, startup = startup };
            s_Tweens.Add(tweener);
            return tweener;
        }

        internal static Tweener ToVector3(UnityEngine.Object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(target, duration, () =>
            {
                Vector3 start = getter();
                return t => setter(start + (endValue - start) * t);
            });
        }

        /// <summary>Called by the engine loop every frame after Update. Tweens made during it start next frame.</summary>
        internal static void ManualUpdate(float deltaTime)
        {
            foreach (Tween tween in s_Tweens.ToArray())
            {
                if (!tween.active)
                {
                    continue;
                }
                bool running;
                try
                {
                    running = tween.Advance(deltaTime);
                }
                catch (Exception exception)
                {
                    // As DOTween's safe mode: a failing tween is logged and killed, the others go on.
                    Debug.LogException(exception);
                    running = false;
                }
                if (!running && (tween.autoKill || tween.elapsed < tween.duration))
                {
                    tween.Kill();
                }
                else if (!running)
                {
                    s_Tweens.Remove(tween);
                }
            }
        }

        /// <summary>Called by Engine.Reset: drops every tween without applying or completing it.</summary>
        internal static void KillAllInternal()
        {
            foreach (Tween tween in s_Tweens)
            {
                tween.active = false;
            }
            s_Tweens.Clear();
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine:
                    return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InQuad:
                    return t * t;
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                    return 1f - (1f - t) * (1f - t) * (1f - t);
                default:
                    return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.easeType = ease == Ease.Unset ? Ease.OutQuad : ease;
            return t;
        }

        /// <summary>
        /// A finished tween that is not auto-killed just leaves the update list here and can never
        /// play again, while DOTween keeps it for Restart.
        /// </summary>
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.ToVector3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>
        /// snapping is ignored here, so positions are never rounded, whereas DOTween with snapping
        /// true rounds each value to a whole number.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.ToVector3(target, () => target.position, v => target.position = v, endValue, duration);
        }

        /// <summary>
        /// snapping is ignored here as well, unlike DOTween, where it rounds the Y value to whole
        /// numbers.
        /// </summary>
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Add(target, duration, () =>
            {
                float start = target.localPosition.y;
                return t =>
                {
                    Vector3 position = target.localPosition;
                    position.y = start + (endValue - start) * t;
                    target.localPosition = position;
                };
            });
        }

        /// <summary>Rotates the short way to endValue (DOTween's RotateMode.Fast), angle by angle.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Add(target, duration, () =>
            {
                Vector3 start = target.localEulerAngles;
                Vector3 delta = new Vector3(ShortAngle(endValue.x - start.x), ShortAngle(endValue.y - start.y), ShortAngle(endValue.z - start.z));
                return t => target.localEulerAngles = start + delta * t;
            });
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return DOTween.Add(target, duration, () =>
            {
                float start = target.GetFloat(property);
                return t => target.SetFloat(property, start + (endValue - start) * t);
            });
        }

        private static float ShortAngle(float angle)
        {
            angle %= 360f;
            if (angle > 180f)
            {
                angle -= 360f;
            }
            else if (angle < -180f)
            {
                angle += 360f;
            }
            return angle;
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Add(target, duration, () =>
            {
                float start = target.value;
                return t => target.value = snapping ? (float)Math.Round(start + (endValue - start) * t) : start + (endValue - start) * t;
            });
        }
    }
}
