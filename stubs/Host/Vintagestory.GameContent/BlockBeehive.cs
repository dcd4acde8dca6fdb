// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A wild beehive: breaking it on the server releases a beemob.</summary>
    public class BlockBeehive : Block
    {
        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            if (world.Side == EnumAppSide.Server)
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
