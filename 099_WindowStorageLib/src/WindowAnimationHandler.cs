/*
 * Keeps the client-side animator in step with the pane states. InitializeAnimationUtil builds an
 * animator turned to the block's mesh angle, and UpdateAnimations plays the open or closed
 * animation for each frame group. The two Enqueue methods defer that work to the main thread and
 * skip it once the entity is disposed. On state sync, a missing animator or a changed angle leads
 * to a rebuild and snap, while changed panes animate normally.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace WindowStorageLib
{
    /// <summary>
    /// Plays each pane group's open or close animation (AnimOpen/AnimClose, else "open"/"closed")
    /// to match the pane states; a snap plays it at a very high speed so the pane jumps to its pose.
    /// </summary>
    public class WindowAnimationHandler
    {
        private readonly BEWindowStorageLib be;
        private readonly ICoreClientAPI capi;
        public BlockEntityAnimationUtil animUtil;

        public WindowAnimationHandler(BEWindowStorageLib be, ICoreClientAPI capi)
        {
            this.be = be;
            this.capi = capi;
        }

        public void InitializeAnimationUtil()
        {
            if (capi == null || be.Block == null) return;
            // The old animator is disposed before it is replaced, so a rebuild after turning does
            // not leave it behind.
            animUtil?.Dispose();
            animUtil = new BlockEntityAnimationUtil(capi, be);
            // The Y rotation is in degrees, so a MeshAngleRad of π/2 gives 90.
            animUtil.InitializeAnimator("windowstoragelib-" + be.Block.Code, null, null, new Vec3f(0, be.MeshAngleRad * GameMath.RAD2DEG, 0));
        }

        public void UpdateAnimations(bool snap)
        {
            if (animUtil == null) return;
            var groups = be.FrameBoxGroups;
            float speed = snap ? 1000f : WindowStorageLibConfig.Current.AnimationSpeed;
            if (groups == null || groups.Length == 0)
            {
                // Without frame groups, one shared animation pair follows whether any pane is
                // open.
                Play("open", "closed", be.IsAnyPaneOpen, speed);
                return;
            }
            for (int i = 0; i < groups.Length; i++)
            {
                // A group with no matching pane state counts as closed.
                bool open = i < be.paneStates.Length && be.paneStates[i];
                Play(groups[i].AnimOpen ?? "open", groups[i].AnimClose ?? "closed", open, speed);
            }
        }

        private void Play(string openAnim, string closeAnim, bool open, float speed)
        {
            string wanted = open ? openAnim : closeAnim;
            string other = open ? closeAnim : openAnim;
            animUtil.StopAnimation(other);
            // Returning here keeps an already running animation from restarting on every update.
            if (animUtil.activeAnimationsByAnimCode.ContainsKey(wanted)) return;
            animUtil.StartAnimation(new AnimationMetaData { Animation = wanted, Code = wanted, AnimationSpeed = speed, EaseInSpeed = speed, EaseOutSpeed = speed });
        }

        public void EnqueueInitialSnap()
        {
            capi?.Event.EnqueueMainThreadTask(() =>
            {
                // The task runs later, and the entity may have been disposed in the meantime.
                if (be.IsDisposed) return;
                InitializeAnimationUtil();
                UpdateAnimations(true);
            }, "windowstoragelib-initialsnap");
        }

        /// <summary>After new state from the server: a turned block rebuilds its animator and snaps; changed panes animate with the slide sound.</summary>
        public void EnqueueStateSync(float oldAngle, bool[] oldPanes)
        {
            capi?.Event.EnqueueMainThreadTask(() =>
            {
                if (be.IsDisposed) return;
                // The angle is compared exactly, so any change in MeshAngleRad rebuilds the
                // animator.
                if (animUtil == null || oldAngle != be.MeshAngleRad)
                {
                    InitializeAnimationUtil();
                    UpdateAnimations(true);
                    return;
                }
                if (!PanesEqual(oldPanes, be.paneStates))
                {
                    UpdateAnimations(false);
                    be.SoundHandler?.PlaySlideSound();
                }
            }, "windowstoragelib-statesync");
        }

        private static bool PanesEqual(bool[] a, bool[] b)
        {
            // Two nulls count as equal, and one null against an array does not.
            if (a == null || b == null) return a == b;
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
            return true;
        }

        public void Dispose()
        {
            animUtil?.Dispose();
            // Clearing the field makes UpdateAnimations return early and forces the next state
            // sync to rebuild.
            animUtil = null;
        }
    }
}
