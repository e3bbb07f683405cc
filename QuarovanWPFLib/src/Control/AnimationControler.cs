/*
 * Holds the animation actions attached to one property and works out that property's value at a
 * given time. GetValue and GetNearestTriggerTime both first map the time into one loop cycle
 * through LoopTime. LoopTime uses the Parent's animation duration and loop settings. Both methods
 * then scan the active actions by their begin and end times, so Parent must be set before either
 * is called.
 */
using System;
using System.Collections.Generic;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.Control
{
    /// <summary>
    /// 1つのプロパティに付いたアニメーションをまとめて、時刻の値を求めます
    /// </summary>
    public class AnimationControler
    {
        /// <summary>
        /// Kept in insertion order, which decides ties between actions that begin at the same time.
        /// </summary>
        private List<AnimationAction> _actions = new List<AnimationAction>();

        /// <summary>
        /// アニメーションされるプロパティを持つ要素(時間とループの基準)
        /// </summary>
        public IBasicChildControl Parent { get; set; }

        public void Add(AnimationAction add)
        {
            _actions.Add(add);
        }

        public void Remove(AnimationAction remove)
        {
            _actions.Remove(remove);
        }

        public void Clear()
        {
            _actions.Clear();
        }

        /// <summary>
        /// 時刻timeの値。時刻までに始まった最後のアニメーションが値を決めます(同時なら後から加えたもの)。
        /// どれも始まっていなければbaseValueのままです。
        /// 例: 0～1秒で0→1、2～3秒で1→0の2つなら、0.5秒は0.5、1.5秒は1、2.5秒は0.5
        /// </summary>
        public object GetValue(object baseValue, long time)
        {
            long span = Parent.AnimationDuration;
            time = LoopTime(time, ref span);

            AnimationAction target = null;
            long begin = long.MinValue;
            foreach (AnimationAction action in _actions)
            {
                if (!action.Active)
                {
                    continue;
                }
                long actionbegin = action.GetBeginTime(span);
                // Using >= lets a later list entry win a tie on begin time. Actions that begin
                // after time are skipped.
                if (actionbegin <= time && actionbegin >= begin)
                {
                    target = action;
                    begin = actionbegin;
                }
            }
            // Selection looks only at begin times, so the chosen action keeps deciding the value
            // after its own end until a later-starting action begins.
            return target == null ? baseValue : target.CalcValue(baseValue, time, span);
        }

        /// <summary>
        /// time以前で最も近い、アニメーションの開始か終了の時刻(無ければ0)。
        /// ループ中はGetValueと同じく1周の中の時刻で求めます。
        /// </summary>
        public long GetNearestTriggerTime(long time)
        {
            long span = Parent.AnimationDuration;
            time = LoopTime(time, ref span);
            // Starting at 0 means 0 is returned when nothing qualifies and negative times are
            // never returned. For example, one action from 1 s to 2 s gives 1 s at time 1.5 s and
            // 2 s at time 2.5 s.
            long ret = 0;
            foreach (AnimationAction action in _actions)
            {
                if (!action.Active)
                {
                    continue;
                }
                long begin = action.GetBeginTime(span);
                long end = action.GetEndTime(span);
                if (begin <= time && begin > ret)
                {
                    ret = begin;
                }
                if (end <= time && end > ret)
                {
                    ret = end;
                }
            }
            return ret;
        }

        /// <summary>
        /// 親のループ指定で時刻を1周の中の時刻に直し、spanを1周の長さにします。
        /// Loop/ReverseLoopはアニメーション長を回数で割った周期、LoopTime/ReverseLoopTimeはAnimationLoopTimeの周期。
        /// Reverseは奇数周目を逆に進めます。回数指定の最後の周の後は、その周の終わりのままです。
        /// </summary>
        private long LoopTime(long time, ref long span)
        {
            AnimationLoopType loop = Parent.ActiveAnimationLoop;
            bool reverse = loop == AnimationLoopType.ReverseLoop || loop == AnimationLoopType.ReverseLoopTime;
            long count = long.MaxValue;
            if (loop == AnimationLoopType.Loop || loop == AnimationLoopType.ReverseLoop)
            {
                // A count below 1 is treated as 1, which also prevents division by zero. A 10 s
                // duration with count 2 gives a 5 s cycle.
                count = Math.Max(1, Parent.ActiveAnimationLoopCount);
                span /= count;
            }
            else if (loop == AnimationLoopType.LoopTime || loop == AnimationLoopType.ReverseLoopTime)
            {
                span = Parent.ActiveAnimationLoopTime;
            }
            else
            {
                return time;
            }
            // If the cycle is unusable or the time is negative, the time is returned unchanged,
            // although span has already been replaced. An unusable cycle includes a span that is 0
            // or less, such as an AnimationLoopTime left at 0.
            if (span <= 0 || time < 0)
            {
                return time;
            }

            long round = time / span;
            long local = time % span;
            // Past the last counted cycle, the time is pinned to the end of that cycle. For
            // duration 10 s, count 2 and time 12 s, round 2 is clamped to round 1 with local 5 s.
            // ReverseLoop then yields 5 - 5 = 0, because odd rounds run backwards.
            if (round >= count)
            {
                round = count - 1;
                local = span;
            }
            return (reverse && round % 2 == 1) ? span - local : local;
        }
    }
}
