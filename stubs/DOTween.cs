// A small working replacement for DOTween (not served by NuGet): the tweens that the scripts call.
// A tween moves its value from where it is to the end value over the duration as frames pass,
// then calls OnComplete.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear
    }

    public class Tweener
    {
        internal Action onComplete;

        /// <summary>
        /// The ease is ignored, so every tween here moves linearly; DOTween applies the given ease,
        /// and OutQuad when none is set.
        /// </summary>
        public Tweener SetEase(Ease ease) => this;

        public Tweener OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMoveX(this Transform target, float endValue, float duration) =>
            To(target, target.position.x, x => target.position = target.position with { x = x }, endValue, duration);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            To(target, target.position.y, y => target.position = target.position with { y = y }, endValue, duration);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            To(target, target.anchoredPosition.y,
                y => target.anchoredPosition = target.anchoredPosition with { y = y }, endValue, duration);

        public static Tweener DOFade(this Text target, float endValue, float duration) =>
            To(target, target.color.a, a => target.color = target.color with { a = a }, endValue, duration);

        private static Tweener To(Component target, float from, Action<float> set, float to, float duration)
        {
            var tweener = new Tweener();
            Engine.Start(Run(tweener, from, set, to, duration), target);
            return tweener;
        }

        private static IEnumerator Run(Tweener tweener, float from, Action<float> set, float to, float duration)
        {
            for (float start = Engine.time, progress = 0f; progress < 1f;)
            {
                yield return null;
                progress = duration > 0f ? Math.Min(1f, (Engine.time - start) / duration) : 1f;
                set(from + (to - from) * progress);
            }

            tweener.onComplete?.Invoke();
        }
    }
}
