/*
 * Wraps an AudioExt model for view binding. Parse requires the element to be an AudioExt and keeps
 * it, and EndPosition reads and writes that kept model directly, raising a change notification on
 * each set.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using TiltShiftStudio.Models;

namespace TiltShiftStudio.ViewModels
{
    public class AudioExtViewModel : AudioViewModel
    {          
        public AudioExtViewModel(ContextHandlerViewModel handler)
            : base(handler)
        {
        }

        /// <summary>
        /// モデルを拡張モデルに変換
        /// </summary>
        /// <param name="elm"></param>
        private AudioExt _audioext;
        /// <summary>
        /// The base parse runs first, so the base view model has already processed the element by
        /// the time a wrong type is detected and the exception below is thrown.
        /// </summary>
        protected override void Parse(Audio elm)
        {
            base.Parse(elm);
            _audioext = elm as AudioExt;
            //静的クラス の変換
            if (_audioext == null)
            {
                throw new PhotoMovieException(BasicErrorCode.緊急停止, "(AudioExt):" + elm.GetType().FullName, GetType());
            }

        }
        /// <summary>
        /// 終了位置
        /// </summary>
        public long EndPosition
        {
            get
            {
                return _audioext.EndPosition;
            }
            set
            {
                _audioext.EndPosition = value;

                // Raised after the model is updated, so bound views read the new value.
                OnPropertyChanged("EndPosition");
            }
        }
        public override string TargetModel
        {
            get
            {
                return "AudioExt";
            }
        }
    }
}
