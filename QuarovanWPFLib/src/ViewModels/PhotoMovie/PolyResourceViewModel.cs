/*
 * Wraps a PolyResource model element so a view can read and replace its array of numbers. Parse
 * runs the base parsing and keeps the element as its typed model. Data reads and writes through
 * that model, so Parse must succeed first.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class PolyResourceViewModel : ResourceViewModelBase
    {
        PolyResource _poly;

        public PolyResourceViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        protected override void Parse(IBasicModelElement elm)
        {
            base.Parse(elm);
            _poly = elm as PolyResource;
            if (_poly == null)
            {
                throw new PhotoMovieException(BasicErrorCode.CastFail, "(PolyResource):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetControl
        {
            get { return "PolyResource"; }
        }

        public override string TargetModel
        {
            get { return "PolyResource"; }
        }

        public double[] Data
        {
            get
            {
                return _poly.Data;
            }
            // Only assigning the property raises the notification; changing elements of an array
            // obtained from the getter raises nothing here.
            set
            {
                _poly.Data = value;
                RaisePropertyChanged("Data");
            }
        }
   }

}
