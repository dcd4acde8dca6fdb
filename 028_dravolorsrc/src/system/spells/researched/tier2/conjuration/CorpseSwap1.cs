/*
 * Swaps the positions of the caster and a selected dead agent when hasDirectContact confirms they
 * are within Range of each other, and each one keeps its own facing. All work happens in
 * OnCastStop. It checks the selection and then the target's state, teleports both entities, plays
 * the cast sound on the server, and charges mana to player casters. Each failed check sends its
 * own failure message and charges nothing.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;

namespace dravolor.src.system.spells.researched.tier2.conjuration
{
    public class CorpseSwap1 : SpellBase
    {
        public CorpseSwap1() : base(ESpellNames.corpseswap1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.CORPSESWAP1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.CORPSESWAP1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.CORPSESWAP1_BASE_DURATION;
            Range = DravoLor.configSpell.CORPSESWAP1_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":sounds/effects/castcomplete-" + (School.ToLower()) + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only agents qualify, so selecting a non-agent entity or nothing at all gives
            // "-notargetselected".
            if (entitySel != null && entitySel.Entity is EntityAgent)
            {
                EntityAgent targetentity = entitySel.Entity as EntityAgent;
                // Both positions are read before either teleport; after the first teleport, the
                // caster's Pos would already hold the corpse's place.
                Vec3d originpos = targetentity.Pos.XYZ;
                EntityAgent sourceentity = byEntity;
                Vec3d destinationpos = sourceentity.Pos.XYZ;
                if (entitySel.Entity.Alive == false)
                {
                    // Range is passed for both distance arguments of hasDirectContact; failing it
                    // sends "-targettoofar" with no swap and no mana.
                    if (hasDirectContact(entitySel.Entity, byEntity, Range, Range))
                    {
                        //Swap them
                        float yawtar = targetentity.Pos.Yaw;
                        // Yaw and pitch are captured before teleporting and written back
                        // afterwards, so each entity faces the way it did before the swap.
                        float pitchtar = targetentity.Pos.Pitch;
                        float yawsou = sourceentity.Pos.Yaw;
                        float pitchsou = sourceentity.Pos.Pitch;

                        // Example: a caster at (10, 64, 10) and a corpse at (14, 64, 12) end at
                        // (14, 64, 12) and (10, 64, 10) respectively.
                        sourceentity.TeleportToDouble(originpos.X, originpos.Y, originpos.Z);
                        sourceentity.Pos.Yaw = yawsou;
                        sourceentity.Pos.Pitch = pitchsou;
                        targetentity.TeleportToDouble(destinationpos.X, destinationpos.Y, destinationpos.Z);
                        targetentity.Pos.Yaw = yawtar;
                        targetentity.Pos.Pitch = pitchtar;

                        // The sound is played only on the server, at the corpse's new position,
                        // which is the caster's former spot.
                        if(entitySel.Entity.World.Side == EnumAppSide.Server)
                        {
                            entitySel.Entity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entitySel.Entity.Pos.X, entitySel.Entity.Pos.Y, entitySel.Entity.Pos.Z, null, 1f, 16, 1f);
                        }                        

                        // Mana is charged only when the caster is a player; a swap by any other
                        // agent costs nothing.
                        if (byEntity is EntityPlayer)
                        {
                            EntityPlayer player = (EntityPlayer)byEntity;
                            ConsumeManaForSpell(player, Id, isspellscrollIn);
                        }
                    }
                    else
                    {
                        PlayerMessageSpellFailed((byEntity as EntityPlayer), "-targettoofar");
                    }
                }
                else if (entitySel.Entity.Alive == true)
                {
                    // A living target is refused with "-targetisalive", and nothing moves.
                    PlayerMessageSpellFailed((byEntity as EntityPlayer), "-targetisalive");
                }
            }
            else
            {
                PlayerMessageSpellFailed((byEntity as EntityPlayer), "-notargetselected");
            }
        }

        /// <summary>
        /// Always returns true, whatever the cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
