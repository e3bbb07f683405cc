/*
 * Wraps a SingleLineFormatter model element for the view layer. All its bindable settings come
 * from TextFomratterViewModelBase, and this class adds only type checking in Parse, a pass-through
 * size calculation and its fixed target names.
 */
using System.Xaml;
using System.Windows;
using System.Windows.Media.Animation;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class SingleLineFormatterViewModel : TextFomratterViewModelBase
    {
        private SingleLineFormatter _singlelineformatter;

        public SingleLineFormatterViewModel(ContextHandlerViewModel handler) : base(handler)
        {
        }

        /// <summary>
        /// Validates before calling the base. A null element and an element of the wrong type are
        /// both rejected with a PhotoMovieException, so the base parse only ever sees a
        /// SingleLineFormatter.
        /// </summary>
        protected override void Parse(DesignBaseElement elm)
        {
            if (elm == null)
            {
                throw new PhotoMovieException(BasicErrorCode.ArgumentError, "elm", this.GetType());
            }

            _singlelineformatter = elm as SingleLineFormatter;
            if (_singlelineformatter == null)
            {
                throw new PhotoMovieException(BasicErrorCode.DowncastFailure, "(SingleLineFormatter):" + elm.GetType().FullName, this.GetType());
            }

            base.Parse(elm);
        }

        /// <summary>
        /// Returns sz unchanged; the second overload also ignores the canvas size.
        /// </summary>
        public override Size CalcSize (Size sz)
        {
            return sz;
        }

        public override Size CalcSize (Size sz, Size canvassize)
        {
            return sz;
        }

        public override string TargetControl
        {
            get { return "TextSingleLineFormatControl"; }
        }

        public override string TargetModel
        {
            get { return "SingleLineFormatter"; }
        }
    }
}
