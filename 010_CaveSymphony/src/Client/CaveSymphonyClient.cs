using System;
using System.Collections.Generic;
using System.Linq;
using CaveSymphony.Network;
using CaveSymphony.Systems;             // namespace for all the systems you extracted
using CaveSymphony.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace CaveSymphony.Client
{
    /// <summary>
    /// Client entry point. It registers the quake network channel straight away and creates the
    /// effect systems only once the level is finalized.
    /// </summary>
    public class CaveSymphonyClient : ModSystem
    {
        ICoreClientAPI api = null!;

        // references to your systems so you can dispose or reference them later
        CaveSystem                 caveSystem;
        CaveDripSystem             dripSystem;
        EarthQuakeSystem           earthquakeSystem;
        RockSlideSystem            rockSlideSystem;
        BatSystem                  batSystem;
        RatSystem                  ratSystem;

        // Hold references to each preloaded sound
        readonly List<ILoadedSound> preloadedSounds = new();

        // Tick intervals in milliseconds to avoid magic numbers
        private const int TickIntervalMs    = 500;
        private const int EnvTickIntervalMs = 2000;

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            this.api = api;
            api.Logger.Notification("[CaveSymphony] CaveSymphonyClient.StartClientSide entered");

            // ─── register the "cavesymphony-quake" channel up‐front ────
            var quakeChannel = api.Network
                                 .RegisterChannel("cavesymphony-quake")
                                 .RegisterMessageType<QuakeEventPacket>()               
                                 .SetMessageHandler<QuakeEventPacket>(_ =>
                                 {
                                     // Runs for each QuakeEventPacket from the server. The
                                     // null-conditional means packets that arrive before the
                                     // systems exist are dropped.
                                     EarthQuakeSystem.Instance?.TriggerQuakeFromNetwork();
                                 });
            api.Logger.Notification($"[CaveSymphony] Directly registered channel: {quakeChannel.ChannelName}");
            // ──────────────────────────────────────────────────────────────────

            // Also attempt to create via our QuakeChannel wrapper (for logging in actual handlers)
            QuakeChannel.GetOrCreate(api);
            api.Logger.Notification("[CaveSymphony] CaveSymphonyClient: QuakeChannel GetOrCreate called");

            // ─── Immediately verify “cavesymphony-quake” channel becomes visible ───
            var chCheck = api.Network.GetChannel("cavesymphony-quake");
            if (chCheck == null)
            {
                api.Logger.Error("[CaveSymphony] *** api.Network.GetChannel returned NULL for cavesymphony-quake ***");
            }
            else
            {
                var st = api.Network.GetChannelState("cavesymphony-quake");
                api.Logger.Notification($"[CaveSymphony] Channel found: {chCheck.ChannelName}, state={st}");
            }
            // ──────────────────────────────────────────────────────────────────

            // Defer actual system instantiation until we know world settings are loaded
            api.Event.LevelFinalize += () =>
            {
                api.Logger.Notification("[CaveSymphony] LevelFinalize – initializing systems");

                // 0) Preload audio
                PreloadAllModSounds(api);
                // The configs load after preloading and before any system is built, so the
                // constructors see the loaded values. EarthQuakeConfig and RockSlideSystemConfig
                // are not loaded here.
                CavesystemsConfig.LoadOrCreate(api);
                CaveEntranceConfig.LoadOrCreate(api);
                // Load drip config before instantiating systems that might need it
                CaveDripConfig.LoadOrCreate(api);
                BatConfig.LoadOrCreate(api);
                RatConfig.LoadOrCreate(api);

                caveSystem = new CaveSystem(api);
                // 1) Cave ambient ticker (uses TickIntervalMs instead of literal 500)
                api.Event.RegisterGameTickListener(caveSystem.Update, TickIntervalMs);

                // 2) Cave drip sounds (uses EnvTickIntervalMs instead of literal 2000)
                dripSystem = new CaveDripSystem(api);
                // Drips go through OnEnvTick rather than the system directly, so there is a null
                // check before each call.
                api.Event.RegisterGameTickListener(OnEnvTick, EnvTickIntervalMs);

                // 3) Earthquake system (uses TickIntervalMs)
                earthquakeSystem = new EarthQuakeSystem(api);
                api.Event.RegisterGameTickListener(earthquakeSystem.Update, TickIntervalMs);

                // 4) Rock slide (initializes itself, no extra ticker)
                rockSlideSystem = new RockSlideSystem(api);

                // 5) Bats (randomly spawns flocks)
                batSystem = new BatSystem(api);

                // 6) Rats
                ratSystem = new RatSystem(api);

                api.Logger.Notification("[CaveSymphony] Systems initialized");
            };
        }

        /// <summary>
        /// Preload every .ogg that belongs to this mod’s domain.
        /// </summary>
        void PreloadAllModSounds(ICoreClientAPI api)
        {
            // The asset domain used to pick out this mod's own sounds.
            string modId = Mod.Info.ModID;  // e.g. "cavesymphony"

            // Ask for every asset location of this MOD ID without loading the asset data
            var allSoundAssets = api.Assets.GetMany("", modId, false);
            // This returns all assets—both .ogg and .png, .json, etc.—so we need to filter:

            var oggLocations = allSoundAssets
                .Select(a => a.Location)
                .Where(loc => loc.Path.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase))
                .Distinct();

            // Each sound is loaded silent with no range, only so it is cached. The handles are
            // kept so Dispose can release them.
            foreach (var loc in oggLocations)
            {
                // Create SoundParams but at 0-volume and no looping/no streaming
                var sp = new SoundParams
                {
                    Location   = loc,       // e.g. "cavesymphony:sounds/cave_hum.ogg"
                    ShouldLoop = false,
                    Volume     = 0f,
                    Range      = 0f,
                    SoundType  = EnumSoundType.Weather
                };

                // LoadSound forces the client to fetch & cache that .ogg in RAM
                var loaded = api.World.LoadSound(sp);
                // LoadSound can return null, for example for an asset that fails to load. Such
                // sounds are skipped.
                if (loaded != null) 
                    preloadedSounds.Add(loaded);
            }

            api.Logger.Event($"[CaveSymphony] Preloaded {preloadedSounds.Count} sound assets.");
        }

        /// <summary>
        /// Called on every environment tick (2000ms). One chance to play a drip.
        /// </summary>
        void OnEnvTick(float dt)
        {
            // The field is assigned only inside the LevelFinalize handler, so it is null until
            // then.
            if (dripSystem == null) return;
            dripSystem.TryTriggerDrip();
        }

        public override void Dispose()
        {
            // Stop and release all preloaded sounds
            foreach (var loaded in preloadedSounds)
            {
                // This releases only the preloaded handles. The systems created in LevelFinalize
                // are not disposed here.
                loaded.Stop();
                loaded.Dispose();
            }
            preloadedSounds.Clear();

            base.Dispose();
        }
    }
}
