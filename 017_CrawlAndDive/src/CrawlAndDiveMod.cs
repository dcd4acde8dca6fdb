/*
 * Mod entry point. On the client it builds Animations, then Crawl on top of them, then Dive on top
 * of both, and wires the crawl-toggle and dive-tap keybinds to them. On the server it loads the
 * config file and registers networking. A client tick listener keeps calling
 * PlayerDims.EnsureCollisionBoxData until IsEnsured reports true.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace CrawlAndDive
{
    public class CrawlAndDiveMod : ModSystem
    {
        private ICoreClientAPI capi;

        private Animations animations;
        private Crawl crawl;
        private Dive dive;
        private Keybind keybind;

        /// <summary>
        /// Dimension ids handed to PlayerDims.Activate and Deactivate, Crawl by Crawl and Dive by
        /// Dive.
        /// </summary>
        public enum DimensionIDs
        {
            Crawl = 1,
            Dive = 2
        }

        public override bool IsSingleplayerAvailable() => true;
        public override bool AllowClientSideMods() => true;

        public override double ExecuteOrder() => 0.2;

        public override void StartClientSide(ICoreClientAPI api)
        {
            capi = api;

            if (!PlayerDims.IsEnsured)
            PlayerDims.EnsureCollisionBoxData(api);

            animations = new Animations(capi);          // constructor only takes ICoreClientAPI

            crawl = new Crawl(capi, animations);        // (ICoreClientAPI, Animations)

            dive = new Dive(capi, animations, crawl);   // (ICoreClientAPI, Animations, Crawl)

            keybind = new Keybind(capi);
            keybind.Register();

            // Wire keybinds
            keybind.OnCrawlToggle = () => crawl?.Toggle();
            keybind.OnDiveTap     = () => dive?.Start();

            Networking.RegisterClient(capi, crawl);

            // Interval 0 runs the check every tick; each run waits until the player's watched
            // attributes exist.
            capi.Event.RegisterGameTickListener((float dt) =>
            {
                if (capi?.World?.Player?.Entity?.WatchedAttributes == null) return;
                if (!PlayerDims.IsEnsured) PlayerDims.EnsureCollisionBoxData(capi);
            }, 0);
        }

        public override void StartServerSide(Vintagestory.API.Server.ICoreServerAPI sapi)
        {
            CADServerConfig.LoadOrCreate(sapi);
            Networking.RegisterServer(sapi);
        }

        public override void Dispose()
        {
            // Torn down in reverse order of construction, with Dive before the Crawl it calls
            // into.
            dive?.Dispose();
            crawl?.Dispose();
            keybind?.Dispose();
        }
    }
}
