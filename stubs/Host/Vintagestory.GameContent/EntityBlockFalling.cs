// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A block falling from initialPos; it takes the block out of the world when spawned (the stand-in lets it fall no further).</summary>
    public class EntityBlockFalling : Entity
    {
        public BlockPos initialPos;
        public Block Block;
        public EntityBlockFalling() { }

        public EntityBlockFalling(Block block, BlockEntity blockEntity, BlockPos initialPos, AssetLocation fallSound, float impactDamageMul, bool canFallSideways, float dustIntensity)
        {
            Block = block;
            this.initialPos = initialPos.Copy();
            Code = new AssetLocation("game:blockfalling");
            ServerPos.SetPos(initialPos.X + 0.5, initialPos.Y, initialPos.Z + 0.5);
        }

        public override void OnEntitySpawn()
        {
            base.OnEntitySpawn();
            if (Api?.Side == EnumAppSide.Server) World.BlockAccessor.SetBlock(0, initialPos);
        }
    }
}
