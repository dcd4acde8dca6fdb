/*
 * Runs a mechanically powered panning machine. A player loads pannable stacks into the single
 * visible slot through OnInteract. On the server a tick accumulates time scaled by network speed,
 * and each time PanningInterval is reached Panning either moves one item into the internal panning
 * slot or processes the item already there. Each process rolls a drop from
 * BlockPanningMachine.DropsBySourceMat and pushes it into a container in front or into the
 * internal output slot, and the item is used up after MaxPanningProcesses rolls. Both inventories
 * and the process count are saved in the tree attributes, and the class also builds the mesh and
 * the info text.
 */
using System;
using System.Collections;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API;
using Vintagestory.GameContent;
using Vintagestory.API.Util;
using System.Reflection;

namespace PanningMachine
{
    public class BEPanningMachine : BlockEntityContainer
    {
        /// <summary>
        /// Angle to rotate the model. Same scheme as HorizontalOrientable
        /// </summary>
        float rotateY = 0f;

        /// <summary>
        /// The blockfacing direction the bucket attached to this machine is facing
        /// </summary>
        public BlockFacing Facing { get; protected set; } = BlockFacing.NORTH;

        /// <summary>
        /// Internal timer, used to track how long it has been since the last processing.
        /// </summary>
        float timer = 0;

        /// <summary>
        /// 岩石洗砂机外观库存 - 存储待处理的矿物
        /// </summary>
        InventoryGeneric inv;

        /// <summary>
        /// 岩石洗砂机外观库存 - 存储待处理的矿物
        /// </summary>
        public override InventoryBase Inventory => inv;

        /// <summary>
        /// 是否需要水才能工作（从配置读取）
        /// </summary>
        bool requiresWater;

        /// <summary>
        /// 用于机械应力计算的行为组件
        /// </summary>
        private BEBehaviorPanningMachine pm;

        /// <summary>
        /// 当前洗砂槽中物品已完成的洗砂次数
        /// </summary>
        private int panningSlotProcessCount;

        /// <summary>
        /// 是否启用了 wearandtear 模组
        /// </summary>
        private bool HasWearAndTear;

        /// <summary>
        /// 洗砂机的洗砂声音效果
        /// </summary>
        private readonly AssetLocation panningSound = new AssetLocation("game:sounds/player/panning.ogg");

        public override string InventoryClassName => "panningmachine";

        public string InternalInventoryClassName => "panningmachineInternal";
        /// <summary>
        /// 内部库存
        /// </summary>
        InventoryGeneric internalInv;
        /// <summary>
        /// 内部库存
        /// </summary>
        internal InventoryBase InternalInventory => internalInv;

        /// <summary>
        /// 洗砂间隔时间（秒）- 从配置读取
        /// </summary>
        private static float PanningInterval => PanningMachineModSystem.Config?.PanningInterval ?? 5f;

        /// <summary>
        /// 洗砂能力值 - 从配置读取
        /// </summary>
        private static int MaxPanningProcesses => PanningMachineModSystem.Config?.MaxPanningProcesses ?? 6;

        public BEPanningMachine() : base()
        {
            // A single slot that players fill and empty by hand.
            inv = new InventoryGeneric(1, null, null);
            // Slot 0 holds the item being panned and slot 1 holds a drop that could not go to the
            // front container.
            internalInv = new InventoryGeneric(2, null, null);
            // Only the internal inventory is watched, so edits to its panning slot reset the
            // process count.
            internalInv.SlotModified += OnSlotModified;
        }

        public override void Initialize(ICoreAPI api)
        {
            // A block without a known side variant is treated as facing north.
            Facing = BlockFacing.FromCode(Block.Variant["side"]) ?? BlockFacing.NORTH;
            requiresWater = PanningMachineModSystem.Config?.RequiresWater ?? true;

            // Facing index 2 and any other unlisted index use no rotation; the value also keys the
            // cached base mesh.
            rotateY = Facing.Index switch
            {
                0 => 180f,
                1 => 90f,
                3 => 270f,
                _ => 0f,
            };

            base.Initialize(api);

            BlockPanningMachine.EnsureDropsLoaded(api.World);

            // Including the position gives each machine its own inventory id, for example
            // "panningmachine-" followed by the block position.
            Inventory.LateInitialize(InventoryClassName + "-" + Pos, api);
            InternalInventory.LateInitialize(InternalInventoryClassName + "-" + Pos, api);
            // 获取用于应力计算的行为组件
            pm = GetBehavior<BEBehaviorPanningMachine>();

            // Processing is server-only, and the tick runs every 200 ms.
            if (api.World.Side == EnumAppSide.Server)
            {
                // 同步与机械马达的转速
                RegisterGameTickListener(OnServerTick, 200);
            }

            // Cached once here so GetBlockInfo can decide whether to query the optional
            // behaviours.
            HasWearAndTear = Api.ModLoader.IsModEnabled("wearandtear");
        }

        /// <summary>
        /// 服务器端的洗砂机主处理逻辑
        /// </summary>
        private void OnServerTick(float dt)
        {
            if (pm?.Network != null && pm.Network.Speed > 0)
            {
                // Time is scaled by network speed, so a slower network takes longer. Example:
                // interval 5, speed 0.5 and 0.2 s ticks add 0.1 per tick, which reaches 5 after 50
                // ticks, or 10 s. Resetting to 0 discards any overshoot.
                timer += dt * pm.Network.Speed;
                if (timer >= PanningInterval)
                {
                    timer = 0;
                    Panning();
                }
            }
        }

        /// <summary>
        /// 检查洗砂机是否位于水中或紧邻水源
        /// </summary>
        private bool IsInWater()
        {
            // The machine's own block counts if it is any liquid. Neighbours must be liquid and
            // have "water" in their code path.
            if (Api.World.BlockAccessor.GetBlock(Pos).IsLiquid())
            {
                return true;
            }

            // Only the block above and the four horizontal neighbours are checked; the block below
            // is not.
            BlockPos[] neighbours = new BlockPos[]
            {
                Pos.UpCopy(1),
                Pos.AddCopy(BlockFacing.NORTH),
                Pos.AddCopy(BlockFacing.SOUTH),
                Pos.AddCopy(BlockFacing.EAST),
                Pos.AddCopy(BlockFacing.WEST)
            };

            foreach (BlockPos neighbourPos in neighbours)
            {
                Block neighbour = Api.World.BlockAccessor.GetBlock(neighbourPos);
                if (neighbour != null && neighbour.MatterState == EnumMatterState.Liquid && neighbour.Code.Path.Contains("water"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 尝试把物品放入洗砂机正前方的容器
        /// </summary>
        private bool TryOutputToFrontContainer(ItemStack stack = null, ItemSlot itemSlot = null)
        {
            BlockFacing frontFacing = GetFrontFacing();
            if (frontFacing == null)
            {
                return false;
            }

            BlockPos frontPos = Pos.AddCopy(frontFacing);
            BlockMultiblock multiblock = Api.World.BlockAccessor.GetBlock(frontPos) as BlockMultiblock;
            // When the front block is part of a multiblock, its offset is subtracted to reach the
            // block that holds the container entity.
            frontPos = multiblock != null ? frontPos.AddCopy(-multiblock.Offset) : Pos.AddCopy(frontFacing);

            if (Api.World.BlockAccessor.GetBlockEntity(frontPos) is BlockEntityContainer container)
            {
                // A passed slot is drained directly. A passed stack is cloned into a temporary
                // slot so the caller's stack is left unchanged.
                ItemSlot sourceSlot = itemSlot;
                if (sourceSlot == null)
                {
                    sourceSlot = new ItemSlot(null);
                    sourceSlot.Itemstack = stack?.Clone();
                }

                for (int i = 0; i < container.Inventory.Count; i++)
                {
                    ItemSlot targetSlot = container.Inventory[i];
                    // At most one item moves per call, into the first target slot that accepts it,
                    // so an output stack of several items leaves one item per cycle.
                    if (sourceSlot.TryPutInto(Api.World, targetSlot, 1) > 0)
                    {
                        targetSlot.MarkDirty();
                        container.MarkDirty();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 根据方块的 side 变体获取正面朝向
        /// </summary>
        private BlockFacing GetFrontFacing()
        {
            Block block = Api.World.BlockAccessor.GetBlock(Pos);
            if (block?.Variant != null && block.Variant.ContainsKey("side"))
            {
                // The match ignores case, and unknown values fall back to north, as does a block
                // that has no side variant.
                return block.Variant["side"].ToLowerInvariant() switch
                {
                    "north" => BlockFacing.NORTH,
                    "south" => BlockFacing.SOUTH,
                    "east" => BlockFacing.EAST,
                    "west" => BlockFacing.WEST,
                    _ => BlockFacing.NORTH,
                };
            }

            return BlockFacing.NORTH;
        }

        /// <summary>
        /// 洗矿处理核心逻辑
        /// </summary>
        private void Panning()
        {
            // With water required and none nearby, the whole cycle is skipped and the timer still
            // resets.
            if (requiresWater && !IsInWater())
                return;
            var invSlot = inv[0];
            var pansSlot = internalInv[0];
            var outSlot = internalInv[1];
            if (!outSlot.Empty)// 检查输出槽是否已满
            {
                // If a leftover drop cannot move forward, the cycle stops here, so nothing is
                // loaded or processed until the front container has room.
                if (!TryOutputToFrontContainer(null, outSlot))
                {
                    return;
                }
            }
            // Loading takes a full cycle: one item is split off the input stack, and processing
            // starts on the next cycle.
            if(pansSlot.Empty && !invSlot.Empty && CanBePanned(invSlot.Itemstack))// 检查洗砂槽是否为空且外观库存中的物品可以进行洗砂处理
            {
                var itemstack = invSlot.Itemstack.Clone();
                itemstack.StackSize = 1;
                pansSlot.Itemstack = itemstack;
                invSlot.TakeOut(1);

                panningSlotProcessCount = 0;

                pansSlot.MarkDirty();
                invSlot.MarkDirty();
                
                this.MarkDirty();
            }
            else if(!pansSlot.Empty && panningSlotProcessCount < MaxPanningProcesses)
            {
                ProcessPanningSlot(pansSlot, outSlot);
            }
                
        }

        /// <summary>
        /// 处理洗矿槽的洗砂处理
        /// </summary>
        private void ProcessPanningSlot(ItemSlot panningSlot, ItemSlot outputSlot)
        {
            string fromBlockCode = GetBlockCodeFromStack(panningSlot.Itemstack);
            if (fromBlockCode == null)
            {
                return;
            }

            // A null drop, from no matching pattern or no successful roll, still counts as a
            // process and plays the sound.
            ItemStack drop = CreateDrop(fromBlockCode);
            if (drop != null)
            {
                if (!TryOutputToFrontContainer(drop, null))
                {
                    // When both the front container and the output slot are full, the rolled drop
                    // is discarded without counting a process, and a new roll happens next cycle.
                    if (!outputSlot.Empty)
                    {
                        return;
                    }
                    outputSlot.Itemstack = drop;
                    outputSlot.MarkDirty();
                }
            }

            panningSlotProcessCount++;
            Api.World.PlaySoundAt(panningSound, Pos.X, Pos.Y, Pos.Z, null, true, 8f, 1f);

            // Example: with the default of 6, an item is consumed by its sixth counted process and
            // the count returns to 0.
            if (panningSlotProcessCount >= MaxPanningProcesses)
            {
                panningSlot.Itemstack = null;
                panningSlot.MarkDirty();
                panningSlotProcessCount = 0;
            }
            
            this.MarkDirty();
        }

        private static string GetBlockCodeFromStack(ItemStack? stack)
        {
            if (stack?.Collectible?.Code != null)
                return stack.Collectible.Code.Path;
            return null;
        }

        private ItemStack CreateDrop(string fromBlockCode)
        {
            PanningDrop[] drops = GetDropsForBlockCode(fromBlockCode);
            if (drops == null)
            {
                return null;
            }

            Block block = Api.World.GetBlock(new AssetLocation(fromBlockCode));
            // The rock variant of the source block fills the "{rocktype}" placeholder in drop
            // codes.
            string rockType = block?.Variant["rock"];

            // Shuffle reorders the shared drops array in place, so each call tests the entries in
            // a new random order.
            drops.Shuffle(Api.World.Rand);
            for (int i = 0; i < drops.Length; i++)
            {
                double prop = Api.World.Rand.NextDouble();
                // Each entry makes its own roll against its sampled chance, and the first success
                // wins. Example: entries with chances 0.2 then 0.5 and rolls 0.3 then 0.4 fail the
                // first and return the second.
                float chance = drops[i].Chance.nextFloat();
                ItemStack stack = drops[i].ResolvedItemstack;

                if (drops[i].Code.Path.Contains("{rocktype}"))
                {
                    stack = ResolveItemStack(drops[i].Type, drops[i].Code.Path.Replace("{rocktype}", rockType));
                }
                if (prop < chance && stack != null)
                {
                    // A clone is returned so the resolved stack stored on the drop entry is never
                    // handed out.
                    return stack.Clone();
                }
            }

            return null;
        }

        private static PanningDrop[] GetDropsForBlockCode(string blockCode)
        {
            if (BlockPanningMachine.DropsBySourceMat == null)
            {
                return null;
            }

            // Patterns are tried in the dictionary's enumeration order, and the first match
            // decides the drop table.
            foreach (string pattern in BlockPanningMachine.DropsBySourceMat.Keys)
            {
                // 直接使用通配符匹配，不做任何转义或转换
                if (WildcardUtil.Match(pattern, blockCode))
                {
                    return BlockPanningMachine.DropsBySourceMat[pattern];
                }
            }

            return null;
        }

        private ItemStack ResolveItemStack(EnumItemClass type, string code)
        {
            // The drop's declared type decides whether the code is looked up as a block or as an
            // item. An unknown code yields null, which CreateDrop treats as no drop for that
            // entry.
            if (type == EnumItemClass.Block)
            {
                Block blockDrop = Api.World.GetBlock(new AssetLocation(code));
                if (blockDrop != null)
                {
                    return new ItemStack(blockDrop);
                }
            }
            else
            {
                Item itemDrop = Api.World.GetItem(new AssetLocation(code));
                if (itemDrop != null)
                {
                    return new ItemStack(itemDrop);
                }
            }
            return null;
        }

        /// <summary>
        /// Checks whether the block contains the attribute "pannable".
        /// If so, returns that to always be true, regardless of quantity or type of blocks.
        /// </summary>
        public virtual bool IsPannableMaterial(Block block)
        {
            // A block without attributes is never pannable here.
            JsonObject attributes = block.Attributes;
            return attributes != null && attributes.IsTrue("pannable");
        }

        /// <summary>
        /// Validation function.
        /// Will return true if the block given in the itemstack attribute
        /// has the "pannable" attribute, or if the relational code in PanningOres is found.
        /// </summary>
        private bool CanBePanned(ItemStack? itemstack)
        {

            if (itemstack?.Collectible == null)
            {
                return false;
            }

            // 标准验证方式：检查物品是否具有特定属性
            if (itemstack.Collectible is Block block)
            {
                return IsPannableMaterial(block);
            }
            // PanningOres验证
            else if (BlockPanningMachine.DropsBySourceMat != null)
            {
                // Items are accepted when their code path matches any drop pattern.
                string itemCode = itemstack.Collectible.Code.Path;
                foreach (string pattern in BlockPanningMachine.DropsBySourceMat.Keys)
                {
                    // 这里不做任何转义，让WildcardUtil.Match处理字符
                    if (WildcardUtil.Match(pattern, itemCode))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Called when a slot has been changed.
        /// </summary>
        /// <param name="slotid">Id of the slot.</param>
        private void OnSlotModified(int slotid)
        {
            // 如果操作了洗砂槽，重置洗砂次数
            if (slotid == 0)
            {
                // Slot 0 of the internal inventory is the panning slot.
                panningSlotProcessCount = 0;
            }

            this.MarkDirty();
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            if (Inventory != null)
            {
                TreeAttribute invtree = new();
                Inventory.ToTreeAttributes(invtree);
                tree["inventory"] = invtree;
            }

            if (InternalInventory != null)
            {
                TreeAttribute invtree = new();
                InternalInventory.ToTreeAttributes(invtree);
                tree["internalInventory"] = invtree;
            }

            // The process count is saved with the inventories, so a partly panned item resumes at
            // the same step after reload.
            tree.SetInt("panningSlotProcessCount", panningSlotProcessCount);
        }

        /// <summary>
        /// Restores the inventories and the process count from the saved tree
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            if (Inventory != null && tree.HasAttribute("inventory"))
            {
                Inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            }

            if (InternalInventory != null && tree.HasAttribute("internalInventory"))
            {
                InternalInventory.FromTreeAttributes(tree.GetTreeAttribute("internalInventory"));
            }

 

            // Api is null when the tree is read before Initialize, so stack resolution is left for
            // later in that case.
            if (Api != null)
            {
                Inventory.AfterBlocksLoaded(Api.World);
                InternalInventory.AfterBlocksLoaded(Api.World);
            }

            // Older trees without the key keep the current count.
            if (tree.HasAttribute("panningSlotProcessCount"))
            {
                panningSlotProcessCount = tree.GetInt("panningSlotProcessCount", 0);
            }
        }

        public bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            var activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            if (!activeSlot.Empty)
            {
                // A pannable held stack goes into an empty input slot whole, or is merged into a
                // stack with the same code.
                if (CanBePanned(activeSlot.Itemstack))
                {
                    var invSlot = Inventory[0];
                    if (invSlot.Empty)
                    {
                        var itemstack = activeSlot.Itemstack.Clone();
                        invSlot.Itemstack = itemstack;
                        activeSlot.Itemstack = null;
                        activeSlot.MarkDirty();
                        invSlot.MarkDirty();

                        this.MarkDirty();
                        return true;
                    }
                    else if (invSlot.Itemstack.Collectible.Code.Equals(activeSlot.Itemstack.Collectible.Code))
                    {
                        // Example: a max stack size of 64 with 50 already in the slot gives 14; a
                        // held stack of 20 gives 14 and keeps 6.
                        int maxTake = activeSlot.Itemstack.Collectible.MaxStackSize - invSlot.StackSize;
                        if (maxTake > 0)
                        {
                            int take = Math.Min(maxTake, activeSlot.Itemstack.StackSize);
                            invSlot.Itemstack.StackSize += take;
                            activeSlot.TakeOut(take);
                            invSlot.MarkDirty();
                            activeSlot.MarkDirty();

                            this.MarkDirty();
                            return true;
                        }
                    }
                }
            }
            else
            {
                // With an empty hand, the output slot is emptied before the input slot, and the
                // panning slot is never handed back.
                var outSlot = InternalInventory[1];
                var invSlot = Inventory[0];

                ItemSlot targetSlot = null;
                if (!outSlot.Empty)
                {
                    targetSlot = outSlot;
                }
                else if (!invSlot.Empty)
                {
                    targetSlot = invSlot;
                }

                if (targetSlot != null)
                {
                    ItemStack takenStack = targetSlot.Itemstack.Clone();
                    targetSlot.Itemstack = null;

                    // The slot is cleared before the transfer and restored if the player cannot
                    // take the stack.
                    if (byPlayer.InventoryManager.TryGiveItemstack(takenStack, false))
                    {
                        targetSlot.MarkDirty();
                        this.MarkDirty();
                        return true;
                    }
                    else
                    {
                        targetSlot.Itemstack = takenStack; // Put it back
                    }
                }
            }

            // Every interaction reports as handled, even when nothing moved.
            return true;
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            ICoreClientAPI capi = Api as ICoreClientAPI;

            // Base meshes are cached per rotation, so machines facing the same way share one mesh.
            // The tesselation delegate uses the client API.
            MeshData BaseMesh = ObjectCacheUtil.GetOrCreate(Api, "panningmachinebasemesh-" + rotateY, delegate
            {
                Shape shape = Shape.TryGet(capi, "panningmachine:shapes/block/panningmachine-base.json");
                capi.Tesselator.TesselateShape(Block, shape, out var modeldata, new Vec3f(0, rotateY, 0));
                return modeldata;
            });
            mesher.AddMeshData(BaseMesh);
            // Behaviours are tesselated here after the base mesh, so the rotating parts are added
            // on top.
            for (int j = 0; j < Behaviors.Count; j++)
            {
                Behaviors[j].OnTesselation(mesher, tesselator);
            }

            return base.OnTesselation(mesher, tesselator);
        }
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            // Each non-empty slot gets a line; the panning line also shows the current and maximum
            // process count.
            dsc.AppendLine($"{GetLang("processing")}:");

            bool isEmpty = true;

            if (!inv[0].Empty)
            {
                isEmpty = false;
                dsc.AppendLine($"  {GetLang("input")}: {inv[0].StackSize} x {inv[0].GetStackName()}");
            }
            if (!internalInv[0].Empty)
            {
                isEmpty = false;
                dsc.AppendLine($"  {GetLang("panning")}: {internalInv[0].StackSize} x {internalInv[0].GetStackName()} ({panningSlotProcessCount}/{MaxPanningProcesses} {GetLang("processes")})");
            }
            if (!internalInv[1].Empty)
            {
                isEmpty = false;
                dsc.AppendLine($"  {GetLang("output")}: {internalInv[1].StackSize} x {internalInv[1].GetStackName()}");
            }

            if (isEmpty)
            {
                dsc.AppendLine($"  {GetLang("nothing")}");
            }

            // 显示水状态
            if (requiresWater)
            {
                // The water state is checked live each time the info is built.
                dsc.AppendLine($"{GetLang("water")}: {(IsInWater() ? GetLang("available") : GetLang("required"))}");
            }

            if (HasWearAndTear)
            {
                TryAppendWearAndTearInfoOnly(forPlayer, dsc);
            }
        }

        /// <summary>
        /// 通过反射追加 wearandtear 模组行为的方块信息
        /// </summary>
        private void TryAppendWearAndTearInfoOnly(IPlayer forPlayer, StringBuilder dsc)
        {
            try
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                // Behaviours are read from BlockEntity's Behaviors field by reflection and kept as
                // an IEnumerable.
                var behaviors = typeof(BlockEntity).GetField("Behaviors", flags)?.GetValue(this) as IEnumerable;
                if (behaviors == null)
                {
                    return;
                }

                bool addedSeparator = false;
                foreach (object behavior in behaviors)
                {
                    if (behavior == null)
                    {
                        continue;
                    }

                    var behaviorType = behavior.GetType();
                    // Only behaviours whose full type name starts with "WearAndTear." are queried.
                    if (!(behaviorType.FullName ?? "").StartsWith("WearAndTear."))
                    {
                        continue;
                    }

                    MethodInfo method = behaviorType.GetMethod("GetBlockInfo", flags, null, new[] { typeof(IPlayer), typeof(StringBuilder) }, null);
                    if (method == null)
                    {
                        continue;
                    }

                    // A blank line goes before the first behaviour's text only.
                    if (!addedSeparator)
                    {
                        dsc.AppendLine();
                        addedSeparator = true;
                    }
                    method.Invoke(behavior, new object[] { forPlayer, dsc });
                }
            }
            catch
            {
                // 可选模组的信息显示失败时忽略
            }
        }

        private static string GetLang(string key)
        {
            // Keys are looked up in the panningmachine domain, for example "panningmachine:water".
            return Lang.Get("panningmachine:" + key);
        }
    }
}
