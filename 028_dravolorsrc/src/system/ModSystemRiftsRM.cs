/*
 * Runs client-side timers that look around the rifts listed by the game's ModSystemRifts and
 * request block changes near them through RMHelpers packet calls. Each rift's cube, reaching Size
 * blocks from its center on each axis, is scanned with a caching block accessor. Matching plants
 * and riftbloom anchors become unstable riftbloom, slow permanent riftbloom becomes its fast form,
 * and rust-crystal anchors become unstable crystals. A separate timer may place an unstable
 * ancient structure at a rift's center block when it is air. Counts come from a random roll scaled
 * by how many candidates were found, at most four per rift and kind.
 */
using System;
using System.Collections.Generic;
using dravolor.src.common.block;
using dravolor.src.common.block.plant;
using dravolor.src.common.entity;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system
{
    public class ModSystemRiftsRM : ModSystem
    {
        /// <summary>
        /// api is set in Start, which runs on both sides; capi is set only on the client, where the
        /// tick handlers that use it are registered.
        /// </summary>
        private ICoreAPI api;
        private ICoreClientAPI capi;
        private ICoreServerAPI sapi;

        /// <summary>
        /// Supplies nearestRifts, the list every tick handler iterates.
        /// </summary>
        protected ModSystemRifts RiftSys;

        public spells.SpellcastingModifierSystemRM SpellcastingModifiersRM;

        /// <summary>
        /// Created once in Start with synchronization off; each scan calls Begin, which resets its
        /// cache before walking blocks.
        /// </summary>
        private ICachingBlockAccessor BlockAccess;
        private SystemTemporalStability tempStabilitySystem;

        public ModSystemRiftsRM() { }
        public override bool ShouldLoad(EnumAppSide forSide)
        {
            // Loads on client and server, so Start runs on each side, while the rift timers are
            // registered only in StartClientSide.
            return true;
        }

        public override void Start(ICoreAPI api)
        {
            this.api = api;
            RiftSys = this.api.ModLoader.GetModSystem<ModSystemRifts>();
            SpellcastingModifiersRM = new spells.SpellcastingModifierSystemRM();
            BlockAccess = api.World.GetCachingBlockAccessor(smoothWaterEdge: false, synchronize: false);
            tempStabilitySystem = api.ModLoader.GetModSystem<SystemTemporalStability>();
        }

        #region Client Server Sides
        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            capi = api;

            // Intervals are 8, 15 and 30 seconds; the riftbloom and crystal listeners also get
            // initial delay offsets of 500 and 250 ms.
            capi.Event.RegisterGameTickListener(onClientTickRiftbloom, 8000, 500);
            capi.Event.RegisterGameTickListener(onClientTickElementalCrystal, 15000, 250);
            capi.Event.RegisterGameTickListener(onClientTickSpawnAncientMonolith, 30000);
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);
            sapi = api;
        }
        #endregion

        #region Rift Stuff
        private void onClientTickRiftbloom(float dt)
        {
            if (RiftSys?.nearestRifts?.Length == 0) return;

            for (int i = 0, n = RiftSys.nearestRifts.Length; i < n; i++)
            {
                var rift = RiftSys?.nearestRifts[i];
                float riftSize = rift.Size;
                // Example: a rift at (100, 60, 200) with Size 3 gives a scan box from (97, 57,
                // 197) to (103, 63, 203).
                BlockPos min = RiftSys.nearestRifts[i].Position.AddCopy(-riftSize, -riftSize, -riftSize).AsBlockPos;
                BlockPos max = RiftSys.nearestRifts[i].Position.AddCopy(riftSize, riftSize, riftSize).AsBlockPos;
                
                List<BlockPos> plantCandidates = new List<BlockPos>();
                List<BlockPos> anchorCandidates = new List<BlockPos>();
                List<BlockPos> riftbloomCandidates = new List<BlockPos>();
                // A fresh Random per rift drives all three target counts and every candidate pick
                // for that rift.
                Random random = new Random();
                BlockAccess.Begin();
                BlockAccess.WalkBlocks(min, max, (block, x, y, z) =>
                {
                    if (block.Id == 0) return;
                    BlockPos walkPos = new BlockPos(x, y, z, 0);
                    // A plant qualifies only if it is not one of the listed bush, reed, mushroom,
                    // grass, water-plant or riftbloom kinds and has no block entity at its
                    // position. The block entity lookup uses the world's block accessor, not the
                    // caching one.
                    if (block is BlockPlant &&
                        !(block is BlockBerryBush) &&
                        !(block is BlockReeds) &&
                        !(block is BlockMushroom) &&
                        !(block.Code.Path.Contains("riftbloom-")) &&
                        !(block.Code.Path.Contains("tallgrass-")) &&
                        !(block.Code.Path.Contains("seaweed-")) &&
                        !(block.Code.Path.Contains("kelp-")) &&
                        !(block.Code.Path.Contains("seagrass-")) &&
                        !(block.Code.Path.Contains("aquaticplant-")) &&
                        !(block.Code.Path.Contains("aquatic-")) &&
                        !(block.Code.Path.Contains("coral-")) &&
                        api.World.BlockAccessor.GetBlockEntity(walkPos) == null) 
                    {
                        plantCandidates.Add(walkPos);
                    }
                    else if (block is BlockRiftAnchorRM &&
                        block.Code.Path.Contains("-riftbloom-") && 
                        api.World.BlockAccessor.GetBlockEntity(walkPos) == null) 
                    {
                        // Only rift anchors whose code contains -riftbloom- and that have no block
                        // entity become anchor candidates.
                        anchorCandidates.Add(walkPos);
                    }
                    else if (block is BlockRiftbloomRM &&
                        (block.Code.Path.Contains("riftbloom-permanent-1-slow-") ||
                        block.Code.Path.Contains("riftbloom-permanent-2-slow-")))
                    {
                        // Only slow permanent riftbloom of variants 1 and 2 is collected;
                        // ProcessExistingRiftbloomCandidates later swaps these to their fast
                        // codes.
                        riftbloomCandidates.Add(walkPos);
                    }
                }, true);
                                
                // Calculate how many to spawn
                int targetSpawnsPlants = GetTargetSpawns(plantCandidates.Count, random);
                // Plant and anchor counts are drawn separately from the same Random, and the
                // existing-riftbloom count is drawn inside its own handler.
                int targetSpawnsAnchors = GetTargetSpawns(anchorCandidates.Count, random);
                
                // Process plant candidates
                ProcessRiftbloomPlantCandidates(plantCandidates, targetSpawnsPlants, random);
                
                // Process anchor candidates
                ProcessRiftbloomAnchorCandidates(anchorCandidates, targetSpawnsAnchors, random);
                
                // Process existing candidates
                ProcessExistingRiftbloomCandidates(riftbloomCandidates, random);
            }
        }
        
        /// <summary>
        /// Maps a candidate count to how many to convert using one roll from 1 to 100; zero or
        /// fewer candidates give 0 without rolling. Example: 5 candidates fall in the 4 to 7 band,
        /// so a roll of 42 gives 2; 20 candidates with a roll of 7 give 2. Each band's largest
        /// result is no larger than the band's smallest count.
        /// </summary>
        private int GetTargetSpawns(int candidateCount, Random random)
        {
            if (candidateCount <= 0)
                return 0;
            
            int spawnChance = random.Next(1, 101); // 1 to 100
            
            // Base spawn count with smart caps
            if (candidateCount <= 3)
            {
                // Very few candidates - almost guaranteed spawn
                return spawnChance > 80 ? 0 : 1; // 80% chance for 1
            }
            else if (candidateCount <= 7)
            {
                // Few candidates - good chance
                return spawnChance <= 30 ? 1 : 2; // 30% chance for 1, 70% chance for 2
            }
            else if (candidateCount <= 15)
            {
                // Moderate candidates - start limiting
                return spawnChance <= 20 ? 2 : 3; // 20% chance for 2, 80% chance for 3
            }
            else
            {
                // Many candidates - cap at 4
                if (spawnChance <= 10) return 2;       // 10% chance for 2
                else if (spawnChance <= 50) return 3;  // 40% chance for 3
                else return 4;                         // 50% chance for 4
            }
        }
        
        /// <summary>
        /// Picks targetSpawns distinct positions at random, removing each from the list so none is
        /// chosen twice and the next index stays in range. The caller's list is consumed in place.
        /// Each pick sends a rust particle effect, then a request to replace the block with
        /// unstable rust riftbloom.
        /// </summary>
        private void ProcessRiftbloomPlantCandidates(List<BlockPos> candidates, int targetSpawns, Random random)
        {
            // Clamp targetSpawns to not exceed candidates.Count
            targetSpawns = Math.Min(targetSpawns, candidates.Count);
            
            for (int i = 0; i < targetSpawns; i++)
            {
                int randomIndex = random.Next(candidates.Count);
                BlockPos selectedPos = candidates[randomIndex];
                candidates.RemoveAt(randomIndex);
                
                Block block = api.World.BlockAccessor.GetBlock(selectedPos);
                string shiftCode = "free";
                
                // A block path containing -snow yields the code
                // riftbloom-unstable-3-slow-rust-snow; any other yields the free form.
                if (block.Code.Path.Contains("-snow"))
                {
                    shiftCode = "snow";
                }
                
                RMHelpers.SendPacketSpellEffectBlockPos(capi.World, selectedPos, 2f, EParticleSpellEffects.rust.ToString());
                
                // The original block's domain and path travel with the new code.
                RMHelpers.SendPacketRiftBlockChangeToUnstableBlock(capi.World, "dravolor:", 
                    "riftbloom-unstable-3-slow-rust-" + shiftCode,
                    selectedPos.X, selectedPos.Y, selectedPos.Z,
                    block.Code.Domain, block.Code.Path
                    );
            }
        }

        /// <summary>
        /// Same selection and replacement as the plant handler, applied to anchor positions; both
        /// produce the same unstable rust riftbloom codes.
        /// </summary>
        private void ProcessRiftbloomAnchorCandidates(List<BlockPos> candidates, int targetSpawns, Random random)
        {
            // Clamp targetSpawns to not exceed candidates.Count
            targetSpawns = Math.Min(targetSpawns, candidates.Count);
            
            for (int i = 0; i < targetSpawns; i++)
            {
                int randomIndex = random.Next(candidates.Count);
                BlockPos selectedPos = candidates[randomIndex];
                candidates.RemoveAt(randomIndex);
                
                Block block = api.World.BlockAccessor.GetBlock(selectedPos);
                string shiftCode = "free";
                
                if (block.Code.Path.Contains("-snow"))
                {
                    shiftCode = "snow";
                }
                
                RMHelpers.SendPacketSpellEffectBlockPos(capi.World, selectedPos, 2f, EParticleSpellEffects.rust.ToString());
                
                RMHelpers.SendPacketRiftBlockChangeToUnstableBlock(capi.World, "dravolor:", 
                    "riftbloom-unstable-3-slow-rust-" + shiftCode,
                    selectedPos.X, selectedPos.Y, selectedPos.Z,
                    block.Code.Domain, block.Code.Path
                    );
            }
        }
        
        /// <summary>
        /// Draws its own target count, then rewrites each picked block from a slow permanent code
        /// to the fast one, keeping the variant number and snow state. Unlike the other two
        /// handlers it sends no particle effect and no original block code.
        /// </summary>
        private void ProcessExistingRiftbloomCandidates(List<BlockPos> candidates, Random random)
        {
            // For existing riftbloom, we use the same abundance logic
            int targetSpawns = GetTargetSpawns(candidates.Count, random);
            // Clamp targetSpawns to not exceed candidates.Count
            targetSpawns = Math.Min(targetSpawns, candidates.Count);
            
            for (int i = 0; i < targetSpawns; i++)
            {
                int randomIndex = random.Next(candidates.Count);
                BlockPos selectedPos = candidates[randomIndex];
                candidates.RemoveAt(randomIndex);
                
                Block block = api.World.BlockAccessor.GetBlock(selectedPos);
                string shiftCode = "free";

                if (block.Code.Path.Contains("-snow"))
                {
                    shiftCode = "snow";
                }

                string id = "1";

                // Example: a path containing riftbloom-permanent-2-slow- and -snow becomes
                // riftbloom-permanent-2-fast-rust-snow; a path without -2- keeps id 1.
                if (block.Code.Path.Contains("-2-"))
                {
                    id = "2";
                }

                RMHelpers.SendPacketRiftbloomBlockChange(capi.World, "dravolor:", 
                    "riftbloom-permanent-" + id + "-fast-rust-" + shiftCode,
                    selectedPos.X, selectedPos.Y, selectedPos.Z
                    );
            }
        }
        #endregion

        #region Elemental Crystal
        /// <summary>
        /// Same per-rift box scan as the riftbloom tick, but it collects only rust-crystal rift
        /// anchors without a block entity. It then converts a rolled number of them into unstable
        /// rust crystals, repeating the GetTargetSpawns bands inline.
        /// </summary>
        private void onClientTickElementalCrystal(float dt)
        {
            if (RiftSys?.nearestRifts?.Length == 0) return;

            for (int i = 0, n = RiftSys.nearestRifts.Length; i < n; i++)
                {
                    var rift = RiftSys?.nearestRifts[i];
                    float riftSize = rift.Size;
                    BlockPos min = RiftSys.nearestRifts[i].Position.AddCopy(-riftSize, -riftSize, -riftSize).AsBlockPos;
                    BlockPos max = RiftSys.nearestRifts[i].Position.AddCopy(riftSize, riftSize, riftSize).AsBlockPos;

                    List<BlockPos> candidates = new List<BlockPos>();
                    BlockAccess.Begin();
                    BlockAccess.WalkBlocks(min, max, (block, x, y, z) =>
                    {
                        if (block.Id == 0) return;
                        if (block is BlockRiftAnchorRM &&
                            block.Code.Path.Contains("-rustcrystal-") &&
                            api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) == null)
                        {
                            candidates.Add(new BlockPos(x, y, z, 0));
                        }
                    }, true);

                    Random random = new Random();
                    // A rift with no crystal anchors is skipped, and the loop moves on to the
                    // later rifts this tick.
                    if (candidates.Count <= 0)
                        continue;

                    // Calculate base spawn count with smart caps
                    int baseSpawnCount = 0;
                    int spawnChance = random.Next(1, 101); // 1 to 100

                    if (candidates.Count <= 3)
                    {
                        // Very few candidates - almost guaranteed spawn
                        baseSpawnCount = spawnChance > 80 ? 0 : 1; // 80% chance
                    }
                    else if (candidates.Count <= 7)
                    {
                        // Few candidates - good chance
                        baseSpawnCount = spawnChance <= 30 ? 1 : 2; // 30% chance for 1, 70% for 2
                    }
                    else if (candidates.Count <= 15)
                    {
                        // Moderate candidates - start limiting
                        baseSpawnCount = spawnChance <= 20 ? 2 : 3; // 20% chance for 2, 80% chance for 3
                    }
                    else
                    {
                        // Many candidates - cap at 4
                        if (spawnChance <= 10) baseSpawnCount = 2;       // 10% chance for 2
                        else if (spawnChance <= 50) baseSpawnCount = 3;  // 40% chance for 3
                        else baseSpawnCount = 4;                         // 50% chance for 4
                    }

                    // Clamp spawnCount to not exceed candidates.Count
                    int spawnCount = Math.Min(baseSpawnCount, candidates.Count);

                    // Now spawn from the candidates
                    for (int j = 0; j < spawnCount; j++)
                    {
                        int randomIndex = random.Next(candidates.Count);
                        BlockPos selectedPos = candidates[randomIndex];
                        candidates.RemoveAt(randomIndex);
                        Block block = api.World.BlockAccessor.GetBlock(selectedPos);
                        string getline = "elementalcrystals-rust-small-unstable-up";
                        // Positions below 40 percent of sea level, truncated to an int, get the
                        // large crystal. Example: with sea level 110 the limit is 44, so Y 43 gets
                        // a large crystal and Y 44 a small one.
                        if (selectedPos.Y < (int)(api.World.SeaLevel * 0.4f))
                        {
                            getline = "elementalcrystals-rust-large-unstable-up";
                        }
                        RMHelpers.SendPacketSpellEffectBlockPos(capi.World, selectedPos, 2f, EParticleSpellEffects.rust.ToString());

                        RMHelpers.SendPacketRiftBlockChangeToUnstableBlock(capi.World, "dravolor:", getline,
                            selectedPos.X, selectedPos.Y, selectedPos.Z,
                            block.Code.Domain, block.Code.Path
                            );
                    }
                }
            }
        #endregion

        #region Ancient Artifacts/Unstable
        private void onClientTickSpawnAncientMonolith(float dt)
        {
            if (RiftSys?.nearestRifts?.Length == 0) return;

            for (int i = 0; i < RiftSys.nearestRifts.Length; i++)
            {
                var rift = RiftSys?.nearestRifts[i];
                float riftSize = rift.Size;
                // min and max are both the rift's center, so the walk visits exactly one block per
                // rift.
                BlockPos min = RiftSys.nearestRifts[i].Position.AddCopy(0f, 0f, 0f).AsBlockPos;
                BlockPos max = RiftSys.nearestRifts[i].Position.AddCopy(0f, 0f, 0f).AsBlockPos;
                
                BlockAccess.Begin();
                BlockAccess.WalkBlocks(min, max, (block, x, y, z) =>
                {
                    if (block.Id == 0)
                    {
                        // Next's upper bound is exclusive, so the roll runs from 1 to
                        // BLOCK_ANCIENTARTIFACT_SPAWNRATE, and a result of 2 or less gives a
                        // 2-in-rate chance. With a rate of 100 that is 2 percent per rift every 30
                        // seconds.
                        int randRoll = api.World.Rand.Next(1, DravoLor.config.BLOCK_ANCIENTARTIFACT_SPAWNRATE + 1);
                        if (randRoll <= 2)
                        {
                            // randI from 1 to 4 picks the structure kind, with 1 keeping monolith;
                            // randV from 1 to 16 is appended as the variant. For example, randI 3
                            // and randV 7 give magicstationancientmarker-unstable-7.
                            int randI = api.World.Rand.Next(1, 5);
                            int randV = api.World.Rand.Next(1, 17);

                            string art = "monolith";
                            if (randI == 2) { art = "spire"; }
                            if (randI == 3) { art = "marker"; }
                            if (randI == 4) { art = "pylon"; }

                            BlockPos pos = RiftSys.nearestRifts[i].Position.AsBlockPos;

                            RMHelpers.SendPacketSpellEffectBlockPos(capi.World, new BlockPos(x, y, z, 0), 2f, EParticleSpellEffects.rust.ToString());

                            // The replaced air block's domain and path are sent with the new code.
                            RMHelpers.SendPacketRiftBlockChangeToUnstableBlock(capi.World, "dravolor:", "magicstationancient" + art + "-unstable-" + randV.ToString(),
                                x, y, z,
                                block.Code.Domain, block.Code.Path
                                );
                        }
                    }
                }, true);

            }
        }
        #endregion

        #region Gear
        /// <summary>
        /// Walks only each rift's center block. When that block is air, a roll of 50 or less from 1
        /// to 100 sends a rust effect at the rift position and asks RMHelpers to spawn one small
        /// rust crystal item there.
        /// </summary>
        private void onClientTickDropSmallRustCrystal(float dt)
        {
            if (RiftSys?.nearestRifts?.Length == 0) return;

            for (int i = 0; i < RiftSys.nearestRifts.Length; i++)
            {
                BlockPos min = RiftSys.nearestRifts[i].Position.AddCopy(0f, 0f, 0f).AsBlockPos;
                BlockPos max = RiftSys.nearestRifts[i].Position.AddCopy(0f, 0f, 0f).AsBlockPos;

                BlockAccess.Begin();
                BlockAccess.WalkBlocks(min, max, (block, x, y, z) =>
                {
                    if (block.Id == 0)
                    {
                        int randRoll = api.World.Rand.Next(1, 101);
                        if (randRoll <= 50)
                        {

                            BlockPos pos = RiftSys.nearestRifts[i].Position.AsBlockPos;

                            RMHelpers.SendPacketSpellEffectBlockPos(capi.World, pos, 2f, EParticleSpellEffects.rust.ToString());

                            RMHelpers.SendPacketSpawnNewItemStack(api.World, "dravolor:elementalcrystals-rust-small-up", 1, RiftSys.nearestRifts[i].Position, true);
                        }
                    }
                }, true);

            }
        }


#endregion
    }
}
