/*
 * Client dialog where a player names a coin and paints a 16 by 16 design, stored as one ushort per
 * row in _voxelMap through the bit helpers. OnDrawGrid paints each square and records the square
 * under the mouse in _hoverIndexes. The mouse handlers act on those indexes, so a toggle hits the
 * square found by the last draw. A press and drag sets every swept square to the state the first
 * square was switched to, with _swipedPositions letting each square change once per drag. Create
 * passes a new CoinType to the mod system only when the active hotbar slot holds a trussell
 * without a coinType attribute.
 */
using System;
using Coinage.Classes;
using Coinage.Database.Entities;
using Coinage.Extensions;
using Coinage.Items;
using Coinage.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Datastructures;

namespace Coinage.Gui;

internal class GuiCoinDesigner : GuiDialog
{
    static int ShortBitsCount => 16;
    static int GridGutterSize => 2;
    static int GridBoxSize => 20;

    string _coinName = "";
    ushort[] _voxelMap = new ushort[ShortBitsCount];
    GuiElementCustomDraw? _grid;
    int _mouseX;
    int _mouseY;
    /// <summary>
    /// Keeps the empty-name warning hidden while typing until a non-blank name has been entered
    /// once.
    /// </summary>
    bool _hadNameAtSomePoint;
    bool _showNameError;
    FastVec2i _hoverIndexes;
    bool _mouseIsDown;
    bool _togglingSquaresOn;
    /// <summary>
    /// Marks squares already set during the current drag; it is cleared on mouse up and on close.
    /// </summary>
    readonly bool[,] _swipedPositions = new bool[ShortBitsCount, ShortBitsCount];

    readonly Cairo.Color[] gridColors = [
        new Cairo.Color(0.23, 0.20, 0.19), // Background
        new Cairo.Color(0.9, 0.9, 0.9), // Checked
        new Cairo.Color(0, 0.5, 0.5), // Hovering
        new Cairo.Color(0.5, 0.8, 0.8) // Hovering and checked
    ];

    public override bool UnregisterOnClose => true;

    public GuiCoinDesigner(ICoreClientAPI capi) : base(capi)
    {
        SetupDialog();
    }

    public override string ToggleKeyCombinationCode => "coindesignerkeycombo";

    /// <summary>
    /// Also serves as the redraw path: the whole composer is rebuilt, so the warning text exists
    /// only if _showNameError was true at build time, and the name field is refilled from
    /// _coinName.
    /// </summary>
    private void SetupDialog()
    {
        var fontHeight = 30;
        var pad = GuiStyle.ElementToDialogPadding;

        var bgBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);

        // With 16 boxes of 20 and 15 gutters of 2, the grid is 16*20 + 15*2 = 350 units wide and
        // tall.
        var gridSize = GridBoxSize * ShortBitsCount + GridGutterSize * (ShortBitsCount - 1);

        var nameInputBounds = ElementBounds.Fixed(5, pad, gridSize, fontHeight);
        var nameErrorTextBounds = ElementBounds.Fixed(5, pad + fontHeight, gridSize, pad);
        var canvasBounds = ElementBounds.Fixed(5, pad * 2 + fontHeight, gridSize, gridSize).WithFixedPadding(GridGutterSize);
        var submitButtonBounds = ElementBounds.Fixed(gridSize + pad, (gridSize / 2) - (fontHeight / 2) + fontHeight + pad, 120, fontHeight);
        var resetButtonBounds = ElementBounds.Fixed(gridSize + pad, gridSize + pad * 2, 120, fontHeight);

        var outsideBounds = ElementBounds.Fixed(0, 0, 500, gridSize + 63).WithFixedPadding(14, 30);

        var errorMsgFont = CairoFont.WhiteDetailText();
        errorMsgFont.Color = [1.0, 0.2, 0.2, 1.0];

        ClearComposers();

        SingleComposer = capi.Gui.CreateCompo("coindesigner", bgBounds)
            .AddShadedDialogBG(outsideBounds)
            .AddDialogTitleBar(LangUtils.Get("designer-title"), OnClose)
            .BeginChildElements(outsideBounds)
                .AddTextInput(nameInputBounds, HandleChangeCoinName, null, "coinName")
                .AddDynamicCustomDraw(canvasBounds, OnDrawGrid, "grid")
                .AddButton(LangUtils.Get("designer-btn-create"), HandleCreateCoin, submitButtonBounds, EnumButtonStyle.Normal, "createButton")
                .AddButton(LangUtils.Get("designer-btn-reset"), HandleResetDesign, resetButtonBounds, EnumButtonStyle.Normal, "resetButton")
                .AddIf(_showNameError)
                    .AddDynamicText(LangUtils.Get("designer-empty-name-warning"), errorMsgFont, nameErrorTextBounds, "nameError")
                .EndIf()
            .EndChildElements()
            .Compose();

        var nameInput = SingleComposer.GetTextInput("coinName");
        nameInput.SetPlaceHolderText(LangUtils.Get("designer-name-placeholder"));
        nameInput.SetValue(_coinName, true);

        _grid = SingleComposer.GetCustomDraw("grid");
    }

    private void HandleChangeCoinName(string value)
    {
        // The name is stored trimmed, so a name made only of spaces counts as empty.
        var trimmedValue = value.Trim();

        if (trimmedValue.Length > 0 && !_hadNameAtSomePoint)
        {
            _hadNameAtSomePoint = true;
        }

        // A redraw is queued only when the warning's visibility changes, because each redraw
        // rebuilds the dialog.
        if (trimmedValue.Length > 0 && _showNameError)
        {
            _showNameError = false;
            Redraw();
        }
        else if (trimmedValue.Length == 0 && !_showNameError && _hadNameAtSomePoint)
        {
            _showNameError = true;
            Redraw();
        }

        _coinName = trimmedValue;
    }

    private bool HandleCreateCoin()
    {
        // Pressing create with an empty name always shows the warning, even if no name was ever
        // typed.
        if (_coinName.Length == 0)
        {
            _showNameError = true;
            Redraw();
            return false;
        }

        _showNameError = false;
        Redraw();

        var slot = capi.World.Player.InventoryManager.ActiveHotbarSlot;

        // TryGetLong gives null when the attribute is missing. A design is submitted only for a
        // trussell in the active hotbar slot without a coinType attribute; otherwise a chat error
        // is shown.
        if (slot?.Itemstack?.Item is ItemTrussell && slot.Itemstack.Attributes.TryGetLong("coinType") == null)
        {
            var coinType = new CoinType
            {
                Name = _coinName,
                CreatedBy = capi.World.Player.PlayerName,
                VoxelMap = _voxelMap
            };

            capi.ModLoader.GetModSystem<CoinageModSystem>(true).CreateCoinType(coinType);

            OnClose();
            return true;
        }

        capi.ShowChatMessage(LangUtils.Get("designer-missing-trussel-error"));

        return false;
    }

    private bool HandleResetDesign()
    {
        // Clearing the name through HandleChangeCoinName shows the empty-name warning if a name
        // had been entered before.
        HandleChangeCoinName("");

        _voxelMap = new ushort[ShortBitsCount];

        Redraw();

        return true;
    }

    private void OnDrawGrid(Cairo.Context ctx, Cairo.ImageSurface surface, ElementBounds currentBounds)
    {
        ctx.Save();
        ctx.LineWidth = 1;

        // 256 is 16*16, and i walks row by row, so i = 37 gives x = 5 and y = 2.
        for (int i = 0; i < 256; i++)
        {
            var x = i % ShortBitsCount;
            var y = i / ShortBitsCount;

            // Each box starts at half a gutter plus x times 22 units, so x = 5 sits at 1 + 110 =
            // 111 before scaling.
            var xOffset = GuiElement.scaled(GridGutterSize / 2 + (x * (GridBoxSize + GridGutterSize)));
            var yOffset = GuiElement.scaled(GridGutterSize / 2 + (y * (GridBoxSize + GridGutterSize)));
            var size = GuiElement.scaled(GridBoxSize);

            ctx.Rectangle(xOffset, yOffset, size, size);

            var isChecked = GetSquareState(x, y);
            var absoluteX = currentBounds.renderX + xOffset;
            var absoluteY = currentBounds.renderY + yOffset;
            // Hover is tested in absolute render coordinates, the same space as the mouse position
            // stored by OnMouseMove.
            var isMouseHovering = _mouseX >= absoluteX && _mouseX <= absoluteX + size && _mouseY >= absoluteY && _mouseY <= absoluteY + size;

            // When the mouse is over no square, _hoverIndexes keeps the last square found.
            if (isMouseHovering)
            {
                _hoverIndexes.X = x;
                _hoverIndexes.Y = y;
            }

            ctx.SetSourceColor(isMouseHovering ? (isChecked ? gridColors[3] : gridColors[2]) : (isChecked ? gridColors[1] : gridColors[0]));

            // Unchecked squares get a dark outline over their fill, while checked squares are only
            // filled.
            if (!isChecked)
            {
                ctx.FillPreserve();
                ctx.SetSourceColor(new Cairo.Color(0.10, 0.10, 0.09));
                ctx.Stroke();
            }
            else
            {
                ctx.Fill();
            }
        }

        ctx.Restore();
    }

    void ToggleSquareState(int x, int y)
    {
        _voxelMap.ToggleBit(x, y);
    }

    void SetSquareState(int x, int y, bool isChecked)
    {
        // Toggles only when the state differs, which turns the XOR toggle into a set to a given
        // state.
        if (GetSquareState(x, y) != isChecked)
        {
            ToggleSquareState(x, y);
        }
    }

    bool GetSquareState(int x, int y)
    {
        return _voxelMap.HasBitSet(x, y);
    }

    public override void OnMouseMove(MouseEvent args)
    {
        if (_grid!.IsPositionInside(args.X, args.Y))
        {
            _mouseX = args.X;
            _mouseY = args.Y;

            // During a drag each square is set once to _togglingSquaresOn. _hoverIndexes here
            // still comes from the previous draw.
            if (_mouseIsDown && !_swipedPositions[_hoverIndexes.X, _hoverIndexes.Y])
            {
                _swipedPositions[_hoverIndexes.X, _hoverIndexes.Y] = true;
                SetSquareState(_hoverIndexes.X, _hoverIndexes.Y, _togglingSquaresOn);
            }

            _grid.Redraw();
        }

        base.OnMouseMove(args);
    }

    public override void OnMouseDown(MouseEvent args)
    {
        if (args.Button == EnumMouseButton.Left && _grid!.IsPositionInside(args.X, args.Y))
        {
            _mouseIsDown = true;
            _swipedPositions[_hoverIndexes.X, _hoverIndexes.Y] = true;
            // The first square decides the drag direction: pressing an unchecked square turns
            // swept squares on, and pressing a checked one turns them off.
            _togglingSquaresOn = !GetSquareState(_hoverIndexes.X, _hoverIndexes.Y);

            ToggleSquareState(_hoverIndexes.X, _hoverIndexes.Y);

            _grid.Redraw();
        }

        base.OnMouseDown(args);
    }

    public override void OnMouseUp(MouseEvent args)
    {
        // Releasing the button anywhere ends the drag and forgets the swept squares, so the next
        // drag can change them again.
        _mouseIsDown = false;
        Array.Clear(_swipedPositions, 0, _swipedPositions.Length);

        base.OnMouseUp(args);
    }

    private void OnClose()
    {
        _mouseIsDown = false;
        Array.Clear(_swipedPositions, 0, _swipedPositions.Length);
        TryClose();
    }

    private void Redraw()
    {
        // Queued on the main thread; it rebuilds the whole dialog through SetupDialog, including
        // the text input.
        capi.Event.EnqueueMainThreadTask(SetupDialog, "setupcoindesignergui");
    }
}
