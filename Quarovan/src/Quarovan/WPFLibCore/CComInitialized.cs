/*
 * Wraps the ole32 calls that bring the calling thread into COM and take it out again.
 */
using System;
using System.Runtime.InteropServices;

namespace Quarovan.WPFLibCore
{
    #region CComInitialized
    public class CComInitialized
    {
        [DllImport("ole32.dll")]
        private static extern int CoInitializeEx(IntPtr reserved, uint coInit);

        [DllImport("ole32.dll", EntryPoint = "CoUninitialize")]
        private static extern void NativeCoUninitialize();

        public static void CoIntilizeMultiThread()
        {
            // 0 is COINIT_MULTITHREADED, which places the thread in the multithreaded apartment;
            // the returned HRESULT is discarded.
            CoInitializeEx(IntPtr.Zero, 0u);
        }

        public static void CoUninitialize()
        {
            // COM expects one such call for each successful CoInitializeEx on the same thread.
            NativeCoUninitialize();
        }
    }
    #endregion
}
