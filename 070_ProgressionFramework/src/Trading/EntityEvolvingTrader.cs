/*
 * Extends the game's trader so that dialog triggers can change its wares, its money, activity
 * variables, training XP and quests. Trade changes are kept as an ordered list of TradePatch
 * entries, serialized to JSON in a WatchedAttribute. On the server the entity keeps a copy of its
 * starting trade definition, and every change rebuilds TradeProps from that copy by replaying all
 * patches in order. Adds also push the new ware straight into a free live slot, while removes ask
 * the base trader to refresh its inventory. Quest triggers go to the shared QuestDialogTriggers
 * helpers.
 */
using ProgressionFramework.Training;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace ProgressionFramework.Trading
{
    /// <summary>
    /// Entity class for evolving traders that modify their trading inventory
    /// at runtime based on dialog triggers.
    ///
    /// Supported dialog triggers:
    ///   - Add/remove items from selling or buying lists
    ///   - Set the trader's money
    ///   - Increment/decrement variables, with an optional threshold flag
    ///   - Award training XP to the player
    ///   - Start and deliver quests
    ///
    /// Patches are stored in the trader entity's WatchedAttributes and are
    /// reapplied on top of a copy of the base trade definition on Initialize
    /// and OnEntityLoaded.
    /// </summary>
    public class EntityEvolvingTrader : EntityTrader
    {
        /// <summary>Key for storing serialized patches in trader entity attributes.</summary>
        private const string PatchAttrKey = "evolving_tradePatches";

        /// <summary>
        /// Copy of the base TradeProperties present when the entity is set up.
        /// Stored patches are applied on top of it.
        /// </summary>
        private TradeProperties? baseTradeProps;

        /// <summary>
        /// Server only: captures the base trade definition right after the base class has set it
        /// up, then replays the stored patches so a reloaded trader gets its earlier changes back.
        /// The client never sets baseTradeProps, so ApplyStoredPatches does nothing there.
        /// </summary>
        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            if (api.Side == EnumAppSide.Server && TradeProps != null)
            {
                baseTradeProps = DeepCopyTradeProps(TradeProps);
                ApplyStoredPatches();
            }
        }

        public override void OnEntityLoaded()
        {
            base.OnEntityLoaded();

            // The null check stops a trader that already ran Initialize from copying TradeProps
            // again. By then TradeProps already contains the patches, and using it as the base
            // would apply every patch twice on the next rebuild.
            if (this.Api.Side == EnumAppSide.Server && TradeProps != null && baseTradeProps == null)
            {
                baseTradeProps = DeepCopyTradeProps(TradeProps);
                ApplyStoredPatches();
            }
        }

        protected override int Dialog_DialogTriggers(EntityAgent triggeringEntity, string value, JsonObject data)
        {
            int handled = base.Dialog_DialogTriggers(triggeringEntity, value, data);
            // The early return happens only when the base handled "opentrade". In that case the XP
            // step and the switch below are skipped.
            if (handled != -1 && value == "opentrade") return handled;

            // A training source of type "dialogue" whose trigger is this value awards its XP.
            if (World.Side == EnumAppSide.Server && triggeringEntity is EntityPlayer player
                && Api.World.PlayerByUid(player.PlayerUID) is IServerPlayer serverPlayer)
            {
                // This step runs for every trigger value, including the ones handled in the
                // switch. A dialogue XP source keyed to "questStart", for example, awards XP on
                // top of starting the quest.
                var trainingSystem = Api.ModLoader.GetModSystem<TrainingSystem>(true);
                var xpSource = trainingSystem?.GetDialogueXpSource(value);
                if (xpSource != null) trainingSystem!.AwardXP(serverPlayer, xpSource.Training, xpSource.Xp);
            }

            // Every handler returns -1, and so does any unknown value. A result from the base
            // handler is therefore passed on only for "opentrade".
            switch (value)
            {
                case "addSellingItem":   return HandleAddItem(data, "addSelling");
                case "addBuyingItem":    return HandleAddItem(data, "addBuying");
                case "removeSellingItem": return HandleRemoveItem(data, "removeSelling");
                case "removeBuyingItem":  return HandleRemoveItem(data, "removeBuying");
                case "setMoney":          return HandleSetMoney(data);
                case "incrementVariable": return HandleAdjustVariable(triggeringEntity, data, increment: true);
                case "decrementVariable": return HandleAdjustVariable(triggeringEntity, data, increment: false);
                case "awardTrainingXP":   return HandleAwardTrainingXP(triggeringEntity, data);
                case "questStart":        return Quests.QuestDialogTriggers.HandleQuestStart(this, triggeringEntity, data);
                case "questDeliver":      return Quests.QuestDialogTriggers.HandleQuestDeliver(this, triggeringEntity, data);
                default:                 return -1;
            }
        }

        /// <summary>Public wrapper for the `protected override int
        /// Dialog_DialogTriggers`; lets shared quest-trigger helpers
        /// (which live in the standalone `QuestDialogTriggers` file)
        /// invoke the trader's trigger handling without exposing the
        /// protected method itself.</summary>
        public int InvokeDialogTrigger(EntityAgent triggeringEntity, string value, JsonObject data)
            => Dialog_DialogTriggers(triggeringEntity, value, data);

        /// <summary>
        /// The whole trigger data is read as the item stack, so code, type, stack size and
        /// attributes sit at the top level next to the optional "price" and "stock" NatFloats. A
        /// missing price or stock falls back to the defaults in CreateTradeItem.
        /// </summary>
        private int HandleAddItem(JsonObject data, string op)
        {
            if (World.Side != EnumAppSide.Server) return -1;

            var patch = new TradePatch
            {
                Op = op,
                ItemData = data.AsObject<JsonItemStack>(),
                Price = data["price"]?.AsObject<NatFloat>(),
                Stock = data["stock"]?.AsObject<NatFloat>()
            };

            var patches = GetStoredPatches();
            // The duplicate check matches on op and code only, ignoring case, unless a later remove
            // of that code followed, so repeating an add trigger with a different price or stock is
            // dropped rather than updating the entry.
            if (TradePatch.HasDuplicate(patches, patch))
            {
                Api.Logger.Debug("[EvolvingTrader] Duplicate patch skipped: {0} {1}", op, patch.ItemData?.Code);
                return -1;
            }

            // The order matters. The patch must be stored and TradeProps rebuilt before
            // PlaceInEmptySlot runs, because that method looks the new entry up in TradeProps.
            patches.Add(patch);
            StorePatches(patches);
            ApplyStoredPatches();

            // Place the matching TradeItem into an empty slot directly so
            // dialog-driven inserts are immediate.
            PlaceInEmptySlot(op, patch);

            Api.Logger.Notification("[EvolvingTrader] {0}: {1}", op, patch.ItemData?.Code);
            return -1;
        }

        /// <summary>
        /// Re-serialize the live <see cref="InventoryTrader.BuyingSlots"/> /
        /// <see cref="InventoryTrader.SellingSlots"/> back into the entity's
        /// <c>traderInventory</c> WatchedAttribute so a subsequent save
        /// captures the current ware state.
        /// Called after a successful slot placement in <see cref="PlaceInEmptySlot"/>.
        /// </summary>
        private void PersistTradeStore()
        {
            // With no attribute yet, a new tree is created and attached; otherwise the existing
            // tree is overwritten in place. If the attribute exists but is not a tree, nothing is
            // written, though all attributes are still marked dirty.
            if (!WatchedAttributes.HasAttribute("traderInventory"))
            {
                var tree = new TreeAttribute();
                Inventory.ToTreeAttributes(tree);
                WatchedAttributes["traderInventory"] = tree;
            }
            else if (WatchedAttributes["traderInventory"] is ITreeAttribute existing)
            {
                Inventory.ToTreeAttributes(existing);
            }
            WatchedAttributes.MarkAllDirty();
        }

        /// <summary>
        /// Place a newly-added trade item into the first slot that has no
        /// itemstack or whose stock is zero. No-op when no such slot is
        /// available.
        /// </summary>
        private void PlaceInEmptySlot(string op, TradePatch patch)
        {
            if (Inventory == null || patch.ItemData == null) return;
            // Only the two add ops map to a slot set and a trade list. Any other op leaves both
            // null and returns at the next check.
            var slots = op == "addSelling" ? Inventory.SellingSlots : op == "addBuying" ? Inventory.BuyingSlots : null;
            var tradeList = op == "addSelling" ? TradeProps?.Selling.List : op == "addBuying" ? TradeProps?.Buying.List : null;
            if (slots == null || tradeList == null) return;

            string? codeStr = patch.ItemData.Code?.ToString();
            // LastOrDefault picks the newest matching entry, because ApplyPatches appends adds
            // after the base list and after earlier adds of the same code.
            var entry = tradeList.LastOrDefault(it => it.Code?.ToString()?.Equals(codeStr, StringComparison.OrdinalIgnoreCase) == true);
            if (entry == null) return;
            // An entry that fails to resolve in this world is never placed; it stays only in
            // TradeProps.
            if (!entry.Resolve(World, "evolvingtrader add-slot")) return;

            // If any slot already lists this item with positive stock, don't
            // place a second listing.
            foreach (var s in slots)
            {
                if (s?.Itemstack?.Collectible?.Code is { } stackCode
                    && stackCode.ToString().Equals(codeStr, StringComparison.OrdinalIgnoreCase)
                    && s.TradeItem != null
                    && s.TradeItem.Stock > 0)
                {
                    return;
                }
            }

            foreach (var slot in slots)
            {
                if (slot == null) continue;
                bool emptyByItemstack = slot.Itemstack == null;
                // A slot whose trade item has stock 0 counts as free, so a sold-out ware can be
                // overwritten by the new one.
                bool emptyByDecay = slot.TradeItem != null && slot.TradeItem.Stock == 0;
                if (!emptyByItemstack && !emptyByDecay) continue;

                // Resolving builds the live trade item. If its stock comes out at 0 or below, no
                // slot is changed and the method returns without logging.
                var resolved = entry.Resolve(World);
                if (resolved.Stock <= 0) return;
                slot.SetTradeItem(resolved);
                slot.MarkDirty();
                PersistTradeStore();
                return;
            }

            // No empty slot found; the new TradeProps entry stays in place.
            Api.Logger.Notification(
                "[EvolvingTrader] {0} list grew but no empty slot for {1}; waiting for natural refresh",
                op, codeStr);
        }

        /// <summary>
        /// Removal patches are never checked for duplicates; each one is appended. Type is fixed to
        /// Item because ApplyPatches matches removals on the code alone.
        /// </summary>
        private int HandleRemoveItem(JsonObject data, string op)
        {
            if (World.Side != EnumAppSide.Server) return -1;

            string? code = data["code"]?.AsString();
            if (string.IsNullOrEmpty(code)) return -1;

            var patch = new TradePatch
            {
                Op = op,
                ItemData = new JsonItemStack { Code = new AssetLocation(code), Type = EnumItemClass.Item }
            };
            var patches = GetStoredPatches();
            patches.Add(patch);
            StorePatches(patches);
            ApplyStoredPatches();

            // Rebuilding TradeProps does not touch the live slots, so the base trader is asked to
            // refresh its buying and selling inventory.
            RefreshBuyingSellingInventory(1.1f);

            Api.Logger.Notification("[EvolvingTrader] {0}: {1}", op, code);
            return -1;
        }

        /// <summary>
        /// The whole trigger data is read as the NatFloat, so avg and var sit at the top level.
        /// Only one setMoney patch is kept, and it moves to the end of the patch list.
        /// </summary>
        private int HandleSetMoney(JsonObject data)
        {
            if (World.Side != EnumAppSide.Server) return -1;

            var money = data.AsObject<NatFloat>();
            if (money == null) return -1;

            var patch = new TradePatch { Op = "setMoney", Money = money };
            var patches = GetStoredPatches();

            // Replace any existing money patch rather than accumulating them
            patches.RemoveAll(p => p.Op == "setMoney");
            patches.Add(patch);

            StorePatches(patches);
            ApplyStoredPatches();

            Api.Logger.Notification("[EvolvingTrader] setMoney: avg={0}, var={1}", money.avg, money.var);
            return -1;
        }

        /// <summary>
        /// Needs a server player, a non-empty training code and XP above 0. For example, an xp of 0
        /// or a missing xp key gives 0 and awards nothing.
        /// </summary>
        private int HandleAwardTrainingXP(EntityAgent triggeringEntity, JsonObject data)
        {
            if (World.Side != EnumAppSide.Server) return -1;
            if (triggeringEntity is not EntityPlayer player) return -1;
            if (Api.World.PlayerByUid(player.PlayerUID) is not IServerPlayer serverPlayer) return -1;

            string? training = data["training"]?.AsString();
            float xp = data["xp"]?.AsFloat(0) ?? 0;
            if (string.IsNullOrEmpty(training) || xp <= 0) return -1;

            var training_sys = Api.ModLoader.GetModSystem<TrainingSystem>(true);
            training_sys?.AwardXP(serverPlayer, training, xp);
            return -1;
        }

        /// <summary>
        /// Unlike the trade handlers, this one has no server check, so it runs on whichever side
        /// fires the trigger. Player scope targets the triggering entity; every other scope,
        /// unknown strings included, targets this trader.
        /// </summary>
        private int HandleAdjustVariable(EntityAgent triggeringEntity, JsonObject data, bool increment)
        {
            string scope = data["scope"]?.AsString("entity") ?? "entity";
            string? name = data["name"]?.AsString();
            if (string.IsNullOrEmpty(name)) return -1;

            int amount = data["amount"]?.AsInt(1) ?? 1;

            var varScope = ScopeFromString(scope);
            var target = varScope == EnumActivityVariableScope.Player ? triggeringEntity : (Entity)this;

            var varSys = Api.ModLoader.GetModSystem<VariablesModSystem>(true);
            if (varSys == null) return -1;

            string current = varSys.GetVariable(varScope, name, target);
            // A missing or non-numeric current value counts as 0. Decrement clamps at 0: a value
            // of 2 with an amount of 5 gives max(0, -3) = 0. Increment has no clamp.
            int value = int.TryParse(current, out var parsed) ? parsed : 0;
            int newValue = increment ? value + amount : Math.Max(0, value - amount);

            varSys.SetVariable(target, varScope, name, newValue.ToString());

            Api.Logger.Notification("[EvolvingTrader] {0}Variable: {1}.{2} = {3}",
                increment ? "increment" : "decrement", scope, name, newValue);

            // Threshold check — conditionally set another variable
            if (data["thresholdValue"].Exists && data["thresholdVariable"].Exists)
            {
                // This check runs after both increments and decrements, and it sets the flag every
                // time the new value is at or above the threshold; nothing here sets it back.
                // Example: thresholdValue 3, new value 3 and thresholdVariable "player.met" set
                // the player variable met to "true".
                int threshold = data["thresholdValue"].AsInt(0);
                string? thresholdVar = data["thresholdVariable"].AsString();

                if (newValue >= threshold && !string.IsNullOrEmpty(thresholdVar))
                {
                    // Parse "scope.name" format for the threshold variable
                    string[] parts = thresholdVar.Split('.', 2);
                    // Split keeps at most two parts, so "global.a.b" names the variable "a.b". A
                    // string with no dot sets nothing, and an unknown scope prefix falls back to
                    // entity scope.
                    if (parts.Length == 2)
                    {
                        var thScope = ScopeFromString(parts[0]);
                        var thTarget = thScope == EnumActivityVariableScope.Player ? triggeringEntity : (Entity)this;
                        varSys.SetVariable(thTarget, thScope, parts[1], "true");
                        Api.Logger.Notification("[EvolvingTrader] threshold reached: {0} -> true", thresholdVar);
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "Player" or an empty string map to Entity.
        /// </summary>
        private static EnumActivityVariableScope ScopeFromString(string scope)
        {
            return scope switch
            {
                "entity" => EnumActivityVariableScope.Entity,
                "player" => EnumActivityVariableScope.Player,
                "global" => EnumActivityVariableScope.Global,
                "group"  => EnumActivityVariableScope.Group,
                _        => EnumActivityVariableScope.Entity,
            };
        }

        private void ApplyStoredPatches()
        {
            // Does nothing until baseTradeProps exists, which happens only on the server after
            // Initialize or OnEntityLoaded.
            if (baseTradeProps == null) return;

            // Reset to base before applying patches
            TradeProps = DeepCopyTradeProps(baseTradeProps);

            // Replaying onto a fresh copy each time applies every patch once, in stored order. An
            // add followed by a remove of the same code leaves it gone; a remove followed by an
            // add leaves the added entry.
            var patches = GetStoredPatches();
            if (patches.Count > 0)
            {
                TradePatch.ApplyPatches(patches, TradeProps, World);
            }
        }

        private List<TradePatch> GetStoredPatches()
        {
            // A missing attribute reads as an empty string and, like malformed JSON, yields an
            // empty list.
            return TradePatch.Deserialize(WatchedAttributes.GetString(PatchAttrKey, ""));
        }

        private void StorePatches(List<TradePatch> patches)
        {
            WatchedAttributes.SetString(PatchAttrKey, TradePatch.Serialize(patches));
            // Flags only this key as changed, rather than the whole attribute tree.
            WatchedAttributes.MarkPathDirty(PatchAttrKey);
        }

        /// <summary>
        /// Money is copied into a new NatFloat, or set to avg 10, var 2 uniform when the source has
        /// none. The lists become new arrays, so appending to or filtering them leaves the base
        /// untouched. The TradeItem objects inside are still shared with the source.
        /// </summary>
        private static TradeProperties DeepCopyTradeProps(TradeProperties source)
        {
            return new TradeProperties
            {
                Money = source.Money != null
                    ? new NatFloat(source.Money.avg, source.Money.var, source.Money.dist)
                    : new NatFloat(10, 2, EnumDistribution.UNIFORM),
                Selling = new TradeList
                {
                    MaxItems = source.Selling.MaxItems,
                    List = source.Selling.List.ToArray()
                },
                Buying = new TradeList
                {
                    MaxItems = source.Buying.MaxItems,
                    List = source.Buying.List.ToArray()
                },
            };
        }
    }

    /// <summary>
    /// Serializable trade patch describing a change to be applied at runtime.
    /// Stored as JSON in trader entity WatchedAttributes.
    /// </summary>
    public class TradePatch
    {
        /// <summary>
        /// ApplyPatches acts on addSelling, addBuying, removeSelling, removeBuying and setMoney,
        /// and skips any other value.
        /// </summary>
        public string Op { get; set; } = "";
        public JsonItemStack? ItemData { get; set; }
        public NatFloat? Price { get; set; }
        public NatFloat? Stock { get; set; }
        public NatFloat? Money { get; set; }

        public static string Serialize(List<TradePatch> patches)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(patches);
        }

        /// <summary>
        /// Any deserialization error is swallowed and yields an empty list. The next StorePatches
        /// call then overwrites the stored JSON with only the patches added after it.
        /// </summary>
        public static List<TradePatch> Deserialize(string json)
        {
            if (string.IsNullOrEmpty(json)) return new List<TradePatch>();
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<TradePatch>>(json) ?? new List<TradePatch>();
            }
            catch { return new List<TradePatch>(); }
        }

        public static void ApplyPatches(List<TradePatch> patches, TradeProperties props, IWorldAccessor world)
        {
            // Patches change props in place, one after another in list order. Each list change
            // assigns a new array, and when there are several setMoney patches the last one wins.
            foreach (var patch in patches)
            {
                switch (patch.Op)
                {
                    case "addSelling":
                        if (patch.ItemData == null) continue;
                        var sellItem = CreateTradeItem(patch);
                        props.Selling.List = props.Selling.List.Append(sellItem).ToArray();
                        break;

                    case "addBuying":
                        if (patch.ItemData == null) continue;
                        var buyItem = CreateTradeItem(patch);
                        props.Buying.List = props.Buying.List.Append(buyItem).ToArray();
                        break;

                    case "removeSelling":
                        string? selCode = patch.ItemData?.Code?.ToString();
                        if (selCode != null)
                        {
                            // Removal drops every entry with that code, ignoring case, including
                            // base wares and all earlier adds.
                            props.Selling.List = props.Selling.List
                                .Where(i => !i.Code.ToString().Equals(selCode, StringComparison.OrdinalIgnoreCase))
                                .ToArray();
                        }
                        break;

                    case "removeBuying":
                        string? buyCode = patch.ItemData?.Code?.ToString();
                        if (buyCode != null)
                        {
                            props.Buying.List = props.Buying.List
                                .Where(i => !i.Code.ToString().Equals(buyCode, StringComparison.OrdinalIgnoreCase))
                                .ToArray();
                        }
                        break;

                    case "setMoney":
                        if (patch.Money != null)
                        {
                            props.Money = patch.Money;
                        }
                        break;
                }
            }
        }

        private static TradeItem CreateTradeItem(TradePatch patch)
        {
            var tradeItem = new TradeItem();
            tradeItem.Code = patch.ItemData!.Code;
            tradeItem.Type = patch.ItemData.Type;
            // A stack size of 0 or below becomes 1. Without a price the item costs avg 1 with var
            // 0; without a stock it uses avg 4 with var 1.
            tradeItem.StackSize = patch.ItemData.StackSize > 0 ? patch.ItemData.StackSize : 1;
            if (patch.ItemData.Attributes != null)
            {
                tradeItem.Attributes = patch.ItemData.Attributes;
            }
            tradeItem.Price = patch.Price ?? new NatFloat(1f, 0, EnumDistribution.UNIFORM);
            tradeItem.Stock = patch.Stock ?? new NatFloat(4f, 1, EnumDistribution.UNIFORM);
            return tradeItem;
        }

        /// <summary>
        /// Example: with patches [addSelling X, removeSelling X], a new addSelling X finds the
        /// remove last and is not a duplicate. With only [addSelling X] it is a duplicate. A patch
        /// whose item has no code is never a duplicate.
        /// </summary>
        public static bool HasDuplicate(List<TradePatch> patches, TradePatch newPatch)
        {
            if (newPatch.ItemData?.Code == null) return false;
            string? newCode = newPatch.ItemData.Code.ToString();
            // Turns addSelling into removeSelling and addBuying into removeBuying, so the search
            // also finds the matching remove.
            string removeOp = newPatch.Op.Replace("add", "remove");
            var last = patches.LastOrDefault(p =>
                (p.Op == newPatch.Op || p.Op == removeOp) &&
                (p.ItemData?.Code?.ToString()?.Equals(newCode, StringComparison.OrdinalIgnoreCase) ?? false));
            return last != null && last.Op == newPatch.Op;
        }
    }
}
