/*
 * Writes timestamped lines to a UTF-8 file through a StreamWriter opened by Initialize. Whether
 * the writer exists is the logging state, so before Initialize or after Close, Logging and Close
 * return without doing anything. Logging and Close check IsLogging inside the LogBase.MyLock
 * block, so the check and the write or close happen under that lock.
 */
using System;
using System.Text;
using System.IO;

namespace Quarovan.WPFLib.Common
{
    public class FileLogger : LogBase
    {
        private StreamWriter? _mywriter = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_mywriter != null)
                {
                    _mywriter.Dispose();
                    _mywriter = null;
                }
            }
            base.Dispose(disposing);
        }

        public void Initialize(string filename)
        {
            // append is false, so an existing file of that name is overwritten.
            _mywriter = new StreamWriter(filename, false, Encoding.UTF8);
        }

        public override void Logging(string message)
        {
            lock (LogBase.MyLock)
            {
                if (!IsLogging) {
                    return;
                }
                // Each line is prefixed with the local time, e.g. "14:05:09 / message", and
                // flushed at once so the file stays current.
                _mywriter!.Write(DateTime.Now.ToString("HH:mm:ss") + " / ");
                _mywriter.WriteLine(message);
                _mywriter.Flush();
            }
        }

        public override void Close()
        {
            lock (LogBase.MyLock)
            {
                if (!IsLogging) {
                    return;
                }
                _mywriter!.Close();
                _mywriter.Dispose();
                _mywriter = null;
            }
        }

        public override bool IsLogging
        {
            get
            {
                lock (MyLock)
                {
                    return _mywriter != null ? true : false;
                }
            }
        }
    }
}
