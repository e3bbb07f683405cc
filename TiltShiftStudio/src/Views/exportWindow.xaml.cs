/*
 * Export dialog that collects output settings into a MovieExportViewModel taken from DataContext.
 * The format buttons write Format, the resolution and quality combo boxes are copied when Export
 * is clicked, and a save-file dialog then picks the target path. DialogResult starts false and
 * becomes true only when that save dialog is confirmed, so the caller can tell a completed setup
 * from a cancelled one. WmvButton_Loaded sets the toggle buttons to match the format already held
 * in the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TiltShiftStudio.ViewModels;
using Quarovan.WPFLibCore;
 
namespace TiltShiftStudio.Views
{
    public partial class ExportWindow : Telerik.Windows.Controls.RadWindow
    {
        public ExportWindow()
        {
            InitializeComponent();
            // The default result is false; only a confirmed save dialog in ExportButton_Click
            // changes it, so closing the window any other way reports no export.
            this.DialogResult = false;
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // If DataContext is not a MovieExportViewModel, the whole settings block is skipped
            // and the window just closes with DialogResult false.
            MovieExportViewModel exportSetting = this.DataContext as MovieExportViewModel;
            
            if (exportSetting != null)
            {
                //品質の設定
                OutputResolutionInfo outputResolution = null;
                OutputVideoRateInfo   outputSpec = null;

                outputResolution = ResolutionCombobox.SelectedItem as OutputResolutionInfo;
                outputSpec = QualityCombobox.SelectedItem as OutputVideoRateInfo;

                // Both combo boxes need a selection of the expected item type. The chosen rate and
                // resolution are written to the view model even if the save dialog is cancelled
                // afterwards.
                if (outputResolution != null && outputSpec != null)
                {
                    exportSetting.VideoRate = outputSpec.rateType;
                    exportSetting.Resolution = outputResolution.resolutionType;
                }
                else
                {
                    Telerik.Windows.Controls.RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters()
                    {
                        Owner = this, Header = string.Format(TiltShiftStudio.Properties.Resources.Caption), Content = string.Format(TiltShiftStudio.Properties.Resources.Alert_ExportSettiong),Theme = new Telerik.Windows.Controls.Expression_DarkTheme()
                    });
                    // Returning here skips Close, so the window stays open and the user can
                    // complete the selection.
                    return;
                }

                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                // The movie format shares the mp4 extension and filter. A format outside these
                // branches leaves the dialog with no filter or default extension.
                if (exportSetting.Format == MovieFormat.wmv)
                {
                    saveFileDialog.DefaultExt = ".wmv";
                    saveFileDialog.Filter = "WMV|*.wmv";
                }
                else if (exportSetting.Format == MovieFormat.mp4 || exportSetting.Format == MovieFormat.movie)
                {
                    saveFileDialog.DefaultExt = ".mp4";
                    saveFileDialog.Filter = "MP4|*.mp4";
               }
                else if (exportSetting.Format == MovieFormat.avi)
                {
                    saveFileDialog.DefaultExt = ".avi";
                    saveFileDialog.Filter = "AVI|*.avi";
                }

                // The view model's current FileName seeds the dialog and is replaced only on
                // confirmation; for example, choosing out.mp4 stores that full path and sets
                // DialogResult true.
                saveFileDialog.FileName = exportSetting.FileName;

                if (saveFileDialog.ShowDialog() == true)
                {
                    exportSetting.FileName = saveFileDialog.FileName;
                    this.DialogResult = true;
                }
                 
            }
            // Close runs on both the confirmed and the cancelled save paths.
            this.Close();
        }

        private void WmvButton_Click(object sender, RoutedEventArgs e)
        {
            MovieExportViewModel exportSetting = this.DataContext as MovieExportViewModel;
            if (exportSetting != null) 
            {
                // The three format handlers only change Format and do nothing when DataContext is
                // not a MovieExportViewModel.
                exportSetting.Format = MovieFormat.wmv;
            }
        }

        private void Mp4Button_Click(object sender, RoutedEventArgs e)
        {
            MovieExportViewModel exportSetting = this.DataContext as MovieExportViewModel;
            if (exportSetting != null)
            {
                exportSetting.Format = MovieFormat.mp4;
            }
        }

        private void AviButton_Click(object sender, RoutedEventArgs e)
        {
             MovieExportViewModel exportSetting = this.DataContext as MovieExportViewModel;
            if (exportSetting != null) 
            {
                exportSetting.Format = MovieFormat.avi;
            }
        }

        private void WmvButton_Loaded(object sender, RoutedEventArgs e)
        {
            MovieExportViewModel exportSetting = this.DataContext as MovieExportViewModel;
            if (exportSetting != null)
            {
                // Checks the toggle that matches the stored Format. The movie format maps to
                // Mp4Button, as in the save dialog, and no branch here handles avi.
                if (exportSetting.Format == MovieFormat.wmv)
                {
                    WmvButton.IsChecked = true;
                }
                else if (exportSetting.Format == MovieFormat.mp4 || exportSetting.Format == MovieFormat.movie)
                {
                    Mp4Button.IsChecked = true;
                }
            }
        }

    }
}
