/*
 * Runs the panning machine's main block: it picks a facing, takes mechanical power from the sides
 * and gathers pannable material that falls onto it. On placement it turns to join an adjacent
 * power connector if one is found, then places a linked top block above. On breaking it removes
 * that top block and drops the stacks still held in its inventories. Item entities landing on it
 * go into inventory slot 0 when they can be panned. A shared drop table, read from the wooden
 * pan's "panningDrops" attribute, decides which item codes count as pannable.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace PanningMachine {
    public class BlockPanningMachine : BlockMPBase {
        /// <summary>
        /// Static and shared by all panning machine blocks; null until EnsureDropsLoaded fills it,
        /// and reset to null on unload so the next load reads it again.
        /// </summary>
        private static Dictionary<string, PanningDrop[]> dropsBySourceMat;
        internal static Dictionary<string, PanningDrop[]> DropsBySourceMat
            => dropsBySourceMat;

        private BlockFacing orientation;

        public override void OnLoaded(ICoreAPI api) {
            base.OnLoaded(api);
            // The first letter of the "side" variant gives the facing, e.g. "north" yields the
            // north facing.
            orientation = BlockFacing.FromFirstLetter(Variant["side"][0]);
        }

        public override void OnUnloaded(ICoreAPI api) {
            dropsBySourceMat = null;
            base.OnUnloaded(api);
        }
        
        internal static void EnsureDropsLoaded(IWorldAccessor world) {
            // The table is read only once; later calls return at once.
            if(dropsBySourceMat != null)
                return;
            var pan = world.GetBlock(new AssetLocation("game:pan-wooden"));
            // A missing pan or attribute logs an error and leaves the table null, so a later call
            // tries again.
            if(pan?.Attributes is { } attributes && attributes["panningDrops"].Exists) {
                dropsBySourceMat =
                    attributes["panningDrops"].AsObject<Dictionary<string, PanningDrop[]>>();

                if(dropsBySourceMat != null) {
                    var allDrops = dropsBySourceMat.Values;
                    foreach(var v in allDrops)
                    for(int i = 0; i < v.Length; i++) {
                        // Drops whose code holds the "{rocktype}" placeholder stay unresolved,
                        // because they can't name a real item until that placeholder is filled in.
                        if(!v[i].Code.Path.Contains("{rocktype}"))
                            v[i].Resolve(world, "panningdrop");
                    }
                }
                return;
            }
            world.Logger.Error($"[PanningMachine] Could not find wooden pan or its panning drops configuration!");
        }

        /// <summary>
        /// Overridden with an empty body, so a neighbour's connection causes no change here.
        /// </summary>
        public override void DidConnectAt(IWorldAccessor world, BlockPos pos, BlockFacing face) {
        }

        /// <summary>
        /// Power connects only on the two sides perpendicular to the facing: a north-facing machine
        /// accepts east and west but not north or south.
        /// </summary>
        public override bool HasMechPowerConnectorAt(IWorldAccessor world, BlockPos pos, BlockFacing face, BlockMPBase forBlock)
            => orientation != face && orientation != face.Opposite;

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode) {
            if(!CanPlaceBlock(world, byPlayer, blockSel, ref failureCode))
                return false;

            // Looks for a horizontal neighbour that offers a power connector facing back at this
            // position.
            foreach(var pf in BlockFacing.HORIZONTALS) {
                var npos = blockSel.Position.AddCopy(pf);
                var adjBlock = world.BlockAccessor.GetBlock(npos) as IMechanicalPowerBlock;
                if(adjBlock != null && adjBlock.HasMechPowerConnectorAt(world, npos, pf.Opposite, this)) {
                    // The variant faces the counter-clockwise turn of pf, which is perpendicular
                    // to pf, so the placed block has a connector on the side that touches the
                    // neighbour.
                    var assetloc = new AssetLocation("panningmachine:" + FirstCodePart(0) + "-" + pf.GetCCW().Code);
                    Block otherblock = world.GetBlock(assetloc);
                    if(otherblock.DoPlaceBlock(world, byPlayer, blockSel, itemstack)) {
                        adjBlock.DidConnectAt(world, npos, pf.Opposite);
                        WasPlaced(world, blockSel.Position, pf);
                        return true;
                    }
                }
            }

            // With no connectable neighbour, the block is placed as selected and recorded as
            // unconnected with a null facing.
            bool didplace = base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode);
            if(didplace) {
                WasPlaced(world, blockSel.Position, null);
            }

            return didplace;
        }

        public override void WasPlaced(IWorldAccessor world, BlockPos ownPos, BlockFacing connectedOnFacing) {
            base.WasPlaced(world, ownPos, connectedOnFacing);
            //create the fake multiblock blocks on top
            PlaceFakeBlock(world, ownPos);
        }

        /// <summary>
        /// Puts the top block directly above and records this position as its principal, which is
        /// how the top block finds the machine again.
        /// </summary>
        private static void PlaceFakeBlock(IWorldAccessor world, BlockPos pos) {
            var fakeblock = world.GetBlock(new AssetLocation("panningmachine:panningmachinetop"));
            world.BlockAccessor.SetBlock(fakeblock.BlockId, pos.UpCopy());
            if(world.BlockAccessor.GetBlockEntity(pos.UpCopy()) is BEMPMultiblock be)
                be.Principal = pos;
          
        }

        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1) {
            // The block above is cleared only if it is the machine's top part, so an unrelated
            // block there is left standing.
            if(api.World.BlockAccessor.GetBlock(pos.UpCopy()).Code.Path == "panningmachinetop")
                world.BlockAccessor.SetBlock(0, pos.UpCopy());

            // Inventory slot 0 holds the material waiting to be panned; it is spawned at the block
            // centre and then emptied, so the stack exists only as the dropped entity.
            if(world.BlockAccessor.GetBlockEntity(pos) is BEPanningMachine { Inventory: { } entityInv }) {
                //make sure item is dropped
                var slot = entityInv[0];

                if(!slot.Empty) {
                    world.SpawnItemEntity(slot.Itemstack, pos.ToVec3d().Add(0.5, 0.5, 0.5));
                    slot.Itemstack = null;
                    slot.MarkDirty();
                }
            }

            // The same is done for slot 1 of the internal inventory.
            if(world.BlockAccessor.GetBlockEntity(pos) is BEPanningMachine { InternalInventory: { } internalInv }) {
                //make sure item is dropped
                var slot = internalInv[1];

                if(!slot.Empty) {
                    world.SpawnItemEntity(slot.Itemstack, pos.ToVec3d().Add(0.5, 0.5, 0.5));
                    slot.Itemstack = null;
                    slot.MarkDirty();
                }
            }

            base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
        }

        
        /// <summary>
        /// The machine is placeable only if its own position and the two positions above it all
        /// pass the base placement check.
        /// </summary>
        public override bool CanPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref string failureCode) {
            if(!base.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode))
                return false;

            var blockselClone = blockSel.Clone();
            blockselClone.Position = blockSel.Position.UpCopy();
            if(!base.CanPlaceBlock(world, byPlayer, blockselClone, ref failureCode))
                return false;
            blockselClone.Position = blockSel.Position.UpCopy(2);
            return base.CanPlaceBlock(world, byPlayer, blockselClone, ref failureCode);
        }

        
        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos) {
            // Looks one step along the facing and one step against it for angled gears.
            var shaftPosOther = pos.AddCopy(orientation);
            var block = world.BlockAccessor.GetBlock(shaftPosOther) as BlockAngledGears;
            // A gear is broken only when its single facing points back at this block, meaning this
            // machine was the only thing it served.
            if(block != null && block.Facings.Contains(orientation.Opposite) && block.Facings.Length == 1) {
                world.BlockAccessor.BreakBlock(shaftPosOther, null);
            }

            shaftPosOther = pos.AddCopy(orientation.Opposite);
            block = world.BlockAccessor.GetBlock(shaftPosOther) as BlockAngledGears;
            if(block != null && block.Facings.Contains(orientation) && block.Facings.Length == 1) {
                world.BlockAccessor.BreakBlock(shaftPosOther, null);
            }

            base.OnNeighbourBlockChange(world, pos, neibpos);
        }

        
        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact) {
            // Only impacts by item entities are handled; everything else, and any stack that can't
            // be taken, goes to the base collision handling.
            if(!isImpact)
                return;
            if(entity is not EntityItem itementity) return;
            var minedStack = itementity.Itemstack;

            if(CanBePanned(minedStack)) {
                var blockentity = world.BlockAccessor.GetBlockEntity(pos) as BEPanningMachine;
                if(blockentity != null) {
                    //try to put item stack in panning machine
                    var slot = blockentity.Inventory[0];
                    // An empty slot takes a clone of the whole stack and the entity is despawned
                    // as picked up.
                    if(slot.Empty) {
                        slot.Itemstack = minedStack.Clone();
                        slot.MarkDirty();
                        blockentity.MarkDirty();
                        entity.Die(EnumDespawnReason.PickedUp);
                        return;
                    } else if(slot.Itemstack.Collectible.Code.Equals(minedStack.Collectible.Code)) {
                        // A matching stack is topped up to the item's max stack size: with a max
                        // of 64, 60 in the slot and 10 arriving, 4 move over and the entity stays
                        // with 6.
                        var space = minedStack.Collectible.MaxStackSize - slot.StackSize;
                        if(space > 0) {
                            int cnt = Math.Min(space, minedStack.StackSize);
                            slot.Itemstack.StackSize += cnt;
                            itementity.Itemstack.StackSize -= cnt;
                            slot.MarkDirty();
                            blockentity.MarkDirty();
                            if(itementity.Itemstack.StackSize <= 0)
                                entity.Die(EnumDespawnReason.PickedUp);
                            return;
                        }
                    }
                }
            }

            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        /// <summary>
        /// A block counts as pannable only when its "pannable" attribute is true.
        /// </summary>
        public virtual bool IsPannableMaterial(Block block)
            => block.Attributes is { } attr && attr.IsTrue("pannable");

        private bool CanBePanned(ItemStack itemstack) {
            if(itemstack?.Collectible is null)
                return false;
            // Blocks are judged by their attribute; items are judged by the drop table.
            if(itemstack.Collectible is Block block)
                return IsPannableMaterial(block);
            // While the drop table is null, no item stack can be panned.
            if(DropsBySourceMat is { } dbsm) {
                string key = itemstack.Collectible.Code.Path;
                foreach(var pattern in dbsm.Keys) {
                    // The item's code path is matched against each table key as a wildcard
                    // pattern, and the first match is enough.
                    if(WildcardUtil.Match(pattern, key)) {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
