/*
 * Block entity behavior that fetches the ClothManager mod system when initialized and reports
 * whether a cloth system, meaning a rope, is attached at its block entity's position.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Watersheds.BlockEntities
{
    public class BEBehaviorPulley : BlockEntityBehavior
    {
        private ClothManager clothManager;

        public BEBehaviorPulley(BlockEntity blockentity) : base(blockentity)
        {
        }

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);
            clothManager = api.ModLoader.GetModSystem<ClothManager>();
        }

        public bool HasRopeAttached
        {
            get
            {
                // Before Initialize has run, the manager is null, so this reports false instead of
                // throwing.
                return clothManager?.GetClothSystemAttachedToBlock(Blockentity.Pos) != null;
            }
        }
    }
}
