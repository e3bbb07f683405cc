/*
 * Identifies a file by full path, index and size, and compares two such descriptions field by
 * field.
 */
using System.Runtime.InteropServices;

namespace Quarovan.WPFLibCore
{
    #region FileInfo
    public class FileInfo
    {
        private ulong _fileindex;
        private ulong _filesize;
        private string _fullpath;
        public FileInfo(string fullpath, ulong index, ulong size)
        {
            this._fullpath = fullpath;
            this._fileindex = index;
            this._filesize = size;
            return;
        }
        /// <summary>
        /// Sets index 0 and size ulong.MaxValue. IsSame against this instance succeeds only when
        /// the other has the same path and exactly these two values.
        /// </summary>
        public FileInfo(string fullpath)
        {
            this._fullpath = fullpath;
            this._fileindex = 0uL;
            this._filesize = ulong.MaxValue;
            return;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Attach()
        {
            // Always returns false and changes no state.
            return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsSame(FileInfo info)
        {
            // Uses string ==, which is ordinal and case-sensitive, so "C:\A" and "c:\a" differ. A
            // null info throws NullReferenceException here.
            if (this._fullpath != info._fullpath)
            {
                return false;
            }
            if (this._fileindex != info._fileindex)
            {
                return false;
            }
            if (this._filesize != info._filesize)
            {
                return false;
            }
            return true;
        }
        public string FullPath
        {
            get
            {
                return this._fullpath;
            }
        }
        public ulong FileIndex
        {
            get
            {
                return this._fileindex;
            }
        }
        public ulong FileSize
        {
            get
            {
                return this._filesize;
            }
        }
    }
    #endregion
}
