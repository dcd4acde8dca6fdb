/*
 * Digs around the block the caster looks at, as a tier 1 dark spell. The constructor reads cost,
 * timing, strength and range from the spell config. During casting, each step traces the targeted
 * block again and draws a selection particle sphere there. When casting stops, the caster pays
 * mana and hears a sound, a completion sphere is drawn, and TriggerDigPulse gets the traced
 * position with bounds of -1 to +1 on each axis.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier1.general
{//====================================
 //-----------------SPELLDEF-----------
 //====================================

    public class Dig1 : SpellBase
    {

        public Dig1() : base(ESpellNames.dig1.ToString())
        {
            Tier = 1;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.DIG1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.DIG1_BASE_CASTTIME;
            Stats = DravoLor.configSpell.DIG1_BASE_STATS;
            Range = DravoLor.configSpell.DIG1_BASE_RANGE;
            // Lets the caster keep moving while this spell is being cast.
            MoveWhileCasting = true;

            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
            // This sound file is keyed by the lower-cased spell Id, not by the school as in the
            // other spells here.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + Id.ToLower() + ".ogg");

        }

        //====================================
        //-------------SPELLFUNCS-------------
        //====================================

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {


        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // The trace runs twice: once as a null guard and once to read the position. A null
                // means no block within Range, so this step draws no particles.
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d destinationvector = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    int colorgreen = 120;
                    int colorblue = 70;

                    int colortransparancy = 220;

                    int sizecolorrandomizer = 15;

                    TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, destinationvector.AsBlockPos, colorgreen, colorblue, 50, colortransparancy, sizecolorrandomizer, sizecolorrandomizer, sizecolorrandomizer, 35, 0.75f);
                }
            }

            return false; //prevent infinite animation loops
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            BlockPos pos;

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                //target position + play a sound
                pos = RayTraceDestinationSelectedBlockPosition(player, Range);
                // The caster's own IPlayer, looked up by UID, is passed to PlaySoundAt together
                // with the caster entity as the sound source.
                IPlayer targetplayer = player.World.PlayerByUid(player.PlayerUID);
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, targetplayer, false, 8, 1f); //play sound, attenuation set for fairly long range heard, The number is the avg block range of sound obstruction and the last number is how much the sound obstuction will reduce the sound traveling, lower=better at travelling

                // These bounds go to TriggerDigPulse relative to pos and cover -1 to +1 on each of
                // the three axes.
                Vec3i minVec = new Vec3i(-1, -1, -1);
                Vec3i maxVec = new Vec3i(1, 1, 1);

                //consume mana
                ConsumeManaForSpell(player, Id, isspellscrollIn);

                //completion particle
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d destinationvector = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    int colorgreen = 120;
                    int colorblue = 70;

                    int colortransparancy = 220;

                    int sizecolorrandomizer = 15;

                    TrySpawnParticlesBlockPosCompletionSphere(player, 200, false, destinationvector, colorgreen, colorblue, 50, colortransparancy, sizecolorrandomizer, sizecolorrandomizer, sizecolorrandomizer, 35, 1.75f);
                }

                //actual main spell
                TriggerDigPulse(player.World, pos, player, minVec, maxVec, Id);


            }
        }

        /// <summary>
        /// Returns true for every cancel reason, with nothing to undo because all effects happen in
        /// OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
