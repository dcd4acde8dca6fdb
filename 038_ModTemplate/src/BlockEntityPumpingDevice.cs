/*
 * Runs a mechanical pump block that turns rotation into an essence item while it sits on a block
 * whose code contains "kingstone". Every 5 seconds OnBlockTick reads the absolute network speed of
 * a mechanical-power block on its north side. On the server that speed feeds
 * ProcessEssenceProduction, which fills a progress counter and adds one essence to the single
 * inventory slot each time the counter reaches 170. On the client the same tick starts or stops
 * the work animation and sound. At unload the time and active flag are stored and saved with the
 * progress counter, and the next Initialize on the server replays the missed cycles through the
 * same production method.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using System;
using Vintagestory.GameContent.Mechanics;

public class BlockEntityPumpingDevice : BlockEntityLiquidContainer
{
    private MeshData? ownMesh;
    /// <summary>
    /// Client-only sound handle; it is null on the server and after unload, which makes WorkSound
    /// do nothing.
    /// </summary>
    public ILoadedSound? soundMech;
    public override string InventoryClassName => "pumpingdevice";

    // Здесь будут храниться время выгрузки и последние значения
    private double lastUnloadTotalHours = 0;
    /// <summary>
    /// Speed read on the last tick; its value at unload decides wasActive and is the power used for
    /// catch-up.
    /// </summary>
    private float lastMechPower = 0;
    private bool wasActive = false;
    /// <summary>
    /// Production progress; it grows by twice the network speed per cycle and restarts from zero
    /// once it reaches 170.
    /// </summary>
    private float flmasiv = 0;
    /// <summary>
    /// Fetched from the animatable behaviour on every access rather than cached, so the block needs
    /// that behaviour for any animation call.
    /// </summary>
    BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>().animUtil;

    public BlockEntityPumpingDevice()
    {
        // One generic slot holds the produced essence.
        this.inventory = new InventoryGeneric(1, null, null);
    }

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);

        // Компенсируем время, пока блок был выгружен
        if (lastUnloadTotalHours > 0)
        {
            // Game hours between the stored unload time and now.
            double timePassed = api.World.Calendar.TotalHours - lastUnloadTotalHours;
            // Catch-up only happens when the pump was turning at unload; CompensateUnloadedTime
            // also does nothing off the server.
            if (timePassed > 0.1 && wasActive) // больше 6 игровых минут
            {
                CompensateUnloadedTime(timePassed, lastMechPower);
            }
            // Cleared whether or not catch-up ran, so a later Initialize without a new unload
            // cannot replay the same gap.
            lastUnloadTotalHours = 0; // Сбрасываем после компенсации
            wasActive = false;
        }

        if (api.World.Side == EnumAppSide.Client)
        {
            // The shape's Y rotation is passed to the animator so the animation follows the
            // block's placed orientation.
            float direction = Block.Shape.rotateY;
            animUtil.InitializeAnimator("pompa", null, null, new Vec3f(0, direction, 0));
            // The sound does not loop and is kept after it finishes, so the same handle can be
            // started again on each active tick.
            soundMech = ((ICoreClientAPI)api).World.LoadSound(new SoundParams()
            {
                Location = new AssetLocation("sounds/block/pump"),
                ShouldLoop = false,
                Position = Pos.ToVec3f(),
                RelativePosition = false,
                DisposeOnFinish = false,
                Volume = 0.4f
            });
        }

        // Both sides tick every 5000 ms: the server to produce, the client to drive animation and
        // sound.
        if (api.Side == EnumAppSide.Server)
        {
            RegisterGameTickListener(OnBlockTick, 5000);
        }

        if (api.Side == EnumAppSide.Client)
        {
            RegisterGameTickListener(OnBlockTick, 5000);
        }
    }

    public override void OnBlockUnloaded()
    {
        // Сохраняем время перед выгрузкой
        lastUnloadTotalHours = Api.World.Calendar.TotalHours;
        // Any power above zero on the last tick counts as active.
        wasActive = lastMechPower > 0; // Был ли активен перед выгрузкой

        if (Api.World.Side == EnumAppSide.Client)
        {
            // Animation and sound are stopped before the handle is released; nulling it keeps
            // later WorkSound calls away from a disposed sound.
            WorkAnimation(1, false);
            WorkSound(false);
            soundMech?.Stop();
            soundMech?.Dispose();
            soundMech = null;
        }
        base.OnBlockUnloaded();
    }

    public override void OnBlockRemoved()
    {
        if (Api.World.Side == EnumAppSide.Client)
        {
            soundMech?.Stop();
            soundMech?.Dispose();
        }
        base.OnBlockRemoved();
    }

    private void CompensateUnloadedTime(double hoursPassed, float mechPower)
    {
        if (Api.Side != EnumAppSide.Server) return;

        // Лимитируем время для предотвращения экстремальных значений
        if (hoursPassed > 32* 24 * 25)
        {
            // Caps the gap at 32 × 24 × 25 = 19200 hours.
            hoursPassed = 32 * 24 * 25;
        }

        // Проверяем базовые условия
        BlockPos belowPos = this.Pos.DownCopy(1);
        Block checkBlock = Api.World.BlockAccessor.GetBlock(belowPos);
        
        // Catch-up needs the same block below as a live tick, but the neighbour's power is not
        // read again; the saved speed is used instead.
        if (checkBlock == null || !checkBlock.Code.Path.Contains("kingstone"))
            return;

        // Рассчитываем количество циклов (как в OnBlockTick)
        int cycles = (int)(hoursPassed * Api.World.Calendar.SpeedOfTime / 5.0);
        // Cycles are hours × SpeedOfTime / 5, truncated, then capped at 17000; for example 2 hours
        // at a SpeedOfTime of 60 gives 24 cycles.
        cycles = Math.Min(cycles, 17000); // Максимум 17000 циклов
        
        float effectivePower = mechPower;

        float mathhen = 1;
        effectivePower *= mathhen;
        
        
        // Обрабатываем накопленные циклы (аналогично OnBlockTick)
        for (int i = 0; i < cycles; i++)
        {
            // Имитируем работу метода из OnBlockTick
            // Обработка флмс прогресса и создания предметов
            ProcessEssenceProduction(effectivePower); // Передаем эффективную мощность
        }
        
        // Помечаем блок для сохранения
        MarkDirty(true);
    }

    private bool IsPowerSource(Block block)
    {
        string path = block.Code.Path;
        // Matches by substring of the block code path, so any block whose code contains one of
        // these words counts, whatever its variant.
        return path.Contains("gear") || 
               path.Contains("axle") || 
               path.Contains("waterwheel") ||
               path.Contains("windmill") ||
               path.Contains("handcrank");
    }

    private float CheckForPowerSource(BlockFacing? direction = null)
    {
        // Without an argument the north neighbour is checked; OnBlockTick also passes north, so
        // power is only taken from that side.
        BlockFacing dir = direction ?? BlockFacing.NORTH;
        BlockPos neighborPos = Pos.AddCopy(dir);
        Block neighborBlock = Api.World.BlockAccessor.GetBlock(neighborPos);

        if (neighborBlock != null && IsPowerSource(neighborBlock))
        {
            var neighborBE = Api.World.BlockAccessor.GetBlockEntity(neighborPos);
            // Gives 0 when the neighbour has no block entity, no mechanical-power behaviour or no
            // network.
            return ReadBlockEntityAttributes(neighborBE);
        }

        return 0f;
    }

    private float ReadBlockEntityAttributes(BlockEntity? neighborBe)
    {
        BEBehaviorMPBase? behavior = neighborBe?.GetBehavior<BEBehaviorMPBase>();
        if (behavior?.Network != null)
        {
            // Absolute value, so either rotation direction counts as positive power.
            return Math.Abs(behavior.Network.Speed);
        }
        return 0f;
    }

    private void OnBlockTick(float dt)
    {
        BlockPos pos = this.Pos.DownCopy(1);
        Block belowBlock = Api.World.BlockAccessor.GetBlock(pos);
        BlockFacing direction = BlockFacing.NORTH;
        float mechPower = CheckForPowerSource(direction);

        // Сохраняем текущие значения
        lastMechPower = mechPower;

        // Both power and the block below are required; otherwise the animation and sound are
        // stopped.
        if (mechPower > 0 && belowBlock != null && belowBlock.Code.Path.Contains("kingstone"))
        {
            // Серверная логика: производство флмс прогресса, выдача предметов
            if (Api.Side == EnumAppSide.Server)
            {
                // Only the server changes progress and inventory; the client learns of changes
                // through the MarkDirty calls in ProcessEssenceProduction.
                ProcessEssenceProduction(mechPower);
            }
            
            // Клиентская логика: анимации и звуки
            if (Api.World.Side == EnumAppSide.Client)
            {
                WorkAnimation(1, true);
                WorkSound(true);
            }
        }
        else
        {
            WorkAnimation(1, false);
            WorkSound(false);
        }
    }

    private void ProcessEssenceProduction(float mechPower)
    {
        // The threshold is checked before this call's power is added, so the item appears on the
        // call after 170 is reached. With a speed of 1 the counter gains 2 per call, reaches 170
        // on call 85, produces on call 86 and restarts at 2, giving one item every 85 calls, about
        // 425 seconds at 5-second ticks.
        if (flmasiv >= 170f)
        {
            // Any excess above 170 is dropped, and the counter is reset even when the slot cannot
            // take the item.
            flmasiv = 0f;
            if (inventory[0].Empty)
            {
                ItemStack outputStack = new ItemStack(Api.World.GetItem(new AssetLocation("kingsessence")), 1);
                if (outputStack.Collectible != null)
                {
                    outputStack.StackSize = 1;
                    inventory[0].Itemstack = outputStack;
                }
            }
            else
            {
                // A different item in the slot blocks output; a matching stack grows by one up to
                // 100.
                if (inventory[0].Itemstack.Collectible.Code.Path.Contains("kingsessence"))
                {
                    if (inventory[0].Itemstack.StackSize < 100)
                    {
                        inventory[0].Itemstack.StackSize += 1;
                    }
                }
            }
            MarkDirty(true);
        }

        flmasiv += mechPower * 2f;
    }

    public void WorkSound(bool isact)
    {
        if (soundMech == null) return;
        if (isact)
        {
            soundMech.Start();
        }
        else
        {
            soundMech.Stop();
        }
    }

    public void WorkAnimation(float animspeed, bool isact)
    {
        if (isact)
        {
            // Each active tick builds and starts the same "work" animation again; the speed passed
            // in is scaled by 1.5, and stopping goes by the "work" code.
            AnimationMetaData workAnimation = new AnimationMetaData
            {
                Animation = "work",
                Code = "work",
                AnimationSpeed = animspeed * 1.5f,
                EaseInSpeed = 3f,
                EaseOutSpeed = 2f,
                Weight = 1f,
                BlendMode = EnumAnimationBlendMode.Average
            };
            animUtil.StartAnimation(workAnimation);
        }
        else
        {
            animUtil.StopAnimation("work");
        }
    }

    // Сохранение состояния
    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        // The first three values are persisted so the catch-up in Initialize still works after the
        // chunk is saved and reloaded; the production progress is kept with them.
        tree.SetDouble("lastUnloadHours", lastUnloadTotalHours);
        tree.SetFloat("lastMechPower", lastMechPower);
        tree.SetBool("wasActive", wasActive);
        tree.SetFloat("flmasiv", flmasiv);
        base.ToTreeAttributes(tree);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        // Missing keys fall back to 0 or false, so a pump with no saved unload time skips catch-up
        // in Initialize.
        lastUnloadTotalHours = tree.GetDouble("lastUnloadHours", 0);
        lastMechPower = tree.GetFloat("lastMechPower", 0);
        wasActive = tree.GetBool("wasActive", false);
        flmasiv = tree.GetFloat("flmasiv", 0);
        base.FromTreeAttributes(tree, worldForResolving);
    }
}
