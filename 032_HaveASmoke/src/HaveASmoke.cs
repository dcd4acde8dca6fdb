/*
 * Registers an item class that is lit by holding use on a heat-source block or while a lit torch
 * is in the left hand, and is then smoked in repeated held draws. For an unlit item,
 * OnHeldInteractStart and OnHeldInteractStep handle lighting: after LightSeconds the server
 * replaces one unlit item with a full-durability lit item. For a lit item, temporary stack flags
 * track each draw. A draw completes in Step or Stop once the hold passes the effect time, and it
 * then sets a cooldown on the entity, raises its temporal stability and spends one durability.
 * Client-side smoke and ember particles start at the held item and move toward the mouth as a draw
 * progresses.
 */
using System.Text;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace HaveASmoke
{
    public class HaveASmokeModSystem : ModSystem
    {
        /// <summary>
        /// Asset domain that LightSmokeable uses to look up the lit counterpart of an unlit item.
        /// </summary>
        public const string ModId = "haveasmoke";

        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            // Item assets must name this class string to get the smoking behaviour.
            api.RegisterItemClass("ItemSmokeable", typeof(ItemSmokeable));
        }
    }

    public partial class ItemSmokeable : Item
    {
        /// <summary>
        /// Entity watched attribute holding the world time in milliseconds before which
        /// ApplyDrawEffect adds no more stability. It is separate from the draw cooldown and is
        /// always set 3000 ms ahead.
        /// </summary>
        private const string StabilityCooldownKey = "haveasmoke:nextDrawEffectMs";
        /// <summary>
        /// Stored on the entity rather than the stack, so the draw cooldown applies to any lit item
        /// the entity holds.
        /// </summary>
        private const string DrawCooldownKey = "haveasmoke:nextDrawAllowedMs";
        /// <summary>
        /// Stack TempAttributes flag that is true once the current hold's draw has been applied or
        /// refused. Reads default it to true when it is absent, so an unarmed stack never applies a
        /// draw.
        /// </summary>
        private const string DrawAppliedKey = "haveasmoke:drawApplied";
        /// <summary>
        /// Set after a completed draw so that keeping the button held cannot start another draw;
        /// only a fresh press clears it.
        /// </summary>
        private const string DrawNeedsNewClickKey = "haveasmoke:drawNeedsNewClick";
        /// <summary>
        /// Defaults that item attributes can override: a draw holds up to 1.05 s, its effect lands
        /// at 0.72 s, and the next draw waits 3.55 s.
        /// </summary>
        private const float DefaultDrawTotalSeconds = 1.05f;
        private const float DefaultDrawEffectSeconds = 0.72f;
        private const float DefaultDrawCooldownSeconds = 3.55f;
        /// <summary>
        /// Hold time needed to light an unlit item.
        /// </summary>
        private const float LightSeconds = 1f;

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            if (slot?.Itemstack == null) return;
            if (!IsLit(slot.Itemstack))
            {
                // The interaction is claimed only when lighting is possible; otherwise handling is
                // left unchanged so the default use still happens.
                if (CanLight(byEntity, blockSel))
                {
                    if (firstEvent && api.Side == EnumAppSide.Server)
                    {
                        api.World.PlaySoundAt(new AssetLocation("game:sounds/torch-ignite"), byEntity, null, false, 16, 1f);
                    }
                    handHandling = EnumHandHandling.PreventDefault;
                }
                return;
            }
            handHandling = EnumHandHandling.PreventDefault;
            // firstEvent marks a new press, so clearing the flag here lets a draw follow a hold
            // that ended in a completed draw.
            if (firstEvent)
            {
                slot.Itemstack.TempAttributes.SetBool(DrawNeedsNewClickKey, false);
            }
            // The button is still held from a completed draw, so the hold stays claimed but
            // nothing is armed.
            if (slot.Itemstack.TempAttributes.GetBool(DrawNeedsNewClickKey))
            {
                return;
            }
            if (IsDrawCoolingDown(slot.Itemstack, byEntity))
            {
                // No draw starts in the cooldown, whichever lit item is held.
                slot.Itemstack.TempAttributes.SetBool(DrawAppliedKey, true);
                return;
            }
            // Arming the flag lets Step or Stop apply the draw once the effect time is passed. On
            // the client, IsDrawCoolingDown is always false, so the client always arms.
            slot.Itemstack.TempAttributes.SetBool(DrawAppliedKey, false);
            if (firstEvent && api.Side == EnumAppSide.Server)
            {
                api.World.PlaySoundAt(DrawSound(slot.Itemstack), byEntity, null, false, 10, 0.65f);
            }
        }

        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (slot?.Itemstack == null) return false;
            if (!IsLit(slot.Itemstack))
            {
                if (!CanLight(byEntity, blockSel)) return false;
                if (api.Side == EnumAppSide.Client)
                {
                    SpawnIgniteParticles(slot, byEntity, secondsUsed);
                }
                // After one second the hold ends on both sides. Only the server swaps the item;
                // the client just stops spawning particles.
                if (secondsUsed >= LightSeconds)
                {
                    if (api.Side == EnumAppSide.Server)
                    {
                        LightSmokeable(slot, byEntity);
                    }
                    return false;
                }
                return true;
            }
            float drawEffectSeconds = DrawEffectSeconds(slot.Itemstack);
            float drawSeconds = DrawSeconds(slot.Itemstack);
            // Fraction of the effect time elapsed, used to move the smoke toward the mouth. For
            // example, 0.36 s into a 0.72 s effect gives 0.5, which is halfway. The 0.01 floor
            // keeps a zero or negative attribute from dividing by zero.
            float drawProgress = GameMath.Clamp(secondsUsed / Math.Max(drawEffectSeconds, 0.01f), 0, 1);
            SpawnHeldSmoke(slot, byEntity, 0.75f, drawProgress);
            // The effect fires once per draw when the hold passes the effect time; DrawAppliedKey
            // keeps later ticks of the same hold from applying it again, and a stack whose draw
            // no click started (one just lit) has no key and takes none.
            if (secondsUsed >= drawEffectSeconds && !slot.Itemstack.TempAttributes.GetBool(DrawAppliedKey, true))
            {
                // Set on both sides, so the client also sees the draw as done and ends the hold.
                slot.Itemstack.TempAttributes.SetBool(DrawAppliedKey, true);
                if (api.Side == EnumAppSide.Server)
                {
                    ApplyCompletedDraw(slot, byEntity);
                }
            }
            // ApplyCompletedDraw may have removed the last item, leaving the slot empty.
            if (slot.Itemstack == null || !IsLit(slot.Itemstack)) return false;
            // Once the draw is applied or was refused by cooldown the hold ends; otherwise it
            // continues until drawSeconds.
            if (slot.Itemstack.TempAttributes.GetBool(DrawAppliedKey, true)) return false;
            return secondsUsed < drawSeconds;
        }

        public override void OnHeldIdle(ItemSlot slot, EntityAgent byEntity)
        {
            base.OnHeldIdle(slot, byEntity);
            // Idle smoke uses a low chance and progress 0, so it appears sparsely at the held
            // position.
            SpawnHeldSmoke(slot, byEntity, 0.16f, 0);
        }

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (slot?.Itemstack == null || !IsLit(slot.Itemstack)) return;
            // Covers a release after the effect time when no Step tick has applied the draw yet;
            // only the server applies it.
            if (secondsUsed < DrawEffectSeconds(slot.Itemstack) || slot.Itemstack.TempAttributes.GetBool(DrawAppliedKey, true) || api.Side != EnumAppSide.Server)
            {
                return;
            }
            slot.Itemstack.TempAttributes.SetBool(DrawAppliedKey, true);
            ApplyCompletedDraw(slot, byEntity);
        }

        private bool CanLight(EntityAgent byEntity, BlockSelection blockSel)
        {
            // The heat can come from the targeted block or from a lit torch held in the left hand.
            bool targetIsHeat = blockSel?.Position != null && IsHeatSource(api.World.BlockAccessor.GetBlock(blockSel.Position));
            return targetIsHeat || IsLitTorch(byEntity.LeftHandItemSlot?.Itemstack);
        }

        private void SpawnIgniteParticles(ItemSlot slot, EntityAgent byEntity, float secondsUsed)
        {
            // Waits 0.25 s, then spawns only when the 30-per-second count is odd. For example,
            // 0.30 s gives 9 and spawns, while 0.34 s gives 10 and skips.
            if (secondsUsed < 0.25f || (int)(30 * secondsUsed) % 2 != 1) return;
            Vintagestory.API.Common.AdvancedParticleProperties[] fireParticles = api.World.GetBlock(new AssetLocation("game:fire"))?.ParticleProperties;
            if (fireParticles == null || fireParticles.Length == 0) return;
            // Cloned so that setting basePos does not change the fire block's own particle
            // definition.
            Vintagestory.API.Common.AdvancedParticleProperties particleProperties = fireParticles[fireParticles.Length - 1].Clone();
            particleProperties.basePos = GetEmberSmokePosition(slot, slot.Itemstack, byEntity, 0);
            api.World.SpawnParticles(particleProperties);
        }

        private void LightSmokeable(ItemSlot slot, EntityAgent byEntity)
        {
            // Relies on the naming pattern where the lit code replaces "-unlit" with "-lit". If no
            // such item exists, nothing changes.
            string litPath = slot.Itemstack.Collectible.Code.Path.Replace("-unlit", "-lit");
            Item litItem = api.World.GetItem(new AssetLocation(HaveASmokeModSystem.ModId, litPath));
            if (litItem == null) return;

            ItemStack litStack = new(litItem, 1);
            // A new lit item starts at full durability, and each point is one draw.
            litItem.SetDurability(litStack, litItem.GetMaxDurability(litStack));
            // Only one item is lit; any others stay unlit in the slot. The lit item goes into the
            // inventory, or is dropped half a block above the entity if it does not fit.
            slot.TakeOut(1);
            slot.MarkDirty();
            if (!byEntity.TryGiveItemStack(litStack))
            {
                api.World.SpawnItemEntity(litStack, byEntity.Pos.XYZ.Add(0, 0.5, 0), null);
            }
            api.World.PlaySoundAt(new AssetLocation("game:sounds/effect/embers"), byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, true, 32, 1f);
        }

        private void ApplyCompletedDraw(ItemSlot slot, EntityAgent byEntity)
        {
            if (slot?.Itemstack == null || !IsLit(slot.Itemstack)) return;
            byEntity.WatchedAttributes.SetLong(DrawCooldownKey, api.World.ElapsedMilliseconds + DrawCooldownMs(slot.Itemstack));
            slot.Itemstack.TempAttributes.SetBool(DrawNeedsNewClickKey, true);
            ApplyDrawEffect(slot.Itemstack, byEntity);

            // At one remaining point this is the last draw, so the item burns out instead of being
            // damaged. With durability 3, draws take it 3→2→1, and the third draw removes it.
            if (slot.Itemstack.Collectible.GetRemainingDurability(slot.Itemstack) <= 1)
            {
                api.World.PlaySoundAt(BurnoutSound(slot.Itemstack), byEntity, null, false, 10, 0.8f);
                slot.TakeOut(1);
                slot.MarkDirty();
                return;
            }

            slot.Itemstack.Collectible.DamageItem(api.World, byEntity, slot, 1);
            slot.MarkDirty();
        }

        private static bool IsHeatSource(Block block)
        {
            if (block?.Code == null) return false;
            string path = block.Code.Path;
            // Exclusions are checked first, so a path containing "firepit" that also contains
            // "cold" is rejected.
            if (path.Contains("extinct") || path.Contains("burnedout") || path.Contains("cold") || path.Contains("construct")) return false;
            return path.Contains("firepit")
                || path == "fire"
                || path.Contains("torch") && path.Contains("-lit")
                || path.Contains("forge")
                || path.Contains("bloomery")
                || path.Contains("oven")
                || path.Contains("bonfire");
        }

        private static bool IsLitTorch(ItemStack stack)
        {
            string? path = stack?.Collectible?.Code?.Path;
            return path != null && path.Contains("torch") && path.Contains("-lit");
        }

        private void ApplyDrawEffect(ItemStack stack, EntityAgent byEntity)
        {
            long now = api.World.ElapsedMilliseconds;
            long nextAllowed = byEntity.WatchedAttributes.GetLong(StabilityCooldownKey);
            // Stability gain has its own fixed 3 s limit on top of the draw cooldown.
            if (now < nextAllowed) return;
            byEntity.WatchedAttributes.SetLong(StabilityCooldownKey, now + 3000);
            Vintagestory.GameContent.EntityBehaviorTemporalStabilityAffected behavior = byEntity.GetBehavior<Vintagestory.GameContent.EntityBehaviorTemporalStabilityAffected>();
            if (behavior == null) return;
            // Default gain is 0.0125 per draw, and the total is capped at 1. For example, 0.995
            // becomes 1, not 1.0075.
            double stabilityGain = stack.Collectible.Attributes?["stabilityGain"].AsDouble(0.0125) ?? 0.0125;
            behavior.OwnStability = Math.Min(1, behavior.OwnStability + stabilityGain);
        }

        /// <summary>
        /// An "-unlit" path does not end in "-lit", so the suffix check tells the two apart.
        /// </summary>
        private static bool IsLit(ItemStack stack) => stack?.Collectible?.Code?.Path?.EndsWith("-lit") == true;

        private static float DrawSeconds(ItemStack stack) => (float)(stack.Collectible.Attributes?["drawSeconds"].AsDouble(DefaultDrawTotalSeconds) ?? DefaultDrawTotalSeconds);

        private static float DrawEffectSeconds(ItemStack stack) => (float)(stack.Collectible.Attributes?["drawEffectSeconds"].AsDouble(DefaultDrawEffectSeconds) ?? DefaultDrawEffectSeconds);

        /// <summary>
        /// The cooldown is converted from seconds to milliseconds, so the default 3.55 gives 3550.
        /// </summary>
        private static long DrawCooldownMs(ItemStack stack) => (long)((stack.Collectible.Attributes?["drawCooldownSeconds"].AsDouble(DefaultDrawCooldownSeconds) ?? DefaultDrawCooldownSeconds) * 1000);

        private static bool IsDrawCoolingDown(ItemStack stack, EntityAgent byEntity)
        {
            // The stored time is on the server clock, so only the server can compare against it.
            if (byEntity.World.Side != EnumAppSide.Server) return false;
            long nextAllowed = byEntity.WatchedAttributes.GetLong(DrawCooldownKey);
            return byEntity.World.ElapsedMilliseconds < nextAllowed;
        }

        private static AssetLocation DrawSound(ItemStack stack) => new(stack.Collectible.Attributes?["drawSound"].AsString("haveasmoke:sounds/held/smoke-draw") ?? "haveasmoke:sounds/held/smoke-draw");

        private static AssetLocation BurnoutSound(ItemStack stack) => new(stack.Collectible.Attributes?["burnoutSound"].AsString("haveasmoke:sounds/held/smoke-burnout") ?? "haveasmoke:sounds/held/smoke-burnout");

        private void SpawnHeldSmoke(ItemSlot slot, EntityAgent byEntity, float chance, float drawProgress)
        {
            if (api.Side != EnumAppSide.Client || slot?.Itemstack == null || !IsLit(slot.Itemstack)) return;
            // chance is the per-call probability of spawning, for example 0.75 while drawing.
            if (api.World.Rand.NextDouble() > chance) return;
            Vec3d emberPos = GetEmberSmokePosition(slot, slot.Itemstack, byEntity, drawProgress);
            // A chance above 0.2 marks a draw and gives denser, larger smoke; the idle 0.16 gives
            // sparse, small puffs.
            float spread = chance > 0.2f ? 0.035f : 0.02f;
            float quantity = chance > 0.2f ? 1.9f : 0.35f;
            float size = chance > 0.2f ? 0.28f : 0.16f;
            api.World.SpawnParticles(
                quantity,
                ColorUtil.ToRgba(150, 170, 170, 165),
                emberPos.AddCopy(-spread, -spread, -spread),
                emberPos.AddCopy(spread, spread, spread),
                new Vec3f(-0.006f, 0.035f, -0.006f),
                new Vec3f(0.006f, 0.13f, 0.006f),
                1.35f,
                -0.01f,
                size,
                Vintagestory.API.Common.EnumParticleModel.Quad);
        }

        private Vec3d GetEmberSmokePosition(ItemSlot slot, ItemStack stack, EntityAgent byEntity, float drawProgress)
        {
            // When no exact position is returned, the offset-based fallback is used instead.
            Vec3d exact = TryGetExactEmberPosition(slot, stack, byEntity);
            if (exact != null)
            {
                if (drawProgress <= 0) return exact;
                Vec3d mouth = GetMouthPosition(byEntity);
                double progress = GameMath.Clamp(drawProgress, 0, 1);
                // Linear blend from the ember (progress 0) to the mouth (progress 1).
                return exact * (1 - progress) + mouth * progress;
            }
            return GetFallbackEmberPosition(stack, byEntity, drawProgress);
        }

        private static Vec3d GetMouthPosition(EntityAgent byEntity)
        {
            double yaw = byEntity.Pos.Yaw;
            double sinYaw = Math.Sin(yaw);
            double cosYaw = Math.Cos(yaw);
            // (rightX, rightZ) is perpendicular to the forward vector (sinYaw, cosYaw). The mouth
            // sits 0.18 ahead, 0.05 sideways and 0.12 below the eye, with eye height 1.55 when
            // LocalEyePos is missing.
            double rightX = Math.Cos(yaw);
            double rightZ = -Math.Sin(yaw);
            double eyeHeight = byEntity.LocalEyePos?.Y ?? 1.55;
            return new Vec3d(
                byEntity.Pos.X + sinYaw * 0.18 + rightX * 0.05,
                byEntity.Pos.Y + eyeHeight - 0.12,
                byEntity.Pos.Z + cosYaw * 0.18 + rightZ * 0.05);
        }

        private static Vec3d GetFallbackEmberPosition(ItemStack stack, EntityAgent byEntity, float drawProgress)
        {
            double yaw = byEntity.Pos.Yaw;
            double sinYaw = Math.Sin(yaw);
            double cosYaw = Math.Cos(yaw);
            double rightX = Math.Cos(yaw);
            double rightZ = -Math.Sin(yaw);
            double eyeHeight = byEntity.LocalEyePos?.Y ?? 1.55;
            // Hand offsets can be set per item in attributes, with the defaults 0.73 right, 0.88
            // forward and 0.72 below the eye.
            double rightOffset = stack.Collectible.Attributes?["emberRightOffset"].AsDouble(0.73) ?? 0.73;
            double forwardOffset = stack.Collectible.Attributes?["emberForwardOffset"].AsDouble(0.88) ?? 0.88;
            double up = stack.Collectible.Attributes?["emberVerticalOffset"].AsDouble(-0.72) ?? -0.72;

            Vec3d heldHandPosition = new(
                byEntity.Pos.X + sinYaw * forwardOffset + rightX * rightOffset,
                byEntity.Pos.Y + eyeHeight + up,
                byEntity.Pos.Z + cosYaw * forwardOffset + rightZ * rightOffset);

            Vec3d mouthPosition = GetMouthPosition(byEntity);

            double t = GameMath.Clamp(drawProgress, 0, 1);
            // For example, t = 0.5 gives the midpoint between the hand and the mouth.
            return heldHandPosition * (1 - t) + mouthPosition * t;
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            if (inSlot?.Itemstack == null || !IsLit(inSlot.Itemstack)) return;
            // Remaining durability is shown as draws, because each completed draw spends one
            // point.
            dsc.AppendLine($"Draws remaining: {inSlot.Itemstack.Collectible.GetRemainingDurability(inSlot.Itemstack)}");
        }
    }
}
