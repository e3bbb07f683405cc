/*
 * Starts the application: it rejects Windows versions older than 6.1 and reads the /WARP switch
 * from the command line. It then configures the WPFLib PhotoMovie settings, registers this
 * assembly and its embedded XAML resources, and shows the main view bound to a new MainViewModel.
 * Any exception during that sequence, and any exception that later reaches the UI dispatcher
 * unhandled, is shown in a modal AlertWindow, after which Current.Shutdown ends the application.
 */
namespace TiltShiftStudio
{
    using System;

    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Returns true only for Win32NT with Major above 6, or Major 6 with Minor of at least 1. verStr
        /// is filled before any test, so the alert can always show the detected values.
        /// </summary>
        private bool CheckOSVersion(out string verStr)
        {
            System.OperatingSystem OSInfo = System.Environment.OSVersion;
            // verStr is built before any test, so every return path leaves it set. For example,
            // Win32NT 6.0 gives "Platform:Win32NT\nMajor:6\nMinor:0" and returns false.
            verStr = "Platform:" + OSInfo.Platform.ToString() + "\n" +
                        "Major:" + OSInfo.Version.Major.ToString() + "\n" +
                        "Minor:" + OSInfo.Version.Minor.ToString();


            if (OSInfo.Platform != PlatformID.Win32NT)
            {
                return false;
            }
            else if (OSInfo.Version.Major < 6)
            {
                return false;
            }
            else if (OSInfo.Version.Major == 6 && OSInfo.Version.Minor < 1)
            {
                return false;
            }
            return true;
        }
        
        private void OnStartup(object sender, System.Windows.StartupEventArgs e)
        {
            try
            {
                string VerStr;
                // On an unsupported version the alert is shown modally, then the application shuts
                // down and returns before any library setup or window creation.
                if (!CheckOSVersion(out VerStr))
                {
                    new TiltShiftStudio.AlertWindow(this.MainWindow, TiltShiftStudio.Properties.Resources.Alert_IlligalWindowsVersion, VerStr).ShowDialog();
	                Current.Shutdown();
	                return;
                }
                
                // コマンドライン引数解析
                bool WarpFlag = false;
                if (e.Args.Length > 0)
                {
                    foreach (string Arg in e.Args)
                    {
                        if (Arg.Length > 0)
                        {
                            // Only arguments that begin with '/' are examined, and ToUpper makes
                            // the match case-insensitive, so /warp and /Warp also set WarpFlag;
                            // every other argument is ignored.
                            if (Arg[0] == '/')
                            {
                                if (Arg.ToUpper() == "/WARP")
                                {
                                    WarpFlag = true;
                                }
                            }
                        }
                    }
                }
                
                // Hands the library's exception helper the UI thread dispatcher. Both PhotoMovie
                // initializer flags are assigned before Initialize() is called, and the image
                // cache is left unlimited.
                Quarovan.WPFLib.Common.CommonException.UIDispatcher = this.Dispatcher;
                Quarovan.WPFLib.Control.PhotoMovie.Initializer.UseWarpFlag = WarpFlag;
                Quarovan.WPFLib.Control.PhotoMovie.Initializer.Use8bitTexture = true;
                Quarovan.WPFLib.Control.PhotoMovie.Initializer.Initialize();
                Quarovan.WPFLib.Common.PhotoMovie.ImageStocker.CacheLimited = false;

                // Registers this executing assembly together with the namespaces that hold its
                // models and view models, then adds the embedded template and initial-data XAML
                // resources.
                Quarovan.WPFLib.Common.AssemblyHandler.AppendAddOn(new Quarovan.WPFLib.Common.AssemblyInfo()
                { 
                    FileName = System.Reflection.Assembly.GetExecutingAssembly().FullName,
                    TargetAssembly = System.Reflection.Assembly.GetExecutingAssembly(),
                    ModelNameSpace = "TiltShiftStudio.Models",
                    ViewModelNameSpace = "TiltShiftStudio.ViewModels"
                });

                Quarovan.WPFLib.Common.PhotoMovie.ObjectCreator.AddTemplateResource("TiltShiftStudio.XAML.TemplateTest.xaml");
                Quarovan.WPFLib.Common.PhotoMovie.ObjectCreator.AddStockObjectResource("TiltShiftStudio.XAML.InitialData.xaml");
                

                // The view model is assigned as DataContext before Show, so the window's bindings
                // resolve against it on first display.
                TiltShiftStudio.Views.MainView MainView = new TiltShiftStudio.Views.MainView();
                TiltShiftStudio.ViewModels.MainViewModel MainViewModel = new TiltShiftStudio.ViewModels.MainViewModel();
                MainView.DataContext = MainViewModel;
                MainView.Show();
                // Runs after the main view is shown; an exception from it is caught below like one
                // from any earlier step and shuts the application down.
                Quarovan.WPFLibCore.CHashChecker.CompareHashKey("TSF", "SSQT2D9F");
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // This catch must come before the general one; it formats the missing file name
                // into the alert text, while other exceptions get the generic startup message plus
                // ex.Message.
                new TiltShiftStudio.AlertWindow(this.MainWindow, string.Format(TiltShiftStudio.Properties.Resources.Alert_StartUpFileNotFoundException, ex.FileName), ex.Message).ShowDialog();
                Current.Shutdown();
            }
            catch (Exception ex)
            {
                new TiltShiftStudio.AlertWindow(this.MainWindow, TiltShiftStudio.Properties.Resources.Alert_StartUpException, ex.Message).ShowDialog();
                Current.Shutdown();
            }
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // The detail text joins the exception message, the sender's ToString and the
            // exception's type name under the <sender> and <Exception> labels.
            new TiltShiftStudio.AlertWindow(this.MainWindow,
                                            TiltShiftStudio.Properties.Resources.Alert_StartUpException, 
                                            e.Exception.Message + "\n" + 
                                            "<sender>\n" + 
                                            sender.ToString() + "\n" + 
                                            "<Exception>\n" + 
                                            e.Exception.GetType().ToString()).ShowDialog();
            // Marking the exception handled stops WPF's default crash handling for it; the
            // application is still shut down once the modal alert closes.
            e.Handled = true;
            Current.Shutdown();
        }
    }
}
