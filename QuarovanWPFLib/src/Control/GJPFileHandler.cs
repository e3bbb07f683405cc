/*
 * Keeps a process-wide list of absolute search folders and defines two plain data holders pairing
 * a file name with its identifying size and index values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Quarovan.WPFLib;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Control
{
    public static class GJPFileHandler
    {
        /// <summary>
        /// Static and private with no removal, so folders stay for the life of the process.
        /// </summary>
        static List<string> _searchfolders = new List<string>();
        /// <summary>
        /// Relative paths are made absolute against the current directory before the duplicate
        /// check; the comparison is case-sensitive.
        /// </summary>
        public static void AppendFolder(string folder)
        {
            if (!System.IO.Path.IsPathRooted(folder))
            {
                folder = System.IO.Path.GetFullPath(folder);
            }
            if (!_searchfolders.Contains(folder))
            {
                _searchfolders.Add(folder);
            }
        }
    }
    public class FileUniqueInfo
    {
        public string TargetFile { get; set; }
        public long FileSize { get; set; }
        public long FileIndexHigh { get; set; }
        public long FileIndexLow { get; set; }
    }
    public class GJPInfo
    {
        public string GJPFileName { get; set; }
        public FileUniqueInfo FileInfo { get; set; }
    }
}
