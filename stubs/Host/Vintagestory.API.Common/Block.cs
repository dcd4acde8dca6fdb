// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public class Block : CollectibleObject
    {
        public int BlockId;
        public override int Id => BlockId;
        public override EnumItemClass ItemClass => EnumItemClass.Block;
        public string EntityClass;
        public BlockBehavior[] BlockBehaviors = new BlockBehavior[0];
        public bool IsLiquid() => LiquidCode != null;
        public string LiquidCode;
        public int Replaceable;
        public EnumBlockMaterial BlockMaterial;
        public AdvancedParticleProperties[] ParticleProperties;

        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            bool result = false;
            foreach (var b in BlockBehaviors)
            {
                var h = EnumHandling.PassThrough;
                bool r = b.OnBlockInteractStart(world, byPlayer, blockSel, ref h);
                if (h != EnumHandling.PassThrough) result = r;
                if (h == EnumHandling.PreventSubsequent) break;
            }
            return result;
        }

        public virtual bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) => false;
        public virtual void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) { }

        public virtual void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            world.BlockAccessor.SetBlock(0, pos);
        }

        public virtual void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
        {
            if (EntityClass != null) world.BlockAccessor.SpawnBlockEntity(EntityClass, blockPos, byItemStack);
        }

        public virtual void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
        {
            world.BlockAccessor.RemoveBlockEntity(pos);
        }

        public virtual bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            world.BlockAccessor.SetBlock(BlockId, blockSel.Position, byItemStack);
            return true;
        }

        public virtual bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
            => DoPlaceBlock(world, byPlayer, blockSel, itemstack);

        public virtual ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
            => new[] { new ItemStack(this) };

        public virtual void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos) { }

        public T GetBehavior<T>() where T : BlockBehavior
        {
            foreach (var b in BlockBehaviors) if (b is T t) return t;
            return null;
        }

        public T GetBlockEntity<T>(BlockPos pos) where T : BlockEntity => api?.World.BlockAccessor.GetBlockEntity(pos) as T;

        /// <summary>The stack a player picks from the placed block: one of this block.</summary>
        public virtual ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos) => new ItemStack(this);
    }
}
