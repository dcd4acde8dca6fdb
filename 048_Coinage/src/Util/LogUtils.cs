/*
 * Prefixes log messages with the domain, as "[coinage] message".
 */
namespace Coinage.Util
{
    class LogUtils
    {
        public static string GetLogMessage(string message)
        {
            return $"[{Constants.ModDomain}] {message}";
        }
    }
}
