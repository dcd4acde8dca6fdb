/*
 * Client-only mod system that builds a config manager and its eye-adaptation, light-detection,
 * stats, debug and renderer subsystems, then recomputes adaptation and an exposure crossfade on a
 * 100 ms game tick. The active config comes from stat-modified runtime values first, then an
 * enforced server config, then the local file. Results are published through static fields.
 * Harmony postfixes on the game's shader program class read those fields and push them as uniforms
 * to allowlisted passes. The same postfixes also track the findbright pass and capture the texture
 * bound to its glowTex sampler. Dispose removes the renderer and every patch under the mod's
 * Harmony id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.Client.NoObf;
using HarmonyLib;

namespace DarkVision
{
    public class DarkVisionMod : ModSystem
    {
        /// <summary>
        /// Set in StartClientSide and used by every handler; it stays null if the client start
        /// never ran, which is why Dispose reaches the logger through capi?.
        /// </summary>
        private ICoreClientAPI capi;
        private DarkVisionConfig config;
        internal EyeAdaptationSystem adaptationSystem;
        internal LightDetectionSystem lightDetection;
        private DebugSystem debugSystem;
        private ConfigManager configManager;
        private Harmony harmony;
        private DarkVisionRenderer renderer;
        private StatsManager statsManager;

        /// <summary>
        /// Only OnServerConfigReceived writes serverConfig and useServerConfig. While
        /// useServerConfig is true, GetActiveConfig prefers serverConfig unless stats are modified,
        /// and file auto-reload in OnClientTick stops pushing the file config.
        /// </summary>
        DarkVisionConfig serverConfig;
        bool useServerConfig;

        const string SERVER_CHANNEL = "darkvision:config";
        const string RELOAD_CHANNEL = "darkvision:reload";

        DynamicLightSystem dynamicLightSystem; 

        /// <summary>
        /// Recomputed each tick as adaptation times the current stat MaxBrightness; the shader
        /// postfix sends SmoothedMinUnlitBright, not this field.
        /// </summary>
        public static float CurrentMinUnlitBright = 0;
        public static float DesaturationStrength = 0;
        public static float MaxBrightnessValue = 0;
        public static float ExposureMultiplier = 0;

        /// <summary>
        /// Exposure crossfade value. It starts at 0, attack never overshoots its target and release
        /// is floored at the target, and every target is clamped to 0..1, so Lag stays within 0..1.
        /// </summary>
        public static float Lag = 0;
        /// <summary>
        /// Running seconds counter that OnClientTick wraps back below 1000.
        /// </summary>
        public static float Time = 0;
        
        // Static logger for access from other systems
        public static ILogger StaticLogger;

        /// <summary>
        /// Returning true only for the client means the server never instantiates this system, so
        /// every path below runs client-side.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide forSide)
        {
            return forSide == EnumAppSide.Client;
        }

        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            // Create the shader patch manager (client side only)
            if (api is ICoreClientAPI)
            {
                // The local is not kept; AssetsLoaded reaches the manager through
                // ShaderPatchManager.Instance.
                ShaderPatchManager shaderPatchManager = new ShaderPatchManager(api as ICoreClientAPI);
            }
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            capi = api;
            StaticLogger = api.Logger;

            // Any exception in this block is logged by message only and skips every later step,
            // including the tick listener, the pass allowlist and the Harmony patches.
            try
            {
                // Initialize systems
                configManager = new ConfigManager(capi);
                config = configManager.LoadConfig();

                // Both handlers end up using subsystems created further down:
                // OnServerConfigReceived goes through ForceConfigUpdate, which dereferences
                // adaptationSystem, lightDetection, statsManager and dynamicLightSystem.
                capi.Network.RegisterChannel(SERVER_CHANNEL)
                .RegisterMessageType<ConfigSync>()
                .SetMessageHandler<ConfigSync>(OnServerConfigReceived);

                capi.Network.RegisterChannel(RELOAD_CHANNEL)
                .RegisterMessageType<ReloadRequest>()
                .SetMessageHandler<ReloadRequest>(OnReloadRequest);

                debugSystem = new DebugSystem(capi, config);
                adaptationSystem = new EyeAdaptationSystem(config);
                lightDetection = new LightDetectionSystem(capi, config, debugSystem);
                
                // Get DynamicLightSystem from LightDetectionSystem
                dynamicLightSystem = lightDetection.GetDynamicLightSystem();
                
                statsManager = new StatsManager(capi, config);

                // Seeds the statics from the file config before the first tick. ExposureMultiplier
                // stays 0 until a config push or the first tick sets it.
                DesaturationStrength = config.MaxDesaturationStrength;
                MaxBrightnessValue = config.MaxBrightness;

                // Initialize Renderer
                renderer = new DarkVisionRenderer(capi, config);
                renderer.Register();

                // Register commands
                capi.ChatCommands
                    .Create("dvdebug")
                    .WithDescription("Toggle debug logs and other stuff")
                    .HandleWith(OnToggleDebug);

                capi.ChatCommands
                    .Create("dvraycast")
                    .WithDescription("Toggle raycast visualization particles")
                    .HandleWith(OnToggleRaycastParticles);

                capi.ChatCommands
                    .Create("dvtraversal")
                    .WithDescription("Toggle block traversal particles")
                    .HandleWith(OnToggleTraversalParticles);

                capi.ChatCommands
                    .Create("dvdynamic")
                    .WithDescription("Toggle dynamic light particles")
                    .HandleWith(OnToggleDynamicParticles);

                capi.ChatCommands
                    .Create("dvshowrings")
                    .WithDescription("Toggle dynamic light ring visualization")
                    .HandleWith(OnToggleShowRings);

                // Register tick listener for eye adaptation (tick selected so it doesn't lag every frame)
                capi.Event.RegisterGameTickListener(OnClientTick, 100);

                // Precompute allowed shader pass names (lower-case)
                AllowedShaderPassNames.Clear();
                AllowedShaderPassNames.Add("fogandlight");
                AllowedShaderPassNames.Add("chunkliquid");
                AllowedShaderPassNames.Add("chunktopsoil");
                AllowedShaderPassNames.Add("chunkopaque");
                AllowedShaderPassNames.Add("chunktransparent");
                AllowedShaderPassNames.Add("entityanimated");
                AllowedShaderPassNames.Add("particlescube");
                AllowedShaderPassNames.Add("particlesquad");
                AllowedShaderPassNames.Add("particlesquad2d");
                AllowedShaderPassNames.Add("standard");
                AllowedShaderPassNames.Add("instanced");

                ApplyHarmonyPatch();
            }
            catch (Exception e)
            {
                api.Logger.Error($"[DarkVision] Failed to initialize: {e.Message}");
            }
        }

        // Storage
        public static HashSet<string> AllowedShaderPassNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Sent as the minUnlitBright uniform by Use_Postfix.
        /// </summary>
        public static float SmoothedMinUnlitBright = 0f;
        /// <summary>
        /// Written by BindTexture2D_Postfix when findbright binds glowTex.
        /// </summary>
        public static int CapturedGlowTexId = 0;
        /// <summary>
        /// True from a findbright Use until the next Stop, or the next Use of any other program.
        /// </summary>
        public static bool IsFindBrightActive = false;
        public static float SmoothedSunLight = 0f;
        public static float? ForcedLag = null;

        public override void AssetsLoaded(ICoreAPI api)
        {
            // SHADER INJECTIONS (client only) - shared code so placed here
            if (api is ICoreClientAPI)
            {
                // The null-conditional call skips loading when no patch manager instance exists.
                ShaderPatchManager.Instance?.LoadAll();
            }
        }


        /// <summary>
        /// An enforced server config is honoured only in multiplayer. In singleplayer, or when the
        /// server does not enforce, the server copy is dropped and the file config is reloaded and
        /// pushed. For example, EnforceServerConfig true on a dedicated server sets useServerConfig
        /// and pushes the packet's values; the same packet in singleplayer pushes the local file.
        /// </summary>
        void OnServerConfigReceived(ConfigSync packet)
        {
            bool isSingleplayer = capi.IsSinglePlayer;

            if (packet.EnforceServerConfig && !isSingleplayer)
            {
                serverConfig = packet.ToConfig();
                useServerConfig = true;
                ForceConfigUpdate(serverConfig);
            }
            else
            {
                useServerConfig = false;
                serverConfig = null;

                // Reload file config
                config = configManager.LoadConfig();
                ForceConfigUpdate(config);
            }
        }

        /// <summary>
        /// Only replaces the config field. Subsystems pick it up on the next tick, through
        /// GetActiveConfig when the file config is active and through the direct
        /// dynamicLightSystem.UpdateConfig(config) call.
        /// </summary>
        void OnReloadRequest(ReloadRequest packet)
        {
            if (packet.ForceReload)
            {
                config = configManager.LoadConfig();
            }
        }

        /// <summary>
        /// Pushes one config to every subsystem and resets the shader statics from it. The renderer
        /// is null-checked because it is created after the network handlers that can call this
        /// method.
        /// </summary>
        void ForceConfigUpdate(DarkVisionConfig newConfig)
        {
            adaptationSystem.UpdateConfig(newConfig);
            lightDetection.UpdateConfig(newConfig);
            statsManager.UpdateConfig(newConfig);
            dynamicLightSystem.UpdateConfig(newConfig);
            renderer?.UpdateConfig(newConfig);
            MaxBrightnessValue = newConfig.MaxBrightness;
            ExposureMultiplier = newConfig.ExposureMult; // Will be overridden by stats if needed
            DesaturationStrength = newConfig.MaxDesaturationStrength;
        }

        // Get the active config (considering modified attributes)
        internal DarkVisionConfig GetActiveConfig()
        {
            // Priority is stat runtime config, then enforced server config, then the file config.
            // When the result is not the file config object, local performance, exposure and
            // raycast fields are copied onto it. With the server config this writes into
            // serverConfig itself, so the local values stay in it afterwards.
            DarkVisionConfig baseConfig;
            
            if (statsManager.AreStatsModified())
            {
                StatsManager.StatValues values = statsManager.GetCurrentValues();
                baseConfig = statsManager.CreateRuntimeConfig(values);
            }
            else if (useServerConfig && serverConfig != null)
            {
                baseConfig = serverConfig;
            }
            else
            {
                baseConfig = config;
            }
            
            // Preserve certain config values from local config even when using server config
            // These are visual/performance settings that shouldn't be overridden
            if (config != null && baseConfig != config)
            {
                // Preserve raycast settings (local performance optimization)
                baseConfig.RaycastUpdateInterval = config.RaycastUpdateInterval;
                // The comparison is by reference, so these copies run for the server config and
                // for the runtime config built from stats, never for the file config itself.
                baseConfig.LightSamplingRate = config.LightSamplingRate;
                baseConfig.RaycastPreset = config.RaycastPreset;
                baseConfig.EnableRaycastDetection = config.EnableRaycastDetection;
                
                // Preserve exposure settings (local adjustment - NightVision Stat can override)
                baseConfig.ExposureMult = config.ExposureMult;
                baseConfig.ExposureLag = config.ExposureLag;
                
                // Preserve raycast visualization settings
                baseConfig.RaycastMaxDistance = config.RaycastMaxDistance;
                
                // Only preserve visual effect settings if stats aren't modifying them
                if (!statsManager.AreStatsModified())
                {
                    // Streak settings are copied only when the base is the server config. With
                    // modified stats, the runtime config keeps its own streak values.
                    baseConfig.StreaksIntensity = config.StreaksIntensity;
                    baseConfig.StreaksLength = config.StreaksLength;
                }
            }

            return baseConfig;
        }

        TextCommandResult OnToggleDebug(TextCommandCallingArgs args)
        {
            // Each toggle flips a flag on a shared subsystem and always reports success; the chat
            // message reflects the new state.
            debugSystem.debugMode = !debugSystem.debugMode;
            capi.ShowChatMessage(debugSystem.debugMode ? "Debug logging enabled (raycast / blockpos + dyn lights)" : "Debug logging disabled");
            return TextCommandResult.Success();
        }

        TextCommandResult OnToggleRaycastParticles(TextCommandCallingArgs args)
        {
            debugSystem.ShowRaycastParticles = !debugSystem.ShowRaycastParticles;
            capi.ShowChatMessage(debugSystem.ShowRaycastParticles ? "Raycast debug visualization enabled" : "Raycast debug visualization disabled");
            return TextCommandResult.Success();
        }

        TextCommandResult OnToggleTraversalParticles(TextCommandCallingArgs args)
        {
            debugSystem.ShowTraversedBlocks = !debugSystem.ShowTraversedBlocks;
            capi.ShowChatMessage(debugSystem.ShowTraversedBlocks ? "Block traversal debug particles enabled" : "Block traversal debug particles disabled");
            return TextCommandResult.Success();
        }

        TextCommandResult OnToggleDynamicParticles(TextCommandCallingArgs args)
        {
            // When no dynamic light system exists, the command reports success without changing
            // anything or printing a message.
            if (lightDetection?.GetDynamicLightSystem() != null)
            {
                var dynLightSys = lightDetection.GetDynamicLightSystem();
                dynLightSys.EnableDynamicLightParticles = !dynLightSys.EnableDynamicLightParticles;
                capi.ShowChatMessage(dynLightSys.EnableDynamicLightParticles ? "Dynamic light debug particles enabled" : "Dynamic light debug particles disabled");
            }
            return TextCommandResult.Success();
        }

        TextCommandResult OnToggleShowRings(TextCommandCallingArgs args)
        {
            if (lightDetection?.GetDynamicLightSystem() != null)
            {
                var dynLightSys = lightDetection.GetDynamicLightSystem();
                dynLightSys.ShowAllRings = !dynLightSys.ShowAllRings;
                // Ring display is a separate flag, and per its message it is only visible once
                // /dvdynamic particles are on.
                capi.ShowChatMessage(dynLightSys.ShowAllRings ? "Dynamic light debug ring visualization enabled (requires .dvdynamic)" : "Dynamic light debug ring visualization disabled");
            }
            return TextCommandResult.Success();
        }

        void ApplyHarmonyPatch()
        {
            try
            {
                // Dispose unpatches by this same id, so the two strings must stay identical.
                harmony = new Harmony("com.darkvision.mod");

                // Patch Use() method - used by standard shader
                var useMethod = AccessTools.Method("Vintagestory.Client.NoObf.ShaderProgramBase:Use");
                var postUse = AccessTools.Method(typeof(ShaderProgramPatch), "Use_Postfix");

                if (useMethod != null && postUse != null)
                {
                    harmony.Patch(useMethod, postfix: new HarmonyMethod(postUse));
                }
                else
                {
                    capi.Logger.Error("[DarkVision] Failed to find ShaderProgramBase.Use() for patching");
                }

                // Patch ShaderRegistry.LoadShaderProgram to inject custom passes
                var loadMethod = AccessTools.Method(typeof(ShaderRegistry), "LoadShaderProgram");
                var hookMethod = AccessTools.Method(typeof(ShaderPatchHook), "OnShaderProgramLoaded");

                if (loadMethod != null && hookMethod != null)
                {
                    harmony.Patch(loadMethod, postfix: new HarmonyMethod(hookMethod));
                }
                else
                {
                    capi.Logger.Error("[DarkVision] Failed to find ShaderRegistry.LoadShaderProgram() for patching");
                }

                // Optional: patch Stop / BindTexture2D to capture glowTex binding and reset IsFindBrightActive
                var stopMethod = AccessTools.Method("Vintagestory.Client.NoObf.ShaderProgramBase:Stop");
                var postStop = AccessTools.Method(typeof(ShaderProgramPatch), "Stop_Postfix");
                if (stopMethod != null && postStop != null)
                {
                    harmony.Patch(stopMethod, postfix: new HarmonyMethod(postStop));
                }

                // The (string, int, int) signature picks one overload. Harmony passes arguments to
                // a postfix by parameter name, so BindTexture2D_Postfix's parameter names must
                // match the original method's.
                var bindMethod = AccessTools.Method("Vintagestory.Client.NoObf.ShaderProgramBase:BindTexture2D", new Type[] { typeof(string), typeof(int), typeof(int) });
                var postBindTexture = AccessTools.Method(typeof(ShaderProgramPatch), "BindTexture2D_Postfix");
                if (bindMethod != null && postBindTexture != null)
                {
                    harmony.Patch(bindMethod, postfix: new HarmonyMethod(postBindTexture));
                }
            }
            catch (Exception e)
            {
                capi.Logger.Error($"[DarkVision] Failed to apply Harmony patches: {e.Message}");
            }
        }

        void OnClientTick(float dt)
        {
            try
            {
                // Called every tick before any stat values are read in this method.
                statsManager.TryRegisterStats();
                long ms = capi.World.ElapsedMilliseconds;

                // Reload config if file changed (auto-reload)
                if (configManager.ShouldReloadConfig(ms))
                {
                    config = configManager.LoadConfig();
                    // A changed file is always reloaded into config, but it is only pushed
                    // immediately when neither the server config nor stats are in charge.
                    if (!useServerConfig && !statsManager.AreStatsModified())
                    {
                        ForceConfigUpdate(config);
                        dynamicLightSystem.UpdateConfig(config);
                    }
                }

                // Elapsed time comes from the game clock, with the previous timestamp stored on
                // the adaptation system. For example, ticks at 5000 ms and 5100 ms give 0.1 s.
                float elapsedSeconds = (ms - adaptationSystem.LastUpdateMs) / 1000f;
                adaptationSystem.LastUpdateMs = ms;

                Time += elapsedSeconds;
                // Wraps the counter, for example 1000.05 becomes 0.05.
                if (Time > 1000)
                {
                    Time -= 1000;
                }

                DarkVisionConfig activeConfig = GetActiveConfig();
                StatsManager.StatValues currentValues = statsManager.GetCurrentValues();

                MaxBrightnessValue = currentValues.MaxBrightness;

                // Stat values win over the config's exposure multiplier only while stats are
                // modified.
                ExposureMultiplier = statsManager.AreStatsModified() ? currentValues.ExposureMultiplier : activeConfig.ExposureMult;

                // Update systems with current config
                adaptationSystem.UpdateConfig(activeConfig);
                lightDetection.UpdateConfig(activeConfig);
                // The dynamic light system receives the file config, not the active config, so
                // server or stat overrides do not reach it here.
                dynamicLightSystem.UpdateConfig(config);
                renderer?.UpdateConfig(activeConfig);

                // Check whether the player wears a nightvision mask
                bool wearingMask = lightDetection.IsWearingNightVisionMask(capi.World.Player.Entity);

                // Check held light source penalty (torch/lantern) and wearable penalty (pauldron torch)
                float heldPenalty = lightDetection.GetHeldLightSourcePenalty(capi.World.Player.Entity);
                float wearPenalty = lightDetection.GetWearableLightSourcePenalty(capi.World.Player.Entity);
                // Taking the larger penalty means any positive held or worn light source penalty
                // forces the exposure target to zero below.
                float lightSourcePenalty = Math.Max(heldPenalty, wearPenalty);

                // Update adaptation
                adaptationSystem.Update(capi.World.Player.Entity, lightDetection, elapsedSeconds);

                // Set CurrentMinUnlitBright from the current adaptation
                CurrentMinUnlitBright = adaptationSystem.CurrentAdaptation * currentValues.MaxBrightness;

                float adaptation = adaptationSystem.CurrentAdaptation;

                //Crossfade exposure
                float exposureLag = activeConfig.ExposureLag;
                float maxExposureAtAdaptation = activeConfig.MaxExposureAtAdaptation;

                // Mask or light source drives the exposure target to zero
                float targetAdaptation = (wearingMask || lightSourcePenalty > 0f) ? 0f : adaptation;

                // With a non-positive ExposureLag, Lag is held at 0 every tick and the crossfade
                // is skipped.
                if (exposureLag <= 0f)
                {
                    Lag = 0f; // Instant attack
                }
                else
                {
                    // Target is adaptation relative to the point of full exposure, clamped to
                    // 0..1. For example, adaptation 0.3 with MaxExposureAtAdaptation 0.6 gives
                    // 0.5, and adaptation 0.9 gives 1.
                    float targetLag = targetAdaptation == 0f ? 0f : Math.Clamp(targetAdaptation / maxExposureAtAdaptation, 0f, 1f);
                    if (targetLag > Lag)
                    {
                        // Attack: calculate how far we COULD move this frame
                        float maxAttackStep = (1.0f / exposureLag) * elapsedSeconds;

                        // Cap the increment so we don't exceed the attack speed per second
                        // If distance to target is smaller than max step, we move less (no overshoot)
                        float allowedAttackStep = Math.Min(targetLag - Lag, maxAttackStep);

                        // For example, ExposureLag 2 s and 0.1 s elapsed allow a step of 0.05, so
                        // Lag moves from 0.2 to 0.25 toward a target of 0.5, taking 2 s for a full
                        // 0-to-1 rise.
                        Lag += allowedAttackStep;
                    }
                    else
                    {
                        // Release - when wearing mask, use a fixed release time
                        float currentReleasePerSecond = wearingMask ? 2.0f : exposureLag;
                        // Release runs at 1/ExposureLag per second, or over a fixed 2 s with a
                        // mask. For example, with a mask and 0.1 s elapsed, Lag falls by 0.05 but
                        // never below targetLag.
                        Lag -= elapsedSeconds / currentReleasePerSecond;
                        Lag = Math.Max(Lag, targetLag);
                    }
                }

                // Update desaturation strength based on current stat values
                if (statsManager.AreStatsModified())
                {
                    // Without modified stats, DesaturationStrength keeps the value last set by a
                    // config push.
                    DesaturationStrength = currentValues.MaxDesaturation;
                }

                // Debug logging if enabled
                if (debugSystem.ShouldLogDebug(ms))
                {
                    // ShouldLogDebug gates on the clock so logging does not run on every tick.
                    debugSystem.LogDebugInfo(adaptationSystem);
                }
            }
            catch (Exception e)
            {
                capi.Logger.Error($"[DarkVision] Error in OnClientTick: {e.Message}");
            }
        }

        public override void Dispose()
        {
            try
            {
                // The renderer is disposed before the patches are removed; each step is
                // null-checked because start-up may have failed part-way.
                renderer?.Dispose();
                harmony?.UnpatchAll("com.darkvision.mod");
            }
            catch (Exception e)
            {
                capi?.Logger.Error($"[DarkVision] Error during cleanup: {e.Message}");
            }
            base.Dispose();
        }

        /// <summary>
        /// Harmony postfixes on the game's shader program. They share state with the mod only
        /// through the static fields above.
        /// </summary>
        public static class ShaderProgramPatch
        {
            /// <summary>
            /// Runs after every shader program Use. It records whether the pass is findbright,
            /// which clears the flag when any other program is used. It sets the two uniforms only
            /// on allowlisted programs that are not disposed. All exceptions are swallowed so a
            /// failure here cannot break the game's render call.
            /// </summary>
            public static void Use_Postfix(object __instance)
            {
                try
                {
                    var prog = __instance as IShaderProgram;
                    if (prog == null) return;

                    string pass = "unknown";
                    // Reading PassName is guarded separately so a throwing getter falls back to
                    // "unknown", which is never in the allowlist.
                    try { pass = prog.PassName ?? pass; } catch { }
                    if (string.IsNullOrEmpty(pass)) pass = "unknown";

                    string passTrim = pass.ToLowerInvariant();

                    // Keep track of whether findbright is currently active (lower-case check)
                    IsFindBrightActive = passTrim == "findbright";

                    // Allowed check
                    bool allowed = false;
                    if (AllowedShaderPassNames.Contains(passTrim))
                        allowed = true;
                    // Only allowed passes get the uniforms
                    if (!allowed) return;

                    if (prog.Disposed) return;

                    prog.Uniform("minUnlitBright", SmoothedMinUnlitBright);
                    prog.Uniform("desaturationStrength", DesaturationStrength);
                }
                catch { }
            }

            public static void Stop_Postfix(object __instance)
            {
                // Reset findbright flag after program stops (keeps IsFindBrightActive accurate)
                IsFindBrightActive = false;
            }

            /// <summary>
            /// Records the texture id only when findbright is the active program and the sampler
            /// name matches exactly, including case.
            /// </summary>
            public static void BindTexture2D_Postfix(string samplerName, int textureId, int textureNumber)
            {
                // Capture glowTex when it is bound while findbright is active
                if (IsFindBrightActive && samplerName == "glowTex")
                {
                    CapturedGlowTexId = textureId;
                }
            }
        }
    }
}
