/*
 * Shared spell helpers that pick out summoned-object entities by code path, deal capped elemental
 * area damage, send localized chat notices from the server, request buff particle packets through
 * RMHelpers, apply timed stat buffs, and spawn client-side sphere particles around a block.
 * ApplyChangesTypeBuff drives most of this. It checks the caster's stasis timer and then either
 * calls PlayerMessageSpellFailed or applies stats, sets a barrier, calls
 * RunParticlesForSpellTypeBuff, and spreads the buff to up to four nearby entities. These methods
 * share state through watched attribute keys (stasis timer, health barrier, magic-unlocked flag)
 * and through the spell's Id, Duration and EssenceType members.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System.Collections.Generic;
using System.IO;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.interfaces
{
    public abstract partial class SpellBase : ISpell
    {
        /// <summary>
        /// Returns true only when the entity's code path contains "summonedobject-" and also one of
        /// the listed substrings. The test is an ordinal, case-sensitive substring match, so
        /// "summonedobject-knife1" matches, "summonedobject-sword" does not, and "knife1" without
        /// the prefix does not.
        /// </summary>
        protected bool ItemMatchesRequiredStringsForAnimateObject(Entity entityIn)
        {
            // The null-conditional check covers both a null entity and a null Code, so the Path
            // read below never sees either one.
            if(entityIn?.Code == null)
            {
                return false;
            }

            string name = entityIn?.Code.Path;
            if (name.Contains("summonedobject-"))
            {
                // Because these are substring tests, "axe1" is also satisfied by any path
                // containing "pickaxe1". The hyphen in "-weapon1" keeps it from matching
                // "elementalweapon..." paths.
                if (name.Contains("bag1") || name.Contains("food1") || name.Contains("food2")
                || name.Contains("-summonerssoul1") || name.Contains("-summonerssoul2")
                || name.Contains("knife1") || name.Contains("knife2")
                || name.Contains("pickaxe1") || name.Contains("pickaxe2")
                || name.Contains("axe1") || name.Contains("axe2")
                || name.Contains("shovel1") || name.Contains("shovel2")
                || name.Contains("hoe1") || name.Contains("hoe2") || name.Contains("saw1") || name.Contains("saw2")
                || name.Contains("-weapon1") || name.Contains("-weapon2") || name.Contains("elementalweaponfire")
                || name.Contains("elementalweaponwater") || name.Contains("elementalweaponwind")
                || name.Contains("elementalweaponearth") || name.Contains("elementalweaponlightning")
                || name.Contains("elementalweaponfrost") || name.Contains("elementalweaponnature")
                || name.Contains("elementalweaponarcane") || name.Contains("ultimateweaponfire")
                || name.Contains("ultimateweaponwater") || name.Contains("ultimateweaponwind")
                || name.Contains("ultimateweaponearth") || name.Contains("ultimateweaponlightning")
                || name.Contains("ultimateweaponfrost") || name.Contains("ultimateweaponnature") || name.Contains("ultimateweaponarcane"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds entities through AOEGetAllEntities around blockSelIn and damages non-player ones
        /// on the server, up to maxamountIn of them in enumeration order. For example, a cap of 3
        /// with five mobs in range hits the first three and breaks on the fourth. A cap of 0 or
        /// less breaks on the first entity, and a null position does nothing.
        /// </summary>
        protected void TemporalTouchDamageEntitiesWithArea(EntityPlayer playerIn, Vec3d blockSelIn, float radiusIn, int maxamountIn, float damageIn, string elementIn, float knockbackstrengthIn) {
            int entitycount = 0;
            int maxcount = maxamountIn;
            if (blockSelIn != null)
            {
                foreach (Entity entity in AOEGetAllEntities(playerIn, blockSelIn, radiusIn))
                {
                    // The cap counts only non-player entities damaged on the server. Players are
                    // skipped, and entities seen on the client take no damage.
                    if (entitycount < maxcount)
                    {
                        if (playerIn.World.Side.IsServer())// Server side
                        {
                            if (!(entity is EntityPlayer))
                            {
                                // A new damage source is built for each target, with the caster as
                                // both source and cause. elementIn must be an exact
                                // EnumMagicElement member name, because Enum.Parse is
                                // case-sensitive here and throws on an unknown name.
                                ElementalDamageSource dmgSource = new ElementalDamageSource
                                {
                                    Source = EnumDamageSource.Player,
                                    SourceEntity = playerIn,
                                    CauseEntity = playerIn,
                                    Type = EnumDamageType.Injury,
                                    ElementalType = (EnumMagicElement)System.Enum.Parse(typeof(EnumMagicElement), elementIn),
                                    KnockbackStrength = knockbackstrengthIn
                                };

                                // damageIn is passed unchanged, so every hit target gets the same
                                // amount whatever its distance from the centre.
                                entity.ReceiveDamage(dmgSource, damageIn);
                                // The counter goes up after every ReceiveDamage call, whatever
                                // that call returns, so a target that absorbs the hit still uses
                                // up one slot of the cap.
                                entitycount++;
                            }
                        }
                        else {

                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Sends a failure notice from the server only. The language key is the base key plus the
        /// suffix, so "-statisdebuff" becomes "dravolor:msg-world-spellfailed-statisdebuff".
        /// </summary>
        protected void PlayerMessageSpellFailed(EntityPlayer playerIn, string additionainfoIn) {
            // On the client this does nothing, so callers can run on both sides without sending
            // the message twice.
            if (playerIn.World.Side == EnumAppSide.Server)
            {
                // The server player object is looked up by UID because SendMessage is available on
                // IServerPlayer and not on EntityPlayer.
                IServerPlayer serverPlayer = playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-spellfailed" + additionainfoIn), EnumChatType.Notification, null);
            }
        }

        /// <summary>
        /// additionainfoIn must be the full key name without the "dravolor:" domain prefix.
        /// </summary>
        protected void PlayerMessageGeneric(EntityPlayer playerIn, string additionainfoIn)
        {
            if (playerIn.World.Side == EnumAppSide.Server)
            {
                IServerPlayer serverPlayer = playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
                // Example: passing "msg-x" looks up the language key "dravolor:msg-x".
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + additionainfoIn), EnumChatType.Notification, null);
            }

        }

        /// <summary>
        /// Sends two position packets for the same entity. The first carries the spell's
        /// EssenceType with the fixed timing value 6. The second carries the secondary particle
        /// name, the spell's Duration and the specific spell name. Callers in this file pass a
        /// player's UID as the attach argument, or "" when the target is not a player.
        /// </summary>
        protected void RunParticlesForSpellTypeBuff(EntityAgent entityIn, string secondaryspellparticlesIn, string entityplayertoattachtoIn, string specificspellnameIn)
        {

            RMHelpers.SendPacketSpellEffectEntityPos(entityIn.World, entityIn.Pos, entityIn.EntityId, (float)6, EssenceType, entityplayertoattachtoIn);
            RMHelpers.SendPacketSpellEffectEntityPos(entityIn.World, entityIn.Pos, entityIn.EntityId, Duration, secondaryspellparticlesIn, entityplayertoattachtoIn, specificspellnameIn);
        }

        /// <summary>
        /// Sends one packet at posIn, using the given lifetime and particle name.
        /// </summary>
        protected void RunParticlesForSpellTypeGenericTimed(EntityAgent entityIn, Vec3f posIn, float eyeheightIn, float timetoliveIn, string secondaryspellparticlesIn, string entityplayertoattachtoIn) {
            RMHelpers.SendPacketSpellEffectVec3f(entityIn.World, posIn, timetoliveIn, secondaryspellparticlesIn);
        }

        /// <summary>
        /// Applies the stat dictionary to the caster for durationIn truncated to an int, so 12.9
        /// becomes 12. When the caster's magic-unlocked flag is set, it also applies the buff to up
        /// to four nearby entities from AOEGetEntityPlayers. The stasis check here blocks only
        /// player casters; a non-player caster under stasis is still buffed.
        /// </summary>
        protected void ApplyChangesTypeBuff(float durationIn, StatusEffects spelleffectIn, Dictionary<string, float> dicIn, EntityAgent entityIn, bool isspellscrollIn)
        {
            float durationmod = durationIn;

            if (isspellscrollIn)
            {
                durationmod = (float)durationIn;
            }

            // GetInt defaults to 0, so an entity without the stasis attribute counts as not in
            // stasis. When this branch runs, nothing is applied, including the spread to nearby
            // entities.
            if (entityIn is EntityPlayer && entityIn.WatchedAttributes.GetInt("entitybehavior-debuff-stasis-timer_rm", 0) > 0)
            {
                PlayerMessageSpellFailed(entityIn as EntityPlayer, "-statisdebuff");
            }
            else
            {
                // The stats go on before the barrier and the particles. The same dictionary and
                // truncated duration are reused for every nearby target below.
                spelleffectIn.TemporaryEntityPlayerStats(entityIn, dicIn, "dravolor", (int)durationmod, Id.ToString());

                if (entityIn is EntityPlayer)
                {
                    // Ids are compared as strings against the enum member names, so a spell whose
                    // Id is the text "barrier1" takes this branch. MarkPathDirty flags the barrier
                    // value for syncing to clients after SetFloat changes it.
                    if (Id.Equals(ESpellNames.barrier1.ToString()))
                    {
                        entityIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", DravoLor.configSpell.BARRIER1_BASE_STATS);
                        entityIn.WatchedAttributes.MarkPathDirty("entitybehavior-spell-healthbarrier_rm");
                        RunParticlesForSpellTypeBuff(entityIn, ESpellNames.barrier1.ToString(), ((entityIn as EntityPlayer)).PlayerUID, Id.ToString());

                    }
                    if (Id.Equals(ESpellNames.barrier2.ToString()))
                    {
                        entityIn.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", DravoLor.configSpell.BARRIER2_BASE_STATS);
                        entityIn.WatchedAttributes.MarkPathDirty("entitybehavior-spell-healthbarrier_rm");
                        RunParticlesForSpellTypeBuff(entityIn, ESpellNames.barrier1.ToString(), ((entityIn as EntityPlayer)).PlayerUID, Id.ToString());
                    }
                    // Every player caster also gets the light buff effect, so a barrier cast makes
                    // two RunParticlesForSpellTypeBuff calls, which is four packets.
                    RunParticlesForSpellTypeBuff(entityIn, EParticleSpellEffects.lightbuffeffect.ToString(), ((entityIn as EntityPlayer)).PlayerUID, Id.ToString());
                }
                else
                {
                    // A non-player caster gets only the light effect, with an empty attach string
                    // and no barrier.
                    RunParticlesForSpellTypeBuff(entityIn, EParticleSpellEffects.lightbuffeffect.ToString(), "", Id.ToString());
                }

                // The spread needs both the attribute to exist and its value to be true, and it
                // depends on the caster's flag, not on the targets'.
                if (entityIn.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && entityIn.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                {
                    int entitycount = 0;
                    int maxcount = 4;
                    // Only entities that are actually buffed count toward the cap of four. For
                    // example, with six nearby entities where the second is in stasis, entities 1,
                    // 3, 4 and 5 are buffed and the loop breaks on the sixth.
                    foreach (Entity ent in AOEGetEntityPlayers(entityIn))
                    {
                        if (entitycount < maxcount)
                        {
                            // A nearby entity under stasis is skipped; later entities are still
                            // buffed.
                            if (ent.WatchedAttributes.GetInt("entitybehavior-debuff-stasis-timer_rm", 0) > 0)
                            {
                                continue;
                            }
                            // Unlike the caster check, the stasis skip above applies to any
                            // entity, player or not.
                            if (ent is EntityPlayer)
                            {
                                EntityPlayer ep = (EntityPlayer)ent;
                                if (Id.Equals(ESpellNames.barrier1.ToString()))
                                {
                                    ep.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", DravoLor.configSpell.BARRIER1_BASE_STATS);
                                    ep.WatchedAttributes.MarkPathDirty("entitybehavior-spell-healthbarrier_rm");
                                    RunParticlesForSpellTypeBuff(ep, ESpellNames.barrier1.ToString(), ep.PlayerUID, Id.ToString());

                                }
                                if (Id.Equals(ESpellNames.barrier2.ToString()))
                                {
                                    ep.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", DravoLor.configSpell.BARRIER2_BASE_STATS);
                                    ep.WatchedAttributes.MarkPathDirty("entitybehavior-spell-healthbarrier_rm");
                                    RunParticlesForSpellTypeBuff(ep, ESpellNames.barrier1.ToString(), ep.PlayerUID, Id.ToString());
                                }
                                RunParticlesForSpellTypeBuff(ent as EntityPlayer, EParticleSpellEffects.lightbuffeffect.ToString(), ((ent as EntityPlayer)).PlayerUID, Id.ToString());
                            }
                            else if (ent is EntityAgent)
                            {
                                RunParticlesForSpellTypeBuff(ent as EntityAgent, EParticleSpellEffects.lightbuffeffect.ToString(), "", Id.ToString());
                            }
                            // For nearby targets the stats are applied after the particles and
                            // barrier, the reverse of the caster's order.
                            spelleffectIn.TemporaryEntityPlayerStats(ent, dicIn, "dravolor", (int)durationmod, Id.ToString());

                            entitycount++;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The single-target form of the buff. It uses the same stasis check and duration
        /// truncation but sets no barrier, does not spread, and always sends the light effect with
        /// an empty attach string, even for players.
        /// </summary>
        protected void ApplyChangesTypeBuffSingleTarget(float durationIn, StatusEffects spelleffectIn, Dictionary<string, float> dicIn, EntityAgent entityIn, bool isspellscrollIn)
        {
            float durationmod = durationIn;

            if (isspellscrollIn)
            {
                durationmod = (float)durationIn;
            }

            if (entityIn is EntityPlayer && entityIn.WatchedAttributes.GetInt("entitybehavior-debuff-stasis-timer_rm", 0) > 0)
            {
                PlayerMessageSpellFailed(entityIn as EntityPlayer, "-statisdebuff");
            }
            else
            {
                spelleffectIn.TemporaryEntityPlayerStats(entityIn, dicIn, "dravolor", (int)durationmod, Id.ToString());
                RunParticlesForSpellTypeBuff(entityIn, EParticleSpellEffects.lightbuffeffect.ToString(), "", Id.ToString());
            }

        }
        /// <summary>
        /// Runs only on the client and spawns maxloopIn particles on a sphere around the block
        /// centre. The radius is 0.75, or 0.25 when finishedIn is true. In finished mode each
        /// particle gets a random inward speed. Colour comes in as RGB, is converted to HSV, and
        /// the alpha is used as given.
        /// </summary>
        protected void TrySpawnSphereSelectParticles(EntityPlayer player, int maxloopIn, bool finishedIn, BlockPos blockposIn, int rIn, int gIn, int bIn, int aIn)
        {

            if (player.World.Side.IsServer())// Server side
            {

            }
            else
            {

                BlockPos bpos = blockposIn;

                int r = rIn;
                int g = gIn;
                int b = bIn;
                int a = aIn;


                // RgbToHsvInts returns hue, saturation and value, which fill the first three
                // HsvaColor slots; the alpha fills the fourth.
                int[] hsvArray = ColorUtil.RgbToHsvInts(r, g, b);

                AdvancedParticleProperties bps = new AdvancedParticleProperties
                {
                    HsvaColor = new NatFloat[]
                    {
                        NatFloat.createUniform(hsvArray[0], 0),
                        NatFloat.createUniform(hsvArray[1], 0),
                        NatFloat.createUniform(hsvArray[2], 0),
                        NatFloat.createUniform(a, 0),
                    },
                    Quantity = NatFloat.createUniform(0.8f, 0.1f),
                    Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(-0.2f, 0.4f),
                        NatFloat.createUniform(-0.2f, 0.4f),
                        NatFloat.createUniform(-0.2f, 0.4f)
                    },
                    VelocityEvolve = new EvolvingNatFloat[]
                    {
                        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
                    },
                    Size = NatFloat.createUniform(0.14f, 0.12f),
                    SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                    VertexFlags = 150,
                    GravityEffect = NatFloat.createUniform(0f, 0),
                    LifeLength = NatFloat.createUniform(0.05f, 0.05f),
                    ParticleModel = EnumParticleModel.Quad,
                    SelfPropelled = true,
                    DieInLiquid = false,
                    DieInAir = false
                };

                // This overrides the 0.8 average quantity set in the initializer above.
                bps.Quantity.avg = 1.2f;
                bps.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2f;
                bps.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
                bps.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
                // These per-axis velocity distributions apply in the non-finished mode. In
                // finished mode their averages are overwritten on each iteration.
                bps.Velocity = new NatFloat[]
                {
                    NatFloat.createUniform(-0.4f, 0.8f),
                    NatFloat.createUniform(-0.4f, 0.8f),
                    NatFloat.createUniform(-0.4f, 0.8f)
                };
                // Zero position variance makes each particle spawn exactly at the basePos set
                // inside the loop.
                bps.PosOffset[0].var = 0;
                bps.PosOffset[1].var = 0;
                bps.PosOffset[2].var = 0;
                Vec3d bpp = bpos.ToVec3d();

                for (int i = 0; i < maxloopIn; i++)
                {
                    // Example: blockposIn (10, 64, -3) gives the centre (10.5, 64.5, -2.5).
                    Vec3d posi = bpos.ToVec3d().Add(.5, .5, .5);
                    // Each component is drawn from -0.5 to 0.5 and the vector is then normalized
                    // to length 1, giving a random direction.
                    Vec3f randV = new Vec3f((float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5)).Normalize();
                    float radius = 0.75f;
                    if (finishedIn)
                    {
                        radius = 0.25f;
                    }
                    // Continuing the example, the direction (0.6, 0, -0.8) at radius 0.75 puts the
                    // particle at (10.95, 64.5, -3.1).
                    Vec3d ppi = posi.AddCopy(randV.X * radius, randV.Y * radius, randV.Z * radius);
                    bps.basePos.Set(ppi.X, ppi.Y, ppi.Z);

                    // This unit vector points from the spawn point back to the centre, the
                    // opposite of randV.
                    Vec3f dird = new Vec3f((float)(posi.X - ppi.X), (float)(posi.Y - ppi.Y), (float)(posi.Z - ppi.Z)).Normalize();

                    if (finishedIn)
                    {
                        // The speed is drawn from 0 up to 250; a random value of 0.4 gives 100, so
                        // the average velocity is 100 times dird.
                        float magnitude = 250 * ((float)(player.Api.World.Rand.NextDouble()));
                        Vec3f @out = dird * magnitude;
                        bps.Velocity[0].avg = @out.X;
                        bps.Velocity[1].avg = @out.Y;
                        bps.Velocity[2].avg = @out.Z;
                        // These settings are written to the shared bps object, so they stay in
                        // place for every later iteration of this call.
                        bps.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                        bps.TerrainCollision = false;
                    }

                    // The same bps instance is mutated and passed on each iteration, so each spawn
                    // uses basePos and velocity as they stand at that moment.
                    player.World.SpawnParticles(bps);
                }
            }


        }

        /// <summary>
        /// Client-only variant of the sphere particles with a caller-chosen radius. It uses larger
        /// particles, a negative gravity effect and a shorter lifetime. In finished mode it only
        /// lengthens the lifetime and turns off terrain collision, with no inward velocity.
        /// </summary>
        protected void TrySpawnSphereCompletionParticlesOuter(EntityPlayer player, int maxloopIn, bool finishedIn, BlockPos blockposIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
        {

            if (player.World.Side.IsServer())// Server side
            {

            }
            else
            {

                BlockPos bpos = blockposIn;

                int r = rIn;
                int g = gIn;
                int b = bIn;
                int a = aIn;


                int[] hsvArray = ColorUtil.RgbToHsvInts(r, g, b);

                AdvancedParticleProperties bps = new AdvancedParticleProperties
                {
                    HsvaColor = new NatFloat[]
                    {
                        NatFloat.createUniform(hsvArray[0], 0),
                        NatFloat.createUniform(hsvArray[1], 0),
                        NatFloat.createUniform(hsvArray[2], 0),
                        NatFloat.createUniform(a, 0),
                    },
                    Quantity = NatFloat.createUniform(0.8f, 0.1f),
                    Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(-0.2f, 0.4f),
                        NatFloat.createUniform(-0.2f, 0.4f),
                        NatFloat.createUniform(-0.2f, 0.4f)
                    },
                    VelocityEvolve = new EvolvingNatFloat[]
                    {
                        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
                    },
                    Size = NatFloat.createUniform(0.5f, 0.12f),
                    SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                    VertexFlags = 200,
                    GravityEffect = NatFloat.createUniform(-1f, 0.2f),
                    LifeLength = NatFloat.createUniform(0.025f, 0.025f),
                    ParticleModel = EnumParticleModel.Quad,
                    SelfPropelled = true,
                    DieInLiquid = false,
                    DieInAir = false
                };

                // This replaces the initializer's 0.8 average quantity with 1.
                bps.Quantity.avg = 1f;
                bps.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2f;
                bps.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
                bps.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4f;
                bps.Velocity = new NatFloat[]
                {
                    NatFloat.createUniform(-0.4f, 0.8f),
                    NatFloat.createUniform(-0.4f, 0.8f),
                    NatFloat.createUniform(-0.4f, 0.8f)
                };
                bps.PosOffset[0].var = 0;
                bps.PosOffset[1].var = 0;
                bps.PosOffset[2].var = 0;
                Vec3d bpp = bpos.ToVec3d();

                // Loops maxloopIn times; zero or a negative value spawns nothing.
                for (int i = 0; i < maxloopIn; i++)
                {
                    Vec3d posi = bpos.ToVec3d().Add(.5, .5, .5);
                    Vec3f randV = new Vec3f((float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5)).Normalize();
                    // radiusIn sets the sphere's size directly; with radiusIn 2 and centre (10.5,
                    // 64.5, -2.5), the direction (0, 1, 0) gives (10.5, 66.5, -2.5).
                    float radius = radiusIn;
                    Vec3d ppi = posi.AddCopy(randV.X * radius, randV.Y * radius, randV.Z * radius);
                    bps.basePos.Set(ppi.X, ppi.Y, ppi.Z);

                    Vec3f dird = new Vec3f((float)(posi.X - ppi.X), (float)(posi.Y - ppi.Y), (float)(posi.Z - ppi.Z)).Normalize();

                    // The lifetime and collision changes stay on bps, so from the first iteration
                    // on every particle in the call uses them.
                    if (finishedIn)
                    {
                        bps.LifeLength = NatFloat.createUniform(0.1f, 0.05f);
                        bps.TerrainCollision = false;
                    }

                    // Each call reads the current basePos, so each particle appears at its own
                    // point on the sphere.
                    player.World.SpawnParticles(bps);
                }
            }


        }
    }
}
