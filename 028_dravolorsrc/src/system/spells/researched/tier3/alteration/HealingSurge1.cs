/*
 * Casts a burst at the aimed spot that heals players and hurts other creatures there. While
 * casting, OnCastStep marks the ray-traced destination with two particle spheres on each tick.
 * OnCastStop draws a large inward-flying burst there through
 * TrySpawnParticlesEntitySelectionSphereCataclysm1 and plays an impact sound. It then works out
 * the amount, passes it to DamageEntitiesAndHealPlayersWithArea with the rust element, and charges
 * mana. The burst helper runs only on the client and reuses one particle description, changing its
 * colour, spawn point and velocity before each spawn.
 */
using Newtonsoft.Json;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using System.CodeDom;
using System.Diagnostics.Metrics;
using System.Drawing;
using System.Net.Sockets;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class HealingSurge1 : SpellBase
    {
        public HealingSurge1() : base(
            ESpellNames.healingsurge1.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.HEALINGSURGE1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.HEALINGSURGE1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.HEALINGSURGE1_BASE_DURATION;
            this.Damage = DravoLor.configSpell.HEALINGSURGE1_BASE_DAMAGE;
            this.Stats = DravoLor.configSpell.HEALINGSURGE1_BASE_STATS;
            // Range bounds the ray trace used both for the casting marker and for where the burst
            // lands.
            this.Range = DravoLor.configSpell.HEALINGSURGE1_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");

        }

        //signature for spellbase methods keep the same
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                // Without a ray-trace hit, the marker is skipped for that tick.
                if (this.RayTraceDestination(player, this.Range) != null)
                {
                    var blockpos = this.RayTraceDestination(player, this.Range);
                    int rMin = 120;
                    int rMax = 120;
                    int gMin = 120;
                    int gMax = 120;
                    // The two calls share colours but differ in count, velocity and the last
                    // argument: first 2 particles at 50 and 0.25, then 20 particles at 0 and 2.25.
                    this.TrySpawnParticlesEntitySelectionSphere(player, 2, true, 50f, blockpos, rMin, rMax, gMin, gMax, 55, 155, 55, 135, 0.25f);
                    this.TrySpawnParticlesEntitySelectionSphere(player, 20, true, 0f, blockpos, rMin, rMax, gMin, gMax, 55, 155, 55, 135, 2.25f);
                }
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                // The destination is traced here and traced again in the check below; both traces
                // use the same range.
                var blockpos = this.RayTraceDestination(player, this.Range);

                if (this.RayTraceDestination(player, this.Range) != null)
                {
                    int nrMin = 120;
                    int nrMax = 120;
                    int ngMin = 120;
                    int ngMax = 120;
                    // Spawns 400 particles, each flying inward at up to 500 toward a point half a
                    // block above the destination.
                    this.TrySpawnParticlesEntitySelectionSphereCataclysm1(player, 400, true, 500f, blockpos, nrMin, nrMax, ngMin, ngMax, 55, 155, 55, 135, 0.75f);
                }

                // healdamage starts at the configured base Damage and is replaced by the modified
                // value when the spell is found in FullSpellDictionary.
                var healdamage = 0f;
                var awaitingwarper = player.World.PlayerByUid(player.PlayerUID);
                // The caster's own IPlayer is passed alongside the caster entity, pitch is not
                // randomized, and the sound has range 16 and volume 1; unlike the other spells, it
                // has no side check.
                player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, awaitingwarper, false, 16f, 1f);
                healdamage = this.Damage;

                var current = DravoLor.FullSpellDictionary[this.Id];

                if (current != null)
                {
                    // A new modifier system object is created for each cast;
                    // CalculateModifiedSpellAttributeDamage takes the caster and the spell id and
                    // returns the amount passed to the area call below.
                    SpellcastingModifierSystemRM sp = new SpellcastingModifierSystemRM();
                    healdamage = sp.CalculateModifiedSpellAttributeDamage(player, this.Id);
                }

                // The fixed 3.5f, 6 and 2f and the rust element are passed unchanged, and mana is
                // charged next whether or not anything was hit.
                this.DamageEntitiesAndHealPlayersWithArea(player, blockpos, 3.5f, 6, healdamage, EnumMagicElement.rust.ToString(), 2f);
                this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        //unique method for spawning particles
        protected void TrySpawnParticlesEntitySelectionSphereCataclysm1(EntityPlayer player, int maxloopIn, bool finishedIn, float velocityIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            #region parameters

            // Particles exist only on the client, so the server returns at once.
            if (player.World.Side.IsServer())
            {
                return;
            }

            Vec3d pos = blockposIn;

            // Velocity and LifeLength set here hold only when finishedIn is false; otherwise the
            // loop overwrites them before each spawn.
            AdvancedParticleProperties particles = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),

                Velocity = new NatFloat[]
                {
                        //velocity is x, y, z          
                        NatFloat.createUniform(-0.2f, 0.4f),NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f)
                },
                VelocityEvolve = new EvolvingNatFloat[]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
                },
                Size = NatFloat.createUniform(0.44f, 0.12f),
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

            // Overrides the 0.8 average set in the initializer.
            particles.Quantity.avg = 1.2f;
            // Zero position variance makes each particle appear exactly at basePos, so the sphere
            // shape comes only from the offsets computed in the loop.
            particles.PosOffset[0].var = 0f;
            particles.PosOffset[1].var = 0f;
            particles.PosOffset[2].var = 0f;

            #endregion

            // One shared particle description is spawned maxloopIn times; OnCastStop passes 400,
            // which gives 400 spawn calls.
            for (int i = 0; i < maxloopIn; i++)
            {
                // Rand.Next(n) returns 0 to n-1, so with the caller's base of 120 and range of 55,
                // red lies between 120 and 174.
                var randomred = rIn + player.World.Rand.Next(randomrIn);
                var randomgreen = gIn + player.World.Rand.Next(randomgIn);
                var randomblue = bIn + player.World.Rand.Next(randombIn);
                var randomalpha = aIn + player.World.Rand.Next(randomaIn);

                // The random RGB is converted to HSV and set with zero variance, so each spawn
                // call produces one exact colour.
                int[] hsvr = ColorUtil.RgbToHsvInts(randomred, randomgreen, randomblue);
                particles.HsvaColor = new[]
                {
                    NatFloat.createUniform(hsvr[0], 0),
                    NatFloat.createUniform(hsvr[1], 0),
                    NatFloat.createUniform(hsvr[2], 0),
                    NatFloat.createUniform(randomalpha, 0)
                };

                // The centre of the burst is half a block above the given position.
                Vec3d posmod = pos.AddCopy(0, 0.5, 0);
                // Each component is uniform from -0.5 to 0.5 before normalizing, which yields a
                // random direction of length one.
                Vec3f randvec = new Vec3f((float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5)).Normalize();
                float spawnRadius = radiusIn;
                // Offsetting by that unit direction times radiusIn puts the spawn point on a
                // shell; with radiusIn 0.75, every particle starts 0.75 from the centre.
                Vec3d basepos = posmod.AddCopy(randvec.X * spawnRadius, randvec.Y * spawnRadius, randvec.Z * spawnRadius);
                particles.basePos.Set(basepos.X, basepos.Y, basepos.Z);
                // This unit vector points from the spawn point back to the centre.
                Vec3f tomiddir = new Vec3f((float)(posmod.X - basepos.X), (float)(posmod.Y - basepos.Y), (float)(posmod.Z - basepos.Z)).Normalize();

                // Particles get inward velocity only when finishedIn is set; otherwise they keep
                // the random velocity from the initializer.
                if (finishedIn == true)
                {
                    // Speed is velocityIn times a random factor from 0 to 1; with velocityIn 500
                    // and a factor of 0.3, the particle heads inward at 150.
                    float mul = velocityIn * (float)player.Api.World.Rand.NextDouble();
                    Vec3f initialdir = tomiddir * mul;

                    particles.Velocity[0].avg = (initialdir.X);
                    particles.Velocity[1].avg = (initialdir.Y);
                    particles.Velocity[2].avg = (initialdir.Z);

                    // Replaces the very short life set in the initializer for the finished burst.
                    particles.LifeLength = NatFloat.createUniform(0.25f, 0.05f);

                    particles.TerrainCollision = false;
                }
                // The shared object is spawned inside the loop, before the next iteration
                // overwrites its colour and position.
                player.World.SpawnParticles(particles);
            }
        }
    }
}
