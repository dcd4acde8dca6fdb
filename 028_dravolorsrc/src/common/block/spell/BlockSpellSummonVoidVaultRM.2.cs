/*
 * Makes a void vault block built like the portal block, but entering it does nothing beyond
 * checking that the entity is a player. Only codes containing -permanent- drop items, the
 * selection colour is fixed, and each client particle tick emits light particles at the block. Two
 * helpers can spawn short-lived dummy effect entities at the block's centre. One is tagged with
 * the void vault spell, and the other is tied to a player with the neutral essence.
 */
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
    public class BlockSpellSummonVoidVaultRM : Block
    {
        public static string NAME { get; } = "BlockSpellSummonVoidVaultRM";

        public ParticleSystemRM ParticlesRM;


        public BlockSpellSummonVoidVaultRM() { }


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

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Non-permanent variants return null, so breaking them yields no item.
            if (Code.Path.Contains("-permanent-"))
            {
                return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
            }
            else
            {
                return null;
            }
        }

        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
            // Filters out null and non-player entities, then ends without acting on the player.
            if (entity == null) return;
            if (entity is not EntityPlayer) return;
            EntityPlayer player = (EntityPlayer)entity;
        }

        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            // Same first three components as the portal's highlight, but with 255 instead of 0 as
            // the fourth.
            return new Vec4f(0, 100, 255, 255);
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

            // Emits light particles on every async client tick. It relies on ParticlesRM having
            // been built in OnLoaded.
            ParticlesRM.SpawnParticleNexusLightProcessing(manager, api.World, pos, true, 0.7f);
        }



        public void SpawnParticlesForPortal(EntityPlayer player, BlockPos pos)
        {
            // The cast below requires the created entity to be an EntityDummySpellEffectsRM.
            EntityProperties entityType = player.World.GetEntityType(new AssetLocation("dravolor:entitydummyspelleffects"));
            Entity entity = player.World.ClassRegistry.CreateEntity(entityType);
            // Centres the entity in the block by adding 0.5 per axis, then copies Pos into
            // ServerPos so both agree before spawning.
            Vec3d Blockpos = pos.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f);
            entity.Pos.SetPos(Blockpos);
            entity.ServerPos.SetFrom(entity.Pos);
            entity.World = player.World;

            EntityDummySpellEffectsRM entitydummyspelleffects = (EntityDummySpellEffectsRM)entity;
            entitydummyspelleffects.TimeToLive = 3;

            // This watched attribute names the effect to play, here the void vault spell.
            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", ESpellNames.summonvoidvault1.ToString());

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
            // This effect lives 4 rather than 3, sets SpellcastingStop and stores the player's
            // entity id in EntityToAttachTo. It uses the neutral essence name as its effect.
            entitydummyspelleffects.SpellcastingStop = true;
            entitydummyspelleffects.TimeToLive = 4;
            entitydummyspelleffects.EntityToAttachTo = player.EntityId;

            entity.WatchedAttributes.SetString("entity-watchedattributes-spelleffects_rm", ESpellEssenceType.neutral.ToString());

            player.World.SpawnEntity(entity);
        }
    }
}
