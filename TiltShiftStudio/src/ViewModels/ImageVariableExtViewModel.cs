/*
 * Follows the audio pattern for image variables. Parse insists on an ImageVariableExt model and
 * keeps it for EndPosition, and the view model names SceneImageVariableExtViewModel as the view
 * model that refers to it.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using TiltShiftStudio.Models;

namespace TiltShiftStudio.ViewModels
{
    public class ImageVariableExtViewModel:ImageVariableViewModel
    {
        public ImageVariableExtViewModel(ContextHandlerViewModel handler): base(handler)
        {

        }

        private ImageVariableExt _imagevariableext;
        protected override void Parse(IBasicModelElement elm)
        {
            base.Parse(elm);
            // The cast comes after base.Parse; a failed cast leaves the field null and the throw
            // below stops the parse.
            _imagevariableext = elm as ImageVariableExt;
            //静的クラス の変換
            if(_imagevariableext == null)
            {
                throw new PhotoMovieException(BasicErrorCode.緊急停止, "(ImageVariableExt):" + elm.GetType().FullName, GetType());
            }

        }
        /// <summary>
        /// 終了位置
        /// </summary>
        public long EndPosition
        {
            get
            {
                return _imagevariableext.EndPosition;
            }
            set
            {
                // EndPosition lives only on the kept model; this view model holds no copy of its
                // own.
                _imagevariableext.EndPosition = value;

                OnPropertyChanged("EndPosition");
            }
        }

        public override string TargetModel
        {
            get { return "ImageVariableExt"; }
        }
        public override string RefferenceViewModel
        {
            get { return "SceneImageVariableExtViewModel"; }
        }
    }
}
