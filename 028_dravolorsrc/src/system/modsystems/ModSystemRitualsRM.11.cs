/*
 * Pulls ore blocks from the ground around a ritual spot and drops them there as items, and
 * searches for loose item drops near a point. RitualOfOreBringing1 stops early unless both config
 * lists enable it, then reads the player's stored quality for this ritual hash. It scans a box
 * around the position one block at a time. Each matching ore whose column passes the surface test
 * is removed and spawned as an item at the ritual spot. The two search helpers query item entities
 * in the world through the passed UniversalApis.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using System;
using System.Data;
using System.Linq;
using System.IO;
using System.Numerics;
using System.Xml.Linq;
using System.Diagnostics.Metrics;
using Vintagestory.API;

namespace dravolor.src.system.modsystems;

public partial class ModSystemRitualsRM : ModSystem {

	// ============================================================
	// RITUAL OF OREBRINGING TIER 1
	// Harvest ores buried in the soil under grass into the world
	// as item drops
	// ============================================================
	private void RitualOfOreBringing1(IServerPlayer plr, BlockPos pos, string ritualhash, UniversalApis apis) {
        // Both the ritual list and the world-magic list must name the ritual; missing from either
        // gives only the misfire notice.
        if (!(DravoLor.config.RITUALS_ENABLED.Contains("ritualoforebringer1")
              && DravoLor.config.WORLDMAGIC_ENABLED.Contains("ritualoforebringer1"))) {
            SendNotif("a9ff9d", 10, "It would appear we had predicted something doesnt turn on, it might be clienside, or config... somehow (WIP RITUAL)", ritualhash + "notifMisfire", plr);
            return;
        }

        // Indexing throws if the player UID or the ritual hash has no entry.
        int ritquality = wplayersData[plr.PlayerUID].ritualOperations.RitualHashToResearch[ritualhash];
		BlockPos posWithDimension = new BlockPos(pos.X, pos.Y, pos.Z, pos.dimension);
        // The counter starts at the quality-based value and the loop stops at ORE_AMOUNT. So a
        // higher quality leaves more ores to take: with ORE_AMOUNT 5, quality 4 starts at -2 and
        // takes 7 ores, and quality below 3 starts at 0 and takes 5.
        int maxamount = 0;
        IWorldAccessor worldIn = apis.worldIn;
        BlockPos posIn = posWithDimension;
        ICachingBlockAccessor blockaccessorIn = apis.blockaccessorIn;

        if (ritquality == 3) { maxamount = -1; }
        if (ritquality == 4) { maxamount = -2; }
        if (ritquality >= 5) { maxamount = -3; }

        SendNotif("72f7b7", 10, "Extracting ore with magic!", ritualhash + "notif", plr, "plieainitiate");

		// Width W and height H give a box of (2W+1) by (2H+1) by (2W+1) blocks; W=2, H=1 gives 75
		// blocks.
		for (int i = pos.X - DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_AREA_WIDTH; i <= pos.X + DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_AREA_WIDTH; i++) {
			for (int j = pos.Y - DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_AREA_HEIGHT; j <= pos.Y + DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_AREA_HEIGHT; j++) {
				for (int k = pos.Z - DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_AREA_WIDTH; k <= pos.Z + DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_AREA_WIDTH; k++) {
					// The start and end positions are the same, so each call visits exactly one
					// block.
					bapi.WalkBlocks(new BlockPos(i, j, k, posWithDimension.dimension), new BlockPos(i, j, k, posWithDimension.dimension), new Action<Block, int, int, int>((block, x, y, z) => {
						// Air (Id 0) is skipped; other blocks count only if they are BlockOre,
						// their path holds a listed ore name, and it doesn't hold "ilmenite".
						if (block.Id == 0) {
						} else if (!(maxamount >= DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_ORE_AMOUNT) && block is BlockOre && (block.Code.Path.Contains("quartz") || block.Code.Path.Contains("nativecopper") || block.Code.Path.Contains("magnetite") || block.Code.Path.Contains("limonite") || block.Code.Path.Contains("hematite") || block.Code.Path.Contains("nativesilver") || block.Code.Path.Contains("nativegold") || block.Code.Path.Contains("malachite") || block.Code.Path.Contains("lapislazuli") || block.Code.Path.Contains("galena") || block.Code.Path.Contains("cassiterite") || block.Code.Path.Contains("sphalerite") || block.Code.Path.Contains("bismuthinite")) && !block.Code.Path.Contains("ilmenite")) {
							// One above the rain-map height, the first position over the highest
							// rain-blocking block in this column.
							int realsurfacedepth = worldIn.BlockAccessor.GetRainMapHeightAt(new BlockPos(x, y, z, posIn.dimension)) + 1;
							for (int depth = 0; depth < DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_AREA_DEPTH; depth++) {
								// The ore's own height is never compared to the surface; only the
								// column's blocks at each depth are tested for air or tall grass.
								if (SearchAirBlocksAbove(worldIn, new BlockPos(x, realsurfacedepth, z, posIn.dimension), depth).Id == 0 || SearchAirBlocksAbove(worldIn, new BlockPos(x, realsurfacedepth, z, posIn.dimension), depth).Code.Path.Contains("tallgrass-")) {
									// Setting Id 0 makes it air, then dirty, modified and
									// neighbour updates let clients and adjoining blocks react.
									blockaccessorIn.SetBlock(0, new BlockPos(x, y, z, posIn.dimension));
									blockaccessorIn.MarkBlockDirty(new BlockPos(x, y, z, posIn.dimension), (IPlayer)null);
									blockaccessorIn.MarkBlockModified(new BlockPos(x, y, z, posIn.dimension));
									blockaccessorIn.TriggerNeighbourBlockUpdate(new BlockPos(x, y, z, posIn.dimension));
									// The drop is the ore block itself, not its usual drops.
									Block blockToDrop = worldIn.GetBlock(block.Id);
									ItemStack itemsToDrop = new ItemStack(blockToDrop, 1);
									// Drops land near the centre of the ritual block with zero
									// velocity.
									worldIn.SpawnItemEntity(itemsToDrop, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0.0f, 0.0f, 0.0f));
									++maxamount;
									// Break stops the depth loop, so each ore counts once.
									break;
                                }
							}

						}
                    }), false, -1);
				}
			}
		}

    }

	// ============================================================
	// SEARCH: All live items in radius
	// ============================================================
	private void OmniSearchEntitiesByReagent(BlockPos pos, string reagentIn, int rangeIn, UniversalApis apis) {
		// Keeps item entities in the cube of ±rangeIn that are alive, not despawning and have a
		// collectible code.
		ItemStack[] stackList = apis.worldIn.GetEntitiesInsideCuboid(
			pos.AddCopy(-rangeIn, -rangeIn, -rangeIn),
			pos.AddCopy(rangeIn, rangeIn, rangeIn),
			e => e is EntityItem bacon && bacon.Alive && !bacon.ShouldDespawn && bacon.Itemstack?.Collectible?.Code != null
		).Select(b => ((EntityItem)b).Itemstack).ToArray();
	}

	// ============================================================
	// SEARCH: Single entity by code path
	// ============================================================
	private void OmniSearchEntityByReagent(BlockPos pos, string reagentIn, int rangeIn, UniversalApis apis) {
		// Picks the nearest item entity within rangeIn horizontally and vertically whose code path
		// contains reagentIn.
		Entity ClosestItem = apis.worldIn.GetNearestEntity(
			pos.ToVec3d(),
			rangeIn,
			rangeIn,
			e => e is EntityItem bacon && bacon.Itemstack?.Collectible?.Code != null && bacon.Itemstack.Collectible.Code.Path.Contains(reagentIn)
		);
	}
}
