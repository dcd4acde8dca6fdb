/*
 * Defines a tier 2 dark incantation buff for the wind element, and the whole effect is applied on
 * cast release. OnCastStop creates a StatusEffects instance and works out the duration. It then
 * fills in the buff through ApplyChangesTypeBuff, plays the success sound on the server and shows
 * buff particles. The same path restores the buff after a login: a positive remaining duration
 * replaces the computed one and skips the mana charge.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.effects;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier2.incantation.variantsresistelements
{
    public class ResistWind1: SpellBase
    {
        public ResistWind1(): base(ESpellNames.resistwind1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.incantation.ToString();
            Element = EnumMagicElement.wind.ToString();
            ManaCost = DravoLor.configSpell.RESISTWIND1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RESISTWIND1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RESISTWIND1_BASE_DURATION;
            Stats = DravoLor.configSpell.RESISTWIND1_BASE_STATS;
            EffectsOtherClosePlayers = true;
            ResearchableBySpellforge = false;

            RunParticlesCasting = EParticleSpellEffects.castingdarkbuffwind.ToString();
            // With School "incantation", the sound resolves to
            // dravolor:sounds/effects/castcomplete-incantation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor" + ":" + "sounds/effects/castcomplete" + "-" + School.ToLower() + ".ogg");   
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
           
        }
        /// <summary>
        /// There is no per-step effect, and the method returns false on every step.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        { 
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                StatusEffects statuseffects = new StatusEffects();
                float modifiedDuration = GetModifiedDuration(player, Id);
                // A value of 0 means a fresh cast, which uses GetModifiedDuration and charges mana
                // below. A value of 45 means a restored buff that lasts 45 and costs no mana.
                if (durationleftafterlogoutIn > 0)
                {
                    modifiedDuration = durationleftafterlogoutIn;
                }
                // dic is a reused field, so it is emptied first. Otherwise, entries left by an
                // earlier cast would be passed into ApplyChangesTypeBuff.
                dic.Clear();
                ApplyChangesTypeBuff(modifiedDuration, statuseffects, dic, player, isspellscrollIn); 
                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 1);
                }
                // Id is passed both as the particle effect name and as the spell id.
                RunParticlesForSpellTypeBuff(player, Id, player.PlayerUID, Id); 
                // The same condition as above, read the other way, so only a fresh cast pays mana.
                if (durationleftafterlogoutIn <= 0)
                {
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
