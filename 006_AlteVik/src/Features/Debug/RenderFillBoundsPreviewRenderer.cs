/*
 * Draws a client-side preview of a sloped, rotated box at a target block: a blended filled mesh
 * plus a twelve-edge outline. Set stores the target and a copy of the pose and uploads a new mesh;
 * Clear drops both and frees the mesh. Each frame the eight corners are recomputed into a shared
 * array for the outline, while the fill reuses the mesh built during Set. Corners start from the
 * pose box, are tilted along Z by the surface pitch, rotated about the box center, and then turned
 * for the target's facing.
 */
using AlteVik.Shared.Util;
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace AlteVik.Features.Debug;

internal sealed class RenderFillBoundsPreviewRenderer : IRenderer, IDisposable
{
	private readonly ICoreClientAPI capi;
	private bool disposed;
	private MeshRef? fillMeshRef;
	private RenderFillBoundsTarget? target;
	private RenderFillBoundsPose? pose;
	public double RenderOrder => 0.5;
	public int RenderRange => 48;

	/// <summary>
	/// Scratch array holding corners 0-3 (bottom) and 4-7 (top) in matching order. BuildCorners
	/// writes it; DrawEdge and AddFace read it.
	/// </summary>
	private readonly Vec3f[] corners = new Vec3f[8];

	public RenderFillBoundsPreviewRenderer(ICoreClientAPI capi)
	{
		this.capi = capi;
		// Registering here makes the renderer live as soon as it is constructed. Only Dispose
		// unregisters it.
		capi.Event.RegisterRenderer(this, EnumRenderStage.Opaque, "bnb-fillbounds-preview");
	}

	public void Set(RenderFillBoundsTarget target, RenderFillBoundsPose pose)
	{
		this.target = target;
		// The pose is cloned, so later edits by the caller do not move the preview until Set runs
		// again. The target is kept by reference.
		this.pose = pose.Clone();
		RebuildFillMesh();
	}

	public void Clear()
	{
		target = null;
		pose = null;
		DisposeFillMesh();
	}

	public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
	{
		if (target?.Position is null || pose is null)
		{
			return;
		}

		var origin = target.Position;
		var playerPos = capi.World.Player.Entity.CameraPos;
		// Squared distances avoid a square root: 48 blocks becomes 2304.
		if (origin.DistanceSqTo(playerPos.X, playerPos.Y, playerPos.Z) > RenderRange * RenderRange)
		{
			return;
		}

		BuildCorners(target, pose, corners);

		var render = capi.Render;
		render.GLEnableDepthTest();
		// Depth testing stays on but depth writes are off during the blended fill and lines. The
		// end of the method turns writes back on and resets line width to 1.6.
		render.GLDepthMask(false);
		render.GlToggleBlend(true, EnumBlendMode.Standard);

		RenderFillMesh(render, origin, playerPos);

		render.LineWidth = 2.0f;

		// Bottom ring 0-1-2-3, then top ring 4-5-6-7, then the four verticals joining corner i to
		// corner i+4.
		DrawEdge(render, origin, 0, 1, OutlineColor);
		DrawEdge(render, origin, 1, 2, OutlineColor);
		DrawEdge(render, origin, 2, 3, OutlineColor);
		DrawEdge(render, origin, 3, 0, OutlineColor);
		DrawEdge(render, origin, 4, 5, OutlineColor);
		DrawEdge(render, origin, 5, 6, OutlineColor);
		DrawEdge(render, origin, 6, 7, OutlineColor);
		DrawEdge(render, origin, 7, 4, OutlineColor);

		DrawEdge(render, origin, 0, 4, OutlineColor);
		DrawEdge(render, origin, 1, 5, OutlineColor);
		DrawEdge(render, origin, 2, 6, OutlineColor);
		DrawEdge(render, origin, 3, 7, OutlineColor);

		render.LineWidth = 1.6f;
		render.GLDepthMask(true);
	}

	private void RenderFillMesh(IRenderAPI render, BlockPos origin, Vec3d camPos)
	{
		// Nothing is drawn until Set has uploaded a mesh.
		if (fillMeshRef is null || !fillMeshRef.Initialized)
		{
			return;
		}

		var shader = capi.Shader.GetProgram(23);
		shader.Use();
		render.BindTexture2d(0);
		// Culling is off so every face shows no matter which side it is seen from.
		render.GlDisableCullFace();
		render.GlPushMatrix();
		render.GlLoadMatrix(render.CameraMatrixOrigin);
		// Translating by block origin minus camera position places the block-local vertices at the
		// target relative to the camera-origin matrix.
		render.GlTranslate((float)(origin.X - camPos.X), (float)(origin.Y - camPos.Y), (float)(origin.Z - camPos.Z));
		shader.UniformMatrix("projectionMatrix", render.CurrentProjectionMatrix);
		shader.UniformMatrix("modelViewMatrix", render.CurrentModelviewMatrix);
		render.RenderMesh(fillMeshRef);
		render.GlPopMatrix();
		render.GlEnableCullFace();
		shader.Stop();
	}

	private void DrawEdge(IRenderAPI render, BlockPos origin, int first, int second, int color)
	{
		var a = corners[first];
		var b = corners[second];
		render.RenderLine(origin, a.X, a.Y, a.Z, b.X, b.Y, b.Z, color);
	}

	private static void BuildCorners(RenderFillBoundsTarget target, RenderFillBoundsPose pose, Vec3f[] output)
	{
		Cuboidf box = pose.Box;
		// Height is clamped to 0.001, so a flat or inverted box still gets a top separate from its
		// bottom.
		float height = Math.Max(box.Y2 - box.Y1, 0.001f);
		float centerX = (box.X1 + box.X2) * 0.5f;
		float centerY = (box.Y1 + box.Y2) * 0.5f;
		float centerZ = (box.Z1 + box.Z2) * 0.5f;
		// The tangent of the pitch is the Y change per unit of Z; for example, 45 degrees gives 1.
		float slope = MathF.Tan(pose.SurfacePitchDeg * GameMath.DEG2RAD);
		Vec3f center = new(centerX, centerY, centerZ);

		output[0] = BuildCorner(box.X1, box.Z1, box.Y1, height, centerZ, slope, false);
		output[1] = BuildCorner(box.X2, box.Z1, box.Y1, height, centerZ, slope, false);
		output[2] = BuildCorner(box.X2, box.Z2, box.Y1, height, centerZ, slope, false);
		output[3] = BuildCorner(box.X1, box.Z2, box.Y1, height, centerZ, slope, false);
		output[4] = BuildCorner(box.X1, box.Z1, box.Y1, height, centerZ, slope, true);
		output[5] = BuildCorner(box.X2, box.Z1, box.Y1, height, centerZ, slope, true);
		output[6] = BuildCorner(box.X2, box.Z2, box.Y1, height, centerZ, slope, true);
		output[7] = BuildCorner(box.X1, box.Z2, box.Y1, height, centerZ, slope, true);

		// The pose rotation happens first, about the unrotated box center, and the facing turn
		// comes after it.
		for (int i = 0; i < output.Length; i++)
		{
			output[i] = RotateAroundCenter(output[i], center, pose);
			output[i] = RotateForFacing(output[i], target.Facing);
		}
	}

	private static Vec3f BuildCorner(float x, float z, float yBase, float height, float centerZ, float slope, bool top)
	{
		// Y shifts by the distance from the Z center times the slope. With Z1 0, Z2 1 and slope 1,
		// the Z1 corners drop 0.5 and the Z2 corners rise 0.5; X has no effect.
		float y = yBase + (z - centerZ) * slope;
		if (top)
		{
			y += height;
		}

		return new Vec3f(x, y, z);
	}

	private static Vec3f RotateAroundCenter(Vec3f point, Vec3f center, RenderFillBoundsPose pose)
	{
		float x = point.X - center.X;
		float y = point.Y - center.Y;
		float z = point.Z - center.Z;

		// Applied in fixed order X, then Y, then Z, all in degrees. A different order gives
		// different results for combined angles.
		RotateX(ref y, ref z, pose.RotX);
		RotateY(ref x, ref z, pose.RotY);
		RotateZ(ref x, ref y, pose.RotZ);

		return new Vec3f(x + center.X, y + center.Y, z + center.Z);
	}

	private static void RotateX(ref float y, ref float z, float degrees)
	{
		// Angles under 0.001 degrees count as zero and leave the point unchanged.
		if (Math.Abs(degrees) < 0.001f) return;
		float radians = degrees * GameMath.DEG2RAD;
		float sin = MathF.Sin(radians);
		float cos = MathF.Cos(radians);
		float yy = y * cos - z * sin;
		z = y * sin + z * cos;
		y = yy;
	}

	private static void RotateY(ref float x, ref float z, float degrees)
	{
		if (Math.Abs(degrees) < 0.001f) return;
		float radians = degrees * GameMath.DEG2RAD;
		float sin = MathF.Sin(radians);
		float cos = MathF.Cos(radians);
		float xx = x * cos + z * sin;
		z = -x * sin + z * cos;
		x = xx;
	}

	private static void RotateZ(ref float x, ref float y, float degrees)
	{
		if (Math.Abs(degrees) < 0.001f) return;
		float radians = degrees * GameMath.DEG2RAD;
		float sin = MathF.Sin(radians);
		float cos = MathF.Cos(radians);
		float xx = x * cos - y * sin;
		y = x * sin + y * cos;
		x = xx;
	}

	private static Vec3f RotateForFacing(Vec3f point, string facing)
	{
		int turns = BlockBoxUtil.FacingQuarterTurnsClockwise(facing);
		float x = point.X;
		float z = point.Z;

		// Each turn maps (x, z) to (1 - z, x), a quarter turn about (0.5, 0.5). For example, (0,
		// 0) becomes (1, 0) after one turn. Y is kept.
		for (int i = 0; i < turns; i++)
		{
			float oldX = x;
			x = 1f - z;
			z = oldX;
		}

		return new Vec3f(x, point.Y, z);
	}

	private void RebuildFillMesh()
	{
		DisposeFillMesh();
		if (target?.Position is null || pose is null)
		{
			return;
		}

		BuildCorners(target, pose, corners);

		// Six quads of four vertices give 24 vertices and 36 indices, matching the sizes passed
		// here.
		var mesh = new MeshData(24, 36, false, false, true, true);
		mesh.SetMode(EnumDrawMode.Triangles);
		// Faces are added bottom, top, then the four sides. The top lists its corners in reverse,
		// giving it the opposite winding to the bottom.
		AddFace(mesh, 0, 1, 2, 3);
		AddFace(mesh, 4, 7, 6, 5);
		AddFace(mesh, 0, 4, 5, 1);
		AddFace(mesh, 1, 5, 6, 2);
		AddFace(mesh, 2, 6, 7, 3);
		AddFace(mesh, 3, 7, 4, 0);
		fillMeshRef = capi.Render.UploadMesh(mesh);
	}

	private void AddFace(MeshData mesh, int a, int b, int c, int d)
	{
		// Each quad gets four vertices of its own, split into triangles (a, b, c) and (a, c, d)
		// counted from the first new vertex index.
		int index = mesh.VerticesCount;
		AddVertex(mesh, corners[a]);
		AddVertex(mesh, corners[b]);
		AddVertex(mesh, corners[c]);
		AddVertex(mesh, corners[d]);
		mesh.AddIndices(index, index + 1, index + 2, index, index + 2, index + 3);
	}

	private static readonly int FillColor = ColorUtil.ToRgba(72, 62, 224, 255);


	private static void AddVertex(MeshData mesh, Vec3f point)
	{
		mesh.AddVertexSkipTex(point.X, point.Y, point.Z, FillColor);
	}

	private void DisposeFillMesh()
	{
		fillMeshRef?.Dispose();
		fillMeshRef = null;
	}

	private static readonly int OutlineColor = ColorUtil.ToRgba(230, 255, 238, 64);


	public void Dispose()
	{
		// Repeat calls are ignored, so disposing twice is harmless.
		if (disposed)
		{
			return;
		}

		disposed = true;
		DisposeFillMesh();
		capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
	}
}
