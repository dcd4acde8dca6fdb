/*
 * Implements a client-triggered dodge. Pressing left Alt checks the cooldown and player state,
 * computes a push vector scaled by the walkspeed stat, and the next client tick adds it to the
 * player's motion once. The client picks one of four directional animation codes, plays it locally
 * and sends it on the animation channel. The server tries to charge stamina through the vigor mod
 * by reflection and relays the packet to the other clients, which play it on the matching player.
 * Settings come from a JSON file that the server loads and sends to each joining player, while a
 * single-player client reads its own copy.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Reflection;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace DodgeMaster;

/// <summary>
/// Holds the sender's player UID and the animation code to play; the protobuf field numbers must
/// stay the same on client and server.
/// </summary>
[ProtoContract] public class DodgeAnimationPacket { [ProtoMember(1)] public string PlayerUID { get; set; } = ""; [ProtoMember(2)] public string Code { get; set; } = ""; }

/// <summary>
/// Клиентская часть анимации уклонения.
/// • регистрирует канал
/// • отправляет на сервер свой анимкод
/// • проигрывает анимацию на себе или на удалённом игроке
/// </summary>
public class DodgeAnimationSystem
{
    /// <summary>
    /// The server registers this channel with a repeated literal, so both names must stay
    /// identical.
    /// </summary>
    public const string AnimChannelName = "dodgeMasterAnim";
    private readonly ICoreClientAPI capi;

    public DodgeAnimationSystem(ICoreClientAPI api)
    {
        capi = api;

        var chan = capi.Network
            .RegisterChannel(AnimChannelName)
            .RegisterMessageType<DodgeAnimationPacket>()
            .SetMessageHandler<DodgeAnimationPacket>(OnDodgePacket);
    }

    /// <summary>Локальный вызов при кнопке «Dodge».</summary>
    public void SendDodge(string code)
    {
        var pkt = new DodgeAnimationPacket { PlayerUID = capi.World.Player.PlayerUID, Code = code };
        capi.Network.GetChannel(AnimChannelName).SendPacket(pkt);
    }

    /// <summary>Принято от сервера – ищем игрока и проигрываем.</summary>
    private void OnDodgePacket(DodgeAnimationPacket pkt)
    {
        // A packet for a player who is offline or has no loaded entity is dropped.
        var plr = capi.World.AllOnlinePlayers.FirstOrDefault(p => p.PlayerUID == pkt.PlayerUID)?.Entity;
        if (plr == null) return;
        PlayDodgeAnimation(plr, pkt.Code);
    }

    /// <summary>Центральный метод, создающий и запускающий AnimationMetaData.</summary>
    public static void PlayDodgeAnimation(Entity entity, string code)
    {
        // Code doubles as the animation name, so it must exist in the player shape; the arms weigh
        // 25 against 10 elsewhere, and every element is blended AddAverage.
        var anim = new AnimationMetaData
        {
            Animation = code,
            Code = code,
            EaseInSpeed = 15f,
            EaseOutSpeed = 15f,
            Weight = 10f,
            BlendMode = EnumAnimationBlendMode.AddAverage,
            ElementWeight = new Dictionary<string, float>
            {
                ["UpperTorso"] = 10,
                ["LowerTorso"] = 10,
                ["Head"] = 10,
                ["UpperArmR"] = 25,
                ["UpperArmL"] = 25,
                ["UpperFootR"] = 10,
                ["LowerFootR"] = 10,
                ["UpperFootL"] = 10,
                ["LowerFootL"] = 10
            },
            ElementBlendMode = new Dictionary<string, EnumAnimationBlendMode>
            {
                ["UpperTorso"] = EnumAnimationBlendMode.AddAverage,
                ["LowerTorso"] = EnumAnimationBlendMode.AddAverage,
                ["Head"] = EnumAnimationBlendMode.AddAverage,
                ["UpperArmR"] = EnumAnimationBlendMode.AddAverage,
                ["UpperArmL"] = EnumAnimationBlendMode.AddAverage,
                ["UpperFootR"] = EnumAnimationBlendMode.AddAverage,
                ["LowerFootR"] = EnumAnimationBlendMode.AddAverage,
                ["UpperFootL"] = EnumAnimationBlendMode.AddAverage,
                ["LowerFootL"] = EnumAnimationBlendMode.AddAverage
            }
        };
            
        entity.AnimManager.StartAnimation(anim.Init());
    }
}


/// <summary>
/// Carries the whole config as JSON text, so new settings need no new protobuf fields.
/// </summary>
[ProtoContract] public class ConfigPacket { [ProtoMember(1)] public string Json = ""; }

/// <summary>
/// Главный ModSystem – клиент и сервер.
/// Настройки читаются на сервере и рассылаются клиентам.
/// </summary>
public class DodgeMasterMod : ModSystem
{
    // 1. ПОЛЯ
    private const string ConfigChannel = "dodgeMasterCfg";
    /// <summary>
    /// Starts as the class defaults and is replaced wholesale by the server file, the config packet
    /// or the single-player local file.
    /// </summary>
    private DodgeMasterConfig cfg = new();
    private ICoreClientAPI capi;
    private ICoreServerAPI sapi;

    private DodgeAnimationSystem animSystem;           // синхронизация анимации

    /// <summary>
    /// Set by the hotkey and cleared by the next tick, so each accepted press pushes the player
    /// once.
    /// </summary>
    private bool isDodging;
    /// <summary>
    /// Measured in seconds of world elapsed time; because it starts at zero, no dodge passes until
    /// the clock exceeds DodgeCooldown.
    /// </summary>
    private double lastDodgeTime;
    private Vec3d dodgeDir = new();

    // ---- ОБЩИЙ СТАЙЛ: Vigor ----
    private static bool vigorWarned = false;        // чтобы не спамить логом



    private const float VigorDodgeCost = 20f;
    private const bool VigorIgnoreFatigue = false;

    // 2. CLIENT SIDE
    public override void StartClientSide(ICoreClientAPI api)
    {
        capi = api;

        // ---------- 1. Зарегистрировать канал ----------
        var cfgChan = api.Network
        .RegisterChannel(ConfigChannel)
        .RegisterMessageType<ConfigPacket>();

        // Single-player registers no config packet handler and relies on the local file alone.
        if (api.IsSinglePlayer)
        {
            // — offline «песочница» —
            var localPath = Path.Combine(api.GetOrCreateDataPath("ModConfig"),
                                         "DodgeMasterConfig.json");
            LoadOrCreateLocalCfg(localPath);          // своя версия метода для клиента
        }
        else
        {
            // — настоящий мульти-плеер —
            cfgChan.SetMessageHandler<ConfigPacket>(pkt =>
            {
                // JSON null falls back to the class defaults, not to the previous config.
                cfg = JsonSerializer.Deserialize<DodgeMasterConfig>(pkt.Json) ?? new();
                api.Logger.Notification("[DodgeMaster] server config applied");
            });
        }

        // ---------- 3. Анимации ----------
        animSystem = new DodgeAnimationSystem(api);   // channel "dodgeMasterAnim"

        // ---------- 4. Хоткей «Dodge / Dash» (левый Alt) ----------
        api.Input.RegisterHotKey(
            "dodgeAlt",
            "Dodge / Dash",
            GlKeys.AltLeft,
            HotkeyType.GUIOrOtherControls,
            false, false, false
        );

        api.Input.SetHotKeyHandler("dodgeAlt", _ =>
        {
            if (!CanDodge()) return true;        // хост/плагин не дал

            // ▸ расчёт вектора
            CalcDodgeDirection();

            // ▸ визуал / эффекты
            isDodging = true;
            // Uses the same seconds clock as CanDodge, so the cooldown counts from this moment.
            lastDodgeTime = api.World.ElapsedMilliseconds / 1000.0;
            PlayWhoosh();

            // ▸ выбираем source для анимации (relative to player facing)
           // 1) достаём игрока
            var pl  = api.World.Player.Entity;
            // Forward (sin, 0, cos) and right (cos, 0, -sin) are perpendicular horizontal unit
            // vectors built from the yaw.
            var yaw = pl.Pos.Yaw;

            // 2) eye‑space basis
            var forward = new Vec3d( Math.Sin(yaw), 0, Math.Cos(yaw) ).Normalize();
            var right   = new Vec3d( Math.Cos(yaw), 0, -Math.Sin(yaw) ).Normalize();

            // 3) уклон в локальных координатах
            var dir = new Vec3d(dodgeDir.X, dodgeDir.Y, dodgeDir.Z).Normalize();

            // 4) dot‑product по каждой оси
            double dotF =  forward.Dot(dir);
            double dotB = -dotF;
            double dotR =  right.Dot(dir);
            double dotL = -dotR;

            // 5) выбираем кода, как в DodgeRoll
            string code = "dodgef";
            // The largest projection picks the code, and a later candidate wins only if it is
            // strictly larger. For dir equal to forward, dotF 1, dotB -1, dotR 0 and dotL 0 give
            // dodgef.
            float  max  = (float)dotF;
            if (dotB > max) { max = (float)dotB; code = "dodgeb"; }
            if (dotR > max) { max = (float)dotR; code = "dodgel"; }
            if (dotL > max) { max = (float)dotL; code = "dodger"; }

            // The server's broadcast excludes the sender, so the local player plays the animation
            // directly on the next line.
            animSystem.SendDodge(code);
            DodgeAnimationSystem.PlayDodgeAnimation(pl, code);
            
            return true;
        });

        // ---------- 6. Добавляем GameTick-listener ----------
        api.Event.RegisterGameTickListener(OnGameTick, 20);  // ~50‑60 Hz
    }

    // 3. SERVER SIDE
    public override void StartServerSide(ICoreServerAPI api)
    {
        sapi = api;

        // ---------- 1. Загружаем или создаём файл конфигов и отправка клиентам - ОБЩИЙ ----------
        var cfgPath = Path.Combine(api.GetOrCreateDataPath("ModConfig"),
                                "DodgeMasterConfig.json");
        cfg = LoadOrCreateServerCfg(api, cfgPath);

        var configChan = api.Network
        .RegisterChannel(ConfigChannel)
        .RegisterMessageType<ConfigPacket>();  // handler не нужен

        // Serialized once at startup, so each joining player gets the config as it was loaded
        // then.
        var cfgPkt = new ConfigPacket { Json = JsonSerializer.Serialize(cfg) };
        api.Event.PlayerJoin += p => configChan.SendPacket(cfgPkt, p);

        // --------- 2. Отправляем анимации ---------
        var animChan = api.Network.RegisterChannel("dodgeMasterAnim")
                        .RegisterMessageType<DodgeAnimationPacket>();

        // Each dodge packet first tries to charge the sender stamina, then is relayed to all other
        // clients.
        animChan.SetMessageHandler<DodgeAnimationPacket>((serverPlayer, packet) =>
        {
            // ← здесь это "генератор" serverPlayer
            TryConsumeVigorStamina(serverPlayer);
            animChan.BroadcastPacket(packet, serverPlayer);
        });
    }

    // --- КЛИЕНТСКИЙ ТИК -------------------------------------

    private void OnGameTick(float _)
    {
        var plr = capi?.World.Player?.Entity;
        if (plr == null || !isDodging) return;

        // безпреречный толчок
        plr.Pos.Motion.Add(dodgeDir);
        // Clearing here limits the impulse to one addition instead of one per 20 ms tick.
        isDodging = false;
    }

    // --- ПРОВЕРКИ КД / СОСТОЯНИЯ ----------------------------

    private bool CanDodge()
    {
        var plr = capi?.World.Player?.Entity;
        if (plr == null) return false;

        // Example: with the default 1.5 s cooldown, a last dodge at 10.0 s and a current time of
        // 11.2 s, the 1.2 s gap refuses the dodge; at 11.5 s it passes.
        double currentTime = capi.World.ElapsedMilliseconds / 1000.0;
        if (currentTime - lastDodgeTime < cfg.DodgeCooldown) return false;

        bool onGround     = plr.OnGround;
        // Motion longer than 0.01 counts as moving, and vertical speed below -0.1 counts as
        // falling.
        bool moving       = plr.Pos.Motion.Length() > 0.01;
        bool falling      = plr.Pos.Motion.Y < -0.1;
        bool inWater      = IsInWater(plr);

        if (inWater) return false;
        if (!moving && !cfg.DodgeForwardWhenStationary) return false;
        // Airborne dodges need DodgeInAir and must not be falling, so a rising player still
        // qualifies.
        if (!onGround && (!cfg.DodgeInAir || falling)) return false;

        return true;
    }

    // --- НАПРАВЛЕНИЕ ----------------------------------------

    /// Добавляет "walkspeed %"
    private void CalcDodgeDirection()
    {
        var plr = capi!.World.Player!.Entity!;
        dodgeDir.Set(0, 0, 0);

        double walkValue = plr.Stats.GetBlended("walkspeed");
        // A walkspeed stat of zero or below would cancel the dodge, so it is treated as 1.
        if (walkValue <= 0) walkValue = 1;                                     // защита при «замороженном» игроке

        // DodgeSpeed is a percent of walkspeed: the default 100.5 with walkspeed 1 gives 100.5 * 1
        // / 100 = 1.005.
        double speedMul  = (cfg.DodgeSpeed) * (walkValue / 100.0);

        bool hasMotion = plr.Pos.Motion.Length() > 0.01;

        // On the ground the push follows current motion, vertical part included, normalized to
        // length one; a stationary player without DodgeForwardWhenStationary keeps a zero vector.
        if (plr.OnGround)
        {
            if (hasMotion)
                dodgeDir.Set(plr.Pos.Motion).Normalize();
            else if (cfg.DodgeForwardWhenStationary)
            {
                double yaw = plr.Pos.Yaw;
                dodgeDir.Set(Math.Sin(yaw), 0, Math.Cos(yaw));
            }
            dodgeDir.Mul(speedMul);
        }
        else // в воздухе
        {
            // In the air the push always follows the facing at a fifth of the strength, which is
            // 0.201 with the defaults.
            double yaw = plr.Pos.Yaw;
            dodgeDir.Set(Math.Sin(yaw), 0, Math.Cos(yaw))
                    .Mul(speedMul / 5.0);                 // меньший импульс
        }
    }

    // --- ВСПОМОГАТЕЛЬНОЕ -------------------------------------

    private static bool IsInWater(Entity e)
    {
        // Returns true when the block at the entity's position or the one below has liquid code
        // water; a null block counts as dry.
        var blockAcc = e.World.BlockAccessor;
        var cur      = blockAcc.GetBlock(e.Pos.AsBlockPos);
        var below    = blockAcc.GetBlock(e.Pos.AsBlockPos.DownCopy(1));
        return (cur   ?.LiquidCode == "water") || (below?.LiquidCode == "water");
    }

    private void PlayWhoosh()
    {
        var plr = capi?.World.Player;
        if (plr == null) return;

        // Vintage Story: короткий свист = страйк1.ogg без громоподобного баллистического эха
        capi.World.PlaySoundAt(
            new AssetLocation("sounds/player/strike1.ogg"),
            plr.Entity, null );
    }

    // ---------- локальная offline-конфигурация ----------
    private void LoadOrCreateLocalCfg(string path)
    {
        // A missing file is created from the current cfg; a null parse or a parse error keeps the
        // current cfg, and the error is logged.
        if (File.Exists(path))
        {
            try { cfg = JsonSerializer.Deserialize<DodgeMasterConfig>(File.ReadAllText(path)) ?? cfg; }
            catch { capi?.Logger.Warning("[DodgeMaster] bad local cfg – defaults."); }
        }
        else
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, JsonSerializer.Serialize(cfg,
                new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    // ---------- серверная конфигурация ----------
    private static DodgeMasterConfig LoadOrCreateServerCfg(ICoreServerAPI api, string path)
    {
        // A readable file returns its parsed config, or fresh defaults if it holds JSON null.
        if (File.Exists(path))
        {
            try { return JsonSerializer.Deserialize<DodgeMasterConfig>(File.ReadAllText(path)) ?? new(); }
            catch { api.Logger.Warning("[DodgeMaster] bad server cfg – defaults."); }
        }

        // Reached when the file is missing or failed to parse, so an unparseable file is
        // overwritten with defaults; a write error is only logged, and defaults are still
        // returned.
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, JsonSerializer.Serialize(new DodgeMasterConfig(),
                new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception e) { api.Logger.Error("[DodgeMaster] cannot write default cfg: " + e.Message); }

        return new DodgeMasterConfig();
    }
    // --- СЕРВЕР ---------------------------------------------
    private void TryConsumeVigorStamina(IServerPlayer? serverPlayer)  // ← ServerPlayer!
    {
        // Returns quietly without the server API or when no mod with id vigor is enabled.
        if (sapi == null) return;
        if (!sapi.ModLoader.IsModEnabled("vigor")) return;

        var player = serverPlayer?.Entity;
        if (player == null) return;

        try
        {
            // Each step is looked up by name: the mod system type, then its ServerAPI property or
            // else API, then ConsumeStamina with exactly EntityPlayer, float and bool parameters.
            var vigorSystem = sapi.ModLoader.GetModSystem("Vigor.VigorModSystem");
            if (vigorSystem == null)
            {
                if (!vigorWarned) { sapi.Logger.Warning("[DodgeMaster] VigorModSystem not found (GetModSystem)."); vigorWarned = true; }
                return;
            }

            var apiProp = vigorSystem.GetType()
                .GetProperty("ServerAPI", BindingFlags.Public | BindingFlags.Instance)
                ?.GetValue(vigorSystem);
            apiProp ??= vigorSystem.GetType()
                .GetProperty("API", BindingFlags.Public | BindingFlags.Instance)
                ?.GetValue(vigorSystem);
            if (apiProp == null)
            {
                if (!vigorWarned) { sapi.Logger.Warning("[DodgeMaster] Vigor ServerAPI and API are null."); vigorWarned = true; }
                return;
            }

            var m = apiProp.GetType()
                .GetMethod("ConsumeStamina", new[] { typeof(EntityPlayer), typeof(float), typeof(bool) });
            if (m == null)
            {
                if (!vigorWarned) { sapi.Logger.Warning("[DodgeMaster] ConsumeStamina(EntityPlayer,float,bool) not found."); vigorWarned = true; }
                return;
            }

            // Charges cfg.VigorStaminaCost, 20 by default, passing false as the third argument.
            m.Invoke(apiProp, new object[] { player, cfg.VigorStaminaCost, false });
        }
        catch (Exception ex)
        {
            // Any lookup or invocation exception is swallowed, and it is logged only if no vigor
            // warning was logged before.
            if (!vigorWarned) { sapi.Logger.Warning("[DodgeMaster] Vigor reflection error: " + ex.Message); vigorWarned = true; }
        }
    }
}
