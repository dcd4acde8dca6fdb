/*
 * Raises the "generation" watched attribute of a non-player creature that the caster has selected,
 * as a tier 1 neutral spell. The constructor takes mana cost, cast time, strength and range from
 * the spell config. The step callback only draws a targeting particle sphere on the creature found
 * by ray trace. When casting stops, the engine-supplied entity selection decides the target. Mana,
 * sound, particles and a success message follow only while the creature's generation is below the
 * configured ceiling.
 */
using dravolor.src.system.enums.spells;
using System;
using dravolor.src.system.interfaces;
using Vintagestory.API.Config;
using dravolor.src.system.enums;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier1.general
{
    public class BefriendAnimal1 : SpellBase
    {
        /// <summary>
        /// Stats is the amount added to generation on each successful cast, and Range limits the
        /// ray trace used for the targeting particles.
        /// </summary>
        public BefriendAnimal1() : base(ESpellNames.befriendanimal1.ToString())
        {
            Tier = 1;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.BEFRIENDANIMAL1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.BEFRIENDANIMAL1_BASE_CASTTIME;
            Stats = DravoLor.configSpell.BEFRIENDANIMAL1_BASE_STATS;
            Range = DravoLor.configSpell.BEFRIENDANIMAL1_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // The success sound path is built from the lower-cased school name, so it names the
            // same file as any spell of this school built the same way.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // The ray trace runs twice: once as a null guard and once to read the hit entity's
                // position, where the particle sphere is centred. A null result means no creature
                // within Range, so this step draws nothing.
                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    Vec3d destinationvector = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    int colorgreen = 20;
                    int colorblue = 250;

                    int colortransparancy = 220;

                    int sizecolorrandomizer = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 10, false, 250, destinationvector, colorgreen, colorblue, colortransparancy, sizecolorrandomizer, 115, 15, 15, 35, 0.75f);
                }
            }

            return false; //prevent infinite animation loops
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // The target comes from entitySel rather than from the ray trace used while
                // casting, so the creature that gets the effect may differ from where the
                // particles were drawn.
                if (entitySel != null)
                {
                    // Players and entities that are not agents get the same no-target message as
                    // an empty selection, and no mana is spent.
                    if (entitySel.Entity != null && entitySel.Entity is EntityAgent && !(entitySel.Entity is EntityPlayer))
                    {
                        EntityAgent targetEntity = (EntityAgent)entitySel.Entity;

                        // The result is clamped to the ceiling; for example, with a ceiling of 3,
                        // generation 2 and Stats 2, it ends at 3.
                        if (targetEntity.WatchedAttributes.GetInt("generation", 0) < DravoLor.configSpell.BEFRIENDANIMAL1_BASE_MAXGENERATION)
                        {
                            // Stats is truncated to int before it is added, so a fractional
                            // strength such as 1.9 adds only 1.
                            targetEntity.WatchedAttributes.SetInt("generation", Math.Min(targetEntity.WatchedAttributes.GetInt("generation", 0) + ((int)Stats), DravoLor.configSpell.BEFRIENDANIMAL1_BASE_MAXGENERATION));

                            PlayerMessageGeneric(player, "msg-world-startspelleffect-befriendanimal1");
                            RunParticlesForSpellTypeBuff(targetEntity, EParticleSpellEffects.lightbuffeffect.ToString(), player.PlayerUID, Id.ToString());
                            
                            // Only the server plays the sound, while the message and particle
                            // calls above run on whichever side this is called.
                            if(player.World.Side.IsServer()) player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 0.5f); //play sound, attenuation set for fairly long range heard, The number is the avg block range of sound obstruction and the last number is how much the sound obstuction will reduce the sound traveling, lower=better at travelling
                            
                            //consume mana
                            ConsumeManaForSpell(player, Id, isspellscrollIn);
                        }

                        //incase the animal couldn't take any more effects
                        else
                        {
                            PlayerMessageSpellFailed((byEntity as EntityPlayer), "-spellistooweaktotakeeffect");
                        }
                    }
                    else
                    {
                        PlayerMessageSpellFailed((byEntity as EntityPlayer), "-notargetselected");
                    }
                }
                else
                {
                    PlayerMessageSpellFailed((byEntity as EntityPlayer), "-notargetselected");                    
                }
            }
        }

        /// <summary>
        /// Returns true for every cancel reason and does not refund or undo anything.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
