/*
 * Runs a client tick every 100 ms with two jobs for the local player. First, it applies or
 * restores the auto-step height from WalkingStick.ConfigAutoStep, whatever item is held. Second,
 * it plays a walking or holding arm animation while a walking stick is in a hand. The current
 * animation is kept in activeAnim, so starts and stops happen locally and through
 * WalkingStick.SendAnimStart and SendAnimStop only when the wanted animation changes. Dispose
 * unregisters the tick and undoes both effects.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace WalkingStick
{
    internal sealed class WalkingStickClient : IDisposable
    {
        private readonly ICoreClientAPI capi;
        private long tickListenerId;
        private string activeAnim;
        /// <summary>
        /// Holds the last auto-step value put into effect; null makes the next tick apply the flag.
        /// </summary>
        private bool? lastAutoStepApplied;
        /// <summary>
        /// Holds the step height from before auto-step raised it, so that turning auto-step off or
        /// disposing can put it back.
        /// </summary>
        private float? savedStepHeightClient;

        private const string AnimWalkRight = "walking-stick-right-arm";
        private const string AnimHoldRight = "holding-walking-stick-right-arm";

        private const string AnimWalkLeft = "walking-stick-left-arm";
        private const string AnimHoldLeft = "holding-walking-stick-left-arm";

        public WalkingStickClient(ICoreClientAPI capi)
        {
            this.capi = capi;
            tickListenerId = capi.Event.RegisterGameTickListener(OnClientTick, 100, 0);
        }

        private void OnClientTick(float dt)
        {
            var player = capi.World?.Player;
            if (player?.Entity is not EntityPlayer entity) return;

            bool autoStep = WalkingStick.ConfigAutoStep;
            // Acts only when the flag changes. If the physics behavior is absent,
            // lastAutoStepApplied stays as it was, so the next tick tries again.
            if (lastAutoStepApplied is null || lastAutoStepApplied.Value != autoStep)
            {
                var physics = entity.GetBehavior<EntityBehaviorControlledPhysics>();
                if (physics != null)
                {
                    if (autoStep)
                    {
                        // The height is saved only once, so enabling auto-step a second time never
                        // records 1.1f as the original.
                        if (!savedStepHeightClient.HasValue) savedStepHeightClient = physics.StepHeight;
                        physics.StepHeight = 1.1f;
                    }
                    else
                    {
                        if (savedStepHeightClient.HasValue)
                        {
                            physics.StepHeight = savedStepHeightClient.Value;
                            savedStepHeightClient = null;
                        }
                    }
                    lastAutoStepApplied = autoStep;
                }
            }

            bool moving = entity.Controls != null && entity.Controls.TriesToMove;
            var hand = GetStickHand(player);

            string wantedAnim = null;
            if (hand != StickHand.None)
            {
                // With a stick in both hands, left is false, so the right-arm animation plays.
                bool left = hand == StickHand.Left;
                if (moving)
                    wantedAnim = left ? AnimWalkLeft : AnimWalkRight;
                else
                    wantedAnim = left ? AnimHoldLeft : AnimHoldRight;
            }

            // wantedAnim is null when no stick is held, so dropping the stick stops the running
            // animation.
            if (wantedAnim != activeAnim)
            {
                if (activeAnim != null)
                {
                    entity.AnimManager?.StopAnimation(activeAnim);
                    WalkingStick.SendAnimStop(activeAnim);
                    activeAnim = null;
                }

                // activeAnim is set only when StartAnimation returns true; after a failed start it
                // stays null and the next tick tries again.
                if (wantedAnim != null && entity.AnimManager?.StartAnimation(wantedAnim) == true)
                {
                    WalkingStick.SendAnimStart(wantedAnim);
                    activeAnim = wantedAnim;
                }
            }
        }

        private static bool IsWalkingStick(ItemSlot slot)
        {
            if (slot == null || slot.Empty) return false;

            var code = slot.Itemstack?.Collectible?.Code;
            // Matches the base stick and any code path that starts with "walkingstick-".
            return code != null &&
                   (code.Path == "walkingstick" || code.Path.StartsWith("walkingstick-", StringComparison.Ordinal));
        }

        private static StickHand GetStickHand(IClientPlayer player)
        {
            if (player?.Entity is not EntityPlayer entity) return StickHand.None;

            bool right = IsWalkingStick(entity.RightHandItemSlot);
            bool left = IsWalkingStick(entity.LeftHandItemSlot);

            if (right && left) return StickHand.Both;
            if (left) return StickHand.Left;
            if (right) return StickHand.Right;
            return StickHand.None;
        }

        private enum StickHand
        {
            None,
            Right,
            Left,
            Both
        }

        public void Dispose()
        {
            if (tickListenerId != 0)
            {
                capi.Event.UnregisterGameTickListener(tickListenerId);
                tickListenerId = 0;
            }

            var player = capi.World?.Player?.Entity;

            if (player != null && activeAnim != null)
            {
                player.AnimManager?.StopAnimation(activeAnim);
                WalkingStick.SendAnimStop(activeAnim);
                activeAnim = null;
            }

            // The step height is restored only if one was saved.
            if (player != null && savedStepHeightClient.HasValue)
            {
                var physics = player.GetBehavior<EntityBehaviorControlledPhysics>();
                if (physics != null) physics.StepHeight = savedStepHeightClient.Value;
                savedStepHeightClient = null;
                lastAutoStepApplied = null;
            }
        }
    }
}
