/*
 * Reuses the double animation view model unchanged and only reports different model and control
 * names; From and To still come from the DoubleAnimation cast in the inherited Parse.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Microsoft.Practices.Prism.ViewModel;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class RandomDoubleAnimationViewModel : DoubleAnimationViewModel
    {
        public RandomDoubleAnimationViewModel(ContextHandlerViewModel handler) : base(handler) {}

        public override string TargetModel
        {
            get { return "RandomDoubleAnimation"; }
        }

        public override string TargetControl
        {
            get { return "RandomDoubleAnimationAction"; }
        }
    }
}
