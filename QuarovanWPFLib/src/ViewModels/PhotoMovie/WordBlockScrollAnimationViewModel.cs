/*
 * A scroll animation view model that inherits all ScrollAnimationViewModel behaviour and only
 * reports its own word-block model and control type names.
 */
using System.Windows;
using System.Windows.Controls;

using System.Xml.XPath;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class WordBlockScrollAnimationViewModel : ScrollAnimationViewModel
    {
        public WordBlockScrollAnimationViewModel(ContextHandlerViewModel handler) : base(handler) { }
        public override string TargetModel { get { return "WordBlockScrollAnimation"; } }
        public override string TargetControl { get { return "WordBlockScrollAnimationAction"; } }
    }
}
