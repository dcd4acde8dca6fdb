// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vintagestory.API.Client
{
    /// <summary>A list of rows drawn by the items themselves, one cell high each; insideBounds is the scrolled content; a click calls the handler with the row's index among all items.</summary>
    public class GuiElementFlatList : GuiElement
    {
        public List<IFlatListItem> elements;
        public ElementBounds insideBounds;
        public double unscaledCellHeight = 40, unscaledCellSpacing = 5;
        /// <summary>Called with the clicked row's index.</summary>
        public Action<int> onLeftClick;

        public GuiElementFlatList(ICoreClientAPI capi, ElementBounds bounds, Action<int> onLeftClick, List<IFlatListItem> elements = null) : base(capi, bounds)
        {
            this.onLeftClick = onLeftClick;
            this.elements = elements ?? new List<IFlatListItem>();
            insideBounds = new ElementBounds { fixedWidth = bounds.fixedWidth };
            bounds.WithChild(insideBounds);
        }

        double RowHeight => scaled(unscaledCellHeight + unscaledCellSpacing);

        public void CalcTotalHeight()
        {
            insideBounds.fixedHeight = elements.Count(e => e.Visible) * (unscaledCellHeight + unscaledCellSpacing);
            insideBounds.CalcWorldBounds();
        }

        public override void RenderInteractiveElements(float deltaTime)
        {
            double y = insideBounds.absY;
            foreach (var e in elements.Where(e => e.Visible))
            {
                e.RenderListEntryTo(api, deltaTime, insideBounds.absX, y, Bounds.InnerWidth, scaled(unscaledCellHeight));
                y += RowHeight;
            }
        }

        public override void OnMouseDownOnElement(ICoreClientAPI api, MouseEvent args)
        {
            int row = (int)((args.Y - insideBounds.absY) / RowHeight);
            var visible = elements.Where(e => e.Visible).ToList();
            if (row < 0 || row >= visible.Count) return;
            args.Handled = true;
            onLeftClick?.Invoke(elements.IndexOf(visible[row]));
        }

        public override void Dispose() { foreach (var e in elements) e.Dispose(); }
    }
}
