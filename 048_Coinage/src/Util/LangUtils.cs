/*
 * Looks up translations under the coinage domain, passing along any format arguments.
 */
using Vintagestory.API.Config;

namespace Coinage.Util
{
    static class LangUtils
    {
        public static string Get(string langKey, params object[] args)
        {
            return Lang.Get($"{Constants.ModDomain}:{langKey}", args);
        }
    }
}
