/*
 * Forwards log messages to ezLogging only after Active(true). The flag is static and starts false,
 * so earlier messages are dropped.
 */
using System.Runtime.InteropServices;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLibCore
{
    public class CLILibLogger
    {
        private static bool m_Active = false;
        // ERR‚ðeventlog‚É‹L˜^‚·‚é‚©‚ÌƒtƒŠƒO‚Å‚·B
        public static void Active(
            [MarshalAs(UnmanagedType.U1)]   bool b
        )
        {
            CLILibLogger.m_Active = b;
        }

        // eventlog‚É‹L˜^‚·‚éB
        public static unsafe void Logging(
            char* message
        )
        {
            // The native string is copied before the flag is checked, so the pointer is read even
            // when logging is off.
            string log = new string(message);
            if (m_Active)
            {
                ezLogging.Logging(log);
            }
        }

        public static void Logging(
            string message
        )
        {
            if (m_Active)
            {
                ezLogging.Logging(message);
            }
        }
    }
}
