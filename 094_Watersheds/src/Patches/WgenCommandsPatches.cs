using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Threading;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.ServerMods;
using Vintagestory.ServerMods.NoObf;
using Vintagestory.GameContent;
using static Watersheds.WorldGen.Mapping;
using Watersheds.WorldGen.GenMapsReplacement;

namespace Watersheds.Patches;

/// <summary>
/// Patches for Vintagestory's server-side /wgenregen command so it properly
/// reloads worldgen assets and re-initialises Watersheds landform state.
/// </summary>
public class WgenCommandsPatches
{
    /// <summary>
    /// Patches the RegenChunks pathway in Vintagestory.ServerMods.WgenCommands to
    /// (re)load assets from "worldgen/" and re-run the Watersheds landform initializer.
    /// </summary>
    [HarmonyPatch(typeof(WgenCommands), "RegenChunks")]
    public class RegenChunksPatch
    {
        /// <summary>
        /// 1 while a regeneration is running; only changed through Interlocked, since the command
        /// and the completion event may run on different threads.
        /// </summary>
        private static int _running = 0;
        /// <summary>
        /// Stays true for the process lifetime so only one listener is ever added, however many
        /// times the command runs.
        /// </summary>
        private static bool _eventRegistered = false;

        public static bool Prefix(WgenCommands __instance, ref TextCommandResult __result, Caller caller, List<Vec2i> coords, HashSet<Vec2i> regCoords, string landform = null, bool aroundPlayer = false, bool deleteRegion = false)
        {
            // Without the mod's server API none of the reload steps can run, so the vanilla
            // command runs unpatched.
            ICoreServerAPI sapi = WatershedsMod.Instance?.serverAPI;
            if (sapi == null)
            {
                return true;
            }

            // Register completion handler once
            if (!_eventRegistered)
            {
                // The running flag is cleared only when the "wgenregendone" event fires, not when
                // Regen returns, since generation keeps going after the command reply.
                sapi.Event.RegisterEventBusListener((string data, ref EnumHandling __, IAttribute _) =>
                {
                    Interlocked.Exchange(ref _running, 0);
                }, 0.5, "wgenregendone");
                _eventRegistered = true;
            }

            // Prevent running multiple regenerations concurrently
            if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
            {
                // Returning false skips the original, so this message is the whole command result.
                __result = TextCommandResult.Success("A wgen regen is already running. Try again after it's finished.");
                return false;
            }

            if (caller.Player is IServerPlayer player)
            {
                player.SendMessage(GlobalConstants.CurrentChatGroup, "Waiting for chunk thread to pause...", EnumChatType.Notification, null);
            }

            // Tracks whether to resume in finally; resuming a thread that was never paused is
            // avoided.
            bool paused = false;
            try
            {
                // Pause chunk DB thread if possible
                paused = sapi.Server.PauseThread("chunkdbthread", 5000);
                // Assets must not be swapped while the chunk thread may be reading them; after a 5
                // second timeout the command gives up and frees the lock.
                if (!paused)
                {
                    Interlocked.Exchange(ref _running, 0);
                    __result = TextCommandResult.Success("Unable to regenerate chunks. Was not able to pause the chunk gen thread");
                    return false;
                }
                // Order matters: raw assets reload first, then JSON patches are reapplied to them,
                // then landforms, rock strata and world-gen init read the patched data, and the
                // region cache is cleared last so it refills from the new state.
                sapi.Assets.Reload(new AssetLocation("worldgen/"));
                sapi.ModLoader.GetModSystem<ModJsonPatchLoader>(true)?.ApplyPatches("worldgen/");
                WatershedsNoiseLandforms.LoadLandforms(sapi);
                sapi.ModLoader.GetModSystem<GenRockStrataNew>(true)?.initWorldGen();
                sapi.Event.TriggerInitWorldGen();
                ThreadSafeRegionCache.ClearMasterCache();
                // Call the original call method with all of its parameters
                __result = (TextCommandResult)Traverse.Create(__instance).Method(
                    "Regen",
                    new System.Type[] {
                        typeof(Caller),
                        typeof(bool),
                        typeof(string),
                        typeof(System.Collections.Generic.List<Vec2i>),
                        typeof(System.Collections.Generic.HashSet<Vec2i>),
                        typeof(bool),
                        typeof(bool)
                    }
                ).GetValue(caller, false, landform, coords, regCoords, aroundPlayer, deleteRegion);
            }
            catch
            {
                // If anything fails, ensure we clear the running state so future attempts can run
                Interlocked.Exchange(ref _running, 0);
                // Rethrowing keeps the failure visible while the lock is already released; finally
                // still resumes the thread.
                throw;
            }
            finally
            {
                // Resume chunk DB thread if we paused it
                if (paused)
                {
                    // Runs on success and on failure, so a thrown reload never leaves chunk saving
                    // paused.
                    sapi.Server.ResumeThread("chunkdbthread");
                }
            }

            // Skip original method (we already called it above)
            return false;
        }
    }
}
