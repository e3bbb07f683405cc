/*
 * Describes one audio encoding format. Channel count, sample rate, bit depth and bitrate are
 * read-only, and Index is the only value with a setter.
 */
using System;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLibCore
{
    #region CAudioEncodeElement
    public class CAudioEncodeElement
    {
        public uint Channels
        {
            get { return this.m_Channels; }
        }

        public uint SamplesPerSec
        {
            get { return this.m_Samples; }
        }

        public uint BitsPerSample
        {
            get { return this.m_Bits; }
        }

        public uint Bitrate
        {
            get { return this.m_Bitrate; }
        }

        public uint Index
        {
            get { return this.m_Index; }
            set { this.m_Index = value; }
        }

        /// <summary>
        /// Only Index is set here, to 0, and the format fields keep their default of zero.
        /// </summary>
        public CAudioEncodeElement()
        {
            this.m_Index = 0;
        }
        private uint m_Channels;
        private uint m_Samples;
        private uint m_Bits;
        private uint m_Bitrate;
        private uint m_Index;
        private unsafe static char* s_pMyClass;
    }
    #endregion
}
