/*
 * Manages a placed warding charm that counts its lifetime, spins on the client and scares weak AI
 * creatures around it. Two tick listeners run on both sides: the 500 ms tick picks a tier from the
 * block code's variant and runs the fear pass, and the 1000 ms tick advances TimeLived and, on the
 * server, removes an expired unstable block. TimeLived is saved in the tree attributes and read
 * back by the tooltip to show the remaining time. A third, client-only listener starts the spin
 * animation once and then unregisters itself.
 */
using Newtonsoft.Json.Linq;
using dravolor.src.common.entity.aitask.unique;
using dravolor.src.common.entitybehavior;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using System.Linq;
using System.Text;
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
        protected ICoreClientAPI capi = null!;

        /// <summary>
        /// Looked up again on every access through the BEBehaviorAnimatable behavior, so it is null
        /// whenever that behavior is absent; callers therefore use null-conditional access.
        /// </summary>
        private BlockEntityAnimationUtil? animUtil
        {
            get
            {
                return this.GetBehavior<BEBehaviorAnimatable>()?.animUtil as BlockEntityAnimationUtil;
            }
        }

        /// <summary>
        /// Seconds counted by On1000msTick for unstable variants only; saved under "timelived" and
        /// compared against BLOCK_TALISMANOFWARDING_DURATION both for expiry and for the tooltip.
        /// </summary>
        public int TimeLived { get; set; } = 0;
        /// <summary>
        /// Keeps the client animation listener's id so OnClientGameTick can unregister itself after
        /// the animation starts.
        /// </summary>
        private long listenerid1 { get; set; }

        public static string NAME { get; } = "BlockEntityTalismanOfWardingRM";

        public BlockEntityTalismanOfWardingRM() { }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            // The "as" cast leaves capi null on the server; only client-side code such as the
            // tooltip reads it.
            this.capi = api as ICoreClientAPI;

            // Both listeners run on client and server. On the client the fear pass can still
            // attach the status-effect behavior, but ApplyFear skips all task changes there.
            RegisterGameTickListener(On500msTick, 500, 0);
            RegisterGameTickListener(On1000msTick, 1000, 0);

            if (api.World.Side.IsClient())
            {
                // The block shape's Y rotation is handed to the animator so the animated model
                // faces the same way as the placed block.
                float GetRotationY = this.Block.Shape.rotateY;
                this.animUtil?.InitializeAnimator("talismanofwarding", null, null, new Vec3f(0f, GetRotationY, 0f));

                listenerid1 = RegisterGameTickListener(OnClientGameTick, 500);
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            dsc.AppendLine("================================");
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofwarding-message0"));
            dsc.AppendLine("================================");
            // Three is the default, so a code matching none of the variants shows radius 3 and no
            // time line. Each variant check is a separate if, and the shown radii are 3, 6 and 9.
            float radius = 3.0f;
            if (Block.Code.Path.Contains("-unstable1-"))
            {
                radius = 3.0f;
                // The remaining seconds are the configured duration minus TimeLived. With a
                // duration of 600 and a TimeLived of 150, 450 seconds are formatted as "7m 30s".
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofwarding-timeremaining", GetRemainingTime(capi.World.Player.Entity, DravoLor.config.BLOCK_TALISMANOFWARDING_DURATION - TimeLived)));
            }
            if (Block.Code.Path.Contains("-unstable2-"))
            {
                radius = 6.0f;
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofwarding-timeremaining", GetRemainingTime(capi.World.Player.Entity, DravoLor.config.BLOCK_TALISMANOFWARDING_DURATION - TimeLived)));
            }
            if (Block.Code.Path.Contains("-unstable3-"))
            {
                radius = 9.0f;
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofwarding-timeremaining", GetRemainingTime(capi.World.Player.Entity, DravoLor.config.BLOCK_TALISMANOFWARDING_DURATION - TimeLived)));
            }
            if (Block.Code.Path.Contains("-permanent-"))
            {
                radius = 9.0f;
                // The permanent variant never advances TimeLived, so it shows an infinity sign
                // instead of a countdown.
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofwarding-timeremaining", "∞"));
            }
            dsc.AppendLine("");
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofwarding-message1", radius));
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-talismanofwarding-message2", "50"));
            dsc.AppendLine("================================");
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            TimeLived = tree.GetInt("timelived");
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

        public override void OnBlockBroken(IPlayer? byPlayer = null)
        {
            base.OnBlockBroken(byPlayer);
        }

        public void On500msTick(float dt)
        {
            // Maps the variant to a tier for the fear pass; permanent uses tier 3, the same as
            // unstable3.
            if (Block.Code.Path.Contains("-unstable1-"))
            {
                RunApplyBuffToNonPlayerEntities(1, this.Api.World, this.Pos);
            }
            if (Block.Code.Path.Contains("-unstable2-"))
            {
                RunApplyBuffToNonPlayerEntities(2, this.Api.World, this.Pos);
            }
            if (Block.Code.Path.Contains("-unstable3-"))
            {
                RunApplyBuffToNonPlayerEntities(3, this.Api.World, this.Pos);
            }
            if (Block.Code.Path.Contains("-permanent-"))
            {
                RunApplyBuffToNonPlayerEntities(3, this.Api.World, this.Pos);
            }
        }

        private void OnClientGameTick(float dt)
        {
            // The listener is only unregistered inside this check. If the block, animator or world
            // is not ready yet, the tick simply runs again 500 ms later.
            if (this.Block != null && this.animUtil != null && this.Api?.World != null)
            {
                // Skipping an already running "spin" keeps the animation from being restarted.
                if (!this.animUtil.activeAnimationsByAnimCode.ContainsKey("spin"))
                {
                    this.animUtil.StartAnimation(new AnimationMetaData()
                    {
                        Animation = "spin",
                        Code = "spin",
                        AnimationSpeed = 1.5f,
                        EaseInSpeed = 10f,
                        EaseOutSpeed = 10f,
                        Weight = 1f,
                        BlendMode = EnumAnimationBlendMode.AddAverage
                    });
                }

                UnregisterGameTickListener(listenerid1);
            }
        }

        private void On1000msTick(float dt)
        {
            // Only unstable variants age; permanent blocks keep TimeLived at its loaded value.
            if (Block.Code.Path.Contains("-unstable1-") || Block.Code.Path.Contains("-unstable2-") || Block.Code.Path.Contains("-unstable3-"))
            {
                TimeLived += 1;
                // Removal runs on the server only, so the world change reaches clients through the
                // normal block update.
                if (Api.World.Side.IsServer())
                {
                    // The comparison is strictly greater. With a duration of 300, the block stays
                    // through TimeLived 300 and is removed when the count reaches 301.
                    if (TimeLived > DravoLor.config.BLOCK_TALISMANOFWARDING_DURATION)
                    {
                        //Remove Block light added for caster
                        Api.World.BlockAccessor.RemoveBlockLight(Block.LightHsv, Pos);
                        // Block id 0 is air, so this removes the charm together with its block
                        // entity.
                        Api.World.BlockAccessor.SetBlock(0, Pos);
                        Api.World.BlockAccessor.MarkBlockDirty(Pos);
                    }
                }
            }
        }

        public void RunApplyBuffToNonPlayerEntities(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if (attachedrunestonetier == 0) { return; } //If runestone is incomplete, don't activate

            // The radius is tier × 3 + 1, so tier 1 gives 4, tier 2 gives 7 and tier 3 gives 10.
            // The search box is centred on the middle of the block.
            float radius = (attachedrunestonetier * 3) + 1; //4 to 10

            //Get nearby living, AI-driven non-player entities
            Entity[] entities = Api.World.GetEntitiesAround(Pos.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), radius, radius,
                e => e is not EntityPlayer && e.Alive && e.HasBehavior<EntityBehaviorTaskAI>());
            // The filter above already excludes players and entities that are dead or have no AI;
            // the loop repeats the player check and passes the radius on to ApplyFear.
            if (entities != null)
            {
                for (int i = 0; i < entities.Count(); i++)
                {
                    Entity target = (Entity)entities.GetValue(i);
                    if (target is EntityPlayer) { continue; } //Ignore players

                    ApplyFear(target, radius);
                }
            }
        }

        protected void ApplyFear(Entity entity, float Range)
        {
            // Only EntityAgent instances can carry the AI task manager used below; other entities
            // are ignored.
            if (!(entity is EntityAgent)) { return; }
            EntityAgent eaentity = entity as EntityAgent;

            if (eaentity.Alive)
            {
                if (eaentity.HasBehavior<EntityBehaviorTaskAI>())
                {
                    // Attaches the status-effect behavior once per entity; later passes find it
                    // and skip this step.
                    if (!entity.HasBehavior<EntityBehaviorSpecialStatusEffectRM>())
                    {
                        entity.AddBehavior(new EntityBehaviorSpecialStatusEffectRM(entity));
                    }

                    if (eaentity.HasBehavior<EntityBehaviorHealth>())
                    {
                        float EntityMaxHealth = eaentity.GetBehavior<EntityBehaviorHealth>().MaxHealth;
                        // Only creatures whose maximum health is at or below the configured limit
                        // are frightened. Stronger creatures get the behavior attached but keep
                        // their current tasks.
                        if (EntityMaxHealth <= DravoLor.config.BLOCK_TALISMANOFWARDING_CREATUREMAXHEALTH)
                        {
                            if (eaentity.World.Side.IsServer())
                            {
                                AiTaskManager taskAi = eaentity.GetBehavior<EntityBehaviorTaskAI>().TaskManager;
                                // If a fear task is already in an active slot, the method returns
                                // without restarting anything.
                                if (taskAi.ActiveTasksBySlot.Any(t => t is AiTaskSpellEffectFearRM)) { return; }

                                // A minimal JSON config that lets the fear task be constructed;
                                // the same object is passed for both config arguments.
                                JsonObject jo_temp = new JsonObject(JToken.Parse("{\"code\":\"EntityDecoBehavior\"}"));
                                AiTaskSpellEffectFearRM aiTask = new AiTaskSpellEffectFearRM(eaentity, jo_temp, jo_temp)
                                {
                                    targetBlockPos = Pos,
                                    IsTalismanOfWarding = true,
                                    targetEntity = eaentity
                                };
                                // The new task is registered so that the manager can look it up
                                // and run it below.
                                taskAi.AddTask(aiTask);

                                // Every task in the active slots is stopped by type, which frees
                                // those slots before the fear task is started.
                                if (taskAi.ActiveTasksBySlot.Length > 0)
                                {
                                    foreach (var iaitask in taskAi.ActiveTasksBySlot)
                                    {
                                        if (iaitask != null)
                                        {
                                            taskAi.StopTask(iaitask.GetType());
                                        }
                                    }

                                }
                                // GetTask returns the first fear task the manager holds, which may
                                // be one registered earlier rather than aiTask. Its target
                                // position, target entity and charm flag are therefore set again
                                // before it runs.
                                AiTaskSpellEffectFearRM targetAiTask = taskAi.GetTask<AiTaskSpellEffectFearRM>();
                                targetAiTask.targetEntity = eaentity;
                                targetAiTask.targetBlockPos = Pos;
                                targetAiTask.IsTalismanOfWarding = true;
                                // The fear task is started in slot 0.
                                taskAi.ExecuteTask(targetAiTask, 0);

                                // The temporary registration is removed after execution begins, so
                                // repeated ticks do not pile up fear tasks in the manager.
                                taskAi.RemoveTask(aiTask);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a number of seconds into a compact label; the player argument does not affect the
        /// result.
        /// </summary>
        public static string GetRemainingTime(EntityPlayer player, float maxduration)
        {
            float passivedurationsec = maxduration;
            float durationMs = passivedurationsec * 1000; // convert to milliseconds
            // Zero or negative input, for example an expired charm whose TimeLived exceeds the
            // duration, yields "0s".
            if (durationMs <= 0)
                return "0s";

            var time = System.TimeSpan.FromMilliseconds(durationMs);

            // Examples: 37230 seconds gives "10h 20m 30s", 3725 gives "1h 02m 05s", 120 gives
            // "2m", and 7 gives "7s".
            if (time.Hours > 9)
            {
                // X > 9 hours => XXh XXmin XXs
                return $"{time.Hours:D2}h {time.Minutes:D2}m {time.Seconds:D2}s";
            }
            else if (time.Hours > 0)
            {
                // < 10 hours, >= 1 hour => Xh XXmin XXs
                return $"{time.Hours:D1}h {time.Minutes:D2}m {time.Seconds:D2}s";
            }
            else if (time.Minutes > 9)
            {
                // < 1 hour, X > 9 min => XXmin XXs
                if (time.Seconds > 0)
                {
                    return $"{time.Minutes:D1}m {time.Seconds:D2}s";
                }
                else
                {
                    return $"{time.Minutes:D1}m";
                }
            }
            else if (time.Minutes > 0)
            {
                // < 10 min, >= 1 min => Xmin XXs
                if (time.Seconds > 0)
                {
                    return $"{time.Minutes:D1}m {time.Seconds:D2}s";
                }
                else
                {
                    return $"{time.Minutes:D1}m";
                }
            }
            else if (time.Seconds > 9)
            {
                return $"{time.Seconds:D2}s";
            }
            else
            {
                // < 1 min
                return $"{time.Seconds:D1}s";
            }
        }


    }
}
