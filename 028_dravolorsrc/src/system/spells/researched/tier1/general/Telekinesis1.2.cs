/*
 * Pulls nearby non-player entities from around a ray-traced point to the caster, as a neutral
 * tier-1 spell. While casting, OnCastStep previews with a sphere on any entity agent in sight and
 * a small ring at the trace hit point. On stop, the server runs ApplyItemTeleport, which asks
 * AOEGetAllEntityItems for entities within the configured reach and moves at most the configured
 * maximum onto the caster. Then the cast-complete sound plays at the caster, completion particles
 * appear at any selected entity or block, and mana is charged.
 */
using dravolor.src.client.particles.spells;
using dravolor.src.common.blockentities;
using dravolor.src.common.entity;
using dravolor.src.common.entity.attributes;
using dravolor.src.helpers;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using dravolor.src.system.registries;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.ServerMods.NoObf;

namespace dravolor.src.system.spells.researched.tier1.general
{
    /// <summary>
    /// All numeric stats come from the spell config, so balance changes need no code change here.
    /// </summary>
    public class Telekinesis1 : SpellBase
    {
        /// <summary>
        /// The sound path is built from the lowercased school name, the same way as the other
        /// general-school spells.
        /// </summary>
        public Telekinesis1 () : base(system.enums.spells.ESpellNames.telekinesis1.ToString())
        {
            Tier = 1;
            EssenceType = dravolor.src.system.enums.spells.ESpellEssenceType.neutral.ToString();
            School = dravolor.src.system.enums.spells.ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.TELEKINESIS1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TELEKINESIS1_BASE_CASTTIME;
            Range = DravoLor.configSpell.TELEKINESIS1_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Does no setup at cast start.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Draws previews only for a player caster and returns false on every step.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                //client effects
                EntityPlayer player = byEntity as EntityPlayer;
                // Entity and point previews are independent, so both can draw in the same step
                // when an entity agent is in sight.
                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    Vec3d posfinal = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    int colorringred = 150;
                    int colorringgreen = 150;
                    int colorringblue = 150;
                    int colorringalpha = 120;
                    TrySpawnParticlesEntitySelectionSphere(player, 10, false, 250, posfinal, colorringred, colorringgreen, colorringblue, colorringalpha, 55, 55, 55, 135, 0.75F);
                }
                // The ring at the raw hit point is smaller and fainter than the entity sphere.
                if (RayTraceDestination(player, Range) != null)
                {
                    Vec3d posfinal = RayTraceDestination(player, Range);
                    int colorringred = 150;
                    int colorringgreen = 150;
                    int colorringblue = 150;
                    int colorringalpha = 120;
                    int particleRed = 55;
                    int particleGreen = 55;
                    int particleBlue = 55;
                    int particleAlpha = 35;
                    TrySpawnParticlesEntitySelectionSphere(player, 2, true, 100, posfinal,
                        colorringred, colorringgreen, colorringblue, colorringalpha,
                        particleRed, particleGreen, particleBlue, particleAlpha, 0.15F);
                }
            }
            return false;
        }

        /// <summary>
        /// Runs its effects for player casters only.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            //server side
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = byEntity as EntityPlayer;
                // posfinal may be null when nothing is hit; ApplyItemTeleport then moves nothing.
                Vec3d posfinal = RayTraceDestination(player, Range);
                // The teleport happens only on the server.
                if (player.World.Side == EnumAppSide.Server)
                {
                    ApplyItemTeleport(player, posfinal);
                }
                if (player.World.Side == EnumAppSide.Server)
                {
                    // The sound is placed at the caster, where the pulled entities end up, not at
                    // the target point.
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f);
                }
                // Completion particles go to the selected entity, the selected block, or both if
                // both traces hit.
                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null) {
                    Vec3d posselect = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    int colorringred = 150;
                    int colorringgreen = 150;
                    int colorringblue = 150;
                    int colorringalpha = 120;
                    TrySpawnParticlesBlockPosCompletionSphere(player, 200, false, posselect,
                        colorringred, colorringgreen,colorringblue,
                        colorringalpha,55,55,55,35, 2.75F);
                }
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d posselect = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    int colorringred = 150;
                    int colorringgreen = 150;
                    int colorringblue = 150;
                    int colorringalpha = 120;
                    TrySpawnParticlesBlockPosCompletionSphere(player, 200, false, posselect,
                        colorringred, colorringgreen, colorringblue,
                        colorringalpha, 55, 55, 55, 35, 2.75F);
                }
                // Mana is charged even when nothing was hit or moved.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
        /// <summary>
        /// Moves entities found around the given point onto the caster, stopping at
        /// TELEKINESIS1_BASE_MAXENTITIES; with a max of 5 and 8 entities found, the first 5 in
        /// array order move.
        /// </summary>
        protected void ApplyItemTeleport(EntityPlayer playerIn, Vec3d blockSel)
        {
            int count = 0;
            int max = DravoLor.configSpell.TELEKINESIS1_BASE_MAXENTITIES;
            // A null point skips the search entirely, so count stays 0.
            if (blockSel != null)
            {
                foreach (Entity entity in AOEGetAllEntityItems(playerIn, blockSel))
                {
                    if (count < max)
                    {
                        // Copies the caster's position into each entity's Pos.
                        entity.Pos.SetPos(playerIn.Pos);
                        count++;
                    }
                    else
                    {
                        // Breaking as soon as the cap is reached avoids walking the rest of the
                        // array.
                        break;
                    }
                }
            }
            
        }
        /// <summary>
        /// Takes an entityagent and the blockselection position and collects the entities around the selection zone.
        /// </summary>
        /// <returns>An array of entities.</returns>
        protected Entity[] AOEGetAllEntityItems(EntityAgent entityIn, Vec3d posIn)
        {
            // The same reach is used for both the horizontal and the vertical search range.
            float range = DravoLor.configSpell.TELEKINESIS1_BASE_MAXREACH;
            // Every candidate is an Entity, so the only filter that takes effect is the exclusion
            // of players; creatures as well as dropped items are returned.
            Entity[] entitylist = entityIn.World.GetEntitiesAround(posIn, range, range,
                    e => (e is EntityItem || e is Entity) 
                        && !(e is EntityPlayer));
            return entitylist;
        }
    }
}
