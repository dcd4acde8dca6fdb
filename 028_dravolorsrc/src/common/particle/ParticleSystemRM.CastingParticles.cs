/*
 * Turns spell and scroll events into Vintage Story particle spawns at an entity's position. Each
 * method emits on the final call, and otherwise on about one call in five. Projectile trails
 * compare the spell name against ESpellNames strings to pick one or more SpawnParticles calls,
 * each with its own jittered channel values. The scroll-use methods first set one tier flag (for
 * tiers 0 to 4) on particle property objects held in fields, then position and size those objects
 * and spawn them, so flags and positions persist between calls. The reduced-particles config
 * switch lowers every quantity, and the zephyr method hands its burst to GenerateBottomBurstType1.
 */
using System;
using dravolor.src.client;
using dravolor.src.system.enums.spells;
namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// Emits a short trail at a projectile's current position, typically called repeatedly
        /// while it flies. Spell names not matched below produce nothing. spellnameIn must be
        /// non-null, since Equals is called on it.
        /// </summary>
        public void SpawnParticleEntityProjectileSpell(Vintagestory.API.Common.IWorldAccessor worldIn, Vintagestory.API.Common.Entities.Entity entityIn, bool final, string spellnameIn)
        {
            // NextDouble returns a value in [0, 1), so a value above 0.80 passes about 20% of the
            // time; final skips the roll so the last call always emits.
            if (final || worldIn.Rand.NextDouble() > 0.80)
            {
                // Start and end are the same point, so every particle starts at one spot offset by
                // -0.01, +0.125 and -0.02 from the entity. Spread comes only from the ±1.25
                // velocity range passed in each call.
                var startPos = new Vintagestory.API.MathTools.Vec3d(entityIn.Pos.XYZ.X - 0.01f, entityIn.Pos.XYZ.Y + 0.125f, entityIn.Pos.XYZ.Z - 0.02f);
                var endPos = new Vintagestory.API.MathTools.Vec3d(entityIn.Pos.XYZ.X - 0.01f, entityIn.Pos.XYZ.Y + 0.125f, entityIn.Pos.XYZ.Z - 0.02f);

                // Base quantity for every call below, which each branch scales; for example
                // rustorb1 doubles it to 4, or to 0.4 in reduced mode.
                float particlequanity = 2f;

                // Reduced mode cuts the base to a tenth, from 2 to 0.2, and every branch scales
                // from whichever value is set here.
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    particlequanity = 0.2f;
                }
                // All three transmutation tiers get the same five layered calls, each with
                // different channel ranges.
                if (spellnameIn.Equals(ESpellNames.transmutation1.ToString()) || spellnameIn.Equals(ESpellNames.transmutation2.ToString()) || spellnameIn.Equals(ESpellNames.transmutation3.ToString()))
                {
                    // After the positions come min and max velocity, life length 0.25, gravity
                    // effect 0 and a scale of (0.0625 + r × 0.25) / 2, which runs from 0.03125 up
                    // to just under 0.15625. Rand.Next(0, 25) adds 0 to 24, so the first channel
                    // here runs 211 to 235; alpha is always 128.
                    worldIn.SpawnParticles(particlequanity,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(211 + worldIn.Rand.Next(0, 25), 220 + worldIn.Rand.Next(0, 25), 0, 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                    // The second and third channel values are fixed, so only the first channel
                    // varies in this layer.
                    worldIn.SpawnParticles(particlequanity,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(211 + worldIn.Rand.Next(0, 25), 100, 10, 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                    // Only the second channel is set in this layer, jittered from 220 to 244.
                    worldIn.SpawnParticles(particlequanity,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(0, 220 + worldIn.Rand.Next(0, 25), 0, 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                        // Rand.Next(0, 55) adds 0 to 54, giving this layer a wider spread: 111 to
                        // 165 and 120 to 174.
                        worldIn.SpawnParticles(particlequanity,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(111 + worldIn.Rand.Next(0, 55), 120 + worldIn.Rand.Next(0, 55), 0, 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                    // This last layer uses half the base quantity: 1, or 0.1 in reduced mode.
                    worldIn.SpawnParticles(particlequanity * 0.5f,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(0, 120 + worldIn.Rand.Next(0, 55), 111 + worldIn.Rand.Next(0, 55), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);

                }
                // The spell checks are separate ifs, but enum names are distinct, so a given name
                // enters at most one branch.
                if (spellnameIn.Equals(ESpellNames.rustorb1.ToString()))
                {
                    // rustorb1 uses a single call at double quantity instead of layering two
                    // calls.
                    worldIn.SpawnParticles(particlequanity * 2,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(10 + worldIn.Rand.Next(0, 25), 35 + worldIn.Rand.Next(0, 25), 58 + worldIn.Rand.Next(0, 25), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                }
                // Fireball and the single-tier spells below each layer two calls that share the
                // same motion and scale and differ only in channel ranges.
                if (spellnameIn.Equals(ESpellNames.fireball1.ToString()))
                {
                    // The third channel draws 200 to 249, while the first two stay within 0 to 24.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(worldIn.Rand.Next(0, 25), worldIn.Rand.Next(0, 25), 200 + worldIn.Rand.Next(0, 50), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                    // Same third-channel range as the first layer, with the second channel raised
                    // to 100 to 149.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(worldIn.Rand.Next(0, 25), 100 + worldIn.Rand.Next(0, 50), 200 + worldIn.Rand.Next(0, 50), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                }
                if (spellnameIn.Equals(ESpellNames.aquaburst1.ToString()))
                {
                    // The first two channels are jittered by up to 24 and the third stays within 0
                    // to 24.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(200 + worldIn.Rand.Next(0, 25), 135 + worldIn.Rand.Next(0, 25), 0 + worldIn.Rand.Next(0, 25), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                    // A darker companion layer with ranges of 150 to 199 and 75 to 124 in the
                    // first two channels.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(150 + worldIn.Rand.Next(0, 50), 75 + worldIn.Rand.Next(0, 50), 0 + worldIn.Rand.Next(0, 25), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                }
                if (spellnameIn.Equals(ESpellNames.aeroblast1.ToString()))
                {
                    // All three channels run 225 to 249, so this layer varies in brightness only
                    // slightly.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(225 + worldIn.Rand.Next(0, 25), 225 + worldIn.Rand.Next(0, 25), 225 + worldIn.Rand.Next(0, 25), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                    // A second layer with equal channel ranges of 150 to 174.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(150 + worldIn.Rand.Next(0, 25), 150 + worldIn.Rand.Next(0, 25), 150 + worldIn.Rand.Next(0, 25), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                }
                // stonefist1 draws its channel jitter from entityIn.World.Rand rather than
                // worldIn.Rand.
                if (spellnameIn.Equals(ESpellNames.stonefist1.ToString()))
                {
                    // Next(25) with one argument returns 0 to 24, the same range as Next(0, 25)
                    // used in the other branches.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(40 + entityIn.World.Rand.Next(25), 105 + entityIn.World.Rand.Next(25), 164 + entityIn.World.Rand.Next(25), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                    // The first channel here runs 0 to 24 and the other two are offset lower than
                    // in the first layer.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(0 + entityIn.World.Rand.Next(25), 70 + entityIn.World.Rand.Next(25), 100 + entityIn.World.Rand.Next(25), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                }
                if (spellnameIn.Equals(ESpellNames.thunderbolt1.ToString()))
                {
                    // Rand.Next(0, 1) always returns 0, so the first channel is always 0 in both
                    // thunderbolt layers.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(0 + worldIn.Rand.Next(0, 1), 230 + worldIn.Rand.Next(0, 25), 230 + worldIn.Rand.Next(0, 25), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                    // Same layout as the layer above, with the second and third channels lowered
                    // to 130 to 154.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(0 + worldIn.Rand.Next(0, 1), 130 + worldIn.Rand.Next(0, 25), 130 + worldIn.Rand.Next(0, 25), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                }
                if (spellnameIn.Equals(ESpellNames.coldsnap1.ToString()))
                {
                    // The third channel only varies from 0 to 4.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(200 + worldIn.Rand.Next(0, 50), 205 + worldIn.Rand.Next(0, 25), 0 + worldIn.Rand.Next(0, 5), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                    // Fixed channels of 240, 240, 240 give this layer no colour jitter at all.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(240, 240, 240, 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                }
                if (spellnameIn.Equals(ESpellNames.wealdburst1.ToString()))
                {
                    // The third channel is always 255.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(0 + worldIn.Rand.Next(0, 25), 210 + worldIn.Rand.Next(0, 25), 255, 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                    // Same first two channel ranges as the layer above, with the third channel
                    // lowered to 105 to 129.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(0 + worldIn.Rand.Next(0, 25), 210 + worldIn.Rand.Next(0, 25), 105 + worldIn.Rand.Next(0, 25), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                }
                if (spellnameIn.Equals(ESpellNames.shadowbolt1.ToString()))
                {
                    // The second channel varies only from 0 to 4.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(150 + worldIn.Rand.Next(0, 25), 0 + worldIn.Rand.Next(0, 5), 135 + worldIn.Rand.Next(0, 25), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                    // All three channels draw 0 to 24, which makes this the darkest layer of any
                    // spell here.
                    worldIn.SpawnParticles(particlequanity * 1,
                    Vintagestory.API.MathTools.ColorUtil.ColorFromRgba(0 + worldIn.Rand.Next(0, 25), 0 + worldIn.Rand.Next(0, 25), 0 + worldIn.Rand.Next(0, 25), 128),
                    startPos,
                    endPos,
                    new Vintagestory.API.MathTools.Vec3f(-1.25f, -1.25f, -1.25f),
                    new Vintagestory.API.MathTools.Vec3f(1.25f, 1.25f, 1.25f),
                    0.25f,
                    0,
                    (0.0625f + (float)worldIn.Rand.NextDouble() * 0.25f) / 2.0f,
                    Vintagestory.API.Common.EnumParticleModel.Quad);
                }
            }
        }

        /// <summary>
        /// Draws two orbiting ring emitters around the user while a scroll is being used, tinted by
        /// scroll tier. The tier flags are written on every call, before the spawn roll, so the
        /// stored properties match the latest tier even on calls that spawn nothing.
        /// </summary>
        public void SpawnParticleItemUseStep(Vintagestory.API.Common.IWorldAccessor worldIn, Vintagestory.API.Common.Entities.Entity entityIn, bool final, int scrolltierIn)
        {
            // A new Random is made on each call; its draws are multiplied by Y and V below, which
            // are both zero.
            System.Random Asdf = new();
            Vintagestory.API.Common.Entities.EntityPos position = entityIn.Pos;

            // Tiers 0 to 4 each set exactly one of the five flags on both rings, with 0 selecting
            // the failure flag. Any other value leaves the flags as the previous call left them.
            if (scrolltierIn == 0)
            {
                particleItemInertRing1.IsAuraTier1 = false;
                particleItemInertRing1.IsAuraTier2 = false;
                particleItemInertRing1.IsAuraTier3 = false;
                particleItemInertRing1.IsAuraTier4 = false;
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
            // Same gate as the projectile trail: the final call always emits, and otherwise about
            // one call in five does.
            if (final || worldIn.Rand.NextDouble() > 0.80)
            {
                // With Y and V both zero, x is always 0.7 and y is always 0.
                float X = 0.7f;
                float Y = 0f;
                float Z = 0f;
                float V = 0f;


                float x = X + (float)Asdf.NextDouble() * Y;
                float y = Z + (float)Asdf.NextDouble() * V;

                double time; double time2; double distance;

                // counter_Generic is advanced twice per spawning call, so the angle steps 0.15
                // radians each time; counter values 0, 2 and 4 give time 0, 0.15 and 0.3. Calls
                // that fail the roll do not move it.
                time = this.counter_Generic++ * (0.075f);
                time2 = this.counter_Generic++ * (0.075f);
                // sqrt(0.7² + 0²) = 0.7, so the orbit radius is always 0.7.
                distance = (double)Math.Sqrt((x * x) + (y * y));

                // Sin on X and Cos on Z place ring 1 on a horizontal circle of that radius around
                // the entity, at the entity's own height.
                this.particleItemInertRing1.BasePos.Set(position.X + Math.Sin(time) * distance, position.Y, position.Z + Math.Cos(time) * distance);
                // Ring 1 keeps quantity 0.5 in both modes; only ring 2 follows reduced mode.
                this.particleItemInertRing1.QuantityMul = 0.5f;
                // Ring 2 shares ring 1's angle but rises by (counter % 7) × 0.25, which is 0 to
                // 1.5, read after both increments. For example, a counter of 9 gives 2 × 0.25 =
                // 0.5.
                this.particleItemInertRing2.BasePos.Set(position.X + Math.Sin(time) * distance, position.Y + (this.counter_Generic % (7) * 0.25), position.Z + Math.Cos(time) * distance);
                float particlequanity = 0.5f;

                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    particlequanity = 0.05f;
                }
                this.particleItemInertRing2.QuantityMul = particlequanity;
                // Both rings spawn from the same property objects every time, so the tier flags,
                // positions and quantities set above are the values used for this spawn.
                worldIn.SpawnParticles(this.particleItemInertRing1, null);
                worldIn.SpawnParticles(this.particleItemInertRing2, null);
            }
        }

        /// <summary>
        /// Emits a one-off burst when scroll use ends, tinted by tier the same way as the rings,
        /// and carrying the user's current motion.
        /// </summary>
        public void SpawnParticleItemUseStop(Vintagestory.API.Common.IWorldAccessor worldIn, Vintagestory.API.Common.Entities.Entity entityIn, bool final, int scrolltierIn)
        {
            Vintagestory.API.Common.Entities.EntityPos position = entityIn.Pos;

            // As with the rings, tiers 0 to 4 set exactly one flag, and any other value keeps the
            // flags from the previous call.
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
            // The usual gate: the final call always emits, and otherwise roughly one call in five
            // does.
            if (final || worldIn.Rand.NextDouble() > 0.80)
            {
                // The burst is centred exactly on the entity, with no offset.
                this.particleItemInertBurst.BasePos.Set(position.X, position.Y, position.Z);
                // Horizontal motion is scaled by 20, while vertical motion is passed unscaled; for
                // example, Motion.X of 0.05 becomes 1.0.
                this.particleItemInertBurst.AddVelocity.Set((float)position.Motion.X * 20, (float)position.Motion.Y, (float)position.Motion.Z * 20);
                // AddPos is reset to zero on each burst so that no earlier value carries over into
                // it.
                this.particleItemInertBurst.AddPos.Set(0, 0, 0);
                // The burst quantity is 2 per spawn, or 1 in reduced mode, which only halves the
                // burst rather than cutting it to a tenth like the trails.
                float particlequanity = 2f;

                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    particlequanity = 1f;
                }
                this.particleItemInertBurst.QuantityMul = particlequanity;

                // The same property object is spawned thirty times, so the total output scales as
                // 30 × QuantityMul.
                for (int i = 0; i < 30; i++)
                {
                    worldIn.SpawnParticles(this.particleItemInertBurst, null);
                }
            }
        }

        /// <summary>
        /// Adds a ground burst only while markofthezephyr1 is the selected spell; any other name
        /// does nothing. selectedspellIn must be non-null.
        /// </summary>
        public void SpawnParticleSpellEffectsForMarkOfTheZephyr(Vintagestory.API.Common.IWorldAccessor worldIn, Vintagestory.API.Common.Entities.Entity entityIn, string selectedspellIn, bool final)
        {
            if (selectedspellIn.Equals(ESpellNames.markofthezephyr1.ToString()))
            {
                // This roll uses the entity's world random, with the same one-in-five gate as the
                // other methods.
                if (final || entityIn.World.Rand.NextDouble() > 0.80)
                {
                    // The colour is passed as the name string of EParticleSpellColors.teal, and
                    // the numeric arguments are forwarded unchanged to GenerateBottomBurstType1.
                    GenerateBottomBurstType1(worldIn, entityIn, dravolor.src.system.enums.EParticleSpellColors.teal.ToString(),
                        0.75f, 5.05f, 0.5f, 100);
                }
            }
        }
    }
}
