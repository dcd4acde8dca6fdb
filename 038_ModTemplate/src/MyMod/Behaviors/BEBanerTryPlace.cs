using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace MyMod.Behaviors
{
    /// <summary>
    /// Lets a held banner item place its banner block: right-clicking a block face places the block
    /// named by the "placeBlock" property (else the held block itself) in front of that face, when
    /// the cell is free and the player may build there, and uses up one item unless in creative.
    /// </summary>
    public class BEBanerTryPlace : CollectibleBehavior
    {
        private AssetLocation placeBlockCode;

        public BEBanerTryPlace(CollectibleObject collObj) : base(collObj)
        {
        }

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);
            string code = properties?["placeBlock"].AsString();
            placeBlockCode = code == null ? null : new AssetLocation(code);
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling, ref EnumHandling handling)
        {
            if (!firstEvent || blockSel == null || slot?.Itemstack == null) return;
            IWorldAccessor world = byEntity.World;
            Block banner = placeBlockCode != null ? world.GetBlock(placeBlockCode) : collObj as Block;
            IPlayer player = (byEntity as EntityPlayer)?.Player;
            if (banner == null || player == null) return;

            BlockSelection placeSel = blockSel.Clone();
            placeSel.Position = blockSel.Position.AddCopy(blockSel.Face);
            // Only a cell that anything may replace, such as air or tall grass, takes the banner.
            if (world.BlockAccessor.GetBlock(placeSel.Position).Replaceable < 6000) return;

            string failureCode = null;
            if (!banner.TryPlaceBlock(world, player, slot.Itemstack, placeSel, ref failureCode)) return;

            if (player.WorldData.CurrentGameMode != EnumGameMode.Creative)
            {
                slot.TakeOut(1);
                slot.MarkDirty();
            }
            handHandling = EnumHandHandling.PreventDefault;
            handling = EnumHandling.PreventSubsequent;
        }
    }
}
