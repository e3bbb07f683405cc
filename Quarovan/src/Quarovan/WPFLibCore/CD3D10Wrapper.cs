/*
 * Passes configuration, counters and status queries from managed callers to the native engine.
 * Each setter hands one flag to one export, each counter getter asks for one counter kind, and
 * D3DInfo gathers several engine status flags plus the device name into one CDXDInfo. Native text
 * comes back as char pointers and is copied into managed strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Quarovan.MFCommon;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLibCore
{
    /// <summary>
    /// Static facade over the native engine exports; the members forward to DLL, except
    /// CalcD3DSquarePoly, which is managed, and none keeps state of its own.
    /// </summary>
    public static partial class CD3D10Wrapper
    {
        private static unsafe char* s_pMyClass;

        public static void ReleaseDirectDevice()
        {
            DLL.CXRelease();
        }

        public static CDXDInfo D3DInfo()
        {
            CDXDInfo info = new CDXDInfo();
            unsafe
            {
                DLL.CXInfoString();
                info.IsInitD3D10 = DLL.CXIsInitD3D10();
                info.IsRunningWarp = DLL.CXIsRunningWarp();
                info.IsInitD2D = DLL.CXIsInitD2D();
                info.IsInitDWrite = DLL.CXIsInitDWrite();
                info.IsInitMF = DLL.CXIsInitMF();
                // new string(char*) copies characters up to the first null, so the CDXDInfo keeps
                // its own copy of the device name rather than a pointer into native memory.
                info.D3D10Device = new string(DLL.CXGetDeviceName());
                return info;
            }
        }

        public static void SetQualityMode([MarshalAs(UnmanagedType.U1)] bool value)
        {
            DLL.CXDQualityMode(value);
        }

        public static void SetForceWarp([MarshalAs(UnmanagedType.U1)] bool value)
        {
            DLL.CXDForceWarp(value);
        }

        public static void SetUse8bitTexture([MarshalAs(UnmanagedType.U1)] bool value)
        {
            DLL.CXUse8BitMode(value);
        }

        public static void SetFastMode([MarshalAs(UnmanagedType.U1)] bool value)
        {
            DLL.CXUseFastMode(value);
        }

        public static int GetCounterFlush()
        {
            // The three counter getters call the same export and differ only in the COUNTERTYPE
            // value they pass.
            return DLL.CXGetCounter(CDirectXHandler.COUNTERTYPE.COUNTERTYPE_FLUSH);
        }

        public static int GetCounterShader()
        {
            return DLL.CXGetCounter(CDirectXHandler.COUNTERTYPE.COUNTERTYPE_SHADER);
        }

        public static int GetCounterWait()
        {
            return DLL.CXGetCounter(CDirectXHandler.COUNTERTYPE.COUNTERTYPE_WAIT);
        }

        public static void InitD3D9(IntPtr hwnd) {
        }

        public static unsafe string GetStartLog()
        {
            // The start log is copied the same way as the device name, stopping at the first null
            // character.
            return new string(DLL.CXGetStartLog());
        }

        /// <summary>
        /// Puts the four corners of rc into dest and transforms them by matrix.
        /// </summary>
        public static void CalcD3DSquarePoly(Rect rc, CD3DSquarePoly dest, DesignMatrix4x4 matrix)
        {
            // The corners must be set first so that the transform works on rc's points rather than
            // on whatever dest held before.
            PolyCalculator.SetPolyRect(dest, rc);
            PolyCalculator.Mul(dest, matrix);
        }
    }

}
