/*
 * Code-behind for the main window that passes UI events to the MainViewModel held in DataContext,
 * mostly by running one of its commands with a null parameter. On Loaded it restores the saved
 * window placement, gives the view model the preview area and resources, calls Initialize, and
 * then hands the view model to SaveDataStorage.SetInitial. Closing asks the view model to cancel
 * any export first; if that call returns false, the close is cancelled and the placement is not
 * saved. After the window has closed, the preview area is disposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Interactivity;
using Microsoft.Win32;
using Quarovan.WPFLib;
using Telerik.Windows.Controls;
using Quarovan.WPFLib.ViewModels;
using TiltShiftStudio.ViewModels;
using TiltShiftStudio.Properties;

using Quarovan.WPFLib.Control;
			
namespace TiltShiftStudio.Views
{
    /// <summary>
    /// MainView.xaml の相互作用ロジック
    /// </summary>
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();

            // Setup that depends on the view model waits for Loaded, so the constructor only wires
            // the two lifecycle handlers.
            this.Loaded += new RoutedEventHandler(OnMainViewLoaded);
            Closed += OnMainViewClosed;

        }

        #region Loading/Closing
        private void OnMainViewLoaded(object sender, RoutedEventArgs e)
        {
            // Placement is restored before any view model work; WindowPositionHandler decides when
            // stored values are ignored.
            WindowPositionHandler.Load(this);
            MainViewModel mv = this.DataContext as MainViewModel;
            // FileOutElement and the resources are set before Initialize runs, and SetInitial
            // receives the view model only after it is initialized.
            mv.FileOutElement = PreviewGridUC.PreviewArea;
            mv.AttachResource(TiltShiftStudio.Properties.Resources.MainViewResource);
            mv.Initialize();
            SaveDataStorage.SetInitial(mv);
        }

        private void OnMainViewClosed(object sender, EventArgs e)
        {
            // The preview area is released only in Closed, which runs after Closing has let the
            // close go ahead.
            if (PreviewGridUC.PreviewArea != null)
            {
                PreviewGridUC.PreviewArea.Dispose();
            }
        }
        #endregion

        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MainViewModel avm = this.DataContext as MainViewModel;
            if (avm != null)
            {
                // A false result from ExportCancel sets Cancel, so the window stays open.
                if (!avm.ExportCancel())
                {
                    e.Cancel = true;
                }
            }

            // Placement is written only when the close is not cancelled, so a refused close leaves
            // the stored values as they were.
            if (!e.Cancel)
            {
                WindowPositionHandler.Save(this);
            }
        }

        private void Numeric_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Numeric fields switch the input method off when they get focus, so keystrokes go in
            // directly and not through IME composition.
            System.Windows.Input.InputMethod.Current.ImeState = System.Windows.Input.InputMethodState.Off;
        }

        private void window_Drop(object sender, DragEventArgs e)
        {
            MainViewModel avm = this.DataContext as MainViewModel;
            if (avm != null)
            {
                // The command runs with a null parameter, so the drop arguments can reach it only
                // through DropArgs, which must be set first.
                avm.DropArgs = e;
                avm.DropSourceFileCommand.Execute(null);
            }
        }

        private void MediaButton_Checked(object sender, RoutedEventArgs e)
        {
            MainViewModel avm = this.DataContext as MainViewModel;
            if (avm != null)
            {
                // The toggle's Checked and Unchecked states map to the play and pause commands.
                avm.MediaPlayCommand.Execute(null);
            }
        }

        private void MediaButton_Unchecked(object sender, RoutedEventArgs e)
        {
            MainViewModel avm = this.DataContext as MainViewModel;
            if (avm != null)
            {
                avm.MediaPauseCommand.Execute(null);
            }
        }

        private void FocusSlider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            MainViewModel avm = this.DataContext as MainViewModel;
            if (avm != null)
            {
                // Drag start and drag end of the focus slider go to separate commands, so the view
                // model can tell a drag from a single value change.
                avm.FocusSliderDragStartedCommand.Execute(null);
            }
        }

        private void FocusSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            MainViewModel avm = this.DataContext as MainViewModel;
            if (avm != null)
            {
                avm.FocusSliderDragCompletedCommand.Execute(null);
            }
        }

        /// <summary>
        /// The button's Tag holds the address to open.
        /// </summary>
        private void LinkButton_Click(object sender, RoutedEventArgs e)
        {
            // A Tag that is not a string becomes null and nothing is opened; otherwise
            // Process.Start hands the string to the shell.
            string url = ((FrameworkElement)sender).Tag as string;
            if (string.IsNullOrEmpty(url) == false)
            {
                System.Diagnostics.Process.Start(url);
            }
        }

        private void PichUpDown_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            MainViewModel avm = this.DataContext as MainViewModel;
            if (avm != null)
            {
                // Any change of the up-down value stops playback through DoStop.
                avm.DoStop();
            }
        }

    }
}
