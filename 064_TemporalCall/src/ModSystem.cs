/*
 * Drives temporal storm effects on both sides through one network channel named temporalsymphony.
 * On the server, a one-second tick listener reads StormData from the temporal stability system.
 * From it, the tick derives the days until the next storm and the days left in the current one,
 * then broadcasts warning, quake and roar packets and schedules temporal lightning. Admin chat
 * commands fire the same packets on demand. The client registers the same four message types, and
 * once the world exists it routes incoming packets to effect objects built at startup. Timer state
 * lives in local variables captured by the tick closure and the command handlers.
 */
using ProtoBuf;
using System;
using TemporalCall.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace TemporalCall
{
    /// <summary>
    /// Strength holds the storm's nextStormStrength cast to a byte; the client passes it on to the
    /// bell and visual effects.
    /// </summary>
    [ProtoContract]
    public class WarningPacket
    {
        // 0=Approaching 1=Imminent 2=Waning
        [ProtoMember(1)] public byte Type;
        [ProtoMember(2)] public byte Strength;
    }

    /// <summary>
    /// Sequence rises by one with each roar the server sends, but the client handler shown here
    /// does not read it.
    /// </summary>
    [ProtoContract]
    public class ThunderlordRoarPacket
    {
        [ProtoMember(1)] public int Sequence;
    }

    /// <summary>
    /// Every sender here sets BucketMs to 15000, 20000 or 25000, and the client hands it to the
    /// storm quake system's debug quake.
    /// </summary>
    [ProtoContract]
    public class TempQuakePacket
    {
        [ProtoMember(1)] public int BucketMs;
    }

    /// <summary>
    /// Holds the requesting player's floored block position and a random seed for the client
    /// particle burst.
    /// </summary>
    [ProtoContract]
    public class TempQuakeParticlesPacket
    {
        [ProtoMember(1)] public int X;
        [ProtoMember(2)] public int Y;
        [ProtoMember(3)] public int Z;
        [ProtoMember(4)] public int Seed;
    }

    public class TemporalCallModSystem : ModSystem
    {
        /// <summary>
        /// Set in StartServerSide, so TriggerWarning and all broadcasts depend on the server start
        /// having run first.
        /// </summary>
        private IServerNetworkChannel warnChan;
        private ICoreServerAPI sapi;
        /// <summary>
        /// Built lazily by the first warning packet, and reset to null each time the client starts.
        /// </summary>
        public ClientWarningEffects clientFx;
        private TemporalStormSoundtracks soundtracks;
        private TemporalStormQuakeSystem stormQuakes;

        /// <summary>
        /// Loads on both sides, with work split between StartServerSide and StartClientSide.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide side) => true;

        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);
            sapi = api;
            // Loaded before the tick listener, which reads the delay range and the hourly quake
            // chance from this config.
            TemporalSymphonyServerConfig.LoadOrCreate(api);
            RiftActivityWatcher.InitServer(api);

            // Registers the same message types, in the same order, as the client registration
            // below, so both ends agree on the message set.
            warnChan = api.Network
                .RegisterChannel("temporalsymphony")
                .RegisterMessageType<WarningPacket>()
                .RegisterMessageType<ThunderlordRoarPacket>()
                .RegisterMessageType<TempQuakePacket>();
            warnChan.RegisterMessageType<TempQuakeParticlesPacket>();

            var stab = api.ModLoader.GetModSystem<SystemTemporalStability>();
            // NaN marks a timer that is not armed yet; long.MinValue ensures the first hourly
            // quake check always sees a new hour.
            double nextTemporalLightningTotalDays = double.NaN;
            double thunderlordRoarCooldownSeconds = double.NaN;
            int thunderlordRoarSequence = 0;
            long lastPreImminentTempQuakeHour = long.MinValue;
            int lastPreImminentTempQuakeBucketMs = 0;

            // Picks 15, 20 or 25 seconds at random and never returns the same value twice in a
            // row. If the pick matches the last one, it shifts the index by 1 or 2, modulo 3. For
            // example, last 20000 with bucket 1 gives alternate 2 or 0, so the result is 25000 or
            // 15000. On the first call the last value is 0, so no reroll happens.
            int PickThunderDebugBucketMs()
            {
                int bucket = api.World.Rand.Next(3);
                int preferredBucket = bucket switch
                {
                    0 => 15000,
                    1 => 20000,
                    _ => 25000
                };

                if (preferredBucket == lastPreImminentTempQuakeBucketMs)
                {
                    int alternate = (bucket + 1 + api.World.Rand.Next(2)) % 3;
                    preferredBucket = alternate switch
                    {
                        0 => 15000,
                        1 => 20000,
                        _ => 25000
                    };
                }

                lastPreImminentTempQuakeBucketMs = preferredBucket;
                return preferredBucket;
            }

            // Draws a uniform delay in milliseconds from the configured range and divides it by
            // 86,400,000 ms per day. Because the result is added to Calendar.TotalDays, the delay
            // runs on the game calendar; for example, 30000 ms becomes about 0.000347 days.
            double NextTemporalLightningDelayDays()
            {
                int minMs = TemporalSymphonyServerConfig.TemporalBaseDelayMinMs;
                int maxMs = TemporalSymphonyServerConfig.TemporalBaseDelayMaxMs;
                double delayMs = minMs + (maxMs - minMs) * api.World.Rand.NextDouble();
                double delayDays = delayMs / (24d * 60d * 60d * 1000d);
                return delayDays;
            }

            // The result falls between 120 and 240 seconds; for example, a uniform draw of -0.5
            // gives 180 - 30 = 150 seconds.
            double NextThunderlordRoarCooldownSeconds()
            {
                // Random extra sway around a mean period of 3 minutes.
                double uniform = api.World.Rand.NextDouble() * 2.0 - 1.0; // [-1, +1]
                double offsetSeconds = uniform * 60.0;
                double cooldownSeconds = 180.0 + offsetSeconds;
                return cooldownSeconds < 1.0 ? 1.0 : cooldownSeconds;
            }

            // Notification is suppressed while the world runs and restored to 99 just before
            // saving, then suppressed again once the save has finished.
            api.Event.SaveGameLoaded += () => stab.StormData.stormDayNotify = -1;
            // The zero-millisecond callback defers the reset until after the current save handler,
            // rather than running it inline.
            api.Event.GameWorldSave += () =>
            {
                stab.StormData.stormDayNotify = 99;
                api.Event.RegisterCallback(dt => stab.StormData.stormDayNotify = -1, 0);
            };

            // 255 means outside both warning windows. Starting there means the first tick inside a
            // window sends its warning, even after a restart.
            byte lastPhase = 255;
            // Latch that keeps the waning bell to one send per active storm.
            bool waningSent = false;

            // Days left in the storm as of the previous tick, used to spot the moment it crosses
            // the 0.02 mark.
            double prevTleftActive = double.NaN;
            // Runs every 1000 ms; dtSec is the real time elapsed, which the roar countdown
            // subtracts.
            api.Event.RegisterGameTickListener(dtSec =>
            {
                var d = stab.StormData;

                // --- Approaching / Imminent warning (existing logic) ---
                double tLeft = d.nextStormTotalDays - api.World.Calendar.TotalDays;

                // Phase 1 covers 0.03 to 0.35 days before the storm and phase 0 covers 0.01 to
                // 0.02. The gaps fall to 255, so leaving one window and entering the next counts
                // as two changes. Note that phase 1 sends warning type 0 and phase 0 sends type 1.
                byte phase;
                if (tLeft > 0.03 && tLeft < 0.35) phase = 1; // Approaching
                else if (tLeft <= 0.02 && tLeft >= 0.01) phase = 0; // Imminent
                else phase = 255;

                // Warnings go out only when the phase changes; moving into 255 just records the
                // change. For example, tLeft falling from 0.031 to 0.029 moves from 1 to 255 and
                // sends nothing.
                if (phase != lastPhase)
                {
                    byte strength = (byte)d.nextStormStrength;
                    if (phase == 1) TriggerWarning(0, strength); // Approaching
                    if (phase == 0) TriggerWarning(1, strength); // Imminent
                    lastPhase = phase;
                }

                // --- Waning detection (storm ending) ---
                // Use stormActiveTotalDays and IGameCalendar.TotalDays for reliable timing.
                double sLeft = d.stormActiveTotalDays - api.World.Calendar.TotalDays;

                if (d.nowStormActive)
                {
                    // True when the previous tick had at least 0.02 days left and this one has
                    // less, for example 0.021 falling to 0.019.
                    bool crossedToEnding = !double.IsNaN(prevTleftActive) &&
                                           prevTleftActive >= 0.02 && sLeft < 0.02;

                    // Send Waning once when less than ~0.02 days of the storm remain, or when we detect the crossing
                    if (!waningSent && (sLeft < 0.02 || crossedToEnding))
                    {
                        TriggerWarning(2, (byte)d.nextStormStrength); // Waning
                        waningSent = true;
                    }
                }
                else
                {
                    // Reset latch per storm cycle
                    waningSent = false;
                    prevTleftActive = double.NaN; // avoid crossing between cycles
                }

                prevTleftActive = sLeft;

                bool stormActive = d.nowStormActive;
                double totalDays = api.World.Calendar.TotalDays;

                // Before a storm, while it is between 0.02 and 0.35 days away, rolls once per
                // in-game hour against the configured chance to broadcast a quake.
                if (!stormActive && tLeft > 0.02 && tLeft < 0.35)
                {
                    // Floors game hours, so TotalDays 10.51 gives hour 252; every tick within that
                    // hour is skipped after the first.
                    long currentHour = (long)Math.Floor(totalDays * 24d);
                    if (currentHour != lastPreImminentTempQuakeHour)
                    {
                        lastPreImminentTempQuakeHour = currentHour;

                        if (api.World.Rand.NextDouble() < TemporalSymphonyServerConfig.PreImminentTempQuakeHourlyChance)
                        {
                            warnChan.BroadcastPacket(new TempQuakePacket
                            {
                                BucketMs = PickThunderDebugBucketMs()
                            });
                        }
                    }
                }

                // The first active tick only arms the lightning timer. Each tick that reaches the
                // due time fires lightning and re-arms it from the current time.
                if (stormActive)
                {
                    if (double.IsNaN(nextTemporalLightningTotalDays))
                    {
                        nextTemporalLightningTotalDays = totalDays + NextTemporalLightningDelayDays();
                    }
                    else if (totalDays >= nextTemporalLightningTotalDays)
                    {
                        if (d.nowStormActive)
                        {
                            RiftActivityWatcher.TriggerTemporalLightning();
                        }

                        nextTemporalLightningTotalDays = totalDays + NextTemporalLightningDelayDays();
                    }
                }
                else
                {
                    // Cleared outside storms so the next storm starts by arming a fresh delay.
                    nextTemporalLightningTotalDays = double.NaN;
                }

                prevTleftActive = sLeft;

                // The first active tick arms a roar cooldown of 120 to 240 seconds, and each later
                // tick subtracts real elapsed seconds. When the cooldown hits zero, the tick
                // broadcasts a roar with the next sequence number, triggers roar lightning and
                // re-arms.
                if (stormActive)
                {
                    if (double.IsNaN(thunderlordRoarCooldownSeconds))
                    {
                        thunderlordRoarCooldownSeconds = NextThunderlordRoarCooldownSeconds();
                    }
                    else
                    {
                        thunderlordRoarCooldownSeconds -= dtSec;
                    }

                    if (!double.IsNaN(thunderlordRoarCooldownSeconds) && thunderlordRoarCooldownSeconds <= 0.0)
                    {
                        thunderlordRoarSequence++;
                        warnChan.BroadcastPacket(new ThunderlordRoarPacket { Sequence = thunderlordRoarSequence });
                        RiftActivityWatcher.TriggerThunderlordRoarLightning(false);
                        thunderlordRoarCooldownSeconds = NextThunderlordRoarCooldownSeconds();
                    }
                }
                else
                {
                    // Reset outside storms so each storm waits a full fresh cooldown before its
                    // first roar.
                    thunderlordRoarCooldownSeconds = double.NaN;
                }
            }, 1000);

            // Debug commands that need the controlserver privilege and drive the same packets and
            // triggers as the tick.
            api.ChatCommands
                .Create("tempsym")
                .RequiresPrivilege(Privilege.controlserver)
                .BeginSubCommand("approaching")
                    .HandleWith(_ =>
                    {
                        // Strength is read when the command runs, not when the warning fires 5
                        // seconds later.
                        var strength = (byte)stab.StormData.nextStormStrength;
                        api.Event.RegisterCallback(dt => TriggerWarning(0, strength), 5000);
                        return TextCommandResult.Success("Approaching warning debug scheduled in 5 seconds.");
                    })
                .EndSubCommand()
                .BeginSubCommand("imminent")
                    .HandleWith(_ =>
                    {
                        var strength = (byte)stab.StormData.nextStormStrength;
                        api.Event.RegisterCallback(dt => TriggerWarning(1, strength), 5000);
                        return TextCommandResult.Success("Imminent warning debug scheduled in 5 seconds.");
                    })
                .EndSubCommand()
                .BeginSubCommand("strike")
                    .HandleWith(_ =>
                    {
                        RiftActivityWatcher.TriggerApocalypticVortexCommand(0f);
                        return TextCommandResult.Success("Debugging lightning strikes, brace yourself...");
                    })
                .EndSubCommand()
                .BeginSubCommand("apocalyptic")
                    .HandleWith(_ =>
                    {
                        RiftActivityWatcher.TriggerApocalypticDebugEffect();
                        return TextCommandResult.Success("Debugging apocalyptic effects.");
                    })
                .EndSubCommand()
                .BeginSubCommand("quake")
                    .BeginSubCommand("15")
                        .HandleWith(_ =>
                        {
                            warnChan.BroadcastPacket(new TempQuakePacket { BucketMs = 15000 });
                            return TextCommandResult.Success("Debug quake 15s requested.");
                        })
                    .EndSubCommand()
                    .BeginSubCommand("20")
                        .HandleWith(_ =>
                        {
                            warnChan.BroadcastPacket(new TempQuakePacket { BucketMs = 20000 });
                            return TextCommandResult.Success("Debug quake 20s requested.");
                        })
                    .EndSubCommand()
                    .BeginSubCommand("25")
                        .HandleWith(_ =>
                        {
                            warnChan.BroadcastPacket(new TempQuakePacket { BucketMs = 25000 });
                            return TextCommandResult.Success("Debug quake 25s requested.");
                        })
                    .EndSubCommand()
                    .BeginSubCommand("particles")
                        .HandleWith(args =>
                        {
                            // Needs a player caller with a live entity; a caller without one gets
                            // an error.
                            if (args.Caller.Player is not IServerPlayer player || player.Entity == null)
                            {
                                return TextCommandResult.Error("No player entity available.");
                            }

                            // Math.Floor rounds negative coordinates down, so -0.5 becomes -1
                            // rather than 0.
                            int x = (int)Math.Floor(player.Entity.Pos.X);
                            int y = (int)Math.Floor(player.Entity.Pos.Y);
                            int z = (int)Math.Floor(player.Entity.Pos.Z);

                            warnChan.BroadcastPacket(new TempQuakeParticlesPacket
                            {
                                X = x,
                                Y = y,
                                Z = z,
                                Seed = sapi.World.Rand.Next()
                            });

                            return TextCommandResult.Success("Debug quake particles requested.");
                        })
                    .EndSubCommand()
                    .EndSubCommand()
                .BeginSubCommand("thunderlord")
                    .BeginSubCommand("show")
                        .HandleWith(_ =>
                        {
                            ThunderlordPatch.ForceThunderlordAppear(1f);
                            return TextCommandResult.Success("Thunderlord forced visible.");
                        })
                    .EndSubCommand()
                    .BeginSubCommand("hide")
                        .HandleWith(_ =>
                        {
                            ThunderlordPatch.ClearThunderlordForce();
                            return TextCommandResult.Success("Thunderlord visibility reset to vanilla.");
                        })
                    .EndSubCommand()
                    .BeginSubCommand("roar")
                        .HandleWith(_ =>
                        {
                            // Shares the sequence counter with automatic roars and restarts the
                            // cooldown, so no automatic roar follows right away.
                            warnChan.BroadcastPacket(new ThunderlordRoarPacket { Sequence = ++thunderlordRoarSequence });
                            RiftActivityWatcher.TriggerThunderlordRoarLightning(false);
                            thunderlordRoarCooldownSeconds = NextThunderlordRoarCooldownSeconds();
                            return TextCommandResult.Success("Thunderlord roar requested.");
                        })
                    .EndSubCommand()
                    .BeginSubCommand("idle")
                        .HandleWith(_ =>
                        {
                            ThunderlordPatch.TriggerThunderlordIdle();
                            return TextCommandResult.Success("Thunderlord idle requested.");
                        })
                    .EndSubCommand()
                    .BeginSubCommand("walk")
                        .HandleWith(_ =>
                        {
                            ThunderlordPatch.TriggerThunderlordWalk();
                            return TextCommandResult.Success("Thunderlord walk requested.");
                        })
                    .EndSubCommand();
        }

        /// <summary>
        /// Sends the warning to all clients. Type 1 (imminent) also triggers lightning through
        /// RiftActivityWatcher on the server.
        /// </summary>
        private void TriggerWarning(byte type, byte strength)
        {
            warnChan.BroadcastPacket(new WarningPacket { Type = type, Strength = strength });
            if (type == 1)
            {
                RiftActivityWatcher.TriggerImminentLightning();
            }
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);

            // Resets Thunderlord static state before patching and initializing for the new world.
            ThunderlordEffects.ResetForWorldSwitch();
            ThunderlordPatch.ResetForWorldSwitch();

            // Applies every Harmony patch in the assembly only once per process, regardless of how
            // many worlds are joined.
            TemporalCallHarmonyBootstrap.EnsurePatched();
            RiftActivityWatcher.InitClient(api);

            HotbarTemporalGearHider.Init(api);
            MachineGearRendererHider.Init(api);

            clientFx = null;
            var visuals = new ClientTemporalCallEffects();
            visuals.StartClientSide(api);

            soundtracks = new TemporalStormSoundtracks();
            soundtracks.Start(api);

            // Initialize LordParticles client-side.
            LordParticles.Init(api);

            stormQuakes = new TemporalStormQuakeSystem();
            stormQuakes.Start(api);

            TemporalQuakeCommandParticles.Init(api);

            // Same channel name and registration order as on the server.
            var chan = api.Network.RegisterChannel("temporalsymphony")
                .RegisterMessageType<WarningPacket>()
                .RegisterMessageType<ThunderlordRoarPacket>()
                .RegisterMessageType<TempQuakePacket>();
            chan.RegisterMessageType<TempQuakeParticlesPacket>();

            // Register client packet handlers after the world exists so SetMessageHandler
            // doesn't throw ChannelNotFoundException during early server->client connection.
            void RegisterClientMessageHandlers()
            {
                // Type 2 plays only the waning bell. Other types play their sound, and type 0 also
                // rings a strength-based bell before the visuals react.
                chan.SetMessageHandler<WarningPacket>(pkt =>
                {
                    if (pkt.Type == 2)
                    {
                        if (clientFx == null) clientFx = new ClientWarningEffects(api);
                        clientFx.TriggerWaningBell();
                        return;
                    }

                    if (clientFx == null) clientFx = new ClientWarningEffects(api);
                    clientFx.TriggerSound(pkt.Type);
                    if (pkt.Type == 0) clientFx.TriggerBell(pkt.Strength);

                    visuals.OnWarning(pkt);
                });

                chan.SetMessageHandler<ThunderlordRoarPacket>(pkt =>
                {
                    ThunderlordPatch.TriggerThunderlordRoar();
                });

                chan.SetMessageHandler<TempQuakePacket>(pkt =>
                {
                    // Null-conditional in case the packet arrives after the quake system has been
                    // cleared.
                    stormQuakes?.TriggerDebugQuake(pkt.BucketMs);
                });

                chan.SetMessageHandler<TempQuakeParticlesPacket>(pkt =>
                {
                    TemporalQuakeCommandParticles.Trigger(pkt.X, pkt.Y, pkt.Z, pkt.Seed);
                });
            }

            // With a player already present, handlers attach at once; otherwise they wait for
            // LevelFinalize.
            if (api.World?.Player != null)
            {
                RegisterClientMessageHandlers();
            }
            else
            {
                api.Event.LevelFinalize += RegisterClientMessageHandlers;
            }

            ThunderlordPatch.Init(api);
            ThunderlordEffects.Init(api);
        }

        /// <summary>
        /// Runs on both sides; the null-conditional calls cover the server, where the soundtrack
        /// and quake objects are never created.
        /// </summary>
        public override void Dispose()
        {
            ThunderlordEffects.ResetForWorldSwitch();
            ThunderlordPatch.ResetForWorldSwitch();
            stormQuakes?.Stop();
            soundtracks?.Stop();
            TemporalQuakeCommandParticles.Dispose();
            LordParticles.Dispose();
        }
    }
}
