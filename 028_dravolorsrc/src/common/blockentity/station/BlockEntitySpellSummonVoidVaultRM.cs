/*
 * The summoned void vault: on the client it plays its "open" animation while a player stands
 * within OpenRange of it, and closes again once nobody is near. The renderer reads that state.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity.station
{
    public class BlockEntitySpellSummonVoidVaultRM : BlockEntity
    {
        public static string NAME { get; } = "BlockEntitySpellSummonVoidVaultRM";

        public float OpenRange { get; set; } = 3f;

        public BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            if (api.Side == EnumAppSide.Client)
            {
                animUtil?.InitializeAnimator("spellsummonvoidvault");
                RegisterGameTickListener(OnClientTick, 250);
            }
        }

        private void OnClientTick(float dt)
        {
            if (animUtil == null) return;
            bool playerNear = Api.World.GetEntitiesAround(Pos.ToVec3d().Add(0.5, 0.5, 0.5), OpenRange, OpenRange, e => e is EntityPlayer && e.Alive).Length > 0;
            bool open = animUtil.activeAnimationsByAnimCode.ContainsKey("open");
            if (playerNear && !open)
            {
                animUtil.StartAnimation(new AnimationMetaData { Animation = "open", Code = "open", AnimationSpeed = 1f });
            }
            if (!playerNear && open)
            {
                animUtil.StopAnimation("open");
            }
        }
    }
}
