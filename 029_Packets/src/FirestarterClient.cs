/*
 * Handles the client side of fire-starting: it registers the "firestarter" network channel, gets
 * its config, builds one handler per tool and listens for right-mouse presses and releases. A
 * press is checked against the held items in a fixed order, and the first match is passed to its
 * handler. Each release is passed to four of the handlers. Config comes from a local file in
 * single-player; otherwise it stays null until the server's ConfigPacket arrives. Animation
 * packets from the server start or stop a configured animation on the matching online player's
 * entity.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Packets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

public class FirestarterClient : ModSystem
{
    /// <summary>
    /// Set in StartClientSide. Until then it is null, which is why the handlers below use
    /// null-conditional access.
    /// </summary>
    private ICoreClientAPI? capi;

    /// <summary>
    /// Null in multiplayer until a ConfigPacket arrives. Every `config?.EnableLogs == true` test
    /// treats that null as "logging off".
    /// </summary>
    private FirestartersModConfig? config;

    // Sub‐handlers:
    private FlintAndSteelHandler? flintAndSteelHandler;
    /// <summary>
    /// Created once in StartClientSide and then reused for every click.
    /// </summary>
    private QuartzHandler?        quartzHandler;
    private FirestarterHandler?   vanillaFirestarterHandler;
    private TorchHandler?         torchHandler;
    private BowdrillHandler?      bowdrillHandler;
    private SpyglassHandler?      spyglassHandler;

    public override void StartClientSide(ICoreClientAPI api)
    {
        capi = api;

        // 1) Register network channel:
        api.Network
           .RegisterChannel("firestarter")
           .RegisterMessageType<ConfigPacket>()
           .RegisterMessageType<SetFirePacket>()
           .RegisterMessageType<AnimationPacket>()
           .SetMessageHandler<ConfigPacket>(OnConfigPacketReceived)
           .SetMessageHandler<SetFirePacket>(OnSetFirePacketReceived)
           .SetMessageHandler<AnimationPacket>(OnAnimationPacketReceived);

        // 2) Load config if singleplayer:
        if (api.IsSinglePlayer)
        {
            // In single-player the client reads its own copy of the config, since no server packet
            // is waited for.
            config = FirestartersModConfig.LoadOrCreate(api);
            api.Logger.Notification("[Firestarter] single‐player: loaded local config.");
        }
        else
        {
            // Stays null until OnConfigPacketReceived replaces it with the server's settings.
            config = null;
        }

        // -- Instantiate each handler:
        flintAndSteelHandler = new FlintAndSteelHandler(api, this);
        bowdrillHandler         = new BowdrillHandler(api, this);
        // The quartz and spyglass handlers get their own config objects passed in.
        // FirestarterHandler loads its VanillaFirestarterConfig itself in its constructor.
        QuartzFirestarterConfig quartzConfigLoaded = QuartzFirestarterConfig.LoadOrCreate(api);
        quartzHandler        = new QuartzHandler(api, this, quartzConfigLoaded);
        vanillaFirestarterHandler = new FirestarterHandler(api, this);
        torchHandler              = new TorchHandler(api);
        var spyConfigLoaded       = SpyglassFirestarterConfig.LoadOrCreate(api);
        spyglassHandler           = new SpyglassHandler(api, this, spyConfigLoaded);

        // 3) Register mouse callbacks:
        api.Event.MouseDown += OnMouseDown;
        // The handlers are subscribed only after all of them are built, so neither callback can
        // see a handler that is still null.
        api.Event.MouseUp   += OnMouseUp;

        // 4) Debug log:
        if (config?.EnableLogs == true)
        {
            // In multiplayer the config is still null at this point, so this message only appears
            // in single-player.
            api.Logger.Debug("FirestarterClient initialized: MouseDown, MouseUp, and packets registered.");
        }
    }

    private void OnConfigPacketReceived(ConfigPacket packet)
    {
        if (capi == null) return;
        try
        {
            // A JSON literal `null` deserializes to null and falls back to defaults, and a parse
            // error also leads to defaults. After any packet the config is therefore never null.
            var cfg = System.Text.Json.JsonSerializer
                              .Deserialize<FirestartersModConfig>(packet.Json);
            config = cfg ?? new FirestartersModConfig();
            capi.Logger.Notification("[FirestarterClient] Server config applied");
        }
        catch (Exception ex)
        {
            capi.Logger.Warning($"[FirestarterClient] Failed to parse server config JSON: {ex.Message}");
            config = new FirestartersModConfig();
        }
    }

    // ── OnMouseDown ────────────────────────────────────────────────────────────
    private void OnMouseDown(MouseEvent args)
    {
        // Every branch below depends on a right-button press, and the key state of any other
        // button is ignored.
        if (args.Button != EnumMouseButton.Right)
            return;

        var player = capi?.World?.Player?.Entity;
        if (player == null)
        {
            if (config?.EnableLogs == true)
                capi?.Logger.Debug("Player entity is null. Aborting action.");
            return;
        }

        var rightSlot = player.RightHandItemSlot;
        var leftSlot  = player.LeftHandItemSlot;
        if (rightSlot == null || leftSlot == null)
        {
            if (config?.EnableLogs == true)
                capi?.Logger.Debug("Hand slots are not initialized. Aborting action.");
            return;
        }

        var rightHandItem = rightSlot.Itemstack;
        var leftHandItem  = leftSlot.Itemstack;
        // Only the main hand must hold something. The off-hand checks below use `?.` so an empty
        // left hand simply fails to match.
        if (rightHandItem == null)
        {
            if (config?.EnableLogs == true)
                capi?.Logger.Debug("Main hand item is null. Aborting action.");
            return;
        }

        // ── A) Bowdrill → right: "bow-crude"; left: "firestarter" (NO environment checks) ──
        if (rightHandItem.Collectible?.Code?.Path == "bow-crude"
         && leftHandItem?.Collectible?.Code?.Path  == "firestarter")
        {
            if (config?.EnableLogs == true)
                capi?.Logger.Debug("Bowdrill detected: Starting fire action.");
            // Handled is set whatever the bowdrill handler does, so the game's own right-click use
            // of the bow is always suppressed here.
            bowdrillHandler?.HandleMouseDown();
            args.Handled = true;
            return;
        }

        // ── B) Torch → main‐hand = "torch-basic-lit-up" — **ENVIRONMENT CHECKS REMOVED** ──
        if (rightHandItem.Collectible?.Code?.Path == "torch-basic-lit-up")
        {
            // The torch handler alone decides, through args.Handled, whether the game's default
            // action is cancelled.
            torchHandler?.HandleMouseDown(args);
            if (args.Handled)
            {
                if (config?.EnableLogs == true)
                    capi?.Logger.Debug("Torch usage handled (no environmental checks).");
                return;
            }
        }

        // ── C) Vanilla Firestarter → main‐hand = "firestarter" + off‐hand something — **NO SNEAK REQUIRED** + environment checks ──
        if (rightHandItem.Collectible?.Code?.Path == "firestarter")
        {
            // FirestarterHandler sets Handled only when its rain, wind or temperature check fails.
            // When the checks pass, or when Shift+Ctrl is held while aiming at a non-ignitable
            // block, Handled stays false and the game's normal use of the item goes ahead.
            vanillaFirestarterHandler?.HandleMouseDown(args);
            if (args.Handled)
            {
                if (config?.EnableLogs == true)
                    capi?.Logger.Debug("Vanilla firestarter conditions met => handled.");
                return;
            }
        }

        // ── D) Flint and Steel → main="flint", off="ingot-steel" → RIGHT‐CLICK (no sneak) + environment ──
        bool isFlintAndSteel = rightHandItem.Collectible?.Code?.Path == "flint"
                               && leftHandItem?.Collectible?.Code?.Path == "ingot-steel";

        if (isFlintAndSteel)
        {
            // Block knapping surface placement, then let server do the fire/knapping logic
            if (config?.EnableLogs == true)
                capi?.Logger.Debug("Blocked knapping surface placement. Right‐Click detected with flint and steel or iron.");
            // This is set before the handler is called, so knapping-surface placement stays
            // blocked even if the handler does nothing.
            args.Handled = true; // Stop knapping surface placement
            flintAndSteelHandler?.HandleMouseDown();
            return;
        }

        // ── E) Quartz fire‐starter → main="clearquartz" → RIGHT‐CLICK (no sneak) ──
        if (rightHandItem.Collectible?.Code?.Path == "clearquartz")
        {
            if (config?.EnableLogs == true)
                capi?.Logger.Debug("Fire‐starting with quartz.");
            // A missing handler counts as "not handled". This branch returns either way, so a
            // clear quartz in hand never reaches the spyglass test.
            bool handled = quartzHandler?.HandleMouseDown(args) ?? false;
            if (handled)
            {
                args.Handled = true;
            }
            return;
        }

        // ── F) Spyglass → main= spyglass-… → RIGHT‐CLICK (no sneak) ──
        if (rightHandItem.Collectible?.Code?.Path?.StartsWith("spyglass-") == true)
        {
            if (config?.EnableLogs == true)
                capi?.Logger.Debug("Fire‐starting with spyglass.");
            // This method never sets Handled for the spyglass; any blocking of the default action
            // is left to the handler.
            spyglassHandler?.HandleMouseDown(args);
            return;
        }

        // ── None matched ─────────────────────────────────────────────────────
        if (config?.EnableLogs == true)
        {
            capi?.Logger.Debug("Player is not holding the required items. Action aborted.");
        }
    }
    private void OnMouseUp(MouseEvent args)
    {
        if (args.Button != EnumMouseButton.Right)
            return;

        // Let each handler know mouse is released:
        flintAndSteelHandler?.HandleMouseUp();
        quartzHandler?.HandleMouseUp();
        bowdrillHandler?.HandleMouseUp();
        spyglassHandler?.HandleMouseUp();
    }

    #region Packet Handlers

    /// <summary>
    /// Only logs the position; the client changes nothing in the world from this packet.
    /// </summary>
    private void OnSetFirePacketReceived(SetFirePacket packet)
    {
        if (config?.EnableLogs == true)
        {
            capi?.Logger.Debug($"Received SetFirePacket: Position ({packet.PosX}, {packet.PosY}, {packet.PosZ})");
        }
    }

    private void OnAnimationPacketReceived(AnimationPacket packet)
    {
        if (string.IsNullOrEmpty(packet.PlayerUID) || string.IsNullOrEmpty(packet.AnimationCode))
            return;

        // The sender is matched by UID among the players currently online. If no online player has
        // that UID, or the player has no entity, the packet is dropped.
        var player = capi?.World?.AllOnlinePlayers?.FirstOrDefault(p => p.PlayerUID == packet.PlayerUID);
        if (player?.Entity == null) return;

        // Both start and stop need the code to be in AnimationConfigs, so a stop request for an
        // unlisted code is ignored as well.
        if (AnimationConfigs.TryGetValue(packet.AnimationCode, out var animConf))
        {
            if (packet.IsStarting)
            {
                StartLocalAnimation(player.Entity, packet.AnimationCode,
                    animConf.easeInSpeed, animConf.easeOutSpeed,
                    animConf.weight, animConf.elementWeight);
            }
            else
            {
                player.Entity.AnimManager.StopAnimation(packet.AnimationCode);
            }
        }
        else
        {
            if (config?.EnableLogs == true)
            {
                capi?.Logger.Debug($"Animation code {packet.AnimationCode} not configured.");
            }
        }
    }

    #endregion

    #region Animation Logic

    /// <summary>
    /// Sets the blend parameters for each animation code that can arrive by packet. The element
    /// weights decide how strongly each arm element follows the animation. For example, "startfire"
    /// gives both left-arm elements 10 and both right-arm elements 0. The same dictionary instances
    /// are handed to every start of that code.
    /// </summary>
    internal static readonly Dictionary<string,
        (float easeInSpeed, float easeOutSpeed, float weight, Dictionary<string, float> elementWeight)>
        AnimationConfigs = new()
    {
        { "hammerhit",
          (easeInSpeed: 10f, easeOutSpeed: 7f, weight: 1f,
           elementWeight: new() { { "UpperArmR", 25f }, { "LowerArmR", 25f }, { "UpperArmL", 0f }, { "LowerArmL", 0f } })
        },
        { "squeezehoneycomb",
          (easeInSpeed: 10f, easeOutSpeed: 7f, weight: 1f,
           elementWeight: new() { { "UpperArmR", 12f }, { "LowerArmR", 12f }, { "UpperArmL", 20f }, { "LowerArmL", 20f } })
        },
        { "knifecut",
          (easeInSpeed: 10f, easeOutSpeed: 30f, weight: 1f,
           elementWeight: new() { { "UpperArmR", 15f }, { "LowerArmR", 15f }, { "UpperArmL", 15f }, { "LowerArmL", 15f } })
        },
        { "startfire",
          (easeInSpeed: 10f, easeOutSpeed: 7f, weight: 1f,
           elementWeight: new() { { "UpperArmR", 0f }, { "LowerArmR", 0f }, { "UpperArmL", 10f }, { "LowerArmL", 10f } })
        }
    };

    public void StartLocalAnimation(
        EntityPlayer entity,
        string       animationCode,
        float        easeInSpeed,
        float        easeOutSpeed,
        float        weight,
        Dictionary<string, float>? elementWeight)
    {
        // Animation and Code are both set to the code, which lets StopLocalAnimation and the
        // packet stop path find it by that same string. Average blending mixes it with the other
        // running animations according to the weights.
        var metadata = new AnimationMetaData
        {
            Animation      = animationCode,
            Code           = animationCode,
            EaseInSpeed    = easeInSpeed,
            EaseOutSpeed   = easeOutSpeed,
            Weight         = weight,
            BlendMode      = EnumAnimationBlendMode.Average,
            ElementWeight  = elementWeight
        };
        // Init() is applied to the metadata before it is passed to the animation manager.
        entity.AnimManager.StartAnimation(metadata.Init());
    }

    public void StopLocalAnimation(EntityPlayer entity, string animationCode)
    {
        entity.AnimManager.StopAnimation(animationCode);
    }

    /// <summary>
    /// Only sends the request to the server over the "firestarter" channel registered above; it
    /// plays nothing locally. If capi is still null, nothing is sent.
    /// </summary>
    public void SendAnimationPacket(string playerUID, string animationCode, bool isStarting)
    {
        var packet = new AnimationPacket
        {
            PlayerUID = playerUID,
            AnimationCode = animationCode,
            IsStarting = isStarting
        };
        capi?.Network
             .GetChannel("firestarter")
             .SendPacket(packet);
    }

    #endregion

    // Encapsulates conversion of a TreeAttribute to a byte[] and back.
    public static class AttributeHelper
    {
        /// <summary>
        /// A null tree becomes an empty array. DeserializeAttributes turns that back into an empty
        /// TreeAttribute, not null.
        /// </summary>
        public static byte[] SerializeAttributes(ITreeAttribute attributes)
        {
            if (attributes == null)
                return Array.Empty<byte>();

            using (var ms = new MemoryStream())
            {
                var writer = new BinaryWriter(ms);
                attributes.ToBytes(writer);
                // ToArray copies the whole stream contents after ToBytes has written them.
                return ms.ToArray();
            }
        }

        public static ITreeAttribute DeserializeAttributes(byte[] data)
        {
            // Null or empty input gives a fresh, empty TreeAttribute, matching what
            // SerializeAttributes produces for a null tree.
            if (data == null || data.Length == 0)
                return new TreeAttribute();

            using (var ms = new MemoryStream(data))
            {
                var reader = new BinaryReader(ms);
                var attr   = new TreeAttribute();
                // Fills the new tree from the stream using the format that ToBytes wrote.
                attr.FromBytes(reader);
                return attr;
            }
        }
    }
}
