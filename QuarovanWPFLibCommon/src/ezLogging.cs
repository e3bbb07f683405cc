/*
 * Keeps one static FileLogger: Initialize creates a new one on the given file, Logging does
 * nothing without a logger, and Close closes the logger and clears the reference.
 */
namespace Quarovan.WPFLib.Common
{
    using WPFLib.Common;

    static public class ezLogging
    {
        static private FileLogger? _mylogger = null;

        static public void Initialize(string filename)
        {
            _mylogger = new FileLogger();
            _mylogger.Initialize(filename);
        }

        static public void Logging(string message)
        {
            if (_mylogger != null)
            {
                _mylogger.Logging(message);
            }
        }

        static public void Close()
        {
            if (_mylogger != null)
            {
                _mylogger.Close();
                _mylogger = null;
            }
        }
    }
}
