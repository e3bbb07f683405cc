/*
 * Follows the name chain from model to view model to control for an effect, a transition and an
 * animation. Each model names its view model, and each view model's TargetControl names a class
 * that must exist in the library.
 */
using System;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control;
using Xunit;

namespace Tests
{
    public class ObjectCreatorTests
    {
        static Type Control(string name)
        {
            // The true argument makes GetType throw when no such type exists, so an unresolved
            // TargetControl fails the test.
            return typeof(ObjectCreator).Assembly.GetType(name, true);
        }

        [Fact]
        public void ModelsNameViewModelsThatNameTheirControls()
        {
            var effect = ObjectCreator.CreatePixelShaderEffectElement("BrightnessEffect");
            var effectvm = ObjectCreator.CreateViewModel(effect.TargetViewModel, null);
            // Effect controls are looked up under Quarovan.WPFLib.Effect, and this one must
            // resolve to the class named BrightnessPixelShader.
            Assert.Equal("BrightnessPixelShader", Control("Quarovan.WPFLib.Effect." + effectvm.TargetControl).Name);

            var transition = ObjectCreator.CreateElement("BloodTransition");
            var transitionvm = ObjectCreator.CreateViewModel(transition.TargetViewModel, null);
            Assert.NotNull(Control("Quarovan.WPFLib.Effect." + transitionvm.TargetControl));

            var animation = ObjectCreator.CreateAnimationElement("DoubleAnimation");
            var animationvm = ObjectCreator.CreateViewModel(animation.TargetViewModel, null);
            // The animation's control name goes back into ObjectCreator, which must build a
            // DoubleAnimationAction from it.
            Assert.IsType<DoubleAnimationAction>(ObjectCreator.CreateAnimationAction(animationvm.TargetControl));
        }
    }
}
