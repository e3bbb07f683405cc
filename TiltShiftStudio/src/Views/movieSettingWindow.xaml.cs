/*
 * Preview and trim dialog for a source movie: a MediaClock built from MovieSettingViewModel.Source
 * drives PreviewMediaElement, and its time is mirrored into MovieTimelineControl as ticks.
 * MediaButton toggles playback. Every stepping, seeking and clip-setting button first pauses the
 * clock and unchecks that button, because timeline drags are applied only while the clock is
 * paused. The clip range is held in the timeline control's RangeBeginPosition and
 * RangeEndPosition, in ticks. The frame-step buttons derive a frame length in milliseconds from
 * SourceFramerate. The clock is created on load or on first play, and the controls do nothing
 * while it is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using TiltShiftStudio.ViewModels;

namespace TiltShiftStudio.Views
{
    public partial class MovieSettingWindow : Telerik.Windows.Controls.RadWindow, IDisposable
    {
        public MovieSettingWindow()
        {
            InitializeComponent();
        }

        ~MovieSettingWindow()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// ユーザーが使用しているすべてのリソースを解放します。
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // ファイナライザのキューからこのオブジェクトを削除して、 GC.SuppressFinalize ファイナライザが 2 回目にオブジェクトを呼び出すされないことを確認します。
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// このクラスが使用するリソースを解放します。
        /// </summary>
        /// <param name="disposing">アンマネージリソースとマネージリソースの両方をクリーンアップする場合は、true を渡します。ファイナライザから呼び出される場合は、false を渡します。</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        private void MovieSetting_Loaded(object sender, RoutedEventArgs e)
        {
            // The clock is created only once. Begin followed by Pause leaves it active but paused
            // at time zero, so IsPaused is true, which ProgressChanged requires before it will
            // seek.
            if ((PreviewMediaElement.Clock == null) && (CreateMediaElementClock() == true))
            {
                PreviewMediaElement.Clock.Controller.Begin();
                PreviewMediaElement.Clock.Controller.Pause();   //いきなり開始は邪魔なので、明示的に止める
            }            
        }

        /// <summary>
        /// Returns false when the DataContext is not a MovieSettingViewModel, a clock already
        /// exists, or Source is empty or not an absolute path (no source, no clock).
        /// </summary>
        bool CreateMediaElementClock()
        {
           MovieSettingViewModel settingView = this.DataContext as MovieSettingViewModel;
           
           if (settingView == null)
           {
               return false;
           }
           
            Uri uri;
            // A null, relative or malformed Source leaves uri null, which takes the false branch
            // without building a clock.
            Uri.TryCreate(settingView.Source, UriKind.Absolute, out uri);
            if ((PreviewMediaElement.Clock == null) && (uri != null))
            {
                // Assigning Clock places the MediaElement under the timeline's control; the two
                // handlers keep the timeline control and the play button in step with it.
                PreviewMediaElement.Clock = new MediaTimeline(uri).CreateClock();
                if (PreviewMediaElement.Clock == null) 
                {
                    return false;
                }
                PreviewMediaElement.Clock.Completed += new EventHandler(Clock_Completed);
                PreviewMediaElement.Clock.CurrentTimeInvalidated += new EventHandler(Clock_TimeInvalidated);
                return true;
            }
            else
            {
                return false;
            }
        }


        private void Clock_TimeInvalidated(object sender, EventArgs e)
        {
            // Converts the clock time to the timeline control's tick unit: 1.5 s is 1500 ms ×
            // 10,000 = 15,000,000 ticks.
            MovieTimelineControl.CurrentPosition = (long)(PreviewMediaElement.Clock.CurrentTime.Value.TotalMilliseconds * TimeSpan.TicksPerMillisecond);
        }

        private void Clock_Completed(object sender, EventArgs e)
        {
            // Unchecking the play button at the end of the media returns it to its stopped
            // appearance.
            if (MediaButton.IsChecked == true)
            {
                MediaButton.IsChecked = false;
            }
        }

        private void MediaButton_Checked(object sender, RoutedEventArgs e)
        {
            // With no clock yet, one is created and begun, so playback starts from the beginning.
            // If creation fails, the button stays checked and nothing plays.
            if (PreviewMediaElement.Clock == null)
            {
                if (CreateMediaElementClock() == true)
                {
                    PreviewMediaElement.Clock.Controller.Begin();
                }
                return;
            }

            // A paused clock resumes from where it stopped; otherwise Begin restarts it from time
            // zero.
            if (PreviewMediaElement.Clock.IsPaused == true)
            {
                PreviewMediaElement.Clock.Controller.Resume();
            }
            else
            {
                PreviewMediaElement.Clock.Controller.Begin();
            }
        }

        private void MediaButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (PreviewMediaElement.Clock != null)
            {
                PreviewMediaElement.Clock.Controller.Pause();
            }
        }

        private void MovieTimelineControl_ThumbDragStart(object sender, RoutedEventArgs e)
        {
            if (PreviewMediaElement.Clock != null)
            {
                // Pausing at drag start lets ProgressChanged apply the dragged position, since it
                // seeks only a paused clock.
                PreviewMediaElement.Clock.Controller.Pause();
                MediaButton.IsChecked = false;
            }
        }

        private void MovieTimelineControl_ProgressChanged(object sender, RoutedEventArgs e)
        {
            MediaElementProgressUserControl senderControl = sender as MediaElementProgressUserControl;
            if (senderControl != null)
            {
                if (PreviewMediaElement.Clock != null)
                {
                    // While the clock runs, position changes are ignored, so only a paused clock
                    // follows the timeline. Ticks become whole milliseconds, for example
                    // 25,000,000 / 10,000 = 2500 ms; the int cast drops any fraction.
                    if (PreviewMediaElement.Clock.IsPaused == true)
                    {
                        TimeSpan position = new TimeSpan(0, 0, 0, 0, (int)((double)senderControl.CurrentPosition / TimeSpan.TicksPerMillisecond));
                        PreviewMediaElement.Clock.Controller.Seek(position, System.Windows.Media.Animation.TimeSeekOrigin.BeginTime);
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }

        private void PrevFrameButton_Click(object sender, RoutedEventArgs e)
        {
            MovieSettingViewModel settingViewModel = this.DataContext as MovieSettingViewModel;
            
            if (PreviewMediaElement.Clock != null && settingViewModel != null)
            {
                PreviewMediaElement.Clock.Controller.Pause();
                MediaButton.IsChecked = false;
                // Frame length in whole milliseconds: at 30 fps, 1000 / 30 = 33.3, which truncates
                // to 33; at 25 fps it is 40.
                int SourceFramerate = (int)(1000D / (double)settingViewModel.SourceFramerate);//ソースフレーム計算（何ミリ秒あるか？）
                try
                {
                    TimeSpan currentTime = PreviewMediaElement.Clock.CurrentTime.Value;
                    // Inside the first frame the seek goes to zero instead of to a negative time;
                    // for example, at 20 ms with 33 ms frames it lands on 0.
                    if( currentTime.TotalMilliseconds < SourceFramerate)
                     {
                         PreviewMediaElement.Clock.Controller.Seek(new TimeSpan(0),TimeSeekOrigin.BeginTime);
                     }
                    else 
                    {
                        TimeSpan newTimeSpan = currentTime.Subtract(new TimeSpan(0, 0, 0, 0, SourceFramerate));//かなりごりごり計算しているので、一つでも時間TimeSpanの持つ時間の表現できる範囲外だと落ちるかも
                        PreviewMediaElement.Clock.Controller.Seek(newTimeSpan, System.Windows.Media.Animation.TimeSeekOrigin.BeginTime);
                    }
                }
                catch(System.InvalidOperationException error)
                {
                    Console.WriteLine(error.Message);
                }
                catch (OverflowException ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        private void NextFrameButton_Click(object sender, RoutedEventArgs e)
        {
            MovieSettingViewModel settingViewModel = this.DataContext as MovieSettingViewModel;
            if (PreviewMediaElement.Clock != null && settingViewModel != null)
            {

                PreviewMediaElement.Clock.Controller.Pause();
                MediaButton.IsChecked = false;
                
                int SourceFramerate = (int)(1000D / (double)settingViewModel.SourceFramerate);//ソースフレーム計算（何ミリ秒あるか？）

                
                try
                {
                    TimeSpan currentTime = PreviewMediaElement.Clock.CurrentTime.Value;
                    // Steps forward by one frame length with no clamp at the media's end; for
                    // example, 1000 ms + 33 ms seeks to 1033 ms.
                    TimeSpan newTimeSpan = currentTime.Add(new TimeSpan(0, 0, 0, 0, SourceFramerate));
                    PreviewMediaElement.Clock.Controller.Seek(newTimeSpan, System.Windows.Media.Animation.TimeSeekOrigin.BeginTime);

                }
                catch (System.InvalidOperationException error)
                {
                    Console.WriteLine(error.Message);
                }
                catch (OverflowException ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        private void SetClipStartButton_Click(object sender, RoutedEventArgs e)
        {
            if (PreviewMediaElement.Clock != null)
            {
                PreviewMediaElement.Clock.Controller.Pause();
                MediaButton.IsChecked = false;
                TimeSpan currentTimeSpan = PreviewMediaElement.Clock.CurrentTime.Value;

                long currentTime = currentTimeSpan.Ticks;

                // Begin moves only to a time strictly before the current end, so begin stays below
                // end. For example, with the end at 5 s, a current time of 6 s leaves the range
                // unchanged.
                if (currentTime < MovieTimelineControl.RangeEndPosition)
                {
                    MovieTimelineControl.RangeBeginPosition = currentTime;
                }
            }
        }

        private void SetClipEndButton_Click(object sender, RoutedEventArgs e)
        {
            if (PreviewMediaElement.Clock != null)
            {
                PreviewMediaElement.Clock.Controller.Pause();
                MediaButton.IsChecked = false;
                
                TimeSpan currentTimeSpan = PreviewMediaElement.Clock.CurrentTime.Value;

                long currentTime = currentTimeSpan.Ticks;

                // Mirror of the start check: the end moves only to a time strictly after the
                // begin.
                if (currentTime > MovieTimelineControl.RangeBeginPosition)
                {
                    MovieTimelineControl.RangeEndPosition = currentTime;
                }

            }
        }

        private void ToClipStartButton_Click(object sender, RoutedEventArgs e)
        {
            if (PreviewMediaElement.Clock != null)
            {

                PreviewMediaElement.Clock.Controller.Pause();
                MediaButton.IsChecked = false;
                // Converts the range begin from ticks to whole milliseconds before seeking, the
                // same conversion ProgressChanged uses.
                TimeSpan position = new TimeSpan(0, 0, 0, 0, (int)((double)MovieTimelineControl.RangeBeginPosition / TimeSpan.TicksPerMillisecond));
                PreviewMediaElement.Clock.Controller.Seek(position, System.Windows.Media.Animation.TimeSeekOrigin.BeginTime);

            }
        }

        private void ToClipEndButton_Click(object sender, RoutedEventArgs e)
        {
            if (PreviewMediaElement.Clock != null)
            {
                PreviewMediaElement.Clock.Controller.Pause();
                MediaButton.IsChecked = false;
                TimeSpan position = new TimeSpan(0, 0, 0, 0, (int)((double)MovieTimelineControl.RangeEndPosition / TimeSpan.TicksPerMillisecond));
                PreviewMediaElement.Clock.Controller.Seek(position, System.Windows.Media.Animation.TimeSeekOrigin.BeginTime);
                
            }
        }

        private void CueingButton_Click(object sender, RoutedEventArgs e)
        {
            if (PreviewMediaElement.Clock != null)
            {
                PreviewMediaElement.Clock.Controller.Pause();
                MediaButton.IsChecked = false;
                // Cueing returns to time zero, paused, without touching the clip range.
                TimeSpan position = new TimeSpan(0, 0, 0, 0, 0);
                PreviewMediaElement.Clock.Controller.Seek(position, System.Windows.Media.Animation.TimeSeekOrigin.BeginTime);
                
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Of the handlers in this window, only OK sets DialogResult to true.
            this.DialogResult = true;
            this.Close();
        }

        //UI BindingかOneWayで数字にフォーカスが行くとき、IMEをオフできなかった
        void Numeric_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Turns the current thread's input method off when the sender gets keyboard focus, so
            // digits are entered without IME composition.
            InputMethod.Current.ImeState = InputMethodState.Off;
        }
    }
}
