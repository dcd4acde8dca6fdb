/*
 * Turns the portal block into a paid teleporter for players. When a player stands inside it,
 * OnEntityInside finds the gateway core two blocks above and prices the trip from that core to its
 * destination. It then takes that much essence from whichever provider station the core is linked
 * to and hands off to TriggerTeleport. TriggerTeleport moves the player through TeleportPlayer,
 * brings along a commandable pet that is not sitting, and on the server applies a timed stat named
 * after the cooldown that OnEntityInside checks before any trip. Refusals go out as throttled chat
 * messages, and the client spawns portal particles on every particle tick.
 */
using dravolor.src.common.sound;
using dravolor.src.system.enums.spells;
using dravolor.src.system.registry.recipes;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Client.NoObf;
using dravolor.src.common.block;
using System.Collections.Concurrent;
using dravolor.src.system;
using dravolor.src.system.particles;
using dravolor.src.system.color;
using Vintagestory.API.Datastructures;
using Vintagestory.API;
using Vintagestory.API.Common.CommandAbbr;
using Vintagestory.GameContent;
using dravolor.src.common.particle;
using dravolor.src.common.trait;
using dravolor.src.common.enums.enumblockclass;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.blockentity.station;
using dravolor.src.system.effects;
using System.Runtime.CompilerServices;
using dravolor.src.system.item;
using dravolor.src.common.entity;

namespace dravolor.src.common.block.station.extra;

public class BlockStationGatewayPortalRM : Block { 

    /// <summary>
    /// Set in OnLoaded by an as-cast, so it stays null when the block loads on the server.
    /// </summary>
    public ICoreClientAPI capi = null;

    /// <summary>
    /// Created in OnLoaded, which must run before OnAsyncClientParticleTick uses it.
    /// </summary>
    public ParticleSystemRM? ParticlesRM;

    /// <summary>
    /// Scratch dictionary passed to the temporary stat call in TriggerTeleport. It is cleared
    /// before each use and shared by all portals of this type.
    /// </summary>
    public Dictionary<string, float> dic = new Dictionary<string, float>();

    /// <summary>
    /// Holds the last refusal-message time per player UID, in world elapsed milliseconds. Only
    /// ShouldSendRefusalMessage reads or writes it.
    /// </summary>
    private Dictionary<string, long> lastSentMessageTotalMs = new Dictionary<string, long>();

    private long lastOrientationMessageTotalMs;

    public BlockStationGatewayPortalRM(){}

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        this.capi = api as ICoreClientAPI;

        this.ParticlesRM = new ParticleSystemRM();

        ParticlesRM.InitEntityParticles();

    }

    /// <summary>
    /// Left empty without calling base, so the held item shows no extra description lines.
    /// </summary>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
    }

    /// <summary>
    /// Only players go on from here. A trip needs a core two blocks up, a destination and a linked
    /// essence provider; otherwise a throttled refusal names the missing piece.
    /// </summary>
    public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
    {
        if (entity == null) return;

        if (!(entity is EntityPlayer)) return;

        EntityPlayer player = (EntityPlayer)entity;

        BlockEntityStationGatewayPortalRM beportal = world.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationGatewayPortalRM;

        // The core sits two blocks above the portal block, and TeleportPlayer mirrors this offset
        // by landing players two blocks below the destination.
        BlockEntityStationGatewayCoreRM becore = world.BlockAccessor.GetBlockEntity(pos.AddCopy(0, 2, 0)) as BlockEntityStationGatewayCoreRM;

        // A player who still carries the gateway cooldown attribute is ignored silently, with no
        // refusal message.
        if(player.WatchedAttributes.HasAttribute(ESpellNames.globalcooldownforgatewayteleport.ToString()))
        {
            return;
        }

        // With no core above, nothing happens and no message is sent.
        if(becore != null)
        {
            if(becore.CurrentDestinationGatewayPos != null)
            {

                // The price is computed from the core's own position to the destination, not from
                // the portal block.
                int fundscostpertrip = becore.CalculateEssenceTravelCost(becore.Pos, becore.CurrentDestinationGatewayPos.AsBlockPos);

                if(becore.ConnectedEssenceProviderPos != null)
                {
                    // The provider position is checked against four station types in turn. Each
                    // match that can pay deducts the cost and teleports, while a match that cannot
                    // pay stops the method at once.
                    var pos2 = becore.ConnectedEssenceProviderPos.AsBlockPos;

                    BlockEntityStationObeliskRM beob = world.BlockAccessor.GetBlockEntity(pos2) as BlockEntityStationObeliskRM;

                    if(beob != null)
                    {
                        // Example: with a cost of 40 and 25 stored, the player gets the
                        // not-enough-essence message and stays put. With 40 or more stored, 40 is
                        // taken and the block entity is marked dirty before teleporting.
                        if(beob.StoredEssenceCurrent < fundscostpertrip)
                        {
                            if (ShouldSendRefusalMessage(player)) SendServerToPlayerMessage(player, "msg-world-gateway-notenoughessencefortrip");

                            return;
                        }

                        beob.StoredEssenceCurrent -= fundscostpertrip;
                        beob.MarkDirty(true);

                        TriggerTeleport(world, becore, player, pos);

                    }

                    BlockEntityStationCelestialPrismRM becp = world.BlockAccessor.GetBlockEntity(pos2) as BlockEntityStationCelestialPrismRM;

                    if(becp != null)
                    {
                        if(becp.StoredEssenceCurrent < fundscostpertrip)
                        {
                            if (ShouldSendRefusalMessage(player)) SendServerToPlayerMessage(player, "msg-world-gateway-notenoughessencefortrip");
                            return;
                        }

                        becp.StoredEssenceCurrent -= fundscostpertrip;
                        becp.MarkDirty(true);

                        TriggerTeleport(world, becore, player, pos);

                    }

                    BlockEntityStationDevouringVoidRM bedv = world.BlockAccessor.GetBlockEntity(pos2) as BlockEntityStationDevouringVoidRM;

                    if(bedv != null)
                    {
                        if(bedv.StoredEssenceCurrent < fundscostpertrip)
                        {
                            if (ShouldSendRefusalMessage(player)) SendServerToPlayerMessage(player, "msg-world-gateway-notenoughessencefortrip");
                            return;
                        }

                        bedv.StoredEssenceCurrent -= fundscostpertrip;
                        bedv.MarkDirty(true);

                        TriggerTeleport(world, becore, player, pos);

                    }


                    BlockEntityStationEssenceNexusRM bene = world.BlockAccessor.GetBlockEntity(pos2) as BlockEntityStationEssenceNexusRM;

                    if(bene != null)
                    {
                        if(bene.StoredEssenceCurrent < fundscostpertrip)
                        {
                            if (ShouldSendRefusalMessage(player)) SendServerToPlayerMessage(player, "msg-world-gateway-notenoughessencefortrip");
                            return;
                        }

                        // The nexus is charged by passing the trip cost to
                        // UpdateStoredEssenceOnItemLacrima instead of subtracting from
                        // StoredEssenceCurrent.
                        bene.UpdateStoredEssenceOnItemLacrima(fundscostpertrip);
                        bene.MarkDirty(true);

                        TriggerTeleport(world, becore, player, pos);

                    }
                }
                else
                {
                    // Reached when the core has a destination but no linked essence provider.
                    if (ShouldSendRefusalMessage(player)) SendServerToPlayerMessage(player, "msg-world-gateway-cannotteleportnoessencegeneratorconnected");
                }


            }
            else
            {
                if (ShouldSendRefusalMessage(player)) SendServerToPlayerMessage(player, "msg-world-gateway-cannotteleportnodestination");
            }
        }
    }

    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
    }

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        // Returning null means breaking the portal yields no items.
        return null;
    }

    public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
    {
        return new Vec4f(0, 255f, 230, 0f);
    }

    public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
    {
        base.OnNeighbourBlockChange(world, pos, neibpos);
    }

    public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
    {
        base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
    }

    public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
    {
        // The base result is discarded, so every portal receives client particle ticks and its
        // particles ignore wind.
        bool baseResult = base.ShouldReceiveClientParticleTicks(world, player, pos, out isWindAffected);

        isWindAffected = false;
        return true;
    }

    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
        // Passes the second-to-last part of the block code, from LastCodePart(1), as the variant
        // argument to the particle spawner.
        ParticlesRM.SpawnParticleOculusPortal(manager, api.World, pos, true, LastCodePart(1));

        BlockEntityStationGatewayPortalRM beportal = manager.BlockAccess.GetBlockEntity(pos) as BlockEntityStationGatewayPortalRM;

        if(beportal != null)
        {

        }

        base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
    }

    private void TriggerTeleport(IWorldAccessor world, BlockEntityStationGatewayCoreRM becore, EntityPlayer player, BlockPos portalpos)
    {
        // Kept for the pet teleport below. It copies the destination coordinates with dimension 0.
        BlockPos posteleport = new BlockPos(becore.CurrentDestinationGatewayPos.X, becore.CurrentDestinationGatewayPos.Y, becore.CurrentDestinationGatewayPos.Z, 0);

        // The pet is found through an entity id stored on the player, with 0 as the default when
        // none is stored. If no entity is found, playerpet stays null and the pet step is skipped.
        var playerpet = player.World.GetEntityById(player.WatchedAttributes.GetLong("player-watchedattributes-pet-entityid_rm", 0));

        // The player moves first; the server-side cooldown and the pet follow afterwards.
        TeleportPlayer(player, becore.CurrentDestinationGatewayPos.AsBlockPos, becore);

        if(world.Side.IsServer())
        {
            IServerPlayer? serverPlayer = world.PlayerByUid(player.PlayerUID) as IServerPlayer;

            ICoreServerAPI sapi = world.Api as ICoreServerAPI;

            StatusEffects statuseffects = new StatusEffects();

            dic.Clear();

            // Applies the stat with 15f under the gateway cooldown name, the same attribute name
            // that OnEntityInside looks for before allowing a trip.
            statuseffects.TemporaryEntityPlayerStats(player, dic, "dravolor", 15f, ESpellNames.globalcooldownforgatewayteleport.ToString());
        }

        if(playerpet != null)
        {
            if(playerpet.HasBehavior<EntityBehaviorCommandable>())
            {
                var beh = playerpet.GetBehavior<EntityBehaviorCommandable>();
                
                // Only a pet that is not sitting follows, landing at the same centred spot two
                // blocks down as the player.
                if(beh.Sit == false)
                {
                    playerpet.TeleportToDouble(posteleport.X + 0.5, posteleport.Y - 2, posteleport.Z + 0.5);
                }
            }
        }

        if(world.Side.IsClient())
        {
            // On the client, a spell effect packet is sent for the player's position with 4f and
            // the neutral essence type.
            RMHelpers.SendPacketSpellEffectEntityPos(world, player.Pos, player.EntityId, 4f, ESpellEssenceType.neutral.ToString(), player.PlayerUID);
        }
    }

    /// <summary>
    /// Does nothing on the client. Example: a destination core at (100, 72, -40) puts the player at
    /// (100.5, 70, -39.5), the centre of the block two below.
    /// </summary>
    public void TeleportPlayer(EntityPlayer entityIn, BlockPos posIn, BlockEntityStationGatewayCoreRM becore)
    {
        Vec3d positionVec3 = posIn.ToVec3d();

        if (entityIn.World.Side.IsServer())
        {
            IServerPlayer? serverPlayer = entityIn.World.PlayerByUid(entityIn.PlayerUID) as IServerPlayer;

            ICoreServerAPI sapi = entityIn.World.Api as ICoreServerAPI;

            if (entityIn.World.Side == EnumAppSide.Server)
            {
                // The sound plays at the player's position before the move, so it is heard at the
                // departure portal, within a range of 16.
                entityIn.World.PlaySoundAt(new AssetLocation("dravolor:sounds/effects/instant-transmission.ogg"), entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z, null, 1f, 16f, 1f);
            }

            serverPlayer.Entity.TeleportToDouble(positionVec3.X + 0.5, positionVec3.Y - 2, positionVec3.Z + 0.5);

            // Three dummy effect entities are spawned at the arrival block, all at the same point.
            SpawnParticlesForPortal(entityIn, posIn.AddCopy(0, -2, 0));
            SpawnParticlesForPortal(entityIn, posIn.AddCopy(0, -2, 0));
            SpawnParticlesForPortal(entityIn, posIn.AddCopy(0, -2, 0));
        }
    }

    /// <summary>
    /// Shows the effect by spawning a short-lived dummy entity at the block centre, living 3f,
    /// whose watched string attribute names the portal summon effect.
    /// </summary>
    private void SpawnParticlesForPortal(EntityPlayer player, BlockPos pos)
    {
        var entityProperties = player.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
        var entity = player.World.ClassRegistry.CreateEntity(entityProperties);

        var newposition = pos.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f);

        entity.Pos.SetPos(newposition);
        // ServerPos is copied from Pos so that both start at the same point when the entity
        // spawns.
        entity.ServerPos.SetFrom(entity.Pos);

        entity.World = player.World;

        var fmr = (EntityDummySpellEffectsRM)entity;

        fmr.TimeToLive = 3f;

        entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", ESpellNames.summonportal1.ToString());

        player.World.SpawnEntity(entity);
    }

    // Messages are throttled to one per 5000 ms for each player (a player not yet seen counts
    // from 0), and the timestamps are a field on the block type, so the throttle is shared by
    // every portal of this type.
    private bool ShouldSendRefusalMessage(EntityPlayer player)
    {
        long now = api.World.ElapsedMilliseconds;
        // Example: a message sent at 12000 ms blocks any further message to that player until
        // 17000 ms.
        if (now < lastSentMessageTotalMs.GetValueOrDefault(player.PlayerUID) + 5000) return false;
        lastSentMessageTotalMs[player.PlayerUID] = now;
        return true;
    }

    private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
    {
        // On the client this does nothing, so refusals are only shown when the server runs this
        // code.
        if (byEntityIn.World.Side == EnumAppSide.Server)
        {
            IServerPlayer? sendToPlayer = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;

            // The message key is looked up in the dravolor language domain.
            sendToPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification);
        }
    }

    public static string NAME { get; } = "BlockStationGatewayPortalRM";
}
