/*
 * Draws the items held in a block's drawer slots as meshes in the opaque render pass. Each stack's
 * pieces are placed by the slot box, how far the drawer is pulled out and the block's facing. A
 * subclass supplies the slots, meshes, alignment bounds and scale. Each frame the base class bails
 * out early when nothing is visible or the camera is out of range, prepares the standard shader
 * once, then builds a model matrix per piece. DrawerScatterUtil gives every piece a repeatable
 * offset and spin derived from block position, slot and piece index. DrawerTransformResolver
 * chooses a ModelTransform for a stack and turns it into a text tag for mesh caching.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Shared.Util;

/// <summary>
/// Size of an item mesh plus the point (X/Z center, bottom Y) that the renderer moves to the origin
/// before scaling.
/// </summary>
public readonly struct DrawerMeshBounds
{
	/// <summary>
	/// The sizes equal the 0.001 floor that GetFitScale divides by, and the anchor sits at the
	/// middle of the block floor.
	/// </summary>
	public static readonly DrawerMeshBounds Empty = new(0.5f, 0f, 0.5f, 0.001f, 0.001f, 0.001f);

	public DrawerMeshBounds(float centerX, float minY, float centerZ, float width, float height, float depth)
	{
		CenterX = centerX;
		MinY = minY;
		CenterZ = centerZ;
		Width = width;
		Height = height;
		Depth = depth;
	}

	public float CenterX { get; }
	public float MinY { get; }
	public float CenterZ { get; }
	public float Width { get; }
	public float Height { get; }
	public float Depth { get; }
}

public abstract class DrawerItemRendererBase : IRenderer
{
	private readonly ICoreClientAPI capi;

	protected DrawerItemRendererBase(ICoreClientAPI capi)
	{
		this.capi = capi;
		// The renderer receives frames as soon as it is constructed, and keeps receiving them
		// until Dispose unregisters it.
		capi.Event.RegisterRenderer(this, EnumRenderStage.Opaque);
	}

	protected abstract BlockPos Pos { get; }
	protected abstract int FirstSlotIndex { get; }
	protected abstract int SlotCount { get; }
	/// <summary>
	/// Number of consecutive slots sharing one drawer's travel; it must be above zero because slot
	/// offsets are divided by it.
	/// </summary>
	protected abstract int DrawerSectionsPerDrawer { get; }
	public Matrixf ModelMat { get; } = new();
	public virtual double RenderOrder => 0.5;
	public virtual int RenderRange => 48;
	protected virtual bool RotateAroundBlockCenter => false;
	protected virtual float FloorYOffset => 0.01f;

	public void RefreshState()
	{
	}

	protected abstract bool HasVisibleDrawerContents();
	protected abstract void EnsureUploadedMeshes();
	protected abstract ItemSlot GetSlot(int slotIndex);
	protected abstract float GetDrawerTravel(int drawerIndex);
	protected abstract MultiTextureMeshRef? GetMeshRef(int slotIndex);
	protected abstract DrawerMeshBounds GetAlignmentBounds(int slotIndex);
	protected abstract Cuboidf GetSlotBox(int slotIndex);
	protected abstract float GetFacingRotationRad();
	protected abstract float GetScale(ItemSlot slot, DrawerMeshBounds bounds, Cuboidf box);

	public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
	{
		if (!HasVisibleDrawerContents())
		{
			return;
		}

		var pos = Pos;
		var cam = capi.World.Player.Entity.CameraPos;
		// Squared distances avoid a square root; with the default range of 48 the limit is 2304.
		if (pos.DistanceSqTo(cam.X, cam.Y, cam.Z) > RenderRange * RenderRange)
		{
			return;
		}

		// Uploading happens only after the cheap visibility and range checks have passed.
		EnsureUploadedMeshes();

		var renderApi = capi.Render;
		var shaderProgram = renderApi.PreparedStandardShader(pos.X, pos.Y, pos.Z);
		var lightRgb = capi.World.BlockAccessor.GetLightRGBs(pos.X, pos.Y, pos.Z);

		// Back faces stay visible while culling is off; culling is switched back on after the slot
		// loop.
		renderApi.GlDisableCullFace();
		renderApi.GlToggleBlend(true);
		// The view matrix is centered on the camera, which is why every model matrix starts by
		// translating by block position minus camera position.
		shaderProgram.ViewMatrix = renderApi.CameraMatrixOriginf;
		shaderProgram.ProjectionMatrix = renderApi.CurrentProjectionMatrix;
		shaderProgram.RgbaLightIn = lightRgb;
		shaderProgram.ExtraGlow = 0;
		shaderProgram.TempGlowMode = 0;

		var firstSlotIndex = FirstSlotIndex;
		var lastSlotIndexExclusive = firstSlotIndex + SlotCount;
		for (var slotIndex = firstSlotIndex; slotIndex < lastSlotIndexExclusive; slotIndex++)
		{
			var slot = GetSlot(slotIndex);
			if (slot.Empty || slot.Itemstack == null)
			{
				continue;
			}

			// For example, with FirstSlotIndex 4 and 2 sections per drawer, slot 7 maps to drawer
			// (7 - 4) / 2 = 1.
			var drawerIndex = (slotIndex - firstSlotIndex) / DrawerSectionsPerDrawer;
			var drawerTravel = GetDrawerTravel(drawerIndex);
			// A drawer whose travel is 0.01 or less counts as closed, so its slots draw nothing.
			if (drawerTravel <= 0.01f)
			{
				continue;
			}

			var meshRef = GetMeshRef(slotIndex);
			if (meshRef == null || meshRef.Disposed || !meshRef.Initialized)
			{
				continue;
			}

			var bounds = GetAlignmentBounds(slotIndex);
			var box = GetSlotBox(slotIndex);
			var scale = GetScale(slot, bounds, box);
			var visiblePieces = GetVisiblePieces(slot);
			var centerX = (box.X1 + box.X2) * 0.5f;
			var floorY = box.Y1 + FloorYOffset;
			// The drawer's travel moves the contents along the slot's Z axis, so items follow the
			// drawer as it slides out.
			var centerZ = (box.Z1 + box.Z2) * 0.5f + drawerTravel;
			var slotWidth = box.X2 - box.X1;
			var slotDepth = box.Z2 - box.Z1;

			for (var pieceIndex = 0; pieceIndex < visiblePieces; pieceIndex++)
			{
				var offset = DrawerScatterUtil.GetOffset(pos, slotIndex, pieceIndex);
				ModelMat
					.Identity()
					.Translate(pos.X - cam.X, pos.Y - cam.Y, pos.Z - cam.Z);

				// The facing rotation pivots on the block center or on the floor center. Piece
				// offsets scale with slot width and depth in X and Z, but the Y offset is added in
				// blocks.
				if (RotateAroundBlockCenter)
				{
					ModelMat
						.Translate(0.5f, 0.5f, 0.5f)
						.RotateY(GetFacingRotationRad())
						.Translate(-0.5f, -0.5f, -0.5f)
						.Translate(centerX + offset.X * slotWidth, floorY + offset.Y, centerZ + offset.Z * slotDepth);
				}
				else
				{
					ModelMat
						.Translate(0.5f, 0f, 0.5f)
						.RotateY(GetFacingRotationRad())
						.Translate(centerX - 0.5f + offset.X * slotWidth, floorY + offset.Y, centerZ - 0.5f + offset.Z * slotDepth);
				}

				// Read right to left: the bounds anchor is moved to the origin, the mesh is scaled
				// uniformly, it is turned by the piece's jitter angle in degrees, and then it is
				// placed as above. ModelMat is rebuilt from Identity for every piece.
				shaderProgram.ModelMatrix = ModelMat
					.RotateYDeg(offset.W)
					.Scale(scale, scale, scale)
					.Translate(-bounds.CenterX, -bounds.MinY, -bounds.CenterZ)
					.Values;

				renderApi.RenderMultiTextureMesh(meshRef, "tex");
			}
		}

		// The shader is stopped once, after all pieces, because it was prepared only once per
		// frame.
		shaderProgram.Stop();
		renderApi.GlEnableCullFace();
	}

	public void Dispose()
	{
		capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
	}

	protected virtual int GetVisiblePieces(ItemSlot slot)
	{
		return 1;
	}

	protected static int GetStackVisiblePieces(ItemSlot slot)
	{
		// More full stacks show more pieces. For example, 100 items with a max stack of 64 give
		// ceil(1.5625) = 2 pieces. A missing max stack size counts as 64, and the result is
		// clamped to 1..MaxPieces.
		return Math.Clamp((int)Math.Ceiling((float)slot.StackSize / Math.Max(1, slot.Itemstack?.Collectible?.MaxStackSize ?? 64)), 1, DrawerScatterUtil.MaxPieces);
	}

	protected static float GetBenchScale(DrawerMeshBounds bounds, Cuboidf box)
	{
		// The bench target is small and flat: 40% of the slot width (at least 0.13), a fixed
		// height of 0.12, and 28% of the depth (at least 0.12).
		var targetWidth = Math.Max((box.X2 - box.X1) * 0.4f, 0.13f);
		var targetHeight = 0.12f;
		var targetDepth = Math.Max((box.Z2 - box.Z1) * 0.28f, 0.12f);
		return GetFitScale(bounds, targetWidth, targetHeight, targetDepth);
	}

	protected static float GetDrawerScale(DrawerMeshBounds bounds, Cuboidf box)
	{
		// The mesh fills 85% of each slot box dimension.
		var targetWidth = Math.Max((box.X2 - box.X1) * 0.85f, 0.001f);
		var targetHeight = Math.Max((box.Y2 - box.Y1) * 0.85f, 0.001f);
		var targetDepth = Math.Max((box.Z2 - box.Z1) * 0.85f, 0.001f);
		return GetFitScale(bounds, targetWidth, targetHeight, targetDepth);
	}

	private static float GetFitScale(DrawerMeshBounds bounds, float targetWidth, float targetHeight, float targetDepth)
	{
		// The smallest axis ratio wins, so the mesh fits inside all three targets while keeping
		// its proportions. For example, bounds 0.5×0.25×0.5 fitted into 0.4×0.12×0.3 give ratios
		// 0.8, 0.48 and 0.6, so the scale is 0.48.
		return Math.Min(targetWidth / Math.Max(bounds.Width, 0.001f), Math.Min(targetHeight / Math.Max(bounds.Height, 0.001f), targetDepth / Math.Max(bounds.Depth, 0.001f)));
	}
}

public static class DrawerScatterUtil
{
	/// <summary>
	/// One entry per piece index. X and Z are fractions of the slot width and depth, Y is in
	/// blocks, and W is a rotation in degrees. Piece 0 sits centered and unturned.
	/// </summary>
	private static readonly Vec4f[] BaseOffsets =
	{
		new(0f, 0f, 0f, 0f),
		new(-0.18f, 0.01f, -0.1f, -18f),
		new(0.18f, 0.015f, 0.08f, 14f)
	};

	public static int MaxPieces => BaseOffsets.Length;

	public static Vec4f GetOffset(BlockPos pos, int slotIndex, int pieceIndex)
	{
		// Piece indices past the table reuse the last entry, but the jitter hash still uses the
		// real index, so those pieces still get different jitter.
		var safeIndex = Math.Clamp(pieceIndex, 0, BaseOffsets.Length - 1);
		var baseOffset = BaseOffsets[safeIndex];
		// A different salt per component keeps the four jitters apart. The ranges are X ±0.05, Y
		// 0..0.012, Z ±0.06 and rotation ±9 degrees.
		var jitterX = Remap(GetUnitHash(pos, slotIndex, pieceIndex, 17), -0.05f, 0.05f);
		var jitterY = Remap(GetUnitHash(pos, slotIndex, pieceIndex, 43), 0f, 0.012f);
		var jitterZ = Remap(GetUnitHash(pos, slotIndex, pieceIndex, 71), -0.06f, 0.06f);
		var rotJitter = Remap(GetUnitHash(pos, slotIndex, pieceIndex, 101), -9f, 9f);
		return new Vec4f(baseOffset.X + jitterX, baseOffset.Y + jitterY, baseOffset.Z + jitterZ, baseOffset.W + rotJitter);
	}

	private static float GetUnitHash(BlockPos pos, int slotIndex, int pieceIndex, int salt)
	{
		unchecked
		{
			// Each input, times its own constant, is folded into a running uint. Unchecked
			// wraparound is intended here. The same inputs always give the same value across
			// frames.
			var hash = (uint)(-2128831035 ^ (pos.X * 73856093));
			hash = (hash * 16777619) ^ (uint)(pos.Y * 19349663);
			hash = (hash * 16777619) ^ (uint)(pos.Z * 83492791);
			hash = (hash * 16777619) ^ (uint)(slotIndex * 29791);
			hash = (hash * 16777619) ^ (uint)(pieceIndex * 1543);
			hash = (hash * 16777619) ^ (uint)salt;
			// Only the low 24 bits are kept and divided by 16777215, giving a value from 0 to 1
			// inclusive.
			return ((hash * 16777619) & 0x00FFFFFF) / 16777215f;
		}
	}

	private static float Remap(float value, float min, float max)
	{
		// Linear mapping: for example, 0.5 over -0.05..0.05 gives 0.
		return min + ((max - min) * value);
	}
}

public static class DrawerTransformResolver
{
	public const string SharedTransformKey = "inDrawerTransform";
	private const string SharedTransformKeyLower = "indrawerTransform";
	private const float DefaultDrawerYOffset = 0.1f;

	public static ModelTransform Resolve(ItemStack stack, params string[] legacyKeys)
	{
		if (TryResolveExplicit(stack, out var transform, legacyKeys))
		{
			return transform!;
		}

		// With no explicit transform, a default transform is used with Y lifted by 0.1.
		var fallback = new ModelTransform().Clone().EnsureDefaultValues();
		fallback.Translation.Y = DefaultDrawerYOffset;
		return fallback;
	}

	public static bool TryResolveExplicit(ItemStack stack, out ModelTransform? transform, params string[] legacyKeys)
	{
		// The first non-null transform wins. Item attributes are checked before collectible
		// attributes, and the camel-case key before the lower-case one.
		transform = stack.ItemAttributes?[SharedTransformKey].AsObject<ModelTransform>(null)
			?? stack.Collectible.Attributes?[SharedTransformKey].AsObject<ModelTransform>(null)
			?? stack.ItemAttributes?[SharedTransformKeyLower].AsObject<ModelTransform>(null)
			?? stack.Collectible.Attributes?[SharedTransformKeyLower].AsObject<ModelTransform>(null);
		if (transform != null)
		{
			// The caller receives a clone with default values filled in, so it may modify the
			// result.
			transform = CloneTransform(transform);
			return true;
		}

		// Legacy keys are tried in the order given, and blank keys are skipped.
		foreach (var legacyKey in legacyKeys)
		{
			if (string.IsNullOrWhiteSpace(legacyKey))
			{
				continue;
			}

			transform = stack.ItemAttributes?[legacyKey].AsObject<ModelTransform>(null)
				?? stack.Collectible.Attributes?[legacyKey].AsObject<ModelTransform>(null);
			if (transform != null)
			{
				transform = CloneTransform(transform);
				return true;
			}
		}

		transform = null;
		return false;
	}

	public static string GetCacheTag(ItemStack stack, params string[] legacyKeys)
	{
		var transform = Resolve(stack, legacyKeys) ?? new ModelTransform();
		transform.EnsureDefaultValues();
		return GetCacheTag(transform);
	}

	public static ModelTransform ResolveWithShelfFallback(ItemSlot slot, params string[] legacyKeys)
	{
		var stack = slot.Itemstack;
		if (stack == null)
		{
			var fallback = new ModelTransform().Clone().EnsureDefaultValues();
			fallback.Translation.Y = DefaultDrawerYOffset;
			return fallback;
		}

		if (TryResolveExplicit(stack, out var explicitTransform, legacyKeys))
		{
			return explicitTransform!;
		}

		// When no explicit or legacy key matches, the shelf display transform comes before the
		// plain default.
		var shelf = BlockBehaviorDisplay.GetDisplayableAttributes(slot, "shelf")?.Transform;
		if (shelf != null)
		{
			return CloneTransform(shelf);
		}

		var drawerFallback = new ModelTransform().Clone().EnsureDefaultValues();
		drawerFallback.Translation.Y = DefaultDrawerYOffset;
		return drawerFallback;
	}

	public static string GetShelfFallbackCacheTag(ItemSlot slot, params string[] legacyKeys)
	{
		return GetCacheTag(ResolveWithShelfFallback(slot, legacyKeys));
	}

	/// <summary>
	/// Only the X component of the scale is read and treated as a uniform scale.
	/// </summary>
	public static float GetUserUniformScale(ItemSlot slot, params string[] legacyKeys)
	{
		var transform = ResolveWithShelfFallback(slot, legacyKeys);
		transform.EnsureDefaultValues();
		return transform.ScaleXYZ.X;
	}

	/// <summary>
	/// Only rotation and origin reach the mesh, because translation and scale are zeroed during the
	/// call. Their original values are then put back, so the transform leaves with the same
	/// translation and scale.
	/// </summary>
	public static void ApplyMeshTransformWithoutRenderComponents(MeshData mesh, ModelTransform transform)
	{
		transform.EnsureDefaultValues();
		var translation = transform.Translation.Clone();
		var scale = transform.ScaleXYZ.Clone();
		transform.Translation.Set(0f, 0f, 0f);
		transform.ScaleXYZ.Set(1f, 1f, 1f);
		mesh.ModelTransform(transform);
		transform.Translation = translation;
		transform.ScaleXYZ = scale;
	}

	/// <summary>
	/// The tag holds 12 numbers separated by '|', each with up to three decimals in invariant
	/// culture. For example, translation (0, 0.1, 0), no rotation, origin 0.5 on every axis and
	/// scale 1 give "0|0.1|0|0|0|0|0.5|0.5|0.5|1|1|1". Values that differ by less than the rounding
	/// step share a tag.
	/// </summary>
	private static string GetCacheTag(ModelTransform transform)
	{
		var builder = new System.Text.StringBuilder();
		Append(builder, transform.Translation.X);
		Append(builder, transform.Translation.Y);
		Append(builder, transform.Translation.Z);
		Append(builder, transform.Rotation.X);
		Append(builder, transform.Rotation.Y);
		Append(builder, transform.Rotation.Z);
		Append(builder, transform.Origin.X);
		Append(builder, transform.Origin.Y);
		Append(builder, transform.Origin.Z);
		Append(builder, transform.ScaleXYZ.X);
		Append(builder, transform.ScaleXYZ.Y);
		Append(builder, transform.ScaleXYZ.Z);
		return builder.ToString();
	}

	private static ModelTransform CloneTransform(ModelTransform transform)
	{
		return transform.Clone().EnsureDefaultValues();
	}

	private static void Append(System.Text.StringBuilder builder, float value)
	{
		if (builder.Length > 0)
		{
			builder.Append('|');
		}
		builder.Append(value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
	}
}
