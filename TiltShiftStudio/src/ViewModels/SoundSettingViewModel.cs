/*
 * Backs the sound settings dialog on top of the extended audio view model. SetTargetValue copies
 * the main view model's audio source, length, trim range and fades into separate edit properties;
 * the dialog changes those, and WriteBack copies them back and recomputes when the fade-out
 * animation starts. SetInitialValue instead copies from another instance of this dialog view
 * model.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using TiltShiftStudio.Models;

namespace TiltShiftStudio.ViewModels
{
    /// <summary>
    /// AUDIO の ViewModel　です。
    /// </summary>
    public class SoundSettingViewModel : AudioExtViewModel
    {
        public SoundSettingViewModel(ContextHandlerViewModel handler):base(handler)
        {
        }

        /// <summary>
        /// A null source leaves every value unchanged. It copies BeginPosition and EndPosition, not
        /// the EditBeginPosition and EditEndPosition pair that SetTargetValue and WriteBack use.
        /// </summary>
        public void SetInitialValue(SoundSettingViewModel src)
        {
            if(src != null)
            {  
                Source = src.Source;
                BeginPosition = src.BeginPosition;
                EndPosition = src.EndPosition;
                FadeInDuration = src.FadeInDuration;
                FadeOutDuration = src.FadeOutDuration;
            }
        }

        /// <summary>
        /// ダイアログ画面表示前の処理を行います。
        /// </summary>
        /// <param name="vm"></param>
        public void SetTargetValue(MainViewModel vm)
        {   
            Source = vm.Audio.Source;
            SourceDuration = vm.Audio.SourceDuration;
            Duration = SourceDuration;
            // The trim range goes into the edit properties, so the audio model's own positions
            // stay untouched until WriteBack.
            EditBeginPosition = vm.Audio.BeginPosition;
            EditEndPosition = vm.Audio.EndPosition;
            FadeInDuration = vm.AudioFadeInDuration;
            FadeOutDuration = vm.AudioFadeOutDuration;
        }

        /// <summary>
        /// ダイアログ画面Ok時の設定を行います。
        /// </summary>
        /// <param name="vm"></param>
        public void WriteBack(MainViewModel vm)
        {
            //元に戻す
            vm.Audio.Source = Source;
            vm.Audio.SourceDuration = SourceDuration;
            vm.Audio.BeginPosition = EditBeginPosition;
            vm.Audio.EndPosition = EditEndPosition;
            vm.AudioFadeInDuration = FadeInDuration;
            vm.AudioFadeOutDuration = FadeOutDuration;
            // Must run after the assignments above, since it reads the values just written.
            // Example: end 300,000,000 ticks, begin 50,000,000 and fade-out 30,000,000 give a
            // begin time of 220,000,000, so begin time plus fade length equals the trimmed length;
            // a fade longer than the clip gives a negative begin time.
            vm.AudioFadeOutAnimation.BeginTime = new AnimationTimeParameter(vm.Audio.EndPosition - vm.Audio.BeginPosition - vm.AudioFadeOutDuration);
        }

        /// <summary>
        /// ソースファイル 　
        /// </summary>
        [Saved(typeof(Base64Converter))]
        public string SourceFile
        {
            get
            {
                return Source;
            }
            set
            {
                Source = value;
            }
        }
        /// <summary>
        /// 開始位置
        /// </summary>
        private long _editbeginposition;
        /// <summary>
        /// Edited start of the trimmed range, kept apart from the base BeginPosition while the
        /// dialog is open.
        /// </summary>
        [Saved(typeof(LongConverter))]
        public long EditBeginPosition
        {
            get
            {
                return _editbeginposition;
            }
            set
            {
                _editbeginposition = value;
                OnPropertyChanged("EditBeginPosition");
            }
        }	
        /// <summary>
        /// 終了位置
        /// </summary>
        private long _editendposition;
        [Saved(typeof(LongConverter))]
        public long EditEndPosition
        {
            get
            {
                return _editendposition;
            }
            set
            {
                _editendposition = value;
                OnPropertyChanged("EditEndPosition");
            }
        }
        /// <summary>
        /// フェードイン値
        /// </summary>
        private long _fadeinduration;
        /// <summary>
        /// Fade lengths are held in this class's own fields and written to the main view model's
        /// audio fade values on WriteBack.
        /// </summary>
        [Saved(typeof(LongConverter))]
        public long FadeInDuration
        {
            get
            {
                return _fadeinduration;
            }
            set
            {
                _fadeinduration = value;
                OnPropertyChanged("FadeInDuration");
            }
        }

        /// <summary>
        /// フェードアウト値
        /// </summary>
        private long _fadeoutduration;
        [Saved(typeof(LongConverter))]
        public long FadeOutDuration
        {
            get
            {
                return _fadeoutduration;
            }
            set
            {
                _fadeoutduration = value;
                OnPropertyChanged("FadeOutDuration");
            }
        }

        /// <summary>
        /// 再生中フラグ
        /// </summary>
        private bool _isplaying;

        /// <summary>
        /// Playback flag for binding; nothing in this class reads or sets it.
        /// </summary>
        public bool IsPlaying
        {
            get 
            {
                return _isplaying;
            }
            set
            {
                _isplaying = value;
                OnPropertyChanged("IsPlaying");
            }
        }

    }
}
