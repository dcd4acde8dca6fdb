/*
 * Draws the cooking container on a chef's counter burner, with an optional lid, on the client.
 * Refresh frees the previous meshes and then takes the first path that succeeds: a cached
 * meal-in-container mesh, a container with the output stack fitted inside it, a generic block or
 * item mesh, or the clay pot body and lid shapes. Its results are stored in potWithFoodRef, potRef
 * and lidRef, plus three flags. OnRenderFrame reads those flags to pick the vertical correction
 * and the lid placement. Refresh has to be called again after the burner slots change, and Dispose
 * releases the uploaded meshes.
 */
using System;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.ChefsCounter;

internal sealed class ChefsCounterBurnerRenderer : IRenderer
{
	private const float BurnerPotBaseYOffset = 0.0625f;
	/// <summary>
	/// Both corrections are used only when the body mesh is not generic; generic meshes already
	/// carry ApplyBurnerDefaultTransforms placement and get a correction of zero.
	/// </summary>
	private const float BurnerOutputPotYOffsetCorrection = -0.4875f;
	private const float BurnerCookingPotYOffsetCorrection = -0.4875f;
	/// <summary>
	/// Height that an output mesh is scaled to when it is fitted inside a container.
	/// </summary>
	private const float CompatContentTargetHeight = 0.11f;
	/// <summary>
	/// Only 90% of the content width and depth is filled, so the output mesh sits inside the
	/// container walls.
	/// </summary>
	private const float CompatContentInset = 0.9f;
	/// <summary>
	/// These three attribute names are read from item attributes first and then from collectible
	/// attributes, through TryGetAssetLocation.
	/// </summary>
	private const string BurnerLidShapeAttribute = "onChefsCounterBurnerLidShape";
	private const string BurnerContentShapeAttribute = "onChefsCounterBurnerContentShape";
	private const string BurnerContentTextureAttribute = "onChefsCounterBurnerContentTexture";

	private readonly ICoreClientAPI capi;
	private readonly BlockEntityChefsCounter owner;
	private readonly Matrixf modelMat = new();
	/// <summary>
	/// Comes from MealMeshCache, and DisposeMeshes only clears it, never disposes it.
	/// </summary>
	private MultiTextureMeshRef? potWithFoodRef;
	private MultiTextureMeshRef? potRef;
	private MultiTextureMeshRef? lidRef;
	/// <summary>
	/// Set by Refresh and read every frame: the output side gets its own correction and is never
	/// drawn with a lid.
	/// </summary>
	private bool isInOutputSlot;
	private bool isGenericInputMesh;
	private bool isGenericLidMesh;

	public double RenderOrder => 0.5;
	public int RenderRange => 24;

	public ChefsCounterBurnerRenderer(ICoreClientAPI capi, BlockEntityChefsCounter owner)
	{
		this.capi = capi;
		this.owner = owner;
	}

	public void Refresh()
	{
		// Frees the old meshes and resets the generic flags, so an empty slot or a failed path
		// leaves nothing to draw.
		DisposeMeshes();
		var slot = owner.GetBurnerRenderSlot();
		if (slot?.Itemstack is not ItemStack stack)
		{
			return;
		}

		isInOutputSlot = owner.IsBurnerOutputSlot(slot);
		// A meal container with servings takes priority over every other path.
		if (TryUploadMealMesh(stack))
		{
			return;
		}

		// A non-container output that sits next to a container in the input slot is drawn inside
		// that container, not on its own.
		if (isInOutputSlot && TryUploadOutputInInputContainerMesh(slot))
		{
			return;
		}

		if (isInOutputSlot)
		{
			if (TryGenFallbackOutputMesh(stack, out var outputMesh))
			{
				// An output that is itself a cooking container gets the burner placement and
				// attribute-defined contents. Any other output is uploaded untransformed and gets
				// the output-slot Y correction.
				if (ChefsCounterCookingContainerUtil.IsBurnerCookingContainer(stack))
				{
					owner.ApplyBurnerDefaultTransforms(slot, outputMesh!);
					TryAddCompatContentMesh(stack, outputMesh!);
					isGenericInputMesh = true;
				}
				potRef = capi.Render.UploadMultiTextureMesh(outputMesh);
			}
			return;
		}

		// A non-container in the input slot draws nothing.
		if (!ChefsCounterCookingContainerUtil.IsBurnerCookingContainer(stack))
		{
			return;
		}

		// Non-vanilla containers use their own block or item mesh, plus an optional lid shape
		// taken from attributes.
		if (!ChefsCounterCookingContainerUtil.IsVanillaCookingContainer(stack))
		{
			if (TryGenFallbackOutputMesh(stack, out var inputMesh))
			{
				owner.ApplyBurnerDefaultTransforms(slot, inputMesh!);
				potRef = capi.Render.UploadMultiTextureMesh(inputMesh);
				isGenericInputMesh = true;
			}
			if (TryGenCompatShapeMesh(stack, BurnerLidShapeAttribute, out var compatLidMesh))
			{
				owner.ApplyBurnerDefaultTransforms(slot, compatLidMesh!);
				lidRef = capi.Render.UploadMultiTextureMesh(compatLidMesh);
				isGenericLidMesh = true;
			}
			return;
		}

		// If the stack's block is not already a cooked container, the "cooked" variant of its code
		// is looked up, so the pot shapes get textured from that block.
		var cookedContainerBlock = (stack.Block as BlockCookedContainer)
			?? capi.World.GetBlock(stack.Collectible.CodeWithVariant("type", "cooked")) as BlockCookedContainer;
		if (cookedContainerBlock == null)
		{
			return;
		}

		var bodyShape = Shape.TryGet(capi, new AssetLocation("shapes/block/clay/pot-opened-empty.json"));
		var lidShape = Shape.TryGet(capi, new AssetLocation("shapes/block/clay/pot-part-lid.json"));
		if (bodyShape == null || lidShape == null)
		{
			return;
		}

		capi.Tesselator.TesselateShape(cookedContainerBlock, bodyShape, out var potMesh);
		capi.Tesselator.TesselateShape(cookedContainerBlock, lidShape, out var vanillaLidMesh);
		potRef = capi.Render.UploadMultiTextureMesh(potMesh);
		lidRef = capi.Render.UploadMultiTextureMesh(vanillaLidMesh);
	}

	private bool TryGenFallbackOutputMesh(ItemStack stack, out MeshData mesh)
	{
		mesh = null!;
		if (stack.Class == EnumItemClass.Block && stack.Block is Block block)
		{
			// Clone keeps the later MatrixTransform and AddMeshData calls from changing the
			// tesselator manager's shared default mesh.
			mesh = capi.TesselatorManager.GetDefaultBlockMesh(block).Clone();
			// A mesh with no vertices counts as a failure, so callers move on to the next path.
			return mesh.VerticesCount > 0;
		}

		if (stack.Class == EnumItemClass.Item && stack.Item is Item item)
		{
			capi.Tesselator.TesselateItem(item, out mesh);
			return mesh.VerticesCount > 0;
		}

		return false;
	}

	private bool TryUploadOutputInInputContainerMesh(ItemSlot outputSlot)
	{
		var outputStack = outputSlot.Itemstack;
		// The output must not be a container, and the input must hold one; otherwise Refresh tries
		// the plain output fallback instead.
		if (outputStack == null || ChefsCounterCookingContainerUtil.IsBurnerCookingContainer(outputStack))
		{
			return false;
		}

		var containerSlot = owner.GetBurnerInputSlot();
		var containerStack = containerSlot?.Itemstack;
		if (containerSlot == null || containerStack == null || !ChefsCounterCookingContainerUtil.IsBurnerCookingContainer(containerStack))
		{
			return false;
		}

		if (!TryGenFallbackOutputMesh(containerStack, out var containerMesh))
		{
			return false;
		}

		owner.ApplyBurnerDefaultTransforms(containerSlot, containerMesh);

		// If no mesh can be made for the output, the container's attribute-defined contents are
		// drawn instead, textured from the output stack where possible.
		if (!TryAddContainedOutputMesh(outputSlot, containerSlot, containerMesh))
		{
			TryAddCompatContentMesh(containerStack, containerMesh, outputStack);
		}
		potRef = capi.Render.UploadMultiTextureMesh(containerMesh);
		isGenericInputMesh = true;
		return true;
	}

	private bool TryUploadMealMesh(ItemStack stack)
	{
		if (stack.Block is not IBlockMealContainer bmc)
		{
			return false;
		}

		var servings = bmc.GetQuantityServings(capi.World, stack);
		// An empty meal container falls through to the other paths, so it is drawn as a plain pot.
		if (servings <= 0f)
		{
			return false;
		}

		var modSys = capi.ModLoader.GetModSystem<MealMeshCache>(true);
		// The Y offset of 0.15625 is handed to MealMeshCache, which builds the mesh; OnRenderFrame
		// then adds its own translation on top.
		potWithFoodRef = modSys.GetOrCreateMealInContainerMeshRef(bmc, stack, new Vec3f(0f, 0.15625f, 0f));
		return potWithFoodRef != null;
	}

	private bool TryGenCompatShapeMesh(ItemStack stack, string attributeName, out MeshData mesh)
	{
		mesh = null!;
		if (stack.Block == null)
		{
			return false;
		}

		if (TryGetShapeLocation(stack, attributeName) is not AssetLocation shapeLocation)
		{
			return false;
		}

		var shape = Shape.TryGet(capi, shapeLocation);
		if (shape == null)
		{
			return false;
		}

		// The attribute shape is tesselated with the stack's own block textures.
		capi.Tesselator.TesselateShape(stack.Block, shape, out mesh);
		return mesh.VerticesCount > 0;
	}

	private bool TryAddContainedOutputMesh(ItemSlot outputSlot, ItemSlot containerSlot, MeshData containerMesh)
	{
		var outputStack = outputSlot.Itemstack;
		var containerStack = containerSlot.Itemstack;
		if (outputStack?.Collectible == null || containerStack == null)
		{
			return false;
		}

		MeshData? outputMesh = null;
		var source = outputStack.Collectible.GetCollectibleInterface<IContainedMeshSource>();
		if (source != null)
		{
			// Any exception thrown by the collectible's own mesh generator is swallowed, and the
			// fallback mesh is used instead.
			try
			{
				outputMesh = source.GenMesh(outputSlot, capi.BlockTextureAtlas, owner.Pos);
			}
			catch { outputMesh = null; }
		}

		if (outputMesh == null || outputMesh.VerticesCount <= 0)
		{
			if (!TryGenFallbackOutputMesh(outputStack, out outputMesh))
			{
				return false;
			}
		}

		// The measured content shape of the container gives the fill region. Without it, a fixed
		// region built from BurnerPotBaseYOffset and 0.375 is used.
		var contentBounds = TryGetCompatContentBounds(containerStack, out var measuredBounds)
			? measuredBounds
			: new DisplayMeshBounds(0f, BurnerPotBaseYOffset, 0f, 0.375f, BurnerPotBaseYOffset, 0.375f);
		FitOutputMeshToContentBounds(outputMesh!, contentBounds);
		// The output is fitted in container-local space first and then gets the same burner
		// transform as the container, so the two stay aligned.
		owner.ApplyBurnerDefaultTransforms(containerSlot, outputMesh!);
		containerMesh.AddMeshData(outputMesh!);
		return true;
	}

	private bool TryAddCompatContentMesh(ItemStack containerStack, MeshData mesh, ItemStack? textureStack = null)
	{
		if (!TryGenCompatContentMesh(containerStack, textureStack, out var contentMesh))
		{
			return false;
		}

		// A DummySlot wrapping the container stack lets the content get the same default transform
		// as its container.
		owner.ApplyBurnerDefaultTransforms(new DummySlot(containerStack), contentMesh!);
		mesh.AddMeshData(contentMesh!);
		return true;
	}

	private bool TryGetCompatContentBounds(ItemStack containerStack, out DisplayMeshBounds bounds)
	{
		bounds = default;
		if (!TryGenCompatContentMesh(containerStack, null, out var contentMesh))
		{
			return false;
		}

		// The untransformed content mesh is measured, so the bounds are in the same space the
		// output is fitted in before its burner transform.
		bounds = DisplayMeshLayout.Measure(contentMesh!);
		return true;
	}

	private bool TryGenCompatContentMesh(ItemStack containerStack, ItemStack? textureStack, out MeshData? contentMesh)
	{
		contentMesh = null;

		if (TryGetShapeLocation(containerStack, BurnerContentShapeAttribute) is not AssetLocation shapeLocation)
		{
			return false;
		}

		var shape = Shape.TryGet(capi, shapeLocation);
		if (shape == null)
		{
			return false;
		}

		// The texture is chosen in this order: the output stack's in-container texture, then the
		// container's content-texture attribute, then a fixed meal texture.
		var textureLocation = textureStack == null ? null : TryGetContentTextureLocation(textureStack);
		textureLocation ??= TryGetTextureLocation(containerStack, BurnerContentTextureAttribute)
			?? new AssetLocation("game:block/food/meal/group10-cabbage");
		var texture = capi.BlockTextureAtlas[textureLocation];
		// A texture that is not yet in the atlas is inserted; if insertion fails, no content mesh
		// is made.
		if (texture == null && !capi.BlockTextureAtlas.GetOrInsertTexture(textureLocation, out _, out texture))
		{
			return false;
		}

		// FixedTextureSource gives every face of the content shape this one texture.
		var texSource = new FixedTextureSource(capi.BlockTextureAtlas.Size, texture);
		capi.Tesselator.TesselateShape("chef counter compatible saucepan contents", shape, out contentMesh, texSource);
		return contentMesh.VerticesCount > 0;
	}

	private static void FitOutputMeshToContentBounds(MeshData mesh, DisplayMeshBounds contentBounds)
	{
		var sourceBounds = DisplayMeshLayout.Measure(mesh);
		// Worked example: with content bounds 0.4 wide and 0.3 deep, the targets are 0.36 × 0.11 ×
		// 0.27. Math.Max keeps a zero-sized region from giving a zero target.
		var scale = DisplayMeshLayout.UniformScaleToFit(
			sourceBounds,
			Math.Max(contentBounds.Width * CompatContentInset, 0.001f),
			CompatContentTargetHeight,
			Math.Max(contentBounds.Depth * CompatContentInset, 0.001f));

		// The matrix is applied right to left to vertices: the mesh's bottom centre moves to the
		// origin, is scaled uniformly, and is then placed at the content centre, 0.002 above its
		// top, so the two surfaces do not z-fight.
		mesh.MatrixTransform(new Matrixf()
			.Translate(contentBounds.CenterX, contentBounds.MaxY + 0.002f, contentBounds.CenterZ)
			.Scale(scale, scale, scale)
			.Translate(-sourceBounds.CenterX, -sourceBounds.MinY, -sourceBounds.CenterZ)
			.Values);
	}

	private static AssetLocation? TryGetShapeLocation(ItemStack stack, string attributeName)
	{
		// Adds "shapes/" and ".json" only when they are missing, so "game:block/pan-lid" and
		// "game:shapes/block/pan-lid.json" both resolve to the second.
		return TryGetAssetLocation(stack, attributeName)?.WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json");
	}

	private static AssetLocation? TryGetTextureLocation(ItemStack stack, string attributeName)
	{
		return TryGetAssetLocation(stack, attributeName);
	}

	private static AssetLocation? TryGetContentTextureLocation(ItemStack stack)
	{
		var domain = stack.Collectible?.Code?.Domain ?? "game";
		// The explicit inContainerTexture, from item attributes and then collectible attributes,
		// is tried before the item's first texture or the block's inventory texture. Attributes
		// are parsed in the stack's own domain, or "game" if it has none.
		var inContainerTexture = stack.ItemAttributes?["inContainerTexture"].AsObject<CompositeTexture>(null!, domain)
			?? stack.Collectible?.Attributes?["inContainerTexture"].AsObject<CompositeTexture>(null!, domain)
			?? stack.Item?.FirstTexture
			?? stack.Block?.FirstTextureInventory;
		// A baked name is preferred over the base location when the texture has been baked.
		return inContainerTexture?.Baked?.BakedName ?? inContainerTexture?.Base;
	}

	private static AssetLocation? TryGetAssetLocation(ItemStack stack, string attributeName)
	{
		var text = stack.ItemAttributes?[attributeName].AsString(null!)
			?? stack.Collectible.Attributes?[attributeName].AsString(null!);
		// Missing or blank attributes give null. So does text that the AssetLocation constructor
		// rejects by throwing.
		if (string.IsNullOrWhiteSpace(text))
		{
			return null;
		}

		try
		{
			return new AssetLocation(text);
		}
		catch
		{
			return null;
		}
	}

	public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
	{
		// A lid alone is never drawn: with no body mesh the whole frame is skipped.
		if (potRef == null && potWithFoodRef == null)
		{
			return;
		}

		var rpi = capi.Render;
		var camPos = capi.World.Player.Entity.CameraPos;
		var firepitAnchor = owner.GetBurnerFirepitAnchor();
		var yCorrection = isGenericInputMesh
			? 0f
			: isInOutputSlot
				? BurnerOutputPotYOffsetCorrection
				: BurnerCookingPotYOffsetCorrection;

		rpi.GlDisableCullFace();
		rpi.GlToggleBlend(true);

		var prog = rpi.PreparedStandardShader(owner.Pos.X, owner.Pos.Y, owner.Pos.Z);
		prog.DontWarpVertices = 0;
		prog.AddRenderFlags = 0;
		prog.RgbaAmbientIn = rpi.AmbientColor;
		prog.RgbaFogIn = rpi.FogColor;
		prog.FogMinIn = rpi.FogMin;
		prog.FogDensityIn = rpi.FogDensity;
		prog.RgbaTint = ColorUtil.WhiteArgbVec;
		prog.NormalShaded = 1;
		prog.ExtraGodray = 0.0f;
		prog.SsaoAttn = 0.0f;
		prog.AlphaTest = 0.05f;
		prog.OverlayOpacity = 0f;
		// Builds camera-relative coordinates, rotates about the block centre by the firepit
		// facing, moves to the anchor, and then applies the base offset and correction. The ±0.001
		// X/Z nudge is kept in the generic lid path too, so lid and body stay aligned.
		prog.ModelMatrix = modelMat.Identity()
			.Translate(owner.Pos.X - camPos.X, owner.Pos.Y - camPos.Y, owner.Pos.Z - camPos.Z)
			.Translate(0.5f, 0f, 0.5f)
			.RotateYDeg(firepitAnchor.FacingRotationDeg)
			.Translate(firepitAnchor.LocalOriginX - 0.5f, firepitAnchor.BaseY, firepitAnchor.LocalOriginZ - 0.5f)
			.Translate(0.001f, BurnerPotBaseYOffset + yCorrection, -0.001f)
			.Values;
		prog.ViewMatrix = rpi.CameraMatrixOriginf;
		prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;

		// Only one of the two body refs is set by any single Refresh path, and potRef is checked
		// first.
		rpi.RenderMultiTextureMesh(potRef ?? potWithFoodRef!, "tex");

		if (!isInOutputSlot && lidRef != null)
		{
			// The lid tilts about a pivot that circles with radius 5/16 over a period of about 1.9
			// seconds.
			var sloshStrength = GameMath.Sin(capi.World.ElapsedMilliseconds / 300f) * 5 / 16f;
			var sloshStrength2 = GameMath.Cos(capi.World.ElapsedMilliseconds / 300f) * 5 / 16f;
			// Wobble strength rises linearly from 0 at 50° to 1 at 100° or more; for example, 75°
			// gives 0.5. The tilt is at most 1/60 radian.
			var temp = GameMath.Clamp((owner.InputStackTemp() - 50f) / 50f, 0f, 1f);

			modelMat.Identity()
				.Translate(owner.Pos.X - camPos.X, owner.Pos.Y - camPos.Y, owner.Pos.Z - camPos.Z)
				.Translate(0.5f, 0f, 0.5f)
				.RotateYDeg(firepitAnchor.FacingRotationDeg)
				.Translate(firepitAnchor.LocalOriginX - 0.5f, firepitAnchor.BaseY, firepitAnchor.LocalOriginZ - 0.5f);
			// A generic lid uses the same placement as the generic body, while the vanilla lid
			// shape gets its own fixed drop.
			if (isGenericLidMesh)
			{
				modelMat.Translate(0.001f, BurnerPotBaseYOffset + yCorrection, -0.001f);
			}
			else
			{
				modelMat.Translate(0f, -0.08125001f, 0f);
			}

			prog.ModelMatrix = modelMat
				.Translate(-sloshStrength, 0, -sloshStrength2)
				.RotateX(temp * GameMath.Sin(capi.World.ElapsedMilliseconds / 50f) / 60f)
				.RotateZ(temp * GameMath.Sin(capi.World.ElapsedMilliseconds / 50f) / 60f)
				.Translate(sloshStrength, 0, sloshStrength2)
				.Values;

			prog.ViewMatrix = rpi.CameraMatrixOriginf;
			prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;

			rpi.RenderMultiTextureMesh(lidRef, "tex");
		}

		// Restores face culling, which was turned off for drawing the open pot.
		prog.Stop();
		rpi.GlEnableCullFace();
	}

	public void Dispose()
	{
		capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
		DisposeMeshes();
	}

	private void DisposeMeshes()
	{
		// Only potRef and lidRef are disposed here.
		potWithFoodRef = null;
		potRef?.Dispose();
		potRef = null;
		lidRef?.Dispose();
		lidRef = null;
		isGenericInputMesh = false;
		isGenericLidMesh = false;
	}
}
