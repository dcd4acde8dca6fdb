/*
 * Keeps an Eternal Stew pot's state: the stew data, a list of ingredients that have been added but
 * not yet cooked in, and the client-side meshes for its contents and lid. A 250 ms tick looks at
 * the block below. If that block is an Eternal Stew stove, the pot's temperature moves toward a
 * target set by the stove; if not, the pot cools toward ambient. Each tick then calls
 * UpdateStewState, which moves the stew through Raw, Simmering, Cooked, KeptWarm and Cooling using
 * the tick's seconds and the calendar hours that have passed. AddPendingIngredient collects stacks
 * under interactionLock, and FinalizePendingIngredients folds them into the stew once the simmer
 * time is reached. State is saved through tree attributes and through the picked-up item stack,
 * and on the client OnTesselation returns a cached mesh that is rebuilt only after it is marked
 * dirty.
 */
namespace EternalStew
{
    using System.Collections.Generic;
    using System;
    using System.Linq;
    using System.Text;
    using Vintagestory.API.Client;
    using Vintagestory.API.Common;
    using Vintagestory.API.Datastructures;
    using Vintagestory.API.MathTools;
    using Vintagestory.GameContent;

    public class BlockEntityEternalStewPot : BlockEntity
    {
        /// <summary>
        /// FromTreeAttributes, OnBlockPlaced and SetStew each assign a new EsStewData object here,
        /// so a reference read earlier does not see the changes made after such a replacement.
        /// </summary>
        public EsStewData Stew { get; private set; } = new EsStewData();
        /// <summary>
        /// A value of -1 means no tick listener is registered; RegisterTick checks it to avoid
        /// registering twice, and OnBlockUnloaded resets it after unregistering.
        /// </summary>
        private long tickListenerId = -1;
        /// <summary>
        /// Passed to ApplyCoolingPerish, floored at 0.1 where it is used; Initialize overwrites it
        /// from the block attribute "coolingPerishHours", with 48 when that attribute is missing.
        /// </summary>
        private float coolingPerishHours = 48f;
        /// <summary>
        /// Guards pendingIngredients and the simmer-time recalculation that depends on it;
        /// InteractionLock exposes the same object to other code in the assembly.
        /// </summary>
        private readonly object interactionLock = new();
        private readonly List<ItemStack> pendingIngredients = new();
        private const string PendingIngredientsTreeKey = "pendingIngredients";
        /// <summary>
        /// Used when the pending list is stored on a picked-up item stack, while
        /// PendingIngredientsTreeKey is used in the block entity's own saved tree.
        /// </summary>
        private const string PendingIngredientsItemAttrKey = "esPendingIngredients";
        /// <summary>
        /// Time in milliseconds of the last retention log line; LogRetention writes at most once
        /// per RetentionLogIntervalMs unless forced.
        /// </summary>
        private long lastRetentionLogMs = -1;
        private const long RetentionLogIntervalMs = 2000;
        private Vintagestory.API.Client.MeshData stewMesh;
        /// <summary>
        /// When true, GetOrCreateStewMesh builds a new mesh instead of returning stewMesh;
        /// MarkStewVisualDirty and FromTreeAttributes set it.
        /// </summary>
        private bool stewMeshDirty = true;
        /// <summary>
        /// Set by FromTreeAttributes when it cannot yet request a client redraw; Initialize then
        /// calls MarkDirty(true) on the client and clears it.
        /// </summary>
        private bool pendingMeshRebuild;
        private EsMealMeshBuilder mealMeshBuilder;
        private ICoreClientAPI capi;
        private EternalStewPotRenderer lidRenderer;
        /// <summary>
        /// Default shape locations; LoadVisualPropsFromAttributes replaces them when the block's
        /// liquidContainerProps give other paths.
        /// </summary>
        private Vintagestory.API.Common.AssetLocation contentsShapeLoc = new Vintagestory.API.Common.AssetLocation("eternalstew:shapes/block/eternalstewstewpot-contents");
        private Vintagestory.API.Common.AssetLocation lidShapeLoc = new Vintagestory.API.Common.AssetLocation("eternalstew:shapes/block/eternalstewstewpot-lid");
        private Vintagestory.API.Common.Shape contentsShape;
        /// <summary>
        /// Largest Y offset of the broth plane in TryBuildBrothMesh, which uses fillRatio times
        /// this value; can be overridden from liquidContainerProps.
        /// </summary>
        private float liquidMaxYTranslate = 0.35f;
        /// <summary>
        /// The lid is tesselated once and kept here, and GetLidMesh hands out clones so callers
        /// never change the cached copy.
        /// </summary>
        private Vintagestory.API.Client.MeshData lidMeshCached;
        /// <summary>
        /// Calendar hours seen at the last tick; the difference to the current hours feeds warm age
        /// and cooling. -1 means not set yet, and the first tick then uses the current time, so its
        /// delta is 0.
        /// </summary>
        private double lastCalendarHours = -1;
        public IReadOnlyList<ItemStack> PendingIngredients => pendingIngredients;
        public bool HasPendingIngredients => pendingIngredients.Count > 0;
        /// <summary>
        /// Sums stack sizes over all pending stacks, treating null entries as 0; for example,
        /// stacks of 3 and 2 give 5.
        /// </summary>
        public float PendingIngredientUnits
        {
            get
            {
                lock (interactionLock)
                {
                    return pendingIngredients.Sum(stack => stack?.StackSize ?? 0);
                }
            }
        }
        internal object InteractionLock => interactionLock;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            // capi stays null on the server, so the mesh builder, visual properties and lid
            // renderer are set up only on the client.
            capi = api as ICoreClientAPI;
            if (capi != null)
            {
                mealMeshBuilder = capi.ModLoader.GetModSystem<EsMealMeshBuilder>(true);
                stewMeshDirty = true;
                LoadVisualPropsFromAttributes();
                EnsureRenderer();
                // Makes up for a FromTreeAttributes call that ran before Api existed and so could
                // not request the client redraw itself.
                if (pendingMeshRebuild)
                {
                    MarkDirty(true);
                    pendingMeshRebuild = false;
                }
            }

            coolingPerishHours = Block?.Attributes?["coolingPerishHours"].AsFloat(48f) ?? 48f;
            // Calendar time restarts here, so hours that passed while the chunk was unloaded add
            // neither warm age nor cooling hours on the next tick.
            lastCalendarHours = Api?.World?.Calendar?.TotalHours ?? -1;
            RegisterTick();
            LogRetention("initialize", force: true);
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            if (byItemStack != null)
            {
                // The stew and the pending ingredients both come back from the attributes written
                // by CreatePickupStack.
                Stew = EsStewData.FromItem(byItemStack, Api);
                var pendingTree = byItemStack.Attributes?.GetTreeAttribute(PendingIngredientsItemAttrKey);
                ReadPendingIngredients(pendingTree, Api?.World);
            }
            else
            {
                lock (interactionLock)
                {
                    // Placing the pot without an item starts with no pending ingredients.
                    pendingIngredients.Clear();
                }
            }
            // Placing the pot always leaves the fire unlit and both temperatures at 20, whatever
            // values the item carried.
            Stew.IsLit = false;
            Stew.CurrentTempF = 20f;
            Stew.TargetTempF = 20f;
            lastCalendarHours = Api?.World?.Calendar?.TotalHours ?? -1;
            MarkStewVisualDirty();
        }

        public override void OnBlockUnloaded()
        {
            // Logged first, so the pot's state is still intact when the line is written.
            LogRetention("unloaded", force: true);
            base.OnBlockUnloaded();
            // Removes the tick so a later load of this entity can register a new one through
            // RegisterTick.
            if (tickListenerId >= 0)
            {
                UnregisterGameTickListener(tickListenerId);
                tickListenerId = -1;
            }

            // Only the client has a lid renderer to unregister and dispose.
            if (Api?.Side == EnumAppSide.Client)
            {
                DisposeRenderer();
            }
        }

        public override void OnBlockRemoved()
        {
            if (Api?.Side == EnumAppSide.Client)
            {
                DisposeRenderer();
            }
            base.OnBlockRemoved();
        }

        private void LogRetention(string reason, bool force = false)
        {
            // Logs only when the debug flag is on, on the server, and after the position is known.
            if (!EsDebugFlags.LogChunkRetention) return;
            if (Api?.Side != EnumAppSide.Server || Api?.World == null || Pos == null) return;
            long now = Api.World.ElapsedMilliseconds;
            // A last log at 10000 ms and a current time of 11500 ms differ by 1500, which is below
            // 2000, so the line is skipped unless forced. The initial -1 never causes a skip.
            if (!force && lastRetentionLogMs > 0 && now - lastRetentionLogMs < RetentionLogIntervalMs) return;
            lastRetentionLogMs = now;
            var chunk = GetChunkCoord(Pos);
            string state = Stew != null ? Stew.State.ToString() : "null";
            bool lit = Stew?.IsLit ?? false;
            bool hot = Stew?.IsHot ?? false;
            float temp = Stew?.CurrentTempF ?? 0f;
            Api.Logger.Notification("[EternalStew] Pot {0} pos={1},{2},{3} chunk={4},{5},{6} state={7} lit={8} hot={9} temp={10:0.#}C", reason, Pos.X, Pos.Y, Pos.Z, chunk.X, chunk.Y, chunk.Z, state, lit, hot, temp);
        }

        private static Vec3i GetChunkCoord(BlockPos pos)
        {
            if (pos == null) return new Vec3i();
            const int chunkSize = Vintagestory.API.Config.GlobalConstants.ChunkSize;
            // Math.Floor keeps negative coordinates in the lower chunk; X = -1 gives chunk -1,
            // where plain integer division would give 0.
            return new Vec3i((int)Math.Floor(pos.X / (double)chunkSize), (int)Math.Floor(pos.Y / (double)chunkSize), (int)Math.Floor(pos.Z / (double)chunkSize));
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            var stewTree = tree.GetTreeAttribute("esStew");
            // Always starts from a fresh object, and a missing "esStew" subtree is read as an
            // empty tree so that defaults apply.
            Stew = new EsStewData();
            Stew.ReadFromTree(stewTree ?? new TreeAttribute(), worldForResolving);
            ReadPendingIngredients(tree.GetTreeAttribute(PendingIngredientsTreeKey), worldForResolving);
            // Required simmer time is computed again from the pending stacks just loaded, and the
            // elapsed simmer time is clamped to it.
            RecalculatePendingSimmerTime();
            stewMeshDirty = true;
            stewMesh = null;
            lastCalendarHours = worldForResolving?.Calendar?.TotalHours ?? -1;
            pendingMeshRebuild = true;
            // On the client the redraw is requested at once. On the server the flag stays set, but
            // Initialize only uses it on the client.
            if (Api?.Side == EnumAppSide.Client)
            {
                MarkDirty(true);
                pendingMeshRebuild = false;
            }
            // When the block is loaded before Initialize, Api is null and this returns without
            // registering; Initialize registers the tick later.
            RegisterTick();
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            var stewTree = new TreeAttribute();
            Stew?.WriteToTree(stewTree);
            tree["esStew"] = stewTree;
            var pendingTree = BuildPendingIngredientsTree();
            // The key is removed when the list is empty so that an older pending list left in a
            // reused tree is not saved again.
            if (pendingTree != null) tree[PendingIngredientsTreeKey] = pendingTree;
            else tree.RemoveAttribute(PendingIngredientsTreeKey);
        }

        private void LoadVisualPropsFromAttributes()
        {
            if (Block?.Attributes == null) return;
            // Relative shape paths in the attributes are resolved against the block's own domain.
            var domain = Block.Code?.Domain ?? "eternalstew";

            var liquidProps = Block.Attributes["liquidContainerProps"];
            if (liquidProps != null)
            {
                var contentLoc = liquidProps["liquidContentShapeLoc"].AsString(null);
                if (!string.IsNullOrEmpty(contentLoc))
                {
                    contentsShapeLoc = Vintagestory.API.Common.AssetLocation.Create(contentLoc, domain);
                }
                var lidLoc = liquidProps["lidShapeLoc"].AsString(null);
                if (!string.IsNullOrEmpty(lidLoc))
                {
                    lidShapeLoc = Vintagestory.API.Common.AssetLocation.Create(lidLoc, domain);
                }
                // AsFloat falls back to the current value, so a missing entry keeps the default of
                // 0.35.
                liquidMaxYTranslate = liquidProps["liquidMaxYTranslate"].AsFloat(liquidMaxYTranslate);
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            if (Stew == null) return;

            dsc.AppendLine($"State: {GetStateLabel(Stew.State)}");
            float currentTemp = Stew.CurrentTempF;
            float targetTemp = Stew.TargetTempF;
            dsc.AppendLine($"Temp: {currentTemp:0.#}°C (target {targetTemp:0.#}°C)");

            // The stove below is looked up only so that AppendWarnings can word its hints.
            var stove = Api?.World?.BlockAccessor?.GetBlockEntity(Pos.DownCopy()) as BlockEntityEternalStewStove;
            dsc.AppendLine($"Broth: {Stew.BaseLiquidLitres:0.##} L");

            // Age counts warm hours and cooling hours together; 30 warm hours plus 6 cooling hours
            // give 36 hours, shown as 1.5 days.
            float totalAgeHours = Stew.WarmAgeHours + Stew.CoolingHours;
            float totalAgeDays = totalAgeHours / 24f;
            dsc.AppendLine($"Stew age: {totalAgeDays:0.##} days");
            dsc.AppendLine($"Ingredients added: {PendingIngredientUnits:0.#}");
            if (Stew.State == EsStewState.Raw || Stew.State == EsStewState.Simmering || HasPendingIngredients)
            {
                // The denominator is at least 1, so a required time of 0 is shown as 1 s.
                dsc.AppendLine($"Simmer: {Stew.SimmerTimeSeconds:0.#}/{Math.Max(1f, Stew.RequiredSimmerTimeSeconds):0.#} s");
            }

            if (Stew.ServingsRemaining > 0)
            {
                AppendStewEstimates(dsc);
            }

            AppendWarnings(dsc, stove);

            if (EsDebugFlags.ShowDebugHud)
            {
                AppendDebugLines(dsc, stove);
            }
        }

        private void AppendStewEstimates(StringBuilder dsc)
        {
            dsc.AppendLine($"Total satiety: {Stew.TotalSatietyMass:0.##}");
            float satietyPerBowlEst = 900f;
            // A rough estimate that assumes 900 satiety per bowl; for example, 2700 satiety shows
            // "~3" bowls.
            float bowlsEst = Stew.TotalSatietyMass > 0f ? Stew.TotalSatietyMass / satietyPerBowlEst : 0f;
            dsc.AppendLine($"Estimated bowls remaining: ~{bowlsEst:0.#}");

            if (Stew.State == EsStewState.KeptWarm)
            {
                dsc.AppendLine($"Kept warm for {Stew.WarmAgeHours:0.##}h");
            }
            // Cooling hours are also shown when the stew is cold but not yet in the Cooling state.
            if (Stew.State == EsStewState.Cooling || (!Stew.IsHot && Stew.ServingsRemaining > 0))
            {
                dsc.AppendLine($"Cooling: {Stew.CoolingHours:0.##}h accumulated");
            }

            AppendAgeBonusInfo(dsc);
        }

        private void AppendAgeBonusInfo(StringBuilder dsc)
        {
            if (dsc == null || Api == null || Stew == null) return;

            // Works out the warmth and hunger-rate bonuses from the stew's age in months, using
            // the helpers on BlockEternalStewPot.
            float ageMonths = BlockEternalStewPot.GetStewAgeMonths(Api, Stew);
            BlockEternalStewPot.ComputeAgeBonuses(ageMonths, out float tempBonus, out float burnMulBonus, out int durationBonusSec);
            var parts = new List<string>();

            if (tempBonus > 0f)
            {
                parts.Add($"Warmth +{tempBonus:0.#} C");
            }

            // The hunger line is shown only when the multiplier bonus is not close to zero and a
            // duration exists; a bonus of -0.1 is shown as "-10%".
            if (Math.Abs(burnMulBonus) > 0.0001f && durationBonusSec > 0)
            {
                var dur = FormatDurationShort(durationBonusSec);
                parts.Add($"Hunger rate {(burnMulBonus * 100f):0.#}% ({dur})");
            }

            if (parts.Count > 0)
            {
                dsc.AppendLine($"Age bonuses: {string.Join("; ", parts)}");
            }
            else
            {
                // With no bonus yet, the line names the two age thresholds instead.
                dsc.AppendLine($"Age bonuses: none yet (warm at {BlockEternalStewPot.WarmBonusAgeMonths:0.#} months, hunger at {BlockEternalStewPot.HungerRateBonusAgeMonths:0.#} months).");
            }
        }

        /// <summary>
        /// Whole minutes are shown as minutes and anything else as seconds: 120 gives "2 min", and
        /// 90 gives "90s".
        /// </summary>
        private static string FormatDurationShort(int durationSec)
        {
            if (durationSec <= 0) return "0s";
            if (durationSec % 60 == 0)
            {
                int minutes = durationSec / 60;
                return $"{minutes} min";
            }
            return $"{durationSec}s";
        }

        private void AppendWarnings(StringBuilder dsc, BlockEntityEternalStewStove stove)
        {
            // The pot counts as out of servings only when both the serving count and the satiety
            // are used up.
            bool outOfServings = Stew.ServingsRemaining <= 0 && Stew.TotalSatietyMass <= 0.0001f;
            // Low broth means some liquid is present but less than about 5 L; an empty pot gives
            // no low-broth warning.
            bool lowBroth = Stew.BaseLiquidLitres > EsStewData.LiquidEpsilon && Stew.BaseLiquidLitres < 5.001f;
            bool needsCooking = Stew.State == EsStewState.Raw || Stew.State == EsStewState.Simmering;
            bool needsStove = stove == null && (needsCooking || HasPendingIngredients);

            // Only one of these three hints is shown, in order of precedence: the first-cook broth
            // requirement, then a missing stove, then fire and temperature. The low-broth and fuel
            // warnings below are added independently.
            if (outOfServings && needsCooking && !Stew.HasCookedOnce && Stew.BaseLiquidLitres < 9.9999f)
            {
                dsc.AppendLine("Need 10 L broth to cook");
            }
            else if (needsStove)
            {
                dsc.AppendLine("Place on an Eternal Stew stove to heat");
            }
            else
            {
                bool isBurning = Stew.IsLit;
                // A tolerance of 0.1 keeps the warming hint from showing when the temperature has
                // stopped just short of the target.
                bool tempTooLow = needsCooking && Stew.TargetTempF > 0f && Stew.CurrentTempF < (Stew.TargetTempF - 0.1f);
                if (!isBurning && needsCooking)
                {
                    dsc.AppendLine("Light the fire to heat the water");
                }
                else if (tempTooLow)
                {
                    dsc.AppendLine($"Water is warming ({BlockEternalStewPot.SimmerTempC:0.#}°C needed)");
                }
            }

            if (lowBroth)
            {
                dsc.AppendLine("Broth low - add more water soon (~5 L)");
            }

            if (stove != null && stove.FuelBufferSeconds <= 0f)
            {
                dsc.AppendLine("Fuel spent - add more firewood");
            }
        }

        private void AppendDebugLines(StringBuilder dsc, BlockEntityEternalStewStove stove)
        {
            if (Stew == null) return;

            if (HasPendingIngredients || Stew.State == EsStewState.Simmering)
            {
                // Debug view of simmer progress and the size of the pending list.
                dsc.AppendLine($"Simmer: {Stew.SimmerTimeSeconds:0.#}/{Math.Max(1f, Stew.RequiredSimmerTimeSeconds):0.#} s");
                dsc.AppendLine($"Pending units: {PendingIngredientUnits:0.#} in {PendingIngredients.Count} stacks");
            }
        }

        private float DetermineNextBowlTargetSatiety(EsStewData data)
        {
            if (data == null) return 0f;
            float total = Math.Max(0f, data.TotalSatietyMass);
            if (total <= 0f) return 0f;

            // A bowl holds at most 1200 satiety.
            const float ConfiguredMaxPerBowl = 1200f;
            if (total >= ConfiguredMaxPerBowl)
            {
                return ConfiguredMaxPerBowl;
            }

            // Otherwise split evenly across the remaining bowls,
            // with 10% slack.
            int numBowls = data.ServingsRemaining > 0 ? data.ServingsRemaining : 1;
            float even = total / numBowls;
            float withSlack = even * 1.1f;
            return GameMath.Clamp(
                Math.Min(total, withSlack),
                Math.Min(300f, total),
                Math.Min(ConfiguredMaxPerBowl, total)
            );
        }

        private static string GetStateLabel(EsStewState state)
        {
            return state switch
            {
                EsStewState.Raw => "Raw",
                EsStewState.Simmering => "Simmering",
                EsStewState.Cooked => "Cooked",
                EsStewState.KeptWarm => "Kept warm",
                EsStewState.Cooling => "Cooling",
                _ => "Empty"
            };
        }

        public ItemStack CreatePickupStack()
        {
            // The stack carries the stew, the pending list and a visual descriptor in its
            // attributes, so the pot can be carried and placed again without losing any of them.
            var st = new ItemStack(Block, 1);
            Stew?.SaveToItem(st);
            WritePendingIngredientsToStack(st);
            EsVisualDescriptor.SaveToAttributes(st, GetVisualDescriptorForExport());
            return st;
        }

        public void SetStew(EsStewData data)
        {
            // A null argument gives a fresh empty stew instead of a null Stew.
            Stew = data?.Clone() ?? new EsStewData();
            MarkStewVisualDirty();
        }

        public void MarkStewVisualDirty()
        {
            stewMeshDirty = true;
            // The cached mesh is dropped, so the next tesselation builds a new one.
            stewMesh = null;
            // Before Initialize there is no Api to redraw through; the flags above still force a
            // rebuild later.
            if (Api != null)
            {
                LogRetention("visual-dirty");
                MarkDirty(true);
            }
        }

        public bool AddPendingIngredient(ItemStack stack)
        {
            if (stack == null || stack.StackSize <= 0) return false;
            lock (interactionLock)
            {
                // Capacity check, worked through: with a maximum of 64, 10 servings reserve 20
                // units and 30 pending units leave 14 free. A 15-item stack is then refused whole,
                // with no partial insert.
                int maxItems = EsConfig.Current?.MaxIngredientItems ?? 64;
                int pendingUnits = pendingIngredients.Sum(s => s?.StackSize ?? 0);
                // Reserve room for the servings already in the pot.
                float currentServings = Math.Max(0f, Stew?.ServingsRemaining ?? 0);
                int servingsUnitsReserved = (int)Math.Ceiling(currentServings * 2f);
                int remainingSpace = Math.Max(0, maxItems - servingsUnitsReserved - pendingUnits);
                int incomingUnits = stack.StackSize;
                if (incomingUnits > remainingSpace)
                {
                    return false;
                }

                // The caller's stack is cloned, so adding here never changes the stack the caller
                // holds.
                var ingredient = stack.Clone();
                ingredient.ResolveBlockOrItem(Api?.World);
                string key = EsStewServingMath.GetServingStackKey(ingredient);
                // Stacks with the same serving key are merged, so the list holds one entry per
                // kind of ingredient.
                var existing = pendingIngredients.FirstOrDefault(s => EsStewServingMath.GetServingStackKey(s) == key);
                if (existing != null)
                {
                    existing.StackSize += ingredient.StackSize;
                    EsStewBalance.CopyResolvedMetadata(ingredient, existing);
                }
                else
                {
                    pendingIngredients.Add(ingredient);
                }

                // Adding an ingredient changes the required simmer time; the elapsed time is
                // clamped to the new requirement.
                RecalculatePendingSimmerTime();
            }
            // Marks the entity for saving and syncing only; a visual rebuild is not requested
            // here.
            MarkDirty(false);
            return true;
        }

        private void ReadPendingIngredients(ITreeAttribute sourceTree, IWorldAccessor worldForResolving = null)
        {
            lock (interactionLock)
            {
                // The list is always cleared first, so a null or empty tree leaves no pending
                // ingredients.
                pendingIngredients.Clear();
                int count = sourceTree?.GetInt("len", 0) ?? 0;
                if (count <= 0) return;

                for (int i = 0; i < count; i++)
                {
                    // Entries are read from "item0" up to "len"-1; missing or wrongly typed
                    // entries and unresolvable stacks are skipped, not kept as null.
                    if (sourceTree[$"item{i}"] is not TreeAttribute tree) continue;
                    var ingredient = tree.GetItemstack("stack");
                    ingredient?.ResolveBlockOrItem(worldForResolving ?? Api?.World);
                    if (ingredient != null) pendingIngredients.Add(ingredient);
                }
            }
        }

        private TreeAttribute BuildPendingIngredientsTree()
        {
            lock (interactionLock)
            {
                // Returns null for an empty list, which tells callers to remove the key instead of
                // saving an empty tree.
                if (!pendingIngredients.Any()) return null;
                var tree = new TreeAttribute();
                tree.SetInt("len", pendingIngredients.Count);
                for (int i = 0; i < pendingIngredients.Count; i++)
                {
                    var itemTree = new TreeAttribute();
                    itemTree.SetItemstack("stack", pendingIngredients[i]);
                    tree[$"item{i}"] = itemTree;
                }
                return tree;
            }
        }

        private void WritePendingIngredientsToStack(ItemStack stack)
        {
            if (stack?.Attributes == null) return;
            var tree = BuildPendingIngredientsTree();
            if (tree != null) stack.Attributes[PendingIngredientsItemAttrKey] = tree;
            else stack.Attributes.RemoveAttribute(PendingIngredientsItemAttrKey);
        }

        private void RecalculatePendingSimmerTime()
        {
            lock (interactionLock)
            {
                // With pending stacks, the required time is recomputed and the elapsed time
                // clamped into [0, required]; for example, 40 s elapsed against a new requirement
                // of 30 s becomes 30 s.
                if (pendingIngredients.Count > 0)
                {
                    Stew.RequiredSimmerTimeSeconds = BlockEternalStewPot.CalculateSimmerDurationFromStacks(pendingIngredients);
                    Stew.SimmerTimeSeconds = GameMath.Clamp(Stew.SimmerTimeSeconds, 0f, Stew.RequiredSimmerTimeSeconds);
                }
                else
                {
                    Stew.RequiredSimmerTimeSeconds = 0f;
                    // With nothing pending, the elapsed time is kept only while the state is
                    // Simmering.
                    if (Stew.State != EsStewState.Simmering)
                    {
                        Stew.SimmerTimeSeconds = 0f;
                    }
                }
            }
        }

        private bool FinalizePendingIngredients(BlockEntityEternalStewStove stove)
        {
            ItemStack[] ingredientsSnapshot;
            lock (interactionLock)
            {
                if (!HasPendingIngredients)
                {
                    return false;
                }
                // Null and empty stacks are filtered out and clones are taken, so the cooking step
                // works on a snapshot and not on the live list.
                ingredientsSnapshot = pendingIngredients
                    .Where(stack => stack != null && stack.StackSize > 0)
                    .Select(stack => stack.Clone())
                    .ToArray();
                // The list is cleared even when the snapshot turns out empty, and the method then
                // returns false.
                pendingIngredients.Clear();
                RecalculatePendingSimmerTime();
                if (ingredientsSnapshot.Length == 0)
                {
                    return false;
                }
                // The ingredients are merged into the existing stew data; the state fields are
                // then set explicitly, with IsHot using the same 59.9 threshold as the ticks.
                BlockEternalStewPot.CompleteCookIntoData(Api?.World, Stew, ingredientsSnapshot, false);
                Stew.State = EsStewState.Cooked;
                Stew.SimmerTimeSeconds = 0f;
                Stew.RequiredSimmerTimeSeconds = 0f;
                Stew.IsHot = Stew.CurrentTempF >= 59.9f;
                Stew.IsLit = stove?.IsBurning ?? false;
                MarkStewVisualDirty();
                return true;
            }
        }

        private void RegisterTick()
        {
            if (Api == null) return;
            if (tickListenerId >= 0) return;
            // Every 250 ms, so OnTick receives dt of about 0.25 s; it runs on whichever side
            // called Initialize.
            tickListenerId = RegisterGameTickListener(OnTick, 250);
        }

        private void OnTick(float dt)
        {
            if (Stew == null) return;

            // The pot's behaviour depends on the block directly below; only an Eternal Stew stove
            // heats it.
            var stove = Api?.World?.BlockAccessor?.GetBlockEntity(Pos.DownCopy()) as BlockEntityEternalStewStove;
            bool dirty;
            if (stove != null)
            {
                dirty = TickWithStove(stove, dt);
            }
            else
            {
                Stew.IsLit = false;
                dirty = TickStandalone(dt);
            }

            // On the client the tick also makes sure the lid renderer exists.
            if (Api.Side == EnumAppSide.Client)
            {
                ClientSimmerEffects(dt);
            }
            if (dirty)
            {
                LogRetention("tick-dirty");
                // Saves and syncs only when a tick actually changed temperature or state.
                MarkDirty();
            }
        }

        private bool TickWithStove(BlockEntityEternalStewStove stove, float dt)
        {
            bool dirty = false;
            float previousTemp = Stew.CurrentTempF;
            bool wasHot = Stew.IsHot;

            float desiredTemp = DetermineDesiredTempC(stove);
            // Heating always uses HeatUpRateCPerSec. Cooling uses WarmCoolRateCPerSec when the
            // stove burns and the target is KeptWarmTempC, and CoolDownRateCPerSec otherwise.
            float lerpRate = Stew.CurrentTempF < desiredTemp ? BlockEternalStewPot.HeatUpRateCPerSec : (stove.IsBurning && desiredTemp == BlockEternalStewPot.KeptWarmTempC ? BlockEternalStewPot.WarmCoolRateCPerSec : BlockEternalStewPot.CoolDownRateCPerSec);
            // The step is the rate times dt and never overshoots the target; differences of 0.01
            // or less are treated as already at target.
            if (Math.Abs(Stew.CurrentTempF - desiredTemp) > 0.01f)
            {
                float delta = lerpRate * dt;
                if (Stew.CurrentTempF < desiredTemp)
                {
                    Stew.CurrentTempF = Math.Min(desiredTemp, Stew.CurrentTempF + delta);
                }
                else
                {
                    Stew.CurrentTempF = Math.Max(desiredTemp, Stew.CurrentTempF - delta);
                }
                dirty = true;
            }

            Stew.TargetTempF = desiredTemp;
            Stew.IsLit = stove.IsBurning;
            // Fixed thresholds decide whether the stew counts as simmering and as warm; IsHot
            // follows the warm threshold.
            bool atSimmer = Stew.CurrentTempF >= 94.9f;
            bool atKeepWarm = Stew.CurrentTempF >= 59.9f;
            Stew.IsHot = atKeepWarm;
            if (Math.Abs(previousTemp - Stew.CurrentTempF) > 0.01f || wasHot != Stew.IsHot)
            {
                dirty = true;
            }

            double nowHours = Api?.World?.Calendar?.TotalHours ?? 0;
            if (lastCalendarHours < 0) lastCalendarHours = nowHours;
            // Backward calendar jumps count as zero hours instead of subtracting age.
            float hoursDelta = (float)Math.Max(0, nowHours - lastCalendarHours);
            lastCalendarHours = nowHours;

            if (UpdateStewState(atSimmer, atKeepWarm, dt, hoursDelta, stove))
            {
                dirty = true;
            }

            return dirty;
        }

        private bool TickStandalone(float dt)
        {
            bool dirty = false;
            float previousTemp = Stew.CurrentTempF;
            bool wasHot = Stew.IsHot;

            // IsLit is cleared in OnTick just before this call, so without a stove the target here
            // is always AmbientTempC and the stew cools.
            float desiredTemp = Stew.IsLit ? BlockEternalStewPot.SimmerTempC : BlockEternalStewPot.AmbientTempC;
            float lerpRate = Stew.CurrentTempF < desiredTemp ? BlockEternalStewPot.HeatUpRateCPerSec : BlockEternalStewPot.CoolDownRateCPerSec;
            if (Math.Abs(Stew.CurrentTempF - desiredTemp) > 0.01f)
            {
                float delta = lerpRate * dt;
                if (Stew.CurrentTempF < desiredTemp)
                {
                    Stew.CurrentTempF = Math.Min(desiredTemp, Stew.CurrentTempF + delta);
                }
                else
                {
                    Stew.CurrentTempF = Math.Max(desiredTemp, Stew.CurrentTempF - delta);
                }
                dirty = true;
            }

            Stew.TargetTempF = desiredTemp;
            bool atSimmer = Stew.CurrentTempF >= 94.9f;
            bool atKeepWarm = Stew.CurrentTempF >= 59.9f;
            Stew.IsHot = atKeepWarm;
            if (Math.Abs(Stew.CurrentTempF - previousTemp) > 0.01f || wasHot != Stew.IsHot)
            {
                dirty = true;
            }

            double nowHours = Api?.World?.Calendar?.TotalHours ?? 0;
            if (lastCalendarHours < 0) lastCalendarHours = nowHours;
            float hoursDelta = (float)Math.Max(0, nowHours - lastCalendarHours);
            lastCalendarHours = nowHours;

            if (UpdateStewState(atSimmer, atKeepWarm, dt, hoursDelta, null))
            {
                dirty = true;
            }

            return dirty;
        }

        private float DetermineDesiredTempC(BlockEntityEternalStewStove stove)
        {
            // The stove's temperature is floored at ambient; without a stove the ambient value is
            // used.
            float currentTemp = stove?.CurrentTemperatureC ?? BlockEternalStewPot.AmbientTempC;
            currentTemp = Math.Max(BlockEternalStewPot.AmbientTempC, currentTemp);

            if (IsSimmeringStage())
            {
                // While cooking, the pot follows the stove's temperature but never goes above
                // SimmerTempC.
                return Math.Min(BlockEternalStewPot.SimmerTempC, currentTemp);
            }

            // A burning, fuelled stove under a pot with servings holds it at KeptWarmTempC,
            // whatever the stove's own temperature.
            if (stove?.IsBurning == true && stove.HasFuel && Stew.ServingsRemaining > 0)
            {
                return BlockEternalStewPot.KeptWarmTempC;
            }

            // In all other cases the stove's temperature is clamped between ambient and
            // SimmerTempC.
            return Math.Max(BlockEternalStewPot.AmbientTempC, Math.Min(BlockEternalStewPot.SimmerTempC, currentTemp));
        }

        private bool UpdateStewState(bool atSimmer, bool atKeepWarm, float dt, float hours, BlockEntityEternalStewStove stove)
        {
            bool changed = false;
            var previousState = Stew.State;

            // Pending ingredients advance the simmer timer only while the stew is at simmer
            // temperature on a stove; otherwise the stew is Raw.
            if (HasPendingIngredients)
            {
                if (atSimmer && stove != null)
                {
                    if (Stew.RequiredSimmerTimeSeconds <= 0f)
                    {
                        Stew.RequiredSimmerTimeSeconds = BlockEternalStewPot.CalculateSimmerDurationFromStacks(pendingIngredients);
                    }
                    // The timer is capped at max(1, required). With 30 s required, 29.9 + 0.25
                    // caps at 30, which meets the requirement and yields Cooked.
                    Stew.SimmerTimeSeconds = Math.Min(Stew.SimmerTimeSeconds + dt, Math.Max(1f, Stew.RequiredSimmerTimeSeconds));
                    Stew.State = Stew.SimmerTimeSeconds >= Stew.RequiredSimmerTimeSeconds ? EsStewState.Cooked : EsStewState.Simmering;
                    if (Stew.State == EsStewState.Simmering || Stew.State == EsStewState.Cooked)
                    {
                        Stew.HasCookedOnce = true;
                    }
                    changed = true;
                    // Reaching Cooked immediately folds the pending stacks into the stew and
                    // clears the list.
                    if (Stew.State == EsStewState.Cooked && FinalizePendingIngredients(stove))
                    {
                        changed = true;
                    }
                }
                else
                {
                    if (Stew.State != EsStewState.Raw)
                    {
                        Stew.State = EsStewState.Raw;
                        changed = true;
                    }
                    // Dropping below simmer temperature resets the elapsed time to 0, so simmering
                    // starts over.
                    Stew.SimmerTimeSeconds = 0f;
                }
            }
            else if (atSimmer && (Stew.State == EsStewState.Raw || Stew.State == EsStewState.Simmering))
            {
                var oldState = Stew.State;
                Stew.State = Stew.ServingsRemaining > 0 ? EsStewState.KeptWarm : EsStewState.Raw;
                if (Stew.State == EsStewState.KeptWarm)
                {
                    Stew.HasCookedOnce = true;
                }
                Stew.SimmerTimeSeconds = 0f;
                changed = changed || Stew.State != oldState;
            }

            // This runs in the same call as finalizing, so a finished batch with servings goes
            // straight on to KeptWarm; a Cooked pot with no servings stays Cooked.
            if (Stew.State == EsStewState.Cooked && Stew.ServingsRemaining > 0)
            {
                // A cooked batch with servings moves on to being kept warm.
                Stew.State = EsStewState.KeptWarm;
                Stew.HasCookedOnce = true;
                changed = true;
            }

            if (Stew.State == EsStewState.Cooling && Stew.ServingsRemaining > 0 && atKeepWarm)
            {
                // A cooling pot back at keep-warm temperature is kept warm again.
                Stew.State = EsStewState.KeptWarm;
                Stew.CoolingHours = 0f;
                Stew.ResetPerishAccumulator();
                changed = true;
            }

            // While warm, cooling hours and the perish accumulator are reset and the calendar
            // hours are added to the warm age. Once the temperature falls below the warm
            // threshold, the state changes to Cooling.
            if (Stew.State == EsStewState.KeptWarm && Stew.ServingsRemaining > 0)
            {
                if (atKeepWarm)
                {
                    Stew.CoolingHours = 0f;
                    Stew.WarmAgeHours += hours;
                    Stew.ResetPerishAccumulator();
                    changed = true;
                }
                else
                {
                    Stew.State = EsStewState.Cooling;
                    changed = true;
                }
            }
            else if (Stew.ServingsRemaining > 0 && Stew.State == EsStewState.Cooling)
            {
                // Cooling counts calendar hours toward cooling age and spoilage; when spoilage
                // changes the stew, the mesh is rebuilt.
                Stew.CoolingHours += hours;
                if (Stew.ApplyCoolingPerish(hours, Math.Max(0.1f, coolingPerishHours)))
                {
                    changed = true;
                    MarkStewVisualDirty();
                }
            }

            return changed;
        }

        private void ClientSimmerEffects(float dt)
        {
            if (Api == null || Api.Side != EnumAppSide.Client) return;
            // Recreates the lid renderer on the client when it does not exist yet.
            EnsureRenderer();
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            bool result = base.OnTesselation(mesher, tesselator);
            // The stew or lid mesh is added to the chunk mesh alongside what the base tesselation
            // produced.
            var mesh = GetOrCreateStewMesh();
            if (mesh != null)
            {
                mesher.AddMeshData(mesh, 1);
            }
            return result;
        }

        private MeshData GetOrCreateStewMesh()
        {
            // Mesh building runs only on the client and only when there is something to draw; a
            // clean cached mesh is returned as is.
            if (Api == null || Api.Side != EnumAppSide.Client) return null;
            if (Stew == null) return null;
            if (!HasRenderableStew()) return null;

            if (!stewMeshDirty && stewMesh != null)
            {
                return stewMesh;
            }

            // Initialize may not have run yet, so the client API and mesh builder are fetched here
            // when missing; without them no mesh is built.
            if (capi == null)
            {
                capi = Api as ICoreClientAPI;
            }
            if (mealMeshBuilder == null && capi != null)
            {
                mealMeshBuilder = capi.ModLoader.GetModSystem<EsMealMeshBuilder>(true);
            }

            if (mealMeshBuilder == null || capi == null)
            {
                return null;
            }

            // A pot with liquid and no satiety is drawn as a broth plane only.
            if (IsBrothOnly())
            {
                var brothMesh = TryBuildBrothMesh();
                if (brothMesh == null) return null;
                return FinalizeStewMesh(brothMesh);
            }

            if (Stew != null && Stew.BaseLiquidLitres > EsStewData.LiquidEpsilon)
            {
                if (EsDebugFlags.LogDebug)
                {
                    capi?.World?.Logger?.Notification(
                        "[EternalStew] Broth skipped: servings={0} satiety={1} baseLiquid={2}",
                        Stew.ServingsRemaining, Stew.TotalSatietyMass, Stew.BaseLiquidLitres);
                }
            }

            var stacks = BuildVisualStacks();
            // The descriptor is built from the visual stacks, whether broth is present and whether
            // the stew is rotten; a descriptor with no layers goes to the fallback path.
            EsVisualDescriptor descriptor = EsVisualSelector.BuildDescriptor(stacks, Stew.BaseLiquidLitres > EsStewData.LiquidEpsilon, Stew.IsRotten);

            if (!descriptor.HasRenderableContents)
            {
                if (EsDebugFlags.LogDebug)
                {
                    capi?.World?.Logger?.Notification(
                        "[EternalStew] Stew mesh skipped: no visual descriptor layers. stacks={0}, BaseLiquidLitres={1:0.###}",
                        stacks.Length, Stew.BaseLiquidLitres);
                }

                // Resets the builder's debug counter before the fallback path.
                EsMealMeshBuilder.DebugPartsBuilt = 0;
                var fallback = TryBuildFallbackMesh(Array.Empty<ItemStack>(), out _);
                return FinalizeStewMesh(fallback);
            }

            if (EsDebugFlags.LogDebug)
            {
                capi?.World?.Logger?.Notification("[EternalStew] Pot visual descriptor layout={0} stacks={1}", descriptor.Layout, string.Join(";", stacks.Select(s => s?.Collectible?.Code?.ToShortString() ?? "(null)")));
            }

            var m = mealMeshBuilder.GenFoodMixMesh(descriptor);
            if (m == null)
            {
                if (EsDebugFlags.LogDebug)
                {
                    capi?.World?.Logger?.Notification("[EternalStew] Stew mesh skipped: ES mesh builder returned null. stacks={0}, layout={1}", stacks.Length, descriptor.Layout);
                }
                // skipTransform comes back true when the fallback is the broth plane, which
                // TryBuildBrothMesh has already positioned.
                var fallback = TryBuildFallbackMesh(stacks, out bool skipTransform);
                if (fallback == null) return null;
                if (!skipTransform)
                {
                    TransformStewMesh(fallback, CalculateFillRatio());
                }
                return FinalizeStewMesh(fallback);
            }

            // A mesh from the meal builder is scaled and lifted to match the fill level, then
            // cached through FinalizeStewMesh.
            TransformStewMesh(m, CalculateFillRatio());
            return FinalizeStewMesh(m);
        }

        private (float scaleFactor, float height, float baseY) GetStewSurfaceTransform(float fillRatio)
        {
            float scaleFactor = 0.8727273f;
            // Height rises linearly with fill: 0.5 gives 0.155, and TransformStewMesh then lifts
            // the mesh by baseY plus height, which is 0.135.
            float height = GameMath.Lerp(0.05f, 0.26f, fillRatio);
            float baseY = -0.02f;
            return (scaleFactor, height, baseY);
        }

        private (float scaleFactor, float height, float baseY) GetWaterSurfaceTransform(float fillRatio)
        {
            // TryBuildBrothMesh uses only the scale and baseY from this tuple; it works out its
            // own offset from liquidMaxYTranslate.
            float scaleFactor = 0.90909094f;
            float height = GameMath.Lerp(0.02f, 0.22f, fillRatio);
            float baseY = 0.02f;
            return (scaleFactor, height, baseY);
        }

        private bool HasRenderableStew()
        {
            if (Stew == null) return false;
            // Rotten stew is drawn even with no servings or liquid.
            if (Stew.IsRotten) return true;
            if (Stew.ServingsRemaining > 0) return true;
            return Stew.BaseLiquidLitres > EsStewData.LiquidEpsilon;
        }

        private bool IsBrothOnly()
        {
            if (Stew == null) return false;
            if (Stew.IsRotten) return false; // rotten stew is rendered as contents
            bool hasLiquid = Stew.BaseLiquidLitres > EsStewData.LiquidEpsilon;
            bool hasSatiety = Stew.TotalSatietyMass > 0.0001f;
            bool hasServings = Stew.ServingsRemaining > 0;
            // Servings with zero satiety still count as broth only; this case is only logged.
            if (hasLiquid && hasServings && !hasSatiety)
            {
                if (EsDebugFlags.LogDebug)
                {
                    capi?.World?.Logger?.Notification("[EternalStew] Broth only detected despite servings>0 (satiety=0). Serving count: {0}", Stew.ServingsRemaining);
                }
            }
            // Broth only when there is liquid but no satiety.
            return hasLiquid && !hasSatiety;
        }

        private ItemStack[] BuildVisualStacks()
        {
            // Prefer exact snapshot captured at cook completion to preserve per-pot contents
            if (Stew?.ServingContents != null && Stew.ServingContents.Length > 0)
            {
                var list = new List<ItemStack>(Stew.ServingContents.Length);
                if (EsDebugFlags.LogDebug)
                {
                    capi?.World?.Logger?.Notification("[EternalStew] Stew mesh building from ServingContents len={0}", Stew.ServingContents.Length);
                }
                for (int i = 0; i < Stew.ServingContents.Length; i++)
                {
                    var s = Stew.ServingContents[i];
                    if (s == null) continue;
                    var c = s.Clone();
                    if (c.StackSize <= 0) c.StackSize = 1;
                    c.ResolveBlockOrItem(Api?.World);
                    list.Add(c);
                    if (EsDebugFlags.LogDebug && i < 3)
                    {
                        capi?.World?.Logger?.Notification("[EternalStew]  part#{0} code={1} stack={2}", i, c.Collectible?.Code?.ToShortString() ?? "(null)", c.StackSize);
                    }
                }
                if (list.Count > 0)
                {
                    return list.ToArray();
                }
            }

            // Without serving contents, a pot with no broth has nothing to draw.
            if (Stew == null || Stew.BaseLiquidLitres <= EsStewData.LiquidEpsilon)
            {
                if (EsDebugFlags.LogDebug)
                {
                    capi?.World?.Logger?.Notification("[EternalStew] Stew mesh skipped: no serving contents and no broth.");
                }
                return Array.Empty<ItemStack>();
            }

            // With broth but no serving contents, a single raw red meat item is used for the
            // visuals, or raw poultry if red meat is not found.
            var fallbackIngredient = Api?.World?.GetItem(new Vintagestory.API.Common.AssetLocation("game:redmeat-raw")) ?? Api?.World?.GetItem(new Vintagestory.API.Common.AssetLocation("game:poultry-raw"));
            if (fallbackIngredient == null)
            {
                if (EsDebugFlags.LogDebug)
                {
                    capi?.World?.Logger?.Notification("[EternalStew] Stew mesh skipped: no fallback ingredient available.");
                }
                return Array.Empty<ItemStack>();
            }

            return new[] { new ItemStack(fallbackIngredient, 1) };
        }

        public EsVisualDescriptor GetVisualDescriptorForExport()
        {
            var stacks = BuildVisualStacks();
            // Uses the same stacks as the mesh, so a picked-up pot's item stack describes what the
            // pot shows.
            return EsVisualSelector.BuildDescriptor(stacks, Stew?.BaseLiquidLitres > EsStewData.LiquidEpsilon, Stew?.IsRotten ?? false);
        }

        private float CalculateFillRatio()
        {
            // Fill is measured against 10 L. For example, 4 L of liquid gives 0.4 unless the
            // servings times BrothCostPerServingLitres give more.
            const float CONTENTS_CAPACITY_LITRES = 10f;
            float total = Math.Max(0.0001f, CONTENTS_CAPACITY_LITRES);
            float liquidRatio = Math.Max(0f, Stew.BaseLiquidLitres) / total;
            float servingsRatio = Stew.ServingsRemaining * EsStewBalance.BrothCostPerServingLitres / total;
            float ratio = Math.Max(liquidRatio, servingsRatio);
            // A pot with servings or base liquid but a computed ratio of 0 still shows a thin
            // layer at 0.08.
            if (ratio <= 0f && (Stew.ServingsRemaining > 0 || Stew.HasBaseLiquid))
            {
                ratio = 0.08f;
            }
            // Clamped so 12 L shows as 0.95 and an empty ratio as 0.05.
            return GameMath.Clamp(ratio, 0.05f, 0.95f);
        }

        private MeshData FinalizeStewMesh(MeshData mesh)
        {
            if (mesh == null) return null;
            // While the lid shows and a lid renderer exists, the renderer draws the lid and the
            // chunk mesh gets nothing; the cache is cleared but marked clean.
            if (ShouldShowLid())
            {
                if (lidRenderer == null)
                {
                    // Without a renderer, the lid mesh itself is returned in place of the
                    // contents.
                    return GetLidMesh();
                }
                stewMesh = null;
                stewMeshDirty = false;
                return null;
            }

            AttachLidIfNeeded(mesh);
            // Otherwise the contents mesh is cached until the next MarkStewVisualDirty.
            stewMesh = mesh;
            stewMeshDirty = false;
            return stewMesh;
        }

        private void TransformStewMesh(MeshData mesh, float fillRatio)
        {
            if (mesh == null) return;

            var (scaleFactor, height, baseY) = GetStewSurfaceTransform(fillRatio);
            float yScale = 1f;
            // X and Z are scaled around the block centre (0.5, 0, 0.5), Y is left unchanged, and
            // the mesh is then raised by baseY plus height.
            mesh.Scale(new Vec3f(0.5f, 0f, 0.5f), scaleFactor * 3.05f, yScale, scaleFactor * 3.05f);
            mesh.Translate(0f, baseY + height, 0f);
        }

        private void AttachLidIfNeeded(MeshData mesh)
        {
            if (mesh == null) return;

            if (!ShouldShowLid()) return;
            var lid = GetLidMesh();
            if (lid == null) return;

            mesh.AddMeshData(lid.Clone());
        }

        internal bool ShouldShowLid()
        {
            // The lid shows while cooking: there must be pending ingredients or satiety, and the
            // state must be Raw or Simmering.
            bool active = HasPendingIngredients || (Stew != null && Stew.TotalSatietyMass > 0.0001f);
            return active && Stew != null && (Stew.State == EsStewState.Raw || Stew.State == EsStewState.Simmering);
        }

        internal MeshData GetLidMesh()
        {
            if (capi == null) return null;
            // Each call returns a clone of the cached lid mesh, so the cache is never changed by
            // callers.
            if (lidMeshCached != null) return lidMeshCached.Clone();
            var shapeLoc = lidShapeLoc.WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json");
            var shape = Shape.TryGet(capi, shapeLoc);
            // A missing shape returns null without caching, so the next call tries to load it
            // again.
            if (shape == null) return null;
            MeshData lidMesh;
            // The lid is tesselated with the block shape's rotation so it matches the pot's
            // orientation.
            var rotation = Block?.Shape?.RotateXYZCopy ?? new Vec3f();
            capi.Tesselator.TesselateShape(Block, shape, out lidMesh, rotation);
            lidMeshCached = lidMesh;
            return lidMesh?.Clone();
        }

        private MeshData TryBuildFallbackMesh(ItemStack[] stacks, out bool skipTransform)
        {
            skipTransform = false;
            if (capi == null || stacks == null || stacks.Length == 0) return null;
            // Only the first non-null stack decides the fallback.
            var first = stacks.FirstOrDefault(s => s != null);
            if (first == null) return null;

            MeshData mesh = null;
            if (first.Block != null)
            {
                // A block ingredient uses its default block mesh, which is cloned below and
                // flattened to 0.8 × 0.2 × 0.8 around the centre, then raised by 0.08.
                mesh = capi.TesselatorManager.GetDefaultBlockMesh(first.Block);
            }

            if (mesh == null)
            {
                // An item ingredient, or a block with no mesh, falls back to the broth plane.
                var brothFallback = TryBuildBrothMesh();
                if (brothFallback != null)
                {
                    skipTransform = true;
                    if (EsDebugFlags.LogDebug)
                    {
                        capi.World.Logger.Notification("[EternalStew] Fallback stew slab used.");
                    }
                }
                return brothFallback;
            }

            var m = mesh.Clone();
            m.Scale(new Vec3f(0.5f, 0f, 0.5f), 0.8f, 0.2f, 0.8f);
            m.Translate(0f, 0.08f, 0f);
            if (EsDebugFlags.LogDebug)
            {
                capi.World.Logger.Notification("[EternalStew] Fallback stew mesh used (default block mesh).");
            }
            return m;
        }

        private MeshData TryBuildBrothMesh()
        {
            if (capi == null) return null;

            var shapeLoc = contentsShapeLoc.WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json");
            // The contents shape is loaded once and reused; a failed load is tried again on the
            // next call.
            if (contentsShape == null)
            {
                contentsShape = Shape.TryGet(capi, shapeLoc);
            }
            if (contentsShape == null) return null;

            // The broth is textured like the game's water portion, and the mesh is not built when
            // that item or its liquid properties are missing.
            var waterCollectible = capi.World.GetItem(new Vintagestory.API.Common.AssetLocation("game:waterportion"));
            if (waterCollectible == null) return null;
            var brothStack = new ItemStack(waterCollectible, 1);
            var props = BlockLiquidContainerBase.GetContainableProps(brothStack);
            if (props == null || props.Texture == null) return null;

            float fillRatio = CalculateFillRatio();
            // The stack size follows the fill level: fill 0.5 with an ItemsPerLitre of 100 gives
            // ceil(0.5 × 100 × 10) = 500, and never less than 1.
            brothStack.StackSize = Math.Max(1, (int)Math.Ceiling(fillRatio * props.ItemsPerLitre * 10f));

            capi.Tesselator.TesselateShape(
                "eternalstewpot-contents",
                contentsShape,
                out MeshData mesh,
                new ContainerTextureSource(capi, brothStack, props.Texture),
                new Vec3f(Block?.Shape?.rotateX ?? 0f, Block?.Shape?.rotateY ?? 0f, Block?.Shape?.rotateZ ?? 0f),
                props.GlowLevel,
                0,
                0,
                null,
                null);

            var (scaleFactor, _, baseY) = GetWaterSurfaceTransform(fillRatio);
            // The offset grows with fill: baseY 0.02 plus 0.5 × 0.35 gives 0.195 at half fill.
            float yOffset = baseY + Math.Min(liquidMaxYTranslate, fillRatio * liquidMaxYTranslate);
            mesh.Scale(new Vec3f(0.5f, 0f, 0.5f), scaleFactor, 1f, scaleFactor);

            if (mesh.Rgba != null)
            {
                // Every vertex's alpha byte is set to 255, so the broth is drawn fully opaque.
                for (int i = 3; i < mesh.Rgba.Length; i += 4) mesh.Rgba[i] = 255;
            }

            // One render-pass entry per quad of four vertices, each set to the Liquid pass.
            int quadCount = mesh.VerticesCount / 4;
            if (quadCount > 0)
            {
                mesh.RenderPassesAndExtraBits = new short[quadCount];
                for (int i = 0; i < quadCount; i++)
                {
                    mesh.RenderPassesAndExtraBits[i] = (short)EnumChunkRenderPass.Liquid;
                }
            }

            mesh.Translate(0f, yOffset, 0f);

            if (EsDebugFlags.LogDebug)
            {
                capi.World.Logger.Notification("[EternalStew] Broth plane mesh built (fillRatio={0:0.###})", fillRatio);
            }
            return mesh;
        }

        private bool IsSimmeringStage()
        {
            if (Stew == null) return false;
            // Pending ingredients always mean the simmering stage, whatever the stored state.
            if (HasPendingIngredients) return true;
            return Stew.State == EsStewState.Raw || Stew.State == EsStewState.Simmering;
        }

        private bool IsKeptWarmStage()
        {
            if (Stew == null) return false;
            // Kept warm only with nothing pending, state KeptWarm, and servings left.
            return !HasPendingIngredients && Stew.State == EsStewState.KeptWarm && Stew.ServingsRemaining > 0;
        }

        internal float GetBurnRateMultiplier()
        {
            // Without a config, the defaults are 0.25 while cooking and 0.125 while kept warm; the
            // kept-warm case gets the smaller multiplier.
            float simmerMult = EsConfig.Current?.SimmerBurnRateMult ?? 0.25f;
            float keepWarmMult = EsConfig.Current?.KeepWarmBurnRateMult ?? 0.125f;
            return IsKeptWarmStage() ? keepWarmMult : simmerMult;
        }

        private void EnsureRenderer()
        {
            if (capi == null || lidRenderer != null) return;
            // One renderer per pot, registered for the opaque stage and removed again by
            // DisposeRenderer.
            lidRenderer = new EternalStewPotRenderer(capi, this);
            capi.Event.RegisterRenderer(lidRenderer, EnumRenderStage.Opaque, "eternalstewpotlid");
        }

        private void DisposeRenderer()
        {
            if (lidRenderer == null) return;
            // The renderer is unregistered before it is disposed and the field is cleared, so
            // EnsureRenderer can create a new one later.
            capi?.Event?.UnregisterRenderer(lidRenderer, EnumRenderStage.Opaque);
            lidRenderer.Dispose();
            lidRenderer = null;
        }
    }
}
