/*
 * Changes blocks in a box around a target and draws particle spheres on the client for spells. A
 * transmutation pulse walks the box twice with one caching accessor. The first pass breaks blocks
 * whose transmutation mark the rituals mod system removes, then spawns their drops with oventemp
 * written as 1100. The second pass places the spell's chosen block wherever the first pass removed
 * a transmutation mark from a block that is not a container. A dig pulse turns positions whose
 * alter mark is removed into charged transmutation ore markers, and both pulses clear alter marks
 * as they walk. The sphere helpers build one particle property set and reuse and retint it for
 * every particle they spawn, and EnsureParticleDefaults fills null particle arrays and resets the
 * colour and opacity curves.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.modsystems;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.abstracts
{

    public abstract partial class SpellBase : ISpell
    {


        /// <summary>
        /// Walks the box whose corners are targetposIn plus minoffetIn and targetposIn plus
        /// maxoffetIn. For example, target (10,64,10) with offsets (-2,-1,-2) and (2,1,2) gives
        /// corners (8,63,8) and (12,65,12). Every visited position loses its alter mark, and the
        /// work done at each marked position depends on the transmutation mark list that the
        /// rituals mod system owns. The second pass also needs spellidIn to name a spell registered
        /// in the spell effects mod system.
        /// </summary>
        protected void TriggerTransmutationPulse(
            IWorldAccessor worldIn,
             BlockPos targetposIn,
            EntityPlayer playerIn,
            Vec3i minoffetIn,
            Vec3i maxoffetIn,
            string spellidIn,
            int customchargeamountIn)
        {
            var player = playerIn;
            var spellid = spellidIn;
            var world = worldIn;
            var customchargeamount = customchargeamountIn;

            // This accessor only drives the two walks; every read, break and write inside them
            // goes through world.BlockAccessor instead.
            var BlockAccess = world.GetCachingBlockAccessor(false, false);
            // The rituals mod system holds the alter and transmutation mark lists that both passes
            // remove entries from.
            var WorldMagic = ((Entity)player).Api.ModLoader.GetModSystem<ModSystemRitualsRM>(true);

            //Get offset position
            BlockPos targetposition = targetposIn.AddCopy(minoffetIn.X, minoffetIn.Y, minoffetIn.Z);
            BlockPos targetposition2 = targetposIn.AddCopy(maxoffetIn.X, maxoffetIn.Y, maxoffetIn.Z);

            //Get Spell ID
            var spellname = spellid;
            var tierspell = EParticleSpellEffects.spelltransmutation1.ToString();
            if (tierspell.Contains("1"))
            {
                tierspell = EParticleSpellEffects.spelltransmutation1.ToString();
            }
            else if (tierspell.Contains("2"))
            {
                tierspell = EParticleSpellEffects.spelltransmutation2.ToString();
            }
            else if (tierspell.Contains("3"))
            {
                tierspell = EParticleSpellEffects.spelltransmutation3.ToString();
            }

            // When the world returns no caching accessor, nothing in the box changes and no marks
            // are removed.
            if (BlockAccess != null)
            {
                //Chunks are being processed
                walk = new WalkState { chargedThaumicFoundries = new HashSet<BlockPos>(), context = new WalkContext { playerIn = player, worldIn = world, spellidIn = spellid, WorldMagic = WorldMagic, BlockAccess = BlockAccess, spell = this } };

                // Begin is called once here, and both walks below share the same accessor
                // afterwards.
                BlockAccess.Begin();
                HashSet<BlockPos> transmutedPositions = new HashSet<BlockPos>();
                // First pass: breaks marked blocks and spawns their drops. The flag is captured by
                // both lambdas and never reset, so once any BlockBasicInteraction is met, every
                // later position in this pass and every position in the second pass skips
                // transmutation.
                BlockAccess.WalkBlocks(targetposition, targetposition2, (block, x, y, z) =>
                {
                    BlockPos pos = new BlockPos(x, y, z);
                    // Each block first meets the pedestals and sigils it may trigger, then the
                    // transmutation of its own kind (which charges a thaumic foundry once).
                    walk.context.TriggerPedestalOrSigil(block, x, y, z);
                    RunSpellTransmuteAbility(block, x, y, z, player, spellid, customchargeamount, walk.chargedThaumicFoundries);
                    // The flag is set before the check below, so the position holding the
                    // BlockBasicInteraction is itself skipped as well.
                    if (block is BlockBasicInteraction)
                    {
                        triggeredbasicinteraction = true;
                    }
                    // Alter marks are cleared at every visited position, even after the flag has
                    // stopped transmutation, so the pulse wipes all alter marks inside the box.
                    var ExChargedAlter = WorldMagic.RemoveAlterChargedOrePos(pos);
                    if (triggeredbasicinteraction == false)
                    {
                        // Block changes happen only where the rituals mod system reports that a
                        // transmutation mark was removed at this position; unmarked positions are
                        // left as they are.
                        var ExTransmute = WorldMagic.RemoveTransmutationChargedOrePos(pos);
                        if (ExTransmute)
                        {
                            var blockprocess = world.BlockAccessor.GetBlock(pos);
                            // The breaking player is looked up by uid and cast to IServerPlayer,
                            // so this path expects to run on the server side.
                            var eventxd = (IServerPlayer)((Entity)player).Api.World.PlayerByUid(playerIn.PlayerUID);
                            SpellBase spell = ((Entity)player).Api.ModLoader.GetModSystem<ModSystemSpellEffectsRM>(true).GetSpell(spellname);
                            // Container blocks are never broken nor replaced, but their
                            // transmutation mark has already been removed on the line above.
                            if (blockprocess is not BlockContainer)
                            {
                                transmutedPositions.Add(pos);
                                // Drops are spawned only when BreakBlock reports success for this
                                // position.
                                if (world.BlockAccessor.BreakBlock(pos, eventxd))
                                {
                                    // Any exception while collecting or spawning drops is
                                    // swallowed. It ends the drops for this one block only; the
                                    // block stays broken and the walk moves on.
                                    try
                                    {
                                        // The tool tier comes from the player's mininglevel
                                        // watched attribute, which reads as 0 when the attribute
                                        // is missing.
                                        foreach (var item in world.BlockAccessor.GetBlockDropsWithToolTier(eventxd, ((Entity)player).WatchedAttributes.GetInt("mininglevel"), pos, 0))
                                        {
                                            //Cook Items to start out at max cook-ness
                                            if (item.ItemAttributes != null)
                                            {
                                                // Only stacks that carry item attributes are
                                                // spawned. The oventemp of 1100 is written through
                                                // the clone's own Attributes before it is dropped at
                                                // the broken block's position.
                                                ItemStack itemcopy = item.Clone();
                                                itemcopy.Attributes.SetInt("oventemp", 1100);

                                                // Drop the modified copy
                                                world.SpawnItemEntity(itemcopy, pos, null);
                                            }
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                    else
                    {
                        // This return only ends the callback for the current position. WalkBlocks
                        // still visits the rest of the box, and each visit still clears its alter
                        // mark before reaching this point.
                        return;
                    }

                }, true);
                // Second pass over the same box, run after the first pass finishes. It inherits
                // the flag from the first pass, so a BlockBasicInteraction anywhere in the box
                // turns this whole pass into a no-op.
                BlockAccess.WalkBlocks(targetposition, targetposition2, (block, x, y, z) =>
                {
                    BlockPos pos = new BlockPos(x, y, z);
                    if (block is BlockBasicInteraction)
                    {
                        triggeredbasicinteraction = true;
                    }
                    var ExChargedAlter = WorldMagic.RemoveAlterChargedOrePos(pos);
                    if (triggeredbasicinteraction == false)
                    {
                        var ExTransmute = transmutedPositions.Contains(pos);
                        if (ExTransmute)
                        {
                            // The spell is looked up again for every marked position. spellname
                            // must resolve to a spell, because the result is dereferenced on the
                            // next line without a check.
                            var spell = ((Entity)player).Api.ModLoader.GetModSystem<ModSystemSpellEffectsRM>(true).GetSpell(spellname);
                            // The block placed here is chosen by the spell for this exact
                            // position, so each spell subclass decides what a marked position
                            // becomes; one that names no block leaves the position as it is.
                            var newblock = spell.SubParticleBlockIDInfo(pos);
                            if (newblock != null) world.BlockAccessor.SetBlock(newblock.BlockId, pos);
                        }
                    }
                    else
                    {
                        return;
                    }



                }, true);

            }
        }

        /// <summary>
        /// Exact, case-sensitive match against the transmutation1 enum name. A null spellIn throws,
        /// because Equals is called on it.
        /// </summary>
        protected bool IsSpellTransmutation1(string spellIn)
        {
            ESpellNames spell = ESpellNames.transmutation1;
            var spellstringtocheck = spell.ToString();
            if (spellIn.Equals(spellstringtocheck))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same exact match as above, but against the transmutation2 name only.
        /// </summary>
        protected bool IsSpellTransmutation2(string spellIn)
        {
            ESpellNames spell = ESpellNames.transmutation2;
            var spellstringtocheck = spell.ToString();
            if (spellIn.Equals(spellstringtocheck))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same exact match as above, but against the transmutation3 name only.
        /// </summary>
        protected bool IsSpellTransmutation3(string spellIn)
        {
            ESpellNames spell = ESpellNames.transmutation3;
            var spellstringtocheck = spell.ToString();
            if (spellIn.Equals(spellstringtocheck))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts any of the three transmutation names. For example, "transmutation2" returns true
        /// here and in TransmutationIsTier2OrHigher, but false in TransmutationIsTier3OrHigher.
        /// </summary>
        protected bool TransmutationIsTier1OrHigher(string spellIn)
        {
            ESpellNames spell = ESpellNames.transmutation1;
            ESpellNames spell2 = ESpellNames.transmutation2;
            ESpellNames spell3 = ESpellNames.transmutation3;

            var spellstringtocheck = spell.ToString();
            var spellstringtocheck2 = spell2.ToString();
            var spellstringtocheck3 = spell3.ToString();

            if (spellIn.Equals(spellstringtocheck) || spellIn.Equals(spellstringtocheck2) || spellIn.Equals(spellstringtocheck3))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts the transmutation2 or transmutation3 names, so "transmutation1" returns false
        /// here.
        /// </summary>
        protected bool TransmutationIsTier2OrHigher(string spellIn)
        {
            ESpellNames spell2 = ESpellNames.transmutation2;
            ESpellNames spell3 = ESpellNames.transmutation3;

            var spellstringtocheck2 = spell2.ToString();
            var spellstringtocheck3 = spell3.ToString();

            if (spellIn.Equals(spellstringtocheck2) || spellIn.Equals(spellstringtocheck3))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the transmutation3 name passes, so this returns the same result as
        /// IsSpellTransmutation3.
        /// </summary>
        protected bool TransmutationIsTier3OrHigher(string spellIn)
        {
            ESpellNames spell3 = ESpellNames.transmutation3;

            var spellstringtocheck3 = spell3.ToString();

            if (spellIn.Equals(spellstringtocheck3))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same corner rule as TriggerTransmutationPulse to walk the box. At each position
        /// where the rituals mod system reports an alter mark removed, it places a charged
        /// transmutation ore marker block; positions without a mark are left unchanged.
        /// </summary>
        protected void TriggerDigPulse(IWorldAccessor worldIn,
           BlockPos targetposIn,
           EntityPlayer playerIn,
           Vec3i minoffetIn,
           Vec3i maxoffetIn,
           string spellidIn)
        {
            var player = playerIn;
            var world = worldIn;

            //Load WorldMagic
            var BlockAccess = world.GetCachingBlockAccessor(false, false);
            var WorldMagic = ((Entity)player).Api.ModLoader.GetModSystem<ModSystemRitualsRM>(true);

            //Get offset position
            BlockPos targetposition = targetposIn.AddCopy(minoffetIn.X, minoffetIn.Y, minoffetIn.Z);
            BlockPos targetposition2 = targetposIn.AddCopy(maxoffetIn.X, maxoffetIn.Y, maxoffetIn.Z);

            // No block changes and no marks are removed when the entity has no Player attached.
            if (player.Player == null)
            {
                return;
            }

            var iplayer = player.Player;
            var spellname = spellidIn;

            if (BlockAccess != null)
            {
                //Chunks are being processed

                BlockAccess.Begin();
                // Unlike the transmutation pulse, no block type stops this walk, and nothing is
                // broken or dropped.
                BlockAccess.WalkBlocks(targetposition, targetposition2, (block, x, y, z) =>
                {
                    BlockPos pos = new BlockPos(x, y, z);
                    var ExAlter = WorldMagic.RemoveAlterChargedOrePos(pos);
                    if (ExAlter)
                    {
                        // The marker block is resolved from EBlocks through world.Api.World at
                        // every marked position.
                        world.BlockAccessor.SetBlock(EBlocks.chargedtransmutationoremarker.GetBlock(world.Api.World).BlockId, pos);
                    }

                }, true);
            }
        }

        /// <summary>
        /// Spawns maxloopIn particles on the client, on a sphere of radius radiusIn centred exactly
        /// on blockposIn. Each particle is tinted with the base colour plus a random amount. When
        /// finishedIn is false, each particle keeps the default velocity of average -0.2 and
        /// variance 0.4 per axis. When it is true, each moves toward the centre at a random speed
        /// below velocityIn, slows by velocityevolve1In, and lives timelived1In with variance
        /// timelived2In.
        /// </summary>
        protected void TrySpawnParticlesEntitySelectionSphere(EntityPlayer player,
           int maxloopIn,
           bool finishedIn,
           float velocityIn,
           Vec3d blockposIn,
           int rIn,
           int gIn,
           int bIn,
           int aIn,
           int randomrIn,
           int randomgIn,
           int randombIn,
           int randomaIn,
           float radiusIn,
           float size1In,
           float size2In,
           float timelived1In,
           float timelived2In,
           float velocityevolve1In)
        {
            // On the server the call returns at once, so particles appear only on the client.
            if (player.World.Side.IsServer())
            {
                return; // safety
            }

            // draw a white/blue arc
            Vec3d pointOfInterest = blockposIn;

            // One property set is built here and then changed inside the loop. Each SpawnParticles
            // call uses whatever colour, position and velocity the latest iteration wrote.
            var particles = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new[]
                {
                     NatFloat.createUniform(-0.2f, 0.4f),
                     NatFloat.createUniform(-0.2f, 0.4f),
                     NatFloat.createUniform(-0.2f, 0.4f)
                },
                VelocityEvolve = new[]
                {
                     EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                     EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                     EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
                },
                Size = NatFloat.createUniform(size1In, size2In),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                VertexFlags = 250,
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(timelived1In, timelived2In),

                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            // Quantity averages 1.2 and keeps its 0.1 variance. Zero position variance makes every
            // particle start exactly at basePos.
            particles.Quantity.avg = 1.2f;
            particles.PosOffset[0].var = 0f;
            particles.PosOffset[1].var = 0f;
            particles.PosOffset[2].var = 0f;


            int maxLoop = maxloopIn;
            var velocity = velocityIn;
            // One particle batch is spawned per iteration, so a maxloopIn of 0 or less spawns
            // nothing.
            for (int i = 0; i < maxLoop; i++)
            {

                // Each channel is its base value plus Random.Next(spread), which adds 0 to
                // spread-1. For example, rIn 42 with randomrIn 20 gives red 42 to 61. A spread of
                // 0 adds nothing, and a negative spread makes Next throw.
                int rr = rIn + player.World.Rand.Next(randomrIn); //42
                int rg = gIn + player.World.Rand.Next(randomgIn); //21
                int rb = bIn + player.World.Rand.Next(randombIn); //192
                int ra = aIn + player.World.Rand.Next(randomaIn); //150
                // RGB is converted to HSV because the particles take HsvaColor. Alpha is passed
                // through unconverted as the fourth entry.
                int[] rhsv = ColorUtil.RgbToHsvInts(rr, rg, rb);
                particles.HsvaColor = new[]
                {
                    NatFloat.createUniform(rhsv[0], 0),
                    NatFloat.createUniform(rhsv[1], 0),
                    NatFloat.createUniform(rhsv[2], 0),
                    NatFloat.createUniform(ra, 0)
                };

                Vec3d neworigin = pointOfInterest.AddCopy(0, 0, 0);
                // A random vector with each axis in [-0.5,0.5) is normalised into a direction.
                // Scaling it by radiusIn puts the particle on the sphere's surface; for example,
                // radius 2 with direction (0,1,0) places it 2 blocks above the centre.
                Vec3f temp = new Vec3f((float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5)).Normalize();
                var objXselect = radiusIn;
                Vec3d nextOrigin = neworigin.AddCopy(temp.X * objXselect, temp.Y * objXselect, temp.Z * objXselect);
                particles.basePos.Set(nextOrigin.X, nextOrigin.Y, nextOrigin.Z);

                // dir points from the particle back to the centre, so particles given speed below
                // travel inward.
                Vec3f dir = new Vec3f((float)(neworigin.X - nextOrigin.X), (float)(neworigin.Y - nextOrigin.Y), (float)(neworigin.Z - nextOrigin.Z)).Normalize();

                if (finishedIn)
                {
                    // Speed is velocityIn times a random value in [0,1); for example, velocityIn 3
                    // gives speeds from 0 up to just under 3. The 0.4 variance set on each
                    // Velocity entry still adds spread on top.
                    float mag = velocity * (float)player.Api.World.Rand.NextDouble();
                    Vec3f velocity2 = dir * mag;

                    particles.Velocity[0].avg = velocity2.X;
                    particles.Velocity[1].avg = velocity2.Y;
                    particles.Velocity[2].avg = velocity2.Z;
                    // Only this overload replaces VelocityEvolve when finished, applying
                    // velocityevolve1In to all three axes.
                    particles.VelocityEvolve = new[] {
                        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, velocityevolve1In),
                        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, velocityevolve1In),
                        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, velocityevolve1In)
                    };
                    particles.LifeLength = NatFloat.createUniform(timelived1In, timelived2In);
                    particles.TerrainCollision = false;
                }

                player.World.SpawnParticles(particles);
            }
        }

        /// <summary>
        /// Same sphere as the first overload, but centred 0.5 above blockposIn and with a slower
        /// size shrink of -0.04. Lifetimes are fixed: 0.05 with variance 0.05 while finishedIn is
        /// false, and 0.25 with variance 0.05 once it is true. VelocityEvolve keeps its -0.2
        /// quadratic default in both cases.
        /// </summary>
        protected void TrySpawnParticlesEntitySelectionSphere(EntityPlayer player,
           int maxloopIn,
           bool finishedIn,
           float velocityIn,
           Vec3d blockposIn,
           int rIn,
           int gIn,
           int bIn,
           int aIn,
           int randomrIn,
           int randomgIn,
           int randombIn,
           int randomaIn,
           float radiusIn,
           float size1In,
           float size2In)
        {
            if (player.World.Side.IsServer())
            {
                return; // safety
            }

            // draw a white/blue arc
            Vec3d pointOfInterest = blockposIn;

            var particles = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new[]
                {
                     NatFloat.createUniform(-0.2f, 0.4f),
                     NatFloat.createUniform(-0.2f, 0.4f),
                     NatFloat.createUniform(-0.2f, 0.4f)
                },
                VelocityEvolve = new[]
                {
                     EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                     EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                     EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
                },
                Size = NatFloat.createUniform(size1In, size2In),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                VertexFlags = 250,
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(0.05f, 0.05f),

                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            particles.Quantity.avg = 1.2f;
            particles.PosOffset[0].var = 0f;
            particles.PosOffset[1].var = 0f;
            particles.PosOffset[2].var = 0f;


            int maxLoop = maxloopIn;
            var velocity = velocityIn;
            for (int i = 0; i < maxLoop; i++)
            {

                int rr = rIn + player.World.Rand.Next(randomrIn); //42
                int rg = gIn + player.World.Rand.Next(randomgIn); //21
                int rb = bIn + player.World.Rand.Next(randombIn); //192
                int ra = aIn + player.World.Rand.Next(randomaIn); //150
                int[] rhsv = ColorUtil.RgbToHsvInts(rr, rg, rb);
                particles.HsvaColor = new[]
                {
                    NatFloat.createUniform(rhsv[0], 0),
                    NatFloat.createUniform(rhsv[1], 0),
                    NatFloat.createUniform(rhsv[2], 0),
                    NatFloat.createUniform(ra, 0)
                };

                // The centre is raised by half a block; for example, blockposIn (10,64,10) becomes
                // (10,64.5,10).
                Vec3d neworigin = pointOfInterest.AddCopy(0, 0.5, 0);
                Vec3f temp = new Vec3f((float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5)).Normalize();

                var objXselect = radiusIn;

                Vec3d nextOrigin = neworigin.AddCopy(temp.X * objXselect, temp.Y * objXselect, temp.Z * objXselect);
                particles.basePos.Set(nextOrigin.X, nextOrigin.Y, nextOrigin.Z);

                Vec3f dir = new Vec3f((float)(neworigin.X - nextOrigin.X), (float)(neworigin.Y - nextOrigin.Y), (float)(neworigin.Z - nextOrigin.Z)).Normalize();


                if (finishedIn)
                {
                    float mag = velocity * (float)player.Api.World.Rand.NextDouble();
                    Vec3f velocity2 = dir * mag;
                    particles.Velocity[0].avg = velocity2.X;
                    particles.Velocity[1].avg = velocity2.Y;
                    particles.Velocity[2].avg = velocity2.Z;
                    // Finished particles get this fixed, longer lifetime rather than a value from
                    // the caller.
                    particles.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    particles.TerrainCollision = false;
                }

                player.World.SpawnParticles(particles);
            }
        }

        /// <summary>
        /// Same as the overload above, but it uses a built-in size of 0.14 with variance 0.12
        /// instead of sizes from the caller.
        /// </summary>
        protected void TrySpawnParticlesEntitySelectionSphere(EntityPlayer player,
          int maxloopIn,
          bool finishedIn,
          float velocityIn,
          Vec3d blockposIn,
          int rIn,
          int gIn,
          int bIn,
          int aIn,
          int randomrIn,
          int randomgIn,
          int randombIn,
          int randomaIn,
          float radiusIn)
        {
            if (player.World.Side.IsServer())
            {
                return; // safety
            }

            // draw a white/blue arc
            Vec3d pointOfInterest = blockposIn;

            var particles = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new[]
                {
                     NatFloat.createUniform(-0.2f, 0.4f),
                     NatFloat.createUniform(-0.2f, 0.4f),
                     NatFloat.createUniform(-0.2f, 0.4f)
                },
                VelocityEvolve = new[]
                {
                     EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                     EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                     EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
                },
                Size = NatFloat.createUniform(0.14f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                VertexFlags = 250,
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(0.05f, 0.05f),

                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            particles.Quantity.avg = 1.2f;
            particles.PosOffset[0].var = 0f;
            particles.PosOffset[1].var = 0f;
            particles.PosOffset[2].var = 0f;


            int maxLoop = maxloopIn;
            var velocity = velocityIn;
            for (int i = 0; i < maxLoop; i++)
            {

                int rr = rIn + player.World.Rand.Next(randomrIn); //42
                int rg = gIn + player.World.Rand.Next(randomgIn); //21
                int rb = bIn + player.World.Rand.Next(randombIn); //192
                int ra = aIn + player.World.Rand.Next(randomaIn); //150
                int[] rhsv = ColorUtil.RgbToHsvInts(rr, rg, rb);
                particles.HsvaColor = new[]
                {
                    NatFloat.createUniform(rhsv[0], 0),
                    NatFloat.createUniform(rhsv[1], 0),
                    NatFloat.createUniform(rhsv[2], 0),
                    NatFloat.createUniform(ra, 0)
                };

                Vec3d neworigin = pointOfInterest.AddCopy(0, 0.5, 0);
                Vec3f temp = new Vec3f((float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5)).Normalize();

                var objXselect = radiusIn;

                Vec3d nextOrigin = neworigin.AddCopy(temp.X * objXselect, temp.Y * objXselect, temp.Z * objXselect);
                particles.basePos.Set(nextOrigin.X, nextOrigin.Y, nextOrigin.Z);

                Vec3f dir = new Vec3f((float)(neworigin.X - nextOrigin.X), (float)(neworigin.Y - nextOrigin.Y), (float)(neworigin.Z - nextOrigin.Z)).Normalize();


                if (finishedIn)
                {
                    float mag = velocity * (float)player.Api.World.Rand.NextDouble();
                    Vec3f velocity2 = dir * mag;
                    particles.Velocity[0].avg = velocity2.X;
                    particles.Velocity[1].avg = velocity2.Y;
                    particles.Velocity[2].avg = velocity2.Z;
                    particles.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    particles.TerrainCollision = false;
                }

                player.World.SpawnParticles(particles);
            }
        }

        /// <summary>
        /// Burst variant on a sphere of radiusIn, centred 0.5 above blockposIn. Its particles are
        /// larger, at 0.35 with variance 0.12, and live 0.35 with variance 0.05. With finishedIn
        /// they move inward at up to 250 times a random value and live 0.25 with variance 0.05.
        /// </summary>
        protected void TrySpawnParticlesEntityCompletionSphere(EntityPlayer player,
          int maxloopIn,
          bool finishedIn,
          Vec3d blockposIn,
          int rIn,
          int gIn,
          int bIn,
          int aIn,
          int randomrIn,
          int randomgIn,
          int randombIn,
          int randomaIn,
          float radiusIn)
        {
            if (player.World.Side.IsServer())
            {
                return; // safety
            }

            // draw a white/blue arc
            Vec3d pointOfInterest = blockposIn;

            var particles = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new[]
                {
                     NatFloat.createUniform(-0.2f, 0.4f),
                     NatFloat.createUniform(-0.2f, 0.4f),
                     NatFloat.createUniform(-0.2f, 0.4f)
                },
                VelocityEvolve = new[]
                {
                     EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                     EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                     EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
                },
                Size = NatFloat.createUniform(0.35f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                VertexFlags = 250,
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(0.35f, 0.05f),

                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            particles.Quantity.avg = 1.2f;
            particles.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
            particles.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble()) * 2;
            particles.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;

            // This array is what the spawned particles use: average -0.4 and variance 0.8 per
            // axis, unless finishedIn overwrites the averages inside the loop.
            particles.Velocity = new[]
            {
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };
            particles.PosOffset[0].var = 0f;
            particles.PosOffset[1].var = 0f;
            particles.PosOffset[2].var = 0f;


            int maxLoop = maxloopIn;
            for (int i = 0; i < maxLoop; i++)
            {

                int rr = rIn + player.World.Rand.Next(randomrIn); //42
                int rg = gIn + player.World.Rand.Next(randomgIn); //21
                int rb = bIn + player.World.Rand.Next(randombIn); //192
                int ra = aIn + player.World.Rand.Next(randomaIn); //150
                int[] rhsv = ColorUtil.RgbToHsvInts(rr, rg, rb);
                particles.HsvaColor = new[]
                {
                    NatFloat.createUniform(rhsv[0], 0),
                    NatFloat.createUniform(rhsv[1], 0),
                    NatFloat.createUniform(rhsv[2], 0),
                    NatFloat.createUniform(ra, 0)
                };

                // Like the overloads that take a sphere radius, the centre is lifted by half a
                // block before the surface point is chosen.
                Vec3d neworigin = pointOfInterest.AddCopy(0, 0.5, 0);
                Vec3f temp = new Vec3f((float)(player.World.Rand.NextDouble() - 0.5), (float)(player.World.Rand.NextDouble() - 0.5), (float)(player.World.Rand.NextDouble() - 0.5)).Normalize();

                var objXselect = radiusIn;

                Vec3d nextOrigin = neworigin.AddCopy(temp.X * objXselect, temp.Y * objXselect, temp.Z * objXselect);
                particles.basePos.Set(nextOrigin.X, nextOrigin.Y, nextOrigin.Z);

                Vec3f dir = new Vec3f((float)(neworigin.X - nextOrigin.X), (float)(neworigin.Y - nextOrigin.Y), (float)(neworigin.Z - nextOrigin.Z)).Normalize();


                if (finishedIn)
                {
                    // The speed cap is fixed at 250 rather than taken from a parameter; for
                    // example, a random value of 0.1 gives a speed of 25 toward the centre.
                    float mag = 250f * (float)player.World.Rand.NextDouble();
                    Vec3f velocity2 = dir * mag;
                    particles.Velocity[0].avg = velocity2.X;
                    particles.Velocity[1].avg = velocity2.Y;
                    particles.Velocity[2].avg = velocity2.Z;
                    particles.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    particles.TerrainCollision = false;
                }

                player.World.SpawnParticles(particles);
            }
        }

        //!!MUST CALL THIS if writing to a position sphere spell's particle property!!
        public static void EnsureParticleDefaults(AdvancedParticleProperties p)
        {
            // If some message/handler left a null, give safe defaults:
            if (p.VelocityEvolve == null) p.VelocityEvolve = new[]
                                                             {
                                             EvolvingNatFloat.NoValueSet,
                                             EvolvingNatFloat.NoValueSet,
                                             EvolvingNatFloat.NoValueSet
                                         };
            // Null secondary and death particle lists become empty arrays, so later code can
            // iterate over them without a null check.
            if (p.SecondaryParticles == null) p.SecondaryParticles = System.Array.Empty<AdvancedParticleProperties>();
            if (p.DeathParticles == null) p.DeathParticles = System.Array.Empty<AdvancedParticleProperties>();
            // These four curves are reset on every call, not only when they are null. Any opacity
            // fade or colour evolution set on p before this call is discarded.
            p.OpacityEvolve = EvolvingNatFloat.NoValueSet;
            p.RedEvolve = EvolvingNatFloat.NoValueSet;
            p.GreenEvolve = EvolvingNatFloat.NoValueSet;
            p.BlueEvolve = EvolvingNatFloat.NoValueSet;
        }
    }
}
