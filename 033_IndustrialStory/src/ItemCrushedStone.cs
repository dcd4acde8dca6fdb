/*
 * When a crushed-stone item entity lies swimming, each server-side idle tick has a 2% chance to
 * turn the whole stack into the item named by its "slakedCode" attribute. The stack size is kept,
 * and the swap shows cube particles and plays a water-wave sound.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace IndustrialStory
{
    public class ItemCrushedStone : Item
    {
        public override void OnGroundIdle(EntityItem entityItem)
        {
            base.OnGroundIdle(entityItem);

            IWorldAccessor world = entityItem.World;
            // Clients return here, so the random roll and the swap happen only once, on the
            // server.
            if (world.Side != EnumAppSide.Server) return;

            if (entityItem.Swimming && world.Rand.NextDouble() < 0.02)
            {
                string slakedCode = Attributes?["slakedCode"]?.AsString(null);
                // A missing attribute or an unknown item code leaves the stack unchanged.
                if (string.IsNullOrEmpty(slakedCode)) return;
                Item slaked = world.GetItem(new AssetLocation(slakedCode));
                if (slaked == null) return;

                ItemStack newStack = new ItemStack(slaked, entityItem.Itemstack.StackSize);
                world.SpawnCubeParticles(entityItem.ServerPos.XYZ, entityItem.Itemstack, 0.3f, 5, 0.5f, null);
                world.PlaySoundAt(new AssetLocation("sounds/environment/waterwaves"), entityItem.ServerPos.X, entityItem.ServerPos.Y, entityItem.ServerPos.Z, null, false, 16f, 0.5f);

                entityItem.Itemstack = newStack;
                // Marks the shape as changed so the entity is drawn as the new item.
                entityItem.MarkShapeModified();
            }
        }
    }
}
