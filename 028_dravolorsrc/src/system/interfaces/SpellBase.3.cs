/*
 * Client-side particle effects and world-editing block pulses for the transmutation and dig
 * spells, plus string checks that rank transmutation spell ids by tier. Each particle method
 * builds one AdvancedParticleProperties object and mutates it on every loop pass. Each pass places
 * the spawn point on a sphere around a center and spawns particles there; when the effect is
 * finished, it also aims their velocity at that center. The pulse methods work out a box from the
 * target position plus two offsets and walk it with a caching block accessor. They skip null or
 * locked blocks and write any replacement through the world's own block accessor. The switch
 * labels in the pulses are string literals, so they must stay equal to the spell ids that callers
 * pass in.
 */
using dravolor.src.common;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.interfaces
{
    public abstract partial class SpellBase : ISpell
    {
        /// <summary>
        /// Spawns maxloopIn rounds of fixed-colour particles on a sphere of radius radiusIn around
        /// the centre of blockposIn. The colour is converted to HSV once, before the loop, because
        /// it does not vary between passes.
        /// </summary>
        protected void TrySpawnSphereCompletionParticlesInner(EntityPlayer player, int maxloopIn, bool finishedIn, BlockPos blockposIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
        {
            // SERVER never does particles
            if (player.World.Side.IsServer()) return;

            BlockPos blockpos = blockposIn;
            int r = rIn;
            int g = gIn;
            int b = bIn;
            int a = aIn;

            // Convert the base color to HSV once
            int[] baseHsv = ColorUtil.RgbToHsvInts(r, g, b);

            // Build once, reuse
            var particleProps = new AdvancedParticleProperties
            {
                HsvaColor = new NatFloat[]
                {
            NatFloat.createUniform(baseHsv[0], 0),
            NatFloat.createUniform(baseHsv[1], 0),
            NatFloat.createUniform(baseHsv[2], 0),
            NatFloat.createUniform(a, 0)
                },
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[]
                {
            NatFloat.createUniform(-0.2f, 0.4f),
            NatFloat.createUniform(-0.2f, 0.4f),
            NatFloat.createUniform(-0.2f, 0.4f),
                },
                VelocityEvolve = new EvolvingNatFloat[]
                {
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                },
                Size = NatFloat.createUniform(0.35f, 0.12f),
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

            // Apply animationless random modifications ONCE
            particleProps.Quantity.avg = 1.2f;
            particleProps.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2;
            particleProps.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5f) / 4;
            particleProps.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5f) / 4;
            particleProps.Velocity = new NatFloat[]
            {
        NatFloat.createUniform(-0.4f, 0.8f),
        NatFloat.createUniform(-0.4f, 0.8f),
        NatFloat.createUniform(-0.4f, 0.8f),
            };
            // Zeroing the position variance removes spread around basePos, so every particle
            // starts exactly on the sphere point chosen for its pass.
            particleProps.PosOffset[0].var = 0f;
            particleProps.PosOffset[1].var = 0f;
            particleProps.PosOffset[2].var = 0f;

            var worldPos = blockpos.ToVec3d();

            // The same particleProps instance is reused on every pass. Anything a pass changes,
            // such as basePos or, when finished, Velocity and LifeLength, is still set when the
            // next pass spawns.
            for (int i = 0; i < maxloopIn; i++)
            {
                // The block position is a corner, so adding 0.5 on each axis gives the block's
                // centre. For block (10, 64, -3) the centre is (10.5, 64.5, -2.5).
                Vec3d center = blockpos.ToVec3d().Add(0.5, 0.5, 0.5);

                // random sphere direction
                Vec3f directionVector = new Vec3f(
                    (float)((player.Api.World.Rand.NextDouble()) - 0.5),
                    (float)((player.Api.World.Rand.NextDouble()) - 0.5),
                    (float)((player.Api.World.Rand.NextDouble()) - 0.5)
                ).Normalize();

                // Every spawn point sits at exactly this distance from the centre. With radiusIn
                // 0.25 and direction (1, 0, 0), the block above spawns at (10.75, 64.5, -2.5).
                float offset = radiusIn;

                Vec3d pos = center.AddCopy(
                    directionVector.X * offset,
                    directionVector.Y * offset,
                    directionVector.Z * offset
                );

                // set spawn origin
                particleProps.basePos.Set(pos.X, pos.Y, pos.Z);

                // direction from spawn → center
                Vec3f particleMoveDirection = new Vec3f(
                    (float)(center.X - pos.X),
                    (float)(center.Y - pos.Y),
                    (float)(center.Z - pos.Z)
                ).Normalize();

                // In the finished branch the particles are aimed along the unit vector from the
                // spawn point back to the centre. They also live longer than the default 0.05 ±
                // 0.05 seconds.
                if (finishedIn)
                {
                    float randomvelocity = 0f * (float)player.Api.World.Rand.NextDouble();
                    Vec3f vel = particleMoveDirection * randomvelocity;

                    particleProps.Velocity[0].avg = vel.X;
                    particleProps.Velocity[1].avg = vel.Y;
                    particleProps.Velocity[2].avg = vel.Z;

                    // A life of 0.3 ± 0.1 replaces the short default. Because the object is
                    // shared, this longer life also applies to every later pass.
                    particleProps.LifeLength = NatFloat.createUniform(0.3f, 0.1f);
                    particleProps.TerrainCollision = false;
                    // This GravityEffect has the opposite sign to the default of 0, so gravity
                    // acts on these particles in reverse. TerrainCollision is off, so blocks do
                    // not stop them.
                    particleProps.GravityEffect = NatFloat.createUniform(-1.9f, 0.3f);
                }

                // Each call spawns Quantity particles (average 1.2) from the current basePos. Only
                // the client reaches this line, because the server returned at the top.
                player.World.SpawnParticles(particleProps);
            }
        }

        /// <summary>
        /// Plays the completion burst for a transmutation. It picks one near-white colour: each RGB
        /// channel is 170 plus Rand.Next(50), giving 170–219, and alpha is 220 plus Rand.Next(35),
        /// giving 220–254. Both sphere calls use that same colour.
        /// </summary>
        protected void TrySpawnTransmutationCompletedParticles(IWorldAccessor worldIn, BlockPos targetposIn, EntityPlayer playerIn)
        {
            // world is Server or Client based on caller contract; SERVER will no-op
            int randomplusr = 170 + worldIn.Api.World.Rand.Next(50);
            int randomplusg = 170 + worldIn.Api.World.Rand.Next(50);
            int randomplusb = 170 + worldIn.Api.World.Rand.Next(50);
            int randomplusa = 220 + worldIn.Api.World.Rand.Next(35);

            // Runs first: 50 passes at radius 0.75 in the finished state, using the same colour as
            // the inner sphere below.
            TrySpawnSphereCompletionParticlesOuter(playerIn, 50, true, targetposIn, randomplusr, randomplusg, randomplusb, randomplusa, 0.75f);
            // Runs second: 15 passes on a smaller 0.25 sphere around the same block centre.
            TrySpawnSphereCompletionParticlesInner(playerIn, 15, true, targetposIn, randomplusr, randomplusg, randomplusb, randomplusa, 0.25f);
        }

        /// <summary>
        /// Replaces blocks inside the box from targetposIn + minoffetIn to targetposIn +
        /// maxoffetIn. The rules for the replacement depend on spellidIn. Each replacement comes
        /// from a field of ModSystemWorldMagic.
        /// </summary>
        protected void TriggerTransmutationPulse(IWorldAccessor worldIn, BlockPos targetposIn, EntityPlayer playerIn, Vec3i minoffetIn, Vec3i maxoffetIn, string spellidIn, int customchargeamountIn)
        {
            IWorldAccessor world = worldIn;
            Vec3i minoffset = minoffetIn;
            Vec3i maxoffset = maxoffetIn;
            string spellid = spellidIn;
            // The caching accessor is used only to read blocks during the walk. Changes are
            // written through world.BlockAccessor at the end of the callback.
            var blockAccess = world.GetCachingBlockAccessor(synchronize: false, relight: false);
            // worldMagic is fetched from the player's Api, not from worldIn. Its item, fluid,
            // gasblock, block and provider fields must be set before any case that uses them is
            // reached.
            ModSystemWorldMagic worldMagic = playerIn.Api.ModLoader.GetModSystem<ModSystemWorldMagic>();

            // Both corners are offset copies, so targetposIn itself is not changed. For target (0,
            // 64, 0), min (-1, -1, -1) and max (1, 1, 1), the walk covers a 3×3×3 region around
            // the target.
            BlockPos startpos = targetposIn.AddCopy(minoffset.X, minoffset.Y, minoffset.Z);
            BlockPos endpos = targetposIn.AddCopy(maxoffset.X, maxoffset.Y, maxoffset.Z);
            string spell = spellid;

            // If no caching accessor is returned, the method does nothing and no blocks change.
            if (blockAccess != null)
            {
                bool triggeredbasicinteraction = false;
                // Begin is called once before WalkBlocks, so the walk starts a fresh caching pass.
                blockAccess.Begin();

                blockAccess.WalkBlocks(startpos, endpos, (block, x, y, z) =>
                {
                    if (block != null)
                    {
                        // Blocks reported as locked are never read for replacement or written,
                        // whatever the spell.
                        if (!SpellTransmutateEvents.IsLockedBlock(world, block, x, y, z))
                        {
                            // The block being visited is kept here. The write at the end happens
                            // only when a case has put a different Block reference into block.
                            Block originalBlock = block;
                            // An id that matches none of the cases leaves block unchanged, so
                            // nothing is written for that position.
                            switch (spell)
                            {
                                // These labels are compared with ordinal equality, so
                                // "transmutation1" here must match
                                // ESpellNames.transmutation1.ToString() exactly.
                                case "transmutation1":
                                    // all dirt/etc types in the earth column are always the same
                                    // so if we clicked on "dirt", we check if we have a custom rock
                                    // and turn all other dirt into that custom rock
                                    if (block.FirstCodePart().Contains("rock") || (block.FirstCodePart().Contains("sand")) || (block.FirstCodePart().Contains("gravel")))
                                    {
                                        // Rock, sand and gravel are converted only when a custom
                                        // rock is present. Without one, these blocks stay as they
                                        // are. Water, air and wood are converted without that
                                        // check.
                                        if (SpellTransmutateEvents.IsCustomRockPresent(worldMagic))
                                        {
                                            block = worldMagic.item.Block;
                                            customchargeamountIn++;
                                            triggeredbasicinteraction = true;
                                        }
                                    } else if (block.FirstCodePart().Contains("water"))
                                    {
                                        // The match is a substring test on the first code part, so
                                        // any code whose first part contains "water" qualifies.
                                        block = worldMagic.fluid.Block;
                                        customchargeamountIn++;
                                        triggeredbasicinteraction = true;
                                    }
                                    else if (block.FirstCodePart().Contains("air"))
                                    {
                                        block = worldMagic.gasblock.Block;
                                        customchargeamountIn++;
                                        triggeredbasicinteraction = true;
                                    }
                                    else if (block.Variant.ContainsKey("wood"))
                                    {
                                        block = worldMagic.block.Block;
                                        customchargeamountIn++;
                                        triggeredbasicinteraction = true;
                                    }

                                        break;
                                // Draws a separate roll for each block in the box, so one pulse
                                // can send different blocks to different target groups.
                                case "transmutation2":
                                    int TargetElement = 0;
                                    // A new System.Random is created for every visited block, not
                                    // taken from world.Rand.
                                    System.Random random = new System.Random();
                                    // The roll is 0–99. Tracing the tests below: 0–51 and 80 leave
                                    // TargetElement at 0, 52–79 give 1, 81–90 give 2, and 91–99
                                    // give 3.
                                    int amount = random.Next(100);

                                    if (amount <= 50) TargetElement = 0; // Target Homogeneous Material - Common
                                    if (amount > 51 && amount < 80) TargetElement = 1; // Target Rare Materials - Common
                                    if (amount > 80 && amount <= 90) TargetElement = 2; // Target Heterogeneous Material - Uncommon
                                    if (amount > 90) TargetElement = 3; // Target Unique Material - Unique

                                    // Group 0 has no material test. Any unlocked block that rolls
                                    // into it is replaced and counted, whatever kind of block it
                                    // is.
                                    if (TargetElement == 0)
                                    {
                                        // Here the check is for a "rock" variant key, unlike
                                        // transmutation1, which tests for the substring "rock" in
                                        // the first code part.
                                        if (block.Variant.ContainsKey("rock")) block = worldMagic.item.Block;
                                        else block = worldMagic.block.Block;
                                        customchargeamountIn++;
                                        triggeredbasicinteraction = true;
                                    }
                                    else if (TargetElement == 1)
                                    {
                                        // For groups 1 to 3, a block that fails its material test
                                        // is left alone, even though the roll picked that group.
                                        if (SpellTransmutateEvents.IsRareMaterial(block))
                                        {
                                            block = worldMagic.provider.Block;
                                            customchargeamountIn++;
                                            triggeredbasicinteraction = true;
                                        }
                                    }
                                    else if (TargetElement == 2)
                                    {
                                        if (SpellTransmutateEvents.IsHeterogeneousMaterial(block))
                                        {
                                            block = worldMagic.fluid.Block;
                                            customchargeamountIn++;
                                            triggeredbasicinteraction = true;
                                        }
                                    }
                                    else if (TargetElement == 3)
                                    {
                                        if (SpellTransmutateEvents.IsUniqueMaterial(block))
                                        {
                                            block = worldMagic.gasblock.Block;
                                            customchargeamountIn++;
                                            triggeredbasicinteraction = true;
                                        }
                                    }
                                    break;

                                case "transmutation3":

                                    // This case changes no block, so block still equals
                                    // originalBlock and the write below is skipped.
                                    triggeredbasicinteraction = true;
                                    break;
                            }
                            // The check compares references. The write goes to a new BlockPos at
                            // (x, y, z), and the old block at that spot is overwritten by SetBlock
                            // with the replacement's id.
                            if (block != null && block != originalBlock) world.BlockAccessor.SetBlock(block.BlockId, new BlockPos(x, y, z));
                        }
                    }
                }, true);
            }
        }

        /// <summary>
        /// The comparison is case-sensitive. It calls Equals on spellIn, so a null spellIn throws
        /// NullReferenceException.
        /// </summary>
        protected bool IsSpellTransmutation1(string spellIn)
        {
            return spellIn.Equals(ESpellNames.transmutation1.ToString());
        }
        protected bool IsSpellTransmutation2(string spellIn)
        {
            return spellIn.Equals(ESpellNames.transmutation2.ToString());
        }
        protected bool IsSpellTransmutation3(string spellIn)
        {
            return spellIn.Equals(ESpellNames.transmutation3.ToString());
        }
        /// <summary>
        /// True for all three transmutation ids. For example, "transmutation2" passes this check
        /// and the tier 2 check, but not the tier 3 check.
        /// </summary>
        protected bool TransmutationIsTier1OrHigher(string spellIn)
        {
            if (spellIn.Equals(ESpellNames.transmutation1.ToString())
                || spellIn.Equals(ESpellNames.transmutation2.ToString())
                || spellIn.Equals(ESpellNames.transmutation3.ToString()))
                return true;
            return false;
        }
        /// <summary>
        /// True only for transmutation2 and transmutation3. "transmutation1" returns false.
        /// </summary>
        protected bool TransmutationIsTier2OrHigher(string spellIn)
        {
            if (spellIn.Equals(ESpellNames.transmutation2.ToString())
                || spellIn.Equals(ESpellNames.transmutation3.ToString()))
                return true;
            return false;
        }
        /// <summary>
        /// Only transmutation3 passes, so this is the same test as IsSpellTransmutation3.
        /// </summary>
        protected bool TransmutationIsTier3OrHigher(string spellIn)
        {
            if (spellIn.Equals(ESpellNames.transmutation3.ToString()))
                return true;
            return false;
        }

        /// <summary>
        /// Clears blocks inside the box from targetposIn + minoffetIn to targetposIn + maxoffetIn.
        /// Each dig tier adds block kinds to the one before it. Every removal has to pass the
        /// land-claim check for the casting player.
        /// </summary>
        protected void TriggerDigPulse(IWorldAccessor worldIn, BlockPos targetposIn, EntityPlayer playerIn, Vec3i minoffetIn, Vec3i maxoffetIn, string spellidIn)
        {
            IWorldAccessor world = worldIn;
            Vec3i minoffset = minoffetIn;
            Vec3i maxoffset = maxoffetIn;
            string spellid = spellidIn;
            var blockAccess = world.GetCachingBlockAccessor(synchronize: false, relight: false);
            // The mod system is passed to DropBlockContents for each removed block.
            ModSystemWorldMagic facetSys = playerIn.Api.ModLoader.GetModSystem<ModSystemWorldMagic>();

            // This is the IPlayer attached to the entity. The claim check below uses it.
            var player = playerIn.Player;
            BlockPos startpos = targetposIn.AddCopy(minoffset.X, minoffset.Y, minoffset.Z);
            BlockPos endpos = targetposIn.AddCopy(maxoffset.X, maxoffset.Y, maxoffset.Z);
            string spell = spellid;

            if (blockAccess != null)
            {
                blockAccess.Begin();

                blockAccess.WalkBlocks(startpos, endpos, (block, x, y, z) =>
                {
                    if (block != null)
                    {
                        // This reuses the transmutation lock test, so blocks locked for
                        // transmutation are also safe from digging.
                        if (!SpellTransmutateEvents.IsLockedBlock(world, block, x, y, z))
                        {
                            // Starts false for each block. Only a matching tier case or the claim
                            // check can change it.
                            bool replaceBlock = false;
                            switch (spell)
                            {
                                // The lowest tier removes only blocks that IsBreakableOreBlock
                                // accepts.
                                case "dig1":
                                    if (SpellDigTunnelEvents.IsBreakableOreBlock(block))
                                    {
                                        replaceBlock = true;
                                    }
                                    break;

                                // Adds stone to what dig1 removes.
                                case "dig2":
                                    if (SpellDigTunnelEvents.IsBreakableOreBlock(block)
                                        || SpellDigTunnelEvents.IsBreakableStoneBlock(block))
                                    {
                                        replaceBlock = true;
                                    }
                                    break;

                                // Adds gravel and sand to what dig2 removes.
                                case "dig3":
                                    if (SpellDigTunnelEvents.IsBreakableOreBlock(block)
                                        || SpellDigTunnelEvents.IsBreakableStoneBlock(block)
                                        || SpellDigTunnelEvents.IsBreakableGravelSandBlock(block))
                                    {
                                        replaceBlock = true;
                                    }
                                    break;
                            }

                            // The claim check runs after the tier switch, so it can veto any tier.
                            // A position where the player lacks BuildOrBreak access is never
                            // cleared.
                            if (!worldIn.Claims.TryAccess(player, new BlockPos(x, y, z), EnumBlockAccessFlags.BuildOrBreak))
                                replaceBlock = false;

                            if (replaceBlock)
                            {
                                BlockPos blockpos = new BlockPos(x, y, z);
                                // Drops are handled before the block is cleared, while the
                                // position still holds the original block.
                                SpellDigTunnelEvents.DropBlockContents(facetSys, world, block, blockpos);
                                // Block id 0 is the engine's air block, so this empties the
                                // position.
                                world.BlockAccessor.SetBlock(0, blockpos);
                            }
                        }
                    }
                }, true);
            }
        }

        /// <summary>
        /// Spawns maxloopIn rounds of particles on a sphere of radius radiusIn, centred 0.5 above
        /// blockposIn. Each pass picks its own colour, and the caller sets the particle size
        /// through size1In (average) and size2In (variance).
        /// </summary>
        protected void TrySpawnParticlesEntitySelectionSphere(EntityPlayer player, int maxloopIn, bool finishedIn, float velocityIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn, float size1In, float size2In)
        {
            // SERVER never does particles
            if (player.World.Side.IsServer()) return;

            // blockposIn is already a precise Vec3d, such as an entity position. The centre below
            // moves only on Y, unlike the block-centred sphere above, which adds 0.5 on all three
            // axes.
            Vec3d blockpos = blockposIn;

            // Build particle properties once
            var particleProps = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[]
                {
            NatFloat.createUniform(-0.2f, 0.4f),
            NatFloat.createUniform(-0.2f, 0.4f),
            NatFloat.createUniform(-0.2f, 0.4f),
                },
                VelocityEvolve = new EvolvingNatFloat[]
                {
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                },
                Size = NatFloat.createUniform(size1In, size2In),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                VertexFlags = 250,
                GravityEffect = NatFloat.createUniform(0f, 0),
                LifeLength = NatFloat.createUniform(0.05f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            // Animationless mods
            particleProps.Quantity.avg = 1.2f;
            // No positional spread is used, so each particle starts exactly on its sphere point.
            particleProps.PosOffset[0].var = 0f;
            particleProps.PosOffset[1].var = 0f;
            particleProps.PosOffset[2].var = 0f;

            // The object is shared across passes. If finishedIn is true, the velocity and lifetime
            // set on one pass stay in place until the next pass overwrites them.
            for (int i = 0; i < maxloopIn; i++)
            {
                // Rand.Next(n) returns 0 to n−1, so the red channel ranges from rIn to rIn +
                // randomrIn − 1. For example, rIn 100 with randomrIn 40 gives 100–139. A random
                // range of 0 adds nothing, and a negative one throws ArgumentOutOfRangeException.
                int usercolorr = rIn + player.World.Rand.Next(randomrIn);
                int usercolorg = gIn + player.World.Rand.Next(randomgIn);
                int usercolorb = bIn + player.World.Rand.Next(randombIn);
                int usercolora = aIn + player.World.Rand.Next(randomaIn);
                // The conversion runs on every pass because the colour changes from pass to pass.
                // Alpha is not converted; it goes straight into the fourth HSVA slot.
                int[] hsv = ColorUtil.RgbToHsvInts(usercolorr, usercolorg, usercolorb);

                // A new colour array is assigned on each pass, so particles from earlier spawn
                // calls keep the colour they were given.
                particleProps.HsvaColor = new NatFloat[]
                {
            NatFloat.createUniform(hsv[0], 0),
            NatFloat.createUniform(hsv[1], 0),
            NatFloat.createUniform(hsv[2], 0),
            NatFloat.createUniform(usercolora, 0),
                };

                // spawn offset
                Vec3d center = blockpos.AddCopy(0, 0.5, 0);

                // Random sphere spawn direction
                Vec3f directionVector = new Vec3f(
                    (float)((player.Api.World.Rand.NextDouble()) - 0.5),
                    (float)((player.Api.World.Rand.NextDouble()) - 0.5),
                    (float)((player.Api.World.Rand.NextDouble()) - 0.5)
                ).Normalize();

                // The spawn point is radiusIn from the centre along a normalized random direction,
                // so the points lie on the sphere's surface.
                float offset = radiusIn;

                Vec3d pos = center.AddCopy(
                    directionVector.X * offset,
                    directionVector.Y * offset,
                    directionVector.Z * offset
                );

                // basePos is the only position input for this pass's spawn.
                particleProps.basePos.Set(pos.X, pos.Y, pos.Z);

                // direction from spawn → center
                Vec3f particleMoveDirection = new Vec3f(
                    (float)(center.X - pos.X),
                    (float)(center.Y - pos.Y),
                    (float)(center.Z - pos.Z)
                ).Normalize();

                // velocity sphere shrink animation
                if (finishedIn)
                {
                    // The speed toward the centre is velocityIn times a value in [0, 1). With
                    // velocityIn 2, a particle moves inward at between 0 and 2 along the unit
                    // direction.
                    float randomvelocity = velocityIn * (float)player.Api.World.Rand.NextDouble();
                    Vec3f vel = particleMoveDirection * randomvelocity;

                    particleProps.Velocity[0].avg = vel.X;
                    particleProps.Velocity[1].avg = vel.Y;
                    particleProps.Velocity[2].avg = vel.Z;

                    // The finished state extends life from the default 0.05 ± 0.05 to 0.25 ± 0.05.
                    // TerrainCollision is off, so particles pass through blocks on their way to
                    // the centre.
                    particleProps.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    particleProps.TerrainCollision = false;
                }

                // When finishedIn is false, the initial velocity is used instead, uniform(-0.2,
                // 0.4) on each axis.
                player.World.SpawnParticles(particleProps);
            }
        }

        /// <summary>
        /// Works the same way as the overload above, except that the particle size is fixed at 0.14
        /// ± 0.12 instead of being passed in.
        /// </summary>
        protected void TrySpawnParticlesEntitySelectionSphere(EntityPlayer player, int maxloopIn, bool finishedIn, float velocityIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            // SERVER never does particles
            if (player.World.Side.IsServer()) return;

            Vec3d blockpos = blockposIn;

            // Build particle properties once
            var particleProps = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[]
                {
            NatFloat.createUniform(-0.2f, 0.4f),
            NatFloat.createUniform(-0.2f, 0.4f),
            NatFloat.createUniform(-0.2f, 0.4f),
                },
                VelocityEvolve = new EvolvingNatFloat[]
                {
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                },
                Size = NatFloat.createUniform(0.14f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                VertexFlags = 250,
                GravityEffect = NatFloat.createUniform(0f, 0),
                LifeLength = NatFloat.createUniform(0.05f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            // Animationless mods
            particleProps.Quantity.avg = 1.2f;
            particleProps.PosOffset[0].var = 0f;
            particleProps.PosOffset[1].var = 0f;
            particleProps.PosOffset[2].var = 0f;

            // Each pass picks a colour, turns it into HSVA, places a sphere point and spawns,
            // following the same rules as the other overload.
            for (int i = 0; i < maxloopIn; i++)
            {
                int usercolorr = rIn + player.World.Rand.Next(randomrIn);
                int usercolorg = gIn + player.World.Rand.Next(randomgIn);
                int usercolorb = bIn + player.World.Rand.Next(randombIn);
                int usercolora = aIn + player.World.Rand.Next(randomaIn);
                int[] hsv = ColorUtil.RgbToHsvInts(usercolorr, usercolorg, usercolorb);

                particleProps.HsvaColor = new NatFloat[]
                {
            NatFloat.createUniform(hsv[0], 0),
            NatFloat.createUniform(hsv[1], 0),
            NatFloat.createUniform(hsv[2], 0),
            NatFloat.createUniform(usercolora, 0),
                };

                // spawn offset
                Vec3d center = blockpos.AddCopy(0, 0.5, 0);

                // Random sphere spawn direction
                Vec3f directionVector = new Vec3f(
                    (float)((player.Api.World.Rand.NextDouble()) - 0.5),
                    (float)((player.Api.World.Rand.NextDouble()) - 0.5),
                    (float)((player.Api.World.Rand.NextDouble()) - 0.5)
                ).Normalize();

                float offset = radiusIn;

                Vec3d pos = center.AddCopy(
                    directionVector.X * offset,
                    directionVector.Y * offset,
                    directionVector.Z * offset
                );

                particleProps.basePos.Set(pos.X, pos.Y, pos.Z);

                // direction from spawn → center
                Vec3f particleMoveDirection = new Vec3f(
                    (float)(center.X - pos.X),
                    (float)(center.Y - pos.Y),
                    (float)(center.Z - pos.Z)
                ).Normalize();

                // velocity sphere shrink animation
                if (finishedIn)
                {
                    // The speed toward the centre is velocityIn times a value in [0, 1), along the
                    // unit vector from the spawn point to the centre.
                    float randomvelocity = velocityIn * (float)player.Api.World.Rand.NextDouble();
                    Vec3f vel = particleMoveDirection * randomvelocity;

                    particleProps.Velocity[0].avg = vel.X;
                    particleProps.Velocity[1].avg = vel.Y;
                    particleProps.Velocity[2].avg = vel.Z;

                    particleProps.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    particleProps.TerrainCollision = false;
                }

                player.World.SpawnParticles(particleProps);
            }
        }

        /// <summary>
        /// The burst at the end of an entity sphere effect. It uses larger particles (0.35 ± 0.12)
        /// that shrink faster, with a SizeEvolve of -0.4. The base life is 0.35 ± 0.05, and in the
        /// finished state the inward pull is much stronger.
        /// </summary>
        protected void TrySpawnParticlesEntityCompletionSphere(EntityPlayer player, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            // ***************************************
            // 1) SERVER SIDE → DO NOTHING
            // ***************************************
            if (player.World.Side.IsServer())
                return;

            // Client-only particle logic below

            Vec3d blockpos = blockposIn;

            // build particle properties ONCE (not per loop!)
            var particleProps = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[]
                {
            NatFloat.createUniform(-0.2f, 0.4f),
            NatFloat.createUniform(-0.2f, 0.4f),
            NatFloat.createUniform(-0.2f, 0.4f),
                },
                VelocityEvolve = new EvolvingNatFloat[]
                {
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                },
                Size = NatFloat.createUniform(0.35f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                VertexFlags = 250,
                GravityEffect = NatFloat.createUniform(0f, 0),
                LifeLength = NatFloat.createUniform(0.35f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            // set animationless mods
            particleProps.Quantity.avg = 1.2f;
            particleProps.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
            particleProps.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2;
            particleProps.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
            particleProps.Velocity = new NatFloat[]
            {
        NatFloat.createUniform(-0.4f, 0.8f),
        NatFloat.createUniform(-0.4f, 0.8f),
        NatFloat.createUniform(-0.4f, 0.8f),
            };
            particleProps.PosOffset[0].var = 0f;
            particleProps.PosOffset[1].var = 0f;
            particleProps.PosOffset[2].var = 0f;

            // Each pass picks a colour in the same way as the selection sphere. The RGB channels
            // run from base to base + random − 1, and alpha is varied the same way.
            for (int i = 0; i < maxloopIn; i++)
            {
                // create slight variation colors once per loop (not per particle)
                int usercolorr = rIn + player.World.Rand.Next(randomrIn);
                int usercolorg = gIn + player.World.Rand.Next(randomgIn);
                int usercolorb = bIn + player.World.Rand.Next(randombIn);
                int usercolora = aIn + player.World.Rand.Next(randomaIn);
                int[] hsv = ColorUtil.RgbToHsvInts(usercolorr, usercolorg, usercolorb);

                particleProps.HsvaColor = new NatFloat[]
                {
            NatFloat.createUniform(hsv[0], 0),
            NatFloat.createUniform(hsv[1], 0),
            NatFloat.createUniform(hsv[2], 0),
            NatFloat.createUniform(usercolora, 0),
                };

                // spawn offset, then choose random spawn around the center
                Vec3d center = blockpos.AddCopy(0, 0.5, 0);
                // This method draws its random values from player.World.Rand, while the
                // selection-sphere overloads draw theirs from player.Api.World.Rand.
                Vec3f directionVector = new Vec3f(
                    (float)((player.World.Rand.NextDouble()) - 0.5),
                    (float)((player.World.Rand.NextDouble()) - 0.5),
                    (float)((player.World.Rand.NextDouble()) - 0.5)
                ).Normalize();

                float offset = radiusIn;

                Vec3d pos = center.AddCopy(
                    directionVector.X * offset,
                    directionVector.Y * offset,
                    directionVector.Z * offset
                );

                particleProps.basePos.Set(pos.X, pos.Y, pos.Z);

                // direction from spawn → center
                Vec3f particleMoveDirection = new Vec3f(
                    (float)(center.X - pos.X),
                    (float)(center.Y - pos.Y),
                    (float)(center.Z - pos.Z)
                ).Normalize();

                // velocity sphere shrink animation
                if (finishedIn)
                {
                    // The speed is 250 times a value in [0, 1) along the unit vector toward the
                    // centre. A draw of 0.5, for example, gives speed 125.
                    float randomvelocity = 250f * (float)player.World.Rand.NextDouble();
                    Vec3f vel = particleMoveDirection * randomvelocity;

                    particleProps.Velocity[0].avg = vel.X;
                    particleProps.Velocity[1].avg = vel.Y;
                    particleProps.Velocity[2].avg = vel.Z;

                    // The finished state shortens life from the base 0.35 to 0.25 ± 0.05, and
                    // terrain collision is turned off.
                    particleProps.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    particleProps.TerrainCollision = false;
                }

                // Client → spawn particles
                player.World.SpawnParticles(particleProps);
            }
        }

        /// <summary>
        /// Fills in some particle fields if they are missing and resets the colour and opacity
        /// evolve fields. The method is static and changes the passed object in place.
        /// </summary>
        public static void EnsureParticleDefaults(AdvancedParticleProperties p)
        {
            // Only a null VelocityEvolve is replaced, with three NoValueSet entries, one for each
            // axis. An existing array is kept as it is.
            if (p.VelocityEvolve == null)
                p.VelocityEvolve = new[] { EvolvingNatFloat.NoValueSet,
                              EvolvingNatFloat.NoValueSet,
                              EvolvingNatFloat.NoValueSet };

            // A null secondary or death particle list becomes an empty array. A non-empty list is
            // left untouched.
            if (p.SecondaryParticles == null) p.SecondaryParticles = Array.Empty<AdvancedParticleProperties>();
            if (p.DeathParticles == null) p.DeathParticles = Array.Empty<AdvancedParticleProperties>();

            // These four fields are overwritten every time, not only when null. Calling this after
            // a builder above would drop its LINEAR -1 fade-out.
            p.OpacityEvolve = EvolvingNatFloat.NoValueSet;
            p.RedEvolve = EvolvingNatFloat.NoValueSet;
            p.GreenEvolve = EvolvingNatFloat.NoValueSet;
            p.BlueEvolve = EvolvingNatFloat.NoValueSet;
        }
    }
}
