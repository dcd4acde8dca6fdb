/*
 * Sends messages to the logger of a stored core API, which LoggerSetApi must supply first; until
 * then every Log call does nothing, because each one uses a null-conditional on that API.
 */
using Vintagestory.API.Common;

namespace FenveZo.src.Utils
{
    /// <summary>
    /// Simple singleton class that was used for logging
    /// </summary>
    internal class RSLogger
    {
        private static RSLogger instance = null;
        private static readonly object padlock = new object();

        /// <summary>
        /// LogSpam only forwards messages while this flag is true, and it starts false.
        /// </summary>
        private static bool sShowSpam = false;

        private ICoreAPI mCoreApi;

        private RSLogger() { }

        /// <summary>
        /// Create or retrieve the global logger class
        /// </summary>
        public static RSLogger Instance {
            get
            {
                if (instance == null)
                {
                    // Made on first access, so LoggerSetApi and every Log call share this one
                    // instance and its stored API.
                    instance = new RSLogger();
                }
                return instance;
            }
        }

        public static void LoggerSetApi(ICoreAPI coreAPI)
        {
            Instance.mCoreApi = coreAPI;
        }

        public static void LogError(string message)
        {
            // The message goes in as an argument to a "{0}" template, so any braces in it are
            // printed as they are rather than read as format placeholders.
            Instance.mCoreApi?.Logger.Error("{0}", message);
        }

        public static void LogWarning(string message)
        {
            Instance.mCoreApi?.Logger.Warning("{0}", message);
        }

        public static void LogEvent(string message)
        {
            Instance.mCoreApi?.Logger.Event("{0}", message);
        }

        public static void LogSpam(string message)
        {
            if (sShowSpam) Instance.mCoreApi?.Logger.VerboseDebug("{0}", message);
        }
    }
}
