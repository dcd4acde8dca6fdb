/*
 * Lets the casting player give mana to another magic-using player, at the cost of withering
 * themselves. During casting, each step ray-traces for an entity within Range and draws a small
 * dark selection sphere on it. When the cast stops, the same trace picks the target and a chain of
 * checks decides success. Success needs a living player target, no active wither timer on the
 * caster and magic unlocked on the target. It then withers the caster, raises the target's mana,
 * spawns effects, sends a message, plays the sound and consumes mana.
 */
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Common;
using System.Security;
using Vintagestory.API.Client;
using Newtonsoft.Json;
using System;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    public class Sacrifice1 : SpellBase
    {
        public Sacrifice1() : base(ESpellNames.sacrifice1.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.ManaCost = DravoLor.configSpell.SACRIFICE1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SACRIFICE1_BASE_CASTTIME;
            // Stats is the base amount of mana that OnCastStop adds to the target.
            this.Stats = DravoLor.configSpell.SACRIFICE1_BASE_STATS;
            this.Range = DravoLor.configSpell.SACRIFICE1_BASE_RANGE;
            CanUseAttributeModifiers = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();

            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(
                   "dravolor:sounds/effects/castcomplete-"
                   + School.ToLower()
                   + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        /// <summary>
        /// The trace is repeated on every step, so the sphere follows whichever entity is currently
        /// in view within Range. Returns false on every step.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;

                if (RayTraceDestinationSelectedEntityAgent(byPlayer, Range) != null)
                {
                    Vec3d pos = RayTraceDestinationSelectedEntityAgent(byPlayer, Range).Pos.XYZ;

                    int r = 0;
                    int g = 0;
                    int b = 0;
                    int a = 220;
                    int maxloop = 10;
                    // Draws ten particles per step on a sphere of radius 0.75. The base is black,
                    // with random extra red of 0 to 104 and green and blue of 0 to 9; alpha runs
                    // from 220 to 254.
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, maxloop, false, 250, pos, r, g, b, a, 105, 10, 10, 35, 0.75f);
                }
            }
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                float manasiphonamount = GetModifiedStats(byPlayer, Id);

                // Target for every check below. Without a traced entity, none of the branches run,
                // no failure message is sent and no mana is used.
                Entity entitytarget = RayTraceDestinationSelectedEntityAgent(byPlayer, Range);

                if (entitytarget != null)
                {
                    // Dead entities and non-player entities both end in the -targetisinvalid
                    // branch.
                    if (entitytarget.Alive && entitytarget is EntityPlayer)
                    {
                        EntityPlayer targetPlayer = (EntityPlayer)entitytarget;

                        // The caster's wither timer must be 0, and a missing attribute reads as 0.
                        // A caster with a non-zero timer, including the 60 set by an earlier
                        // successful Sacrifice, fails with -casteristooweak.
                        if (byPlayer.WatchedAttributes.GetInt("entitybehavior-debuff-wither-timer_rm", 0) == 0)
                        {
                            // The target must have magic unlocked; a missing flag counts as false
                            // and leads to -targetisinvalid.
                            if (targetPlayer.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == true)
                            {
                                // The wither debuff with value 60 goes to the caster, not the
                                // target.
                                RMHelpers.SendPacketApplyDebuffWither(60, byPlayer);
                                // Adds the base Stats, truncated to an int, to the target's
                                // current mana, with no upper bound in this code; a missing mana
                                // value starts from 1. Example: mana 40 and Stats 25.7 give 65.
                                targetPlayer.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", targetPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 1) + (int)Stats);

                                if (byEntity is EntityPlayer)
                                {
                                    if (RayTraceDestinationSelectedEntityAgent(byPlayer, Range) != null)
                                    {
                                        Vec3d pos = RayTraceDestinationSelectedEntityAgent(byPlayer, Range).Pos.XYZ;

                                        int r = 0;
                                        int g = 0;
                                        int b = 0;
                                        int a = 220;
                                        int maxloop = 200;
                                        // A larger burst on success: 200 particles on radius 1.75,
                                        // in the same colours as the casting sphere.
                                        TrySpawnParticlesEntitySelectionSphere(byPlayer, maxloop, false, 250, pos, r, g, b, a, 105, 10, 10, 35, 1.75f);
                                    }
                                }

                                if (entitytarget is EntityAgent)
                                {
                                    // The effect packet for the target carries value 3, the spell
                                    // name and the caster's player UID.
                                    RMHelpers.SendPacketSpellEffectEntityPos(entitytarget.World, entitytarget.Pos, entitytarget.EntityId, 3, ESpellNames.sacrifice1.ToString(), byPlayer.PlayerUID);
                                }

                                PlayerMessageGeneric(byPlayer, "msg-world-startspelleffect-sacrifice1target");

                                // The sound plays only from the server. Mana is then consumed on
                                // whichever side runs this, and only on this success path.
                                if (byPlayer.World.Side == EnumAppSide.Server)
                                {
                                    byPlayer.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16f, 1f);
                                }
                                ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
                            }
                            else
                            {
                                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                            }
                        }
                        else
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-casteristooweak");
                        }
                    }
                    else
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                    }
                }

                // Runs on every stop that has a traced entity, including failed casts. It draws
                // completion particles with red and blue from 20 to 174, green from 210 to 234 and
                // alpha from 220 to 254.
                if (RayTraceDestinationSelectedEntityAgent(byPlayer, Range) != null)
                {
                    Vec3d pos = RayTraceDestinationSelectedEntityAgent(byPlayer, Range).Pos.XYZ;

                    int r = 20;
                    int g = 210;
                    int b = 20;
                    int a = 220;
                    int maxloop = 100;
                    TrySpawnParticlesEntityCompletionSphere(byPlayer, maxloop, true, pos, r, g, b, a, 155, 25, 155, 35, 0.75f);
                }
            }
        }
        /// <summary>
        /// Cancelling returns true for every reason, applies no effect and uses no mana.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { return true; }

        
    }
}
