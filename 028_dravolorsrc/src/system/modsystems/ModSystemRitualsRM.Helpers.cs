/*
 * Supplies the rituals mod system's lookup and after-cast helpers. GetRitualPattern turns a ritual
 * name and facing into a dictionary of named pattern parts. AttemptBlockConsumption sends each
 * reagent block to a consumer chosen by its block type. The player helpers read and write
 * WatchedAttributes to take mana as a fraction, add magic experience, and lower temporal stability
 * only when the world config enables it. Explosions, rifts, lightning and weather change shared
 * server state through RiftSys, sapi, wsysServer and WeatherSystemServer. Transmutation helpers
 * play an effect, then replace or clear a block and mark it so the change is resent.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using System;
using System.Collections.Generic;
using HarmonyLib;
using System.Reflection;
using System.Linq;
using Vintagestory.API.Datastructures;
using System.Xml.Serialization;
using System.Reflection.Emit;
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.common.block.lightsource;
using dravolor.src.common.block.sigil;
using dravolor.src.system.rituals;
using dravolor.src.system.enums;

namespace dravolor.src.system.modsystems
{

    public partial class ModSystemRitualsRM : ModSystem
    {
        
        /// <summary>
        /// The type checks are separate ifs rather than else-ifs, so a block matching more than one
        /// type is handled by every matching branch. Each delegated call gets a new BlockPos with
        /// the same coordinates and dimension, so the consumer has its own instance and never
        /// touches the caller's posIn.
        /// </summary>
        private void AttemptBlockConsumption(Entity playerIn, ICachingBlockAccessor blockaccessorIn, Block blockIn, BlockPos posIn)
        {

            // Only lit basic torches are used up; unlit or other torches fail the path check and
            // stay.
            if (blockIn is BlockTorch && blockIn.Code.Path.Contains("torch-basic-lit-"))
            {
                // Block id 0 is air, so the torch is simply removed.
                blockaccessorIn.SetBlock(0, posIn);
                blockaccessorIn.MarkBlockDirty(posIn);
                // blockIn still refers to the removed torch, so its LightHsv is the light that has
                // to be taken out of the light map at this spot.
                blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
                blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
                // Marking the block modified after the neighbour update makes the removal count as
                // a world change and not just a render refresh.
                blockaccessorIn.MarkBlockModified(posIn);

                RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 1, EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
            }
            if (blockIn is BlockManatorchRM && !blockIn.Code.Path.Contains("manatorch-rustic-lit-"))
            {
                // Next(1, 101) gives 1 to 100 inclusive, so the config value acts as a percentage:
                // with a chance of 25, rolls 1 to 25 consume the torch.
                int roll = playerIn.World.Rand.Next(1, 101);
                if (roll <= DravoLor.config.BLOCK_LIGHTNEUTRALDARK_MANATORCH_CONSUMPTIONCHANCE)
                {
                    RunBlockConsumptionLitTorch(playerIn, blockaccessorIn, blockIn, new BlockPos(posIn.X, posIn.Y, posIn.Z, posIn.dimension));
                }
                else
                {
                    // This second, independent roll runs only when the consumption roll failed.
                    // The overall inert chance is therefore (1 - c/100) * (i/100); with c = 25 and
                    // i = 40 that is 0.75 * 0.4 = 30%.
                    int roll2 = playerIn.World.Rand.Next(1, 101);
                    if (roll2 <= DravoLor.config.BLOCK_LIGHTNEUTRALDARK_MANATORCH_INERTCHANCE)
                    {
                        // Builds the same torch code with its state variant set to inert. The old
                        // block's light is removed below because the inert block takes its place.
                        Block replacerblock = playerIn.World.GetBlock(blockIn.CodeWithVariant("state", "inert"));

                        blockaccessorIn.SetBlock(replacerblock.Id, posIn);
                        blockaccessorIn.MarkBlockDirty(posIn);
                        blockaccessorIn.RemoveBlockLight(blockIn.LightHsv, posIn);
                        blockaccessorIn.TriggerNeighbourBlockUpdate(posIn);
                        blockaccessorIn.MarkBlockModified(posIn);

                        RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 1, EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
                    }
                }
                
            }
            // Lanterns always go to their own consumer, with no roll here.
            if (blockIn is BlockManaLanternRM)
            {
                RunBlockConsumptionManaLantern(playerIn, blockaccessorIn, blockIn, new BlockPos(posIn.X, posIn.Y, posIn.Z, posIn.dimension));
            }
            if (blockIn is BlockMagicRuneRM)
            {
                RunBlockConsumptionMagicRune(playerIn, blockaccessorIn, blockIn, new BlockPos(posIn.X, posIn.Y, posIn.Z, posIn.dimension));
            }
            // Elemental crystals and mage candles share the same position-based eraser.
            if (blockIn is BlockElementalCrystalRM)
            {
                RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, blockIn, new BlockPos(posIn.X, posIn.Y, posIn.Z, posIn.dimension));
            }
            if (blockIn is BlockMageCandleRM)
            {
                RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, blockIn, new BlockPos(posIn.X, posIn.Y, posIn.Z, posIn.dimension));
            }
            // Eldrathium sigils are excluded even though they also pass the BlockRitualSigilRM
            // check, so they remain after the ritual.
            if (blockIn is BlockRitualSigilRM && blockIn is not BlockRitualSigilEldrathiumRM)
            {
                RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, blockIn, new BlockPos(posIn.X, posIn.Y, posIn.Z, posIn.dimension));
            }
        }

        /// <summary>
        /// Adds expIn to the experience-to-next-max-mana-level float, but only if the attribute
        /// already exists. Players without it are left untouched, and the attribute is never
        /// created here.
        /// </summary>
        private void ApplyPlayerMagicExpGain(EntityPlayer playerIn, int expIn)
        {
            if (playerIn.WatchedAttributes.HasAttribute("entitybehavior-resource-currentexptonextmaxmanalevel_rm") == true)
            {
                playerIn.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", playerIn.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0) + expIn);
            }

        }

        /// <summary>
        /// Stability drops only when the world config has the temporalStability key, that key is
        /// true, and the player already carries the attribute. If any check fails, nothing happens.
        /// The new value is written without clamping.
        /// </summary>
        private void ApplyPlayerLossStability(EntityPlayer playerIn, double lossamountIn)
        {
            if (playerIn.Api.World.Config.HasAttribute("temporalStability") == true)
            {
                if (playerIn.Api.World.Config.GetBool("temporalStability", false) == true)
                {
                    
                    if (playerIn.WatchedAttributes.HasAttribute("temporalStability") == true)
                    {
                        playerIn.WatchedAttributes.SetDouble("temporalStability", playerIn.WatchedAttributes.GetDouble("temporalStability", 0) - lossamountIn);
                        // Marking the path dirty makes the watched attribute sync to the client.
                        playerIn.WatchedAttributes.MarkPathDirty("temporalStability");
                    }
                }
            }
        }

        private void ApplyPlayerLossHunger(EntityPlayer playerIn, int timeamountIn)
        {

        }

        /// <summary>
        /// lossamountIn is a fraction of the current mana and not a flat amount. With mana 150 and
        /// loss 0.2, (int)(150 * 0.2) = 30 is taken, leaving 120. The cast truncates, so with mana
        /// 7 and loss 0.1, (int)0.7 = 0 and nothing is lost. A loss of 1 empties the pool.
        /// </summary>
        private void ApplyPlayerLossMana(EntityPlayer playerIn, float lossamountIn)
        {
            if (playerIn.WatchedAttributes.HasAttribute("entitybehavior-resource-currentmana_rm") == true)
            {
                // The current mana is read twice, once as the base and once to size the deduction.
                // Both reads default to 0, so the result stays 0 when the value is absent.
                playerIn.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) - (int)((playerIn.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0)) * lossamountIn));
                playerIn.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
            }
        }

        /// <summary>
        /// Returns whatever block sits pointonhitboxY blocks above posIn in the same dimension,
        /// without checking that it is air; the caller judges the result. A new BlockPos is built,
        /// so posIn itself is not shifted.
        /// </summary>
        public Block SearchAirBlocksAbove(IWorldAccessor worldIn, BlockPos posIn, int pointonhitboxY)
        {
            Block checkairblock = worldIn.BlockAccessor.GetBlock(new BlockPos(posIn.X, posIn.Y + (pointonhitboxY), posIn.Z, posIn.dimension));
            return checkairblock;
        }

        /// <summary>
        /// The rift sits at the block's horizontal centre and 1.5 blocks above its base. Its
        /// lifetime is dieIn hours plus a random 0 to 10 hours: with dieIn 2 at total hour 100, it
        /// dies somewhere between hour 102 and hour 112.
        /// </summary>
        public void SpawnRiftAtLocation(BlockPos posIn, float sizeIn, double dieIn)
        {
            // Create a new rift at the given position
            Vec3d pos = posIn.ToVec3d().Add(0.5, 1.5, 0.5);
            float size = sizeIn;
            // The id comes from RiftSys.NextRiftId, and the rift is stored under that id, so an
            // existing entry with the same id would be replaced.
            Rift rift = new Rift
            {
                RiftId = RiftSys.NextRiftId,
                Position = pos,
                Size = size,
                SpawnedTotalHours = api.World.Calendar.TotalHours,
                DieAtTotalHours = api.World.Calendar.TotalHours + api.World.Rand.NextDouble() * 10 + dieIn,
            };
            // Add it to the rifts dictionary
            RiftSys.riftsById[rift.RiftId] = rift;
            // Broadcast the change to everyone
            RiftSys.BroadCastRifts();

            
        }

        /// <summary>
        /// Does anything only on the server. Entity damage and block damage are two separate
        /// explosions, each behind its own flag and config switch. Only the block blast also checks
        /// land claims.
        /// </summary>
        public void TriggerExplosion(IWorldAccessor worldIn, BlockPos posIn, bool effecthealthIn, bool effectblocksIn)
        {
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (effecthealthIn == true)
                {
                    if (DravoLor.config.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES == true)
                    {
                        ((IServerWorldAccessor)worldIn).CreateExplosion(posIn, EnumBlastType.EntityBlast, BlastRadiusDamageEntity, BlastRadiusDamageEntity + 1);
                    }
                }
                if (effectblocksIn == true)
                {
                    // The claim check uses the block blast radius and runs before the config
                    // switch. Any claim within that box stops block damage entirely, while the
                    // entity blast above can still happen.
                    if(nearToClaimedLand(worldIn, posIn) == false)
                    {
                        if (DravoLor.config.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS == true)
                        {
                            ((IServerWorldAccessor)worldIn).CreateExplosion(posIn, EnumBlastType.OreBlast, BlastRadiusDamageBlock, BlastRadiusDamageBlock + 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a cube extending ceil(BlastRadiusDamageBlock) blocks each way from posIn; a
        /// radius of 2.5 gives 3, so the cube spans posIn - 3 to posIn + 3 on every axis. It
        /// returns true on the first claim that intersects and false when the claim list is empty.
        /// </summary>
        public bool nearToClaimedLand(IWorldAccessor worldIn, BlockPos posIn)
        {
            int size = (int)Math.Ceiling(BlastRadiusDamageBlock);
            Cuboidi cuboidi = new Cuboidi(posIn.AddCopy(-size, -size, -size), posIn.AddCopy(+size, +size, +size));
            // The Api cast to ICoreServerAPI only works on the server, which is why
            // TriggerExplosion calls this inside its server-side check.
            List<LandClaim> claims = (worldIn.Api as ICoreServerAPI).WorldManager.LandClaims;
            for (int i = 0; i < claims.Count; i++)
            {
                if (claims[i].Intersects(cuboidi))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Plays the effect first, then places the new block. It marks the block, its block entity
        /// and the modification so the swap is resent.
        /// </summary>
        public void RunSpellTransmuteAbilitySetBlockAndSendPacket(IWorldAccessor worldIn, BlockPos blockposIn, Block blockIn)
        {
            RunSpellEffectBlockPos(worldIn, blockposIn, 3, EParticleSpellEffects.transmutation.ToString());
            worldIn.BlockAccessor.SetBlock(blockIn.Id, blockposIn);
            worldIn.BlockAccessor.MarkBlockDirty(blockposIn);
            worldIn.BlockAccessor.MarkBlockEntityDirty(blockposIn);
            worldIn.BlockAccessor.MarkBlockModified(blockposIn);
        }

        /// <summary>
        /// Turns the block into a dropped item. The stack spawns at the block's minimum corner
        /// (ToVec3d with no 0.5 offset), and the neighbour update runs while the old block is still
        /// in place, before it is set to air.
        /// </summary>
        public void RunSpellTransmuteAbilitySetBlockToItemStackAndSendPacket(IWorldAccessor worldIn, BlockPos blockposIn, ItemStack stackIn)
        {
            RunSpellEffectBlockPos(worldIn, blockposIn, 3, EParticleSpellEffects.transmutation.ToString());
            worldIn.SpawnItemEntity(stackIn, blockposIn.ToVec3d(), null);
            worldIn.BlockAccessor.TriggerNeighbourBlockUpdate(blockposIn);
            worldIn.BlockAccessor.SetBlock(0, blockposIn);

            worldIn.BlockAccessor.MarkBlockDirty(blockposIn);
            worldIn.BlockAccessor.MarkBlockModified(blockposIn);
        }

        private void SummonLightningStrike(Vec3d posIn)
        {
            // The flash goes through the server weather system held in wsysServer.
            wsysServer.SpawnLightningFlash(posIn);
        }

        // Helper method for weather manipulation
        private void ApplyWeatherStorm(BlockPos posIn, string weathereventIn)
        {
            // Get weather system and region (applies to all players in region)
            WeatherSystemServer weatherSys = sapi.ModLoader.GetModSystem<WeatherSystemServer>();
            // The precipitation override is a field of the whole weather system, so it affects
            // every region and not only the one around posIn.
            weatherSys.OverridePrecipitation = 1.0f; // Max rain/storm
            // The broadcast sends the new override, along with the current rain cloud offset, to
            // all clients.
            weatherSys.serverChannel.BroadcastPacket(new WeatherConfigPacket
            {
                OverridePrecipitation = weatherSys.OverridePrecipitation,
                RainCloudDaysOffset = weatherSys.RainCloudDaysOffset
            });

            string weatherevent = weathereventIn;
            var spawnpos = posIn;
            // Integer division of block coordinates by RegionSize gives the map region; if
            // RegionSize were 512, X = 1300 would fall in region 2.
            int regionX = spawnpos.X / sapi.World.BlockAccessor.RegionSize;
            int regionZ = spawnpos.Z / sapi.World.BlockAccessor.RegionSize;
            long index2d = weatherSys.MapRegionIndex2D(regionX, regionZ);
            WeatherSimulationRegion simregion;
            // If no simulation exists yet for that region, the event is skipped and only the
            // global precipitation override above takes effect.
            if (weatherSys.weatherSimByMapRegion.TryGetValue(index2d, out simregion))
            {
                if (simregion != null)
                {
                    // Forces the named event, lets it be stopped later, and begins it. One tick is
                    // run before the update packet goes out, so the packet carries the region
                    // state as it stands after that tick.
                    simregion.SetWeatherEvent(weatherevent, forceUpdate: true);
                    simregion.CurWeatherEvent.AllowStop = true;
                    simregion.CurWeatherEvent.OnBeginUse();
                    simregion.TickEvery25ms(0.025f);
                    simregion.sendWeatherUpdatePacket();
                }
            }
        }

        // Helper method for clearing weather
        private void ApplyWeatherReset(BlockPos posIn)
        {
            // Get weather system and region (applies to all players in region)
            WeatherSystemServer weatherSys = sapi.ModLoader.GetModSystem<WeatherSystemServer>();
            // Setting the override to null removes the forced precipitation everywhere; the
            // broadcast then sends that to clients.
            weatherSys.OverridePrecipitation = null;
            weatherSys.serverChannel.BroadcastPacket(new WeatherConfigPacket
            {
                OverridePrecipitation = weatherSys.OverridePrecipitation,
                RainCloudDaysOffset = weatherSys.RainCloudDaysOffset
            });

            var spawnpos = posIn;
            int regionX = spawnpos.X / sapi.World.BlockAccessor.RegionSize;
            int regionZ = spawnpos.Z / sapi.World.BlockAccessor.RegionSize;
            long index2d = weatherSys.MapRegionIndex2D(regionX, regionZ);
            WeatherSimulationRegion simregion;
            if (weatherSys.weatherSimByMapRegion.TryGetValue(index2d, out simregion))
            {
                if (simregion != null)
                {
                    // Forces the event named "noevent" in the region's simulation, following the
                    // same sequence as the storm helper.
                    simregion.SetWeatherEvent("noevent", forceUpdate: true);
                    simregion.CurWeatherEvent.AllowStop = true;
                    simregion.CurWeatherEvent.OnBeginUse();
                    simregion.TickEvery25ms(0.025f);
                    simregion.sendWeatherUpdatePacket();
                }
            }
        }

        private void RunShaderWorldEffect(IWorldAccessor worldIn, Vec3d posIn, EShaderWorldEffectType effecttypeIn)
        {
            // Adds 0.5 on X and Z to centre the effect on the block and takes the dimension from
            // the position. Every other argument is fixed, so callers choose only the position and
            // the effect type.
            RMHelpers.SendPacketShaderWorldEffect(worldIn, posIn.AddCopy(0.5, 0, 0.5), posIn.AsBlockPos.dimension, effecttypeIn, new Vec4f(0.23f, 0.13f, 0.04f, 1), new Vec4f(0.72f, 0.2f, 0.9f, 1), 1000, 0.5f, 64);
        }

        /// <summary>
        /// Matches ritual names exactly and case-sensitively, and returns null for an unknown name.
        /// Fixed layouts return the stored dictionary itself, so a caller that edits it changes the
        /// template. Facing-dependent layouts first copy the template, or build a new dictionary,
        /// before adding their part. That copy is shallow, so the pattern part objects are still
        /// shared.
        /// </summary>
        public Dictionary<string, RitualPatternPartRM> GetRitualPattern(string ritualIn, string facingIn)
        {
            if (ritualIn.Equals("ritualofdecay"))
            {
                return PatternForRitualOfDecay;
            }
            if (ritualIn.Equals("ritualofworldessence"))
            {
                var pattern = new Dictionary<string, RitualPatternPartRM>(PatternForRitualOfWorldEssence);
                // The facing part sits two blocks from the centre: north is -Z, south +Z, east +X,
                // west -X. Any other facing keeps the default of two blocks south.
                Vec3i offset = new Vec3i(0, 0, 2);
                if (facingIn.Equals("north") == true)
                {
                    offset = new Vec3i(0, 0, -2);
                }
                if (facingIn.Equals("south") == true)
                {
                    offset = new Vec3i(0, 0, 2);
                }
                if (facingIn.Equals("east") == true)
                {
                    offset = new Vec3i(2, 0, 0);
                }
                if (facingIn.Equals("west") == true)
                {
                    offset = new Vec3i(-2, 0, 0);
                }
                // The wildcard accepts any cobblestone variant at the facing offset.
                pattern["specialblock"] = new RitualPatternPartRM(new[] { offset }, "game:cobblestone-*");
                return pattern;
            }
            if (ritualIn.Equals("ritualofpurification"))
            {
                var pattern = new Dictionary<string, RitualPatternPartRM>(PatternForRitualOfPurification);
                Vec3i offset = new Vec3i(0, 0, 2);
                if (facingIn.Equals("north") == true)
                {
                    offset = new Vec3i(0, 0, -2);
                }
                if (facingIn.Equals("south") == true)
                {
                    offset = new Vec3i(0, 0, 2);
                }
                if (facingIn.Equals("east") == true)
                {
                    offset = new Vec3i(2, 0, 0);
                }
                if (facingIn.Equals("west") == true)
                {
                    offset = new Vec3i(-2, 0, 0);
                }
                pattern["magicstationobelisk"] = new RitualPatternPartRM(new[] { offset }, "dravolor:magicstationobelisk-normal-*");
                return pattern;
            }
            if (ritualIn.Equals("ritualofcorruption"))
            {
                // The variable starts as the north/south set and is swapped to the east/west set
                // only for east or west, so any other facing uses north/south.
                var patternSpecificNorthSouth = PatternForRitualOfCorruptionNorthSouth;
                if (facingIn.Equals("east") == true || facingIn.Equals("west") == true)
                {
                    patternSpecificNorthSouth = PatternForRitualOfCorruptionEastWest;
                }
                Vec3i offset = new Vec3i(0, 0, 2);
                if (facingIn.Equals("north") == true)
                {
                    offset = new Vec3i(0, 0, -2);
                }
                if (facingIn.Equals("south") == true)
                {
                    offset = new Vec3i(0, 0, 2);
                }
                if (facingIn.Equals("east") == true)
                {
                    offset = new Vec3i(2, 0, 0);
                }
                if (facingIn.Equals("west") == true)
                {
                    offset = new Vec3i(-2, 0, 0);
                }
                Dictionary<string, RitualPatternPartRM> pattern = new Dictionary<string, RitualPatternPartRM>();
                // Common rune positions come first, followed by the orientation's own positions.
                // Concat keeps duplicates if both sets share a position.
                var positions = PatternForRitualOfCorruption["runes"].Positions.Concat(patternSpecificNorthSouth["runes"].Positions).ToArray();
                pattern["runes"] = new RitualPatternPartRM(positions, "dravolor:magicruneblock-*");
                // Torches come from the common template, while candles come from the
                // orientation-specific set.
                pattern["torches"] = PatternForRitualOfCorruption["torches"];
                pattern["magecandles"] = patternSpecificNorthSouth["magecandles"];
                pattern["magicstationobelisk"] = new RitualPatternPartRM(new[] { offset }, "dravolor:magicstationobelisk-normal-*");
                return pattern;
            }
            if (ritualIn.Equals("minorritualofcreation"))
            {
                return PatternForRitualOfCreation1;
            }
            if (ritualIn.Equals("minorritualofdestruction"))
            {
                return PatternForRitualOfDestruction1;
            }
            if (ritualIn.Equals("minorritualofbalance"))
            {
                return PatternForRitualOfBalance1;
            }
            if (ritualIn.Equals("ritualofrunicpower1"))
            {
                var pattern = new Dictionary<string, RitualPatternPartRM>(PatternForRitualOfRunicPower1);
                Vec3i offset = new Vec3i(0, 0, 2);
                if (facingIn.Equals("north") == true)
                {
                    offset = new Vec3i(0, 0, -2);
                }
                if (facingIn.Equals("south") == true)
                {
                    offset = new Vec3i(0, 0, 2);
                }
                if (facingIn.Equals("east") == true)
                {
                    offset = new Vec3i(2, 0, 0);
                }
                if (facingIn.Equals("west") == true)
                {
                    offset = new Vec3i(-2, 0, 0);
                }
                pattern["enchantedstone-chiseled"] = new RitualPatternPartRM(new[] { offset }, "dravolor:enchantedstone-chiseled-*");
                return pattern;
            }
            if (ritualIn.Equals("ritualofrunicpower2"))
            {
                Vec3i offset = new Vec3i(0, 0, 2);
                if (facingIn.Equals("north") == true)
                {
                    offset = new Vec3i(0, 0, -2);
                }
                if (facingIn.Equals("south") == true)
                {
                    offset = new Vec3i(0, 0, 2);
                }
                if (facingIn.Equals("east") == true)
                {
                    offset = new Vec3i(2, 0, 0);
                }
                if (facingIn.Equals("west") == true)
                {
                    offset = new Vec3i(-2, 0, 0);
                }
                var pattern = new Dictionary<string, RitualPatternPartRM>();
                pattern["runes"] = PatternForRitualOfRunicPower2["runes"];
                pattern["manatorches"] = PatternForRitualOfRunicPower2["manatorches"];
                pattern["magecandles"] = PatternForRitualOfRunicPower2["magecandles"];
                // The light and dark mana torch parts are looked up by a facing-suffixed key. A
                // facing with no such key makes the indexer throw KeyNotFoundException, whereas
                // the offset code above falls back to south.
                pattern["lightmanatorches"] = PatternForRitualOfRunicPower2["lightmanatorches-" + facingIn];
                pattern["darkmanatorches"] = PatternForRitualOfRunicPower2["darkmanatorches-" + facingIn];
                pattern["enchantedstone-chiseled"] = new RitualPatternPartRM(new[] { offset }, "dravolor:enchantedstone-chiseled-*");
                return pattern;
            }
            if (ritualIn.Equals("ritualofrunicpower3"))
            {
                Vec3i offset = new Vec3i(0, 0, 2);
                if (facingIn.Equals("north") == true)
                {
                    offset = new Vec3i(0, 0, -2);
                }
                if (facingIn.Equals("south") == true)
                {
                    offset = new Vec3i(0, 0, 2);
                }
                if (facingIn.Equals("east") == true)
                {
                    offset = new Vec3i(2, 0, 0);
                }
                if (facingIn.Equals("west") == true)
                {
                    offset = new Vec3i(-2, 0, 0);
                }
                var pattern = new Dictionary<string, RitualPatternPartRM>();
                pattern["runes"] = PatternForRitualOfRunicPower3["runes"];
                pattern["manatorches"] = PatternForRitualOfRunicPower3["manatorches"];
                pattern["magecandles"] = PatternForRitualOfRunicPower3["magecandles"];
                // The same facing-suffixed lookup as in runic power 2, so it has the same
                // precondition on facingIn.
                pattern["lightmanatorches"] = PatternForRitualOfRunicPower3["lightmanatorches-" + facingIn];
                pattern["darkmanatorches"] = PatternForRitualOfRunicPower3["darkmanatorches-" + facingIn];
                pattern["largerustcrystals"] = PatternForRitualOfRunicPower3["largerustcrystals"];
                pattern["inertartifacts"] = PatternForRitualOfRunicPower3["inertartifacts"];
                pattern["enchantedstone-chiseled"] = new RitualPatternPartRM(new[] { offset }, "dravolor:enchantedstone-chiseled-*");
                return pattern;
            }
            if (ritualIn.Equals("ritualoftherust"))
            {
                return PatternForRitualOfTheRust1;
            }
            if (ritualIn.Equals("ritualofpyrolysis"))
            {
                // The template is copied before adding the facing-dependent part, so the stored
                // PatternForRitualOfPyrolysis1 gains no firewood entry.
                var pattern = new Dictionary<string, RitualPatternPartRM>(PatternForRitualOfPyrolysis1);
                Vec3i offset = new Vec3i(0, 0, 2);
                if (facingIn.Equals("north") == true)
                {
                    offset = new Vec3i(0, 0, -2);
                }
                if (facingIn.Equals("south") == true)
                {
                    offset = new Vec3i(0, 0, 2);
                }
                if (facingIn.Equals("east") == true)
                {
                    offset = new Vec3i(2, 0, 0);
                }
                if (facingIn.Equals("west") == true)
                {
                    offset = new Vec3i(-2, 0, 0);
                }
                pattern["firewood"] = new RitualPatternPartRM(new[] { offset }, "groundstorage-firewood-32");
                return pattern;
            }
            if (ritualIn.Equals("ritualoforebringer"))
            {
                return PatternForRitualOfOrebringer1;
            }
            if (ritualIn.Equals("ritualofbinding"))
            {
                return PatternForRitualOfBinding;
            }
            if(ritualIn.Equals("spellritualofwarding") == true)
            {
                return PatternForRitualOfWarding1;
            }
            if(ritualIn.Equals("spellritualofgrace") == true)
            {
                return PatternForRitualOfGrace1;
            }
            if(ritualIn.Equals("spellritualofresonance") == true)
            {
                return PatternForRitualOfResonance1;
            }
            if(ritualIn.Equals("spellritualofstormsong") == true)
            {
                return PatternForRitualOfStormsong1;
            }
            if (ritualIn.Equals("ritualofelementalinfusion") == true)
            {
                return PatternForRitualOfElementalInfusion;
            }


            return null;
        }

        /// <summary>
        /// Runs only for server-side players; otherwise it silently does nothing. The reagent id is
        /// looked up as an item in the dravolor domain so the player sees its display name.
        /// If no such item exists, the raw id is shown instead.
        /// </summary>
        private void SendMissingRitualReagentError(IWorldAccessor worldIn, EntityPlayer playerIn, string reagentIn, int missingamountIn)
        {
            if (playerIn != null && playerIn.Player is IServerPlayer serverPlayer)
            {
                string reagentName = reagentIn;
                Item reagentitem = worldIn.GetItem(new AssetLocation("dravolor:" + reagentIn));
                if (reagentitem != null)
                {
                    ItemStack itemstackreagent = new ItemStack(reagentitem);
                    reagentName = itemstackreagent.GetName();
                }
                // The message reads "Missing reagents: " + name + " x" + amount, so a missing
                // amount of 3 ends in "x3".
                serverPlayer.SendIngameError("missingritualreagent", "<strong>Missing reagents: " + reagentName + " x" + missingamountIn + "</strong>");
            }
        }

    }

}
