/*
 * Shared protected helpers for spells, in this part of the partial SpellBase class. The buff path
 * runs only on the server: it refuses a player caster who is under stasis and sends a failure chat
 * notice, applies the status effect under a key built from the spell Id, refreshes it for other
 * players or the companion, and writes barrier health into watched attributes. It then optionally
 * repeats the same steps for nearby friendly targets. The sphere particle methods run only on the
 * client and scatter particles on a shell around a block centre.
 * TemporalTouchDamageEntitiesWithArea hurts non-player entities in a radius on the server, and the
 * chat helpers turn a suffix into a language key and send it as a notification.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using dravolor;
using dravolor.src.common.entity;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;


namespace dravolor.src.system.abstracts
{
    public abstract partial class SpellBase : ISpell
    {
        /// <summary>
        /// Sends a localized notification to the player's own chat. The suffix is appended to the
        /// "dravolor:" domain, so "msg-x" looks up "dravolor:msg-x". On the client
        /// nothing happens.
        /// </summary>
        protected void PlayerMessageGeneric(EntityPlayer playerIn, string additionainfoIn)
        {
            if (playerIn.World.Side == EnumAppSide.Server)
            {
                // The server-side player object is looked up by UID, because chat messages are
                // sent through IServerPlayer.
                IServerPlayer playersp = playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
                playersp.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + additionainfoIn), EnumChatType.Notification);
            }
        }

        /// <summary>
        /// Sends two effect packets. The first uses the essence particles with a fixed time of 6,
        /// and the second uses the given secondary particles for the spell's Duration.
        /// </summary>
        protected void RunParticlesForSpellTypeBuff(EntityAgent entityIn, string secondaryspellparticlesIn, string entityplayertoattachtoIn, string specificspellnameIn)
        {
            RMHelpers.SendPacketSpellEffectEntityPos(entityIn.World, entityIn.Pos, entityIn.EntityId, (float)6, EssenceType, entityplayertoattachtoIn);
            RMHelpers.SendPacketSpellEffectEntityPos(entityIn.World, entityIn.Pos, entityIn.EntityId, Duration, secondaryspellparticlesIn, entityplayertoattachtoIn, specificspellnameIn);
        }

        /// <summary>
        /// Passes only the position, lifetime and particle effect name, together with the caster's
        /// world, on to RMHelpers.SendPacketSpellEffectVec3f.
        /// </summary>
        protected void RunParticlesForSpellTypeGenericTimed(EntityAgent entityIn, Vec3f posIn, float eyeheightIn, float timetoliveIn, string secondaryspellparticlesIn, string entityplayertoattachtoIn)
        {
            RMHelpers.SendPacketSpellEffectVec3f(entityIn.World, posIn, timetoliveIn, secondaryspellparticlesIn);
        }

        /// <summary>
        /// Applies a timed buff to the caster and, when area spreading is allowed, to friendly
        /// targets nearby. dicIn holds the stat changes handed to the status effect. Barrier spells
        /// also set a shield value on every entity they reach.
        /// </summary>
        protected void ApplyChangesTypeBuff(float durationIn, StatusEffectsRM spelleffectIn, Dictionary<string, float> dicIn, EntityAgent entityIn, bool isspellscrollIn, bool applyAsInfiniteIn = false, bool allowAreaEffectIn = true)
        {
            // Buffs are applied only on the server. A null entity or world also ends the call with
            // no effect.
            if (entityIn == null || entityIn.World == null || entityIn.World.Side.IsClient())
            {
                return;
            }

            float finaldurationtouse = durationIn;

            if (isspellscrollIn)
            {
                finaldurationtouse = durationIn;
            }

            // The stasis check covers the caster only when it is a player; a non-player caster
            // under stasis is still buffed. The failure suffix gives the key
            // "dravolor:msg-world-spellfailed-statisdebuff".
            if (entityIn is EntityPlayer)
            {
                if (StatusEffects.IsEffectActive(entityIn, ESpellNames.stasis.ToString()))
                {
                    PlayerMessageSpellFailed(entityIn as EntityPlayer, "-statisdebuff");
                    return;
                }
            }

            // The effect key is "dravolor-" plus the spell Id, and the bare Id is passed as
            // the spell name. For example, Id "barrier1" gives the key "dravolor-barrier1",
            // so every cast of one spell uses the same key.
            spelleffectIn.ApplyStatusEffect(entityIn, dicIn, "dravolor-" + Id.ToString(), finaldurationtouse, Id.ToString(), applyAsInfiniteIn: applyAsInfiniteIn);

            // Players and companions get separate refresh calls. Any other agent receives only the
            // status effect itself.
            if (entityIn is EntityPlayer)
            {
                spelleffectIn.RefreshBuffForOtherPlayers(entityIn, Id.ToString(), finaldurationtouse);
            }
            else if (entityIn is EntityCompanionRM)
            {
                spelleffectIn.RefreshBuffForCompanion(entityIn, Id.ToString(), finaldurationtouse);
            }

            if (entityIn != null)
            {
                // Barrier spells also store the shield amount from the spell config in watched
                // attributes. MarkPathDirty flags the path as changed so the engine syncs it.
                // Spell Ids other than barrier1 and barrier2 leave the attribute untouched.
                if (Id.Equals(ESpellNames.barrier1.ToString()))
                {
                    entityIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", DravoLor.configSpell.BARRIER1_BASE_STATS);
                    entityIn.WatchedAttributes.MarkPathDirty("entitybehavior-spell-healthbarrier_rm");
                }

                if (Id.Equals(ESpellNames.barrier2.ToString()))
                {
                    entityIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", DravoLor.configSpell.BARRIER2_BASE_STATS);
                    entityIn.WatchedAttributes.MarkPathDirty("entitybehavior-spell-healthbarrier_rm");
                }
            }

            // Area spreading needs both the per-call switch and the class's
            // EffectsOtherClosePlayers member. The caster must also carry the magic-unlocked
            // attribute set to true; a missing attribute counts as false.
            if (allowAreaEffectIn && EffectsOtherClosePlayers)
            {
                if (entityIn.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && entityIn.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == true)
                {
                    // The counter starts at 0, and the limit of 4 applies only to player targets.
                    // The counter is raised for every EntityAgent target that gets past the stasis
                    // check.
                    int beginning = 0;
                    int ending = 4;
                    foreach (Entity entity in AOEGetFriendlyBuffTargets(entityIn))
                    {
                        // Once four agents have been counted, later players are skipped while
                        // non-players still pass. For example, with targets [wolf, player A,
                        // player B, bear, player C, fox], the counter reaches 4 after the bear, so
                        // player C is skipped and the fox is still buffed.
                        if (entity is EntityPlayer && beginning >= ending)
                        {
                            continue;
                        }

                        // Each target in stasis is skipped whatever its type, unlike the caster
                        // check, which applies only to players. Skipped targets do not raise the
                        // counter.
                        if (StatusEffects.IsEffectActive(entity, ESpellNames.stasis.ToString()))
                        {
                            continue;
                        }

                        // Only EntityAgent targets get barrier values and raise the counter. Other
                        // entities still receive the status effect below.
                        EntityAgent ea = entity as EntityAgent;
                        if (ea != null)
                        {
                            if (Id.Equals(ESpellNames.barrier1.ToString()))
                            {
                                ea.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", DravoLor.configSpell.BARRIER1_BASE_STATS);
                                ea.WatchedAttributes.MarkPathDirty("entitybehavior-spell-healthbarrier_rm");
                            }

                            if (Id.Equals(ESpellNames.barrier2.ToString()))
                            {
                                ea.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", DravoLor.configSpell.BARRIER2_BASE_STATS);
                                ea.WatchedAttributes.MarkPathDirty("entitybehavior-spell-healthbarrier_rm");
                            }

                            beginning += 1;
                        }

                        // Targets get the same key, stat dictionary and duration as the caster, so
                        // caster and allies carry matching effects.
                        spelleffectIn.ApplyStatusEffect(entity, dicIn, "dravolor-" + Id.ToString(), finaldurationtouse, Id.ToString(), applyAsInfiniteIn: applyAsInfiniteIn);
                        if (entity is EntityPlayer)
                        {
                            spelleffectIn.RefreshBuffForOtherPlayers(entity, Id.ToString(), finaldurationtouse);
                        }
                        else if (entity is EntityCompanionRM)
                        {
                            spelleffectIn.RefreshBuffForCompanion(entity, Id.ToString(), finaldurationtouse);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single-target variant with the same server guard, stasis refusal and effect key as
        /// ApplyChangesTypeBuff. It sets no barrier attribute and spreads to no one. The refresh
        /// always goes through RefreshBuffForOtherPlayers, even when the entity is a companion.
        /// </summary>
        protected void ApplyChangesTypeBuffSingleTarget(float durationIn, StatusEffectsRM spelleffectIn, Dictionary<string, float> dicIn, EntityAgent entityIn, bool isspellscrollIn, bool applyAsInfiniteIn = false)
        {
            if (entityIn == null || entityIn.World == null || entityIn.World.Side.IsClient())
            {
                return;
            }

            float finaldurationtouse = durationIn;

            if (isspellscrollIn)
            {
                finaldurationtouse = durationIn;
            }

            if (entityIn is EntityPlayer)
            {
                if (StatusEffects.IsEffectActive(entityIn, ESpellNames.stasis.ToString()))
                {
                    PlayerMessageSpellFailed(entityIn as EntityPlayer, "-statisdebuff");
                    return;
                }
            }

            spelleffectIn.ApplyStatusEffect(entityIn, dicIn, "dravolor-" + Id.ToString(), finaldurationtouse, Id.ToString(), applyAsInfiniteIn: applyAsInfiniteIn);
            spelleffectIn.RefreshBuffForOtherPlayers(entityIn, Id.ToString(), finaldurationtouse);
        }
        /// <summary>
        /// Draws maxloopIn single-colour particles on a sphere shell around the centre of
        /// blockposIn, only on the client. The shell radius is fixed at 0.75. When finishedIn is
        /// true, the radius shrinks to 0.25 and the particles fly inward.
        /// </summary>
        protected void TrySpawnSphereSelectParticles(EntityPlayer player, int maxloopIn, bool finishedIn, BlockPos blockposIn, int rIn, int gIn, int bIn, int aIn)
        {
            if (player.World.Side.IsServer())
            {
                return;
            }

            BlockPos blockPos = blockposIn;

            int r3 = rIn;
            int g3 = gIn;
            int b3 = bIn;
            int a = aIn;
            // Particle colour is given as HSVA, so the RGB input is converted first. A variance of
            // 0 keeps every particle the same colour, and alpha passes through unchanged.
            int[] hsv = ColorUtil.RgbToHsvInts(r3, g3, b3);

            AdvancedParticleProperties basicParticleProperties = new AdvancedParticleProperties
            {
                HsvaColor = new NatFloat[4]
                {
                    NatFloat.createUniform(hsv[0], 0f),
                    NatFloat.createUniform(hsv[1], 0f),
                    NatFloat.createUniform(hsv[2], 0f),
                    NatFloat.createUniform(a, 0f)
                },
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[3]
                {
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f)
                },
                VelocityEvolve = new EvolvingNatFloat[3]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
                },
                Size = NatFloat.createUniform(0.14f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                VertexFlags = 150,
                GravityEffect = NatFloat.createUniform(0.0f, 0.0f),
                LifeLength = NatFloat.createUniform(0.05f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            basicParticleProperties.Quantity.avg = 1.2f;
            basicParticleProperties.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2;
            basicParticleProperties.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
            basicParticleProperties.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
            basicParticleProperties.Velocity = new NatFloat[3]
            {
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };
            // Zero position variance makes each particle start exactly at the basePos set inside
            // the loop.
            basicParticleProperties.PosOffset[0].var = 0f;
            basicParticleProperties.PosOffset[1].var = 0f;
            basicParticleProperties.PosOffset[2].var = 0f;

            Vec3d blockcenter = blockPos.ToVec3d();
            for (int i = 0; i < maxloopIn; i++)
            {
                // Centre of the block. For example, block (10, 64, -3) gives (10.5, 64.5, -2.5).
                Vec3d pos = blockPos.ToVec3d().Add(0.5, 0.5, 0.5);
                // Random offsets in [-0.5, 0.5) on each axis, normalized to length 1, pick a
                // direction from the centre. Scaling it by the radius puts the start point on the
                // sphere surface.
                Vec3f velocity = new Vec3f((float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5)).Normalize();
                float radius = 0.75f;
                // A finished effect pulls the shell in from 0.75 to 0.25. For example, direction
                // (0, 1, 0) then starts the particle 0.25 above the centre instead of 0.75.
                if (finishedIn)
                {
                    radius = 0.25f;
                }
                Vec3d posStart = pos.AddCopy(velocity.X * radius, velocity.Y * radius, velocity.Z * radius);

                // One properties object is reused for every particle, so basePos has to be reset
                // on each pass. Values written in the finished branch stay in place for later
                // passes.
                basicParticleProperties.basePos.Set(posStart.X, posStart.Y, posStart.Z);
                Vec3f velocityTowards = new Vec3f((float)(pos.X - posStart.X), (float)(pos.Y - posStart.Y), (float)(pos.Z - posStart.Z)).Normalize();

                // When finished, each particle gets a velocity pointing from its start point
                // toward the centre, scaled by a random factor in [0, 250). It also gets a longer
                // life of about 0.25 and ignores terrain.
                if (finishedIn)
                {
                    float stength = 250 * (float)player.Api.World.Rand.NextDouble();
                    Vec3f velocitytowardsew = velocityTowards * stength;
                    basicParticleProperties.Velocity[0].avg = velocitytowardsew.X;
                    basicParticleProperties.Velocity[1].avg = velocitytowardsew.Y;
                    basicParticleProperties.Velocity[2].avg = velocitytowardsew.Z;
                    basicParticleProperties.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    basicParticleProperties.TerrainCollision = false;
                }

                // Spawns from the current settings, with a quantity average of 1.2 per pass.
                player.World.SpawnParticles(basicParticleProperties);
            }
        }
        /// <summary>
        /// Outer completion ring: the same shell placement as the select effect, but the caller
        /// chooses the radius. It uses larger particles around size 0.5, quantity 1 and a negative
        /// gravity factor near -1, so particles are pushed against gravity.
        /// </summary>
        protected void TrySpawnSphereCompletionParticlesOuter(EntityPlayer player, int maxloopIn, bool finishedIn, BlockPos blockposIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
        {
            if (player.World.Side.IsServer())
            {
                return;
            }

            BlockPos blockPos = blockposIn;

            int r3 = rIn;
            int g3 = gIn;
            int b3 = bIn;
            int a = aIn;
            int[] hsv = ColorUtil.RgbToHsvInts(r3, g3, b3);

            AdvancedParticleProperties basicParticleProperties = new AdvancedParticleProperties
            {
                HsvaColor = new NatFloat[4]
                {
                    NatFloat.createUniform(hsv[0], 0f),
                    NatFloat.createUniform(hsv[1], 0f),
                    NatFloat.createUniform(hsv[2], 0f),
                    NatFloat.createUniform(a, 0f)
                },
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[3]
                {
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f)
                },
                VelocityEvolve = new EvolvingNatFloat[3]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
                },
                Size = NatFloat.createUniform(0.5f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                VertexFlags = 200,
                GravityEffect = NatFloat.createUniform(-1f, 0.2f),
                LifeLength = NatFloat.createUniform(0.025f, 0.025f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false,
            };

            basicParticleProperties.Quantity.avg = 1f;
            basicParticleProperties.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2;
            basicParticleProperties.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
            basicParticleProperties.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
            basicParticleProperties.Velocity = new NatFloat[3]
            {
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };
            basicParticleProperties.PosOffset[0].var = 0f;
            basicParticleProperties.PosOffset[1].var = 0f;
            basicParticleProperties.PosOffset[2].var = 0f;

            Vec3d blockcenter = blockPos.ToVec3d();
            for (int i = 0; i < maxloopIn; i++)
            {
                Vec3d pos = blockPos.ToVec3d().Add(0.5, 0.5, 0.5);
                Vec3f velocity = new Vec3f((float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5)).Normalize();
                // radiusIn is used for every particle, whether finished or not. For example, 1.5
                // starts each particle 1.5 blocks from the block centre.
                float radius = radiusIn;

                Vec3d posStart = pos.AddCopy(velocity.X * radius, velocity.Y * radius, velocity.Z * radius);

                basicParticleProperties.basePos.Set(posStart.X, posStart.Y, posStart.Z);
                Vec3f velocityTowards = new Vec3f((float)(pos.X - posStart.X), (float)(pos.Y - posStart.Y), (float)(pos.Z - posStart.Z)).Normalize();
                // Finishing only lengthens the life to about 0.1 ± 0.05 and turns off terrain
                // collision. Start positions stay on the same shell.
                if (finishedIn)
                {
                    basicParticleProperties.LifeLength = NatFloat.createUniform(0.1f, 0.05f);
                    basicParticleProperties.TerrainCollision = false;
                }

                player.World.SpawnParticles(basicParticleProperties);
            }
        }

        /// <summary>
        /// Inner completion ring: the same caller-chosen shell radius as the outer one, with
        /// mid-sized particles around 0.35 and zero gravity until the effect is finished.
        /// </summary>
        protected void TrySpawnSphereCompletionParticlesInner(EntityPlayer player, int maxloopIn, bool finishedIn, BlockPos blockposIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
        {
            if (player.World.Side.IsServer())
            {
                return;
            }

            BlockPos blockPos = blockposIn;

            int r3 = rIn;
            int g3 = gIn;
            int b3 = bIn;
            int a = aIn;
            int[] hsv = ColorUtil.RgbToHsvInts(r3, g3, b3);

            AdvancedParticleProperties basicParticleProperties = new AdvancedParticleProperties
            {
                HsvaColor = new NatFloat[4]
                {
                    NatFloat.createUniform(hsv[0], 0f),
                    NatFloat.createUniform(hsv[1], 0f),
                    NatFloat.createUniform(hsv[2], 0f),
                    NatFloat.createUniform(a, 0f)
                },
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[3]
                {
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f)
                },
                VelocityEvolve = new EvolvingNatFloat[3]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
                },
                Size = NatFloat.createUniform(0.35f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                VertexFlags = 150,
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.05f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            basicParticleProperties.Quantity.avg = 1.2f;
            basicParticleProperties.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2;
            basicParticleProperties.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
            basicParticleProperties.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
            basicParticleProperties.Velocity = new NatFloat[3]
            {
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };
            basicParticleProperties.PosOffset[0].var = 0f;
            basicParticleProperties.PosOffset[1].var = 0f;
            basicParticleProperties.PosOffset[2].var = 0f;

            Vec3d blockcenter = blockPos.ToVec3d();
            for (int i = 0; i < maxloopIn; i++)
            {
                Vec3d pos = blockPos.ToVec3d().Add(0.5, 0.5, 0.5);
                Vec3f velocity = new Vec3f((float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5)).Normalize();
                float radius = radiusIn;
                Vec3d posStart = pos.AddCopy(velocity.X * radius, velocity.Y * radius, velocity.Z * radius);

                basicParticleProperties.basePos.Set(posStart.X, posStart.Y, posStart.Z);
                Vec3f velocityTowards = new Vec3f((float)(pos.X - posStart.X), (float)(pos.Y - posStart.Y), (float)(pos.Z - posStart.Z)).Normalize();
                // On completion the particles live longer (0.3 ± 0.1), ignore terrain and get a
                // gravity factor of about -1.9. This pushes them against gravity more strongly
                // than the outer ring does.
                if (finishedIn)
                {
                    float stength = 0 * (float)player.Api.World.Rand.NextDouble();
                    Vec3f velocitytowardsew = velocityTowards * stength;
                    basicParticleProperties.Velocity[0].avg = velocitytowardsew.X;
                    basicParticleProperties.Velocity[1].avg = velocitytowardsew.Y;
                    basicParticleProperties.Velocity[2].avg = velocitytowardsew.Z;
                    basicParticleProperties.LifeLength = NatFloat.createUniform(0.3f, 0.1f);
                    basicParticleProperties.TerrainCollision = false;
                    basicParticleProperties.GravityEffect = NatFloat.createUniform(-1.9f, 0.3f);
                }

                player.World.SpawnParticles(basicParticleProperties);
            }
        }

        /// <summary>
        /// Plays the spelltransmutation1 block particle effect at the target block's integer
        /// coordinates through RMHelpers.RunBlockParticleSpawning, with 0.5 as the last argument.
        /// Unlike the sphere methods, it has no side check.
        /// </summary>
        protected void TrySpawnTransmutationCompletedParticles(IWorldAccessor worldIn, BlockPos targetposIn, EntityPlayer playerIn, string spellidIn)
        {
            int r = 170 + worldIn.Api.World.Rand.Next(50);
            int g = 170 + worldIn.Api.World.Rand.Next(50);
            int b = 170 + worldIn.Api.World.Rand.Next(50);
            int a = 220 + worldIn.Api.World.Rand.Next(35);
            RMHelpers.RunBlockParticleSpawning(worldIn, targetposIn.X, targetposIn.Y, targetposIn.Z, EParticleSpellEffects.spelltransmutation1.ToString(), 0.5f);
        }
        /// <summary>
        /// Hurts up to maxamountIn entities returned by AOEGetAllEntities for the point blockSelIn
        /// and radius radiusIn. Each hit deals damageIn as elemental injury damage with the given
        /// knockback.
        /// </summary>
        protected void TemporalTouchDamageEntitiesWithArea(EntityPlayer playerIn, Vec3d blockSelIn, float radiusIn, int maxamountIn, float damageIn, string elementIn, float knockbackstrengthIn)
        {
            int beginning = 0;
            int ending = maxamountIn;
            // A null point means there is no target, so nothing is hit.
            if (blockSelIn != null)
            {
                foreach (Entity entity in AOEGetAllEntities(playerIn, blockSelIn, radiusIn))
                {
                    // Only non-player entities damaged on the server count toward the cap. For
                    // example, maxamountIn 3 with [player, wolf, drifter, bear] damages all three
                    // creatures. A cap of 0 stops at the first entity.
                    if (beginning < ending)
                    {
                        if (playerIn.World.Side.IsServer())
                        {
                            // Players are never damaged here, so the area hit leaves the caster
                            // and other players alone.
                            if (!(entity is EntityPlayer))
                            {
                                Entity hurtEntity = entity;
                                // The caster is recorded as both source and cause entity of
                                // player-sourced damage of type Injury.
                                ElementalDamageSource mydmgsource = new ElementalDamageSource();
                                mydmgsource.Source = EnumDamageSource.Player;
                                mydmgsource.SourceEntity = playerIn;
                                mydmgsource.CauseEntity = playerIn;
                                mydmgsource.Type = EnumDamageType.Injury;
                                // elementIn must exactly match an EnumMagicElement member name,
                                // since Enum.Parse compares case-sensitively here. Any other
                                // string throws ArgumentException, which ends the loop before
                                // later entities are hit.
                                mydmgsource.ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), elementIn);
                                mydmgsource.KnockbackStrength = knockbackstrengthIn;
                                hurtEntity.ReceiveDamage(mydmgsource, damageIn);
                                beginning += 1;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Works like PlayerMessageGeneric but prefixes "msg-world-spellfailed". For example,
        /// "-statisdebuff" looks up "dravolor:msg-world-spellfailed-statisdebuff". It sends
        /// only on the server.
        /// </summary>
        protected void PlayerMessageSpellFailed(EntityPlayer playerIn, string additionainfoIn)
        {
            if (playerIn.World.Side == EnumAppSide.Server)
            {
                IServerPlayer playersp = playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
                playersp.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-spellfailed" + additionainfoIn), EnumChatType.Notification);
            }
        }
    }
}
