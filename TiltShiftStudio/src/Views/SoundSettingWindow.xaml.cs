/*
 * Dialog for choosing, previewing and clearing a sound file for the SoundSettingViewModel held in
 * DataContext. The window owns a ContextHandlerViewModel, whose MyStatus is the playback state,
 * and an AudioControler that Loaded initializes against it. The play toggle switches MyStatus
 * between Stop and Preview. A PropertyChanged listener, together with the end-of-preview handler,
 * keeps the view model's IsPlaying equal to "status is Preview". A chosen file is validated on a
 * clone, and only a valid result is copied to the real view model. Dispose releases the
 * controller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLib.Control.PhotoMovie;
using System.ComponentModel;
using Telerik.Windows.Controls;

using TiltShiftStudio.ViewModels;

namespace TiltShiftStudio.Views
{
    /// <summary>
    /// SoundSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SoundSettingWindow : RadWindow, IDisposable
    {
        /// <summary>
        /// Playback handler; the buttons drive playback by setting its MyStatus, and its Duration
        /// must follow the source duration.
        /// </summary>
        private ContextHandlerViewModel _playHandlerViewModel = new ContextHandlerViewModel();
        /// <summary>
        /// Created with the window, initialized in Loaded and released by Dispose(true).
        /// </summary>
        private AudioControler _audiocontroler = new AudioControler();

        public ContextHandlerViewModel PlayHandlerViewModel
        {
            get
            {
                return _playHandlerViewModel;
            }
            private set
            {
                _playHandlerViewModel = value;
            }
        }

        public AudioControler AudioControler
        {
            get
            {
                return _audiocontroler;
            }
            private set
            {
                _audiocontroler = value;
            }

        }

        public SoundSettingWindow()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(SoundSettingWindow_Loaded);
        }

        ~SoundSettingWindow()
        {
            // Dispose(false) releases nothing, because the controller is disposed only on the
            // disposing path.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            // After an explicit Dispose the finalizer is suppressed, so cleanup does not run a
            // second time.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_audiocontroler != null)
                {
                    _audiocontroler.Dispose();
                    // Clearing the field makes a second Dispose call skip the controller.
                    _audiocontroler = null;
                }
            }
        }

        private void SoundSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {

            SoundSettingViewModel avm = this.DataContext as SoundSettingViewModel;
            // If DataContext is not a SoundSettingViewModel, none of the playback setup happens.
            if (avm != null)
            {
                _playHandlerViewModel.AudioElements.Add(avm);
                _playHandlerViewModel.OnEndPreview += PlayEndPreview;
                // The preview length is taken from the source duration before the controller is
                // initialized with the handler.
                _playHandlerViewModel.Duration = avm.SourceDuration;
                _audiocontroler.Initialize(_playHandlerViewModel);
                _audiocontroler.TriggerSelf();
                // After TriggerSelf, the time is reset to 0 and the status to Stop, so the dialog
                // opens stopped with IsPlaying false.
                _playHandlerViewModel.TriggerTime = 0;
                _playHandlerViewModel.MyStatus = PlayStatus.Stop;
                avm.IsPlaying = false;

                // The listener is attached last, so the Stop set above does not pass through it.
                _playHandlerViewModel.PropertyChanged += ChangedMyPropertyHandler;
            }
        }

        private void MediaButton_Checked(object sender, RoutedEventArgs e)
        {
            // Only the Stop status moves to Preview, so checking during any other status changes
            // nothing.
            if (PlayHandlerViewModel.MyStatus == PlayStatus.Stop)
            {
                PlayHandlerViewModel.MyStatus = PlayStatus.Preview;
                SoundSettingViewModel avm = this.DataContext as SoundSettingViewModel;
                if (avm != null)
                {
                    avm.IsPlaying = true;
                }
            }
        }

        private void MediaButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking stops any status other than Stop; an already stopped handler is left
            // alone.
            if (PlayHandlerViewModel.MyStatus != PlayStatus.Stop)
            {
                PlayHandlerViewModel.MyStatus = PlayStatus.Stop;
                SoundSettingViewModel avm = this.DataContext as SoundSettingViewModel;
                if (avm != null)
                {
                    avm.IsPlaying = false;
                }
            }
        }

        private void PlayEndPreview(object sender, EventArgs args)
        {
            if (PlayHandlerViewModel != null)
            {
                // When the handler reports the end of a preview, the status returns to Stop and
                // IsPlaying is cleared.
                PlayHandlerViewModel.MyStatus = PlayStatus.Stop;
                SoundSettingViewModel avm = this.DataContext as SoundSettingViewModel;
                if (avm != null)
                {
                    avm.IsPlaying = false;
                }
            }

        }
        private void SourceButton_Click(object sender, RoutedEventArgs e)
        {
            if (PlayHandlerViewModel != null)
            {
                // Playback is stopped before the file dialog opens, even if the dialog is then
                // cancelled.
                PlayHandlerViewModel.MyStatus = PlayStatus.Stop;
                SoundSettingViewModel avm = this.DataContext as SoundSettingViewModel;
                if (avm != null)
                {
                    avm.IsPlaying = false;
                }
            }
            // ファイルを開くダイアログの作成
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // A single filter entry whose description repeats its own patterns.
            openFileDialog.Filter = "*.wma;*.mp3;*.wmv;*.mp4;*.m4a|*.wma;*.mp3;*.wmv;*.mp4;*.m4a";


            // ダイアログを表示する
            if (openFileDialog.ShowDialog() == true)
            {
                SoundSettingViewModel avm = this.DataContext as SoundSettingViewModel;

                if (avm == null) return;

                // Validation runs on a clone, so a rejected file leaves the view model untouched;
                // a clone of any other type ends the method silently.
                AudioExtViewModel avmext = avm.Clone() as AudioExtViewModel;
                if (avmext == null) return;

                AudioValidator av = new AudioValidator();

                avmext.Source = openFileDialog.FileName;
                // The validator is initialized only after the clone's Source holds the chosen
                // path.
                av.Initialize(avmext);
                try
                {
                    if (av.IsValid())
                    {
                        // On success, a clone SourceDuration of 120 gives EditBeginPosition 0,
                        // Duration 120, EditEndPosition 120 and a handler Duration of 120.
                        avm.Source = avmext.Source;
                        avm.EditBeginPosition = 0;
                        avm.SourceDuration = avmext.SourceDuration;
                        avm.Duration = avmext.SourceDuration;
                        avm.EditEndPosition = avmext.SourceDuration;

                        if (PlayHandlerViewModel != null)
                        {
                            PlayHandlerViewModel.Duration = avmext.SourceDuration;
                        }
                    }
                    else
                    {
                        // The alert appends the rejected file path to the error header.
                        new AlertWindow(Application.Current.MainWindow
                            , TiltShiftStudio.Properties.Resources.Alert_IlligalSoundFile
                            , TiltShiftStudio.Properties.Resources.Header_Error + avmext.Source).Show();
                    }
                }
                catch(Quarovan.WPFLib.Common.CommonException exception)
                {
                    // Only CommonException is caught here, and its full text is shown in the
                    // alert.
                    new AlertWindow(Application.Current.MainWindow
                            , TiltShiftStudio.Properties.Resources.Alert_IlligalSoundFile
                            , exception.ToString()).Show();

                }
             }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Marks the dialog as accepted before closing it.
            this.DialogResult = true;
            this.Close();
        }

        private void ChangedMyPropertyHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only MyStatus changes matter here.
            if (e.PropertyName != "MyStatus") return;

            SoundSettingViewModel avm = this.DataContext as SoundSettingViewModel;
            if (avm == null) return;

            // IsPlaying is written only when it differs from "status is Preview", which also
            // covers status changes that come from the controller.
            if (PlayHandlerViewModel.MyStatus == PlayStatus.Preview
                && !avm.IsPlaying)
            {
                avm.IsPlaying = true;
            }
            else if (PlayHandlerViewModel.MyStatus != PlayStatus.Preview
                && avm.IsPlaying)
            {
                avm.IsPlaying = false;
            }
        }

        private void CueingButton_Click(object sender, RoutedEventArgs e)
        {
            // Cueing moves the trigger time back to 0 before stopping.
            PlayHandlerViewModel.TriggerTime = 0;
            PlayHandlerViewModel.DoStop();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SoundSettingViewModel avm = this.DataContext as SoundSettingViewModel;
            if (avm == null) return;
            // Clearing resets the source to empty and all positions and durations to 0, including
            // the handler's Duration.
            avm.Source = "";
            avm.EditBeginPosition = 0;
            avm.SourceDuration = 0;
            avm.Duration = 0;
            avm.EditEndPosition = 0;

            if (PlayHandlerViewModel != null)
            {
                PlayHandlerViewModel.Duration = 0;
            }
        }
        private void Numeric_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Numeric fields turn the input method off on focus, as in the main window.
            System.Windows.Input.InputMethod.Current.ImeState = System.Windows.Input.InputMethodState.Off;
        }
   }
}
