/*
 * Defines a tier-three dark-essence spell that replaces a targeted creature with a hare-shaped
 * polymorph entity, which keeps the original's data for a set time. OnCastStep draws particles at
 * the aimed point. OnCastStop filters the traced creature and stops on the client; on the server
 * it calls TryPolymorphEntity and charges mana only when that succeeds. TryPolymorphEntity builds
 * the replacement from the polymorphedentity-hare type and places it where the target stands. It
 * hands the original to the replacement and spawns it, then removes the original and sends a
 * shader effect.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Polymorph1 : SpellBase
    {
        public Polymorph1() : base(ESpellNames.polymorph1.ToString())
        {
            this.Tier = 3;

            this.EssenceType = ESpellEssenceType.dark.ToString();

            this.School = ESpellSchool.alteration.ToString();

            // Mana cost, cast time, duration and stats are read from config once, at construction.
            this.ManaCost = DravoLor.configSpell.POLYMORPH1_BASE_MANACOST;

            this.CastTime = DravoLor.configSpell.POLYMORPH1_BASE_CASTTIME;

            this.Duration = DravoLor.configSpell.POLYMORPH1_BASE_DURATION;

            this.Stats = DravoLor.configSpell.POLYMORPH1_BASE_STATS;

            this.RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();

            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor", "sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");

            return;
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // This trace yields a position rather than an entity, so the particles mark the
                // aimed point.
                if (this.RayTraceDestination(player, this.Range) != null)
                {
                    Vec3d pos = this.RayTraceDestination(player, this.Range);

                    int r = 85;
                    int g = 50;
                    int b = 22;
                    int a = 220;

                    this.TrySpawnParticlesEntitySelectionSphere(player, 1, true, 25.0f, pos, r, g, b, a, 20, 20, 10, 35, 0.25f, 0.14f, 0.120f, 0.25f, 0.05f, -0.2f);
                    this.TrySpawnParticlesEntitySelectionSphere(player, 3, false, 0.0f, pos, r, g, b, a, 20, 20, 10, 35, 0.25f, 0.14f, 0.120f, 0.25f, 0.05f, -0.2f);
                }
                return false;
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                float value = this.GetEffectiveDuration(player, durationleftafterlogoutIn);

                // The creature is traced again at release rather than taken from entitySel.
                Entity? selectedentity = this.RayTraceDestinationSelectedEntityAgent(player, this.Range);

                if (selectedentity != null)
                {
                    // Players, already polymorphed entities and companions are never transformed.
                    // Such targets, or no target at all, end the cast silently with no mana spent.
                    if (selectedentity is EntityAgent
                        && !(selectedentity is EntityPlayer)
                        && !(selectedentity is EntityPolymorphedRM)
                        && !(selectedentity is EntityCompanionRM))
                    {
                        EntityAgent selectedtarget = (EntityAgent)selectedentity;

                        // Clients stop here after filtering; spawning and removing entities
                        // happens only on the server.
                        if (player.World.Side.IsClient())
                        {
                            return;
                        }


                        // A failed transform logs a line and returns before mana is charged.
                        if (!this.TryPolymorphEntity(player, selectedtarget, value))
                        {
                            RMReferences.Logger("Could NOT spawn entity.");
                            return;
                        }

                        this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                    }
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling is always accepted; mana is only charged after a successful transform.
            return true;
        }

        // ---------------------------------------
        // ---------------------------------------
        // BELOW ARE METHODS THAT ARE SPELL SPECIFIC
        // ---------------------------------------
        // ---------------------------------------

        // ---------------------------------------
        // Polymorph
        // ---------------------------------------
        protected bool TryPolymorphEntity(EntityPlayer playerIn, EntityAgent selectedentityIn, float duration = 30.0f)
        {
            // Validate player has world reference for entity access/spawning
            if (playerIn == null
                || playerIn.World == null
                || playerIn.World.Side != EnumAppSide.Server
                || selectedentityIn == null
                || !selectedentityIn.Alive
                || (selectedentityIn.Code == null)
                || (selectedentityIn is EntityPolymorphedRM)
                || duration <= 0.0f)
            {
                // Any failed precondition returns false without logging: a side other than the
                // server, a missing or dead target, a target without a Code, one already
                // polymorphed, or a non-positive duration.
                return false;
            }

            // The replacement type is fixed to the hare polymorph entity, and a missing
            // registration makes the spell fail.
            EntityProperties? entityproperties = playerIn.World.GetEntityType(new AssetLocation("dravolor", "polymorphedentity-hare"));

            if (entityproperties == null)
            {
                RMReferences.Logger("Properties is null.");
                return false;
            }

            // The as-cast yields null when the created entity is not an EntityPolymorphedRM, which
            // is treated like a failed creation.
            EntityPolymorphedRM? entity = playerIn.World.ClassRegistry.CreateEntity(entityproperties) as EntityPolymorphedRM;

            if (entity == null)
            {
                RMReferences.Logger("Entity is null.");
                return false;
            }

            // The new entity takes the caster's world and the target's position and facing before
            // it is spawned.
            entity.World = playerIn.World;
            entity.ServerPos.SetPos(selectedentityIn.ServerPos);
            entity.ServerPos.Yaw = selectedentityIn.ServerPos.Yaw;
            entity.Pos.SetFrom(entity.ServerPos);

            // The original is handed over while it is still alive. If this fails, nothing has been
            // spawned and the original is left in place.
            bool success = entity.SetOriginalEntity(selectedentityIn, duration);

            if (!success)
            {
                RMReferences.Logger("Could not store the original entity data.");
                return false;
            }

            // Spawning comes before removing the original, so the replacement is in the world
            // before the target disappears.
            playerIn.World.SpawnEntity(entity);
            playerIn.StartAnimation("throw");

            // Kill the original entity after storing it in the polymorph wrapper.
            selectedentityIn.Die(EnumDespawnReason.Removed, damageSourceForDeath: null!);

            Vec4f rgbaColor = ColorUtil.ToRGBAVec4f(ColorUtil.ToRgba(255, 255, 255, 255)); 
            Vec4f rgbaColor2 = ColorUtil.ToRGBAVec4f(ColorUtil.ToRgba(255, 255, 255, 255));

            // The effect is sent at the removed entity's position and dimension, with white for
            // both colours.
            RMHelpers.SendPacketShaderWorldEffect(selectedentityIn.World, selectedentityIn.Pos.XYZ, selectedentityIn.Pos.Dimension, EShaderWorldEffectType.SpellPolymorph, rgbaColor, rgbaColor2, 3000f, 1f, 64f);

            return true;
        }
    }
}
