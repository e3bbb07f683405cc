/*
 * Gathers a static Direct2D wrapper and small holder classes that carry values to and from it. The
 * static class has a readiness check on a device-context creation pointer and two shorter
 * overloads that fill a trailing argument with null or IntPtr.Zero before forwarding. The other
 * classes only store what callers set: audio format numbers, extended-parameter descriptions with
 * optional sub-lists, native effect pointers bound through Attach, and initialization flags. No
 * holder checks or derives values, so callers must keep related fields consistent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Media;
using System.Diagnostics.CodeAnalysis;
using Quarovan.WPFLib;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLibCore
{
    public static partial class CD2DWrapper {
        /// <summary>
        /// Static, so this pointer and the module handle below are shared by every caller of the
        /// wrapper, not held per instance.
        /// </summary>
        private static unsafe char* s_pMyClass;
        
        private static unsafe HINSTANCE__* hD2D1Dll;

        /// <summary>
        /// U1 marshalling gives native callers a one-byte boolean instead of the default four-byte
        /// Win32 BOOL.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool IsPlatformUpdated()
        {
            // The result depends only on pD2D1CreateDeviceContext: true once it is non-null, false
            // while it is still null.
            return pD2D1CreateDeviceContext!=null ? true : false;
        }

        
        public static void DrawPathGeometry(
            IntPtr rendertarget,
            double posx, double posy,
            double strokeWidth,                     
            DesignMatrix4x4 matrix,
            CD2DResource path,
            CD2DResource facebrush, CD2DResource pathbrush
            )
        {
            // Forwards every argument unchanged with null as the final one, so callers without
            // that extra value can use this shorter signature.
            WPFLibCore.CD2DWrapper.DrawPathGeometry(rendertarget, posx, posy, strokeWidth, matrix, path, facebrush, pathbrush, null);
        }
        
        public static IntPtr RenderingVideoTexture(WPFLibCore.CD2DVideoHandle video, long time, [MarshalAs(UnmanagedType.U1)] bool seekmode, [MarshalAs(UnmanagedType.U1)] bool prerendermode)
        {
            // Same pattern with the final argument fixed to IntPtr.Zero; the returned pointer
            // comes straight from the fuller overload.
            return RenderingVideoTexture(video, time, seekmode, prerendermode, System.IntPtr.Zero);
        }
    }
    
    /// <summary>
    /// Fields are independent: changing Channels or BitsPerSample does not update BlockAlignment or
    /// AvgBytePerSec. Under the usual PCM relation, 2 channels of 16 bits give 2*16/8 = 4 bytes per
    /// block, and at 44100 samples per second 4*44100 = 176400 bytes per second, which the caller
    /// must set itself.
    /// </summary>
    public class WaveFormat {
        private uint m_Channels;            /// チャンネル数
        public uint Channels {
            get { return m_Channels; }
            set { m_Channels = value; }
        }

        private uint m_SamplesPerSec;       /// サンプリング周波数
        public uint SamplesPerSec {
            get { return m_SamplesPerSec; }
            set { m_SamplesPerSec = value; }
        }
        private uint m_BitsPerSample;       /// サンプリング精度
        public uint BitsPerSample {
            get { return m_BitsPerSample; }
            set { m_BitsPerSample = value; }
        }
        private uint m_BlockAlignment;      /// ブロック境界
        public uint BlockAlignment {
            get { return m_BlockAlignment; }
            set { m_BlockAlignment = value; }
        }
        private uint m_AvgBytePerSec;       /// 平均転送速度
        public uint AvgBytePerSec {
            get { return m_AvgBytePerSec; }
            set { m_AvgBytePerSec = value; }
        }
    }
    
    public class CSinkExtendParamListInfo {
        private string m_tag;              /// コンボボックスのInfoのリストのタグ
        public string Tag {
            get { return m_tag; }
            set { m_tag = value; }
        }
        private string m_info;             /// コンボボックスのInfoのリストの内容
        public string Info {
            get { return m_info; }
            set { m_info = value; }
        }
    }
    
    /// <summary>
    /// List stays null until assigned, so readers must handle a null array as well as an empty one;
    /// Type is not checked against whether a List is present.
    /// </summary>
    public class CSinkExtendParamInfo {
        private SinkExtendParamType m_type; /// 拡張パラメータの型
        public SinkExtendParamType Type {
            get { return m_type; }
            set { m_type = value; }
        }
        private string m_tag;              /// 拡張パラメータのInfo文字列内の文字の対
        public string Tag {
            get { return m_tag; }
            set { m_tag = value; }
        }
        private string m_info;             /// 拡張パラメータのInfo文字列
        public string Info {
            get { return m_info; }
            set { m_info = value; }
        }
        private CSinkExtendParamListInfo[] m_list;         /// (コンボボックスなどの場合)小リストの内容
        public CSinkExtendParamListInfo[] List {
            get { return m_list; }
            set { m_list = value; }
        }
    }
    
    /// <summary>
    /// Stores a raw native technique pointer without releasing or reference-counting it, so whoever
    /// owns the native object must keep it alive while this wrapper is used.
    /// </summary>
    public class CD3D10EffectTechnique {
        IntPtr m_pEffectTechnique;

        public CD3D10EffectTechnique() {
            m_pEffectTechnique = IntPtr.Zero;
        }
        public void Attach(IntPtr technique) {
            m_pEffectTechnique = technique;
        }
        /// <summary>
        /// Returns IntPtr.Zero until Attach is called; a later Attach silently replaces the earlier
        /// pointer.
        /// </summary>
        public IntPtr Technique {
            get {
                return m_pEffectTechnique;
            }
        }
    };
    
    public partial class CD3D10EffectResourceVar {
        /// <summary>
        /// Starts as IntPtr.Zero and is overwritten by each Attach without releasing the previous
        /// pointer; the same rule holds for the scalar, array, vector and matrix variable classes
        /// below.
        /// </summary>
        IntPtr m_pVar;
        /// <summary>
        /// Static, so one value is shared by all instances of this class rather than one per bound
        /// variable.
        /// </summary>
        private static unsafe char* s_pMyClass;

        public CD3D10EffectResourceVar() {
            m_pVar = IntPtr.Zero;
        }
        public void Attach(IntPtr pVar) {
            m_pVar = pVar;
        }
    };
    
    public partial class CD3D10EffectScalarVar {
        IntPtr m_pVar;
        private static unsafe char* s_pMyClass;

        public CD3D10EffectScalarVar() {
            m_pVar = IntPtr.Zero;
        }
        public void Attach(IntPtr pVar) {
            m_pVar = pVar;
        }
    };
    
    public partial class CD3D10EffectScalarArrayVar {
        IntPtr m_pVar;
        private static unsafe char* s_pMyClass;

        public CD3D10EffectScalarArrayVar() {
            m_pVar = IntPtr.Zero;
        }
        public void Attach(IntPtr pVar) {
            m_pVar = pVar;
        }
    };
    
    public partial class CD3D10EffectVectorVar {
        IntPtr m_pVar;
        private static unsafe char* s_pMyClass;

        public CD3D10EffectVectorVar() {
            m_pVar = IntPtr.Zero;
        }
        public void Attach(IntPtr pVar) {
            m_pVar = pVar;
        }
    };
    
    public partial class CD3D10EffectMatrixVar {
        IntPtr m_pVar;
        private static unsafe char* s_pMyClass;

        public CD3D10EffectMatrixVar() {
            m_pVar = IntPtr.Zero;
        }
        public void Attach(IntPtr pVar) {
            m_pVar = pVar;
        }
    };
    
    /// <summary>
    /// All flags start false and the device name empty; the setters are independent, so
    /// IsRunningWarp can be true while IsInitD3D10 is false unless callers keep them aligned.
    /// </summary>
    public class CDXDInfo {
        private bool m_bInitD3D10;
        private bool m_bRunningWarp;
        private bool m_bInitD2D;
        private bool m_bInitDWrite;
        private bool m_bInitMF;
        private string m_strD3D10Device;

        public CDXDInfo() {
            m_bInitD3D10 = false;
            m_bRunningWarp = false;
            m_bInitD2D = false;
            m_bInitDWrite = false;
            m_bInitMF = false;
            m_strD3D10Device = "";
        }

        public Boolean IsInitD3D10 { 
            get {
                return m_bInitD3D10;
            }
            set
            {
                m_bInitD3D10 = value;
            }
        }
        public Boolean IsRunningWarp { 
            get {
                return m_bRunningWarp;
            }
            set
            {
                m_bRunningWarp = value;
            }
        }
        public Boolean IsInitD2D { 
            get {
                return m_bInitD2D;
            }
            set
            {
                m_bInitD2D = value;
            }
        }
        public Boolean IsInitDWrite { 
            get {
                return m_bInitDWrite;
            }
            set
            {
                m_bInitDWrite = value;
            }
        }
        public Boolean IsInitMF { 
            get {
                return m_bInitMF;
            }
            set
            {
                m_bInitMF = value;
            }
        }
        /// <summary>
        /// Starts as an empty string rather than null, so readers need no null check unless a
        /// caller assigns null.
        /// </summary>
        public string D3D10Device { 
            get {
                return m_strD3D10Device;
            }
            set
            {
                m_strD3D10Device = value;
            }
        }
    };
}
