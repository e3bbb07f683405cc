/*
 * Supplies only the control and model names "Matrix4x4" to the base; it adds no editable
 * properties and no parsing of its own.
 */
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class Matrix4x4ViewModel : ResourceViewModelBase
    {
        public Matrix4x4ViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        public override string TargetControl
        {
            get { return "Matrix4x4"; }
        }

        public override string TargetModel
        {
            get { return "Matrix4x4"; }
        }

    }

}
