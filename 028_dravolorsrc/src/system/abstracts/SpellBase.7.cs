/*
 * Breaks one targeted block on behalf of a spell, on the server only and only where the player's
 * land claim allows building or breaking. The block is read from the solid layer, and air ends the
 * call. Blocks carrying the harvestable behavior first drop their yield at a jittered point in the
 * cell. A chain of block-class and code-path tests then decides whether the block itself is
 * removed. Two magic stations are removed and replaced by a dropped item of their north-facing
 * variant.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.system.interfaces;
using dravolor.src.common.entity;
using dravolor.src.common.item.tool;

namespace dravolor.src.system.abstracts
{
    public abstract partial class SpellBase : ISpell
    {
        /// <summary>
        /// voxelPos is an integer block coordinate. Every lookup, claim check and break below goes
        /// through its AsBlockPos form, so they all refer to the same cell. Nothing is returned;
        /// the only results are the world change and the spawned items.
        /// </summary>
        public void digSnatchAtAirParticle(IWorldAccessor world, EntityPlayer playerIn, Vec3i voxelPos)
        {

            // Reads only the solid layer, so a fluid in the same cell is neither tested nor broken
            // here.
            Block block = world.BlockAccessor.GetBlock(voxelPos.AsBlockPos, BlockLayersAccess.Solid);

            // Block id 0 is air, so an empty cell stops here before any claim lookup.
            if (block.Id == 0)
            {
                return;
            }



            // Both conditions must hold. On the client the side check fails and nothing happens,
            // and TryAccess with BuildOrBreak rejects positions in a claim the player may not
            // modify. A failed check ends the call silently, with no drops.
            if (playerIn.World.Side == EnumAppSide.Server && playerIn.World.Claims.TryAccess(playerIn.Player, voxelPos.AsBlockPos, EnumBlockAccessFlags.BuildOrBreak))
            {

                var blockSel1 = new BlockSelection();

                // Only Position is filled in; the selection serves as the source of the drop
                // position below.
                blockSel1.Position = voxelPos.AsBlockPos;

                // The as cast yields null when the player is not a server player, and that value
                // is passed as the breaking player to every BreakBlock call.
                var byPlay = playerIn.Player as IServerPlayer;

                // Only a block with the harvestable behavior drops its yield; every break branch
                // below runs for any block, with or without it.
                var handler = block.GetBehavior<BlockBehaviorHarvestable>();

                {
                    var droppos = blockSel1.FullPosition.Clone();

                    // Adds 0.3 plus up to 0.6 on X and Z and leaves Y alone; with both random
                    // draws at 0.5, each axis moves by 0.3 + 0.5 × 0.6 = 0.6. The point is
                    // computed once, so every drop from this call lands on it.
                    droppos.Add(0.3 + world.Rand.NextDouble() * 0.6, 0.0, 0.3 + world.Rand.NextDouble() * 0.6);



                    // The behavior hands each harvested stack to this callback, which spawns it at
                    // droppos. The drops happen before and regardless of the type checks below, so
                    // a harvestable block that matches no branch still yields its drops and stays
                    // in place.
                    handler?.OnBlockBroken(null, voxelPos.AsBlockPos, 1f, delegate (BlockDropItemStack harvestedStack)
                    {
                        world.SpawnItemEntity(harvestedStack != null ? harvestedStack.GetNextItemStack() : null, droppos);
                    });


                    // The first matching branch wins. Class tests come first, then base-game codes
                    // by substring. Because Contains is used, order matters: a path containing
                    // drypackeddirt also contains packeddirt, so it takes the packeddirt branch.
                    if (block is BlockForestFloor)
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);


                    }
                    else if (block is BlockSoil)
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);


                    }
                    else if (block is BlockSoilDeposit)
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);


                    }
                    else if (block is BlockTermiteMound)
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);


                    }
                    else if (block is BlockStalagSection)
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);


                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("packeddirt"))
                    {

                        // From here each test also requires the game domain, so blocks from other
                        // mods with the same path fragments are not broken by these branches.
                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("drypackeddirt"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("muddygravel"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("soil-"))
                    {

                        // soil- is a loose fragment: any game path holding it that reaches this
                        // test breaks here.
                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("rock-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("bonysoil"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("rammed-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("sludgygravel"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("strawbedding"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("sand-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("sandwavy-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("gravel-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("stonepath"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("drystone"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("daub-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }

                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("cobbleskull-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("cobblestone-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("cobblestonestairs-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("cobblestoneslab-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("cobblestonefan-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("rockslab-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("rockpolished-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("polishedrockold-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("diamond-stone-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("stonebricks-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("stonebrickslab-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("stonebrickstairs-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("packedglacierice"))
                    {

                        // packedglacierice is tested before glacierice; both break, so the order
                        // only decides which branch runs.
                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("snowlayer-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("snowblock"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);
                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("lakeice"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }
                    else if (block.Code.Domain.Equals("game") && block.Code.Path.Contains("glacierice"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                    }


                    else if (block.Code.Domain.Equals("dravolor") && block.Code.Path.Contains("magicstationcelestialprism-normal-"))
                    {

                        // Station codes are matched in this mod's domain; any variant whose path
                        // holds the fragment is broken before the replacement is spawned.
                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                        // Always resolves the fixed north variant, so a station facing any
                        // direction comes back as the same north-facing item.
                        var blockToDrop = playerIn.World.GetBlock(new AssetLocation("dravolor:magicstationcelestialprism-normal-north"));
                        // Spawns one item at the cell centre with zero velocity; a station at (10,
                        // 64, 20) drops at (10.5, 64.5, 20.5).
                        playerIn.World.SpawnItemEntity(new ItemStack(blockToDrop, 1), new Vec3d(voxelPos.X + 0.5, voxelPos.Y + 0.5, voxelPos.Z + 0.5), new Vec3d(0, 0, 0));
                    }
                    else if (block.Code.Domain.Equals("dravolor") && block.Code.Path.Contains("magicstationdevouringvoid-normal-"))
                    {

                        world.BlockAccessor.BreakBlock(voxelPos.AsBlockPos, byPlay);

                        // Same pattern as the prism branch: break first, then drop one
                        // north-facing copy at the cell centre.
                        var blockToDrop = playerIn.World.GetBlock(new AssetLocation("dravolor:magicstationdevouringvoid-normal-north"));
                        playerIn.World.SpawnItemEntity(new ItemStack(blockToDrop, 1), new Vec3d(voxelPos.X + 0.5, voxelPos.Y + 0.5, voxelPos.Z + 0.5), new Vec3d(0, 0, 0));


                    }

                }
            }

        }



    }
}
