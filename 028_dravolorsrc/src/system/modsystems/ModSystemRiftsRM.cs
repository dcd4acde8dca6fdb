/*
 * Runs client-side timers that look around each rift nearest the player and ask the server,
 * through packets, to change blocks there. Every 8 s it gathers plants, riftbloom anchors and slow
 * permanent riftblooms inside a cube sized by the rift and turns a few of them into riftbloom
 * blocks. Every 15 s it does the same for rust crystal anchors, and every 30 s it may place an
 * ancient structure in the air block at the rift centre. GetTargetSpawns turns a candidate count
 * into a spawn count of 0 to 4. The Process methods then pick that many positions without repeats.
 * Start must run first, since every tick uses RiftSys and the shared caching accessor.
 */
using System;
using System.Collections.Generic;
using dravolor.src.common.block;
using dravolor.src.common.block.plant;
using dravolor.src.system.enums;
using dravolor.src.system.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.modsystems
{
    /// <summary>
    /// ModSystem for rift logic simulation. Extends ModSystem base class.
    /// </summary>
    public class ModSystemRiftsRM : ModSystem
    {
        ICoreAPI api;
        ICoreClientAPI capi;
        ICoreServerAPI sapi;
        /// <summary>
        /// Source of nearestRifts, the rift list every tick walks.
        /// </summary>
        protected ModSystemRifts RiftSys;
        public SpellcastingModifierSystemRM SpellcastingModifiersRM;

        /// <summary>
        /// Provides a non-thread-safe mean of finding blocks in a given radius.
        /// </summary>
        ICachingBlockAccessor BlockAccess;

        /// <summary>
        /// Used for when creating a flyabout to calculate the stability at the destination point.
        /// </summary>
        SystemTemporalStability tempStabilitySystem;
        public ModSystemRiftsRM() : base()
        {
        }

        public override bool ShouldLoad(EnumAppSide forSide) => true;

        public override void Start(ICoreAPI api)
        {
            this.api = api;

            // Fetched on both sides; the client ticks read its nearestRifts.
            RiftSys = this.api.ModLoader.GetModSystem<ModSystemRifts>(true);
            SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
            // One caching accessor shared by all ticks; each walk calls Begin on it before
            // WalkBlocks.
            BlockAccess = api.World.GetCachingBlockAccessor(false, false);
            tempStabilitySystem = api.ModLoader.GetModSystem<SystemTemporalStability>(true);
        }
        
        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            capi = api;

            // Arguments are handler, interval in ms and initial delay in ms: riftbloom every 8 s
            // after 0.5 s, crystals every 15 s after 0.25 s, monoliths every 30 s with no delay.
            capi.Event.RegisterGameTickListener(onClientTickRiftbloom, 8000, 500);
            capi.Event.RegisterGameTickListener(onClientTickElementalCrystal, 15000, 250);
            capi.Event.RegisterGameTickListener(onClientTickSpawnAncientMonolith, 30000, 0);
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);
            // Stored here, but the shown ticks never use sapi; all changes go out as packets from
            // the client.
            sapi = api;
        }

        // Client-side detection of blocks that can spawn riftbloom
        private void onClientTickRiftbloom(float dt)
        {
            if (RiftSys?.nearestRifts?.Length == 0) return;
            
            for (int i = 0; i < RiftSys.nearestRifts.Length; i++)
            {
                // The rift's Size serves as the half-width of the scanned cube, so a Size of 3
                // walks from position minus 3 to position plus 3 on each axis.
                float radius = RiftSys.nearestRifts[i].Size;
                BlockPos min = RiftSys.nearestRifts[i].Position.AddCopy(-radius, -radius, -radius).AsBlockPos;
                BlockPos max = RiftSys.nearestRifts[i].Position.AddCopy(radius, radius, radius).AsBlockPos;
                
                List<BlockPos> plantCandidates = new List<BlockPos>();
                List<BlockPos> anchorCandidates = new List<BlockPos>();
                List<BlockPos> riftbloomCandidates = new List<BlockPos>();
                
                Random random = new Random();
                
                // Block walking with early rejection
                BlockAccess.Begin();
                // The else-if chain files each block into at most one list, checked in this order:
                // plant, then anchor, then existing riftbloom.
                BlockAccess.WalkBlocks(min, max, (block, x, y, z) => {
                    
                    // Id 0 is air and is never a candidate.
                    if (block.Id == 0) return; 
                    
                    BlockPos pos = new BlockPos(x, y, z, min.dimension);
                    
                    // Categorize blocks efficiently
                    if (block is BlockPlant && 
                        !(block is BlockBerryBush) &&
                        !(block is BlockReeds) && 
                        !(block is BlockMushroom) &&
                        !block.Code.Path.Contains("riftbloom-") &&
                        !block.Code.Path.Contains("tallgrass-") &&
                        !block.Code.Path.Contains("seaweed-") &&
                        !block.Code.Path.Contains("kelp-") &&
                        !block.Code.Path.Contains("seagrass-") &&
                        !block.Code.Path.Contains("aquaticplant-") &&
                        !block.Code.Path.Contains("aquatic-") &&
                        !block.Code.Path.Contains("coral-") &&
                        !block.Code.Path.Contains("cactus-") &&
                        api.World.BlockAccessor.GetBlockEntity(pos) == null)
                    {
                        // Only plants with no block entity and none of the excluded types or code
                        // fragments qualify, so riftblooms and water or cactus plants are not
                        // converted again.
                        plantCandidates.Add(pos);
                    }
                    else if (block is BlockRiftAnchorRM && 
                             block.Code.Path.Contains("-riftbloom-") &&
                             api.World.BlockAccessor.GetBlockEntity(pos) == null)
                    {
                        anchorCandidates.Add(pos);
                    }
                    else if (block is BlockRiftbloomRM && 
                             (block.Code.Path.Contains("riftbloom-permanent-1-slow-") ||
                              block.Code.Path.Contains("riftbloom-permanent-2-slow-")))
                    {
                        riftbloomCandidates.Add(pos);
                    }
                    
                }, true);
                
                // Counts are rolled separately for plants and anchors, so one rift can convert up
                // to four of each per tick.
                int targetSpawns = GetTargetSpawns(plantCandidates.Count, random);
                int anchorTargetSpawns = GetTargetSpawns(anchorCandidates.Count, random);

                // Process plant candidates
                ProcessRiftbloomPlantCandidates(plantCandidates, targetSpawns, random);
                
                // Process anchor candidates
                ProcessRiftbloomAnchorCandidates(anchorCandidates, anchorTargetSpawns, random);
                
                // Process riftbloom candidates
                ProcessExistingRiftbloomCandidates(riftbloomCandidates, random);
            }
        }
        
        private int GetTargetSpawns(int candidateCount, Random random)
        {
            // With no candidates the method returns 0 without drawing from random.
            if (candidateCount <= 0) return 0;
            
            // Next(1, 101) gives 1 to 100, so each "chance <= n" test holds with n percent
            // probability.
            int chance = random.Next(1, 101);
            
            if (candidateCount <= 3)
            {
                return chance <= 80 ? 1 : 0; // 80%/20%
            }
            else if (candidateCount <= 7)
            {
                return chance <= 30 ? 1 : 2; // 30%/70%
            }
            else if (candidateCount <= 15)
            {
                return chance <= 20 ? 2 : 3; // 20%/80%
            }
            else
            {
                // With 20 candidates, a roll of 7 gives 2, a roll of 30 gives 3 and a roll of 75
                // gives 4.
                return chance <= 10 ? 2 : chance <= 50 ? 3 : 4; // 10%/40%/50%
            }
        }
        
        private void ProcessRiftbloomPlantCandidates(List<BlockPos> candidates, int targetSpawns, Random random)
        {
            // The clamp keeps the loop from asking for more positions than exist; with 3
            // candidates the tier already caps the count at 1.
            targetSpawns = Math.Min(targetSpawns, candidates.Count);

            for (int i = 0; i < targetSpawns; i++)
            {
                int randomIndex = random.Next(candidates.Count);
                BlockPos selectedPos = candidates[randomIndex];
                // Removing the chosen entry means no position is picked twice, and it consumes the
                // caller's list.
                candidates.RemoveAt(randomIndex);

                Block plantBlock = api.World.BlockAccessor.GetBlock(selectedPos);
                string surfaceVariant = "free";
                // Any "-snow" in the current block's code selects the snow variant of the new
                // riftbloom; everything else uses "free".
                if (plantBlock.Code.Path.Contains("-snow")) surfaceVariant = "snow";
                
                // 2000f / 1000 passes 2 as the effect value.
                RMHelpers.SendPacketSpellEffectBlockPos(capi.World, selectedPos, 2000f / 1000, EParticleSpellEffects.rust.ToString());
                // Sends the old block's domain and path along with the new unstable riftbloom code
                // and coordinates.
                RMHelpers.SendPacketRiftBlockChangeToUnstableBlock(
                    capi.World, "dravolor:",
                    "riftbloom-unstable-3-slow-rust-" + surfaceVariant, selectedPos.X, selectedPos.Y, selectedPos.Z,
                    plantBlock.Code.Domain, plantBlock.Code.Path);
            }
        }
        
        /// <summary>
        /// Works the same way as ProcessRiftbloomPlantCandidates, but on riftbloom anchors, which
        /// become the same unstable riftbloom block.
        /// </summary>
        private void ProcessRiftbloomAnchorCandidates(List<BlockPos> candidates, int targetSpawns, Random random)
        {
            targetSpawns = Math.Min(targetSpawns, candidates.Count);

            for (int i = 0; i < targetSpawns; i++)
            {
                int randomIndex = random.Next(candidates.Count);
                BlockPos selectedPos = candidates[randomIndex];
                candidates.RemoveAt(randomIndex);

                Block anchorBlock = api.World.BlockAccessor.GetBlock(selectedPos);
                string surfaceVariant = "free";
                if (anchorBlock.Code.Path.Contains("-snow")) surfaceVariant = "snow";
                
                RMHelpers.SendPacketSpellEffectBlockPos(capi.World, selectedPos, 2000f / 1000, EParticleSpellEffects.rust.ToString());
                RMHelpers.SendPacketRiftBlockChangeToUnstableBlock(
                    capi.World, "dravolor:",
                    "riftbloom-unstable-3-slow-rust-" + surfaceVariant, selectedPos.X, selectedPos.Y, selectedPos.Z,
                    anchorBlock.Code.Domain, anchorBlock.Code.Path);
            }
        }
        
        private void ProcessExistingRiftbloomCandidates(List<BlockPos> candidates, Random random)
        {
            // Unlike the other two Process methods, this one rolls its own count from the list
            // size.
            int targetSpawns = GetTargetSpawns(candidates.Count, random);
            targetSpawns = Math.Min(targetSpawns, candidates.Count);

            for (int i = 0; i < targetSpawns; i++)
            {
                int randomIndex = random.Next(candidates.Count);
                BlockPos selectedPos = candidates[randomIndex];
                candidates.RemoveAt(randomIndex);

                Block plantBlock = api.World.BlockAccessor.GetBlock(selectedPos);
                string surfaceVariant = "free";
                if (plantBlock.Code.Path.Contains("-snow")) surfaceVariant = "snow";
                // "riftbloom-permanent-2-slow-rust-snow" becomes
                // "riftbloom-permanent-2-fast-rust-snow"; any path without "-2-" keeps type 1.
                string bloomType = plantBlock.Code.Path.Contains("-2-") ? "2" : "1";
                
                // No particle packet is sent here, only the block change request.
                RMHelpers.SendPacketRiftbloomBlockChange(
                    capi.World, "dravolor:",
                    "riftbloom-permanent-" + bloomType + "-fast-rust-" + surfaceVariant, 
                    selectedPos.X, selectedPos.Y, selectedPos.Z);
            }
        }


        private void onClientTickElementalCrystal(float dt)
        {
            if (RiftSys?.nearestRifts?.Length == 0) return;

            for (int i = 0; i < RiftSys.nearestRifts.Length; i++)
            {
                float radius = RiftSys.nearestRifts[i].Size;
                BlockPos min = RiftSys.nearestRifts[i].Position.AddCopy(-radius, -radius, -radius).AsBlockPos;
                BlockPos max = RiftSys.nearestRifts[i].Position.AddCopy(radius, radius, radius).AsBlockPos;

                // Only rust crystal anchors with no block entity are collected.
                List<BlockPos> candidates = new List<BlockPos>();
                
                BlockAccess.Begin();
                BlockAccess.WalkBlocks(min, max, (block, x, y, z) =>
                {
                    if (block.Id == 0) return;

                    if (block is BlockRiftAnchorRM &&
                        block.Code.Path.Contains("-rustcrystal-") &&
                        api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, min.dimension)) == null)
                    {
                        candidates.Add(new BlockPos(x, y, z, min.dimension));
                    }
                }, true);

                // Random selection algorithm (0-4 blocks)
                Random random = new Random();
                // A rift with no anchors skips its roll and moves on to the next rift.
                if (candidates.Count <= 0) continue;
                int targetSpawns = 0;
                int chance = random.Next(1, 101);

                // Same tiers as GetTargetSpawns, written inline.
                if (candidates.Count <= 3)
                    targetSpawns = chance <= 80 ? 1 : 0; // 80% chance for 1, 20% for 0
                else if (candidates.Count <= 7)
                    targetSpawns = chance <= 30 ? 1 : 2; // 30% chance for 1, 70% chance for 2
                else if (candidates.Count <= 15)
                    targetSpawns = chance <= 20 ? 2 : 3; // 20% chance for 2,  80% chance for 3
                else targetSpawns = chance <= 10 ? 2 : chance <= 50 ? 3 : 4; // 10% chance for 2, 40% chance for 3,  50% chance for 4
                
                targetSpawns = Math.Min(targetSpawns, candidates.Count);

                for (int j = 0; j < targetSpawns; j++)
                {
                    int randomIndex = random.Next(candidates.Count);
                    BlockPos selectedPos = candidates[randomIndex];
                    candidates.RemoveAt(randomIndex);

                    Block anchorBlock = api.World.BlockAccessor.GetBlock(selectedPos);
                    
                    // Determine spawn type and variant
                    string spawnStructure = "elementalcrystals-rust-small-unstable-up";
                    // Deep anchors get the large crystal: with SeaLevel 110 the limit is (int)44.0
                    // = 44, so Y 43 is large and Y 44 is small.
                    if (selectedPos.Y < (int)(api.World.SeaLevel * 0.4F))
                    {
                        spawnStructure = "elementalcrystals-rust-large-unstable-up";
                    }

                    RMHelpers.SendPacketSpellEffectBlockPos(capi.World, selectedPos, 2000f / 1000, EParticleSpellEffects.rust.ToString());
                    RMHelpers.SendPacketRiftBlockChangeToUnstableBlock(
                        capi.World, "dravolor:",
                        spawnStructure, selectedPos.X, selectedPos.Y, selectedPos.Z,
                        anchorBlock.Code.Domain, anchorBlock.Code.Path);
                }
            }
        }

        // Spawn ancient monoliths --> client: handles block walking, server: handles spawning
        private void onClientTickSpawnAncientMonolith(float dt)
        {
            if (RiftSys?.nearestRifts?.Length == 0) return;

            for (int i = 0; i < RiftSys.nearestRifts.Length; i++)
            {
                float radius = RiftSys.nearestRifts[i].Size;

                // Min and max are both the rift's own position, so the walk visits only the block
                // at the rift centre.
                BlockPos min = RiftSys.nearestRifts[i].Position.AddCopy(0, 0, 0).AsBlockPos;
                BlockPos max = RiftSys.nearestRifts[i].Position.AddCopy(0, 0, 0).AsBlockPos;

                BlockAccess.Begin();
                BlockAccess.WalkBlocks(min, max, (block, x, y, z) =>
                {
                    // A structure is only placed into air.
                    if (block.Id == 0)
                    {                  
                        // The roll ranges from 1 to the configured spawn rate, so with a rate of
                        // 100 the test below passes with a 2% chance; a rate of 1 or 2 passes
                        // every time.
                        int chance = api.World.Rand.Next(1, (DravoLor.config.BLOCK_ANCIENTARTIFACT_SPAWNRATE + 1));
                        if (chance <= 2)
                        {                      
                            // Type is 1 to 4, with 1 left as "monolith"; variant is 1 to 16.
                            int type = api.World.Rand.Next(1, 5);
                            int variant = api.World.Rand.Next(1, 17);

                            string nameVariant = "monolith";
                            if (type == 2) nameVariant = "spire";
                            if (type == 3) nameVariant = "marker";
                            if (type == 4) nameVariant = "pylon";

                            // Used only for its dimension, so the effect position stays in the
                            // rift's dimension.
                            BlockPos pos = RiftSys.nearestRifts[i].Position.AsBlockPos;

                            RMHelpers.SendPacketSpellEffectBlockPos(capi.World, new BlockPos(x, y, z, pos.dimension), 2000f / 1000, EParticleSpellEffects.rust.ToString()); 
                            // For example, type 3 and variant 7 request
                            // "magicstationancientmarker-unstable-7" at the rift centre.
                            RMHelpers.SendPacketRiftBlockChangeToUnstableBlock(
                                capi.World, "dravolor:",
                                "magicstationancient" + nameVariant + "-unstable-" + variant.ToString(), x, y, z, 
                                block.Code.Domain, block.Code.Path);
                        }
                    }
                }, true);
            }
        }

        // Spawn small rust elemental crystal at the rift position --> client: handles block walking, server: handles spawning
        private void onClientTickDropSmallRustCrystal(float dt)
        {
            if (RiftSys?.nearestRifts?.Length == 0) return;
            
            for (int i = 0; i < RiftSys.nearestRifts.Length; i++)
            {
                // As in the monolith tick, this walk covers only the block at the rift position.
                BlockPos min = RiftSys.nearestRifts[i].Position.AddCopy(0, 0, 0).AsBlockPos;
                BlockPos max = RiftSys.nearestRifts[i].Position.AddCopy(0, 0, 0).AsBlockPos;
                
                BlockAccess.Begin();
                BlockAccess.WalkBlocks(min, max, (block, x, y, z) =>
                {
                    if (block.Id == 0)
                    {
                        int chance = api.World.Rand.Next(1, 101);
                        // Half of the ticks that find air there produce a crystal.
                        if (chance <= 50)
                        {
                            BlockPos pos = RiftSys.nearestRifts[i].Position.AsBlockPos;
                            
                            RMHelpers.SendPacketSpellEffectBlockPos(capi.World, pos, 2000f / 1000, EParticleSpellEffects.rust.ToString());
                            // Asks for one small rust crystal item stack at the rift's exact
                            // position.
                            RMHelpers.SendPacketSpawnNewItemStack(api.World, 
                            "dravolor:elementalcrystals-rust-small-up", 1, 
                            RiftSys.nearestRifts[i].Position, true);
                        }
                    }
                }, true);
            }
        }
    }
}
