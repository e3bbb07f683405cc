// Stand-in for the native engine (Direct3D10 / Direct2D / DirectWrite / Media Foundation DLL):
// its exports, handles and the native halves of the 002 wrapper classes. Nothing is drawn,
// encoded or played; only what callers read back is kept.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using Quarovan.WPFLib.Common;

namespace Quarovan.MFCommon
{
    public class CDirectXHandler
    {
        public enum COUNTERTYPE
        {
            COUNTERTYPE_FLUSH,
            COUNTERTYPE_SHADER,
            COUNTERTYPE_WAIT,
        }
    }
}

namespace Quarovan.WPFLibCore
{
    /// <summary>
    /// Native module handle type; only named by an unused field.
    /// </summary>
    internal struct HINSTANCE__
    {
    }

    /// <summary>
    /// Engine exports. No device is made, so every Is* reports false and the counters stay 0.
    /// </summary>
    internal static unsafe class DLL
    {
        private static readonly IntPtr s_empty = Marshal.StringToHGlobalUni(string.Empty);

        internal static void CXRelease() { }
        internal static char* CXInfoString() { return (char*)s_empty; }
        internal static char* CXGetDeviceName() { return (char*)s_empty; }
        internal static char* CXGetStartLog() { return (char*)s_empty; }
        internal static bool CXIsInitD3D10() { return false; }
        internal static bool CXIsRunningWarp() { return false; }
        internal static bool CXIsInitD2D() { return false; }
        internal static bool CXIsInitDWrite() { return false; }
        internal static bool CXIsInitMF() { return false; }
        internal static void CXDQualityMode(bool value) { }
        internal static void CXDForceWarp(bool value) { }
        internal static void CXUse8BitMode(bool value) { }
        internal static void CXUseFastMode(bool value) { }
        internal static int CXGetCounter(Quarovan.MFCommon.CDirectXHandler.COUNTERTYPE type) { return 0; }
    }

    /// <summary>
    /// Native handles: a handle is a number that maps to what the engine would know of it, and
    /// lives until its last reference is released.
    /// </summary>
    internal static class NativeHandles
    {
        private class Entry
        {
            internal object Value;
            internal int Count;
        }
        private static readonly Dictionary<IntPtr, Entry> s_entries = new Dictionary<IntPtr, Entry>();
        private static long s_next;

        internal static IntPtr Add(object value)
        {
            lock (s_entries)
            {
                IntPtr handle = new IntPtr(++s_next);
                s_entries[handle] = new Entry { Value = value, Count = 1 };
                return handle;
            }
        }

        internal static object Get(IntPtr handle)
        {
            lock (s_entries)
            {
                Entry entry;
                return s_entries.TryGetValue(handle, out entry) ? entry.Value : null;
            }
        }

        internal static void AddRef(IntPtr handle)
        {
            lock (s_entries)
            {
                Entry entry;
                if (s_entries.TryGetValue(handle, out entry)) entry.Count++;
            }
        }

        internal static void Release(IntPtr handle)
        {
            lock (s_entries)
            {
                Entry entry;
                if (s_entries.TryGetValue(handle, out entry) && --entry.Count == 0) s_entries.Remove(handle);
            }
        }
    }

    public static partial class CD2DWrapper
    {
        /// <summary>
        /// The newer Direct2D entry point is never found, so IsPlatformUpdated is false.
        /// </summary>
        private static unsafe void* pD2D1CreateDeviceContext;

        public static void DrawPathGeometry(
            IntPtr rendertarget,
            double posx, double posy,
            double strokeWidth,
            DesignMatrix4x4 matrix,
            CD2DResource path,
            CD2DResource facebrush, CD2DResource pathbrush,
            CD2DPenStyle penstyle)
        {
        }

        /// <summary>
        /// No frame is decoded, so no texture is returned.
        /// </summary>
        public static IntPtr RenderingVideoTexture(CD2DVideoHandle video, long time, bool seekmode, bool prerendermode, IntPtr shared)
        {
            return IntPtr.Zero;
        }
    }

    public static partial class CD3D10Wrapper
    {
        public static void InitializeDirectDevice() { }

        public static void DoHLSLRender(CD3D10EffectTechnique technique, uint pass, DesignTexture target, Rect src, CD3DSquarePoly poly, bool alpha) { }

        public static void DoLightHLSLRender(CD3D10EffectTechnique technique, uint pass, DesignTexture target, Rect src, CD3DSquarePoly poly, bool alpha) { }

        public static void CopyTexture(DesignTexture dest, DesignTexture src) { }

        public static void CopyTexture(DesignTexture1D dest, DesignTexture1D src) { }

        public static void CopyTextureSimple(DesignTexture dest, DesignTexture src) { }

        public static void WaitGPU() { }

        public static void ForceWaitGPU() { }
    }

    public partial class CHashChecker
    {
        /// <summary>
        /// The licence check was native. This stand-in never reports a match.
        /// </summary>
        public static int CompareHashKey(string path, string key)
        {
            return -1;
        }
    }
}
