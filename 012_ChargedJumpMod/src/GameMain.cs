/*
 * Adds a charged jump to Vintage Story. On the client, holding key code 51 while sneaking, or
 * while sprinting and moving, builds up a charge each tick; releasing it sets the player's upward
 * motion, and a sprint jump also gets a delayed forward push that ramps in. The server loads its
 * own JSON config and sends a ConfigSyncPacket to each player when they start playing, and again
 * when their ConfigHello arrives; the client copies those values over its local config. Charge and
 * jump animations play locally and are relayed to the server, which plays them on the sender's
 * entity. A Harmony postfix clears the game's Jump control while sprinting and moving without
 * sneaking, if the shared static flag allows it.
 */
using System;
using ProtoBuf;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using System.IO;
using System.Text.Json;

namespace ChargedJumpMod
{
    /// <summary>
    /// Empty marker message that the client sends on the config channel to ask the server for a
    /// fresh config snapshot.
    /// </summary>
    [ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
    public class ConfigHello { }

    /// <summary>
    /// Server-to-client config snapshot; protobuf-net numbers its public fields implicitly, so both
    /// sides must use this same class definition.
    /// </summary>
    [ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
    public class ConfigSyncPacket
    {
        public float maxCharge;
        public float chargeRate;
        /// <summary>
        /// Carries the config's enableSprintJump value, which ends up in
        /// ChargedJump.EnableSprintJumpSuppress.
        /// </summary>
        public bool sprintJumpSuppress;
    }

    /// <summary>
    /// Animation start/stop relay; the tags are explicit, so fields can be renamed without breaking
    /// the wire format.
    /// </summary>
    [ProtoContract]
    public class ChargeAnimPacket
    {
        [ProtoMember(1)] public bool start;
        /// <summary>
        /// Used only when start is true; stop packets send 0.
        /// </summary>
        [ProtoMember(2)] public float animSpeed;
        /// <summary>
        /// Empty or null makes the server fall back to the plain charge animation code.
        /// </summary>
        [ProtoMember(3)] public string animCode;
    }

    /// <summary>
    /// Shape of ChargedJumpConfig.json, read and written with System.Text.Json using these property
    /// names as they are.
    /// </summary>
    public class ChargedJumpConfig
    {
        /// <summary>
        /// Written into the JSON file as a note for whoever edits it; the code never reads it.
        /// </summary>
        public string Comment { get; set; } =
            "maxCharge controls the maximum charge for the jump. Careful, higher values may launch you into the stratospheere. " +
            "chargeRate controls the rate of charging the jump to max.";
        /// <summary>
        /// Upper clamp on charge, which is added directly to vertical motion. With the defaults, a
        /// full non-sprint jump gives 0.08 + 0.15 = 0.23.
        /// </summary>
        public float maxCharge { get; set; } = 0.15f;
        /// <summary>
        /// Amount added to charge on each OnTick call, not scaled by dt. With the defaults, 0.15 /
        /// 0.003 = 50 ticks, so about 1 second at the 20 ms tick.
        /// </summary>
        public float chargeRate { get; set; } = 0.003f;
        /// <summary>
        /// When false, sprint-charging is refused and the Harmony patch stops clearing Jump.
        /// </summary>
        public bool enableSprintJump { get; set; } = true;
    }

    /// <summary>
    /// Runs on both sides. The client handles input, charging, the jump impulse and animations; the
    /// server handles config sync and replays animations.
    /// </summary>
    public class ChargedJump : ModSystem
    {
        private ICoreClientAPI clientApi = null;
        private bool isChargingJump = false;
        /// <summary>
        /// Reset to 0 by PerformChargedJump and again in OnKeyUp.
        /// </summary>
        private float charge = 0f;
        /// <summary>
        /// Client-side settings; loaded from disk first, then overwritten by OnConfigSync without
        /// being saved.
        /// </summary>
        private ChargedJumpConfig config = new ChargedJumpConfig();
        private string ConfigFilePath = string.Empty;
        /// <summary>
        /// Server-side settings; the only source for BuildSnapshot.
        /// </summary>
        private ChargedJumpConfig serverConfig = new ChargedJumpConfig();
        private string ServerConfigFilePath = string.Empty;

        private const string ChannelName = "jumpdev_chargedjump";
        private const string ChargeAnimCode = "chargingjump";
        private const string ChargeAnimSprintCode = "chargingjumpsprint";
        private const string JumpAnimCode = "chargedjump";
        private const string CfgChannelName = "chargedjump:cfgsync";

        /// <summary>
        /// Static so the static Harmony patch class can read it; OnConfigSync and client startup
        /// write it.
        /// </summary>
        public static volatile bool EnableSprintJumpSuppress = true;

        /// <summary>
        /// Null on a dedicated server, and set to null in Dispose, so every send uses ?. to guard
        /// it.
        /// </summary>
        private IClientNetworkChannel clientChannel;
        private IServerNetworkChannel serverChannel;
        private ICoreServerAPI serverApi;
        private IClientNetworkChannel clientCfgChannel;
        private IServerNetworkChannel serverCfgChannel;

        // Timing of the forward impulse for sprint jumps
        private const int ForwardImpulseDelayMs = 135;
        /// <summary>
        /// Also sets the interval of the main OnTick listener, so charging advances once every 20
        /// ms.
        /// </summary>
        private const int ForwardRampTickMs = 20;      // ~50 Hz interval for ramp
        /// <summary>
        /// Time constant of the exponential ramp: about 63% of the forward push has been added 150
        /// ms after the ramp starts.
        /// </summary>
        private const float ForwardRampTauMs = 150f;   // ramp curve feel (ms)
        /// <summary>
        /// The ramp listener unregisters itself once this much time has passed, even if the target
        /// is not reached.
        /// </summary>
        private const int ForwardRampMaxMs = 1000;     // safety cutoff

        // tracking which animation we are currently playing for the charge loop
        private string activeAnimCode = ChargeAnimCode;

        /// <summary>
        /// Start runs on both client and server, so the animation channel and its message type are
        /// registered identically on each before the side-specific methods attach handlers.
        /// </summary>
        public override void Start(ICoreAPI api)
        {
            api.Network.RegisterChannel(ChannelName)
                .RegisterMessageType(typeof(ChargeAnimPacket));
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            // Must be set before LoadConfig, whose warning log goes through clientApi.
            clientApi = api;

            // Setup config path
            ConfigFilePath = System.IO.Path.Combine(api.GetOrCreateDataPath("ModConfig"), "ChargedJumpConfig.json");

            // Load configuration
            LoadConfig();

            // Seeds the flag from the local file; OnConfigSync replaces it once the server's
            // snapshot arrives.
            EnableSprintJumpSuppress = config.enableSprintJump;

            // Register message handler for receiving charge anim packets on clients
            clientChannel = api.Network.GetChannel(ChannelName)
                .SetMessageHandler<ChargeAnimPacket>(OnServerMessage);

            // The config channel registers both message types on both sides, so the two lists must
            // stay in the same order.
            clientCfgChannel = api.Network.RegisterChannel(CfgChannelName)
                .RegisterMessageType<ConfigSyncPacket>()
                .RegisterMessageType<ConfigHello>()
                .SetMessageHandler<ConfigSyncPacket>(OnConfigSync);

            // Asks for the snapshot once the level has finished loading. Together with the
            // server's PlayerNowPlaying push, this gives two chances for the client to receive the
            // config.
            clientApi.Event.LevelFinalize += () => {
                try { clientCfgChannel?.SendPacket(new ConfigHello()); } catch { }
            };

            // Register the hotkey
            clientApi.Input.RegisterHotKey("sneakjump", "Charge Jump", GlKeys.Space, HotkeyType.CharacterControls, false, false, false);

            // Register input events
            clientApi.Event.KeyDown += OnKeyDown;
            clientApi.Event.KeyUp += OnKeyUp;

            // One listener drives both the charge build-up and the landing detection in OnTick;
            // Dispose uses the stored id to remove it.
            tickListenerId = (int)clientApi.Event.RegisterGameTickListener(OnTick, ForwardRampTickMs);

            clientApi.World.Logger.Notification("ChargedJump mod loaded successfully.");
        }

        /// <summary>
        /// The client attaches this handler but ignores relayed animation packets.
        /// </summary>
        private void OnServerMessage(ChargeAnimPacket msg)
        {
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            serverApi = api;

            // Setup server config path and load/create server config
            ServerConfigFilePath = System.IO.Path.Combine(api.GetOrCreateDataPath("ModConfig"), "ChargedJumpConfig.json");
            // Reads from the same ModConfig file name as the client, using the server's data path.
            LoadOrCreateServerConfig(api);

            serverChannel = api.Network.GetChannel(ChannelName)
                .SetMessageHandler<ChargeAnimPacket>(OnClientChargePacket);

            serverCfgChannel = api.Network.RegisterChannel(CfgChannelName)
                .RegisterMessageType<ConfigSyncPacket>()
                .RegisterMessageType<ConfigHello>()
                .SetMessageHandler<ConfigHello>(OnConfigHello);

            // Pushes the server config to each player as they start playing; send errors are
            // swallowed so a failed send cannot break the join event.
            api.Event.PlayerNowPlaying += (player) => {
                try { serverCfgChannel?.SendPacket(BuildSnapshot(), player); } catch { }
            };
        }

        /// <summary>
        /// Replies only to the player who asked, with the current server values.
        /// </summary>
        private void OnConfigHello(IServerPlayer fromPlayer, ConfigHello e)
        {
            try { serverCfgChannel?.SendPacket(BuildSnapshot(), fromPlayer); } catch { }
        }

        private ConfigSyncPacket BuildSnapshot() => new ConfigSyncPacket {
            maxCharge = serverConfig.maxCharge,
            chargeRate = serverConfig.chargeRate,
            sprintJumpSuppress = serverConfig.enableSprintJump
        };

        private void LoadConfig()
        {
            // An empty path means startup has not set it; in that case SaveConfig also returns
            // early, so nothing is read or written.
            if (!string.IsNullOrEmpty(ConfigFilePath) && System.IO.File.Exists(ConfigFilePath))
            {
                try
                {
                    string jsonString = System.IO.File.ReadAllText(ConfigFilePath);
                    // A JSON literal null deserializes to null, so defaults are used instead. On a
                    // parse error the catch keeps whatever config already held, which at startup
                    // is the defaults.
                    config = JsonSerializer.Deserialize<ChargedJumpConfig>(jsonString) ?? new ChargedJumpConfig();
                }
                catch (Exception ex)
                {
                    clientApi?.World?.Logger?.Warning("Could not load config file, using default values. Error: " + ex.Message);
                }
            }
            else
            {
                // A missing file is created with the current, default values.
                SaveConfig();
            }
        }

        private void SaveConfig()
        {
            if (string.IsNullOrEmpty(ConfigFilePath)) return;
            try
            {
                string jsonString = JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true });
                // GetDirectoryName can return null, and the ?? turns that into an empty string
                // before the directory is created.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ConfigFilePath) ?? string.Empty);
                System.IO.File.WriteAllText(ConfigFilePath, jsonString);
            }
            catch (Exception ex)
            {
                clientApi?.World?.Logger.Error("Could not save config file: " + ex.Message);
            }
        }

        private void LoadOrCreateServerConfig(ICoreServerAPI api)
        {
            // Unlike the client loader, a failed read here resets serverConfig to defaults
            // explicitly.
            if (System.IO.File.Exists(ServerConfigFilePath))
            {
                try
                {
                    string jsonString = System.IO.File.ReadAllText(ServerConfigFilePath);
                    serverConfig = JsonSerializer.Deserialize<ChargedJumpConfig>(jsonString) ?? new ChargedJumpConfig();
                }
                catch (Exception ex)
                {
                    api.Logger.Warning($"[ChargedJump] Could not load server config. Using defaults. {ex.Message}");
                    serverConfig = new ChargedJumpConfig();
                }
            }
            else
            {
                try
                {
                    // If creating the directory or writing the file throws, serverConfig still
                    // holds defaults, so the server keeps running on defaults.
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ServerConfigFilePath) ?? string.Empty);
                    serverConfig = new ChargedJumpConfig();
                    string jsonString = JsonSerializer.Serialize(serverConfig, new JsonSerializerOptions { WriteIndented = true });
                    System.IO.File.WriteAllText(ServerConfigFilePath, jsonString);
                }
                catch (Exception ex)
                {
                    api.Logger.Warning($"[ChargedJump] Could not create server config file: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Applies the server's values in memory only, so the client's file on disk keeps its own
        /// values.
        /// </summary>
        private void OnConfigSync(ConfigSyncPacket pkt)
        {
            config.maxCharge = pkt.maxCharge;
            config.chargeRate = pkt.chargeRate;
            config.enableSprintJump = pkt.sprintJumpSuppress;

            EnableSprintJumpSuppress = config.enableSprintJump;
        }

        // Receives charge-animation packet from a client and plays it on that player's entity on the server
        private void OnClientChargePacket(IServerPlayer fromPlayer, ChargeAnimPacket packet)
        {
            // The sender or its entity may be gone, and then the packet is dropped.
            if (fromPlayer == null) return;
            var serverPlayer = fromPlayer.Entity;
            if (serverPlayer?.AnimManager == null) return;

            // Stop packets use the same fallback, so a stop with no code stops the plain charge
            // animation.
            string code = string.IsNullOrEmpty(packet.animCode) ? ChargeAnimCode : packet.animCode;

            try
            {
                if (packet.start)
                {
                    // When metadata exists for the code, it is cloned and given the requested
                    // speed, so the entry stored in AnimationsByMetaCode keeps its own speed.
                    // Otherwise the animation is started by code at its default speed, and only if
                    // it is not already running.
                    if (serverPlayer.Properties?.Client?.AnimationsByMetaCode != null && serverPlayer.Properties.Client.AnimationsByMetaCode.TryGetValue(code, out var meta))
                    {
                        var metaWithSpeed = meta.Clone();
                        metaWithSpeed.AnimationSpeed = packet.animSpeed;
                        serverPlayer.AnimManager.StartAnimation(metaWithSpeed);
                    }
                    else
                    {
                        if (!serverPlayer.AnimManager.IsAnimationActive(code))
                        {
                            serverPlayer.AnimManager.StartAnimation(code);
                        }
                    }
                }
                else
                {
                    if (serverPlayer.AnimManager.IsAnimationActive(code))
                    {
                        serverPlayer.AnimManager.StopAnimation(code);
                    }
                }
            }
            catch (Exception ex)
            {
                serverApi?.Logger?.Error("ChargedJump server animation packet handler failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts charging only when key code 51 is pressed while sneaking, or while sprinting and
        /// moving, and the player's vertical motion is exactly 0.
        /// </summary>
        private void OnKeyDown(KeyEvent e)
        {
            if (e.KeyCode != 51) return;

            EntityPlayer player = clientApi.World.Player?.Entity;
            if (player == null) return;

            bool canSneak = player.Controls.Sneak;
            bool canSneakSprint = player.Controls.Sprint && player.Controls.TriesToMove;

            // With suppression off, sprint-moving never starts a charge, even if sneak is also
            // held.
            if (!EnableSprintJumpSuppress && canSneakSprint) return;
            if (!(canSneak || canSneakSprint)) return;

            // The !isChargingJump check keeps key repeat from restarting the charge or resending
            // the start packet while the key is held.
            if (player.Pos.Motion.Y == 0 && !isChargingJump)
            {
                isChargingJump = true;

                if (canSneakSprint)
                {
                    // A sprint charge starts at 30% of max. With the default 0.15 that is 0.045,
                    // and Math.Max keeps any larger leftover value.
                    charge = Math.Max(charge, config.maxCharge * 0.3f);
                }

                float animSpeed = ComputeAnimSpeedFromChargeRate(config.chargeRate);
                // The chosen code is kept in activeAnimCode because release reads it to pick the
                // jump style and to stop the right animation.
                activeAnimCode = canSneakSprint ? ChargeAnimSprintCode : ChargeAnimCode;

                StartChargeAnimation(player, activeAnimCode, animSpeed);

                try
                {
                    clientChannel?.SendPacket(new ChargeAnimPacket { start = true, animSpeed = animSpeed, animCode = activeAnimCode });
                }
                catch (Exception ex)
                {
                    clientApi.World.Logger.Warning("Failed to send charge-start packet: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Every release of key code 51 resets the charge state, even when no charge was running.
        /// </summary>
        private void OnKeyUp(KeyEvent e)
        {
            if (e.KeyCode != 51) return;

            if (isChargingJump)
            {
                // Must run before activeAnimCode and charge are reset below, because it reads both
                // to choose the jump style and strength.
                PerformChargedJump();

                // Also depends on activeAnimCode still holding the code that was started in
                // OnKeyDown.
                StopChargeAnimation(clientApi.World.Player.Entity);

                try
                {
                    clientChannel?.SendPacket(new ChargeAnimPacket { start = false, animSpeed = 0f, animCode = activeAnimCode });
                }
                catch (Exception ex)
                {
                    clientApi.World.Logger.Warning("Failed to send charge-stop packet: " + ex.Message);
                }

                var player = clientApi.World.Player?.Entity;
                if (player != null)
                {
                    // The jump animation runs at normal speed. The three flags below hand it to
                    // OnTick, which stops it on a ledge grab or on landing.
                    StartChargeAnimation(player, JumpAnimCode, 1f);
                    jumpAnimActive = true;
                    landingArmed = false;
                    // Starting with lastOnGround true means a landing only counts after OnTick has
                    // first seen the player in the air.
                    lastOnGround = true;

                    try
                    {
                        clientChannel?.SendPacket(new ChargeAnimPacket { start = true, animSpeed = 1f, animCode = JumpAnimCode });
                    }
                    catch (Exception ex)
                    {
                        clientApi.World.Logger.Warning("Failed to send jump-start packet: " + ex.Message);
                    }
                }
            }

            isChargingJump = false;
            charge = 0f;
            activeAnimCode = ChargeAnimCode;
        }

        /// <summary>
        /// Called every 20 ms. The charge grows linearly by chargeRate per call, ignoring dt, and
        /// is clamped to maxCharge.
        /// </summary>
        private void OnTick(float dt)
        {
            if (isChargingJump)
            {
                charge += config.chargeRate;
                if (charge > config.maxCharge)
                {
                    charge = config.maxCharge;
                }
            }

            // Client-side: detect ledge grab or landing to stop the jump animation
            if (jumpAnimActive)
            {
                var localPlayer = clientApi.World?.Player?.Entity;
                if (localPlayer != null)
                {
                    var wa = localPlayer.WatchedAttributes;
                    // Either of these watched boolean attributes being true ends the jump
                    // animation at once and sends a stop to the server.
                    bool grabbedNow = wa != null && (wa.GetBool("catchledge:hanging", false) || wa.GetBool("catchledge:grabbing", false));
                    if (grabbedNow)
                    {
                        try
                        {
                            if (localPlayer.AnimManager.IsAnimationActive(JumpAnimCode))
                            {
                                localPlayer.AnimManager.StopAnimation(JumpAnimCode);
                            }
                            clientChannel?.SendPacket(new ChargeAnimPacket { start = false, animSpeed = 0f, animCode = JumpAnimCode });
                        }
                        catch {}
                        jumpAnimActive = false;
                        landingArmed = false;
                        return;
                    }

                    bool onGround = localPlayer.OnGround;

                    // Two phases. First, wait until the player leaves the ground, which arms the
                    // check. Then stop the animation on the first tick that goes from air back to
                    // ground. If the player never leaves the ground, the animation stays flagged
                    // as active.
                    if (!landingArmed)
                    {
                        if (!onGround)
                        {
                            landingArmed = true;
                        }
                        lastOnGround = onGround;
                    }
                    else
                    {
                        if (!lastOnGround && onGround)
                        {
                            try
                            {
                                if (localPlayer.AnimManager.IsAnimationActive(JumpAnimCode))
                                {
                                    localPlayer.AnimManager.StopAnimation(JumpAnimCode);
                                }
                                clientChannel?.SendPacket(new ChargeAnimPacket { start = false, animSpeed = 0f, animCode = JumpAnimCode });
                            }
                            catch (Exception ex)
                            {
                                clientApi?.World?.Logger?.Warning($"Failed to send jump-stop packet: {ex.Message}");
                            }
                            jumpAnimActive = false;
                            landingArmed = false;
                        }
                        lastOnGround = onGround;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the accumulated charge into motion. A sprint charge gives 0.08 + 0.8 × charge of
        /// vertical motion at once; for example, a full 0.15 charge gives 0.2. A normal charge
        /// gives 0.08 + charge.
        /// </summary>
        private void PerformChargedJump()
        {
            EntityPlayer player = clientApi.World.Player.Entity;
            if (player == null) return;

            bool isSprintJump = activeAnimCode == ChargeAnimSprintCode;
            if (isSprintJump)
            {
                // Instant take-off
                player.Pos.Motion.Y = 0.08f + (charge * 0.8f);

                // The forward target equals 1.2 × charge; for example, a full 0.15 charge gives
                // 0.18. The guard avoids dividing by zero when maxCharge is 0 or less. The value
                // is captured now, so the charge reset that follows does not affect it.
                float targetMag = config.maxCharge <= 0 ? 0f : config.maxCharge * 1.2f * (charge / config.maxCharge);

                // Waits 135 ms before the forward push starts, then registers a 20 ms ramp
                // listener that unregisters itself.
                clientApi.Event.RegisterCallback((dt0) =>
                {
                    var p = clientApi.World?.Player?.Entity;
                    if (p == null) return;
                    // Heading is read when the delayed callback fires, not at key release, and is
                    // then fixed for the rest of the ramp. Sin and Cos of the yaw give the X and Z
                    // parts of the push.
                    double yaw = p.Pos.Yaw; // capture heading once
                    float dirX = (float)Math.Sin(yaw);
                    float dirZ = (float)Math.Cos(yaw);

                    float applied = 0f;
                    float elapsedMs = 0f;
                    int listenerId = -1;

                    listenerId = (int)clientApi.Event.RegisterGameTickListener((dt) =>
                    {
                        elapsedMs += ForwardRampTickMs;
                        var pl = clientApi.World?.Player?.Entity;
                        if (pl == null) { clientApi.Event.UnregisterGameTickListener(listenerId); return; }

                        // Each step adds only the increase over what was already applied. For
                        // example, with a 0.18 target, the first tick (20 ms) has k ≈ 0.125 and
                        // adds about 0.0225, and by 150 ms the total is about 0.114.
                        float k = 1f - (float)Math.Exp(-(elapsedMs / ForwardRampTauMs));
                        float target = targetMag * k;
                        float delta = target - applied;
                        if (delta > 0f)
                        {
                            pl.Pos.Motion.X += dirX * delta;
                            pl.Pos.Motion.Z += dirZ * delta;
                            applied = target;
                        }

                        // With a 0.18 target, the remaining amount drops below 0.001 at around 780
                        // ms, so the 1000 ms cutoff only matters for larger targets.
                        if (elapsedMs >= ForwardRampMaxMs || (targetMag - applied) < 0.001f)
                        {
                            clientApi.Event.UnregisterGameTickListener(listenerId);
                        }
                    }, ForwardRampTickMs);
                }, ForwardImpulseDelayMs);
            }
            else
            {
                player.Pos.Motion.Y = 0.08f + charge;
            }

            // Cleared here as well as in OnKeyUp, so the charge is zero as soon as the jump has
            // been applied.
            charge = 0f;
        }

        /// <summary>
        /// Used for both the charge loop and the jump animation, on the local entity. It uses the
        /// same clone-with-speed or start-by-code logic as the server handler, with errors only
        /// logged.
        /// </summary>
        private void StartChargeAnimation(EntityPlayer entity, string code, float animationSpeed)
        {
            if (entity?.AnimManager == null) return;
            try
            {
                if (entity.Properties?.Client?.AnimationsByMetaCode != null && entity.Properties.Client.AnimationsByMetaCode.TryGetValue(code, out var meta))
                {
                    var metaWithSpeed = meta.Clone();
                    metaWithSpeed.AnimationSpeed = animationSpeed;
                    entity.AnimManager.StartAnimation(metaWithSpeed);
                }
                else
                {
                    if (!entity.AnimManager.IsAnimationActive(code))
                    {
                        entity.AnimManager.StartAnimation(code);
                    }
                }
            }
            catch (Exception ex)
            {
                clientApi.World.Logger.Error("Failed to start charge animation locally: " + ex.Message);
            }
        }

        /// <summary>
        /// Stops activeAnimCode and also whichever of the two charge codes it is not, so neither
        /// charge loop can keep running after release.
        /// </summary>
        private void StopChargeAnimation(EntityPlayer entity)
        {
            if (entity?.AnimManager == null) return;
            try
            {
                if (entity.AnimManager.IsAnimationActive(activeAnimCode))
                {
                    entity.AnimManager.StopAnimation(activeAnimCode);
                }
                if (activeAnimCode != ChargeAnimCode && entity.AnimManager.IsAnimationActive(ChargeAnimCode))
                {
                    entity.AnimManager.StopAnimation(ChargeAnimCode);
                }
                if (activeAnimCode != ChargeAnimSprintCode && entity.AnimManager.IsAnimationActive(ChargeAnimSprintCode))
                {
                    entity.AnimManager.StopAnimation(ChargeAnimSprintCode);
                }
            }
            catch (Exception ex)
            {
                clientApi.World.Logger.Error("Failed to stop charge animation locally: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the charge rate to animation speed linearly, so the default 0.003 gives 0.5, then
        /// clamps the result to 0.1 to 3. For example, 0.012 gives 2.0, 0.06 gives 10 and is
        /// clamped to 3, and a rate of 0 or less gives 0.5.
        /// </summary>
        private float ComputeAnimSpeedFromChargeRate(float rate)
        {
            if (rate <= 0f) return 0.5f;
            float speed = rate / 0.003f * 0.5f;
            if (speed < 0.1f) speed = 0.1f;
            if (speed > 3f) speed = 3f;
            return speed;
        }

        /// <summary>
        /// Client-side cleanup first removes the input handlers and the charge tick, then stops any
        /// charge or jump animation still playing. After that it clears the channel and server
        /// references on both sides.
        /// </summary>
        public override void Dispose()
        {
            if (clientApi != null)
            {
                clientApi.Event.KeyDown -= OnKeyDown;
                clientApi.Event.KeyUp -= OnKeyUp;

                if (tickListenerId != -1)
                {
                    clientApi.Event.UnregisterGameTickListener(tickListenerId);
                    tickListenerId = -1;
                }

                try
                {
                    StopChargeAnimation(clientApi.World?.Player?.Entity);
                    var playerEntity = clientApi.World?.Player?.Entity;
                    if (playerEntity != null && playerEntity.AnimManager.IsAnimationActive(JumpAnimCode))
                    {
                        playerEntity.AnimManager.StopAnimation(JumpAnimCode);
                    }
                }
                catch {}
            }

            clientChannel = null;
            serverChannel = null;
            serverApi = null;
            clientCfgChannel = null;
            serverCfgChannel = null;
        }

        /// <summary>
        /// -1 means no listener is registered, and Dispose checks for it before unregistering.
        /// </summary>
        private int tickListenerId = -1;

        // tracks whether we are playing the jump animation on this client
        private bool jumpAnimActive = false;

        // landing detection helpers
        private bool landingArmed = false;
        /// <summary>
        /// On-ground state from the previous tick, compared against the current one to detect the
        /// air-to-ground transition.
        /// </summary>
        private bool lastOnGround = true;
    }

    /// <summary>
    /// Applies every Harmony patch class in this assembly when the mod starts, and removes only the
    /// patches under the same id when it is disposed.
    /// </summary>
    public class RunJumpSuppressorSystem : ModSystem
    {
        private HarmonyLib.Harmony? _harmony;

        public override void Start(ICoreAPI api)
        {
            _harmony = new HarmonyLib.Harmony("lansatia.chargedjump.suppressrunjump");
            _harmony.PatchAll();
        }

        public override void Dispose()
        {
            _harmony?.UnpatchAll("lansatia.chargedjump.suppressrunjump");
        }
    }

    /// <summary>
    /// A Harmony postfix runs after the game's own OnGameTick for player controls, so it can clear
    /// the Jump control the game has just set.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(Vintagestory.Client.NoObf.SystemPlayerControl), "OnGameTick")]
    internal static class SuppressRunJump_Client
    {
        static void Postfix(object __instance)
        {
            // Reads the non-public field named game by reflection, since the patch only receives
            // the instance as an object.
            var fld = HarmonyLib.AccessTools.Field(__instance.GetType(), "game");
            var game = (Vintagestory.Client.NoObf.ClientMain)fld.GetValue(__instance);
            var player = game?.EntityPlayer;
            if (player == null) return;
            // Checked after the player lookup; EnableSprintJumpSuppress comes from the config,
            // either the local file or the server snapshot.
            if (!ChargedJump.EnableSprintJumpSuppress) return;

            // While mounted, the mount's controls are the ones changed.
            var controls = player.MountedOn == null ? player.Controls : player.MountedOn.Controls;
            // Only sprint-moving without sneak is affected. Sneaking leaves Jump alone, so those
            // jumps still reach the game.
            if (controls.Sprint && controls.TriesToMove && !controls.Sneak)
            {
                controls.Jump = false;
            }
        }
    }
}
