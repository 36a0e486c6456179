// Stand-in for DOTween (DG.Tweening), the tweening asset: the three shortcuts the scripts use, each
// moving its value over the duration on the host's frames.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum ShakeRandomnessMode { Full, Harmonic }

    public static class DOTweenModuleUI
    {
        /// <summary>
        /// Unlike DOTween, these shortcuts return nothing and ease linearly, whereas DOTween
        /// returns the tween and uses OutQuad by default.
        /// </summary>
        public static void DOColor(this Text target, Color endValue, float duration)
        {
            Color start = target.color;
            Engine.Tween(duration, t => target.color = Lerp(start, endValue, t));
        }

        public static void DOFade(this Image target, float endValue, float duration)
        {
            Color start = target.color;
            Engine.Tween(duration, t => target.color = new Color(start.r, start.g, start.b, start.a + (endValue - start.a) * t));
        }

        private static Color Lerp(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// The vibrato, randomness and randomnessMode arguments are ignored here.
        /// </summary>
        public static void DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            Vector3 origin = target.localPosition;
            Engine.Tween(duration, t =>
            {
                float power = t >= 1f ? 0f : strength * (fadeOut ? 1f - t : 1f);
                Vector3 offset = Random.insideUnitSphere * power;
                target.localPosition = origin + (snapping ? new Vector3(Mathf.RoundToInt(offset.x), Mathf.RoundToInt(offset.y), Mathf.RoundToInt(offset.z)) : offset);
            });
        }
    }
}
