using Coinage.BlockEntities;
using Coinage.Extensions;
using Coinage.Items;
using System.Diagnostics.CodeAnalysis;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace Coinage.Blocks
{
    internal sealed class BlockAnvilPile : Block
    {
        public const string Identifier = "pile";

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // Any other block entity, or none at this position, means the interaction is not
            // handled.
            if (api.World.BlockAccessor.GetBlockEntity(blockSel.Position) is not BEAnvilPile be) { return false; }

            // do we have an anvil?
            bool hasAnvil = be.HasAnvil;

            // what's in our active hand?
            ItemSlot hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            // we can't put another anvil in if we already have one
            // so we need to handle a die in our hotbar slot here
            if (api.IsClientSide() && !hasAnvil)
            {
                // The client only reports the interaction as handled. The server side below moves
                // the item.
                if (hotbarSlot?.Itemstack?.Item is ItemAnvilDie)
                {
                    return true;
                }
            }
            if (api.IsServerSide() && !hasAnvil)
            {
                if (hotbarSlot?.Itemstack?.Item is ItemAnvilDie)
                {
                    // Only one die goes into the anvil slot. MarkDirty(true) syncs the change to
                    // clients.
                    _ = hotbarSlot.TryPutInto(world, be.AnvilSlot, 1);
                    be.MarkDirty(true);
                    return true;
                }
            }


            // if we don't already have a planchet, is there a planchet in our active hotbar slot?
            if (api.IsServerSide() && !be.HasPlanchet)
            {
                if (hotbarSlot?.Itemstack?.Item is ItemPlanchet)
                {
                    // Tries to move the whole held stack of planchets. The client gets no early
                    // true here, so the call falls through to the base handler.
                    _ = hotbarSlot.TryPutInto(world, be.PlanchetSlot, hotbarSlot.Itemstack.StackSize);
                    be.MarkDirty(true);
                    return true;
                }
            }

            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }


        public override bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (api.World.BlockAccessor.GetBlockEntity(blockSel.Position) is BEAnvilPile be)
            {
                // Sends each step on to the block entity, but the return value comes from the base
                // block, not from the entity.
                be.OnBlockInteractStep(secondsUsed, world, byPlayer, blockSel);
            }

            return base.OnBlockInteractStep(secondsUsed, world, byPlayer, blockSel);
        }
    }
}
