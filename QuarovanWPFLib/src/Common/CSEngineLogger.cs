/*
 * Gates engine logging behind a static switch that starts off, so messages are dropped until
 * Active(true) is called.
 */
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Common
{
    public static class CSEngineLogger
    {
        private static bool _active = false;
        public static void Active( bool val ) { _active = val; }

        public static void Logging( string message )
        {
            if( _active )
                ezLogging.Logging( message );
        }
    }
}
