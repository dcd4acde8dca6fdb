/*
 * Defines a tier 2 light evocation spell that knocks nearby creatures away from the caster. During
 * the cast, OnCastStep spawns a sphere of particles centred on the player. When the cast stops,
 * OnCastStop plays sounds and gathers entities within 4 of the player. On the server it writes
 * knockback values into each non-player target's watched attributes and sets its motion. At most
 * 10 list entries are handled, then timed particles run and mana is charged.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using System.Xml.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier2.evocation
{
    public class Shockwave1 : SpellBase
    {
        public Shockwave1() : base(ESpellNames.shockwave1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            ManaCost = DravoLor.configSpell.SHOCKWAVE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SHOCKWAVE1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SHOCKWAVE1_BASE_DURATION;
            Damage = DravoLor.configSpell.SHOCKWAVE1_BASE_DAMAGE;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return;
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer entityPlayer)
            {
                // The particle centre is the player's current position with no offset.
                Vec3d destinationIn = entityPlayer.Pos.XYZ.AddCopy(0, 0, 0);
                int breakLimitIn = 150;
                int iterationsIn = 0;
                int randomPointsDistanceAwayIn = 0;
                int alphaIn = 220;
                TrySpawnParticlesEntityCompletionSphere(entityPlayer, 4, false, destinationIn, breakLimitIn, iterationsIn, randomPointsDistanceAwayIn, alphaIn, 125, 155, 5, 35, 2.5f);
            }
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer entityPlayer)
            {
                IPlayer byPlayer = entityPlayer.World.PlayerByUid(entityPlayer.PlayerUID);
                entityPlayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entityPlayer, byPlayer, false, 8, 1.0f);
                if (entityPlayer.World.Side.IsServer())
                {
                    entityPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1f, 16, 0.5f);
                }
                // The cap counts list entries, not pushed targets. Players, and passes on the
                // client side, still increment entityCount, so with three players among the first
                // ten entries only seven creatures are pushed.
                int entityCount = 0;
                int _entityMaxCount = 10;
                // Entities within radius 4 of the player are walked in the order AOEGetAllEntities
                // returns them.
                var sortedList = AOEGetAllEntities(entityPlayer, entityPlayer.Pos.XYZ, 4);
                foreach (var entityTarget in sortedList)
                {
                    if (entityCount < _entityMaxCount)
                    {
                        if (entityPlayer.World.Side.IsServer())
                        {
                            if (entityTarget is not EntityPlayer)
                            {
                                // The direction points from target to caster; the stored kb
                                // values and the motion below flip X and Z so targets are pushed
                                // away.
                                Vec3d direction = (entityPlayer.Pos.XYZ - entityTarget.Pos.XYZ).Normalize();
                                // Y is overwritten with 0.7 after normalising, so the push vector
                                // is not unit length. With force 3, kbdirY becomes 2.1.
                                direction.Y = 0.7f;
                                float force = 3f;
                                // onHurtDir is the angle of the push from Atan2 of the flipped X
                                // and Z. A target directly +X of the caster gives direction X = -1
                                // and Z = 0, so the value is Atan2(1, 0) = pi/2.
                                entityTarget.WatchedAttributes.SetFloat("onHurtDir", (float)Math.Atan2(-direction.X, -direction.Z));
                                entityTarget.WatchedAttributes.SetDouble("kbdirX", -(direction.X * force));
                                entityTarget.WatchedAttributes.SetDouble("kbdirY", direction.Y * force);
                                entityTarget.WatchedAttributes.SetDouble("kbdirZ", -(direction.Z * force));
                                // Horizontal motion uses the full force while vertical motion is
                                // cut to a tenth. For example, a target one block east gets motion
                                // (3, 0.21, 0).
                                entityTarget.Pos.Motion.Set(
                                    -(direction.X * force),
                                    (direction.Y * force) * 0.1f,
                                    -(direction.Z * force)
                                );
                            }
                        }
                        entityCount++;
                    }
                    else
                    {
                        // Once 10 entries have been counted, the rest of the list is skipped.
                        break;
                    }
                }
                // Timed particles and the mana cost follow even when no entity was in range.
                RunParticlesForSpellTypeGenericTimed(entityPlayer, entityPlayer.Pos.XYZ.ToVec3f(), (float)entityPlayer.LocalEyePos.Y, 1f, Id, entityPlayer.PlayerUID);
                ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for every cancel reason.
            return true;
        }
    }
}
