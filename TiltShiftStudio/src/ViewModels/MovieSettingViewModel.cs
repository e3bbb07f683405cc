/*
 * Holds the editable settings for a video source while a dialog is open. SetTargetValue loads a
 * 320×240 sample canvas and copies the source, its metadata, trim positions and fade lengths out
 * of the main view model; the dialog edits them here, and WriteBack copies the source, trim
 * positions and fades back. Format, frame rate and size can't be set from outside, since their
 * setters are private. BeginPosition depends on SourceFramerate, so the frame rate must be in
 * place before a begin position is set.
 */
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using System;
using Quarovan.WPFLib.Common;

namespace TiltShiftStudio.ViewModels
{
    /// <summary>
    /// 画像のタイムラインViewModelです。
    /// </summary>
    public class MovieSettingViewModel : ContextHandlerViewModel
    {
        public MovieSettingViewModel()
        {
            // Subscribes the instance's own change handler; that handler has no body, so no
            // property change triggers anything extra here.
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ChangedMyPropertyHandler);
        }    

        /// <summary>
        /// ダイアログ画面表示前の処理を行います。
        /// </summary>
        /// <param name="vm"></param>
        public void SetTargetValue(MainViewModel vm)
        {
            CanvasWidth = 320;
            CanvasHeight = 240;
            // Values are copied only if the attached resource provides a view model named Canvas
            // of type CanvasViewModel; otherwise the dialog keeps its defaults.
            AttachResource("TiltShiftStudio.XAML.MovieSample.xaml");
            if (GetViewModel("Canvas") is CanvasViewModel)
            {
                Source = vm.ImageVariable.Source;
                SourceDuration = vm.ImageVariable.SourceDuration;
                // Duration starts equal to the whole source length.
                Duration = SourceDuration;

                // These four are assigned to the fields, not the properties, so no change
                // notification is raised for them.
                _sourceFormat = vm.ImageVariable.SourceFormat;
                _sourceFramerate = vm.ImageVariable.SourceFramerate;
                _sourceWidth = vm.ImageVariable.SourceWidth;
                _sourceHeight = vm.ImageVariable.SourceHeight;
                // Must follow the frame-rate copy above: the BeginPosition setter snaps to frame
                // boundaries using SourceFramerate.
                BeginPosition = vm.ImageVariable.BeginPosition;
                EndPosition = vm.ImageVariable.EndPosition;

                FadeInDuration = vm.ImageFadeInDuration;
                FadeOutDuration = vm.ImageFadeOutDuration;

            }

        }

        /// <summary>
        /// ダイアログ画面Ok時の設定を行います。
        /// </summary>
        /// <param name="vm"></param>
        public void WriteBack(MainViewModel vm)
        {
            // Only the source, trim positions and fades go back; SourceDuration and the metadata
            // are not written to the main view model.
            vm.ImageVariable.Source = Source;
            vm.ImageVariable.BeginPosition = BeginPosition;
            vm.ImageVariable.EndPosition = EndPosition;

            vm.ImageFadeInDuration = FadeInDuration;
            vm.ImageFadeOutDuration = FadeOutDuration;
        }

        /// <summary>
        /// ソースファイル 　
        /// </summary>
        [Saved(typeof(Base64Converter))]
        public string SourceFile
        {
            get
            {
                return this.Source;
            }
            set
            {
                this.Source = value;
            }
        }

        /// <summary>
        /// 開始位置   
        /// </summary>
        private long _beginPosition;

        [Saved(typeof(LongConverter))]
        public long BeginPosition
        {
            set
            {
                // A frame rate of zero would make the frame arithmetic below divide by zero, so
                // the value is stored unchanged.
                if(SourceFramerate == 0)
                {
                    _beginPosition = value;
                }
                else
                {
                    // Rounds down to the start of a frame. At 10 fps, 10,500,000 ticks is 1.05 s,
                    // times 10 is 10.5 frames, floored to 10, back to 1.0 s, so 10,000,000 ticks
                    // are stored. Negative values floor away from zero.
                    long val = (long)(Math.Floor((double)value / TimeSpan.TicksPerSecond * SourceFramerate) / SourceFramerate * TimeSpan.TicksPerSecond);
                    _beginPosition = val;
                }

                OnPropertyChanged("BeginPosition");
            }
            get
            {
                return _beginPosition;
            }
        }

        /// <summary>
        /// 終了位置
        /// </summary>
        private long _endposition;
        [Saved(typeof(LongConverter))]
        public long EndPosition
        {
            set
            {
                // Unlike BeginPosition, no frame snapping or range check is applied here.
                _endposition = value;
                OnPropertyChanged("EndPosition");
            }
            get
            {
                return _endposition;
            }
        }

        /// <summary>
        /// フェードイン値
        /// </summary>
        private long _fadeinduration;
        [Saved(typeof(LongConverter))]
        public long FadeInDuration
        {
            set
            {
                _fadeinduration = value;
                OnPropertyChanged("FadeInDuration");
            }
            get
            {
                return _fadeinduration;
            }
        }

        /// <summary>
        /// フェードアウト値
        /// </summary>
        private long _fadeoutduration;
        [Saved(typeof(LongConverter))]
        public long FadeOutDuration
        {
            set
            {
                _fadeoutduration = value;
                OnPropertyChanged("FadeOutDuration");
            }
            get
            {
                return _fadeoutduration;
            }
        }

        /// <summary>
        /// ソースの長さ
        /// </summary>
        private long _sourceDuration;

        /// <summary>
        /// Total length of the source, copied in by SetTargetValue; unlike the trim values it
        /// carries no Saved attribute.
        /// </summary>
        public long SourceDuration
        {
            set
            {
                _sourceDuration = value;
                OnPropertyChanged("SourceDuration");
            }
            get
            {
                return _sourceDuration;
            }
        }

        /// <summary>
        /// ソースファイル
        /// </summary>
        private string _source = null;

        public string Source
        {
            set
            {
                _source = value;
                OnPropertyChanged("Source");
            }
            get
            {
                return _source;
            }
        }

        /// <summary>
        /// ソースファイルフォーマット
        /// </summary>
        private string _sourceFormat;
        /// <summary>
        /// ソースファイルフォーマット
        /// </summary>
        public string SourceFormat
        {
            private set
            {
                _sourceFormat = value;
                OnPropertyChanged("SourceFormat");
            }
            get
            {
                return _sourceFormat;
            }
        }


        /// <summary>
        /// ソースファイルフレームレート
        /// </summary>
        private double _sourceFramerate;
        /// <summary>
        /// ソースファイルフレームレート
        /// </summary>
        public double SourceFramerate
        {
            private set
            {
                _sourceFramerate = value;
                OnPropertyChanged("SourceFramerate");
            }
            get
            {
                return _sourceFramerate;
            }
        }
        /// <summary>
        /// ソースファイル幅
        /// </summary>
        private double _sourceWidth;

        public double SourceWidth
        {
            private set
            {
                _sourceWidth = value;
                OnPropertyChanged("SourceWidth");
            }
            get
            {
                return _sourceWidth;
            }
        }

        /// <summary>
        /// ソースファイル高さ
        /// </summary>
        private double _sourceHeight;

        public double SourceHeight
        {
            private set
            {
                _sourceHeight = value;
                OnPropertyChanged("SourceHeight");
            }
            get
            {
                return _sourceHeight;
            }
        }

        /// <summary>
        /// Receives every PropertyChanged raised by this instance; it has no body, so it has no
        /// effect.
        /// </summary>
        private void ChangedMyPropertyHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }
    }
}
