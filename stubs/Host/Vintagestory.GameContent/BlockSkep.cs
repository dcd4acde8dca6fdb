// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A straw skep, empty or populated (code skep-empty-* / skep-populated-*). Breaking a populated one may release a beemob; a bare hand picks it up.</summary>
    public class BlockSkep : Block
    {
        protected float beemobSpawnChance = 0.4f;

        public bool IsEmpty() => FirstCodePart(1) == "empty";

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            var slot = byPlayer?.InventoryManager?.ActiveHotbarSlot;
            if (slot == null || !slot.Empty) return base.OnBlockInteractStart(world, byPlayer, blockSel);
            slot.Itemstack = new ItemStack(this);
            slot.MarkDirty();
            world.BlockAccessor.SetBlock(0, blockSel.Position);
            return true;
        }

        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            if (world.Side == EnumAppSide.Server && !IsEmpty() && world.Rand.NextDouble() < beemobSpawnChance)
            {
                EntityProperties type = world.GetEntityType(new AssetLocation("beemob"));
                if (type != null)
                {
                    Entity entity = world.ClassRegistry.CreateEntity(type);
                    entity.ServerPos.SetPos(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5);
                    world.SpawnEntity(entity);
                }
            }
            base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
        }
    }
}
