using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace YourNamespace
{
    /// <summary>
    /// A liquid-like item that removes itself as soon as it idles on the ground, with a splash
    /// effect on the server, and that blocks held interaction on the client.
    /// </summary>
    public class ItemKingsEssence : Item
    {
        public override void OnGroundIdle(EntityItem entityItem)
        {
            // The dropped entity is removed on both sides; the effects below use its stack, which
            // is still readable afterwards.
            entityItem.Die(EnumDespawnReason.Removed);

            if (entityItem.World.Side == EnumAppSide.Server)
            {
                var props = BlockLiquidContainerBase.GetContainableProps(entityItem.Itemstack);
                // Example: 200 items at 100 items per litre gives 2 litres, and so 4 cube
                // particles below.
                float litres = entityItem.Itemstack.StackSize / props.ItemsPerLitre;

                entityItem.World.SpawnCubeParticles(
                    entityItem.SidedPos.XYZ,
                    entityItem.Itemstack,
                    0.75f,
                    (int)(litres * 2),
                    0.45f
                );

                // The splash plays at the entity's position with randomised pitch.
                entityItem.World.PlaySoundAt(
                    new AssetLocation("sounds/environment/smallsplash"),
                    (float)entityItem.SidedPos.X,
                    (float)entityItem.SidedPos.InternalY,
                    (float)entityItem.SidedPos.Z,
                    null,
                    randomizePitch: true
                );
            }

            base.OnGroundIdle(entityItem);
        }
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // On the client, held interaction by a player is suppressed with PreventDefault; on
            // the server this override does nothing and does not call the base.
            if (byEntity.World.Side == EnumAppSide.Client && byEntity is EntityPlayer player)
            {
                // Блокируем действия у клиента
                handling = EnumHandHandling.PreventDefault;
                return;
            }
        }
    }
}
