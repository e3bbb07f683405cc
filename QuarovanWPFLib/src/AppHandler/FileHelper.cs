using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Xml.XPath;
using System.IO;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.AppHandler;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace Quarovan.WPFLib.AppHandler
{
	public static class FileHelper
	{
        /// <summary>
        /// Returns true when the file is absent, or when it can be created over. When it exists,
        /// it is opened for writing without truncation, so the old content is kept.
        /// </summary>
        public static bool CanOverwrite(string path)
        {
            FileStream fs = null;
            try
            {
                if (false == File.Exists(path))
                    return true;
                fs = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.None, 256, FileOptions.Asynchronous);
                return true;
            }
            catch(Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }
            finally
            {
                if (null != fs)
                    fs.Dispose();
            }
            return false;

        }
	}
}
