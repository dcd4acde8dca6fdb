/*
 * Implements a tier-2 wind touch variant with dark essence that is excluded from spellforge
 * research. Only OnCastStop does work. It ray traces to Range for the impact point and to Range
 * minus 2 for particles, and aborts with a message if the first trace misses. Otherwise it plays
 * sounds and damages entities within 1.75 of the impact point with the wind element, up to a
 * configured cap. It then runs timed particles and charges mana. Cast start is empty, step returns
 * false and cancel returns true.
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
    public class WindTouch2 : SpellBase
    {
        public WindTouch2() : base(Enum.GetName(typeof(ESpellNames), ESpellNames.windtouch2))
        {
            Tier = 2;
            EssenceType = Enum.GetName(typeof(ESpellEssenceType), ESpellEssenceType.dark);
            School = Enum.GetName(typeof(ESpellSchool), ESpellSchool.general);
            Element = Enum.GetName(typeof(EnumMagicElement), EnumMagicElement.wind);
            ManaCost = DravoLor.configSpell.WINDTOUCH2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.WINDTOUCH2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.WINDTOUCH2_BASE_DAMAGE;
            Range = DravoLor.configSpell.WINDTOUCH2_BASE_RANGE;
            MoveWhileCasting = true;
            // Not offered for spellforge research, like the other touch variants.
            ResearchableBySpellforge = false;
            RunParticlesCasting = Enum.GetName(typeof(EParticleSpellEffects), EParticleSpellEffects.castingdarkattackwind);
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":sounds/effects/" + "castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Empty
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns false every tick; this variant has no per-step preview.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityPlayer = (EntityPlayer)byEntity;

                // Two traces with different lengths: dest at Range for damage, and destell 2
                // shorter (10 gives 8) for particle placement.
                Vec3d dest = RayTraceDestination(entityPlayer, Range);
                Vec3d destell = RayTraceDestination(entityPlayer, Range - 2f);

                // Only dest is null-checked, so a miss stops before any cost or effect.
                if (dest is null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                    return;
                }

                IPlayer player = entityPlayer.World.PlayerByUid(entityPlayer.PlayerUID);
                EntityPlayer fromPlayer = entityPlayer;

                // The bounce sound plays at the caster with range 8, passing the caster's IPlayer
                // as the dual-call player.
                entityPlayer.World.PlaySoundAt(new AssetLocation(DravoLor.MODID + ":sounds/" + "energyball-bounce"), entityPlayer, player, false, 8f, 1f);

                // The completion sound at the caster is played only on the server side, at half
                // volume.
                if (entityPlayer.World.Side.IsServer())
                {
                    entityPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1f, 16, 0.5f);
                }

                // Damage is the caster-modified value for this spell Id.
                float damage = GetModifiedDamage(entityPlayer, Id);

                // Area damage is centred on dest with radius 1.75, capped by
                // WINDTOUCH2_BASE_MAXTARGETS, using the wind Element.
                DamageEntitiesWithArea(fromPlayer, dest, 1.75f, DravoLor.configSpell.WINDTOUCH2_BASE_MAXTARGETS, damage, Element);

                // Timed particles run at destell, with the caster's local eye height as the
                // vertical argument.
                RunParticlesForSpellTypeGenericTimed(entityPlayer, destell.ToVec3f(), (float)entityPlayer.LocalEyePos.Y, 1f, Id);

                // Mana is charged only once the area damage has been applied.
                ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Cancel always returns true and has no cleanup to do.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            return true;
        }
    }
}
