using System;

namespace FenbeRex.SAInfrastructure.UnmanagedInterface
{
    /// <summary>
    /// The agent's log. Each call writes one line, with the time, the level and the message, to
    /// standard error.
    /// </summary>
    public static class Log4cplus
    {
        public static void DEBUG_LogMessage(string message)
        {
            LogMessage("DEBUG", message);
        }

        public static void INFO_LogMessage(string message)
        {
            LogMessage("INFO", message);
        }

        public static void WARN_LogMessage(string message)
        {
            LogMessage("WARN", message);
        }

        public static void ERROR_LogMessage(string message)
        {
            LogMessage("ERROR", message);
        }

        private static void LogMessage(string level, string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message);
        }
    }
}
