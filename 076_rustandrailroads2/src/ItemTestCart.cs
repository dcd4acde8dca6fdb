/*
 * Places a test cart entity when the held item is used on a block. After a land-claim check, it
 * takes one item from the slot unless the player is in creative mode. It then looks up the
 * rustandrailroads2:testcart entity type, puts a new entity of that type beside the clicked face
 * and spawns it. If that entity type is not loaded, it logs an error and, on the client, shows an
 * in-game error instead of spawning.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace rustandrailroads2
{
    public class ItemTestCart : Item
    {
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            // Only block targets place a cart; clicking air or an entity does nothing here.
            if (blockSel == null) return;

            IPlayer byPlayer = byEntity.World.PlayerByUid((byEntity as EntityPlayer).PlayerUID);
            // Without build-or-break access at the clicked block, the interaction stops before any
            // item is taken.
            if (!byEntity.World.Claims.TryAccess(byPlayer, blockSel.Position, EnumBlockAccessFlags.BuildOrBreak)) return;

            if (!(byEntity is EntityPlayer) || byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative)
            {
                slot.TakeOut(1);
                slot.MarkDirty();
            }

            AssetLocation asloc = new AssetLocation("rustandrailroads2:testcart");
            EntityProperties props = byEntity.World.GetEntityType(asloc);

            if (props == null)
            {
                byEntity.World.Logger.Error("Test Cart: No such entity - {0}", asloc);

                if (api.World.Side == EnumAppSide.Client)
                {
                    (api as ICoreClientAPI).TriggerIngameError(this, "nosuchentity", string.Format("No such entity '{0}' loaded.", asloc));
                }
                return;
            }

            Entity entity = byEntity.World.ClassRegistry.CreateEntity(props);
            if (entity != null)
            {


                // Unless the selection was already offset, the cart goes one block out along the
                // clicked face's normal. X and Z get +0.5 to centre it in that block, but Y does
                // not, so it sits on the block floor. For the top face of block (10,64,20) this
                // gives (10.5, 65, 20.5).
                entity.ServerPos.X = (float)blockSel.Position.X + (blockSel.DidOffset ? 0 : blockSel.Face.Normali.X) + 0.5f;
                entity.ServerPos.Y = (float)blockSel.Position.Y + (blockSel.DidOffset ? 0 : blockSel.Face.Normali.Y);
                entity.ServerPos.Z = (float)blockSel.Position.Z + (blockSel.DidOffset ? 0 : blockSel.Face.Normali.Z) + 0.5f;
                entity.ServerPos.Yaw = byEntity.ServerPos.Yaw;

                // Pos is copied from ServerPos so both start at the same spot, facing the same yaw
                // as the placer.
                entity.Pos.SetFrom(entity.ServerPos);


                entity.PositionBeforeFalling.Set(entity.ServerPos.X, entity.ServerPos.Y, entity.ServerPos.Z);
                entity.Attributes.SetString("origin", "playerplaced");
                byEntity.World.SpawnEntity(entity);
                // PreventDefaultAction stops the game's default handling of the held item once the
                // cart is spawned.
                handHandling = EnumHandHandling.PreventDefaultAction;

            }
        }


        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
    }
}
