/*
 * Scares nearby creatures away from a placed warding talisman, and for its unstable variants
 * removes the block after a set lifetime. The variant is read from markers in the block code path:
 * unstable1, unstable2 and unstable3 give tiers 1 to 3, and permanent gives tier 3. Every 500 ms,
 * living non-player AI creatures within tier*3+1 blocks whose max health is within the configured
 * limit get a fear task. Every 1000 ms, unstable variants add one to TimeLived, which is saved as
 * "timelived", and the server deletes the block once it passes the configured duration. On the
 * client, a self-removing tick starts the spin animation once.
 */
using dravolor.src.common.entity.aitask.unique;
using dravolor.src.common.entitybehavior;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using System;
using System.Linq;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity.utility
{
    public class BlockEntityTalismanOfWardingRM : BlockEntity
    {
        public static string NAME { get; } = "BlockEntityTalismanOfWardingRM";

        protected ICoreClientAPI capi;
        /// <summary>
        /// Looked up from the animatable behavior on each access, so it is null whenever the block
        /// has no such behavior.
        /// </summary>
        private BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;

        /// <summary>
        /// Counts seconds of ticking for unstable variants only; the tooltip and the removal check
        /// both measure against the configured duration with it.
        /// </summary>
        public int TimeLived { get; set; } = 0;

        /// <summary>
        /// Holds the client tick id so OnClientGameTick can unregister itself after starting the
        /// animation.
        /// </summary>
        private long listenerid1 { get; set; }

        public BlockEntityTalismanOfWardingRM()
        {
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // Null on the server; GetBlockInfo reads the player through it, so the tooltip only
            // works client-side.
            capi = api as ICoreClientAPI;

            // Both timers run on client and server alike, so TimeLived also advances on the client
            // between syncs.
            RegisterGameTickListener(On500msTick, 500);
            RegisterGameTickListener(On1000msTick, 1000);

            if (api.World.Side.IsClient())
            {
                // The shape's Y rotation is passed to the animator so the animated model faces the
                // same way as the placed block.
                float yRot = Block.Shape.rotateY;
                animUtil?.InitializeAnimator("talismanofwarding", null, null, new Vintagestory.API.MathTools.Vec3f(0, yRot, 0));
                listenerid1 = RegisterGameTickListener(OnClientGameTick, 500, 0);
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            dsc.AppendLine("================================");

            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofwarding-message0"));
            dsc.AppendLine("================================");

            // These displayed ranges are 3, 6 and 9, while the search in
            // RunApplyBuffToNonPlayerEntities uses tier*3+1, which is 4, 7 and 10.
            float _RangeBuff = 3f;

            if (Block.Code.Path.Contains("-unstable1-"))
            { _RangeBuff = 3f;
                // Remaining seconds are the duration minus TimeLived; with a duration of 600 and
                // TimeLived 125, the 475 seconds format as "7m 55s".
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofwarding-timeremaining", GetRemainingTime(capi.World.Player.Entity, (DravoLor.config.BLOCK_TALISMANOFWARDING_DURATION - TimeLived))));
            }
            if (Block.Code.Path.Contains("-unstable2-")) { _RangeBuff = 6f;
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofwarding-timeremaining", GetRemainingTime(capi.World.Player.Entity, (DravoLor.config.BLOCK_TALISMANOFWARDING_DURATION - TimeLived))));
            }
            if (Block.Code.Path.Contains("-unstable3-")) { _RangeBuff = 9f;
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofwarding-timeremaining", GetRemainingTime(capi.World.Player.Entity, (DravoLor.config.BLOCK_TALISMANOFWARDING_DURATION - TimeLived))));
            }
            if (Block.Code.Path.Contains("-permanent-")) { _RangeBuff = 9f;
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofwarding-timeremaining", "∞"));
            }

            dsc.AppendLine("");
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofwarding-message1", _RangeBuff));
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofwarding-message2", "50"));
            dsc.AppendLine("================================");
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            // A newly placed talisman has no stored value and starts counting from 0.
            TimeLived = tree.GetInt("timelived", 0);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetInt("timelived", TimeLived);
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken(byPlayer);
        }

        public void On500msTick(float dt)
        {

            if (Block.Code.Path.Contains("-unstable1-"))
            {
                RunApplyBuffToNonPlayerEntities(1, Api.World, Pos);
            }
            if (Block.Code.Path.Contains("-unstable2-"))
            {
                RunApplyBuffToNonPlayerEntities(2, Api.World, Pos);
            }
            if (Block.Code.Path.Contains("-unstable3-"))
            {
                RunApplyBuffToNonPlayerEntities(3, Api.World, Pos);
            }
            // The permanent variant applies fear at tier 3, the same as unstable3, so its search
            // range is 10 blocks.
            if (Block.Code.Path.Contains("-permanent-"))
            {
                RunApplyBuffToNonPlayerEntities(3, Api.World, Pos);
            }
        }

        private void OnClientGameTick(float dt)
        {

            // If the block, animator or world is not ready yet, the listener stays registered and
            // tries again every 500 ms.
            if (Block != null)
            {
                if (animUtil != null)
                {
                    var globalObject = Api;
                    if (globalObject?.World != null)
                    {
                        // The animation is not restarted if "spin" is already active, but the
                        // listener is removed either way once the world is present.
                        bool shouldPlay = !animUtil.activeAnimationsByAnimCode.ContainsKey("spin");
                        if (shouldPlay)
                        {
                            animUtil.StartAnimation(new AnimationMetaData()
                            {
                                Animation = "spin",
                                Code = "spin",
                                AnimationSpeed = 1.5f,
                                EaseInSpeed = 10,
                                EaseOutSpeed = 10,
                                Weight = 1.0f,
                                BlendMode = EnumAnimationBlendMode.AddAverage
                            });
                        }
                        UnregisterGameTickListener(listenerid1);
                    }
                }
            }
        }

        private void On1000msTick(float dt)
        {

            // The permanent variant never counts, so it is never removed by this timer.
            if (Block.Code.Path.Contains("-unstable1-") || Block.Code.Path.Contains("-unstable2-") || Block.Code.Path.Contains("-unstable3-"))
            {
                TimeLived++;

                // Every unstable variant is removed once its counted time passes the duration.
                if (Api.World.Side.IsServer())
                {
                    // The check is strictly greater: with a duration of 600, removal happens on
                    // the tick where TimeLived reaches 601. Time only advances while the block
                    // entity is ticking.
                    if (TimeLived > DravoLor.config.BLOCK_TALISMANOFWARDING_DURATION)
                    {
                        // The light is cleared before the block is replaced with air (block id 0),
                        // and the position is then marked dirty so the change is redrawn and sent
                        // out.
                        Api.World.BlockAccessor.RemoveBlockLight(Block.LightHsv, Pos);
                        Api.World.BlockAccessor.SetBlock(0, Pos);
                        Api.World.BlockAccessor.MarkBlockDirty(Pos);
                    }
                }
            }
        }

        public void RunApplyBuffToNonPlayerEntities(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if (attachedrunestonetier == 0) { return; }

            // The same value is used for the horizontal and vertical search extent: tier 1 gives
            // 4, tier 2 gives 7 and tier 3 gives 10, measured from the block's center.
            float range = ((attachedrunestonetier * 3) + 1);

            // The filter already excludes players, dead entities and entities without task AI
            // before ApplyFear is reached.
            Entity[] entities = Api.World.GetEntitiesAround(Pos.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), range, range, e => !(e is EntityPlayer) && e.Alive && e.HasBehavior<EntityBehaviorTaskAI>());
            if (entities != null)
            {
                for (int i = 0; i < entities.Count(); i++)
                {
                    var ent = (Entity)entities.GetValue(i);

                    if (ent is EntityPlayer) { continue; }

                    ApplyFear(entity: ent, Range: range);
                }
            }
        }

        protected void ApplyFear(Entity? entity, float Range)
        {
            if (entity == null) { return; }
            if (entity is not EntityAgent) { return; }

            EntityAgent? Tgt = entity as EntityAgent;

            if (Tgt != null && Tgt.Alive)
            {
                if (Tgt.HasBehavior<EntityBehaviorTaskAI>())
                {
                    // The status effect behavior is added at most once per entity, and this
                    // happens before the health limit is checked.
                    if (!entity.HasBehavior<EntityBehaviorSpecialStatusEffectRM>())
                    {
                        entity.AddBehavior(new EntityBehaviorSpecialStatusEffectRM(entity));
                    }

                    if (Tgt.HasBehavior<EntityBehaviorHealth>())
                    {
                        // Max health is compared, not current health: with a limit of 20, a
                        // creature with max 15 is feared even when wounded, and one with max 30
                        // never is.
                        float currenthealth = Tgt.GetBehavior<EntityBehaviorHealth>().MaxHealth;

                        if (currenthealth <= DravoLor.config.BLOCK_TALISMANOFWARDING_CREATUREMAXHEALTH)
                        {
                            // Task changes are made only on the server; the check and the packet
                            // below still run on whichever side ticks.
                            if (Tgt.World.Side.IsServer())
                            {
                                var tasknew = Tgt.GetBehavior<EntityBehaviorTaskAI>().TaskManager;

                                // Checks the active slots for any fear task by type, so an
                                // affected creature is not restarted every tick.
                                if (tasknew.ActiveTasksBySlot.Any(t => t is AiTaskSpellEffectFearRM))
                                {
                                    return; //we are already running fear on this entity.
                                }

                                // The fear task is built with a placeholder JSON config, and its
                                // target fields are set directly.
                                var _dummyJsonCompApi = Newtonsoft.Json.Linq.JToken.Parse("{\"code\":\"EntityDecoBehavior\"}");
                                var _dummyJsonApi = new JsonObject(_dummyJsonCompApi);
                                var _dummyTaskApi = new AiTaskSpellEffectFearRM(Tgt, _dummyJsonApi, _dummyJsonApi) { targetBlockPos = Pos, IsTalismanOfWarding = true, targetEntity = Tgt };
                                // The task must be registered with the manager before GetTask can
                                // find it and ExecuteTask can start it.
                                tasknew.AddTask(_dummyTaskApi);

                                if (tasknew.ActiveTasksBySlot.Length > 0)
                                {
                                    // Every task currently in an active slot is stopped by its
                                    // type, clearing the creature's current behavior before fear
                                    // starts.
                                    foreach (var activeTasks in tasknew.ActiveTasksBySlot)
                                    {
                                        if (activeTasks != null) { tasknew.StopTask(activeTasks.GetType()); }//Stop all tasks.
                                    }
                                }

                                var _tgtTask = tasknew.GetTask<AiTaskSpellEffectFearRM>();

                                // The target fields are assigned again on the instance returned by
                                // the lookup before it runs.
                                _tgtTask.targetEntity = Tgt;
                                _tgtTask.targetBlockPos = Pos;
                                _tgtTask.IsTalismanOfWarding = true;

                                // The fear task is started in slot 0.
                                tasknew.ExecuteTask(_tgtTask, 0);

                                // It is taken out of the task list right after starting; the
                                // repeat guard above only looks at active slots.
                                tasknew.RemoveTask(_dummyTaskApi);
                            }


                            // Sent for every qualifying creature on every tick, unless the server
                            // finds fear already running.
                            RMHelpers.SendPacketSpellEffectEntityPos(entity.World, entity.Pos, entity.EntityId, 6f, ESpellNames.fear1.ToString());
                        }



                    }
                }
            }

        }

        /// <summary>
        /// The argument is a count of seconds, and the player argument is not read. Zero or
        /// negative gives "0s". Fractions are dropped, so 59.9 gives "59s". Only the hours, minutes
        /// and seconds parts of the TimeSpan are formatted, so whole days do not appear in the
        /// text.
        /// </summary>
        public static string GetRemainingTime(EntityPlayer player, float maxduration)
        {
            var maxdur = maxduration;
            var currentDurationMs = maxdur * 1000f;

            if (currentDurationMs <= 0)
            {
                return "0s";
            }

            var timeSpan = TimeSpan.FromMilliseconds(currentDurationMs);

            if (timeSpan.Hours > 9)
            {
                // For example, 45000 seconds gives "12h 30m 00s".
                return $"{timeSpan.Hours:D2}h {timeSpan.Minutes:D2}m {timeSpan.Seconds:D2}s";
            }
            else if (timeSpan.Hours > 0)
            {
                // For example, 3725 seconds gives "1h 02m 05s".
                return $"{timeSpan.Hours:D1}h {timeSpan.Minutes:D2}m {timeSpan.Seconds:D2}s";
            }
            else if (timeSpan.Minutes > 9)
            {
                if (timeSpan.Seconds > 0)
                {
                    // For example, 605 seconds gives "10m 05s", and exactly 600 seconds falls
                    // through to "10m".
                    return $"{timeSpan.Minutes:D1}m {timeSpan.Seconds:D2}s";
                }
                else
                {
                    return $"{timeSpan.Minutes:D1}m";
                }

            }
            else if (timeSpan.Minutes > 0)
            {
                if (timeSpan.Seconds > 0)
                {
                    // For example, 125 seconds gives "2m 05s".
                    return $"{timeSpan.Minutes:D1}m {timeSpan.Seconds:D2}s";
                }
                else
                {
                    return $"{timeSpan.Minutes:D1}m";
                }
            }
            else if (timeSpan.Seconds > 9)
            {
                // For example, 12 gives "12s" and 7 gives "7s".
                return $"{timeSpan.Seconds:D2}s";
            }
            else
            {
                return $"{timeSpan.Seconds:D1}s";
            }
        }
    }
}
