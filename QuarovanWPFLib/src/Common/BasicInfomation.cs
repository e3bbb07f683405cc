/*
 * Queries the native Direct3D wrapper for which DirectX components started and shows the result in
 * a modal box owned by the main window. Two private helpers turn each flag into a display label. A
 * separate check forwards the platform-update query to the Direct2D wrapper.
 */
using System;
using System.Windows;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Common
{
    public static class BasicInfomation
    {
        private static string CapsBoolChanger(bool b)
        {
            if ( !b )
                return "使用不可";
            return "使用可";
        }

        private static string UseBoolChanger(bool b)
        {
            if ( !b )
                return "未使用";
            return "使用中";
        }

        public static void ReportD3DInfo()
        {
            // The state is read once per call, so the dialog shows the state at the moment it is
            // opened.
            CDXDInfo info = CD3D10Wrapper.D3DInfo();

            string[] strs = new string[]{
                $"Direct3D10 : {CapsBoolChanger(info.IsInitD3D10)}",
                $"Direct3D10 Version : {info.D3D10Device}",
                $"WARP の使用 : {UseBoolChanger(info.IsRunningWarp)}",
                $"Direct2D : {CapsBoolChanger(info.IsInitD2D)}",
                $"DirectWrite : {CapsBoolChanger(info.IsInitDWrite)}",
                $"MediaFoundation : {CapsBoolChanger(info.IsInitMF)}"
            };

            string message = $"{strs[0]}\r\n{strs[1]}\r\n{strs[2]}\r\n{strs[3]}\r\n{strs[4]}\r\n{strs[5]}\r\n";

            MessageBox.Show( Application.Current.MainWindow, message, "DirectX の状態", MessageBoxButton.OK);
        }

        public static bool ISsPlatformUpdated()
        {
            return CD2DWrapper.IsPlatformUpdated(); 
        }
    }
}
