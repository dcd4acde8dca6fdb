/*
 * Spawns spell and item-use particle effects around an entity for the particle system class. Each
 * public method spawns only when its call is marked final or a random roll above 0.8 succeeds, so
 * repeated per-tick calls emit on roughly one call in five. Projectile spells choose colours from
 * the spell name and spawn loose particles directly. The item-use methods first set tier flags on
 * ring and burst property objects held as class fields, then reposition and spawn those objects,
 * so the flags and the orbit counter carry over between calls. A reduced-particles config switch
 * lowers the quantities for most of these spawns.
 */
using System;
using Vintagestory.API;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.GameContent;
using dravolor.src.common.entity;
using Vintagestory.API.Server;
using System.Runtime.CompilerServices;
using dravolor.src.client;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
       /// <summary>
       /// Emits a short puff of coloured particles at a flying spell entity, with colours chosen by
       /// comparing spellnameIn against the string form of each spell enum member. The branches are
       /// separate ifs, not else-ifs, so every comparison runs. A name that matches none of them
       /// spawns nothing, and a null name throws when Equals is called on it.
       /// </summary>
       public void SpawnParticleEntityProjectileSpell(IWorldAccessor worldIn, Entity entityIn, bool final,string spellnameIn)
        {
            Random random1Out = new Random();
            Random random2Out = new Random();
            EntityPos pos = entityIn.Pos;
            // A final call always emits; otherwise NextDouble is in [0,1), so about 20% of calls
            // pass this check.
            if (final || worldIn.Rand.NextDouble() > 0.8D)
            {

                {
                    
                    // Min and max are the same point, so every particle starts at about 0.01 back
                    // on X, 0.125 up and 0.02 back on Z from the entity, and the spread comes only
                    // from velocity.
                    Vec3d particlePosMin = new Vec3d(entityIn.Pos.XYZ.X - 0.009999999776482582, entityIn.Pos.XYZ.Y + 0.125, entityIn.Pos.XYZ.Z - 0.019999999552965164);
                    Vec3d particlePosMax = new Vec3d(entityIn.Pos.XYZ.X - 0.009999999776482582, entityIn.Pos.XYZ.Y + 0.125, entityIn.Pos.XYZ.Z - 0.019999999552965164);
                    // This is the base quantity that each branch scales: 2 normally, or 0.2 in
                    // reduced mode.
                    float particleQuantity = 2.0f;

                    //use an attenuated effect, avoid overloading plays computer
                    if (DravoLor.config.REDUCEDPARTICLES_MODE)
                    {
                        particleQuantity=0.2f;
                    }
                    // Any of the three transmutation tiers gives the same five-layer mix.
                    if (spellnameIn.Equals(ESpellNames.transmutation1.ToString())|| spellnameIn.Equals(ESpellNames.transmutation2.ToString())|| spellnameIn.Equals(ESpellNames.transmutation3.ToString()))
                    {
                        // All spawns here share the same arguments after the colour: velocity
                        // picked in a ±1.25 box on each axis, life 0.25, gravity 0, and a size of
                        // (0.0625 + r·0.25)/2, which is 0.03125 to 0.15625. Here the first channel
                        // is 211 to 235 because Next(0, 25) returns 0 to 24.
                        worldIn.SpawnParticles((float)(particleQuantity), ColorUtil.ColorFromRgba(211 + worldIn.Rand.Next(0, 25), 220 + worldIn.Rand.Next(0, 25), 0, 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                        worldIn.SpawnParticles((float)(particleQuantity), ColorUtil.ColorFromRgba(211 + worldIn.Rand.Next(0, 25), 100, 10, 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                        worldIn.SpawnParticles((float)(particleQuantity), ColorUtil.ColorFromRgba(0, 220 + worldIn.Rand.Next(0, 25), 0, 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                        worldIn.SpawnParticles((float)(particleQuantity), ColorUtil.ColorFromRgba(111 + worldIn.Rand.Next(0, 55), 120 + worldIn.Rand.Next(0, 55), 0, 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                        // This last layer uses half the quantity: 1 normally, 0.1 in reduced mode.
                        worldIn.SpawnParticles((float)(particleQuantity*0.5f), ColorUtil.ColorFromRgba(0, 120 + worldIn.Rand.Next(0, 55), 111 + worldIn.Rand.Next(0, 55), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                    }

                    // A single layer at double quantity, 4 or 0.4, with each channel jittered by
                    // up to 24.
                    if(spellnameIn.Equals(ESpellNames.rustorb1.ToString()))
                    {
                        worldIn.SpawnParticles((float)(particleQuantity*2f), ColorUtil.ColorFromRgba(10 + worldIn.Rand.Next(0, 25), 35 + worldIn.Rand.Next(0, 25), 58 + worldIn.Rand.Next(0, 25), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                    }

                    // Two layers with the third channel high, 200 to 249, and the first two
                    // channels low or mid.
                    if (spellnameIn.Equals(ESpellNames.fireball1.ToString()))
                    {
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(0 + worldIn.Rand.Next(0, 25), 0 + worldIn.Rand.Next(0, 25), 200 + worldIn.Rand.Next(0, 50), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(0 + worldIn.Rand.Next(0, 25), 100 + worldIn.Rand.Next(0, 50), 200 + worldIn.Rand.Next(0, 50), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                    }

                    // Two layers with a high first channel, 200 to 224 and then 150 to 199, and a
                    // third channel of at most 24.
                    if (spellnameIn.Equals(ESpellNames.aquaburst1.ToString()))
                    {
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(200 + worldIn.Rand.Next(0, 25), 135 + worldIn.Rand.Next(0, 25), 0 + worldIn.Rand.Next(0, 25), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(150 + worldIn.Rand.Next(0, 50), 75 + worldIn.Rand.Next(0, 50), 0 + worldIn.Rand.Next(0, 25), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                    }

                    // Two grey layers in which all three channels share a base, 225 or 150, each
                    // channel jittered on its own by up to 24.
                    if (spellnameIn.Equals(ESpellNames.aeroblast1.ToString()))
                    {
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(225 + worldIn.Rand.Next(0, 25), 225 + worldIn.Rand.Next(0, 25), 225 + worldIn.Rand.Next(0, 25), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(150 + worldIn.Rand.Next(0, 25), 150 + worldIn.Rand.Next(0, 25), 150 + worldIn.Rand.Next(0, 25), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                    }

                    // Next(25) gives the same 0 to 24 range as Next(0, 25), but it draws from the
                    // entity's world random rather than worldIn.
                    if (spellnameIn.Equals(ESpellNames.stonefist1.ToString()))
                    {
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(40 + entityIn.World.Rand.Next(25), 105 + entityIn.World.Rand.Next(25), 164 + entityIn.World.Rand.Next(25), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(0 + entityIn.World.Rand.Next(25), 70 + entityIn.World.Rand.Next(25), 100 + entityIn.World.Rand.Next(25), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                    }

                    // Next(0, 1) always returns 0, so the first channel stays 0, while the other
                    // two range from 230 or 130 upward by up to 24.
                    if (spellnameIn.Equals(ESpellNames.thunderbolt1.ToString()))
                    {
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(0 + worldIn.Rand.Next(0, 1), 230 + worldIn.Rand.Next(0, 25), 230 + worldIn.Rand.Next(0, 25), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(0 + worldIn.Rand.Next(0, 1), 130 + worldIn.Rand.Next(0, 25), 130 + worldIn.Rand.Next(0, 25), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                    }

                    // One jittered layer plus one layer with a fixed colour of 240 on each
                    // channel.
                    if (spellnameIn.Equals(ESpellNames.coldsnap1.ToString()))
                    {
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(200 + worldIn.Rand.Next(0, 50), 205 + worldIn.Rand.Next(0, 25), 0 + worldIn.Rand.Next(0, 5), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(240, 240, 240, 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                    }
                    
                    // The two layers share their first two channel ranges and differ only in the
                    // third channel.
                    if (spellnameIn.Equals(ESpellNames.wealdburst1.ToString()))
                    {
                        // This channel is always 255.
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(0 + worldIn.Rand.Next(0, 25), 210 + worldIn.Rand.Next(0, 25), 255, 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(0 + worldIn.Rand.Next(0, 25), 210 + worldIn.Rand.Next(0, 25), 105 + worldIn.Rand.Next(0, 25), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                    }

                    // One layer with the middle channel kept at 0 to 4, plus a near-black layer in
                    // which each channel is at most 24.
                    if (spellnameIn.Equals(ESpellNames.shadowbolt1.ToString()))
                    {
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(150 + worldIn.Rand.Next(0, 25), 0 + worldIn.Rand.Next(0, 5), 135 + worldIn.Rand.Next(0, 25), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                        worldIn.SpawnParticles((float)(particleQuantity*1f), ColorUtil.ColorFromRgba(0 + worldIn.Rand.Next(0, 25), 0 + worldIn.Rand.Next(0, 25), 0 + worldIn.Rand.Next(0, 25), 128), particlePosMin, particlePosMax, new Vec3f(-1.25F, -1.25F, -1.25F), new Vec3f(1.25F, 1.25F, 1.25F), 0.25F, 0, (float)(0.0625F + worldIn.Rand.NextDouble() * 0.25D) / 2.0F);
                    }
                }
            }
        }

        /// <summary>
        /// Draws two particle rings orbiting the entity while an item is in use. Their tier flags
        /// are set from scrolltierIn on every call, including calls that fail the spawn roll.
        /// </summary>
        public void SpawnParticleItemUseStep(IWorldAccessor worldIn, Entity entityIn, bool final,int scrolltierIn)
        {
            Random random1Out = new Random();
            Random random2Out = new Random();
            EntityPos pos = entityIn.Pos;

            // Tier 0 sets only the failure flag, and tiers 1 to 4 set just their matching tier
            // flag on both rings. Any other value leaves both rings with whatever flags an earlier
            // call set, because they are shared fields.
            if (scrolltierIn==0)
            {
                particleItemInertRing1.IsAuraTier1 =false;
                particleItemInertRing1.IsAuraTier2 =false;
                particleItemInertRing1.IsAuraTier3 =false;
                particleItemInertRing1.IsAuraTier4 =false;
                particleItemInertRing1.IsAuraFailure = true;

                particleItemInertRing2.IsAuraTier1 = false;
                particleItemInertRing2.IsAuraTier2 = false;
                particleItemInertRing2.IsAuraTier3 = false;
                particleItemInertRing2.IsAuraTier4 = false;
                particleItemInertRing2.IsAuraFailure = true;
            }
            if (scrolltierIn == 1)
            {
                particleItemInertRing1.IsAuraTier1 = true;
                particleItemInertRing1.IsAuraTier2 = false;
                particleItemInertRing1.IsAuraTier3 = false;
                particleItemInertRing1.IsAuraTier4 = false;
                particleItemInertRing1.IsAuraFailure = false;

                particleItemInertRing2.IsAuraTier1 = true;
                particleItemInertRing2.IsAuraTier2 = false;
                particleItemInertRing2.IsAuraTier3 = false;
                particleItemInertRing2.IsAuraTier4 = false;
                particleItemInertRing2.IsAuraFailure = false;
            }
            if (scrolltierIn == 2)
            {
                particleItemInertRing1.IsAuraTier1 = false;
                particleItemInertRing1.IsAuraTier2 = true;
                particleItemInertRing1.IsAuraTier3 = false;
                particleItemInertRing1.IsAuraTier4 = false;
                particleItemInertRing1.IsAuraFailure = false;

                particleItemInertRing2.IsAuraTier1 = false;
                particleItemInertRing2.IsAuraTier2 = true;
                particleItemInertRing2.IsAuraTier3 = false;
                particleItemInertRing2.IsAuraTier4 = false;
                particleItemInertRing2.IsAuraFailure = false;
            }
            if (scrolltierIn == 3)
            {
                particleItemInertRing1.IsAuraTier1 = false;
                particleItemInertRing1.IsAuraTier2 = false;
                particleItemInertRing1.IsAuraTier3 = true;
                particleItemInertRing1.IsAuraTier4 = false;
                particleItemInertRing1.IsAuraFailure = false;

                particleItemInertRing2.IsAuraTier1 = false;
                particleItemInertRing2.IsAuraTier2 = false;
                particleItemInertRing2.IsAuraTier3 = true;
                particleItemInertRing2.IsAuraTier4 = false;
                particleItemInertRing2.IsAuraFailure = false;
            }
            if (scrolltierIn == 4)
            {
                particleItemInertRing1.IsAuraTier1 = false;
                particleItemInertRing1.IsAuraTier2 = false;
                particleItemInertRing1.IsAuraTier3 = false;
                particleItemInertRing1.IsAuraTier4 = true;
                particleItemInertRing1.IsAuraFailure = false;

                particleItemInertRing2.IsAuraTier1 = false;
                particleItemInertRing2.IsAuraTier2 = false;
                particleItemInertRing2.IsAuraTier3 = false;
                particleItemInertRing2.IsAuraTier4 = true;
                particleItemInertRing2.IsAuraFailure = false;
            }

            // Spawning is gated the same way as the other methods: always on final, otherwise
            // about one call in five.
            if (final || worldIn.Rand.NextDouble() > 0.8D)
            {
                float minQ = 0.7F;
                float varQ = 0;
                float rndX = 0F;
                float rndZ = 0F;

                // varQ and rndZ are 0, so x is always 0.7 and z always 0, and the orbit radius
                // works out to 0.7.
                float x = minQ + (float)random1Out.NextDouble() * varQ;
                float z = rndX + (float)random1Out.NextDouble() * rndZ;

                // This uses the counter's value before the increment. The counter is a field, so
                // the angle keeps advancing across calls and the ring circles the entity instead
                // of staying at one spot.
                double time = counter_Generic++ * 0.075; // speed multiply here to how fast it goes

                // This second increment means each spawning call advances the counter by 2.
                double time2 = counter_Generic++ * 0.075; // speed multiply here to how fast it goes

                // sqrt(0.7² + 0²) = 0.7, so the ring sits 0.7 blocks from the entity.
                double dist = Math.Sqrt(x * x + z * z);
                // Example: a counter of 10 gives time 0.75 and an offset of about (0.477, 0,
                // 0.512) from the entity. Ring 1 stays at foot height with a fixed multiplier of
                // 0.5 that reduced mode does not touch.
                particleItemInertRing1.BasePos.Set(pos.X + Math.Sin(time) * dist, pos.Y, pos.Z + Math.Cos(time) * dist);
                particleItemInertRing1.QuantityMul = 0.5f;

                // The height comes from the counter after both increments, in steps of 0.25. In
                // the example it has reached 12, and 12 % 7 = 5 gives 1.25. Because the counter
                // moves by 2, the height cycles through all seven levels from 0 to 1.5.
                particleItemInertRing2.BasePos.Set(pos.X + Math.Sin(time) * dist, pos.Y+(counter_Generic%7)*0.25f, pos.Z + Math.Cos(time) * dist);

                // Only ring 2's multiplier depends on reduced mode, dropping from 0.5 to 0.05.
                float qm = 0.5f;

                //use an attenuated effect, needed for first person or else the particle system gets overloaded
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    qm = 0.05f;
                }
                
                particleItemInertRing2.QuantityMul = qm;

                // Both rings must have their position and multiplier set before they spawn, since
                // the spawn reads the shared property objects as they are at that moment.
                worldIn.SpawnParticles(particleItemInertRing1);
                worldIn.SpawnParticles(particleItemInertRing2);

            }
        }
        /// <summary>
        /// Emits the closing burst when item use ends. It sets tier flags on the shared burst
        /// properties with the same mapping as the ring method, then fires the burst from the
        /// entity.
        /// </summary>
        public void SpawnParticleItemUseStop(IWorldAccessor worldIn, Entity entityIn, bool final,int scrolltierIn)
        {
            Random random1Out = new Random();
            Random random2Out = new Random();
            EntityPos pos = entityIn.Pos;

            // An out-of-range tier keeps the flags from the previous call, just as in the ring
            // method.
            if (scrolltierIn == 0)
            {
                particleItemInertBurst.IsAuraTier1 = false;
                particleItemInertBurst.IsAuraTier2 = false;
                particleItemInertBurst.IsAuraTier3 = false;
                particleItemInertBurst.IsAuraTier4 = false;
                particleItemInertBurst.IsAuraFailure = true;
            }
            if (scrolltierIn == 1)
            {
                particleItemInertBurst.IsAuraTier1 = true;
                particleItemInertBurst.IsAuraTier2 = false;
                particleItemInertBurst.IsAuraTier3 = false;
                particleItemInertBurst.IsAuraTier4 = false;
                particleItemInertBurst.IsAuraFailure = false;
            }
            if (scrolltierIn == 2)
            {
                particleItemInertBurst.IsAuraTier1 = false;
                particleItemInertBurst.IsAuraTier2 = true;
                particleItemInertBurst.IsAuraTier3 = false;
                particleItemInertBurst.IsAuraTier4 = false;
                particleItemInertBurst.IsAuraFailure = false;
            }
            if (scrolltierIn == 3)
            {
                particleItemInertBurst.IsAuraTier1 = false;
                particleItemInertBurst.IsAuraTier2 = false;
                particleItemInertBurst.IsAuraTier3 = true;
                particleItemInertBurst.IsAuraTier4 = false;
                particleItemInertBurst.IsAuraFailure = false;
            }
            if (scrolltierIn == 4)
            {
                particleItemInertBurst.IsAuraTier1 = false;
                particleItemInertBurst.IsAuraTier2 = false;
                particleItemInertBurst.IsAuraTier3 = false;
                particleItemInertBurst.IsAuraTier4 = true;
                particleItemInertBurst.IsAuraFailure = false;
            }

            // The same final-or-20% gate decides whether the burst appears at all.
            if (final || worldIn.Rand.NextDouble() > 0.8D)
            {
                
                // The burst is centred on the entity's current position.
                particleItemInertBurst.BasePos.Set(pos.X , pos.Y , pos.Z );
                // Horizontal motion is multiplied by 20 but vertical motion is not, so a motion X
                // of 0.05 adds 1.0 to X velocity while Y gets only its raw motion.
                particleItemInertBurst.AddVelocity.Set(((float)entityIn.Pos.Motion.X * 20f), (float)entityIn.Pos.Motion.Y, ((float)entityIn.Pos.Motion.Z * 20f));
                // The added position range is cleared, so every particle starts at the base
                // position rather than at a random offset around it.
                particleItemInertBurst.AddPos.Set(0, 0, 0);
                // This is the multiplier for each single spawn: 0.05 normally, 0.005 in reduced
                // mode.
                float qm = 0.05f;

                //avoid overloading lower power people with lower core game system power
                if(DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    qm = 0.005f;
                }
                particleItemInertBurst.QuantityMul = qm;

                // Thirty back-to-back spawns of the same properties add up to the burst, so the
                // total scales as 30 × 0.05 = 1.5 times the base quantity, or 0.15 in reduced
                // mode.
                for (int i = 0; i < 30; i++)
                    worldIn.SpawnParticles(particleItemInertBurst);

            }
        }
        /// <summary>
        /// Spawns the visual for the mark-of-the-zephyr spell. Every other spell name makes this
        /// call do nothing.
        /// </summary>
        public void SpawnParticleSpellEffectsForMarkOfTheZephyr(IWorldAccessor worldIn, Entity entityIn, string selectedspellIn, bool final)
        {
            // Only the tier-1 mark of the zephyr is matched; a null name throws here.
            if (selectedspellIn.Equals(ESpellNames.markofthezephyr1.ToString()))
            {
                // This gate reads the entity's world random instead of a passed-in world, with the
                // same roughly one-in-five chance for non-final calls.
                if (final || entityIn.World.Rand.NextDouble() > 0.8D)
                {
                    // The effect is built by the bottom-burst helper in teal; its colour is passed
                    // as the enum member's string form.
                    GenerateBottomBurstType1(entityIn, EParticleSpellColors.teal.ToString(),0.75f, 5.05f, 0.5f,100);
                }
            }
        }
    }
}
