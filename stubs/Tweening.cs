/*
 * Small working replacement for the tween library's shortcuts (DG.Tweening) that the scripts call.
 * Each tween moves its value from where it stands when made to its target over its duration in
 * scaled time, advanced by the engine's loop, and ends exactly on the target; a zero duration
 * applies at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        class Tween
        {
            public float duration, elapsed;
            public Action<float> apply;
        }

        static List<Tween> tweens = new List<Tween>();
        static System.Random shake = new System.Random();

        /// <summary>apply takes the part done, from 0 to 1.</summary>
        static void Add(float duration, Action<float> apply)
        {
            if (duration <= 0) apply(1);
            else tweens.Add(new Tween { duration = duration, apply = apply });
        }

        internal static void Advance(float deltaTime)
        {
            foreach (var t in tweens.ToList())
            {
                t.elapsed += deltaTime;
                t.apply(Math.Min(1, t.elapsed / t.duration));
                if (t.elapsed >= t.duration) tweens.Remove(t);
            }
        }

        static float Lerp(float from, float to, float t) => t >= 1 ? to : from + (to - from) * t;

        public static void DOColor(this Image target, Color endValue, float duration)
        {
            var from = target.color;
            Add(duration, t => target.color = new Color(Lerp(from.r, endValue.r, t), Lerp(from.g, endValue.g, t), Lerp(from.b, endValue.b, t), Lerp(from.a, endValue.a, t)));
        }

        public static void DOFade(this Text target, float endValue, float duration)
        {
            var from = target.color.a;
            Add(duration, t => target.color.a = Lerp(from, endValue, t));
        }

        public static void DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            var from = target.localPosition.y;
            Add(duration, t => target.localPosition.y = Lerp(from, endValue, t));
        }

        public static void DORotate(this Transform target, Vector3 endValue, float duration)
        {
            Quaternion from = target.rotation, to = Quaternion.Euler(endValue.x, endValue.y, endValue.z);
            Add(duration, t => target.rotation = t >= 1 ? to : Quaternion.Slerp(from, to, t));
        }

        /// <summary>Shakes around the moving position in x and y, fading out when asked, and ends with no offset.</summary>
        public static void DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            var offset = new Vector3();
            Add(duration, t =>
            {
                var size = t >= 1 ? 0 : strength * (fadeOut ? 1 - t : 1);
                var next = new Vector3((float)(shake.NextDouble() * 2 - 1) * size, (float)(shake.NextDouble() * 2 - 1) * size, 0);
                target.position += next - offset;
                offset = next;
            });
        }
    }
}
