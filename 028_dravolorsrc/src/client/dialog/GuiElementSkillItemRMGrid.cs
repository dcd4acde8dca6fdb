using System;
using System.Collections.Generic;
using Vintagestory.API.Client;

namespace dravolor.src.client.dialog
{
    /// <summary>
    /// A grid of SkillItemRM icons: columns x rows cells of cellSize (plus spacing) GUI units, each
    /// icon of iconSize centred in its cell and drawn by its own RenderHandler. A click on a filled
    /// cell calls onSlotClick with the item's index.
    /// </summary>
    public class GuiElementSkillItemRMGrid : GuiElement
    {
        private readonly List<SkillItemRM> skillItems;
        private readonly int columns;
        private readonly int rows;
        private readonly Action<int> onSlotClick;
        private readonly int cellSize;
        private readonly int iconSize;
        private readonly int spacing;

        public GuiElementSkillItemRMGrid(ICoreClientAPI capi, List<SkillItemRM> skillItems, int columns, int rows, Action<int> onSlotClick, ElementBounds bounds, int cellSize, int iconSize, int spacing) : base(capi, bounds)
        {
            this.skillItems = skillItems;
            this.columns = columns;
            this.rows = rows;
            this.onSlotClick = onSlotClick;
            this.cellSize = cellSize;
            this.iconSize = iconSize;
            this.spacing = spacing;
        }

        private double Pitch => scaled(cellSize + spacing);

        public override void RenderInteractiveElements(float deltaTime)
        {
            double inset = scaled(cellSize - iconSize) / 2;
            for (int i = 0; i < skillItems.Count && i < columns * rows; i++)
            {
                skillItems[i].RenderHandler?.Invoke(skillItems[i].Code, deltaTime, Bounds.renderX + (i % columns) * Pitch + inset, Bounds.renderY + (i / columns) * Pitch + inset);
            }
        }

        public override void OnMouseDownOnElement(ICoreClientAPI api, MouseEvent args)
        {
            int col = (int)((args.X - Bounds.absX) / Pitch);
            int row = (int)((args.Y - Bounds.absY) / Pitch);
            if (col < 0 || col >= columns || row < 0 || row >= rows) return;
            int index = row * columns + col;
            if (index >= skillItems.Count) return;
            onSlotClick?.Invoke(index);
            args.Handled = true;
        }
    }
}
