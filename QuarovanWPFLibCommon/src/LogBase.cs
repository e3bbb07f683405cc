/*
 * Base for log writers: subclasses supply Logging, Close and IsLogging, and all of them share one
 * static lock object. Dispose runs the virtual Dispose(true), empty here, then suppresses
 * finalization.
 */
using System;

namespace Quarovan.WPFLib.Common
{
    /// <summary>
    /// ログ出力の基底
    /// </summary>
    public abstract class LogBase : IDisposable
    {
        protected static object MyLock = new object();

        public abstract void Logging(string message);
        public abstract void Close();
        public abstract bool IsLogging { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
