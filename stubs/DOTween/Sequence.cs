// Plain stand-in for DOTween's Sequence: a timeline of tweens and callbacks, run as one tween.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        readonly List<Item> items = new List<Item>();
        float lastStart;

        internal Sequence()
        {
            ease = Ease.Linear;
            TweenRunner.Add(this);
        }

        /// Adds the tween at the end of the timeline.
        public Sequence Append(Tween t)
        {
            lastStart = duration;
            return Insert(t, duration);
        }

        /// Adds the tween at the start time of the last appended one, so both run together.
        public Sequence Join(Tween t)
        {
            return Insert(t, lastStart);
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            items.Add(new Item { at = duration, callback = callback });
            return this;
        }

        Sequence Insert(Tween t, float at)
        {
            TweenRunner.Remove(t);
            t.inSequence = true;
            items.Add(new Item { at = at, tween = t });
            duration = Math.Max(duration, at + t.duration);
            return this;
        }

        // Items are in timeline order; a nested tween whose target is gone stops the whole sequence.
        internal override bool GoTo(float time)
        {
            foreach (Item it in items)
            {
                if (it.done || time < it.at) continue;
                if (it.callback != null)
                {
                    it.done = true;
                    it.callback();
                    continue;
                }
                it.tween.elapsed = Math.Min(time - it.at, it.tween.duration);
                if (!it.tween.GoTo(it.tween.elapsed)) return false;
                it.done = it.tween.elapsed >= it.tween.duration;
            }
            return true;
        }
    }
}
