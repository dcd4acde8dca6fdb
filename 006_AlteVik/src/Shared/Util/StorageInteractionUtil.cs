/*
 * Builds cached hover-help interactions and handles right-click add and take on storage blocks.
 * The GetOrCreate methods cache arrays per API through ObjectCacheUtil. Their keys combine the
 * owner's asset domain, the caller's cacheKey and a variant suffix, so each factory runs once per
 * key. The Create methods build right-click WorldInteraction entries whose language codes are
 * resolved through ModAssetDomain. HandleAddTake and HandleSimpleAddTake pick add or take from the
 * active slot and modifiers. The server performs the action through the caller's delegates, while
 * the client only checks canAccept to show an error. The liquid helpers decide modifiers and
 * transfer amounts.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Shared.Util
{
    public static class StorageInteractionUtil
    {
        /// <summary>
        /// Take quantity used by HandleAddTake when the caller supplies no stack-quantity getter.
        /// </summary>
        public const int DefaultTakeStackQuantity = 64;
        /// <summary>
        /// Serves both as the in-game error code and, prefixed by the owner's domain, as the
        /// language key for the message.
        /// </summary>
        public const string InvalidErrorCode = "ingameerror-invalid";
        public const string AddOneLangKey = "blockhelp-addone";
        public const string AddAllLangKey = "blockhelp-addall";
        public const string AddTakeLangKey = "blockhelp-addtake";
        public const string AddRemoveLiquidLangKey = "blockhelp-addremove-liquid";
        public const string OpenCloseLangKey = "blockhelp-openclose";
        public const string PutSingleLiquidLangKey = "blockhelp-putsingle-liquid";
        public const string TakeOneLangKey = "blockhelp-takeone";
        public const string TakeSingleLiquidLangKey = "blockhelp-takesingle-liquid";
        public const string TakeAllLangKey = "blockhelp-takeall";

        /// <summary>
        /// The flags value is part of the key, so one cacheKey can hold separate arrays for
        /// different flag combinations. Preview stacks are only read on the first creation; later
        /// calls with the same key return the cached array unchanged.
        /// </summary>
        public static WorldInteraction[] GetOrCreateAddTakeInteractions(
            ICoreAPI api,
            CollectibleObject owner,
            string cacheKey,
            ItemStack[] addPreviewStacks = null,
            StorageInteractionHelpKinds kinds = StorageInteractionHelpKinds.AddAndTake)
        {
            string domain = ModAssetDomain.GetDomain(owner);
            return ObjectCacheUtil.GetOrCreate(
                api,
                domain + "-" + cacheKey + "-generic-storage-interactions-" + (int)kinds,
                () => CreateAddTakeInteractions(owner, addPreviewStacks, kinds));
        }

        public static WorldInteraction[] GetOrCreateSimpleAddTakeInteraction(
            ICoreAPI api,
            CollectibleObject owner,
            string cacheKey,
            ItemStack[] previewStacks = null)
        {
            string domain = ModAssetDomain.GetDomain(owner);
            return ObjectCacheUtil.GetOrCreate(
                api,
                domain + "-" + cacheKey + "-generic-addtake-interaction",
                () => new[] { CreateInteraction(owner, AddTakeLangKey, previewStacks) });
        }

        public static WorldInteraction[] GetOrCreateOpenCloseInteraction(
            ICoreAPI api,
            CollectibleObject owner,
            string cacheKey)
        {
            string domain = ModAssetDomain.GetDomain(owner);
            return ObjectCacheUtil.GetOrCreate(
                api,
                domain + "-" + cacheKey + "-generic-openclose-interaction",
                () => new[] { CreateInteraction(owner, OpenCloseLangKey) });
        }

        public static WorldInteraction[] GetOrCreateLiquidAddRemoveInteractions(
            ICoreAPI api,
            CollectibleObject owner,
            string cacheKey,
            ItemStack[] previewStacks = null)
        {
            string domain = ModAssetDomain.GetDomain(owner);
            return ObjectCacheUtil.GetOrCreate(
                api,
                domain + "-" + cacheKey + "-generic-liquid-interactions",
                () => CreateLiquidAddRemoveInteractions(owner, previewStacks ?? GetOrCreateLiquidContainerPreviewStacks(api, owner, cacheKey)));
        }

        public static ItemStack[] GetOrCreateLiquidContainerPreviewStacks(
            ICoreAPI api,
            CollectibleObject owner,
            string cacheKey)
        {
            string domain = ModAssetDomain.GetDomain(owner);
            return ObjectCacheUtil.GetOrCreate(
                api,
                domain + "-" + cacheKey + "-liquid-container-preview-stacks",
                () => CreateLiquidContainerPreviewStacks(api));
        }

        /// <summary>
        /// Returns an empty array off the client, since handbook stacks need the client API.
        /// Otherwise it scans every collectible and keeps handbook stacks of liquid sources, liquid
        /// sinks and watering cans. The scan grows with the number of collectibles, which is why
        /// the GetOrCreate wrapper caches it.
        /// </summary>
        public static ItemStack[] CreateLiquidContainerPreviewStacks(ICoreAPI api)
        {
            if (api is not ICoreClientAPI capi)
            {
                return Array.Empty<ItemStack>();
            }

            var stacks = new List<ItemStack>();
            foreach (CollectibleObject collectible in api.World.Collectibles)
            {
                if (collectible is not ILiquidSource &&
                    collectible is not ILiquidSink &&
                    collectible is not BlockWateringCan)
                {
                    continue;
                }

                List<ItemStack> handbookStacks = collectible.GetHandBookStacks(capi);
                if (handbookStacks != null)
                {
                    stacks.AddRange(handbookStacks);
                }
            }

            return stacks.ToArray();
        }

        /// <summary>
        /// Entries appear in a fixed order for whichever flags are set: add one (shift), add all
        /// (shift+ctrl), take one (no key) and take all (ctrl).
        /// </summary>
        public static WorldInteraction[] CreateAddTakeInteractions(
            CollectibleObject owner,
            ItemStack[] addPreviewStacks = null,
            StorageInteractionHelpKinds kinds = StorageInteractionHelpKinds.AddAndTake)
        {
            var interactions = new List<WorldInteraction>();

            if (kinds.HasFlag(StorageInteractionHelpKinds.AddOne))
            {
                interactions.Add(CreateInteraction(owner, AddOneLangKey, addPreviewStacks, "shift"));
            }

            if (kinds.HasFlag(StorageInteractionHelpKinds.AddAll))
            {
                interactions.Add(CreateInteraction(owner, AddAllLangKey, addPreviewStacks, null, new[] { "shift", "ctrl" }));
            }

            if (kinds.HasFlag(StorageInteractionHelpKinds.TakeOne))
            {
                interactions.Add(CreateInteraction(owner, TakeOneLangKey));
            }

            if (kinds.HasFlag(StorageInteractionHelpKinds.TakeAll))
            {
                interactions.Add(CreateInteraction(owner, TakeAllLangKey, null, "ctrl"));
            }

            return interactions.ToArray();
        }

        /// <summary>
        /// Always three entries: plain add or remove, put single with ctrl and take single with
        /// shift. All three share the same preview stacks.
        /// </summary>
        public static WorldInteraction[] CreateLiquidAddRemoveInteractions(CollectibleObject owner, ItemStack[] previewStacks = null)
        {
            return new[]
            {
                CreateInteraction(owner, AddRemoveLiquidLangKey, previewStacks),
                CreateInteraction(owner, PutSingleLiquidLangKey, previewStacks, "ctrl"),
                CreateInteraction(owner, TakeSingleLiquidLangKey, previewStacks, "shift")
            };
        }

        /// <summary>
        /// Optional fields are set only when given. A blank hotkey is left unset, and single and
        /// multiple hotkeys may both end up set.
        /// </summary>
        public static WorldInteraction CreateInteraction(
            CollectibleObject owner,
            string langKey,
            ItemStack[] itemStacks = null,
            string hotKeyCode = null,
            string[] hotKeyCodes = null)
        {
            var interaction = new WorldInteraction
            {
                ActionLangCode = ModAssetDomain.GetLangCode(owner, langKey),
                MouseButton = EnumMouseButton.Right
            };

            if (itemStacks != null)
            {
                interaction.Itemstacks = itemStacks;
            }

            if (!string.IsNullOrWhiteSpace(hotKeyCode))
            {
                interaction.HotKeyCode = hotKeyCode;
            }

            if (hotKeyCodes != null && hotKeyCodes.Length > 0)
            {
                interaction.HotKeyCodes = hotKeyCodes;
            }

            return interaction;
        }

        /// <summary>
        /// Adding requires a non-empty active slot and the put modifier held.
        /// </summary>
        public static bool WantsAdd(IPlayer player, ItemSlot activeSlot)
        {
            return activeSlot != null && !activeSlot.Empty && InteractionControls.IsPutModifier(player);
        }

        /// <summary>
        /// Without the stack modifier this puts 1; with it, the whole stack in the slot.
        /// </summary>
        public static int GetPutQuantity(IPlayer player, ItemSlot activeSlot)
        {
            if (!InteractionControls.IsStackModifier(player))
            {
                return 1;
            }

            return activeSlot.StackSize;
        }

        public static int GetTakeQuantity(IPlayer player, int stackQuantity)
        {
            if (!InteractionControls.IsStackModifier(player))
            {
                return 1;
            }

            return stackQuantity;
        }

        /// <summary>
        /// Take-all requires both the put and stack modifiers at once.
        /// </summary>
        public static bool IsTakeAllModifier(IPlayer player)
        {
            return InteractionControls.IsPutModifier(player) && InteractionControls.IsStackModifier(player);
        }

        public static bool IsLiquidPutSingleModifier(IPlayer player)
        {
            return player?.Entity?.Controls.CtrlKey == true;
        }

        public static bool IsLiquidTakeSingleModifier(IPlayer player)
        {
            return player?.Entity?.Controls.ShiftKey == true;
        }

        /// <summary>
        /// Available litres are stack size divided by ItemsPerLitre, capped by the sink's transfer
        /// size for a single take or its capacity otherwise. For example, 500 items at 100 per
        /// litre gives 5 L; a 1 L transfer size gives 1, and a 50 L capacity gives min(5, 50) = 5.
        /// </summary>
        public static float GetLiquidTakeLitres(ILiquidSink liquidSink, ItemStack sinkStack, ItemStack sourceLiquidStack, bool singleTake)
        {
            WaterTightContainableProps sourceProps = BlockLiquidContainerBase.GetContainableProps(sourceLiquidStack);
            if (sourceProps == null || sourceProps.ItemsPerLitre <= 0f)
            {
                return 0f;
            }

            float availableLitres = sourceLiquidStack.StackSize / sourceProps.ItemsPerLitre;
            if (availableLitres <= 0f)
            {
                return 0f;
            }

            float targetLitres = singleTake ? liquidSink.TransferSizeLitres : liquidSink.CapacityLitres;
            return Math.Min(availableLitres, Math.Max(0f, targetLitres));
        }

        /// <summary>
        /// Returns true in every case, so the interaction counts as handled on both sides. On the
        /// client, add is only checked with canAccept to show an error, and take does nothing.
        /// </summary>
        public static bool HandleAddTake(
            ICoreAPI api,
            Block owner,
            IPlayer player,
            ItemSlot activeSlot,
            Func<ItemStack, bool> canAccept,
            Action<ItemSlot, int> put,
            Action<int> take,
            Func<int> getTakeStackQuantity = null)
        {
            if (WantsAdd(player, activeSlot))
            {
                ItemSlot snapshotSlot = activeSlot;
                if (api != null && api.Side == EnumAppSide.Server)
                {
                    put(snapshotSlot, GetPutQuantity(player, snapshotSlot));
                }
                else if (!canAccept(snapshotSlot.Itemstack))
                {
                    TriggerInvalid(api, owner);
                }

                return true;
            }

            if (api != null && api.Side == EnumAppSide.Server)
            {
                // A missing getter gives 64, and results below 1 are raised to 1. Without the
                // stack modifier, GetTakeQuantity still returns 1.
                int stackQuantity = Math.Max(1, getTakeStackQuantity?.Invoke() ?? DefaultTakeStackQuantity);
                take(GetTakeQuantity(player, stackQuantity));
            }

            return true;
        }

        /// <summary>
        /// Any non-empty slot means add, whatever modifiers are held. Neither delegate receives a
        /// quantity.
        /// </summary>
        public static bool HandleSimpleAddTake(
            ICoreAPI api,
            Block owner,
            IPlayer player,
            ItemSlot activeSlot,
            Func<ItemStack, bool> canAccept,
            Action<ItemSlot> put,
            Action take)
        {
            if (activeSlot != null && !activeSlot.Empty)
            {
                ItemSlot snapshotSlot = activeSlot;
                if (api != null && api.Side == EnumAppSide.Server)
                {
                    put(snapshotSlot);
                }
                else if (!canAccept(snapshotSlot.Itemstack))
                {
                    TriggerInvalid(api, owner);
                }

                return true;
            }

            if (api != null && api.Side == EnumAppSide.Server)
            {
                take();
            }

            return true;
        }

        /// <summary>
        /// Has no effect off the client. The sender defaults to the owner, and the message uses the
        /// owner's domain-prefixed language key.
        /// </summary>
        public static void TriggerInvalid(ICoreAPI api, CollectibleObject owner, object sender = null)
        {
            if (api is not ICoreClientAPI capi)
            {
                return;
            }

            capi.TriggerIngameError(
                sender ?? owner,
                InvalidErrorCode,
                Lang.Get(ModAssetDomain.GetLangCode(owner, InvalidErrorCode)));
        }
    }
}
