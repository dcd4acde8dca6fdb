/*
 * Makes a portal block that sends a player who enters it back to their spawn position. On the
 * server, entry is ignored while the player carries the global gateway cooldown attribute.
 * Otherwise a sound plays, the player is teleported, a temporary stat effect is applied under that
 * cooldown name, and two short-lived effect entities are spawned at the portal's centre, the
 * second tied to the player. On the client, entry only sends a spell effect packet. Only permanent
 * variants drop an item, and each client particle tick emits light particles at the block.
 */
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using dravolor.src.common.entity;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;

namespace dravolor.src.common.block.spell
{
    public class BlockSpellSummonPortalRM : Block
    {
        public static string NAME { get; } = "BlockSpellSummonPortalRM";

        public ParticleSystemRM ParticlesRM;


        /// <summary>
        /// Scratch dictionary handed to the stat effect. It is cleared before each use, so the
        /// effect is applied with no stat entries.
        /// </summary>
        public Dictionary<string, float> dic = new Dictionary<string, float>();

        public BlockSpellSummonPortalRM() { }


        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
            // Only player entities are handled; anything else entering the block is ignored.
            if (entity == null) return;
            if (entity is not EntityPlayer) return;
            EntityPlayer player = (EntityPlayer)entity;

            if (world.Side.IsServer())
            {
                IServerPlayer playerServer = world.PlayerByUid(player.PlayerUID) as IServerPlayer;
                ICoreServerAPI sapi = world.Api as ICoreServerAPI;

                // The cooldown name tested here is the one passed to the stat effect below. While
                // the player has it, nothing else happens on the server.
                if (player.WatchedAttributes.HasAttribute(ESpellNames.globalcooldownforgatewayteleport.ToString())) return;

                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/effects/instant-transmission.ogg"), pos.X, pos.Y, pos.Z, null, 1f, 8, 1);
                }

                // The player is teleported to GetSpawnPosition(false) before the cooldown effect
                // is applied and before any effect entity spawns.
                playerServer.Entity.TeleportTo(playerServer.GetSpawnPosition(false).XYZ);

                StatusEffects statuseffects = new StatusEffects();
                dic.Clear();
                // Passes the empty dictionary, 15f and the same cooldown name the guard above
                // checks.
                statuseffects.TemporaryEntityPlayerStats(player, dic, "dravolor", 15f, ESpellNames.globalcooldownforgatewayteleport.ToString());


                // Both effect entities start at the portal block, not at the player's new
                // location. The second one carries the player's entity id.
                SpawnParticlesForPortal(player, pos);
                SpawnParticlesForPlayer(player, pos);
            }

            if (world.Side.IsClient())
            {
                // The client path has no cooldown check. It sends an effect packet with the
                // player's position, entity id and the neutral essence name.
                RMHelpers.SendPacketSpellEffectEntityPos(world, player.Pos, player.EntityId, 4, ESpellEssenceType.neutral.ToString(), player.PlayerUID);
            }
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Only block codes containing -permanent- fall back to the normal drops; every other
            // variant drops nothing.
            if (Code.Path.Contains("-permanent-"))
            {
                return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
            }
            else
            {
                return null;
            }
        }

        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            // Fixed selection highlight colour with components 0, 100, 255 and 0.
            return new Vec4f(0, 100, 255, 0);
        }

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // The base result is discarded, and ticks are always requested without wind.
            base.ShouldReceiveClientParticleTicks(world, player, pos, out bool _);
            isWindAffected = false;
            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);

            // Emits the light particles on every async tick. It relies on ParticlesRM having been
            // built in OnLoaded.
            ParticlesRM.SpawnParticleNexusLightProcessing(manager, api.World, pos, true, 0.7f);
        }



        public void SpawnParticlesForPortal(EntityPlayer player, BlockPos pos)
        {
            // The cast below requires the created entity to be an EntityDummySpellEffectsRM.
            EntityProperties entityType = player.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
            Entity entity = player.World.ClassRegistry.CreateEntity(entityType);
            // Adding 0.5 on each axis centres the entity in the block: block (10, 64, -3) gives
            // (10.5, 64.5, -2.5). ServerPos is then copied from Pos so both agree before spawning.
            Vec3d Blockpos = pos.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f);
            entity.Pos.SetPos(Blockpos);
            entity.ServerPos.SetFrom(entity.Pos);
            entity.World = player.World;

            EntityDummySpellEffectsRM entitydummyspelleffects = (EntityDummySpellEffectsRM)entity;
            entitydummyspelleffects.TimeToLive = 3;

            // This watched attribute names the effect to play, here the portal spell.
            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", ESpellNames.summonportal1.ToString());

            player.World.SpawnEntity(entity);
        }

        public void SpawnParticlesForPlayer(EntityPlayer player, BlockPos pos)
        {
            EntityProperties entityType = player.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
            Entity entity = player.World.ClassRegistry.CreateEntity(entityType);
            Vec3d Blockpos = pos.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f);
            entity.Pos.SetPos(Blockpos);
            entity.ServerPos.SetFrom(entity.Pos);
            entity.World = player.World;
                
            EntityDummySpellEffectsRM entitydummyspelleffects = (EntityDummySpellEffectsRM)entity;
            // Unlike the portal effect, this one lives 4 instead of 3, sets SpellcastingStop and
            // records the player's entity id in EntityToAttachTo. It uses the neutral essence name
            // as its effect.
            entitydummyspelleffects.SpellcastingStop = true;
            entitydummyspelleffects.TimeToLive = 4;
            entitydummyspelleffects.EntityToAttachTo = player.EntityId;

            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", ESpellEssenceType.neutral.ToString());

            player.World.SpawnEntity(entity);
        }
    }
}
