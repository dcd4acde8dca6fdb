/*
 * Implements a tier 2 light incantation that removes at most one active debuff. It targets a
 * player the caster is looking at within range, or the caster when no player is hit. During the
 * cast, OnCastStep ray-traces for a target and, when that target is a player, spawns a sphere of
 * particles at that player. OnCastStop ray-traces again and picks either the target branch or the
 * self branch. On success it clears a debuff through EntityBehaviorBuffSystemRM, messages the
 * caster, sends a spell-effect packet, plays the completion sound on the server and charges mana.
 * Each failure path only sends a failure message and charges nothing.
 */
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.utils;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.incantation
{
    /// <summary>
    /// Unlike the buff spells in this folder it sets no Duration, so OnCastStop ignores
    /// durationleftafterlogoutIn and charges mana on every successful cast.
    /// </summary>
    public class Dispel1 : SpellBase
    {
        /// <summary>
        /// The spell registers under the dispel1 name; cost, cast time and range are read from the
        /// spell config, so those values are tuned there rather than here.
        /// </summary>
        public Dispel1() : base(ESpellNames.dispel1.ToString())
        {
            //defining base spell stats
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.ManaCost = DravoLor.configSpell.DISPEL1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.DISPEL1_BASE_CASTTIME;
            this.Range = DravoLor.configSpell.DISPEL1_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // The sound path is built from the lowercased school: School "incantation" gives ModId
            // + ":sounds/effects/castcomplete-incantation.ogg". Spells of the same school
            // therefore share one completion sound.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.ModId
                + ":sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }
        //called when spell cast is initialized
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //nothing
        }
        //called every frame while casting
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, 
            BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Only player casters get the targeting particles; any other caster sees nothing
            // during the cast.
            if (byEntity is EntityPlayer byEntityPlayer)
            {
                // A non-null result means an entity was traced within this.Range; when nothing is
                // traced, no particles are drawn.
                if (this.RayTraceDestinationSelectedEntityAgent(byEntityPlayer, this.Range) != null)
                {
                    // Particles are centred on the traced entity's position, not on the caster's.
                    Vintagestory.API.MathTools.Vec3d sourcexyz = RayTraceDestinationSelectedEntityAgent(byEntityPlayer, this.Range).Pos.XYZ;

                    // These fixed values are passed as the sphere's rd, gd, bd and ad arguments
                    // and do not change with the target or the tier.
                    int rd = 120;
                    int gd = 120;
                    int bd = 120;
                    int ad = 220;

                    // Particles appear only for a player target, which matches OnCastStop treating
                    // only players as remote targets; aiming at a creature shows nothing during
                    // the cast.
                    if (this.RayTraceDestinationSelectedEntityAgent(byEntityPlayer, this.Range) is EntityPlayer)
                    {
                        this.TrySpawnParticlesEntitySelectionSphere(byEntityPlayer,
                            10,
                            false,
                            250f,
                            sourcexyz,
                            rd,
                            gd,
                            bd,
                            ad,
                            55,
                            55,
                            155,
                            35,
                            0.75f);
                    }
                }
            }
            // Returns false on every call, whatever was traced.
            return false;
        }
        //called when spell successfully casted
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, 
            BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // A non-player caster gets no effect, no message and no mana cost.
            if (byEntity is EntityPlayer byEntityPlayer)
            {
                // The ray-trace runs again on release, so the target is whatever is aimed at now,
                // not what was aimed at during the cast.
                Entity selectedentity = this.RayTraceDestinationSelectedEntityAgent(byEntityPlayer, this.Range);
                // A hit on a non-player entity counts the same as no hit. Control goes to the self
                // branch below, so dispelling while aiming at a creature cleanses the caster
                // instead.
                if (selectedentity != null && selectedentity is EntityPlayer)
                {
                    // A dead target player fails the cast, with no debuff cleared and no mana
                    // spent.
                    if (selectedentity.Alive)
                    {
                        EntityPlayer selectedplayer = (EntityPlayer)selectedentity;
                        // A player without the buff behavior is reported as an invalid target
                        // rather than falling back to the caster.
                        if (selectedplayer.HasBehavior<EntityBehaviorBuffSystemRM>())
                        {
                            EntityBehaviorBuffSystemRM entityBehaviorBuffSystemRM = selectedplayer.GetBehavior<EntityBehaviorBuffSystemRM>();

                            entityBehaviorBuffSystemRM.ClearRandomActiveDebuff(1);//clear up to 1 active debuff, if possible

                            // The message goes to the caster and uses the "target" key; the self
                            // branch uses the plain dispel1 key.
                            this.PlayerMessageGeneric(byEntityPlayer, "msg-world-startspelleffect-dispel1target");

                            if (selectedentity is EntityAgent)
                            {
                                // Sends the dispel1 effect for the target's entity id and
                                // position, tagged with the caster's UID, with 3f as the packet's
                                // float argument.
                                RMHelpers.SendPacketSpellEffectEntityPos(selectedentity.World, selectedentity.Pos, selectedentity.EntityId,
                                    3f, ESpellNames.dispel1.ToString(), byEntityPlayer.PlayerUID);
                            }

                            // The sound is played only on the server side, at the target's
                            // position, with a range argument of 16f.
                            if (selectedplayer.World.Side == EnumAppSide.Server)
                            {
                                selectedplayer.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful,
                                    selectedplayer.Pos.X, selectedplayer.Pos.Y, selectedplayer.Pos.Z,
                                    null, 1, 16f, 1.0f);
                            }

                            // Mana is charged last, after the clear and all feedback, and
                            // isspellscrollIn is passed through to the charge.
                            this.ConsumeManaForSpell(byEntityPlayer, this.Id, isspellscrollIn);
                        }
                        else
                        {
                            // Reached when the target player lacks EntityBehaviorBuffSystemRM.
                            this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                        }
                    }
                    else
                    {
                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                    }
                }
                else
                {
                    // In the self branch the caster must be alive, just as the target must be in
                    // the branch above.
                    if (byEntityPlayer.Alive)
                    {
                        if (byEntityPlayer.HasBehavior<EntityBehaviorBuffSystemRM>())
                        {
                            EntityBehaviorBuffSystemRM entityBehaviorBuffSystemRM = byEntityPlayer.GetBehavior<EntityBehaviorBuffSystemRM>();

                            entityBehaviorBuffSystemRM.ClearRandomActiveDebuff(1);//clear up to 1 active debuff, if possible

                            this.PlayerMessageGeneric(byEntityPlayer, "msg-world-startspelleffect-dispel1");

                            if (byEntityPlayer != null)
                            {
                                // The effect packet is anchored on the caster this time, again
                                // with 3f and the caster's UID.
                                RMHelpers.SendPacketSpellEffectEntityPos(byEntityPlayer.World,
                                    byEntityPlayer.Pos, byEntityPlayer.EntityId,
                                    3f,
                                    ESpellNames.dispel1.ToString(), byEntityPlayer.PlayerUID);
                            }

                            if (byEntityPlayer.World.Side == EnumAppSide.Server)
                            {
                                byEntityPlayer.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful,
                                    byEntityPlayer.Pos.X, byEntityPlayer.Pos.Y, byEntityPlayer.Pos.Z,
                                    null, 1, 16f, 1.0f);
                            }

                            // The charge is the same as in the target branch, so the spell costs
                            // the same whether it is aimed or self-cast.
                            this.ConsumeManaForSpell(byEntityPlayer, this.Id, isspellscrollIn);
                        }
                        else
                        {
                            // The invalid-target message is sent even though the caster is the
                            // target here.
                            this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                        }
                    }
                    else
                    {
                        // A dead caster gets the same invalid-target message and pays no mana.
                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                    }
                }
            }
        }
        //called when spell is cancelled
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling is accepted on every call; OnCastStart set nothing up and no mana was
            // taken, so there is nothing to undo.
            return true;
        }
    }
}
