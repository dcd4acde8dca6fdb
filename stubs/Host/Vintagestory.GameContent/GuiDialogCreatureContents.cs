// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>The dialog showing a creature's inventory; the stand-in draws nothing.</summary>
    public class GuiDialogCreatureContents : GuiDialog
    {
        private Entity owningEntity;
        private new ICoreClientAPI capi;
        public InventoryGeneric Inv;
        public string Title;

        public GuiDialogCreatureContents(InventoryGeneric inv, Entity owningEntity, ICoreClientAPI capi, string title) : base(capi)
        {
            Inv = inv;
            this.owningEntity = owningEntity;
            this.capi = capi;
            Title = title;
        }

        public override string ToggleKeyCombinationCode => null;

        /// <summary>Whether the player's eye is within picking range of the creature.</summary>
        public bool IsInRangeOfBlock()
        {
            var plr = capi.World.Player;
            var eye = plr.Entity.Pos.XYZ.Add(plr.Entity.LocalEyePos);
            float range = plr.WorldData.PickingRange;
            return owningEntity.Pos.SquareDistanceTo(eye) <= range * range;
        }
    }
}
