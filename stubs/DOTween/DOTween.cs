// Stand-in for DOTween (DG.Tweening): the DOTween entry points and the frame loop that advances live tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static bool subscribed;

        public static Sequence Sequence() => new Sequence();

        /// <summary>Tweens a plain float from one value to another through the setter.</summary>
        public static Tweener To(Action<float> setter, float startValue, float endValue, float duration) =>
            new Tweener(null, duration, () => (f => setter(startValue + (endValue - startValue) * f), Math.Abs(endValue - startValue)));

        internal static void Add(Tween tween)
        {
            if (!subscribed)
            {
                subscribed = true;
                Engine.Tick += Update;
            }
            tweens.Add(tween);
        }

        /// <summary>Each frame advances every live tween not driven by a sequence by the scaled frame time.</summary>
        private static void Update()
        {
            foreach (var tween in tweens.ToArray())
            {
                if (tween.alive && !tween.inSequence)
                    tween.Goto(tween.position + Time.deltaTime);
            }
            tweens.RemoveAll(t => !t.alive || t.inSequence);
        }
    }
}
