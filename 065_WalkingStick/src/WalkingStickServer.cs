/*
 * Gives each online player a walk speed and hunger rate stat modifier while they hold a recognised
 * stick in either hand and are not sprinting, and can also raise their step height. Each of the
 * nine stick variants and the base stick has its own values, read once from its config class and
 * divided by 100. Per-player handlers for sprint actions, left-hand slot changes and hotbar
 * changes, plus the respawn and active-slot events, all go through QueueRecompute, which runs
 * Recompute in a delayed callback. Recompute picks the stick, sets or removes the stats under one
 * source key, swaps the step height while keeping the old value in the player's Handlers, and
 * sends the chosen values to the client. Leaving, disconnecting or Dispose remove the stats,
 * restore the step height and unsubscribe.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;


namespace WalkingStick
{
    /// <summary>
    /// Dispose undoes everything this class applies: it clears stats and step height on every
    /// online player and removes all the event subscriptions it added.
    /// </summary>
    internal sealed class WalkingStickServer : IDisposable
    {
        private readonly ICoreServerAPI sapi;
        /// <summary>
        /// Read once at construction. When true, Recompute also zeroes the "offhand" hunger
        /// modifier whenever a stick is in the left hand.
        /// </summary>
        private readonly bool altOffhandPenaltyEnabled;

        // Stat categories and the source key the stick buffs are registered under
        private const string StatWalkCategory = "walkspeed";
        private const string StatHungerCategory = "hungerrate";
        /// <summary>
        /// Serves as the source key for both stat modifiers and as the exact item code of the base
        /// stick, which NormalizeStickCode compares against.
        /// </summary>
        private const string StatSource = "walkingstick";

        /// <summary>
        /// Per-player state. The three delegates are kept so Detach can remove the exact instances
        /// it added. LastAutoStep tells whether step height is currently raised, and
        /// SavedStepHeight holds the value to restore, or null when nothing is saved.
        /// </summary>
        private sealed class Handlers
        {
            public OnEntityAction OnAction;
            public ActionConsumable LeftDirty;
            public Action<int> HotbarSlotModified;
            public bool LastAutoStep;
            public float? SavedStepHeight;
        }

        // Stat deltas as fractions (config values are percent, divided by 100 on load)
        private readonly float WalkAdd_Base;        // stick
        /// <summary>
        /// Added to the hungerrate stat, so a negative value lowers hunger. For example, a config
        /// value of -15 is stored as -0.15.
        /// </summary>
        private readonly float HungerDelta_Base;
        private readonly float WalkAdd_Crude;       // crude stick
        private readonly float HungerDelta_Crude;
        private readonly float WalkAdd_Blackthorn;
        private readonly float HungerDelta_Blackthorn;
        private readonly float WalkAdd_Shepherds;
        private readonly float HungerDelta_Shepherds;
        private readonly float WalkAdd_Witch;
        private readonly float HungerDelta_Witch;
        private readonly float WalkAdd_Cow;
        private readonly float HungerDelta_Cow;
        private readonly float WalkAdd_Lantern;
        private readonly float HungerDelta_Lantern;
        private readonly float WalkAdd_Sling;
        private readonly float HungerDelta_Sling;
        private readonly float WalkAdd_Architect;
        private readonly float HungerDelta_Architect;
        private readonly float WalkAdd_Reinforced;
        private readonly float HungerDelta_Reinforced;
        
        /// <summary>
        /// When true, holding that stick makes Recompute raise the step height to 1.1.
        /// </summary>
        private readonly bool AutoStep_Base;        // stick - auto step
        private readonly bool AutoStep_Crude;
        private readonly bool AutoStep_Blackthorn;
        private readonly bool AutoStep_Shepherds;
        private readonly bool AutoStep_Witch;
        private readonly bool AutoStep_Cow;
        private readonly bool AutoStep_Lantern;
        private readonly bool AutoStep_Sling;
        private readonly bool AutoStep_Architect;
        private readonly bool AutoStep_Reinforced;
        
        /// <summary>
        /// Keyed by player UID. Recompute returns early for a player with no entry here, so only
        /// attached players ever get buffs.
        /// </summary>
        private readonly Dictionary<string, Handlers> subsByUid = new();

        /// <summary>
        /// Loads every stick config before subscribing to any event. Each LoadOrCreate writes a
        /// default file if none exists.
        /// </summary>
        public WalkingStickServer(ICoreServerAPI sapi)
        {
            this.sapi = sapi;
            // The mod id is checked once, so enabling or disabling that mod takes effect only when
            // a new instance is built.
            altOffhandPenaltyEnabled = sapi.ModLoader.IsModEnabled("offhandpenalty");

            // Stick (aka: walkingstick)

            var config = WalkingStickConfig.LoadOrCreate(sapi);
            // Converts percent to a fraction. A WalkSpeedPercent of 5 becomes 0.05, which is the
            // value passed to Stats.Set.
            WalkAdd_Base = config.WalkSpeedPercent / 100f;
            HungerDelta_Base = config.HungerRatePercent / 100f;
            AutoStep_Base = config.AutoStep;

            // Crude stick

            var configCrude = WalkingStickCrudeConfig.LoadOrCreate(sapi);
            WalkAdd_Crude = configCrude.WalkSpeedPercent / 100f;
            HungerDelta_Crude = configCrude.HungerRatePercent / 100f;
            AutoStep_Crude = configCrude.AutoStep;
            
            // Blackthorn stick

            var configBlackthorn = WalkingStickBlackthornConfig.LoadOrCreate(sapi);
            WalkAdd_Blackthorn = configBlackthorn.WalkSpeedPercent / 100f;
            HungerDelta_Blackthorn = configBlackthorn.HungerRatePercent / 100f;
            AutoStep_Blackthorn = configBlackthorn.AutoStep;
            
            // Shepherd's stick

            var configShepherds = WalkingStickShepherdsConfig.LoadOrCreate(sapi);
            WalkAdd_Shepherds = configShepherds.WalkSpeedPercent / 100f;
            HungerDelta_Shepherds = configShepherds.HungerRatePercent / 100f;
            AutoStep_Shepherds = configShepherds.AutoStep;
            
            // Witch broom

            var configWitch = WalkingStickWitchConfig.LoadOrCreate(sapi);
            WalkAdd_Witch = configWitch.WalkSpeedPercent / 100f;
            HungerDelta_Witch = configWitch.HungerRatePercent / 100f;
            AutoStep_Witch = configWitch.AutoStep;
            
            // Cow skull stick

            var configCow = WalkingStickCowSkullConfig.LoadOrCreate(sapi);
            WalkAdd_Cow = configCow.WalkSpeedPercent / 100f;
            HungerDelta_Cow = configCow.HungerRatePercent / 100f;
            AutoStep_Cow = configCow.AutoStep;
            
            // Lantern stick

            var configLantern = WalkingStickLanternConfig.LoadOrCreate(sapi);
            WalkAdd_Lantern = configLantern.WalkSpeedPercent / 100f;
            HungerDelta_Lantern = configLantern.HungerRatePercent / 100f;
            AutoStep_Lantern = configLantern.AutoStep;

            // Sling stick

            var configSling = WalkingStickSlingConfig.LoadOrCreate(sapi);
            WalkAdd_Sling = configSling.WalkSpeedPercent / 100f;
            HungerDelta_Sling = configSling.HungerRatePercent / 100f;
            AutoStep_Sling = configSling.AutoStep;
            
            // Architectural stick

            var configArchitect = WalkingStickArchitectConfig.LoadOrCreate(sapi);
            WalkAdd_Architect = configArchitect.WalkSpeedPercent / 100f;
            HungerDelta_Architect = configArchitect.HungerRatePercent / 100f;
            AutoStep_Architect = configArchitect.AutoStep;
            
            // Reinforced Walking Stick

            var configReinforced = WalkingStickReinforcedConfig.LoadOrCreate(sapi);
            WalkAdd_Reinforced = configReinforced.WalkSpeedPercent / 100f;
            HungerDelta_Reinforced = configReinforced.HungerRatePercent / 100f;
            AutoStep_Reinforced = configReinforced.AutoStep;

            // PlayerLeave and PlayerDisconnect share one handler. If both fire, the second call
            // finds no subsByUid entry, so it only removes the stats again and Detach returns at
            // once.
            sapi.Event.PlayerNowPlaying += OnNowPlaying;
            sapi.Event.PlayerLeave += OnPlayerLeft;
            sapi.Event.PlayerDisconnect += OnPlayerLeft;
            sapi.Event.PlayerRespawn += OnPlayerRespawn;
            sapi.Event.AfterActiveSlotChanged += OnActiveSlotChanged;
        }

        /// <summary>
        /// Restore must come before Detach for each player, because RestoreStepAndBuffs looks up
        /// the Handlers entry to find the saved step height, and Detach removes that entry.
        /// </summary>
        public void Dispose()
        {
            foreach (var p in sapi.World.AllOnlinePlayers)
            {
                RestoreStepAndBuffs((IServerPlayer)p);
                Detach((IServerPlayer)p);
            }

            sapi.Event.PlayerNowPlaying -= OnNowPlaying;
            sapi.Event.PlayerLeave -= OnPlayerLeft;
            sapi.Event.PlayerDisconnect -= OnPlayerLeft;
            sapi.Event.PlayerRespawn -= OnPlayerRespawn;
            sapi.Event.AfterActiveSlotChanged -= OnActiveSlotChanged;
            // Also drops entries for players who are no longer in AllOnlinePlayers.
            subsByUid.Clear();
        }

        /// <summary>
        /// Every trigger runs Recompute in a callback registered with a delay of 1 rather than
        /// inside the event itself. The entity null check covers a player whose entity is gone by
        /// the time the callback fires.
        /// </summary>
        private void QueueRecompute(IServerPlayer sp)
        {
            sapi.Event.RegisterCallback(_ =>
            {
                if (sp?.Entity == null) return;
                Recompute(sp);
            }, 1);
        }

        private void OnNowPlaying(IServerPlayer sp)
        {
            // Attach runs first so that the subsByUid entry exists when the queued Recompute runs;
            // otherwise Recompute would return without applying anything.
            Attach(sp);
            QueueRecompute(sp);   // apply buffs for whatever the player is holding on join
        }

        private void OnPlayerRespawn(IServerPlayer sp)
        {
            // Clears the saved step height without writing it back. The next Recompute then saves
            // the step height that the respawned entity has, instead of writing the old value onto
            // it.
            if (subsByUid.TryGetValue(sp.PlayerUID, out var handlers))
            {
                handlers.SavedStepHeight = null;
                handlers.LastAutoStep = false;
            }

            QueueRecompute(sp);
        }

        private void OnPlayerLeft(IServerPlayer sp)
        {
            RestoreStepAndBuffs(sp);
            Detach(sp);
        }

        private void OnActiveSlotChanged(IServerPlayer sp, ActiveSlotChangeEventArgs _)
        {
            // The event arguments are ignored, because Recompute reads both hands itself.
            QueueRecompute(sp);
        }

        /// <summary>
        /// A second call for the same UID returns at once, so handlers are never subscribed twice.
        /// Each handler only queues a recompute.
        /// </summary>
        private void Attach(IServerPlayer sp)
        {
            var uid = sp.PlayerUID;
            if (subsByUid.ContainsKey(uid)) return;

            var h = new Handlers();
            h.OnAction = (EnumEntityAction action, bool on, ref EnumHandling handled) =>
            {
                // Only sprint actions count, because sprinting suspends the buffs in Recompute.
                if (action == EnumEntityAction.Sprint) QueueRecompute(sp);
            };
            sp.InWorldAction += h.OnAction;

            var ep = sp.Entity;
            // The left-hand hook is optional. If the entity or slot is missing when Attach runs,
            // LeftDirty stays null and Detach skips it.
            if (ep?.LeftHandItemSlot != null)
            {
                h.LeftDirty = () => { QueueRecompute(sp); return false; };
                ep.LeftHandItemSlot.MarkedDirty += h.LeftDirty;
            }

            var hotbar = sp.InventoryManager.GetHotbarInventory();
            h.HotbarSlotModified = _ => QueueRecompute(sp);
            hotbar.SlotModified += h.HotbarSlotModified;

            subsByUid[uid] = h;
        }

        /// <summary>
        /// Unsubscribes with the stored delegate instances. A newly created lambda would not match
        /// the one that was added.
        /// </summary>
        private void Detach(IServerPlayer sp)
        {
            var uid = sp.PlayerUID;
            if (!subsByUid.TryGetValue(uid, out var h)) return;

            if (h.OnAction != null) sp.InWorldAction -= h.OnAction;
            var ep = sp.Entity;
            if (ep?.LeftHandItemSlot != null && h.LeftDirty != null)
            {
                ep.LeftHandItemSlot.MarkedDirty -= h.LeftDirty;
            }

            if (h.HotbarSlotModified != null)
            {
                var hotbar = sp.InventoryManager.GetHotbarInventory();
                hotbar.SlotModified -= h.HotbarSlotModified;
            }

            subsByUid.Remove(uid);
        }

        /// <summary>
        /// Maps an item code path to the key SelectValues expects, or returns null for anything
        /// that is not a stick. Every code must match exactly except the lantern, where any path
        /// that starts with "walkingstick-lantern" becomes that one key.
        /// </summary>
        private static string NormalizeStickCode(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (string.Equals(path, StatSource, StringComparison.Ordinal)) return StatSource;
            if (string.Equals(path, "walkingstick-crude", StringComparison.Ordinal)) return "walkingstick-crude";
            if (string.Equals(path, "walkingstick-blackthorn", StringComparison.Ordinal)) return "walkingstick-blackthorn";
            if (string.Equals(path, "walkingstick-shepherds", StringComparison.Ordinal)) return "walkingstick-shepherds";
            if (string.Equals(path, "walkingstick-witch", StringComparison.Ordinal)) return "walkingstick-witch";
            if (string.Equals(path, "walkingstick-cowskull", StringComparison.Ordinal)) return "walkingstick-cowskull";
            if (string.Equals(path, "walkingstick-architect", StringComparison.Ordinal)) return "walkingstick-architect";
            if (string.Equals(path, "walkingstick-sling", StringComparison.Ordinal)) return "walkingstick-sling";
            if (string.Equals(path, "walkingstick-reinforced", StringComparison.Ordinal)) return "walkingstick-reinforced";
            if (path.StartsWith("walkingstick-lantern", StringComparison.Ordinal)) return "walkingstick-lantern";
            return null;
        }

        /// <summary>
        /// The right hand wins: the left hand is only checked when the right hand holds no
        /// recognised stick. If both hands hold sticks, the right-hand stick's values are used.
        /// </summary>
        private static string GetActiveStickBaseCode(EntityPlayer ep)
        {
            var pathRight = ep?.RightHandItemSlot?.Itemstack?.Collectible?.Code?.Path;
            var baseR = NormalizeStickCode(pathRight);
            if (baseR != null) return baseR;

            var pathLeft = ep?.LeftHandItemSlot?.Itemstack?.Collectible?.Code?.Path;
            return NormalizeStickCode(pathLeft);
        }

        /// <summary>
        /// Returns the preloaded fractions for the stick. A null or unknown code falls to the
        /// default arm, (0, 0, false).
        /// </summary>
        private (float WalkAdd, float HungerDelta, bool AutoStep) SelectValues(string baseCode)
        {
            return baseCode switch
            {
                "walkingstick-crude" =>
                    (WalkAdd_Crude, HungerDelta_Crude, AutoStep_Crude),
                "walkingstick-blackthorn" =>
                    (WalkAdd_Blackthorn, HungerDelta_Blackthorn, AutoStep_Blackthorn),
                "walkingstick-shepherds" =>
                    (WalkAdd_Shepherds, HungerDelta_Shepherds, AutoStep_Shepherds),
                "walkingstick-witch" =>
                    (WalkAdd_Witch, HungerDelta_Witch, AutoStep_Witch),
                "walkingstick-cowskull" =>
                    (WalkAdd_Cow, HungerDelta_Cow, AutoStep_Cow),
                "walkingstick-lantern" =>
                    (WalkAdd_Lantern, HungerDelta_Lantern, AutoStep_Lantern),
                "walkingstick-reinforced" =>
                    (WalkAdd_Reinforced, HungerDelta_Reinforced, AutoStep_Reinforced),
                "walkingstick-architect" =>
                    (WalkAdd_Architect, HungerDelta_Architect, AutoStep_Architect),
                "walkingstick-sling" =>
                    (WalkAdd_Sling, HungerDelta_Sling, AutoStep_Sling),
                
                // walkingstick (base stick)
           
                "walkingstick" =>
                    (WalkAdd_Base, HungerDelta_Base, AutoStep_Base),
                                
                _ =>
                    (0f, 0f, false),
            };
        }

        /// <summary>
        /// Applies the buffs only when the player is not sprinting and holds a stick; otherwise it
        /// removes them. In both cases the client is sent the values now in effect, which are zeros
        /// when there is no buff.
        /// </summary>
        private void Recompute(IServerPlayer sp)
        {
            var ep = sp.Entity;
            if (ep == null) return;
            if (!subsByUid.TryGetValue(sp.PlayerUID, out var h)) return;

            var sprinting = ep.ServerControls.Sprint;

            var baseCode = GetActiveStickBaseCode(ep);

            var (walkAdd, hungerDelta, autoStep) = SelectValues(baseCode);

            // Example: walking with a default shepherd's stick sets walkspeed to +0.05 and
            // hungerrate to -0.15 under "walkingstick". Starting to sprint fires OnAction, and the
            // next Recompute takes the else branch and removes both.
            if (!sprinting && baseCode != null)
            {
                ep.Stats.Set(StatWalkCategory, StatSource, walkAdd);
                ep.Stats.Set(StatHungerCategory, StatSource, hungerDelta);

                var phys = ep.GetBehavior<EntityBehaviorControlledPhysics>();
                if (phys != null)
                {
                    if (autoStep)
                    {
                        // LastAutoStep stops the value from being re-saved on each recompute while
                        // the step height is already raised.
                        if (!h.LastAutoStep)
                        {
                            // A value is saved only if none is saved yet. This keeps the original
                            // step height from being overwritten by the raised 1.1.
                            if (!h.SavedStepHeight.HasValue)
                            {
                                h.SavedStepHeight = phys.StepHeight;
                            }
                            phys.StepHeight = 1.1f;
                            h.LastAutoStep = true;
                        }
                    }
                    else
                    {
                        // This covers switching from a stick with auto step to one without: the
                        // step height goes back to the saved value while the other buffs stay.
                        if (h.LastAutoStep)
                        {
                            if (h.SavedStepHeight.HasValue)
                            {
                                phys.StepHeight = h.SavedStepHeight.Value;
                            }
                            h.SavedStepHeight = null;
                            h.LastAutoStep = false;
                        }
                    }
                }

                // Sends the client the same values that were just applied on the server.
                WalkingStick.SendConfigTo(sp, walkAdd, hungerDelta, autoStep);
            }
            else
            {
                ep.Stats.Remove(StatWalkCategory, StatSource);
                ep.Stats.Remove(StatHungerCategory, StatSource);

                var phys = ep.GetBehavior<EntityBehaviorControlledPhysics>();
                // Step height is changed only if it is currently raised, so the entity's own value
                // is never overwritten when nothing was saved.
                if (phys != null && h.LastAutoStep)
                {
                    if (h.SavedStepHeight.HasValue)
                    {
                        phys.StepHeight = h.SavedStepHeight.Value;
                    }
                    h.SavedStepHeight = null;
                    h.LastAutoStep = false;
                }

                // Zeros are sent to the client because the buffs were just removed.
                WalkingStick.SendConfigTo(sp, 0f, 0f, false);
            }

            // With the Off Hand Penalty mod, a stick in the off hand carries no off-hand hunger penalty

            if (altOffhandPenaltyEnabled)
            {
                // This is checked apart from the sprint and right-hand logic above: any recognised
                // stick in the left hand gets its "offhand" hunger modifier replaced with 0.
                var leftStick = NormalizeStickCode(ep.LeftHandItemSlot?.Itemstack?.Collectible?.Code?.Path) != null;
                if (leftStick)
                {
                    ep.Stats.Remove(StatHungerCategory, "offhand");
                    ep.Stats.Set(StatHungerCategory, "offhand", 0f, true);
                }
            }
        }

        /// <summary>
        /// Removes both stat modifiers and writes back the saved step height if it is raised. It
        /// needs the Handlers entry, so callers run it before Detach.
        /// </summary>
        private void RestoreStepAndBuffs(IServerPlayer sp)
        {
            var ep = sp.Entity;
            if (ep != null)
            {
                ep.Stats.Remove(StatWalkCategory, StatSource);
                ep.Stats.Remove(StatHungerCategory, StatSource);

                if (subsByUid.TryGetValue(sp.PlayerUID, out var h) && h.LastAutoStep)
                {
                    var phys = ep.GetBehavior<EntityBehaviorControlledPhysics>();
                    if (phys != null && h.SavedStepHeight.HasValue)
                        phys.StepHeight = h.SavedStepHeight.Value;
                    h.SavedStepHeight = null;
                    h.LastAutoStep = false;
                }
            }
        }
    }
}
