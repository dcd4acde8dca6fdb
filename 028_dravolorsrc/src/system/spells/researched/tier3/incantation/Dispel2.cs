/*
 * Handles the dispel spell's cast, choosing its target from what the caster is aiming at.
 * OnCastStep only draws an aiming sphere, and only when the aimed entity is a player. OnCastStop
 * then takes one of three paths: a living non-player creature loses a random active buff; a living
 * player loses a random active debuff; with no entity aimed, the caster clears one of their own
 * debuffs. Each path needs EntityBehaviorBuffSystemRM on its target. Each success plays the sound
 * on the server, spawns particles on the client, and consumes mana; failures only send a message.
 */
using dravolor.src.common.entitybehavior;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.incantation
{

    public class Dispel2 : SpellBase
    {
        /// <summary>
        /// Fixed identity of the spell plus its tunable numbers, which are read from the spell
        /// config when the spell is constructed.
        /// </summary>
        public Dispel2() : base(ESpellNames.dispel2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.incantation.ToString();

            ManaCost = DravoLor.configSpell.DISPEL2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.DISPEL2_BASE_CASTTIME;
            Range = DravoLor.configSpell.DISPEL2_BASE_RANGE;
            Stats = DravoLor.configSpell.DISPEL2_BASE_STATS;

            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // With School set to "incantation", this resolves to
            // dravolor:sounds/effects/castcomplete-incantation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        /// <summary>
        /// Returns false on every call. Its only effect is the preview sphere, which is drawn just
        /// when the ray trace within Range hits a player, so aiming at a creature shows nothing.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer plr = (EntityPlayer)byEntity;
                if (RayTraceDestinationSelectedEntityAgent(plr, Range) != null)
                {
                    Vec3d position = RayTraceDestinationSelectedEntityAgent(plr, Range).Pos.XYZ;
                    // Colour and opacity for the preview sphere; the same grey values are reused
                    // for the completion particles in OnCastStop.
                    int R = 120, G = 120, B = 120, magOpacity = 220;
                    if (RayTraceDestinationSelectedEntityAgent(plr, Range) is EntityPlayer)
                    {
                        TrySpawnParticlesEntitySelectionSphere(plr, 10, false, 250, position, R, G, B, magOpacity, 55, 55, 155, 35, 0.75f);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Which branch runs depends on the single ray trace below: a non-player entity, a player
        /// entity, or null (nothing in Range), which falls back to the caster.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer plr = (EntityPlayer)byEntity;

                // Stats is passed as an integer to the clear calls; a fractional value such as 2.7
                // would be cut to 2 here.
                int stats = (int)Stats;

                Entity entity = RayTraceDestinationSelectedEntityAgent(plr, Range);
                if (entity != null && entity is not EntityPlayer)
                {
                    // A dead non-player target takes no branch here, so no message is sent and no
                    // mana is spent.
                    if (entity.Alive)
                    {
                        EntityAgent entitytarget = (EntityAgent)entity;
                        
                        if (entitytarget.HasBehavior<EntityBehaviorBuffSystemRM>())
                        {
                            EntityBehaviorBuffSystemRM ebuffTarget = entitytarget.GetBehavior<EntityBehaviorBuffSystemRM>();
                            
                            ebuffTarget.ClearRandomActiveBuffFromTarget(stats);

                            StatusEffects.StartTemporaryParticleEffect(entity, Id, 2);
                            PlayerMessageGeneric(plr, "msg-world-startspelleffect-dispel1targetnegative");

                            // Each side does its own part: the server plays the sound and the
                            // client spawns the particles, while the effect, message and mana
                            // calls run on both.
                            if (entitytarget.World.Side.IsServer())
                            {
                                entitytarget.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entitytarget.Pos.X, entitytarget.Pos.Y, entitytarget.Pos.Z);
                            }
                            if (entitytarget.World.Side.IsClient())
                            {
                                int R = 120, G = 120, B = 120, magOpacity = 220;
                                TrySpawnParticlesEntityCompletionSphere(plr, 100, true, entitytarget.Pos.XYZ, R, G, B, magOpacity, 55, 55, 155, 35, 0.75f);
                            }
                            // Mana is consumed only on this success path; a target without the
                            // buff behavior gets the failure message below and costs nothing.
                            ConsumeManaForSpell(plr, Id, isspellscrollIn);
                        }
                        else
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");   
                        }
                    }
                }
                else if(entity != null && entity is EntityPlayer)
                {
                    if (entity.Alive)
                    {
                        EntityPlayer entitytarget = (EntityPlayer)entity;

                        if (entitytarget.HasBehavior<EntityBehaviorBuffSystemRM>())
                        {
                            EntityBehaviorBuffSystemRM ebuffTarget = entitytarget.GetBehavior<EntityBehaviorBuffSystemRM>();

                            ebuffTarget.ClearRandomActiveDebuffFromPlayer(stats);

                            StatusEffects.StartTemporaryParticleEffect(entity, Id, 2);
                            PlayerMessageGeneric(plr, "msg-world-startspelleffect-dispel1target");

                            if (entitytarget.World.Side.IsServer())
                            {
                                entitytarget.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entitytarget.Pos.X, entitytarget.Pos.Y, entitytarget.Pos.Z);
                            }
                            if (entitytarget.World.Side.IsClient())
                            {
                                int R = 120, G = 120, B = 120, magOpacity = 220;
                                TrySpawnParticlesEntityCompletionSphere(plr, 100, true, entity.Pos.XYZ, R, G, B, magOpacity, 55, 55, 155, 35, 0.75f);
                            }
                            ConsumeManaForSpell(plr, Id, isspellscrollIn);
                        }
                        else
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                        }
                    }
                    else
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                    }
                }
                else
                {
                    if (plr.Alive)
                    {
                        if (plr.HasBehavior<EntityBehaviorBuffSystemRM>())
                        {
                            // On this path the debuff is cleared only on the server, while the
                            // particle effect, message and mana consumption still run on both
                            // sides.
                            if (plr.World.Side.IsServer())
                            {
                                EntityBehaviorBuffSystemRM ebuffTarget = plr.GetBehavior<EntityBehaviorBuffSystemRM>();
                                ebuffTarget.ClearRandomActiveDebuffFromPlayer(stats);
                            }

                            StatusEffects.StartTemporaryParticleEffect(plr, Id, 2);
                            PlayerMessageGeneric(plr, "msg-world-startspelleffect-dispel1target");

                            if (plr.World.Side.IsServer())
                            {
                                plr.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, plr.Pos.X, plr.Pos.Y, plr.Pos.Z);
                            }
                            if (plr.World.Side.IsClient())
                            {
                                int R = 120, G = 120, B = 120, magOpacity = 220;
                                TrySpawnParticlesEntityCompletionSphere(plr, 100, true, plr.Pos.XYZ, R, G, B, magOpacity, 55, 55, 155, 35, 0.75f);
                            }
                            ConsumeManaForSpell(plr, Id, isspellscrollIn);
                        }
                        else
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");   
                        }
                    }
                    else
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                    }
                }
            }
        }
        /// <summary>
        /// Always allows cancelling.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
