/*
 * Candle block that attaches to the ground or to block sides through its base class. It adds
 * load-time setup, a held tooltip, an idle-animation rule and a map color. OnLoaded turns the
 * "attachmentAreas" attribute into integer cuboids keyed by name. The tooltip text is looked up
 * from the item's first two code parts.
 */
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.block.lightsource
{
    public class BlockMageCandleRM : BlockGroundAndSideAttachable
    {
        public static string NAME { get; } = "BlockMageCandleRM";
        /// <summary>
        /// Stays null when the block has no usable "attachmentAreas" attribute; otherwise it holds
        /// one cuboid per attribute key.
        /// </summary>
        private Dictionary<string, Cuboidi> attachmentAreas;

        public BlockMageCandleRM() : base()
        {
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // Set on every load, after the base load has run.
            HeldPriorityInteract = true;

            Dictionary<string, RotatableCube> rotatableAreas = Attributes?["attachmentAreas"].AsObject<Dictionary<string, RotatableCube>>(null);
            if (rotatableAreas != null)
            {
                attachmentAreas = new Dictionary<string, Cuboidi>();
                foreach (KeyValuePair<string, RotatableCube> area in rotatableAreas)
                {
                    // Each cube's rotation origin is set to 8,8,8 before the rotated copy is made,
                    // so the rotation turns about that point.
                    area.Value.Origin.Set(8.0, 8.0, 8.0);
                    attachmentAreas[area.Key] = area.Value.RotatedCopy().ConvertToCuboidi();
                }
            }
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string commonName = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string specificName = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // Example: code parts "x" and "y" give the key "dravolor:tooltip-block-x-y". A line
            // holding a single space follows before the base info.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + commonName +"-" + specificName));
            dsc.AppendLine(" ");
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        public override string GetHeldTpIdleAnimation(ItemSlot activeHotbarSlot, Entity forEntity, EnumHand hand)
        {
            // While the "startfire" animation is active, null is returned instead of the base idle
            // animation.
            if (forEntity.AnimManager.IsAnimationActive("startfire"))
            {
                return null;
            }
            return base.GetHeldTpIdleAnimation(activeHotbarSlot, forEntity, hand);
        }
        /// <summary>
        /// A fixed map color, swapped for a second fixed value under COLORBLIND_MODE.
        /// </summary>
        public override int GetColor(ICoreClientAPI capi, BlockPos pos)
        {
            int ColorIn = 15180031;
            if (DravoLor.config.COLORBLIND_MODE)
            {
                ColorIn = 1627765;
            }

            return ColorIn;
        }
    }
}
