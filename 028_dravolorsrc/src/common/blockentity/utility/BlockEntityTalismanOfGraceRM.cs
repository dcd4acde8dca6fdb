/*
 * Heals nearby living creatures by a small amount every second, and gives the talisman block a
 * one-time spin animation on the client. The block's code path variant (unstable1, unstable2,
 * unstable3 or permanent) decides both the healing radius and whether the block ages. Initialize
 * registers two 1-second listeners on both sides: OnEffectTick picks a tier and passes it to
 * RunApplyBuffToNonPlayerEntities, which passes each entity found to ApplyEffect. On1000msTick
 * counts TimeLived for unstable variants, and the server turns the block into air once the
 * configured duration has passed. TimeLived is saved in the tree attributes, and GetBlockInfo
 * shows the remaining time through GetRemainingTime.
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
    /// A util BE that slowly heals living creatures around it
    /// </summary>
    public class BlockEntityTalismanOfGraceRM : BlockEntity
    {
        public static string NAME { get; } = "BlockEntityTalismanOfGraceRM";

        protected ICoreClientAPI capi;
        /// <summary>
        /// Looked up from the BEBehaviorAnimatable behavior on every access, so it is null when the
        /// block has no such behavior; that is why callers use ?. or check for null.
        /// </summary>
        private BlockEntityAnimationUtil animUtil { get { return GetBehavior<BEBehaviorAnimatable>()?.animUtil; } }
        /// <summary>
        /// Seconds this unstable block has existed, counted by On1000msTick and saved under
        /// "timelived" so the lifetime continues across reloads.
        /// </summary>
        public int TimeLived { get; set; }
        /// <summary>
        /// Handle of the client's 500 ms listener, kept so OnClientGameTick can unregister itself
        /// after starting the animation.
        /// </summary>
        private long listenerid1 { get; set; }
        public BlockEntityTalismanOfGraceRM()
        {

        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            capi = api as ICoreClientAPI;
            // Both listeners run every 1000 ms on client and server alike: the first heals, the
            // second ages the block.
            RegisterGameTickListener(OnEffectTick, 1000);
            RegisterGameTickListener(On1000msTick, 1000);
            if (api.World.Side.IsClient())
            {
                // The animator is given the block shape's Y rotation so the animated model faces
                // the same way as the placed block.
                float curyrot = Block.Shape.rotateY;
                this.animUtil?.InitializeAnimator("talismanofgrace", null, null, new Vec3f(0, curyrot, 0));
                listenerid1 = RegisterGameTickListener(OnClientGameTick, 500);
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            dsc.AppendLine("================================");
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofgrace-message0"));
            dsc.AppendLine("================================");
            // The radius shown here is 3 unless a variant matches: 3 for unstable1, 6 for
            // unstable2, 9 for unstable3 and permanent. Remaining time is duration minus TimeLived
            // in seconds. For example, a duration of 600 with TimeLived 125 gives 475, shown as
            // "7m 55s".
            float AoE = 3;
            if (this.Block.Code.Path.Contains("-unstable1-"))
            {
                AoE = 3;
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofgrace-timeremaining",GetRemainingTime(capi.World.Player.Entity, (DravoLor.config.BLOCK_TALISMANOFGRACE_DURATION - this.TimeLived))));

            }
            if (this.Block.Code.Path.Contains("-unstable2-"))
            {
                AoE = 6;
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofgrace-timeremaining", GetRemainingTime(capi.World.Player.Entity, (DravoLor.config.BLOCK_TALISMANOFGRACE_DURATION - this.TimeLived))));
            }
            if (this.Block.Code.Path.Contains("-unstable3-"))
            {
                AoE = 9;
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofgrace-timeremaining", GetRemainingTime(capi.World.Player.Entity, (DravoLor.config.BLOCK_TALISMANOFGRACE_DURATION - this.TimeLived))));
            }
            // Permanent blocks never age, so an infinity sign is shown instead of a computed time.
            if (this.Block.Code.Path.Contains("-permanent-"))
            {
                AoE = 9;
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofgrace-timeremaining", "∞"));

            }
            dsc.AppendLine("");
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofgrace-message1",AoE));
            dsc.AppendLine("================================");
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            // Defaults to 0 so a block without saved data starts its lifetime fresh.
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
            base.OnBlockBroken();
        }

        /// <summary>
        /// Applies in radius effects
        /// </summary>
        /// <param name="dt"></param>
        /// 
        public void OnEffectTick(float dt)
        {
            // Each variant check is separate; permanent uses the same tier 3 as unstable3. The
            // tier sets the search radius in RunApplyBuffToNonPlayerEntities: 1 gives 4 blocks, 2
            // gives 7, 3 gives 10.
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
            // Retries every 500 ms until Block, the animator and the world are all available. It
            // then starts "spin" if it is not already running and unregisters, so the start is
            // attempted only once.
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
                // Counted on both sides so the client tooltip stays current, but only the server
                // removes the block.
                this.TimeLived = this.TimeLived + 1;

                // check for destruction
                if (Api.World.Side.IsServer())
                {
                    //implode after duration is ended
                    if (this.TimeLived > DravoLor.config.BLOCK_TALISMANOFGRACE_DURATION)
                    {
                        // The block's light is removed before the block itself so it does not
                        // linger. SetBlock with id 0 places air, and MarkBlockDirty makes the
                        // change get sent out and redrawn.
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
            // Tier 1 gives 4, tier 2 gives 7, tier 3 gives 10. The same value is used for
            // horizontal and vertical reach.
            float range = (attachedrunestonetier * 3) + 1;
            // The search is centred on the middle of the block. The filter accepts any living
            // EntityAgent, which includes players.
            Entity[] EntityList = Api.World.GetEntitiesAround(this.Pos.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), range, range, (Entity e) => e is EntityAgent && e.Alive);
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
            // Type and alive checks are repeated here, so a direct call with any other entity has
            // no effect.
            if (entity is not EntityAgent) { return; }
            EntityAgent TargetEntity = entity as EntityAgent;
            if (TargetEntity.Alive)
            {
                if (TargetEntity.HasBehavior<EntityBehaviorHealth>())
                {
                    EntityBehaviorHealth EnBehaviorHealth = TargetEntity.GetBehavior<EntityBehaviorHealth>();
                    // Adds 0.1 per call, which is 0.1 health per second at the 1000 ms tick. The
                    // clamp below catches overshoot: 9.95 of 10 becomes 10.05 and is then set back
                    // to 10.
                    if (EnBehaviorHealth.Health < EnBehaviorHealth.MaxHealth)
                    {
                        EnBehaviorHealth.Health = EnBehaviorHealth.Health + 0.1f;
                    }
                    // limit
                    if (EnBehaviorHealth.Health > EnBehaviorHealth.MaxHealth)
                    {
                        EnBehaviorHealth.Health = EnBehaviorHealth.MaxHealth;
                    }
                }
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
            // Input is in seconds. Zero or negative values, such as when TimeLived has passed the
            // duration, return "0s" before TimeSpan is built.
            float miliseconds = duration * 1000;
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
                // Whole minutes drop the seconds part: 600 s gives "10m", and 725 s gives "12m
                // 05s".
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
