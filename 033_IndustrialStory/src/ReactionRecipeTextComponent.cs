/*
 * Lays out and draws a reaction recipe inline in rich text: the constructor builds positioned
 * cells for inputs and outputs, plus one arrow, in either a receiving-flask or a vessel layout,
 * and sets a single bounding rectangle. CalcBounds places that rectangle in the text flow and
 * wraps it to the next line when it does not fit. ComposeElements paints the static cell
 * backgrounds and the arrow into the Cairo surface. RenderInteractiveElements draws items, gas
 * sprites and labels each frame and shows tooltips. Mouse clicks on item cells go to the callback,
 * and Dispose frees the gas label textures.
 */
using System;
using System.Collections.Generic;
using Cairo;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace IndustrialStory;

/// <summary>
/// Rich text component that lays out a reaction recipe as a column of inputs, an arrow and a
/// column of outputs. Non-gas cells are resolved item stacks (with tooltips); gases are drawn
/// as a smoke sprite with the gas name to the right and the unit quantity when it isn't 1.
/// Clicking a non-gas cell invokes the supplied callback with its stack.
/// </summary>
public class ReactionRecipeTextComponent : ItemstackComponentBase
{
    /// <summary>
    /// May be null; OnMouseDown invokes it with the null-conditional operator, so clicks are then
    /// ignored.
    /// </summary>
    private readonly Action<ItemStack> onStackClicked;
    /// <summary>
    /// All four values are already GUI-scaled pixels, set once in the constructor and used for
    /// layout, drawing and hit-testing.
    /// </summary>
    private readonly double size, pad, arrowLen, nameGap;
    /// <summary>
    /// Item and gas-quantity size inside a cell, 58% of the cell side; for example, a 40 px cell
    /// renders items at 23.2 px.
    /// </summary>
    private readonly float itemRenderSize;
    private int gasIconTexId;

    /// <summary>
    /// Cell dx and dy are offsets from the component's top-left corner; the list is filled only
    /// during construction.
    /// </summary>
    private readonly List<Cell> cells = new();
    /// <summary>
    /// Start points of arrows in component-relative coordinates; each layout pass adds exactly one.
    /// </summary>
    private readonly List<(double x, double y)> arrows = new();

    public ReactionRecipeTextComponent(ICoreClientAPI capi, ApparatusRecipe recipe, double unscaledSize,
        Action<ItemStack> onStackClicked) : base(capi)
    {
        this.onStackClicked = onStackClicked;
        Float = EnumFloat.Inline;

        size = GuiElement.scaled(unscaledSize);
        pad = GuiElement.scaled(6);
        arrowLen = GuiElement.scaled(24);
        nameGap = GuiElement.scaled(4);
        itemRenderSize = (float)size * 0.58f;
        gasIconTexId = capi.Render.GetOrLoadTexture(new AssetLocation("game:textures/particle/smoke-4.png"));

        double width, height;
        // The device string alone chooses the layout; any device other than a receiving flask uses
        // the vessel layout.
        if (recipe.device == "receivingflask")
            BuildFlask(capi, recipe, out width, out height);
        else
            BuildVessel(capi, recipe, out width, out height);

        // A single rectangle covers the whole diagram; the extra pad leaves a gap after the
        // rightmost cell or gas label.
        BoundsPerLine = [new LineRectangled(0, 0, width + pad, height)];
    }

    // ---- layout ------------------------------------------------------------------

    private void BuildVessel(ICoreClientAPI capi, ApparatusRecipe recipe, out double width, out double height)
    {
        // Inputs whose JSON stack is null or failed to resolve are skipped, so the column can be
        // shorter than the recipe's input list.
        List<Cell> inputs = [];
        foreach (JsonItemStack jis in recipe.AllInputs())
            if (jis?.ResolvedItemstack != null) inputs.Add(ItemCell(capi, jis));

        List<Cell> outputs = [];
        if (recipe.product?.ResolvedItemstack != null) outputs.Add(ItemCell(capi, recipe.product));
        if (recipe.liquidByproduct?.ResolvedItemstack != null) outputs.Add(ItemCell(capi, recipe.liquidByproduct));
        if (recipe.solidByproduct?.ResolvedItemstack != null) outputs.Add(ItemCell(capi, recipe.solidByproduct));
        // The gas output is added last, so it sits at the bottom of the output column, below any
        // item byproducts.
        if (recipe.gasOutput != null) outputs.Add(GasCell(capi, recipe.gasOutput));

        LayoutColumns(inputs, outputs, 0, out height);
        width = CellsRightExtent();
    }

    private void BuildFlask(ICoreClientAPI capi, ApparatusRecipe recipe, out double width, out double height)
    {
        double yOffset = 0;
        if (recipe.gasInput != null) // clamp atop the left column
        {
            // The gas input takes the top-left position, and the input and output columns start
            // one row lower through yOffset.
            Cell cell = GasCell(capi, recipe.gasInput);
            cell.dx = 0;
            cell.dy = 0;
            cells.Add(cell);
            yOffset = size + pad;
        }

        List<Cell> inputs = [];
        if (recipe.endInput?.ResolvedItemstack != null) inputs.Add(ItemCell(capi, recipe.endInput));
        foreach (JsonItemStack jis in recipe.liquidInputs)
            if (jis?.ResolvedItemstack != null) inputs.Add(ItemCell(capi, jis));

        List<Cell> outputs = [];
        if (recipe.product?.ResolvedItemstack != null) outputs.Add(ItemCell(capi, recipe.product));
        if (recipe.liquidByproduct?.ResolvedItemstack != null) outputs.Add(ItemCell(capi, recipe.liquidByproduct));
        if (recipe.solidByproduct?.ResolvedItemstack != null) outputs.Add(ItemCell(capi, recipe.solidByproduct));

        LayoutColumns(inputs, outputs, yOffset, out double heightAfter);
        width = CellsRightExtent();
        height = heightAfter;
    }

    private void LayoutColumns(List<Cell> inputs, List<Cell> outputs, double yOffset, out double height)
    {
        // X of the output column: the input cell, a pad, the arrow and another pad; with size 40,
        // pad 6 and arrow 24 it is 76.
        double outCol = size + pad + arrowLen + pad;
        for (int i = 0; i < inputs.Count; i++)
        {
            inputs[i].dx = 0;
            inputs[i].dy = yOffset + i * (size + pad);
            cells.Add(inputs[i]);
        }
        for (int i = 0; i < outputs.Count; i++)
        {
            outputs[i].dx = outCol;
            outputs[i].dy = yOffset + i * (size + pad);
            cells.Add(outputs[i]);
        }
        // Uses the taller column, with at least one row; 3 inputs and 1 output at size 40 and pad
        // 6 give 3*46-6 = 132, and two empty columns still give 40.
        double colHeight = Math.Max(Math.Max(inputs.Count, outputs.Count), 1) * (size + pad) - pad;
        // The arrow starts just right of the input column and is vertically centred on the
        // columns, not counting the gas row above.
        arrows.Add((size + pad, yOffset + colHeight / 2)); // -> sits in the column gap
        height = yOffset + colHeight;
    }

    // rightmost edge of all cells, including gas name labels
    private double CellsRightExtent()
    {
        // Gas cells extend past their square by the name label, so a long gas name can set the
        // total width.
        double right = 0;
        foreach (Cell cell in cells)
        {
            double end = cell.dx + size;
            if (cell.isGas && cell.gasName != null)
                end = cell.dx + size + nameGap + cell.gasName.Width;
            right = Math.Max(right, end);
        }
        return right;
    }

    // ---- cells -------------------------------------------------------------------

    private Cell ItemCell(ICoreClientAPI capi, JsonItemStack jis)
        => new() { slot = new DummySlot(jis.ResolvedItemstack.Clone()) };

    private Cell GasCell(ICoreClientAPI capi, GasStack gas)
    {
        // Keeps only the part after the last colon of the code, looks up a translated name under
        // the mod's gas- key, and falls back to that short code when no translation exists.
        string[] parts = gas.Code.Split(':');
        string shortName = parts[parts.Length - 1];
        string displayName = Lang.GetIfExists("industrialstory:gas-" + shortName)
            ?? shortName;

        Cell cell = new()
        {
            isGas = true,
            gasName = LabelTexture(capi, displayName, CairoFont.WhiteDetailText()),
        };
        // gases are stored as 100x units
        int units = (int)Math.Round(gas.Quantity / 100f);
        // A quantity of exactly one unit shows no number, matching how single item stacks show no
        // count.
        if (units != 1) cell.gasUnits = LabelTexture(capi, units.ToString(), StackSizeFont());
        return cell;
    }

    private CairoFont StackSizeFont()
    {
        CairoFont font = CairoFont.WhiteSmallText()
            .WithFontSize((float)GuiStyle.SmallishFontSize);
        font.FontWeight = FontWeight.Bold;
        font.Color = new double[] { 1, 1, 1, 1 };
        font.StrokeColor = new double[] { 0, 0, 0, 1 };
        font.StrokeWidth = RuntimeEnv.GUIScale + 0.25;
        // Scales the font by the item render size relative to 25.6 scaled pixels, so the gas count
        // matches the size of item stack-size numbers.
        font.UnscaledFontsize *= itemRenderSize / GuiElement.scaled(25.6);
        return font;
    }

    private LoadedTexture LabelTexture(ICoreClientAPI capi, string text, CairoFont font)
        => capi.Gui.TextTexture.GenTextTexture(text, font);

    // ---- flow integration -----------------------------------------------------------

    public override EnumCalcBoundsResult CalcBounds(TextFlowPath[] flowPath, double currentLineHeight,
        double offsetX, double lineY, out double nextOffsetX)
    {
        // Wrapping width is taken from the flow-path section at the current line's Y.
        TextFlowPath flow = GetCurrentFlowPathSection(flowPath, lineY);

        offsetX += GuiElement.scaled(PaddingLeft);
        // When the diagram would cross the section's right edge, it moves to x 0 on the next line,
        // one current line height lower.
        bool lineBreak = offsetX + BoundsPerLine[0].Width > flow.X2;
        BoundsPerLine[0].X = lineBreak ? 0 : offsetX;
        BoundsPerLine[0].Y = lineY + (lineBreak ? currentLineHeight : 0);

        nextOffsetX = BoundsPerLine[0].X + BoundsPerLine[0].Width;
        return lineBreak ? EnumCalcBoundsResult.Nextline : EnumCalcBoundsResult.Continue;
    }

    // ---- rendering ------------------------------------------------------------------

    public override void ComposeElements(Context ctx, ImageSurface surface)
    {
        double x = BoundsPerLine[0].X;
        double y = BoundsPerLine[0].Y;

        // Every cell, including gas cells, gets the same translucent square behind it.
        ctx.SetSourceRGBA(1, 1, 1, 0.2);
        foreach (Cell cell in cells)
        {
            ctx.Rectangle(x + cell.dx, y + cell.dy, size, size);
            ctx.Fill();
        }

        ctx.SetSourceRGBA(1, 1, 1, 0.5);
        ctx.LineWidth = GuiElement.scaled(2);
        foreach ((double ax, double ay) in arrows)
        {
            double start = x + ax, middle = y + ay;
            ctx.MoveTo(start, middle);
            ctx.LineTo(start + arrowLen, middle);
            ctx.Stroke();

            // The arrowhead is a filled triangle whose tip is at the shaft's end and whose base is
            // 2*head back, so it covers the last part of the line.
            double head = GuiElement.scaled(4);
            ctx.MoveTo(start + arrowLen, middle);
            ctx.LineTo(start + arrowLen - 2 * head, middle - head);
            ctx.LineTo(start + arrowLen - 2 * head, middle + head);
            ctx.ClosePath();
            ctx.Fill();
        }
    }

    public override void RenderInteractiveElements(float deltaTime, double renderX, double renderY, double renderZ)
    {
        LineRectangled bounds = BoundsPerLine[0];
        foreach (Cell cell in cells)
        {
            double cx = renderX + bounds.X + cell.dx;
            double cy = renderY + bounds.Y + cell.dy;
            if (cell.isGas)
            {
                // Drawn 50 units in front of renderZ so the sprite appears above the background
                // composed into the surface.
                capi.Render.Render2DTexture(gasIconTexId, (float)cx, (float)cy, (float)size, (float)size,
                    (float)renderZ + 50);
                if (cell.gasName != null)
                {
                    // Centres the name label vertically against the gas icon, just right of the
                    // cell plus nameGap.
                    float labelY = (float)(cy + (size - cell.gasName.Height) * 0.5);
                    capi.Render.Render2DTexturePremultipliedAlpha(cell.gasName.TextureId,
                        (float)(cx + size + nameGap), labelY, cell.gasName.Width, cell.gasName.Height, 50);
                }
                if (cell.gasUnits != null)
                {
                    double midX = cx + size * 0.5, midY = cy + size * 0.5;
                    double arraybounds = GuiElement.scaled(100);
                    float textScale = itemRenderSize / (float)GuiElement.scaled(25.6);
                    // Right-aligns the count near the lower right of the icon, in the same place
                    // item stack counts are drawn, truncated to whole pixels.
                    float posX = (int)(midX + itemRenderSize + 1 - cell.gasUnits.Width);
                    float posY = (int)(midY + textScale * GuiElement.scaled(3) - GuiElement.scaled(4));
                    // Premultiplied blending is used only for this label and then switched back to
                    // normal blending.
                    capi.Render.GlToggleBlend(true, EnumBlendMode.PremultipliedAlpha);
                    capi.Render.Render2DLoadedTexture(cell.gasUnits, posX, posY, (int)arraybounds + 100);
                    capi.Render.GlToggleBlend(true);
                }
            }
            else
            {
                // Items are drawn centred in their cell at itemRenderSize.
                capi.Render.RenderItemstackToGui(cell.slot,
                    cx + size * 0.5, cy + size * 0.5, GuiElement.scaled(100),
                    itemRenderSize, -1, true, false, true);
            }
        }

        // tooltip for the hovered non-gas cell
        int mouseX = (int)(capi.Input.MouseX - renderX);
        // The mouse position is made relative to the render origin so it can be tested against the
        // bounds-relative cell rectangles.
        int mouseY = (int)(capi.Input.MouseY - renderY);
        foreach (Cell cell in cells)
        {
            if (cell.isGas) continue;
            // Gas cells never get tooltips; only item cells under the cursor that hold a stack do.
            if (cell.slot?.Itemstack != null
                && new LineRectangled(bounds.X + cell.dx, bounds.Y + cell.dy, size, size).PointInside(mouseX, mouseY))
            {
                RenderItemstackTooltip(cell.slot, renderX + mouseX, renderY + mouseY, deltaTime);
            }
        }
    }

    // ---- mouse -----------------------------------------------------------------------

    public override void OnMouseDown(MouseEvent args)
    {
        LineRectangled bounds = BoundsPerLine[0];
        foreach (Cell cell in cells)
        {
            if (cell.isGas) continue;
            // Uses the same cell rectangles as the tooltip test and passes the clicked cell's
            // recipe stack copy to the callback.
            if (cell.slot?.Itemstack != null
                && new LineRectangled(bounds.X + cell.dx, bounds.Y + cell.dy, size, size).PointInside(args.X, args.Y))
            {
                onStackClicked?.Invoke(cell.slot.Itemstack);
            }
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        // Only the text textures made in GasCell are owned per cell and freed here; the shared
        // smoke texture id is not released.
        foreach (Cell cell in cells)
        {
            cell.gasName?.Dispose();
            cell.gasUnits?.Dispose();
        }
    }

    private class Cell
    {
        public double dx, dy;
        /// <summary>
        /// Holds a clone so that rendering and tooltips never touch the recipe's own resolved
        /// stack.
        /// </summary>
        public DummySlot slot;      // non-gas: a resolved copy -> GUI pointers show
        public bool isGas;
        /// <summary>
        /// Null for item cells; gasUnits is also null when the gas quantity is exactly one unit.
        /// </summary>
        public LoadedTexture gasName;
        public LoadedTexture gasUnits;
    }
}
