/*
 * Drives an AnimationHandler against a hand-made element that carries one double dependency
 * property, Scale, whose metadata default is 9.0. The first test builds two DoubleAnimationAction
 * keys and reads interpolated values and trigger times, first plainly and then with the element
 * set to loop. The second test swaps in a view-model delegate whose actions skip data binding,
 * then adds and disposes animations through the element's own handler. Key times are given in
 * seconds and handler times in ticks of 10,000,000 per second, as the assertions pair 0.5 s with
 * 5000000.
 */
using System.Collections.Generic;
using System.Windows;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control;
using Xunit;

namespace Tests
{
    public class AnimationTests
    {
        // The animated element: real controls need PresentationCore, which Mono lacks.
        class Element : DependencyObject, IBasicChildControl
        {
            public static readonly DependencyProperty ScaleProperty =
                DependencyProperty.Register("Scale", typeof(double), typeof(Element), new PropertyMetadata(9.0));
            public AnimationLoopType ActiveAnimationLoop { get; set; } = AnimationLoopType.None;
            public int ActiveAnimationLoopCount { get; set; }
            public long AnimationDuration => 10000000L;
            public long AnimationTime => 0;
            public long ActiveAnimationLoopTime => 0;
            public long Duration => AnimationDuration;
            public string ObjectName => "Image01";
            public bool AnimationDirty { get; set; }
            public bool Active { get; set; } = true;
            /// <summary>
            /// Left null in the first test, so AddAnimation and RemoveAnimation below forward
            /// nothing there; the second test sets it to the handler built on this element.
            /// </summary>
            public AnimationHandler Handler;
            public void DoUpdate() { }
            public void AddAnimation(string name, AnimationAction add) { Handler?.AddAnimation(name, add); }
            public void RemoveAnimation(string name, AnimationAction remove) { Handler?.RemoveAnimation(name, remove); }
            /// <summary>
            /// Every name resolves to this element itself, with the name passed back unchanged.
            /// </summary>
            public string GetAnimationTarget(string name, out IBasicChildControl target) { target = this; return name; }
            public void StandBy(StandByControlParam param) { }
            public void ReleaseResource(StandByControlParam param) { }
            public object ActualValueGetter(string prop) => null;
            public object GetControl(string name) => null;
            public long AnimationTimeByStage(PlayStage stage) => AnimationTime;
            public long AnimationDurationByStage(PlayStage stage) => AnimationDuration;
            public AnimationLoopType ActiveAnimationLoopByStage(PlayStage stage) => ActiveAnimationLoop;
            public int ActiveAnimationLoopCountByStage(PlayStage stage) => ActiveAnimationLoopCount;
            public long ActiveAnimationLoopTimeByStage(PlayStage stage) => 0;
            public void Dispose() { }
        }

        // Mono has no WPF data binding for the actions built from view models.
        class UnboundAction : DoubleAnimationAction
        {
            protected override void DataBinding(object source) { }
            protected override void Dispose(bool disposing) { }
        }

        static AnimationAction Key(double begin, double length, double from, double to)
        {
            // Built by type name through ObjectCreator rather than with new; the cast fails if
            // that name yields some other action type.
            var action = (DoubleAnimationAction)ObjectCreator.CreateAnimationAction("DoubleAnimationAction");
            action.BeginTime = new AnimationTimeParameter(begin);
            action.Duration = new AnimationTimeParameter(length);
            action.From = from;
            action.To = to;
            return action;
        }

        [Fact]
        public void ValueBetweenKeyFramesFollowsTime()
        {
            var element = new Element();
            var handler = new AnimationHandler(element);
            handler.AddAnimation("Scale", Key(0, 0.5, 0, 1));
            handler.AddAnimation("Scale", Key(0.5, 0.5, 1, 3));

            // Before the first key the handler gives the property's metadata default, 9.0. At 0.25
            // s the first key (0 to 1 over 0.5 s) is halfway, giving 0.5; at 0.75 s the second key
            // (1 to 3, starting at 0.5 s) is halfway, giving 2.0.
            Assert.Equal(9.0, handler.GetAnimateValue(Element.ScaleProperty, -1));
            Assert.Equal(0.5, handler.GetAnimateValue(Element.ScaleProperty, 2500000L));
            Assert.Equal(2.0, handler.GetAnimateValue(Element.ScaleProperty, 7500000L));
            // 0.6 s is nearest to the second key's start at 0.5 s.
            Assert.Equal(5000000L, handler.GetControler("Scale").GetNearestTriggerTime(6000000L));

            // Two loops in the element's duration: 0.625 s is a quarter into the second loop.
            element.ActiveAnimationLoop = AnimationLoopType.Loop;
            element.ActiveAnimationLoopCount = 2;
            // Two loops make each loop 0.5 s long; the expected 0.5 is the first key halfway, i.e.
            // 0.25 s of animation time, so a quarter into the loop counts as a quarter of the
            // one-second animation.
            Assert.Equal(0.5, handler.GetAnimateValue(Element.ScaleProperty, 6250000L));
            // The nearest trigger follows the same loop: 0.8 s is 0.3 s into the second loop.
            Assert.Equal(2500000L, handler.GetControler("Scale").GetNearestTriggerTime(8000000L));
        }

        [Fact]
        public void HandlerDisposesTheAnimationsOnItsOwnElement()
        {
            // ObjectCreateDelegate is set through the type, so this replacement stays in place for
            // the rest of the process; the lambda ignores its view model and always returns an
            // UnboundAction aimed at Scale.
            AnimationHandler.ObjectCreateDelegate = viewmodel => new UnboundAction { TargetName = "Scale" };
            var element = new Element();
            element.Handler = new AnimationHandler(element);
            var animation = ObjectCreator.CreateAnimationElement("DoubleAnimation");
            // The list overload takes view models, not ready-made actions.
            element.Handler.AddAnimation(new List<object> { ObjectCreator.CreateViewModel(animation.TargetViewModel, null) });
            Assert.NotNull(element.Handler.GetControler("Scale"));
            // Nothing is asserted after this, so the test passes as long as Dispose completes
            // without an exception.
            element.Handler.Dispose();
        }
    }
}
