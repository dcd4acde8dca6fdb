/*
 * Lets a player mark the spot, block or creature they are looking at and shows that mark to the
 * players the server relays it to. On the client a hotkey casts a ray from eye height, builds a
 * PingData and sends it over a channel registered on both sides. The server stamps the sender's
 * UID and relays the packet either to the online members of each of the sender's groups or, when
 * configured, to everyone. Receiving clients turn the packet into a Ping with arrival time, sender
 * name and a colour from the sender's eye colour or a configured hex value, then hand it to the
 * renderer. Start registers the channel and message type before the side-specific start methods
 * look the channel up by name.
 */
using ProtoBuf;
using System;
using System.Linq;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace Weldaria.PingMarkers
{
/// <summary>
/// What a ping points at; the renderer shows the first letter of Entity or Block as a short tag and
/// no tag for Location.
/// </summary>
public enum EnumPingTargetType
{
    Location,
    Entity,
    Block
}

/// <summary>
/// Wire format for client to server and server to clients; the ProtoMember numbers fix how fields
/// are encoded, so renumbering breaks compatibility between builds running on client and server.
/// </summary>
[ProtoContract]
public class PingData
{
    [ProtoMember(1)]
    public Vec3d Position { get; set; }

    /// <summary>
    /// Whatever the client puts here is overwritten by the server with the real sender's UID.
    /// </summary>
    [ProtoMember(2)]
    public string PlayerUID { get; set; }

    /// <summary>
    /// Null unless the ray hit an entity and the sender has StickToEntities on; receivers with
    /// StickToEntities on then move the marker onto that entity each frame.
    /// </summary>
    [ProtoMember(3)]
    public long? EntityId { get; set; }
    
    [ProtoMember(4)]
    public EnumPingTargetType TargetType { get; set; }
    
    /// <summary>
    /// Display name of the hit entity or placed block, resolved on the sender's client; null for
    /// Location.
    /// </summary>
    [ProtoMember(5)]
    public string TargetName { get; set; }
}

/// <summary>
/// Client-side record of a received ping plus local data that never travels over the network:
/// arrival time, sender name and colour.
/// </summary>
public class Ping
{
    public Vec3d Position { get; set; }
    public string PlayerUID { get; set; }
    /// <summary>
    /// Local World.ElapsedMilliseconds at arrival; the renderer removes the ping once more than
    /// 10000 ms have passed since then.
    /// </summary>
    public long CreationTime { get; set; }
    public string PlayerName { get; set; }
    /// <summary>
    /// A null colour is drawn as white.
    /// </summary>
    public Vec4f Color { get; set; }
    public long? EntityId { get; set; }
    public EnumPingTargetType TargetType { get; set; }
    public string TargetName { get; set; }

    /// <summary>
    /// Copies only the wire fields; CreationTime, PlayerName and Color stay default until
    /// Client_OnPingReceived sets them.
    /// </summary>
    public Ping(PingData pingData)
    {
        this.Position = pingData.Position;
        this.PlayerUID = pingData.PlayerUID;
        this.EntityId = pingData.EntityId;
        this.TargetType = pingData.TargetType;
        this.TargetName = pingData.TargetName;
    }
}

public class PingMarkersModSystem : ModSystem
{
    /// <summary>
    /// Both sides look the channel up by this name after Start has registered it, so it must be the
    /// same string everywhere.
    /// </summary>
    const string ChannelName = "pingmarker";

    // Client api
    ICoreClientAPI capi;

    // Server api
    ICoreServerAPI sapi;

    IClientNetworkChannel clientChannel;
    IServerNetworkChannel serverChannel;
    
    PingsRenderer pingsRenderer;

    /// <summary>
    /// ElapsedMilliseconds of the last accepted hotkey press, used for the cooldown; starts at 0.
    /// </summary>
    private long lastPingTime;

    public PingMarkersConfigServer ServerConfig;
    public PingMarkersConfigClient ClientConfig;

    /// <summary>
    /// Runs on client and server before StartClientSide and StartServerSide, so the channel and
    /// PingData type exist by the time those call GetChannel.
    /// </summary>
    public override void Start(ICoreAPI api)
    {
        Print(api, "Ping Markers Mod starting");

        api.Network
            .RegisterChannel(ChannelName)
            .RegisterMessageType(typeof(PingData));
    }

    public override void Dispose()
    {
        // Null-conditional because the renderer is only created on the client side.
        pingsRenderer?.Dispose();
    }
    
    public void Print(ICoreAPI api, string message)
    {
        api.Logger.Debug($"[Ping Markers] {message}");
    }

    #region Server

    public override void StartServerSide(ICoreServerAPI api)
    {
        sapi = api;
        // Config is loaded before the message handler is attached, so Server_OnPingReceived can
        // always read ServerConfig.
        TryToLoadServerConfig(api);

        //We want to listen to and handle specific network packages coming from the client,
        //so we keep a reference to that channel around.
        serverChannel = api.Network
            .GetChannel(ChannelName)
            .SetMessageHandler<PingData>(Server_OnPingReceived);
    }

    /// <summary>
    /// Loads the JSON config, uses defaults when the file is absent, and stores it back so a
    /// missing file is created with default values; an exception at any step, storing included,
    /// replaces whatever was loaded with defaults.
    /// </summary>
    private void TryToLoadServerConfig(ICoreAPI api)
    {
        try
        {
            ServerConfig = api.LoadModConfig<PingMarkersConfigServer>("PingMarkersConfig-Server.json");
            if (ServerConfig == null)
            {
                ServerConfig = new PingMarkersConfigServer();
            }
            api.StoreModConfig(ServerConfig, "PingMarkersConfig-Server.json");
            Print(api, "Loaded config: PingMarkersConfig-Server.json");
        }
        catch (Exception e)
        {
            Mod.Logger.Error("Could not load $PingMarkersConfig-Server.json config! Loading default settings instead.");
            Mod.Logger.Error(e);

            ServerConfig = new PingMarkersConfigServer();
        }
    }

    /// <summary>
    /// Called on server side when the player sends a ping
    /// </summary>
    private void Server_OnPingReceived(IPlayer fromPlayer, PingData pingData)
    {
        // Overwriting the UID makes receivers attribute the ping to the actual sender, whatever
        // the client sent.
        pingData.PlayerUID = fromPlayer.PlayerUID;
        // Check if the player already sits in a group
        if (fromPlayer.Groups?.Length == 0)
        {
            // Check if the config allows global notificiations
            if (ServerConfig.EnableGlobalPings)
            {
                // BroadcastPacket reaches every connected client, the sender included, so the
                // sender also sees their own marker.
                serverChannel.BroadcastPacket(pingData);
                return;
            }
            
            // Tell the player that a group is required
            sapi.SendMessage(fromPlayer, GlobalConstants.GeneralChatGroup, "You need to be in a group to send pings.", EnumChatType.Notification);
            return;
        }

        // Notify only group members
        fromPlayer.Groups.Foreach(group =>
        {
            // A player in several groups causes one packet per group to each shared member;
            // receivers keep only the latest ping per sender, so a duplicate simply replaces the
            // marker.
            foreach(var member in sapi.Groups.GetPlayerGroupByName(group.GroupName).OnlinePlayers)
            {
                serverChannel.SendPacket(pingData, (IServerPlayer)member);
            }
        });
    }

    #endregion

    #region Client

    public override void StartClientSide(ICoreClientAPI api)
    {
        capi = api;
        // Config must be loaded before the renderer is built, because the PingsRenderer
        // constructor copies its display settings from it.
        TryToLoadClientConfig(api);

        //We want to listen to and handle specific network packages coming from the server,
        //so we keep a reference to that channel around.
        clientChannel = api.Network
            .GetChannel(ChannelName)
            .SetMessageHandler<PingData>(Client_OnPingReceived);

        // Register a new hotkey and handler
        api.Input.RegisterHotKey("ping", "Place location ping", GlKeys.V);
        // The handler's return value tells the input system whether the key press was consumed.
        api.Input.SetHotKeyHandler("ping", OnPingHotkey);

        // The renderer registers itself for the Opaque and Ortho stages in its constructor.
        pingsRenderer = new PingsRenderer(api, this);
    }

    /// <summary>
    /// Same load, store and fallback sequence as the server config, for the client file.
    /// </summary>
    private void TryToLoadClientConfig(ICoreAPI api)
    {
        try
        {
            ClientConfig = api.LoadModConfig<PingMarkersConfigClient>("PingMarkersConfig-Client.json");
            if (ClientConfig == null)
            {
                ClientConfig = new PingMarkersConfigClient();
            }
            api.StoreModConfig(ClientConfig, "PingMarkersConfig-Client.json");
            Print(api, "Loaded config: PingMarkersConfig-Client.json");
        }
        catch (Exception e)
        {
            Mod.Logger.Error("Could not load $PingMarkersConfig-Client.json config! Loading default settings instead.");
            Mod.Logger.Error(e);

            ClientConfig = new PingMarkersConfigClient();
        }
    }

    /// <summary>
    /// Called on client side when another player sends a ping
    /// </summary>
    private void Client_OnPingReceived(PingData pingData)
    {
        // Arrival time comes from the local clock, so the 10 s lifetime counts from reception on
        // this client.
        Ping ping = new Ping(pingData);
        ping.CreationTime = capi.World.ElapsedMilliseconds;
        // The sender may be unknown to this client, which leaves PlayerName null and sends the
        // eye-colour lookup to its fallback.
        var player = capi.World.PlayerByUid(pingData.PlayerUID);
        ping.PlayerName = player?.PlayerName;
        
        if (ClientConfig.ColorByEyeColor)
        {
            // "diamond" is not in the colour table, so an eye colour that is never found ends up
            // as white.
            string eyeColor = "diamond"; // Default fallback

            var watchedAttributes = player?.Entity?.WatchedAttributes;
            if (watchedAttributes != null)
            {
                // 1. Check skinConfig -> appliedParts first (As per actual game structure)
                ITreeAttribute skinConfig = watchedAttributes.GetTreeAttribute("skinConfig");
                // Lookup order: skinConfig.appliedParts, then skinConfig itself, then
                // skinnableParts, then a root eyecolor string; the later two only run while the
                // value is still "diamond".
                if (skinConfig != null)
                {
                    ITreeAttribute appliedParts = skinConfig.GetTreeAttribute("appliedParts");
                    if (appliedParts != null && appliedParts.HasAttribute("eyecolor"))
                    {
                        eyeColor = appliedParts.GetString("eyecolor", "diamond");
                    }
                    // Fallback for weird structures where it might be directly in skinConfig
                    else if (skinConfig.HasAttribute("eyecolor"))
                    {
                        eyeColor = skinConfig.GetString("eyecolor", "diamond");
                    }
                }

                // 2. Fallback checks if skinConfig check failed (though likely not needed now, good for safety)
                if (eyeColor == "diamond")
                {
                    ITreeAttribute skinnableParts = watchedAttributes.GetTreeAttribute("skinnableParts");
                    if(skinnableParts != null && skinnableParts.HasAttribute("eyecolor"))
                    {
                        eyeColor = skinnableParts.GetString("eyecolor", "diamond");
                    }
                    else
                    {
						// Fallback to root attribute check
                        eyeColor = watchedAttributes.GetString("eyecolor", "diamond");
                    }
                }
            }

            capi.Logger.Event("Ping received from {0}. Extracted eyecolor: {1}", ping.PlayerName, eyeColor);
            ping.Color = GetColorFromEyeColor(eyeColor);
        }
        else
        {
            // Only a null hex is replaced by white here; any other string goes to
            // ColorUtil.Hex2Int as it is.
            ping.Color = HexToColor(ClientConfig.CustomPingColorHex ?? "#ffffff");
        }

        // Replaces any earlier ping from the same sender.
        pingsRenderer.AddPing(ping);
    }

    /// <summary>
    /// Case-insensitive lookup of eye colour codes; a null or unlisted code gives opaque white.
    /// </summary>
    private Vec4f GetColorFromEyeColor(string eyeColor)
    {
        // Mapping vanilla eye colors to RGB values
        switch (eyeColor?.ToLowerInvariant())
        {
            case "acid-green": return HexToColor("#919d2e");
            case "amethyst": return HexToColor("#854ab4");
            case "aquamarine": return HexToColor("#89bac1");
            case "azure": return HexToColor("#37799f");
            case "bismuth": return HexToColor("#c75674");
            case "bitter-lemon": return HexToColor("#a1a629");
            case "blackopal": return HexToColor("#4667d0");
            case "blight": return HexToColor("#85361b"); // looks brownish
            case "cadmium-orange": return HexToColor("#a57f3d");
            case "citrine": return HexToColor("#d6ba05");
            case "citron": return HexToColor("#7a7e33");
            case "corundum": return HexToColor("#765346");
            case "dark-green": return HexToColor("#164a22");
            case "forest-green": return HexToColor("#468530");
            case "goldenrod": return HexToColor("#a9a241");
            case "jade": return HexToColor("#5b9b95");
            case "fennotra": return HexToColor("#29d9a8");
            case "lavander": return HexToColor("#9688c0");
            case "malachite": return HexToColor("#56a63e");
            case "mantis": return HexToColor("#96b26e");
            case "midnight": return HexToColor("#5c44ac");
            case "onyx": return HexToColor("#1c124b");
            case "opal": return HexToColor("#28a7a3");
            case "pearlpink": return HexToColor("#fee9f0");
            case "phthalo-blue": return HexToColor("#4042a8");
            case "purple": return HexToColor("#75369e");
            case "quartzrose": return HexToColor("#e09ba5");
            case "rot": return HexToColor("#0c1d1f");
            case "ruby": return HexToColor("#ae0101");
            case "sand": return HexToColor("#c4bb8c");
            case "sapphire": return HexToColor("#3a5ca2");
            case "smokyquartz": return HexToColor("#5a473e");
            case "topaz": return HexToColor("#ff9e00");
            case "tourmaline": return HexToColor("#c15c59");
            default: return new Vec4f(1f, 1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Reads the low three bytes of the parsed int as red, green and blue and always sets alpha to
    /// 1; e.g. "#ff9e00" gives about (1, 0.62, 0, 1).
    /// </summary>
    private Vec4f HexToColor(string hex)
    {
        int intColor = ColorUtil.Hex2Int(hex);
        float r = ((intColor >> 16) & 0xFF) / 255f;
        float g = ((intColor >> 8) & 0xFF) / 255f;
        float b = (intColor & 0xFF) / 255f;
        return new Vec4f(r, g, b, 1f);
    }

    /// <summary>
    /// Called when player presses the registered hot key
    /// </summary>
	private bool OnPingHotkey(KeyCombination comb)
    {
        // With CooldownSeconds 1.0, a press within 1000 ms of the last accepted one returns true
        // so the key counts as handled, but nothing is sent.
        long now = capi.World.ElapsedMilliseconds;
        if(now - lastPingTime < ClientConfig.CooldownSeconds * 1000f)
        {
            return true;
        }

        // The timestamp is updated before the ray cast, so a press that hits nothing still starts
        // a new cooldown.
        lastPingTime = now;

        long? entityId = null;
        Entity hitEntity = null;
        Block hitBlock = null;
        BlockPos hitBlockPos = null;
        Vec3d hitPosition = RayCast(ClientConfig.MaxPingDistanceMeters, out entityId, out hitEntity, out hitBlock, out hitBlockPos);

        // Nothing within reach: returning false leaves the key press unhandled.
        if (hitPosition == null) return false;

        // RayCast fills at most one of hitEntity and hitBlock, preferring the entity, so the
        // branches below never both apply.
        EnumPingTargetType type = EnumPingTargetType.Location;
        string targetName = null;

        if (hitEntity != null)
        {
            type = EnumPingTargetType.Entity;
            targetName = hitEntity.GetName();
        }
        else if (hitBlock != null)
        {
            type = EnumPingTargetType.Block;
            targetName = hitBlock.GetPlacedBlockName(capi.World, hitBlockPos);
        }

        // EntityId is dropped when this client's StickToEntities is off, so receivers keep the
        // marker at the hit point even if their own sticking is on.
        PingData pingData = new PingData() { 
            Position = hitPosition, 
            EntityId = ClientConfig.StickToEntities ? entityId : null,
            TargetType = type,
            TargetName = targetName
        };
        // Send packet to server
        clientChannel.SendPacket(pingData);

        // Play a sound
		capi.World.PlaySoundAt(new AssetLocation("game:sounds/player/projectilehit"), capi.World.Player.Entity, null, true, 8f, 1f);

        return true; // Important to return true here, because otherwise the player can still start digging in a different direction!
    }

    /// <summary>
    /// Ray cast to find the position where the player is looking at
    /// </summary>
	private Vec3d RayCast(float distance, out long? entityId, out Entity hitEntity, out Block hitBlock, out BlockPos hitBlockPos)
    {
        // All outputs are cleared first, so a miss returns null with every out parameter null.
        entityId = null;
        hitEntity = null;
        hitBlock = null;
        hitBlockPos = null;

        var playerPos = capi.World.Player.Entity.Pos.XYZ;
        var viewVector = capi.World.Player.Entity.Pos.GetViewVector().Normalize();
        var viewVectord = new Vec3d(viewVector.X, viewVector.Y, viewVector.Z);
        BlockSelection blockSel = null;
        EntitySelection entitySel = null;

        // Calculate the ray cast start and end position including eye height
        var viewOffset = new Vec3d(0, 1.7, 0);
        // The ray starts at the entity position plus a fixed 1.7 upward; e.g. standing at Y 100 it
        // starts at Y 101.7 and, looking level with distance 100, ends 100 blocks ahead at the
        // same height.
        var rayStart = playerPos + viewOffset;
        var rayEnd = rayStart + viewVectord.Mul(distance);

        // Fills whichever selections the ray reaches; the code below prefers the entity when both
        // are set.
        capi.World.RayTraceForSelection(rayStart, rayEnd, ref blockSel, ref entitySel);

        Vec3d hitPosition = null;

        if (entitySel != null)
        {
            // Hit an entity
            entityId = entitySel.Entity.EntityId;
            // Get entity position and add some height to mid body
            hitPosition = entitySel.Position;
            // Raises the marker to 80% of the entity's collision height, e.g. 1.44 above the
            // selection point for a 1.8-tall box; the renderer uses the same offset when following
            // the entity.
            hitPosition.Y += 0.8 * entitySel.Entity.CollisionBox.YSize;
            hitEntity = entitySel.Entity;
        }
        else if (blockSel != null)
        {
            // Hit a block
            hitPosition = blockSel.Position.ToVec3d() + blockSel.HitPosition;
            // Block position plus the in-block hit offset gives the exact point on the face that
            // was hit.
            hitBlock = capi.World.BlockAccessor.GetBlock(blockSel.Position);
            hitBlockPos = blockSel.Position;
        }

        return hitPosition;
    }

    #endregion
}
}
