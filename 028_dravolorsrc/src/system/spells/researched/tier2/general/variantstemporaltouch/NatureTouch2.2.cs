/*
 * Implements a tier-2 nature touch variant that is excluded from spellforge research. Start and
 * step do nothing, and cancel is always allowed, so all work happens when the cast is released.
 * OnCastStop ray traces twice, once to Range for the impact point and once to Range minus 2 for
 * the particle point. If the full-range trace misses, it aborts with a message. Otherwise it plays
 * sounds and damages nearby entities with the nature element. It then spawns timed particles and
 * consumes mana.
 */
using dravolor.src.common.rustentity;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch
{
    public class NatureTouch2 : SpellBase
    {
        public NatureTouch2() : base(Enum.GetName(typeof(ESpellNames), ESpellNames.naturetouch2))
        {
            Tier = 2;
            EssenceType = Enum.GetName(typeof(ESpellEssenceType), ESpellEssenceType.light);
            School = Enum.GetName(typeof(ESpellSchool), ESpellSchool.general);
            Element = Enum.GetName(typeof(EnumMagicElement), EnumMagicElement.nature);
            ManaCost = DravoLor.configSpell.NATURETOUCH2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.NATURETOUCH2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.NATURETOUCH2_BASE_DAMAGE;
            Range = DravoLor.configSpell.NATURETOUCH2_BASE_RANGE;
            MoveWhileCasting = true;
            // Marked as not researchable at the spellforge, unlike spells that leave the default.
            ResearchableBySpellforge = false;
            RunParticlesCasting = Enum.GetName(typeof(EParticleSpellEffects), EParticleSpellEffects.castinglightattacknature);
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":sounds/effects/" + "castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Empty
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns false every tick; there is no casting preview for this spell.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityPlayer = (EntityPlayer)byEntity;

                // dest decides hit or miss and is the damage centre; destell is traced 2 shorter
                // and used only for particles, so a Range of 10 traces to 8.
                Vec3d dest = RayTraceDestination(entityPlayer, Range);
                Vec3d destell = RayTraceDestination(entityPlayer, Range - 2f);

                // Only dest is checked, so a miss returns before any sound, damage or mana cost.
                if (dest is null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                    return;
                }

                // The IPlayer for the caster is passed to PlaySoundAt as its dual-call player.
                IPlayer player = entityPlayer.World.PlayerByUid(entityPlayer.PlayerUID);
                EntityPlayer fromPlayer = entityPlayer;

                entityPlayer.World.PlaySoundAt(new AssetLocation(DravoLor.MODID + ":sounds/" + "energyball-bounce"), entityPlayer, player, false, 8f, 1f);

                // The completion sound at the caster plays only on the server, at half volume with
                // range 16.
                if (entityPlayer.World.Side.IsServer())
                {
                    entityPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1f, 16, 0.5f);
                }

                // Damage is scaled from the caster and spell Id before the area hit.
                float damage = GetModifiedDamage(entityPlayer, Id);

                // Entities within 1.75 of dest are hit, capped at the configured max target count,
                // using this spell's Element.
                DamageEntitiesWithArea(fromPlayer, dest, 1.75f, DravoLor.configSpell.NATURETOUCH2_BASE_MAXTARGETS, damage, Element);

                // Particles use the shorter trace point, with the caster's local eye height as the
                // vertical argument and a duration argument of 1.
                RunParticlesForSpellTypeGenericTimed(entityPlayer, destell.ToVec3f(), (float)entityPlayer.LocalEyePos.Y, 1f, Id);

                // Mana is charged only after damage and particles have run.
                ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            return true;
        }

    }
}
