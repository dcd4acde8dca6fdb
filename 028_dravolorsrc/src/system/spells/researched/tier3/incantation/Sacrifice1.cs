/*
 * Lets a player give mana to another magic-enabled player at the cost of weakening themselves.
 * While casting, OnCastStep traces the looked-at entity every tick and draws a small dark particle
 * sphere on it. On release, OnCastStop checks three things in order: the target, the caster's
 * wither state and the target's magic flag. If all pass, it applies wither to the caster, adds
 * Stats to the target's mana, plays effects and charges mana. Each failed check sends its own
 * message. A green completion sphere is then drawn on whatever entity is looked at, whether or not
 * the transfer happened.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    public class Sacrifice1 : SpellBase
    {
        public Sacrifice1() : base(nameof(ESpellNames.sacrifice1))
        {
            Tier = 3;
            EssenceType = nameof(ESpellEssenceType.dark);
            School = nameof(ESpellSchool.incantation);

            ManaCost = DravoLor.configSpell.SACRIFICE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SACRIFICE1_BASE_CASTTIME;
            Stats = DravoLor.configSpell.SACRIFICE1_BASE_STATS;
            Range = DravoLor.configSpell.SACRIFICE1_BASE_RANGE;
            
            // The transfer in OnCastStop adds Stats directly rather than a modified value.
            CanUseAttributeModifiers = false;

            RunParticlesCasting = nameof(EParticleSpellEffects.castingdarkbuff);

            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer playerEntity)
            {
                // Each call re-runs the ray trace. The position used comes from the second call.
                if (RayTraceDestinationSelectedEntityAgent(playerEntity, Range) != null)
                {
                    Vec3d targetpos = RayTraceDestinationSelectedEntityAgent(playerEntity, Range).Pos.XYZ;
                    var r = 0;
                    var g = 0;
                    var b = 0;
                    var a = 220;

                    // Ten loops per tick keep the in-progress marker light; the success burst
                    // below uses 200.
                    TrySpawnParticlesEntitySelectionSphere(playerEntity, 10, false, 250, targetpos, r, g, b, a, 105, 10, 10, 35, 0.75f);
                }
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer playerEntity)
            {
                float modifiedstats = GetModifiedStats(playerEntity, Id);
                Entity target = RayTraceDestinationSelectedEntityAgent(playerEntity, Range);

                if (target != null)
                {
                    // Only living players can receive mana. NPCs and dead players get the
                    // invalid-target message.
                    if (target.Alive && target is EntityPlayer targetPlayerEntity)
                    {
                        // An active wither on the caster blocks a new sacrifice, so the wither
                        // applied below keeps the caster from repeating the cast until it ends.
                        if (!StatusEffects.IsEffectActive(playerEntity, nameof(ESpellNames.wither)))
                        {
                            // A target without the magic flag gets the invalid-target message, and
                            // nothing is charged.
                            if (targetPlayerEntity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                            {
                                // Wither is applied to the caster before the target's mana
                                // changes.
                                RMHelpers.ApplySpecificDebuff(nameof(ESpellNames.wither), 60, playerEntity);

                                // Adds the truncated Stats to the target's current mana, and a
                                // target with no stored value counts as having 1. For example, 40
                                // mana with Stats 25.7 gives 65. The sum is written as is.
                                targetPlayerEntity.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", targetPlayerEntity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 1) + (int)Stats);

                                if (byEntity is EntityPlayer)
                                {
                                    if (RayTraceDestinationSelectedEntityAgent(playerEntity, Range) != null)
                                    {
                                        Vec3d targetpos = RayTraceDestinationSelectedEntityAgent(playerEntity, Range).Pos.XYZ;
                                        var r = 0;
                                        var g = 0;
                                        var b = 0;
                                        var a = 220;

                                        // A larger burst of 200 loops with radius 1.75 marks a
                                        // successful transfer.
                                        TrySpawnParticlesEntitySelectionSphere(playerEntity, 200, false, 250, targetpos, r, g, b, a, 105, 10, 10, 35, 1.75f);
                                    }
                                }

                                PlayerMessageGeneric(playerEntity, "msg-world-startspelleffect-sacrifice1target");

                                // The sound plays only on the client. The message and mana charge
                                // run on whichever side calls this.
                                if (playerEntity.World.Side == EnumAppSide.Client)
                                {
                                    playerEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerEntity.Pos.X, playerEntity.Pos.Y, playerEntity.Pos.Z, null, 1f, 16);
                                }

                                // Mana is charged only on this success path; every failure message
                                // leaves the caster's mana untouched.
                                ConsumeManaForSpell(playerEntity, Id, isspellscrollIn);
                            }
                            else
                            {
                                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                            }
                        }
                        else
                        {
                            // This message comes from the wither check, not from the caster's
                            // health or mana.
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-casteristooweak");
                        }
                    }
                    else
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                    }
                }

                // Runs whether or not the transfer succeeded. When no entity is looked at, nothing
                // happens and no message is sent.
                if (RayTraceDestinationSelectedEntityAgent(playerEntity, Range) != null)
                {
                    Vec3d targetpos = RayTraceDestinationSelectedEntityAgent(playerEntity, Range).Pos.XYZ;
                    var r = 20;
                    var g = 210;
                    var b = 20;
                    var a = 220;

                    TrySpawnParticlesEntityCompletionSphere(playerEntity, 100, true, targetpos, r, g, b, a, 155, 25, 155, 35, 0.75f);
                }
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
