/*
 * Draws wireframe outlines of a set of selection boxes around a debug target block, with one
 * chosen box drawn thicker and in its own color. Set converts the boxes through
 * SelectionBoxDebugState.GetPreviewWorldBoxes and stores them with the highlighted index. Clear
 * empties everything, so frames draw nothing. The renderer registers itself when constructed and
 * stays registered until Dispose.
 */
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using AlteVik.Shared.Util;

namespace AlteVik.Features.Debug;

internal sealed class SelectionBoxPreviewRenderer : IRenderer, IDisposable
{
	private readonly ICoreClientAPI capi;
	private SelectionBoxDebugTarget? target;
	private bool disposed;

	/// <summary>
	/// An order just above 0.5 in the Opaque stage, the stage the fill-bounds preview also uses.
	/// </summary>
	public double RenderOrder => 0.51;
	public int RenderRange => 48;

	private Cuboidf[] worldBoxes = Array.Empty<Cuboidf>();
	/// <summary>
	/// -1 means no box is highlighted. Any index outside the array has the same effect.
	/// </summary>
	private int selectedIndex = -1;

	public SelectionBoxPreviewRenderer(ICoreClientAPI capi)
	{
		this.capi = capi;
		capi.Event.RegisterRenderer(this, EnumRenderStage.Opaque, "bnb-selectionbox-preview");
	}

	public void Set(SelectionBoxDebugTarget target, Cuboidf[] boxes, int selectedIndex)
	{
		this.target = target;
		this.selectedIndex = selectedIndex;
		// A null target yields an empty list, which OnRenderFrame treats as nothing to draw.
		this.worldBoxes = target == null
			? Array.Empty<Cuboidf>()
			: SelectionBoxDebugState.GetPreviewWorldBoxes(target, boxes);
	}

	public void Clear()
	{
		target = null;
		worldBoxes = Array.Empty<Cuboidf>();
		selectedIndex = -1;
	}

	public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
	{
		// Skipped when there is no target, no boxes, or the camera is more than 48 blocks away,
		// compared squared (2304).
		if (target?.Position is null || worldBoxes.Length == 0) return;

		var origin = target.Position;
		var playerPos = capi.World.Player.Entity.CameraPos;
		if (origin.DistanceSqTo(playerPos.X, playerPos.Y, playerPos.Z) > RenderRange * RenderRange) return;

		var render = capi.Render;
		render.GLEnableDepthTest();
		render.GLDepthMask(false);
		render.GlToggleBlend(true, EnumBlendMode.Standard);

		for (int i = 0; i < worldBoxes.Length; i++)
		{
			var box = worldBoxes[i];
			int color = i == selectedIndex ? SelectedBoxColor : BoxColor;
			// The selected box gets width 2.5 and SelectedBoxColor; the others get 1.25 and
			// BoxColor. Width is set for each box because it is shared render state.
			render.LineWidth = i == selectedIndex ? 2.5f : 1.25f;
			DrawBox(render, origin, box, color);
		}

		// Restores the line width and the depth writes turned off above.
		render.LineWidth = 1.6f;
		render.GLDepthMask(true);
	}

	private static void DrawBox(IRenderAPI render, BlockPos origin, Cuboidf box, int color)
	{
		// Four bottom edges at Y1, four top edges at Y2, then four verticals, all relative to
		// origin.
		DrawLine(render, origin, box.X1, box.Y1, box.Z1, box.X2, box.Y1, box.Z1, color);
		DrawLine(render, origin, box.X2, box.Y1, box.Z1, box.X2, box.Y1, box.Z2, color);
		DrawLine(render, origin, box.X2, box.Y1, box.Z2, box.X1, box.Y1, box.Z2, color);
		DrawLine(render, origin, box.X1, box.Y1, box.Z2, box.X1, box.Y1, box.Z1, color);
		DrawLine(render, origin, box.X1, box.Y2, box.Z1, box.X2, box.Y2, box.Z1, color);
		DrawLine(render, origin, box.X2, box.Y2, box.Z1, box.X2, box.Y2, box.Z2, color);
		DrawLine(render, origin, box.X2, box.Y2, box.Z2, box.X1, box.Y2, box.Z2, color);
		DrawLine(render, origin, box.X1, box.Y2, box.Z2, box.X1, box.Y2, box.Z1, color);
		DrawLine(render, origin, box.X1, box.Y1, box.Z1, box.X1, box.Y2, box.Z1, color);
		DrawLine(render, origin, box.X2, box.Y1, box.Z1, box.X2, box.Y2, box.Z1, color);
		DrawLine(render, origin, box.X2, box.Y1, box.Z2, box.X2, box.Y2, box.Z2, color);
		DrawLine(render, origin, box.X1, box.Y1, box.Z2, box.X1, box.Y2, box.Z2, color);
	}

	private static void DrawLine(IRenderAPI render, BlockPos origin, float x1, float y1, float z1, float x2, float y2, float z2, int color)
	{
		render.RenderLine(origin, x1, y1, z1, x2, y2, z2, color);
	}

	public void Dispose()
	{
		if (disposed) return;
		disposed = true;
		capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
	}

	private static readonly int BoxColor = ColorUtil.ToRgba(210, 80, 210, 255);
	private static readonly int SelectedBoxColor = ColorUtil.ToRgba(255, 255, 120, 255);
}
