/*
 * Implements an area digging spell aimed at a block within Range. While the cast is held,
 * OnCastStep draws a small particle sphere at the traced block on each tick. On release,
 * OnCastStop plays a sound, charges mana and spawns a larger completion sphere. It then triggers a
 * dig pulse at the traced position, with offsets of -3 and +3 on each axis.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.general
{
    public class Dig3 : SpellBase
    {
        public Dig3() : base(ESpellNames.dig3.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.DIG3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.DIG3_BASE_CASTTIME;
            Stats = DravoLor.configSpell.DIG3_BASE_STATS;
            Range = DravoLor.configSpell.DIG3_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString(); 
            // The sound path is built from the spell Id here rather than from the School.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{Id.ToLower()}.ogg");
        }
        #region "Events"
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            
        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if(byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                // Traces twice, once to test for null and once to use the position. The preview
                // only appears while a block is within Range.
                if(RayTraceDestinationSelectedBlockPosition(entityplayer, this.Range)!=null)
                {
                    Vec3d pos = RayTraceDestinationSelectedBlockPosition(entityplayer, this.Range).ToVec3d();
                    int colorr = 120;
                    int colorg = 70;
                    int colorb = 50;
                    int colora = 220;
                    // The preview uses 10 particles in RGBA 120, 70, 50, 220 with 0.75 as the
                    // final argument. The completion sphere in OnCastStop uses 400 particles and
                    // 3.75 instead.
                    TrySpawnParticlesBlockPosSelectionSphere(entityplayer, 10, false, pos.AsBlockPos, colorr, colorg, colorb, colora, 15, 15, 15, 35, 0.75f);
                }
            }
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // Traced before anything else and passed to TriggerDigPulse at the end. It is null
                // when no block lies within Range.
                BlockPos returnPos = RayTraceDestinationSelectedBlockPosition(player, Range);

                IPlayer iplayer = player.World.PlayerByUid(player.PlayerUID);
                // The sound plays at the player with a range of 8 and a volume of 1, without pitch
                // randomization. The caster is passed as the dual-call player.
                player.World.PlaySoundAt(new AssetLocation($"dravolor:sounds/energyball-bounce"), player, iplayer, false, 8f, 1f);
                
                // Lower and upper offsets handed to TriggerDigPulse as the bounds of the pulse
                // around returnPos.
                Vec3i breakoffset = new Vec3i(-3, -3, -3);
                Vec3i breakoffset1 = new Vec3i(3, 3, 3);
                // Mana is charged before the particles and the pulse, whether or not a block was
                // traced.
                this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);

                // The completion particles are skipped when the trace finds nothing, but the pulse
                // below still runs.
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d pos = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    int colorr = 120;
                    int colorg = 70;
                    int colorb = 50;
                    int colora = 220;
                    TrySpawnParticlesBlockPosCompletionSphere(player, 400, false, pos, colorr, colorg, colorb, colora, 15, 15, 15, 35, 3.75f);
                }

                this.TriggerDigPulse(player.World, returnPos, player, breakoffset, breakoffset1, this.Id);
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
        #endregion "Events"
    }
}
