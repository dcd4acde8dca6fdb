/*
 * Implements a tier-2 water touch variant that is excluded from spellforge research. Start and
 * step do nothing, and cancel is always allowed, so the whole effect runs on release. OnCastStop
 * ray traces to Range for the impact point and to Range minus 2 for the particle point, and stops
 * with a message if the first trace misses. Otherwise it plays sounds and damages up to the
 * configured number of nearby entities with the water element. It then spawns timed particles and
 * charges mana.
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
    public class WaterTouch2 : SpellBase
    {
        public WaterTouch2() : base(Enum.GetName(typeof(ESpellNames), ESpellNames.watertouch2))
        {
            Tier = 2;
            EssenceType = Enum.GetName(typeof(ESpellEssenceType), ESpellEssenceType.neutral);
            School = Enum.GetName(typeof(ESpellSchool), ESpellSchool.general);
            Element = Enum.GetName(typeof(EnumMagicElement), EnumMagicElement.water);
            ManaCost = DravoLor.configSpell.WATERTOUCH2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.WATERTOUCH2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.WATERTOUCH2_BASE_DAMAGE;
            Range = DravoLor.configSpell.WATERTOUCH2_BASE_RANGE;
            MoveWhileCasting = true;
            // Kept out of spellforge research; the other flags match the sibling touch variants.
            ResearchableBySpellforge = false;
            RunParticlesCasting = Enum.GetName(typeof(EParticleSpellEffects), EParticleSpellEffects.castingneutralattackwater);
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":sounds/effects/" + "castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Empty
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns false every tick, so no casting preview is drawn.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityPlayer = (EntityPlayer)byEntity;

                // The full-range point is the damage centre; the point 2 shorter, for example 8
                // when Range is 10, is used only for particles.
                Vec3d dest = RayTraceDestination(entityPlayer, Range);
                Vec3d destell = RayTraceDestination(entityPlayer, Range - 2f);

                // A miss on the full-range trace aborts before sound, damage or mana, so a failed
                // cast costs nothing.
                if (dest is null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                    return;
                }

                // The caster's IPlayer is fetched for the dual-call argument of the bounce sound.
                IPlayer player = entityPlayer.World.PlayerByUid(entityPlayer.PlayerUID);
                EntityPlayer fromPlayer = entityPlayer;

                entityPlayer.World.PlaySoundAt(new AssetLocation(DravoLor.MODID + ":sounds/" + "energyball-bounce"), entityPlayer, player, false, 8f, 1f);

                // The completion sound at the caster plays only on the server, with range 16 and
                // volume 0.5.
                if (entityPlayer.World.Side.IsServer())
                {
                    entityPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1f, 16, 0.5f);
                }

                // Damage is modified per caster and spell Id before being spread over the area.
                float damage = GetModifiedDamage(entityPlayer, Id);

                // The hit radius is 1.75 around dest, limited by WATERTOUCH2_BASE_MAXTARGETS, and
                // carries the water Element.
                DamageEntitiesWithArea(fromPlayer, dest, 1.75f, DravoLor.configSpell.WATERTOUCH2_BASE_MAXTARGETS, damage, Element);

                // The particle position comes from destell, and the caster's local eye Y is passed
                // as the height argument.
                RunParticlesForSpellTypeGenericTimed(entityPlayer, destell.ToVec3f(), (float)entityPlayer.LocalEyePos.Y, 1f, Id);

                // Mana is consumed last, only on the successful path.
                ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Cancelling always succeeds; there is nothing to undo since nothing happens before
        /// release.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            return true;
        }
    }
}
