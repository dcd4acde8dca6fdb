/*
 * Item behaviour that turns a shift+right-click hold into beam extraction. The target is the
 * selected block, or with ctrl the block next to it across the clicked face. Interaction start
 * asks BeamExtractorMod whether anything there is extractable, and only then takes over handling.
 * Each step keeps the hold going until useTime has passed. Then, on the server, it extracts as
 * many beams as remaining durability allows, damages the tool by toolCost per beam, and ends the
 * interaction.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace BeamTools.Items
{
    public class BehaviorBeamExtractor : CollectibleBehavior
    {
        private BeamExtractorMod mod;

        /// <summary>
        /// Durability charged per beam. Zero or less means no limit and no damage.
        /// </summary>
        private int toolCost;
        /// <summary>
        /// Seconds the button must be held before extraction; 0 when unset.
        /// </summary>
        private float useTime;

        private WorldInteraction[] interactions;

        public BehaviorBeamExtractor(CollectibleObject collObj) : base(collObj)
        {
        }

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);

            toolCost = properties["toolCost"].AsInt(0);
            useTime = properties["useTime"].AsFloat(0);
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            mod = api.ModLoader.GetModSystem<BeamExtractorMod>();
        }

        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot, ref EnumHandling handling)
        {
            handling = EnumHandling.Handled;

            // Built on the first call and reused afterwards.
            interactions ??= new WorldInteraction[]
            {
                new WorldInteraction
                {
                    ActionLangCode = "beamtools:heldhelp-extract-beam-inside",
                    MouseButton = EnumMouseButton.Right,
                    HotKeyCodes = ["shift"]
                },
                new WorldInteraction
                {
                    ActionLangCode = "beamtools:heldhelp-extract-beam-outside",
                    MouseButton = EnumMouseButton.Right,
                    HotKeyCodes = ["shift", "ctrl"]
                }
            };
            return interactions;
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling, ref EnumHandling handling)
        {
            // Without shift and a selected block, the item's default handling is left alone.
            if (blockSel == null || byEntity?.Controls.ShiftKey != true)
            {
                return;
            }

            BlockPos pos = byEntity.Controls.CtrlKey ? blockSel.Position.AddCopy(blockSel.Face) : blockSel.Position;

            if (!mod.CanExtractBeams(byEntity, pos))
            {
                return;
            }

            // Marking the hand interaction handled keeps the hold going into OnHeldInteractStep.
            // With nothing to extract, the default use proceeds instead.
            handling = EnumHandling.PreventDefault;
            handHandling = EnumHandHandling.Handled;
        }

        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandling handling)
        {
            if (blockSel == null || byEntity?.Controls.ShiftKey != true)
            {
                return false;
            }

            // The client keeps returning true past useTime. Only the server extracts, and its
            // false return ends the hold.
            if (secondsUsed < useTime || byEntity.World.Side != EnumAppSide.Server)
            {
                handling = EnumHandling.PreventDefault;
                return true;
            }

            // Number of beams the tool can pay for. Remaining durability 25 with toolCost 10 gives
            // 2. Durability below toolCost gives 0, so nothing is extracted, though the hold still
            // ends.
            int maxCount = toolCost <= 0 ? int.MaxValue : slot.Itemstack.Collectible.GetRemainingDurability(slot.Itemstack) / toolCost;
            if (maxCount > 0)
            {
                BlockPos pos = byEntity.Controls.CtrlKey ? blockSel.Position.AddCopy(blockSel.Face) : blockSel.Position;
                int extracted = mod.TryExtractBeams(byEntity, pos, maxCount);
                // The cast holds because TryExtractBeams returns more than 0 only for an
                // EntityPlayer. Players in creative mode take no damage.
                if (extracted > 0 && toolCost > 0 && ((EntityPlayer)byEntity).Player.WorldData.CurrentGameMode != EnumGameMode.Creative)
                {
                    slot.Itemstack.Collectible.DamageItem(byEntity.World, byEntity, slot, toolCost * extracted);
                }
            }
            handling = EnumHandling.PreventSubsequent;
            return false;
        }
    }
}
