// Stand-in for the host's ManagedLogging library: the logger that the provider calls,
// writing one formatted line per call to standard error.
using System;

namespace ManagedLogging
{
    public class EvEventLogger
    {
        private static readonly EvEventLogger _instance = new EvEventLogger();

        public static EvEventLogger Instance { get { return _instance; } }

        public void DebugLvl(int level, String functionName, String format)
        {
            Console.Error.WriteLine("[{0}] {1}: {2}", level, functionName, format);
        }

        public void DebugLvl(int level, String functionName, String format, Object[] args)
        {
            DebugLvl(level, functionName, String.Format(format, args));
        }
    }
}
