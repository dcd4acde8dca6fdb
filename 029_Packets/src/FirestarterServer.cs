/*
 * Runs the server side of the fire-starting mod: it registers the "firestarter" network channel
 * and sends the config as JSON to each joining player. It also validates set-fire requests and
 * relays animation packets back out to clients. A set-fire request is checked for reach and claim
 * access, then matched against the held item pair, and the tool's cost is charged. Only then is
 * ignition attempted, first through the block's IIgnitable, then by placing a fire block beside
 * flammable fuel, and otherwise by sound and particles alone. The loaded config is kept in a field
 * and read on every handler call, where it gates debug logging.
 */
using System;
using System.Text.Json;
using System.IO;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;
using Vintagestory.API.Config;
using Packets;

public class FirestarterServer : ModSystem
{
    private ICoreServerAPI sapi;
    private FirestartersModConfig config;

    private FireStarterMiscellaneous fireStarterMiscellaneous;

    public override void StartServerSide(ICoreServerAPI api)
    {
        
        sapi = api;
        
        
        // Loaded before the channel is built so the join handler below can serialize it; the
        // handlers read this same instance later.
        config = FirestartersModConfig.LoadOrCreate(api);
        
        
        // The three message types and both handlers hang off one channel;
        // OnAnimationPacketReceived later looks it up again by the same name to broadcast.
        var chan = api.Network
                      .RegisterChannel("firestarter")
                      .RegisterMessageType<ConfigPacket>()
                      .RegisterMessageType<SetFirePacket>()       
                      .RegisterMessageType<AnimationPacket>()    
                      .SetMessageHandler<SetFirePacket>(OnSetFire) 
                      .SetMessageHandler<AnimationPacket>(OnAnimationPacketReceived);

        
        // The JSON is built once here, so every player who joins gets the config as it stood at
        // server start.
        var json = JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true });
        var cfgPkt = new ConfigPacket { Json = json };
        api.Event.PlayerJoin += p => chan.SendPacket(cfgPkt, p);
        
        api.Logger.Notification("FirestarterServer initialized: packets & config sync registered.");

        fireStarterMiscellaneous = new FireStarterMiscellaneous();
        fireStarterMiscellaneous.StartServerSide(api);
        
    }

    
    private void OnSetFire(IServerPlayer byPlayer, SetFirePacket packet)
    {
        
        if (byPlayer?.Entity is null || sapi is null)
            return;

        
        var blockAccessor = sapi.World.BlockAccessor;
        // The position comes from the client, while the dimension comes from the player's own
        // entity, defaulting to 0 if it has no position.
        BlockPos pos = new BlockPos(packet.PosX, packet.PosY, packet.PosZ, byPlayer.Entity.Pos?.Dimension ?? 0);
        Vec3d eye = byPlayer.Entity.Pos.XYZ.Add(byPlayer.Entity.LocalEyePos);
        // Rejects the request when the unit cube of the target block is farther from the player's
        // eye than their picking range, or when land claims deny Use access. For example, with a
        // range of 4.5, a block whose nearest face is 5 away is refused.
        if (new Cuboidd(pos.X, pos.Y, pos.Z, pos.X + 1, pos.Y + 1, pos.Z + 1).ShortestDistanceFrom(eye) > byPlayer.WorldData.PickingRange || !sapi.World.Claims.TryAccess(byPlayer, pos, EnumBlockAccessFlags.Use))
            return;
        Block block = blockAccessor.GetBlock(pos);

        if (block is null)
        {
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug($"[Firestarter] No block at {pos}. Aborting.");
            return;
        }

        
        // Missing slots, stacks or codes collapse to an empty string, so the comparisons below
        // simply fail instead of throwing.
        string mainCode = byPlayer.Entity.RightHandItemSlot?.Itemstack?.Collectible?.Code?.Path ?? "";
        string offCode  = byPlayer.Entity.LeftHandItemSlot?.Itemstack?.Collectible?.Code?.Path ?? "";
        // Flint and bow drill each require a specific item in each hand, while quartz only checks
        // the right hand plus the packet flag, and spyglass matches any right-hand code with that
        // prefix.
        bool isFlint      = (mainCode == "flint"   && offCode == "ingot-steel");
        bool isBowdrill   = (mainCode == "bow-crude" && offCode == "firestarter");
        bool isQuartz     = packet.IsQuartz && mainCode == "clearquartz";
        bool isSpyglass   = mainCode.StartsWith("spyglass-");

        
        // The checks run in this order, so the first matching combination decides which cost is
        // charged; an unmatched pair stops here without touching the block.
        if (isFlint)
        {
            if (packet.FlintBroke) 
            {
                // A break packet carries the player's position and starts no fire.
                TryConsumeFlint(byPlayer);
                return;
            }
        }
        else if (isBowdrill)
        {
            // Only the left-hand firestarter is worn here, since a bow-drill match means the right
            // hand holds the bow.
            TryDurabilityBowdrill(byPlayer, mainCode, offCode);
        }
        else if (isQuartz)
        {
            TryUseQuartz(byPlayer);
        }
        else if (isSpyglass)
        {
            TryUseSpyglass(byPlayer);
        }
        else
        {
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug($"[Firestarter] No valid combination detected for player {byPlayer.PlayerName}.");
            return;
        }

        
        if (config?.EnableLogs ?? false)
            sapi.Logger.Debug($"[Firestarter] Attempting to ignite {block.Code} at {pos}...");

        
        IIgnitable ignitable = block.GetInterface<IIgnitable>(sapi.World, pos);
        if (ignitable is not null)
        {
            // Passes 3 as the seconds-igniting value for both the check and the completion call
            // below.
            EnumIgniteState igniteState = ignitable.OnTryIgniteBlock(byPlayer.Entity, pos, 3);
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug($"[Firestarter] igniteState => {igniteState}");

            
            // Either of these states finishes ignition through the block's own logic and skips the
            // fallback placement.
            if (igniteState == EnumIgniteState.IgniteNow || igniteState == EnumIgniteState.Ignitable)
            {
                EnumHandling handled = EnumHandling.PassThrough;
                ignitable.OnTryIgniteBlockOver(byPlayer.Entity, pos, 3, ref handled);

                if (config?.EnableLogs ?? false)
                    sapi.Logger.Debug($"[Firestarter] Completed ignition for {block.Code} at {pos}.");
                return;
            }
            else if (igniteState == EnumIgniteState.NotIgnitablePreventDefault)
            {
                if (config?.EnableLogs ?? false)
                    sapi.Logger.Debug($"[Firestarter] {block.Code} prevented default ignition logic.");
                return;
            }
        }

        
        // Reached when the block has no IIgnitable or returned a state not handled above. A
        // positive burn duration counts as fuel; null combustible properties make the comparison
        // false and lead to the effects-only branch.
        if (block.CombustibleProps?.BurnDuration > 0)
        {
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug($"[Firestarter] {block.Code} is flammable. Trying to place vanilla‐like fire block...");
            IgniteLikeVanillaSpread(pos, byPlayer);
        }
        else
        {
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug($"[Firestarter] {block.Code} is neither ignitable nor flammable. Spawning minimal effect.");
            SpawnIgnitionFx(pos, byPlayer);
        }
    }

    
    
    
    private void TryConsumeFlint(IServerPlayer player)
    {
        // Checks the right hand first, so when both hands hold flint only the right-hand stack
        // loses one item.
        var offSlot  = player.Entity.RightHandItemSlot;  
        var mainSlot = player.Entity.LeftHandItemSlot;   

        if (offSlot?.Itemstack?.Collectible?.Code?.Path == "flint")
        {
            // MarkDirty after TakeOut sends the changed stack to the client.
            offSlot.TakeOut(1);
            offSlot.MarkDirty();
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug($"[Firestarter] Consumed 1 flint from right hand of {player.PlayerName}.");
        }
        else if (mainSlot?.Itemstack?.Collectible?.Code?.Path == "flint")
        {
            mainSlot.TakeOut(1);
            mainSlot.MarkDirty();
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug($"[Firestarter] Consumed 1 flint from left hand of {player.PlayerName}.");
        }
        else
        {
            
            
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug($"[Firestarter] No flint found in either hand for {player.PlayerName}.");
        }
    }

    
    
    
    private void TryDurabilityBowdrill(IServerPlayer player, string mainCode, string offCode)
    {
        
        if (offCode == "firestarter")
        {
            var offSlot = player.Entity.LeftHandItemSlot;
            ReduceDurability(offSlot, "bowdrill firestarter");
        }

        
        if (mainCode == "firestarter")
        {
            var mainSlot = player.Entity.RightHandItemSlot;
            ReduceDurability(mainSlot, "bowdrill firestarter");
        }
    }

    
    
    
    private void ReduceDurability(ItemSlot slot, string debugLabel)
    {
        if (slot?.Itemstack == null) return;

        var attrs = slot.Itemstack.Attributes ?? new Vintagestory.API.Datastructures.TreeAttribute();
        // An item with no stored durability starts at 20, so its first use writes 19. At 1 the
        // next use reaches 0 and the whole stack is removed instead of storing 0.
        int durability = attrs.GetInt("durability", 20);
        durability -= 1;
        if (durability <= 0)
        {
            slot.Itemstack = null;
            slot.MarkDirty();
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug($"[Firestarter] {debugLabel} broke completely!");
        }
        else
        {
            attrs.SetInt("durability", durability);
            slot.MarkDirty();
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug($"[Firestarter] Reduced durability on {debugLabel} to {durability}.");
        }
    }

    
    
    
    /// <summary>
    /// Quartz and spyglass carry no cost; these only log so every combination has a matching hook.
    /// </summary>
    private void TryUseQuartz(IServerPlayer player)
    {
        if (config?.EnableLogs ?? false)
            sapi.Logger.Debug($"[Firestarter] Quartz used by {player.PlayerName}, no durability removal needed.");
    }

    private void TryUseSpyglass(IServerPlayer player)
    {
        if (config?.EnableLogs ?? false)
            sapi.Logger.Debug($"[Firestarter] Spyglass ignition used by {player.PlayerName}.");
    }

    
    
    
    private void IgniteLikeVanillaSpread(BlockPos fuelPos, IPlayer byPlayer)
    {
        var world = sapi.World;
        var blockAccessor = world.BlockAccessor;

        
        BlockPos validSpot = null;
        // Faces are tried in BlockFacing.ALLFACES order and the first neighbour with a Replaceable
        // value of at least 6000 wins; null blocks are skipped because the lifted comparison is
        // false.
        foreach (var face in BlockFacing.ALLFACES)
        {
            var tryPos = fuelPos.AddCopy(face);
            Block neighborBlock = blockAccessor.GetBlock(tryPos);
            if (neighborBlock?.Replaceable >= 6000)
            {
                validSpot = tryPos;
                break;
            }
        }

        if (validSpot == null)
        {
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug("[Firestarter] No valid adjacent spot to place 'fire'. Ignition failed.");
            return;
        }

        
        // Resolved by asset code on each call; if no such block exists, nothing is placed.
        Block fireBlock = world.GetBlock(new AssetLocation("fire"));
        if (fireBlock == null)
        {
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug("[Firestarter] Could not find 'fire' block in assets.");
            return;
        }

        
        // The block entity only exists after SetBlock, so the burning behaviour is fetched
        // afterwards.
        blockAccessor.SetBlock(fireBlock.BlockId, validSpot);

        
        var fireBE = blockAccessor.GetBlockEntity(validSpot);
        var burnBehavior = fireBE?.GetBehavior<BEBehaviorBurning>();
        if (burnBehavior != null)
        {
            
            // Links the new fire to the fuel block it was lit against and to the igniting player's
            // UID.
            burnBehavior.OnFirePlaced(validSpot, fuelPos, byPlayer.PlayerUID, false);

            
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug($"[Firestarter] Fire placed at {validSpot} by {byPlayer.PlayerUID}.");
        }
        else
        {
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug($"[Firestarter] Could not find BEBehaviorBurning at {validSpot}. Ignition incomplete.");
        }
    }

    
    
    
    private void SpawnIgnitionFx(BlockPos pos, IPlayer byPlayer)
    {
        
        // Plays the sound at the block centre, with a range of 16 and a volume of 1.
        sapi.World.PlaySoundAt(
            new AssetLocation("sounds/torch-ignite"),
            pos.X + 0.5,
            pos.Y + 0.5,
            pos.Z + 0.5,
            byPlayer,
            false,
            16f,
            1f
        );

        
        Block fireBlock = sapi.World.GetBlock(new AssetLocation("fire"));
        // The pattern skips the particles when the fire block is missing or has an empty particle
        // array, so Last() below cannot throw.
        if (fireBlock?.ParticleProperties is { Length: > 0 })
        {
            // The clone keeps the position and quantity changes off the fire block's shared
            // particle definition.
            var particleLast = fireBlock.ParticleProperties.Last().Clone();
            particleLast.basePos = pos.ToVec3d().Add(0.5, 0.5, 0.5);
            particleLast.Quantity.avg = 1;
            particleLast.TerrainCollision = false;
            sapi.World.SpawnParticles(particleLast);
        }
    }

    
    
    
    private void OnAnimationPacketReceived(IServerPlayer fromPlayer, AnimationPacket packet)
    {
        
        // Only checks that the UID and animation code are non-empty; nothing compares the UID with
        // the sender.
        if (string.IsNullOrEmpty(packet.PlayerUID) || string.IsNullOrEmpty(packet.AnimationCode))
        {
            if (config?.EnableLogs ?? false)
                sapi.Logger.Debug($"[Firestarter] Invalid animation packet received.");
            return;
        }

        
        var serverChannel = sapi.Network.GetChannel("firestarter");
        // The packet is relayed unchanged to every connected client.
        serverChannel.BroadcastPacket(packet);
        if (config?.EnableLogs ?? false)
            sapi.Logger.Debug($"[Firestarter] Broadcasted animation '{packet.AnimationCode}' for player {packet.PlayerUID}. Starting: {packet.IsStarting}");
    }
}
