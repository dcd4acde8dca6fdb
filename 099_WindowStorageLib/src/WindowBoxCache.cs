using System;
using System.Collections.Generic;
using Vintagestory.API.MathTools;

namespace WindowStorageLib
{
    /// <summary>
    /// The block entity's boxes in unrotated block space. Selection boxes list one box per item slot
    /// first (so a box index is the slot index; slots of hidden stacked groups get an empty box),
    /// then each frame group's boxes in group order: its pane box (open or closed by the pane state)
    /// followed by its static boxes. Collision boxes come from the block's "collisionBoxGroup" (open
    /// box while any window pane is open) and are null without one. Built once until Invalidate.
    /// </summary>
    public class WindowBoxCache
    {
        private static readonly Cuboidf Hidden = new Cuboidf(0, 0, 0, 0, 0, 0);
        private readonly BEWindowStorageLib be;
        private int paneCount;
        private CollisionBoxGroup collisionGroup;
        private Cuboidf[] selectionBoxes;
        private Cuboidf[][] groupFrameBoxes;

        public WindowBoxCache(BEWindowStorageLib be)
        {
            this.be = be;
        }

        public void ParseFromBlock(int paneCount, List<SlotGroupDef> groups)
        {
            this.paneCount = paneCount;
            collisionGroup = be.Block?.Attributes?["collisionBoxGroup"].AsObject<CollisionBoxGroup>(null);
            Invalidate();
        }

        public void Invalidate()
        {
            selectionBoxes = null;
            groupFrameBoxes = null;
        }

        public Cuboidf[] GetGroupFrameBoxes(int groupIndex)
        {
            BuildFrameBoxes();
            return groupIndex >= 0 && groupIndex < groupFrameBoxes.Length ? groupFrameBoxes[groupIndex] : Array.Empty<Cuboidf>();
        }

        /// <summary>Where the group's frame boxes start in the selection boxes.</summary>
        public int GetGroupFrameStartIndex(int groupIndex)
        {
            BuildFrameBoxes();
            int index = be.Inventory?.Count ?? 0;
            for (int g = 0; g < groupIndex && g < groupFrameBoxes.Length; g++) index += groupFrameBoxes[g].Length;
            return index;
        }

        public Cuboidf[] GetSelectionBoxes(List<SlotGroupDef> groups)
        {
            if (selectionBoxes != null) return selectionBoxes;
            BuildFrameBoxes();
            var boxes = new List<Cuboidf>();
            int slotCount = be.Inventory?.Count ?? 0;
            for (int g = 0; g < groups.Count && boxes.Count < slotCount; g++)
            {
                var grp = groups[g];
                bool hidden = be.IsGroupStacked(g);
                float halfWidth = Math.Max(grp.Spacing / 2f, 1 / 32f);
                for (int s = 0; s < grp.Count && boxes.Count < slotCount; s++)
                {
                    if (hidden) { boxes.Add(Hidden); continue; }
                    float cx = 0.5f + grp.StartOffset + grp.Spacing * s;
                    float cz = 0.5f + grp.ZCenter;
                    boxes.Add(new Cuboidf(cx - halfWidth, grp.YOffset, cz - 0.125f, cx + halfWidth, grp.YOffset + 0.5f, cz + 0.125f));
                }
            }
            while (boxes.Count < slotCount) boxes.Add(Hidden);
            foreach (var frame in groupFrameBoxes) boxes.AddRange(frame);
            return selectionBoxes = boxes.ToArray();
        }

        public Cuboidf[] GetCollisionBoxes()
        {
            if (collisionGroup == null) return null;
            var boxes = new List<Cuboidf>();
            var pane = be.IsAnyWindowPaneOpen ? collisionGroup.OpenCollisionBox : collisionGroup.ClosedCollisionBox;
            if (pane != null) boxes.Add(pane);
            if (collisionGroup.StaticCollisionBoxes != null) boxes.AddRange(collisionGroup.StaticCollisionBoxes);
            return boxes.ToArray();
        }

        private void BuildFrameBoxes()
        {
            if (groupFrameBoxes != null) return;
            var groups = be.FrameBoxGroups ?? Array.Empty<FrameBoxGroup>();
            int count = Math.Min(paneCount, groups.Length);
            groupFrameBoxes = new Cuboidf[count][];
            for (int i = 0; i < count; i++)
            {
                var g = groups[i];
                var boxes = new List<Cuboidf>();
                bool open = i < be.paneStates.Length && be.paneStates[i];
                var pane = open ? (g.OpenFrameBox ?? g.ClosedFrameBox) : (g.ClosedFrameBox ?? g.OpenFrameBox);
                if (pane != null) boxes.Add(pane);
                if (g.StaticFrameBoxes != null) boxes.AddRange(g.StaticFrameBoxes);
                groupFrameBoxes[i] = boxes.ToArray();
            }
        }
    }
}
