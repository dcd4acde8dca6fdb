/*
 * Lets a collectible that sits in a ground container be crushed in place by holding shift and
 * right-clicking, optionally with a configured tool. Initialize reads all tuning from the
 * behavior's JSON properties, and OnLoaded keeps the API for later lookups.
 * OnContainedInteractStart checks tool, tool tier, shift, land claim, surface material and
 * hardness, then resets the player's counters. OnContainedInteractStep then counts swing strikes
 * for sound and particles and, on the server, calls ProcessBatch whenever a further processTime
 * has elapsed. ProcessBatch turns input items into the crushed stack, wears the tool, and removes
 * the container once its inventory is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    public class BehaviorAdvancedGroundProcessable : CollectibleBehavior, IContainedInteractable
    {
        /// <summary>
        /// Durability taken from the held tool for each input item consumed.
        /// </summary>
        int toolDamage = 1;
        /// <summary>
        /// Highest CrushingProperties.HardnessTier this behavior will crush; an equal tier passes.
        /// </summary>
        int maxHardnessTier = 1;
        float processTime;
        /// <summary>
        /// Seconds into the hold before the first strike counts.
        /// </summary>
        const float SwingImpactDelay = 0.3f;

        /// <summary>
        /// When null, the tool checks are skipped, so any held item or an empty hand passes them.
        /// </summary>
        EnumTool? tool;
        /// <summary>
        /// When null, the surface check is off; otherwise the block directly below the container
        /// must have one of these materials.
        /// </summary>
        EnumBlockMaterial[] requiredSurfaceMaterials;

        string surfaceErrorLangCode;
        /// <summary>
        /// Upper bound on input items consumed per batch; zero or less means the whole stack.
        /// </summary>
        int maxProcessedAtOnce;
        /// <summary>
        /// Zero disables the crushingTier check on the held item.
        /// </summary>
        int minToolTier;
        AssetLocation processingSound;
        AssetLocation completionSound;
        string processingAnimationCode;
        string interactionHelpCode;
        string handbookProcessIntoTitle;
        string handbookCreatedByTitle;
        string tierErrorLangCode;

        ICoreAPI api;

        public BehaviorAdvancedGroundProcessable(CollectibleObject collObj) : base(collObj) { }

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);

            // Seconds of holding per batch, default 2; strike pacing is set separately by
            // secondsPerStrike.
            processTime = properties["processTime"].AsFloat(2);
            secondsPerStrike = properties["secondsPerStrike"].AsFloat(0.727f);
            tool = properties["tool"].AsObject<EnumTool?>(null);

            toolDamage = properties["toolDurabilityCost"].AsInt(1);
            maxHardnessTier = properties["maxHardnessTier"].AsInt(1);
            maxProcessedAtOnce = properties["maxProcessedAtOnce"].AsInt(4);

            minToolTier = properties["minToolTier"].AsInt(0);

            requiredSurfaceMaterials = properties["requiredSurfaceMaterials"].AsObject<EnumBlockMaterial[]>(null);

            surfaceErrorLangCode = properties["surfaceErrorLangCode"].AsString("itemore-needssolid-error");
            tierErrorLangCode = properties["tierErrorLangCode"].AsString("industrialstory:ingameerror-toohardtocrush");
            processingAnimationCode = properties["processingAnimationCode"].AsString(null);

            interactionHelpCode = properties["interactionHelpCode"].AsString("itemhelp-ore-smash");
            handbookProcessIntoTitle = properties["handbookProcessIntoTitle"].AsString("oresmasheddesc-title");
            handbookCreatedByTitle = properties["handbookCreatedByTitle"].AsString("handbook-createdby-smashing");

            string sound = properties["processingSound"].AsString(null);
            // An unprefixed sound path resolves in the domain of the collectible's own code.
            if (sound != null) processingSound = AssetLocation.Create(sound, collObj.Code.Domain);
            string csound = properties["completionSound"].AsString(null);
            if (csound != null) completionSound = AssetLocation.Create(csound, collObj.Code.Domain);
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            this.api = api;
        }

        /// <summary>
        /// Null when the slot is empty or the collectible returns no crushing properties.
        /// </summary>
        CrushingProperties GetCrushingProps(ItemSlot slot) => slot.Itemstack?.Collectible?.GetCrushingProperties(api.World, slot.Itemstack);

        bool CheckSurfaceMaterial(BlockEntityContainer be, IPlayer byPlayer)
        {
            if (requiredSurfaceMaterials == null) return true;

            // Reads the material of the block one position below the container.
            EnumBlockMaterial stonetype = be.Api.World.BlockAccessor.GetBlock(be.Pos.DownCopy()).BlockMaterial;
            if (requiredSurfaceMaterials.Contains(stonetype)) return true;

            (be.Api as ICoreClientAPI)?.TriggerIngameError(this, "needssolidsurface", Lang.Get(surfaceErrorLangCode));
            return false;
        }

        bool CheckTier(BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer)
        {
            CrushingProperties props = GetCrushingProps(slot);
            // Missing crushing properties fail silently, without an in-game error.
            if (props == null) return false;
            if (props.HardnessTier <= maxHardnessTier) return true;

            (be.Api as ICoreClientAPI)?.TriggerIngameError(this, "toohardtocrush", Lang.Get(tierErrorLangCode, props.HardnessTier));
            return false;
        }

        public bool OnContainedInteractStart(BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (tool.HasValue && byPlayer.InventoryManager.ActiveTool != tool) return false;

            if (minToolTier > 0)
            {
                // Reads crushingTier from the held item's collectible attributes; with no held
                // stack or no attributes the result is null, which is rejected like a tier that is
                // too low.
                int? toolTier = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.Collectible?.Attributes?["crushingTier"]?.AsInt(1);
                if (toolTier == null || toolTier < minToolTier)
                {
                    (be.Api as ICoreClientAPI)?.TriggerIngameError(this, "tooltooweak", Lang.Get("Too primitive to crush this"));
                    return false;
                }
            }

            // Shift must be held to start, and the step method checks it again on every tick, so
            // releasing shift ends the hold.
            if (!byPlayer.Entity.Controls.ShiftKey) return false;
            // Land claims must grant Use access at the selected position.
            if (!be.Api.World.Claims.TryAccess(byPlayer, blockSel.Position, EnumBlockAccessFlags.Use)) return false;

            if (!CheckSurfaceMaterial(be, byPlayer)) return false;
            if (!CheckTier(be, slot, byPlayer)) return false;

            if (GetCrushingProps(slot) != null)
            {
                // Counters restart at zero so that an earlier hold by the same player doesn't make
                // strikes or batches get skipped; returning true lets the step method run.
                processedCountByPlayer[byPlayer.PlayerUID] = 0;
                strikesDoneByPlayer[byPlayer.PlayerUID] = 0;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Progress state lives on the behavior, which is shared by every stack of this
        /// collectible, so it is kept per player UID and overlapping interactions stay independent.
        /// </summary>
        float secondsPerStrike;
        /// <summary>
        /// Batch count already processed for each player in the current hold.
        /// </summary>
        readonly Dictionary<string, int> processedCountByPlayer = new Dictionary<string, int>();
        /// <summary>
        /// Strikes already played for each player in the current hold.
        /// </summary>
        readonly Dictionary<string, int> strikesDoneByPlayer = new Dictionary<string, int>();

        public bool OnContainedInteractStep(float secondsUsed, BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (tool.HasValue && byPlayer.InventoryManager.ActiveTool != tool)
            {
                return false;
            }

            if (!byPlayer.Entity.Controls.ShiftKey)
            {
                return false;
            }

            if (blockSel == null)
            {
                return false;
            }

            if (slot.Empty)
            {
                return false;
            }

            if (requiredSurfaceMaterials != null)
            {
                // Repeats the surface check on each tick without showing an error, so the hold
                // ends if the block below changes.
                EnumBlockMaterial stonetype = be.Api.World.BlockAccessor.GetBlock(be.Pos.DownCopy()).BlockMaterial;
                if (!requiredSurfaceMaterials.Contains(stonetype)) return false;
            }
            string anim = processingAnimationCode ?? "smithingwide";

            // The animation is driven only on the client and is restarted whenever it has stopped,
            // so a long hold keeps swinging.
            if (byPlayer.Entity.World is IClientWorldAccessor)
            {
                var animManager = byPlayer.Entity.AnimManager as PlayerAnimationManager;
                if (animManager != null && !animManager.IsAnimationActiveOrRunning(anim))
                {
                    animManager.ResetAnimation(anim);
                    byPlayer.Entity.StartAnimation(anim);
                }
            }

            // Example with secondsPerStrike 0.727: 0.2 s gives 0 strikes, 0.3 s gives 1, and 1.1 s
            // gives 1 + (int)(0.8 / 0.727) = 2.
            int numStrikesPerformed = secondsUsed < SwingImpactDelay ? 0 : 1 + (int)((secondsUsed - SwingImpactDelay) / secondsPerStrike);
            // Sound and particles fire once per new strike; a player with no entry counts as zero
            // strikes done.
            if (numStrikesPerformed > strikesDoneByPlayer.GetValueOrDefault(byPlayer.PlayerUID))
            {
                strikesDoneByPlayer[byPlayer.PlayerUID] = numStrikesPerformed;

                be.Api.World.PlaySoundAt(processingSound, blockSel.Position, 0, byPlayer);

                if (be.Api.World.Side == EnumAppSide.Client)
                {
                    CrushingProperties props = GetCrushingProps(slot);
                    if (props?.CrushedStack?.ResolvedItemstack != null)
                    {
                        // Particles use the crushed output stack and are spawned only on the
                        // client.
                        be.Api.World.SpawnCubeParticles(blockSel.Position.ToVec3d().Add(blockSel.HitPosition), props.CrushedStack.ResolvedItemstack, 0.25f, 1, 0.5f, byPlayer, new Vec3f(0f, 1f, 0f));
                    }
                }
            }

            // Example with processTime 2: holding for 4.5 s gives 2, and a batch runs whenever
            // this moves past the stored value.
            int newProcessedCount = (int)(secondsUsed / processTime);

            if (be.Api.World.Side == EnumAppSide.Server && newProcessedCount > processedCountByPlayer.GetValueOrDefault(byPlayer.PlayerUID))
            {
                // Only the server changes items. ProcessBatch runs at most once per step call, and
                // the counter is then set to the new count even if it jumped by more than one.
                ProcessBatch(be, slot, byPlayer, blockSel);
                processedCountByPlayer[byPlayer.PlayerUID] = newProcessedCount;
            }

            // When a tool is required and the hotbar slot has become empty, for example because
            // the tool broke, the hold ends.
            ItemSlot activeSlot = tool.HasValue ? byPlayer.InventoryManager.ActiveHotbarSlot : null;
            if (activeSlot != null && activeSlot.Empty) return false;

            // The hold continues only while the container slot still holds input.
            return !slot.Empty;
        }

        void ProcessBatch(BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (slot.Empty) return;

            CrushingProperties props = GetCrushingProps(slot);
            if (props?.CrushedStack?.ResolvedItemstack == null)
            {
                return;
            }

            ItemSlot activeSlot = tool.HasValue ? byPlayer.InventoryManager.ActiveHotbarSlot : null;

            // Example: with maxProcessedAtOnce 4, a stack of 10 gives 4 and a stack of 3 gives 3;
            // a limit of 0 uses the whole stack.
            int batchLimit = Math.Min(slot.StackSize, maxProcessedAtOnce > 0 ? maxProcessedAtOnce : slot.StackSize);

            for (int i = 0; i < batchLimit; i++)
            {
                // Stops early if the required tool's slot empties during the batch.
                if (activeSlot != null && activeSlot.Empty) break;

                ItemStack stack = props.CrushedStack.ResolvedItemstack.Clone();
                // Quantity is rolled for each input item, truncated to an integer with a minimum
                // of 1; a roll of 2.7 gives 2.
                stack.StackSize = (int)Math.Max(1f, props.Quantity.nextFloat(1f, be.Api.World.Rand));
                
                // A positive silverGrade on the input is copied onto each output stack.
                var silverGrade = slot.Itemstack?.Attributes?.GetDouble("silverGrade", 0.0) ?? 0.0;
                if (silverGrade > 0.0) stack.Attributes.SetDouble("silverGrade", silverGrade);

                be.Api.World.SpawnItemEntity(stack, blockSel.Position.ToVec3d().Add(0.5, 0.15, 0.5));
                // Each output is written to the audit log and announced through the
                // onitemcollected event with the player's entity id.
                be.Api.World.Logger.Audit("{0} Took {1}x{2} from {3} at {4}.", byPlayer.PlayerName, stack.StackSize, stack.Collectible.Code, collObj.Code, blockSel.Position);

                TreeAttribute tree = new TreeAttribute();
                tree["itemstack"] = new ItemstackAttribute(stack.Clone());
                tree["byentityid"] = new LongAttribute(byPlayer.Entity.EntityId);
                be.Api.World.Api.Event.PushEvent("onitemcollected", tree);

                if (activeSlot != null)
                {
                    activeSlot.Itemstack?.Collectible.DamageItem(be.Api.World, byPlayer.Entity, activeSlot, toolDamage, true);
                }

                // One input item is consumed per output stack; a slot that becomes empty ends the
                // batch.
                slot.Itemstack.StackSize -= 1;
                if (slot.Itemstack.StackSize <= 0)
                {
                    slot.Itemstack = null;
                    break;
                }
            }

            // Marks the container changed so that the smaller stack is synced.
            be.MarkDirty(true);

            bool empty = true;
            foreach (var current in be.Inventory)
            {
                if (!current.Empty)
                {
                    empty = false;
                    break;
                }
            }

            // Once every slot is empty, the container block is replaced with air, which is block
            // id 0.
            if (empty)
            {
                be.Api.World.BlockAccessor.SetBlock(0, blockSel.Position);
            }

            // Falls back to the processing sound when no completion sound is configured.
            be.Api.World.PlaySoundAt(completionSound ?? processingSound, blockSel.Position, 0, byPlayer);
        }

        public void OnContainedInteractStop(float secondsUsed, BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        {
            string anim = processingAnimationCode ?? "smithingwide";
            // Stop and cancel both end the animation that the step method started, using the same
            // code fallback.
            byPlayer.Entity.StopAnimation(anim);
        }

        public bool OnContainedInteractCancel(float secondsUsed, BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason)
        {
            string anim = processingAnimationCode ?? "smithingwide";
            byPlayer.Entity.StopAnimation(anim);
            return true;
        }

        public WorldInteraction[] GetContainedInteractionHelp(BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        {
            CrushingProperties props = GetCrushingProps(slot);
            // No hint is shown for items that can't be crushed or are harder than maxHardnessTier,
            // and the same surface rule as the step method applies.
            if (props == null || props.HardnessTier > maxHardnessTier) return [];

            if (requiredSurfaceMaterials != null)
            {
                EnumBlockMaterial stonetype = be.Api.World.BlockAccessor.GetBlock(be.Pos.DownCopy()).BlockMaterial;
                if (!requiredSurfaceMaterials.Contains(stonetype)) return [];
            }

            bool claimAllowed = true;
            // The claim test only runs on the client for a player in survival mode; in every other
            // case the hint is shown.
            if (be.Api.World.Claims != null && be.Api.World is IClientWorldAccessor clientWorld && clientWorld.Player?.WorldData.CurrentGameMode == EnumGameMode.Survival)
            {
                EnumWorldAccessResponse resp = clientWorld.Claims.TestAccess(clientWorld.Player, blockSel.Position, EnumBlockAccessFlags.Use);
                if (resp != EnumWorldAccessResponse.Granted) claimAllowed = false;
            }

            if (claimAllowed)
            {
                return
                [
                    new WorldInteraction
                    {
                        ActionLangCode = interactionHelpCode,
                        MouseButton = EnumMouseButton.Right,
                        HotKeyCode = "shift",
                        Itemstacks = !tool.HasValue ? null : ObjectCacheUtil.GetToolStacks(be.Api, tool.Value)
                    }
                ];
            }

            return [];
        }
    }
}
