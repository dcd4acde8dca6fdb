/*
 * Turns a held item into a fuel-fed flamethrower for Vintage Story. While right-click is held and
 * a short delay has passed, it sprays fire and smoke particles in a cone and lights the area on
 * the client. On the server the same use drains fuel, sets entities in the cone alight with fire
 * damage and, when the config allows, ignites blocks. Fuel is a double under "fuelSeconds" on the
 * item stack, topped up by merging temporal gears or items carrying a fuel attribute onto the
 * stick. The user hears their own sounds locally, while the server sends start, loop, stop and
 * empty packets to other players, whose static handlers play positional sounds keyed by entity id.
 * A use runs as Start, repeated Step, then Stop or Cancel, and Stop resets both the client fields
 * and the server's entity attributes.
 */
using System.Collections.Generic;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace WalkingStick
{
    /// <summary>
    /// Extends the base Item with fuel storage, refueling by stack merge, the flame use cycle and
    /// the client handlers for other players' flame sounds.
    /// </summary>
    public class ItemFennotraWalkingStick : Item
    {

        /// <summary>
        /// Defaults for the tunables below; OnLoaded replaces each with the item attribute of the
        /// same name when Attributes exists. flameRange is the reach of both particles and damage,
        /// and flameConeAngle is the full cone width in degrees, so 30 gives 15 degrees either side
        /// of the view.
        /// </summary>
        private float flameRange = 8f;
        private float flameConeAngle = 30f;
        private int particlesPerTick = 5;
        private float delayBeforeFire = 0.5f;
        private float damageMultiplier = 1f;
        /// <summary>
        /// Fuel is counted in game-calendar seconds of firing: with the defaults a full tank of
        /// 1440 lasts 1440 calendar seconds, and a single refuel fills it exactly.
        /// </summary>
        protected float fuelSecondsCapacity = 1440f;
        protected float fuelSecondsPerRefuel = 1440f;
        /// <summary>
        /// Used only by the smoke particles; the fire particles use a fixed average life of 0.5.
        /// </summary>
        private float fireParticleLifeLength = 0.4f;
        private float fireParticleSize = 0.3f;
        private float fireParticleSizeEvolve = -0.2f;
        /// <summary>
        /// Each color channel is multiplied by lightBrightness and lightRadius when the light is
        /// made, so the default red channel becomes 1 × 1.5 × 10 = 15.
        /// </summary>
        private float lightRadius = 10f;
        private float lightBrightness = 1.5f;
        private float lightColorR = 1f;
        private float lightColorG = 0.6f;
        private float lightColorB = 0.2f;
        /// <summary>
        /// Client-side state of the local user's current use: the sounds and the light are created
        /// in Start and Step and released in Stop, which also resets soundStartTime and
        /// isLoopPlaying.
        /// </summary>
        private ILoadedSound startSound;
        private ILoadedSound loopSound;
        private IPointLight flameLight;
        private float soundStartTime = 0f;
        private bool isLoopPlaying = false;
        
        // Server-side timing of each user's current use. One item instance serves every player,
        // so it is kept under these keys in the user's entity attributes.
        private const string ServerFireStartTimeKey = "fennotraFireStartTime";
        private const string ServerLoopStartedKey = "fennotraLoopStarted";
        /// <summary>
        /// Distance in blocks within which other players receive start, loop and empty packets;
        /// stop packets ignore it.
        /// </summary>
        private float soundBroadcastRange = 32f;
        /// <summary>
        /// Game-calendar seconds of the user's last fuel drain; 0 means no drain yet in this use,
        /// which Step treats as the first drain.
        /// </summary>
        private const string LastUsedTimeKey = "fennotraLastUsedTime";
        
        /// <summary>
        /// Client API captured when the handlers are registered; the static packet handlers need it
        /// to find entities and load sounds, and return early while it is null.
        /// </summary>
        private static ICoreClientAPI staticCapi;

        /// <summary>
        /// Reads the tunables from the item's attributes, falling back to the field defaults, then
        /// on the client registers the packet handlers for other players' flame sounds.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            
            if (Attributes != null)
            {
                flameRange = Attributes["flameRange"].AsFloat(8f);
                flameConeAngle = Attributes["flameConeAngle"].AsFloat(30f);
                particlesPerTick = Attributes["particlesPerTick"].AsInt(5);
                delayBeforeFire = Attributes["delayBeforeFire"].AsFloat(0.5f);
                damageMultiplier = Attributes["damageMultiplier"].AsFloat(1f);
                fuelSecondsCapacity = Attributes["fuelSecondsCapacity"].AsFloat(1440f);
                fuelSecondsPerRefuel = Attributes["fuelSecondsPerRefuel"].AsFloat(1440f);
                fireParticleLifeLength = Attributes["fireParticleLifeLength"].AsFloat(0.4f);
                fireParticleSize = Attributes["fireParticleSize"].AsFloat(0.3f);
                fireParticleSizeEvolve = Attributes["fireParticleSizeEvolve"].AsFloat(-0.2f);
                lightRadius = Attributes["lightRadius"].AsFloat(10f);
                lightBrightness = Attributes["lightBrightness"].AsFloat(1.5f);
                lightColorR = Attributes["lightColorR"].AsFloat(1f);
                lightColorG = Attributes["lightColorG"].AsFloat(0.6f);
                lightColorB = Attributes["lightColorB"].AsFloat(0.2f);
            }
            
            // Handlers are static and registered once per client channel, so a world joined after
            // leaving another in the same process gets them on its new channel, with its own API.
            // This also guards against repeat registration when several items share this class.
            // While the channel is null, a later OnLoaded can still register them.
            if (api.Side == EnumAppSide.Client && handlersChannel != WalkingStick.FlameClientChannel)
            {
                staticCapi = api as ICoreClientAPI;
                var clientChannel = WalkingStick.FlameClientChannel;
                if (clientChannel != null)
                {
                    clientChannel.SetMessageHandler<FlameStartPacket>(OnFlameStartReceived);
                    clientChannel.SetMessageHandler<FlameLoopPacket>(OnFlameLoopReceived);
                    clientChannel.SetMessageHandler<FlameStopPacket>(OnFlameStopReceived);
                    clientChannel.SetMessageHandler<FlameEmptyPacket>(OnFlameEmptyReceived);
                    handlersChannel = clientChannel;
                }
            }
        }

        /// <summary>
        /// Sounds for other players' flames, keyed by their entity id so a later loop or stop
        /// packet can fade the matching sound; static because the handlers are static.
        /// </summary>
        private static Dictionary<long, ILoadedSound> otherPlayerStartSounds = new Dictionary<long, ILoadedSound>();
        private static Dictionary<long, ILoadedSound> otherPlayerLoopSounds = new Dictionary<long, ILoadedSound>();
        private static IClientNetworkChannel handlersChannel;

        /// <summary>
        /// Runs when another player starts firing: clears any sounds still stored for that entity,
        /// then plays the start sound at the entity's position as it is when the packet arrives;
        /// the sound stays at that point afterwards.
        /// </summary>
        private static void OnFlameStartReceived(FlameStartPacket packet)
        {
            if (staticCapi == null) return;
            
            var entity = staticCapi.World.GetEntityById(packet.EntityId);
            if (entity == null) return;
            
            StopOtherPlayerSounds(packet.EntityId);
            
            // DisposeOnFinish is off so the stored sound stays usable until a loop or stop packet
            // fades and disposes it.
            var startSound = staticCapi.World.LoadSound(new SoundParams()
            {
                Location = new AssetLocation("walkingstick:sounds/fire"),
                ShouldLoop = false,
                Position = entity.Pos.XYZ.ToVec3f(),
                RelativePosition = false,
                DisposeOnFinish = false,
                Volume = 1.0f,
                Range = 32f
            });
            
            if (startSound != null)
            {
                startSound.Start();
                otherPlayerStartSounds[packet.EntityId] = startSound;
            }
        }

        /// <summary>
        /// Swaps the start sound for the looping sound once the server reports 14 seconds of use:
        /// the start sound fades over half a second and is disposed, and the loop plays until a
        /// stop packet.
        /// </summary>
        private static void OnFlameLoopReceived(FlameLoopPacket packet)
        {
            if (staticCapi == null) return;
            
            var entity = staticCapi.World.GetEntityById(packet.EntityId);
            if (entity == null) return;
            
            if (otherPlayerStartSounds.TryGetValue(packet.EntityId, out ILoadedSound startSnd))
            {
                startSnd.FadeOut(0.5f, (s) => s?.Dispose());
                otherPlayerStartSounds.Remove(packet.EntityId);
            }
            
            var loopSound = staticCapi.World.LoadSound(new SoundParams()
            {
                Location = new AssetLocation("walkingstick:sounds/fire-loop"),
                ShouldLoop = true,
                Position = entity.Pos.XYZ.ToVec3f(),
                RelativePosition = false,
                DisposeOnFinish = false,
                Volume = 1.0f,
                Range = 32f
            });
            
            if (loopSound != null)
            {
                loopSound.Start();
                otherPlayerLoopSounds[packet.EntityId] = loopSound;
            }
        }

        /// <summary>
        /// Needs no API check because it only touches the dictionaries; a stop for an entity with
        /// no stored sounds does nothing.
        /// </summary>
        private static void OnFlameStopReceived(FlameStopPacket packet)
        {
            StopOtherPlayerSounds(packet.EntityId);
        }

        /// <summary>
        /// Plays a one-shot empty sound at another player who tried to fire with no fuel; nothing
        /// is stored because the sound ends by itself.
        /// </summary>
        private static void OnFlameEmptyReceived(FlameEmptyPacket packet)
        {
            if (staticCapi == null) return;
            
            var entity = staticCapi.World.GetEntityById(packet.EntityId);
            if (entity == null) return;
            
            staticCapi.World.PlaySoundAt(
                new AssetLocation("walkingstick:sounds/fire-empty"),
                entity,
                null,
                true,
                32f,
                1.0f
            );
        }

        /// <summary>
        /// Fades each stored sound for the entity over 0.5 seconds and disposes it when the fade
        /// ends, and drops the key at once so a new start for the same entity can store fresh
        /// sounds.
        /// </summary>
        private static void StopOtherPlayerSounds(long entityId)
        {
            if (otherPlayerStartSounds.TryGetValue(entityId, out ILoadedSound startSound))
            {
                startSound.FadeOut(0.5f, (s) => s?.Dispose());
                otherPlayerStartSounds.Remove(entityId);
            }
            
            if (otherPlayerLoopSounds.TryGetValue(entityId, out ILoadedSound loopSound))
            {
                loopSound.FadeOut(0.5f, (s) => s?.Dispose());
                otherPlayerLoopSounds.Remove(entityId);
            }
        }

        /// <summary>
        /// Server only. Sends to every online player within soundBroadcastRange (32 blocks), and a
        /// stop to every online player, except the user, who already plays the sounds locally.
        /// </summary>
        private void BroadcastToOtherPlayers<T>(EntityAgent byEntity, T packet)
        {
            // Returns quietly on the client, where api is not a server API, and when the server
            // channel is not set up.
            var serverApi = api as Vintagestory.API.Server.ICoreServerAPI;
            if (serverApi == null) return;
            
            var channel = WalkingStick.FlameServerChannel;
            if (channel == null) return;
            
            var excludePlayer = (byEntity as EntityPlayer)?.Player as Vintagestory.API.Server.IServerPlayer;
            
            foreach (var player in serverApi.World.AllOnlinePlayers)
            {
                var serverPlayer = player as Vintagestory.API.Server.IServerPlayer;
                if (serverPlayer == null) continue;
                
                if (excludePlayer != null && serverPlayer.PlayerUID == excludePlayer.PlayerUID)
                    continue;
                
                if (serverPlayer.Entity == null) continue;
                
                // Distance runs from the listener's entity to the user; a player 40 blocks away
                // gets no start packet but does get the stop, so sounds started while they were
                // close still end.
                double distance = serverPlayer.Entity.Pos.DistanceTo(byEntity.Pos.XYZ);
                if (!(packet is FlameStopPacket) && distance > soundBroadcastRange) continue;
                
                channel.SendPacket(packet, serverPlayer);
            }
        }

        /// <summary>
        /// Returning null plays no third-person use animation when the tank is empty; otherwise the
        /// animation code ashspitter is used.
        /// </summary>
        public override string GetHeldTpUseAnimation(ItemSlot activeHotbarSlot, Entity byEntity)
        {
            // Don't play animation if out of fuel
            double fuelSeconds = GetFuelSeconds(activeHotbarSlot.Itemstack);
            if (fuelSeconds <= 0) return null;
            
            return "ashspitter";
        }

        /// <summary>
        /// Reads with GetDecimal and clamps at zero, so a missing attribute or a stored negative
        /// value reads as 0.
        /// </summary>
        public double GetFuelSeconds(ItemStack stack)
        {
            return Math.Max(0, stack.Attributes.GetDecimal("fuelSeconds", 0));
        }

        /// <summary>
        /// Writes the value as given, with no clamping or capacity check; TryMergeStacks checks
        /// capacity before calling it.
        /// </summary>
        public void SetFuelSeconds(ItemStack stack, double fuelSeconds)
        {
            stack.Attributes.SetDouble("fuelSeconds", fuelSeconds);
        }

        /// <summary>
        /// A negative amount drains fuel, and the sum is clamped at 0, so draining 5 from 3 stores
        /// 0.
        /// </summary>
        public void AddFuelSeconds(ItemStack stack, double fuelSeconds)
        {
            stack.Attributes.SetDouble("fuelSeconds", Math.Max(0, fuelSeconds + GetFuelSeconds(stack)));
        }

        /// <summary>
        /// Fuel value of one item of a possible refuel stack: any item whose code path is
        /// gear-temporal gives fuelSecondsPerRefuel, others give their walkingStickFuelSeconds item
        /// attribute, and an item without one gives 0.
        /// </summary>
        public float GetStackFuel(ItemStack stack)
        {
            if (stack.Collectible.Code.Path == "gear-temporal")
                return fuelSecondsPerRefuel;
            return stack.ItemAttributes?["walkingStickFuelSeconds"].AsFloat(0) ?? 0;
        }

        /// <summary>
        /// For a direct merge of a fuel item onto the stick, offers a quantity of 1 so one fuel
        /// item is taken per merge; non-fuel sources and other priorities use the base rules.
        /// </summary>
        public override int GetMergableQuantity(ItemStack sinkStack, ItemStack sourceStack, EnumMergePriority priority)
        {
            if (priority == EnumMergePriority.DirectMerge)
            {
                float sourceFuel = GetStackFuel(sourceStack);
                if (sourceFuel == 0) return base.GetMergableQuantity(sinkStack, sourceStack, priority);
                return 1;
            }
            return base.GetMergableQuantity(sinkStack, sourceStack, priority);
        }

        public override void TryMergeStacks(ItemStackMergeOperation op)
        {
            if (op.CurrentPriority == EnumMergePriority.DirectMerge)
            {
                float sourceFuel = GetStackFuel(op.SourceSlot.Itemstack);
                double currentFuel = GetFuelSeconds(op.SinkSlot.Itemstack);
                
                // Refuses a fill that would exceed capacity. With the defaults, capacity and
                // refuel are both 1440, so a stick holding even 0.05 fuel would reach 1440.05 and
                // is refused; a gear is accepted only into an empty tank.
                if (sourceFuel >0 && currentFuel + sourceFuel > fuelSecondsCapacity)
                {
                    if (api.Side == EnumAppSide.Client)
                    {
                        (api as ICoreClientAPI)?.TriggerIngameError(this, "walkingstickfull", Lang.Get("Empty the tank before refueling."));
                    }
                    op.MovedQuantity = 0;
                    return;
                }
                // Moves exactly one fuel item: the sink's fuel becomes the sum, one item leaves
                // the source slot, and the sink is marked dirty so the new value is synced.
                if (sourceFuel > 0 && currentFuel + sourceFuel <= fuelSecondsCapacity)
                {
                    SetFuelSeconds(op.SinkSlot.Itemstack, sourceFuel + currentFuel);
                    op.MovedQuantity = 1;
                    op.SourceSlot.TakeOut(1);
                    op.SinkSlot.MarkDirty();
                    return;
                }
            }
            // Reached for non-fuel sources and for merges other than a direct merge.
            base.TryMergeStacks(op);
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            double fuelSeconds = GetFuelSeconds(inSlot.Itemstack);
            // The format keeps at most one decimal, so 12.34 shows as 12.3.
            dsc.AppendLine(Lang.Get("Has {0:0.#} units of fuel", fuelSeconds));
            if (fuelSeconds <= 0)
            {
                dsc.AppendLine(Lang.Get("Add temporal gear to refuel"));
            }
        }

        /// <summary>
        /// Holding Ctrl hands the interaction to the base item. Otherwise an empty stick gives
        /// feedback only on the first event: an error and a sound on the client, and an empty
        /// packet to others from the server. A fueled stick plays the local start sound on the
        /// client, broadcasts the start and resets the loop timing on the server, and claims the
        /// interaction for this item.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            if (byEntity.Controls.CtrlKey)
            {
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
            }
            else
            {
                double fuelSeconds = GetFuelSeconds(slot.Itemstack);
                if (fuelSeconds <= 0)
                {
                    if (api.Side == EnumAppSide.Client && firstEvent)
                    {
                        (api as ICoreClientAPI)?.TriggerIngameError(this, "nofuel", Lang.Get("No fuel remaining. Add temporal gear to refuel."));
                        (api as ICoreClientAPI)?.World.PlaySoundAt(
                            new AssetLocation("walkingstick:sounds/fire-empty"),
                            byEntity,
                            null,
                            true,
                            32f,
                            1.0f
                        );
                    }
                    if (api.Side == EnumAppSide.Server && firstEvent)
                    {
                        BroadcastToOtherPlayers(byEntity, new FlameEmptyPacket { EntityId = byEntity.EntityId });
                    }
                }
                else
                {
                    if (api.Side == EnumAppSide.Client)
                    {
                        // The start sound is kept only in this field, so Stop can fade it;
                        // resetting soundStartTime and isLoopPlaying makes this use's loop timing
                        // begin from zero.
                        startSound = (api as ICoreClientAPI)?.World.LoadSound(new SoundParams()
                        {
                            Location = new AssetLocation("walkingstick:sounds/fire"),
                            ShouldLoop = false,
                            Position = byEntity.Pos.XYZ.ToVec3f(),
                            RelativePosition = true,
                            DisposeOnFinish = true,
                            Volume = 1.0f,
                            Range = 32f
                        });
                        startSound?.Start();
                        soundStartTime = 0;
                        isLoopPlaying = false;
                    }
                    
                    if (api.Side == EnumAppSide.Server)
                    {
                        BroadcastToOtherPlayers(byEntity, new FlameStartPacket { EntityId = byEntity.EntityId });
                        // Zero marks the start time as unset; the first server step past the delay
                        // fills it with the current calendar time.
                        byEntity.Attributes.SetDouble(ServerFireStartTimeKey, 0);
                        byEntity.Attributes.SetBool(ServerLoopStartedKey, false);
                    }
                    
                    handling = EnumHandHandling.PreventDefaultAction;
                }
            }
        }

        /// <summary>
        /// Called repeatedly while the button is held, and returning false ends the use. No fuel
        /// ends it at once. During the first delayBeforeFire seconds (0.5 by default) nothing
        /// fires, drains or spawns. After that the client keeps a light, sounds and particles
        /// following the view, while the server drains fuel, times the loop packet, spawns
        /// particles and applies fire.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            double fuelSeconds = GetFuelSeconds(slot.Itemstack);
            if (fuelSeconds <= 0)
            {
                return false;
            }

            if (secondsUsed < delayBeforeFire)
            {
                return true;
            }

            if (api.Side == EnumAppSide.Client)
            {
                // The light is made once per use, at the first step past the delay, and removed in
                // Stop.
                if (flameLight == null)
                {
                    var capi = api as ICoreClientAPI;
                    if (capi != null)
                    {
                        flameLight = new PointLight
                        {
                            Color = new Vec3f(
                                lightColorB * lightBrightness * lightRadius,
                                lightColorG * lightBrightness * lightRadius,
                                lightColorR * lightBrightness * lightRadius
                            ),
                            Pos = byEntity.Pos.XYZ
                        };
                        
                        capi.Render.AddPointLight(flameLight);
                    }
                }

                soundStartTime = secondsUsed;
                // The loop sound starts once per use, 14 seconds after the press; isLoopPlaying
                // keeps later steps from starting a second copy.
                if (soundStartTime >= 14.0f && !isLoopPlaying)
                {
                    isLoopPlaying = true;
                    loopSound = (api as ICoreClientAPI)?.World.LoadSound(new SoundParams()
                    {
                        Location = new AssetLocation("walkingstick:sounds/fire-loop"),
                        ShouldLoop = true,
                        Position = byEntity.Pos.XYZ.ToVec3f(),
                        RelativePosition = true,
                        DisposeOnFinish = true,
                        Volume = 1.0f,
                        Range = 32f
                    });
                    loopSound?.Start();
                }

                // The light sits 2 blocks ahead of the eyes along the view, further out than the
                // particle origin at 1 block.
                if (flameLight != null)
                {
                    Vec3f viewVector = byEntity.Pos.GetViewVector();
                    Vec3d dir = new Vec3d(viewVector.X, viewVector.Y, viewVector.Z).Normalize();
                    Vec3d startPos = byEntity.Pos.XYZ.Add(0, byEntity.LocalEyePos.Y, 0);
                    startPos = startPos.Add(dir.X * 2.0, dir.Y * 2.0, dir.Z * 2.0);
                    
                    ((PointLight)flameLight).UpdatePosition(startPos);
                }

                SpawnFlameParticles(byEntity, secondsUsed);
            }

            if (byEntity.World.Side == EnumAppSide.Server)
            {
                // Calendar hours times 3600 gives game-calendar seconds, so the server's drain and
                // loop timing follow the game clock rather than the secondsUsed that the client
                // uses.
                double currentTime = byEntity.World.Calendar.TotalHours * 3600;
                double lastUsedTime = byEntity.Attributes.GetDouble(LastUsedTimeKey);
                double fuelDrained = currentTime - lastUsedTime;
                
                // LastUsedTime is 0 at the first drain of a use because Stop resets it, so a flat
                // 0.05 is charged instead of the whole calendar time. Later steps charge the
                // calendar seconds since the previous drain; a move from hour 10.000 to 10.001
                // drains 3.6.
                if (lastUsedTime == 0)
                {
                    fuelDrained = 0.05;
                }

                // Drain fuel
                if (fuelDrained > 0)
                {
                    // Reached only for a positive difference; with a stalled calendar nothing is
                    // drained and LastUsedTime keeps its old value.
                    AddFuelSeconds(slot.Itemstack, -fuelDrained);
                    slot.MarkDirty();
                    byEntity.Attributes.SetDouble(LastUsedTimeKey, currentTime);
                }
                
                // Check for loop sound timing (after 14 seconds of continuous use)
                if (byEntity.Attributes.GetDouble(ServerFireStartTimeKey) == 0)
                {
                    byEntity.Attributes.SetDouble(ServerFireStartTimeKey, currentTime);
                }
                // The loop packet goes out once per use, when at least 14 calendar seconds have
                // passed since the first server step past the delay; ServerLoopStartedKey blocks
                // repeats until Start or Stop clears it.
                double elapsedTime = currentTime - byEntity.Attributes.GetDouble(ServerFireStartTimeKey);
                if (elapsedTime >= 14.0 && !byEntity.Attributes.GetBool(ServerLoopStartedKey))
                {
                    byEntity.Attributes.SetBool(ServerLoopStartedKey, true);
                    BroadcastToOtherPlayers(byEntity, new FlameLoopPacket { EntityId = byEntity.EntityId });
                }

                // Particles are spawned on both sides, but entity and block ignition happens only
                // here on the server.
                SpawnFlameParticles(byEntity, secondsUsed);
                IgniteTargets(byEntity, secondsUsed);
            }

            return true;
        }

        /// <summary>
        /// Ends a use on either side: the client fades its sounds over 0.5 seconds, clears the
        /// fields and removes the light; the server tells other players to stop and clears the loop
        /// timing.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (api.Side == EnumAppSide.Client)
            {
                if (startSound != null && startSound.IsPlaying)
                {
                    startSound.FadeOut(0.5f, (sound) => sound?.Dispose());
                }
                if (loopSound != null && loopSound.IsPlaying)
                {
                    loopSound.FadeOut(0.5f, (sound) => sound?.Dispose());
                }
                // The fields are cleared even when a sound had already finished, so the next Start
                // begins from a clean state.
                startSound = null;
                loopSound = null;
                isLoopPlaying = false;
                soundStartTime = 0f;
                
                var capi = api as ICoreClientAPI;
                if (capi != null && flameLight != null)
                {
                    capi.Render.RemovePointLight(flameLight);
                    flameLight = null;
                }
            }
            
            if (api.Side == EnumAppSide.Server)
            {
                BroadcastToOtherPlayers(byEntity, new FlameStopPacket { EntityId = byEntity.EntityId });
                byEntity.Attributes.SetDouble(ServerFireStartTimeKey, 0);
                byEntity.Attributes.SetBool(ServerLoopStartedKey, false);
            }

            // Runs on both sides, so the next use's first drain takes the flat 0.05 path.
            byEntity.Attributes.SetDouble(LastUsedTimeKey, 0);
        }

        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            // A cancelled use (such as a hotbar slot change) ends like a stop: the light and sounds
            // go, and the other players get the stop.
            bool cancelled = base.OnHeldInteractCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason);
            if (cancelled) OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel);
            return cancelled;
        }

        /// <summary>
        /// Spawns particlesPerTick pairs of fire and smoke particles at random points in the cone.
        /// The origin is at eye height, then 0.6 lower, 0.3 along the right vector (the view
        /// direction turned flat and perpendicular), and 1 block forward; IgniteTargets builds the
        /// same origin.
        /// </summary>
        private void SpawnFlameParticles(EntityAgent byEntity, float secondsUsed)
        {
            var rand = byEntity.World.Rand;
            Vec3f viewVector = byEntity.Pos.GetViewVector();
            Vec3d dir = new Vec3d(viewVector.X, viewVector.Y, viewVector.Z).Normalize();
            Vec3d startPos = byEntity.Pos.XYZ.Add(0, byEntity.LocalEyePos.Y, 0);
            Vec3d right = new Vec3d(-dir.Z, 0, dir.X).Normalize();
            startPos = startPos.Add(right.X * 0.3, -0.6, right.Z * 0.3);
            startPos = startPos.Add(dir.X * 1.0, dir.Y * 1.0, dir.Z * 1.0);

            Block fireBlock = byEntity.World.GetBlock(new AssetLocation("fire"));
            // Without the fire block or any of its particle properties, nothing is spawned, smoke
            // included.
            if (fireBlock?.ParticleProperties == null || fireBlock.ParticleProperties.Length == 0) return;

            for (int i = 0; i < particlesPerTick; i++)
            {
                // Each offset is uniform within half the cone angle either way: with 30 degrees,
                // (r − 0.5) × 30 lies between −15 and 15 degrees, then is converted to radians.
                float angleOffsetX = (float)(rand.NextDouble() - 0.5) * flameConeAngle * GameMath.DEG2RAD;
                float angleOffsetY = (float)(rand.NextDouble() - 0.5) * flameConeAngle * GameMath.DEG2RAD;
                
                Vec3d particleDir = dir.Clone();
                particleDir = RotateVector(particleDir, angleOffsetX, angleOffsetY);
                
                // The distance from the origin is uniform between 0 and flameRange, so particles
                // fill the cone along its whole length.
                float distanceRandom = (float)rand.NextDouble() * flameRange;
                Vec3d particlePos = startPos.Clone().Add(
                    particleDir.X * distanceRandom,
                    particleDir.Y * distanceRandom,
                    particleDir.Z * distanceRandom
                );

                // Fire particles
                var fireParticle = fireBlock.ParticleProperties[fireBlock.ParticleProperties.Length - 1].Clone();
                // Uses a clone of the fire block's last particle entry so the block's own
                // properties stay unchanged; each particle drifts at half the unit direction, with
                // a Gaussian spread of 0.3 on each axis.
                fireParticle.basePos = particlePos;
                fireParticle.Quantity.avg = 1.0f;
                fireParticle.Velocity = new NatFloat[]
                {
                    NatFloat.createGauss((float)(particleDir.X * 0.5), 0.3f),
                    NatFloat.createGauss((float)(particleDir.Y * 0.5), 0.3f),
                    NatFloat.createGauss((float)(particleDir.Z * 0.5), 0.3f)
                };
                fireParticle.LifeLength.avg = 0.5f;

                byEntity.World.SpawnParticles(fireParticle);

                // Smoke particles
                var smokeParticle = new AdvancedParticleProperties();
                // Smoke shares the fire particle's point and velocity but takes its life, size and
                // size change from the item attributes; gravity is set to zero so it does not
                // fall.
                smokeParticle.basePos = particlePos;
                smokeParticle.Quantity.avg = 1.0f;
                smokeParticle.Velocity = new NatFloat[]
                {
                    NatFloat.createGauss((float)(particleDir.X * 0.5), 0.3f),
                    NatFloat.createGauss((float)(particleDir.Y * 0.5), 0.3f),
                    NatFloat.createGauss((float)(particleDir.Z * 0.5), 0.3f)
                };
                smokeParticle.LifeLength.avg = fireParticleLifeLength;
                smokeParticle.Size.avg = fireParticleSize;
                smokeParticle.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, fireParticleSizeEvolve);
                smokeParticle.HsvaColor = new NatFloat[]
                {
                    NatFloat.createGauss(20, 20),
                    NatFloat.createGauss(255, 50),
                    NatFloat.createGauss(255, 50),
                    NatFloat.createGauss(255, 0)
                };
                smokeParticle.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -20);
                smokeParticle.GravityEffect = NatFloat.createGauss(0f, 0f);
                smokeParticle.ParticleModel = EnumParticleModel.Quad;
                smokeParticle.VertexFlags = 128;

                byEntity.World.SpawnParticles(smokeParticle);
            }
        }

        /// <summary>
        /// Server only: damages entities in the cone and, when the config's BlockIgnition is on,
        /// hands the same origin, direction, range and cone angle to FlameBlockIgniter. The config
        /// is fetched through LoadOrCreate on every call.
        /// </summary>
        private void IgniteTargets(EntityAgent byEntity, float secondsUsed)
        {
            Vec3f viewVector = byEntity.Pos.GetViewVector();
            Vec3d dir = new Vec3d(viewVector.X, viewVector.Y, viewVector.Z).Normalize();
            Vec3d startPos = byEntity.Pos.XYZ.Add(0, byEntity.LocalEyePos.Y, 0);
            Vec3d right = new Vec3d(-dir.Z, 0, dir.X).Normalize();
            startPos = startPos.Add(right.X * 0.3, -0.6, right.Z * 0.3);
            startPos = startPos.Add(dir.X * 1.0, dir.Y * 1.0, dir.Z * 1.0);

            IgniteEntitiesInCone(byEntity, startPos, dir);
            
            var config = WalkingStickFennotraConfig.LoadOrCreate(api as Vintagestory.API.Server.ICoreServerAPI);
            if (config.BlockIgnition)
            {
                FlameBlockIgniter.IgniteBlocksInCone(byEntity.World, startPos, dir, flameRange, flameConeAngle);
            }
        }

        /// <summary>
        /// Collects entities in the cone, then ignites and damages them after the search. The
        /// callback always returns false, so the search result is unused and the list fills as a
        /// side effect. The user is skipped. An entity's aim point is half its eye height above its
        /// position, and it counts when within flameRange and within half the cone angle of the
        /// view, such as 15 degrees for a 30-degree cone.
        /// </summary>
        private void IgniteEntitiesInCone(EntityAgent byEntity, Vec3d startPos, Vec3d direction)
        {
            var entities = new List<Entity>();
            
            byEntity.World.GetEntitiesAround(startPos, flameRange, flameRange, entity =>
            {
                if (entity.EntityId == byEntity.EntityId) return false;
                
                Vec3d entityCenter = entity.Pos.XYZ.Add(0, entity.LocalEyePos.Y / 2, 0);
                Vec3d toEntity = entityCenter.Sub(startPos);
                float distance = (float)toEntity.Length();
                
                if (distance > flameRange) return false;
                
                toEntity.Normalize();
                float dotProduct = (float)(direction.X * toEntity.X + direction.Y * toEntity.Y + direction.Z * toEntity.Z);
                // Both vectors are unit length, so the dot product is the cosine of the angle
                // between them; Acos gives radians, which are converted to degrees.
                float angle = (float)(System.Math.Acos(dotProduct) * 180.0 / System.Math.PI);
                
                if (angle <= flameConeAngle / 2)
                {
                    entities.Add(entity);
                }
                
                return false;
            });

            // Each hit deals 0.5 × damageMultiplier per server step, so damage per second depends
            // on how often steps arrive.
            foreach (var entity in entities)
            {
                entity.Ignite();
                entity.ReceiveDamage(new DamageSource()
                {
                    Source = EnumDamageSource.Internal,
                    Type = EnumDamageType.Fire,
                    SourceEntity = byEntity
                }, 0.5f * damageMultiplier);
            }
        }

        /// <summary>
        /// Turns vec first in the horizontal X–Z plane by angleY, then in the plane of Y and the
        /// turned Z by angleX, with both angles in radians. The locals named z and x hold the new X
        /// and Z, so the result is built as (z, y, x). Zero angles return the input unchanged.
        /// </summary>
        private Vec3d RotateVector(Vec3d vec, float angleX, float angleY)
        {
            double cosY = Math.Cos(angleY);
            double sinY = Math.Sin(angleY);
            double z = vec.X * cosY - vec.Z * sinY;
            double x = vec.X * sinY + vec.Z * cosY;
            
            double cosX = Math.Cos(angleX);
            double sinX = Math.Sin(angleX);
            double y = vec.Y * cosX - x * sinX;
            x = vec.Y * sinX + x * cosX;
            
            return new Vec3d(z, y, x);
        }

        /// <summary>
        /// Shows a single right-mouse hint whose text comes from the lang code heldhelp-flamethrow.
        /// </summary>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            return new WorldInteraction[]
            {
                new WorldInteraction()
                {
                    ActionLangCode = "heldhelp-flamethrow",
                    MouseButton = EnumMouseButton.Right
                }
            };
        }
    }

    /// <summary>
    /// Minimal light for the flame glow that holds only a color and a position; UpdatePosition has
    /// the same effect as setting Pos.
    /// </summary>
    public class PointLight : IPointLight
    {
        private Vec3d position;
        
        public Vec3f Color { get; set; }
        public Vec3d Pos
        {
            get { return position; }
            set { position = value; }
        }
        
        public void UpdatePosition(Vec3d newPos)
        {
            position = newPos;
        }
    }

    /// <summary>
    /// Network message telling other clients that an entity began firing; EntityId is its only
    /// field, serialized by ProtoBuf as member 1.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class FlameStartPacket
    {
        [ProtoBuf.ProtoMember(1)]
        public long EntityId;
    }
    
    /// <summary>
    /// Same shape as FlameStartPacket; only the class decides that the client switches to the
    /// looping sound.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class FlameLoopPacket
    {
        [ProtoBuf.ProtoMember(1)]
        public long EntityId;
    }
}
