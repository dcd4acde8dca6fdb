/*
 * Defines a tier 2 dark general spell that can be cast while moving and, on release, runs a dig
 * pulse around the block the caster aims at. Each cast step draws a small particle sphere at the
 * aimed block. OnCastStop plays a sound, charges mana and draws a larger completion sphere, then
 * hands the aimed position and a box of offsets to TriggerDigPulse. Cost, cast time, range and
 * Stats come from DravoLor.configSpell.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.effects;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.general
{
    public class Dig2 : SpellBase
    {
        public Dig2() : base(ESpellNames.dig2.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.DIG2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.DIG2_BASE_CASTTIME;
            Stats = DravoLor.configSpell.DIG2_BASE_STATS;
            Range = DravoLor.configSpell.DIG2_BASE_RANGE;
            MoveWhileCasting = true; 
            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();  
           // This sound path is built from Id rather than School, so the file name follows the
           // spell's own id.
           SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor" + ":" + "sounds/effects/castcomplete" + "-" + Id.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
           
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // The selected block position is converted to Vec3d and back through AsBlockPos,
                // so the helper receives a block position. The sphere uses 10 passes at size 0.75.
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    BlockPos centerpos = RayTraceDestinationSelectedBlockPosition(player, Range);
                    Vec3d blockpos = centerpos.ToVec3d();
                    int r = 120;
                    int g = 70;
                    int b = 50;
                    int a = 220;
                    float size = 0.75f;
                    TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, blockpos.AsBlockPos, r, g, b, a, 15, 15, 15, 35, size);
                }
            }
            // OnCastStep returns false on every step, and its only work is the aiming particles.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)

        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // blockpos is the aim result kept for TriggerDigPulse; the position is ray-traced
                // again below for the particles.
                BlockPos blockpos = RayTraceDestinationSelectedBlockPosition(player, Range);
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1);

                // Offsets of -2..2 on every axis span five positions per axis around blockpos, a 5
                // by 5 by 5 range passed to TriggerDigPulse.
                var aoeMin = new Vec3i(-2, -2, -2);
                var aoeMax = new Vec3i(2, 2, 2);

                //consume mana
                ConsumeManaForSpell(player, Id, isspellscrollIn);
                // Only the completion particles depend on this check. The sound, the mana charge
                // and the dig pulse do not.
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d blockpos1 = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    int r = 120;
                    int g = 70;
                    int b = 50;
                    int a = 220;
                    // Uses 300 passes with radius 2.75, wider than the 0.75 aiming sphere.
                    TrySpawnParticlesBlockPosCompletionSphere(player, 300, false, blockpos1, r, g, b, a, 15, 15, 15, 35, 2.75f);
                }

                TriggerDigPulse(player.World, blockpos, player, aoeMin, aoeMax, Id);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
