/*
 * Drives an animated talisman block whose unstable variants expire after a configured number of
 * seconds. On the client, Initialize sets up the animator and a 500 ms listener that starts a
 * "spin" animation once and then unregisters. On both sides, a 1-second listener adds to TimeLived
 * for unstable variants, and the server replaces the block with air once the lifetime passes
 * DravoLor.config.BLOCK_TALISMANOFRESONANCE_DURATION. TimeLived is saved under "timelived".
 * GetBlockInfo builds the tooltip from localized lines, the remaining time and the default picking
 * range. A separate helper selects living players with a watched magic flag inside a radius that
 * grows with tier.
 */
using System;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;


namespace dravolor.src.common.blockentity.utility
{
    /// <summary>
    /// A util BE with an animated talisman and a limited lifetime when unstable
    /// </summary>
    public class BlockEntityTalismanOfResonanceRM : BlockEntity
    {
        public static string NAME { get; } = "BlockEntityTalismanOfResonanceRM";

        protected ICoreClientAPI capi;
        /// <summary>
        /// Looked up from BEBehaviorAnimatable each time it is read, and null if the block lacks
        /// that behavior.
        /// </summary>
        private BlockEntityAnimationUtil animUtil { get { return GetBehavior<BEBehaviorAnimatable>()?.animUtil; } }
        /// <summary>
        /// Seconds of life counted for unstable variants; it persists through ToTreeAttributes and
        /// FromTreeAttributes.
        /// </summary>
        public int TimeLived { get; set; }
        /// <summary>
        /// Stores the id returned by the client listener registration so OnClientGameTick can
        /// remove that listener.
        /// </summary>
        private long listenerid1 { get; set; }
        public BlockEntityTalismanOfResonanceRM()
        {

        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            capi = api as ICoreClientAPI;
            // This is the only periodic listener on both sides. It ages the block and, on the
            // server, removes expired unstable blocks.
            RegisterGameTickListener(On1000msTick, 1000);
            if (api.World.Side.IsClient())
            {
                // Rotates the animated model by the shape's Y rotation so it matches the placed
                // block's facing.
                float curyrot = Block.Shape.rotateY;
                this.animUtil?.InitializeAnimator("talismanofresonance", null, null, new Vec3f(0, curyrot, 0));
                listenerid1 = RegisterGameTickListener(OnClientGameTick, 500);
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            dsc.AppendLine("================================");
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofresonance-message0"));
            dsc.AppendLine("================================");
            //shows the AoE of the spells
            float AoE = GlobalConstants.DefaultPickingRange;
            // Only unstable1 and permanent add a time line here. For example, a duration of 300
            // with TimeLived 50 shows "4m 10s".
            if (this.Block.Code.Path.Contains("-unstable1-"))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofresonance-timeremaining", GetRemainingTime(capi.World.Player.Entity, (DravoLor.config.BLOCK_TALISMANOFRESONANCE_DURATION - this.TimeLived))));
            }
            if (this.Block.Code.Path.Contains("-permanent-"))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofresonance-timeremaining", "∞"));
            }
            dsc.AppendLine("");
            // The range shown is the game's default picking range constant, not a value taken from
            // the variant.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofresonance-message1",AoE));
            dsc.AppendLine("================================");
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            // Missing data reads as 0, so the block's lifetime starts over from zero.
            this.TimeLived =  tree.GetInt("timelived", 0);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetInt("timelived", this.TimeLived);
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken(byPlayer);
        }

        /// <summary>
        /// Applies in radius effects
        /// </summary>
        /// <param name="dt"></param>

        public void On500msTick(float dt)
        {
            // Maps the variant to a tier, with permanent using tier 3. The helper turns tier t
            // into a radius of 3t + 1 blocks.
            if (this.Block.Code.Path.Contains("-unstable1-"))
            {
                RunApplyBuffToNonPlayerEntities(1, Api.World, Pos);
            }
            if (this.Block.Code.Path.Contains("-unstable2-"))
            {
                RunApplyBuffToNonPlayerEntities(2, Api.World, Pos);
            }
            if (this.Block.Code.Path.Contains("-unstable3-"))
            {
                RunApplyBuffToNonPlayerEntities(3, Api.World, Pos);
            }
            if (this.Block.Code.Path.Contains("-permanent-"))
            {
                RunApplyBuffToNonPlayerEntities(3, Api.World, Pos);
            }
        }

        private void OnClientGameTick(float dt)
        {
            // Polled every 500 ms until the block, the animator and the world exist. After the
            // first pass that gets that far, the listener is removed.
            if (Block != null && animUtil != null)
            {
                if (this.Api?.World != null) // Wait for dependencies to be resolved client-side
                {
                    if (!animUtil.activeAnimationsByAnimCode.ContainsKey("spin"))
                    {
                        animUtil.StartAnimation(new AnimationMetaData()
                        {
                            Animation = "spin",
                            Code = "spin",
                            AnimationSpeed = 1.5f,
                            EaseInSpeed = 10,
                            EaseOutSpeed = 10,
                            Weight = 1,
                            BlendMode = EnumAnimationBlendMode.AddAverage
                        });
                    }

                    // Unregister after success
                    UnregisterGameTickListener(this.listenerid1);
                    return;
                }
            }
        }

        private void On1000msTick(float dt)
        {
            // dont increase time if its permanent
            if
            (
                this.Block.Code.Path.Contains("-unstable1-") ||
                this.Block.Code.Path.Contains("-unstable2-") ||
                this.Block.Code.Path.Contains("-unstable3-")
            )
            {
                // Incremented on client and server alike, which keeps the client's tooltip
                // countdown moving. Permanent variants skip this block entirely and never expire.
                this.TimeLived = this.TimeLived + 1;

                // check for destruction
                if (Api.World.Side.IsServer())
                {
                    //implode after duration is ended
                    if (this.TimeLived > DravoLor.config.BLOCK_TALISMANOFRESONANCE_DURATION)
                    {
                        // Light is cleared first, then id 0 (air) replaces the block, and the
                        // position is marked dirty so clients receive the change.
                        Api.World.BlockAccessor.RemoveBlockLight(this.Block.LightHsv, Pos);
                        Api.World.BlockAccessor.SetBlock(0, Pos);
                        Api.World.BlockAccessor.MarkBlockDirty(Pos);
                    }
                }
            }
        }
        public void RunApplyBuffToNonPlayerEntities(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if (attachedrunestonetier == 0)
            {
                //no tier, do nothing
                return;
            }
            // Tier 1 gives 4, tier 2 gives 7 and tier 3 gives 10 blocks, used for both horizontal
            // and vertical reach.
            float range = (attachedrunestonetier * 3) + 1;
            // Only living players whose watched attribute
            // "entitybehavior-player-ismagicunlocked_rm" is true are selected. A missing attribute
            // counts as false.
            Entity[] EntityList = Api.World.GetEntitiesAround(this.Pos.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), range, range, (Entity e) => e is EntityPlayer && e.Alive && ((e as EntityPlayer).WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == true));
            if (EntityList != null)
            {
                for (int i = 0; i < EntityList.Count<Entity>(); i++)
                {
                    var entity = (Entity)EntityList.GetValue(i);
                    ApplyEffect(entity, range);
                }
            }
        }
        protected void ApplyEffect(Entity entity, float Range)
        {
            if (entity is not EntityAgent) { return; }
            EntityAgent TargetEntity = entity as EntityAgent;
            if (TargetEntity.Alive)
            {

            }
        }

        /// <summary>
        /// Formats a remaining duration given in seconds as short text
        /// </summary>
        /// <param name="maxduration"></param>
        /// <returns></returns>
        public static string GetRemainingTime(EntityPlayer player, float maxduration)
        {
            float duration = maxduration;
            float miliseconds = duration * 1000;
            // Seconds are converted to milliseconds. Anything zero or below returns "0s" at once,
            // which covers an expired block whose TimeLived has passed the duration.
            if (miliseconds <= 0)
            {
                return "0s";
            }

            var time = TimeSpan.FromMilliseconds(miliseconds);

            // Check for long hour format (10+ hours):
            if (time.Hours > 9)
            {
                string formatted = $"{time.Hours:D2}h {time.Minutes:D2}m {time.Seconds:D2}s";
                return formatted; //HH h MM m SS s
            }
            else if (time.Hours > 0)
            {
                string formatted = $"{time.Hours:D1}h {time.Minutes:D2}m {time.Seconds:D2}s";
                return formatted; //H h MM m SS s
            }
            else if (time.Minutes > 9)
            {
                // Seconds are shown only when non-zero: 660 s gives "11m", and 661 s gives "11m
                // 01s".
                if (time.Seconds > 0)
                {
                    string formatted = $"{time.Minutes:D1}m {time.Seconds:D2}s";
                    return formatted; //MM m SS s
                }
                string formatted2 = $"{time.Minutes:D1}m"; //M m
                return formatted2;
            }
            else if (time.Minutes > 0)
            {
                if (time.Seconds > 0)
                {
                    string formatted = $"{time.Minutes:D1}m {time.Seconds:D2}s";
                    return formatted; //M m SS s
                }
                string formatted2 = $"{time.Minutes:D1}m"; //M m
                return formatted2;
            }
            else if (time.Seconds > 9)
            {
                string formatted = $"{time.Seconds:D2}s";
                return formatted; //SS s
            }
            else
            {
                string formatted = $"{time.Seconds:D1}s";
                return formatted; //S s
            }
        }
    }
}
