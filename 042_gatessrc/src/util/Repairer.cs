using Vintagestory.API.Server;

namespace medievalexpansion.src.util
{
    /// <summary>Server-side singleton used by the repair kit; created at server start, dropped at shutdown.</summary>
    public class Repairer
    {
        public static Repairer Instance { get; private set; }

        public ICoreServerAPI Api { get; }

        private Repairer(ICoreServerAPI api)
        {
            Api = api;
        }

        public static Repairer Create(ICoreServerAPI api)
        {
            return Instance = new Repairer(api);
        }

        public static void Dispose()
        {
            Instance = null;
        }
    }
}
