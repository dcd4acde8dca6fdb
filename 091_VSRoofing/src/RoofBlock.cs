/*
 * Roof blocks keep almost all of their state in an AutoRoofEntity at the same position, and most
 * overrides here look that entity up and hand the question to it (collision, selection, light,
 * liquids, sounds, attachment), falling back to the base block when no entity exists. Frame, roof
 * and fence definitions are read from block attributes into static dictionaries on load, together
 * with mesh caches keyed by strings, and every instance shares them until OnUnloaded disposes and
 * clears them. Player actions are dispatched by held tool and modifier keys. Breaking peels the
 * roof apart one layer per break: chiselled fill, then plant, then the top material, and only then
 * the whole block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace VSRoofing
{
	public class RoofBlock : Block
	{
		/// <summary>
		/// Frame definitions keyed by frame code. LoadFrames replaces the whole dictionary each
		/// time any RoofBlock loads, so the last instance loaded decides its contents.
		/// </summary>
		public static Dictionary<string, AutoRoofFrame> Frames = new Dictionary<string, AutoRoofFrame>();
		/// <summary>
		/// Beam meshes cached per frame, beam type, item id and snow level, with four slots per key
		/// that are filled from the frame's shape list.
		/// </summary>
		protected static Dictionary<string, MeshData[]> BeamMeshData = new Dictionary<string, MeshData[]>();
		/// <summary>
		/// Fence meshes cached per fence type and block id, laid out the same way as BeamMeshData.
		/// </summary>
		protected static Dictionary<string, MeshData[]> FenceMeshData = new Dictionary<string, MeshData[]>();
		/// <summary>
		/// Roof variants keyed by variant code. RoofVariant returns the first key whose variant
		/// matches, so enumeration order decides ties.
		/// </summary>
		public static Dictionary<string, AutoRoofVariant> AutoRoofVariants = new Dictionary<string, AutoRoofVariant>();
		public static Dictionary<string, Shape> RoofShapes = new Dictionary<string, Shape>();
		/// <summary>
		/// No initializer: this stays null until LoadFences runs, which OnLoaded does only on the
		/// client, and OnUnloaded clears it through a null-conditional call.
		/// </summary>
		public static Dictionary<string, AutoFence> Fences;

		public RoofBlock()
			: base()
		{
			// Gives this block's OnBlockInteractStart priority over the held item, so wrench,
			// hammer, shovel and plant clicks reach the dispatch below.
			PlacedPriorityInteract = true;
		}

		public override void OnLoaded(ICoreAPI api)
		{
			base.OnLoaded(api);
			// Frames and roofs load on both sides because drops, names and material removal need
			// them on the server as well.
			LoadFrames();
			LoadRoofs();

			// Fence definitions and roof texture baking need the client texture atlas, so they run
			// only there.
			if (api.Side == EnumAppSide.Client)
			{
				LoadFences();

				foreach (var variant in AutoRoofVariants.Values)
				{
					foreach (var comptex in variant.Textures.Values)
					{
						// Each composite texture is baked before it is inserted into the block
						// atlas. The atlas ids and positions returned here are discarded.
						comptex.Bake(api.Assets);
						(api as ICoreClientAPI).BlockTextureAtlas.GetOrInsertTexture(comptex, out var _, out var _);
					}
				}
			}
		}

		public override void OnUnloaded(ICoreAPI api)
		{
			base.OnUnloaded(api);

			// Some slots in the cached arrays can be null when a shape list had fewer than four
			// entries, hence the null-conditional Dispose.
			foreach (var meshes in BeamMeshData.Values)
			{
				foreach (var meshData in meshes)
				{
					meshData?.Dispose();
				}
			}
			foreach (var meshes in FenceMeshData.Values)
			{
				foreach (var meshData in meshes)
				{
					meshData?.Dispose();
				}
			}
			// Clearing the static dictionaries stops a later load from seeing meshes or
			// definitions from the previous one.
			Frames?.Clear();
			BeamMeshData.Clear();
			FenceMeshData.Clear();
			AutoRoofVariants?.Clear();
			RoofShapes.Clear();
			Fences?.Clear();
		}

		#region Hydration
		public override bool DisplacesLiquids(IBlockAccessor blockAccess, BlockPos pos)
		{
			// Without a roof entity the block behaves like a plain block of its type.
			if (blockAccess.GetBlockEntity(pos) is AutoRoofEntity be)
			{
				return be.DisplacesLiquid();
			}

			return base.DisplacesLiquids(blockAccess, pos);
		}

		public override float GetLiquidBarrierHeightOnSide(BlockFacing face, BlockPos pos)
		{
			if (api.World.BlockAccessor.GetBlockEntity(pos) is AutoRoofEntity be)
			{
				// The barrier is all or nothing: a side the entity marks almost solid counts as
				// height 1, any other side as 0.
				return be.sideAlmostSolid[face.Index] ? 1 : 0;
			}

			return base.GetLiquidBarrierHeightOnSide(face, pos);
		}

		public override bool SideIsSolid(BlockPos pos, int faceIndex)
		{
			return SideIsSolid(api.World.BlockAccessor, pos, faceIndex);
		}

		/// <summary>
		/// With no AutoRoofEntity at the position every face reports not solid.
		/// </summary>
		public override bool SideIsSolid(IBlockAccessor blockAccessor, BlockPos pos, int faceIndex)
		{
			return blockAccessor.GetBlockEntity(pos) is AutoRoofEntity be && be.SideIsSolid(faceIndex);
		}
		#endregion

		private void LoadRoofs()
		{
			// A missing "Roofs" attribute yields an empty dictionary instead of null.
			AutoRoofVariants = Attributes["Roofs"].AsObject(new Dictionary<string, AutoRoofVariant>());
		}

		private void LoadFrames()
		{
			Frames = Attributes["Frames"].AsObject(new Dictionary<string, AutoRoofFrame>());
		}

		private void LoadFences()
		{
			Fences = Attributes["Fences"].AsObject(new Dictionary<string, AutoFence>());
		}


		/*
		 * Creates a frame.
		 */
		public bool CreateFrame(IWorldAccessor world, BlockSelection blockSel, IPlayer player, ItemStack itemStack)
		{
			// secondBlockPos is the neighbour on the clicked face. blockSel.Position is also moved
			// there in place so CanPlaceBlock checks the target cell, and the early returns below
			// leave it moved.
			BlockPos secondBlockPos = blockSel.Position.AddCopy(blockSel.Face);
			blockSel.Position.Add(blockSel.Face);

			if (!world.Claims.TryAccess(player, secondBlockPos, EnumBlockAccessFlags.BuildOrBreak))
			{
				return false;
			}

			string failureCode = "";
			if (!CanPlaceBlock(world, player, blockSel, ref failureCode)) return false;

			if (itemStack.Item == null) return false;

			// The tool's page is stored as an int and cast to ToolModePage. The two advanced pages
			// require a nonzero slope before a frame can be created.
			ToolModePage mode = (ToolModePage)itemStack.Attributes.GetAsInt("vsroofing.page", 00);
			if (mode == ToolModePage.AdvancedFull || mode == ToolModePage.AdvancedSlopes)
			{
				if (itemStack.Attributes.GetInt("vsroofing.slope", 00) == 0)
				{
					failureCode = "invalidtoolmode";
					return false;
				}
			}

			// Moves blockSel.Position back to the clicked block before SuggestedHVOrientation
			// reads the selection.
			blockSel.Position.Add(blockSel.Face.Opposite);

			string orientation;

			// A stored orientation is an index into BlockFacing.ALLFACES. Without one, the
			// player's suggested horizontal facing is used.
			if (itemStack.Attributes.HasAttribute("vsroofing.orientation"))
			{
				int ori = itemStack.Attributes.GetInt("vsroofing.orientation", 00);
				orientation = BlockFacing.ALLFACES[ori].Code;
			}
			else
			{
				orientation = Block.SuggestedHVOrientation(player, blockSel)[0].Code;
			}

			// The orientation code becomes the last part of this block's code, which picks the
			// rotated block variant.
			var block = world.BlockAccessor.GetBlock(CodeWithParts(orientation));

			world.BlockAccessor.SetBlock(block.Id, secondBlockPos, itemStack);

			world.PlaySoundAt(Sounds.Place, secondBlockPos, -0.5, null);

			return true;
		}

		/// <summary>
		/// Empty on purpose in effect: ShouldReceiveServerGameTicks below always returns false, so
		/// no server ticks are requested.
		/// </summary>
		public override void OnServerGameTick(IWorldAccessor world, BlockPos pos, object extra = null)
		{
		}

		public override bool ShouldReceiveServerGameTicks(IWorldAccessor world, BlockPos pos, Random offThreadRandom, out object extra)
		{
			extra = null;
			return false;
		}

		/// <summary>
		/// Snow never swaps this block for another. Snow is kept as a level on the entity by
		/// PerformSnowLevelUpdate, and AllowSnowCoverage returns false.
		/// </summary>
		public override Block GetSnowCoveredVariant(BlockPos pos, float snowLevel)
		{
			return api.World.BlockAccessor.GetBlock(0);
		}

		public override bool AllowSnowCoverage(IWorldAccessor world, BlockPos blockPos)
		{
			return false;
		}

		public override void PerformSnowLevelUpdate(IBlockAccessor ba, BlockPos pos, Block newBlock, float snowLevel)
		{
			AutoRoofEntity roofEntity = ba.GetBlockEntity<AutoRoofEntity>(pos);
			if (roofEntity != null)
			{
				// The level is truncated, so 1.7 becomes 1. The entity is marked dirty only when
				// the stored level changes, which avoids redundant resyncs.
				int snowLevelInt = (int)snowLevel;
				if (snowLevelInt != roofEntity.SnowCovered)
				{
					roofEntity.SnowCovered = snowLevelInt;
					roofEntity.MarkDirty(true);
				}
			}

			// Recurses downward through stacked roof blocks, so an update at the top of three
			// stacked roofs sets the same level on all three. It stops at the first block below
			// that is not a RoofBlock.
			if (ba.GetBlock(pos.AddCopy(BlockFacing.DOWN)) is RoofBlock)
			{
				PerformSnowLevelUpdate(ba, pos.AddCopy(BlockFacing.DOWN), newBlock, snowLevel);
			}
		}

		public MeshData[] GetOrCreateBeamMesh(ITesselatorAPI tesselator, string frameType, string beamType, Item item, int snowCovered)
		{
			// Frames that lack the requested beam type fall back to their primary beam shapes.
			if (!Frames[frameType].Shapes.ContainsKey(beamType))
			{
				beamType = "primary";
			}

			// For example, frame "oak", beam "primary", item id 42 and snow level 2 give the key
			// "oak-primary-42-2". At snow level 0 the suffix is left off.
			string itemId = frameType + "-" + beamType + "-" + item.Id.ToString();
			if (snowCovered > 0)
			{
				itemId += $"-{snowCovered}";
			}
			if (!BeamMeshData.TryGetValue(itemId, out var meshdata))
			{
				BeamMeshData[itemId] = meshdata = new MeshData[4];
				var shapes = Frames[frameType].Shapes[beamType];
				for (int i = 0; i < shapes.Length; i++)
				{
					Shape beamShape = (api as ICoreClientAPI).Assets.TryGet(shapes[i].Base, true)?.ToObject<Shape>();
					// The texture source depends on the frame item and the snow level, which is
					// why both are part of the cache key.
					tesselator.TesselateShape(frameType, beamShape, out meshdata[i], new FrameTextureSource(api as ICoreClientAPI, item, Frames[frameType], snowCovered));
				}
			}
			return meshdata;
		}

		public MeshData[] GetOrCreateFenceMesh(ITesselatorAPI tesselator, string fencetype, Block block)
		{
			// Textures come from the block itself, so the key needs only the fence type and the
			// block id.
			string itemId = fencetype + "-" + block.Id.ToString();
			if (!FenceMeshData.TryGetValue(itemId, out var meshdata))
			{
				FenceMeshData[itemId] = meshdata = new MeshData[4];
				var shapes = Fences[fencetype].Shapes;
				for (int i = 0; i < shapes.Length; i++)
				{
					Shape fenceShape = (api as ICoreClientAPI).Assets.TryGet(shapes[i].Base, true)?.ToObject<Shape>();
					tesselator.TesselateShape(block, fenceShape, out meshdata[i]);
				}
			}
			return meshdata;
		}

		/// <summary>
		/// This code gets executed on interaction. Depending on the held item it calls the matching BlockEntity handler.
		/// </summary>
		public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
		{
			// Checks run in a fixed order (wrench, hammer, shovel, ctrl with a block, shift, then
			// a plain plant) and the first match wins. An empty hand returns false.
			var activeItem = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.Collectible;

			if (activeItem != null)
			{
				if (activeItem.Tool == EnumTool.Wrench)
				{
					return world.BlockAccessor.GetBlockEntity<AutoRoofEntity>(blockSel.Position)?.OnWrenchInteraction(byPlayer) ?? false;
				}

				if (activeItem.Tool == EnumTool.Hammer)
				{

					return world.BlockAccessor.GetBlockEntity<AutoRoofEntity>(blockSel.Position)?.OnHammerInteraction(byPlayer) ?? false;

				}

				if (activeItem.Tool == EnumTool.Shovel)
				{
					// The shovel only clears snow and returns false when there is none.
					return TryRemoveSnowFirst(world, blockSel.Position, byPlayer);
				}

				// Ctrl is tested before shift, so ctrl+shift while holding a block adds fill and
				// never reaches the collectible handler.
				if (byPlayer != null && byPlayer.Entity.Controls.CtrlKey && activeItem.ItemClass == EnumItemClass.Block)
				{
					return world.BlockAccessor.GetBlockEntity<AutoRoofEntity>(blockSel.Position)?.OnAddFillInteraction(byPlayer, activeItem as Block) ?? false;
				}

				if (byPlayer != null && byPlayer.Entity.Controls.ShiftKey)
				{
					return world.BlockAccessor.GetBlockEntity<AutoRoofEntity>(blockSel.Position)?.OnCollectibleInteraction(byPlayer, activeItem) ?? false;
				}

				// Plants go to the plant handler only when neither ctrl nor shift is held.
				if (byPlayer != null && !byPlayer.Entity.Controls.CtrlKey && byPlayer != null && !byPlayer.Entity.Controls.ShiftKey && activeItem is BlockPlant bp)
				{
					return world.BlockAccessor.GetBlockEntity<AutoRoofEntity>(blockSel.Position)?.OnPlantInteraction(byPlayer, activeItem as BlockPlant) ?? false;
				}
			}

			return false;
		}

		/// <summary>
		/// The label is built from the roof type and its side eave variant. A type not handled
		/// below leaves the name empty, and a hard lock appends the locked suffix.
		/// </summary>
		public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
		{
			AutoRoofEntity be = world.BlockAccessor.GetBlockEntity<AutoRoofEntity>(pos);
			if (be != null)
			{
				string name = "";

				switch (be.RoofType)
				{
					case AutoRoofType.Standard:
						if (be.SideEaveVariant == EaveVariant.Left)
						{
							name = Lang.Get("vsroofing:place-frame-standard-left") ?? "";
						}
						else if (be.SideEaveVariant == EaveVariant.Right)
						{
							name = Lang.Get("vsroofing:place-frame-standard-right") ?? "";
						}
						else
						{
							name = Lang.Get("vsroofing:place-frame-standard") ?? "";
						}
						break;

					case AutoRoofType.Eave:
						if (be.SideEaveVariant == EaveVariant.Left)
						{
							name = Lang.Get("vsroofing:place-frame-eave-left") ?? "";
						}
						else if (be.SideEaveVariant == EaveVariant.Right)
						{
							name = Lang.Get("vsroofing:place-frame-eave-right") ?? "";
						}
						else
						{
							name = Lang.Get("vsroofing:place-frame-eave") ?? "";
						}
						break;

					case AutoRoofType.Ridge:
						name = Lang.Get("vsroofing:place-frame-ridge") ?? "";
						break;
				}

				if (be.HardLocked)
				{
					name += " " + Lang.Get("vsroofing:locked");
				}
				return name;
			}

			return "";
		}

		/// <summary>
		/// The help offered follows the fill state. With no voxel cuboids and a block in hand,
		/// add-fill is shown. Once fill exists, rotate, add-material and remove-fill are shown
		/// instead.
		/// </summary>
		public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
		{
			var interactions = base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
			Block activeBlockInHand = forPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.Block;
			var entity = world.BlockAccessor.GetBlockEntity<AutoRoofEntity>(selection.Position);

			if (entity != null && entity.VoxelCuboids.Count == 0 && activeBlockInHand != null)
			{
				interactions = interactions.Append(new WorldInteraction
				{
					ActionLangCode = "vsroofing:add-fill",
					HotKeyCode = "ctrl",
					MouseButton = EnumMouseButton.Right
				});
			}
			else if (entity != null && entity.VoxelCuboids.Count > 0)
			{

				interactions = interactions.Append(new WorldInteraction[]
				{
					new WorldInteraction
				{
					ActionLangCode = "vsroofing:rotate-textures",
					Itemstacks = world.SearchItems(new AssetLocation("game:wrench-*")).Select((item) => new ItemStack(item, 1)).ToArray(),
					MouseButton = EnumMouseButton.Right
				},
				new WorldInteraction{
					ActionLangCode = "vsroofing:add-material",
					HotKeyCode = "ctrl",
					MouseButton = EnumMouseButton.Right
				},

				new WorldInteraction{
					ActionLangCode = "vsroofing:remove-fill",
					HotKeyCode = "ctrl",
					MouseButton = EnumMouseButton.Left
				},
				});
			}

			// Contains("sod") matches every roof variant code with "sod" in it, including
			// "sod-bare". A plant is offered only while the slot is empty.
			if (entity != null && entity.RoofVariant.Contains("sod") && activeBlockInHand is BlockPlant && entity.Plant == null)
			{
				interactions = interactions.Append(new WorldInteraction
				{
					ActionLangCode = "vsroofing:add-plant",
					MouseButton = EnumMouseButton.Right
				});
			}

			if (entity != null)
			{
				// Lock toggling with a hammer is offered whenever a roof entity exists.
				interactions = interactions.Append(new WorldInteraction
				{
					ActionLangCode = "vsroofing:toggle-lock",
					MouseButton = EnumMouseButton.Right,
					Itemstacks = world.SearchItems(new AssetLocation("game:hammer-*")).Select((item) => new ItemStack(item, 1)).ToArray(),
				});
			}


			// Snow removal is listed only while the entity holds a positive snow level.
			if (entity != null && entity.SnowCovered > 0)
			{
				interactions = interactions.Append(new WorldInteraction
				{
					ActionLangCode = "vsroofing:remove-snow",
					MouseButton = EnumMouseButton.Right,
					Itemstacks = world.SearchItems(new AssetLocation("game:shovel-*")).Select((item) => new ItemStack(item, 1)).ToArray(),
				});
			}

			return interactions;
		}


		/// <summary>
		/// Determines the selection box for the player.
		/// </summary>
		public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
		{
			AutoRoofEntity be = blockAccessor.GetBlockEntity<AutoRoofEntity>(pos);
			if (be != null)
			{
				return be.GetSelectionBoxes(blockAccessor, pos);
			}
			return base.GetSelectionBoxes(blockAccessor, pos);
		}

		/// <summary>
		/// Returns an additional collision box.
		/// </summary>
		public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
		{
			if (blockAccessor.GetBlockEntity(pos) is AutoRoofEntity be)
			{
				return be.GetCollisionBoxesAutoRoof(blockAccessor, pos);
			}

			return base.GetSelectionBoxes(blockAccessor, pos);
		}

		/// <summary>
		/// This modifies the collision box used by particles.
		/// </summary>
		public override Cuboidf[] GetParticleCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
		{
			if (blockAccessor.GetBlockEntity(pos) is AutoRoofEntity be)
			{
				return be.GetCollisionBoxesAutoRoof(blockAccessor, pos);
			}

			return base.GetSelectionBoxes(blockAccessor, pos);
		}

		/// <summary>
		/// Enables per-box selection, so the player can target the single selection boxes supplied
		/// by the entity.
		/// </summary>
		public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
		{
			return true;
		}

		public Vec4f GetSelectionColorRoof(ICoreClientAPI capi, BlockPos pos)
		{
			var be = api.World.BlockAccessor.GetBlockEntity(pos) as AutoRoofEntity;
			// A light highlight is used only when the config option is on, the entity has no
			// materials and it is in building mode. Every other case gets the dark box.
			if (VSRoofingModSystem.Config.SimpleSelectionBoxesWhileBuilding && be != null && be.Materials.Count == 0 && be.BuildingMode)
			{
				return new Vec4f(1, 1, 1, 0.6f);
			}
			else
			{
				return new Vec4f(0, 0, 0, 0.5f);
			}
		}

		public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
		{
			// The fill-aware colour is used only while a chisel is held or detailing mode is
			// forced. Otherwise the roof colour rules above apply.
			if (capi.World.Player.InventoryManager.ActiveHotbarSlot?.Itemstack?.Item is not ItemChisel && !BlockEntityChisel.ForceDetailingMode)
			{
				return GetSelectionColorRoof(capi, pos);
			}

			var be = api.World.BlockAccessor.GetBlockEntity(pos) as AutoRoofEntity;
			if (be?.BlockIds == null || be.BlockIds.Length == 0)
			{
				return new Vec4f(0, 0, 0, 0.6f);
			}

			int color = api.World.GetBlock(be.BlockIds[0]).GetColor(capi, pos);

			// Averages the three low bytes of the fill block's colour, for example 0x202020 gives
			// 32, which is below 0x66 (102), so a white box is drawn for contrast on dark fill.
			if (((color & 0xff) + ((color >> 8) & 0xff) + ((color >> 16) & 0xff)) / 3f < 0x66) return new Vec4f(1, 1, 1, 0.6f);

			return new Vec4f(0, 0, 0, 0.5f);
		}


		/// <summary>
		/// Prevents light from spreading through a block.
		/// </summary>
		public override int GetRetention(BlockPos pos, BlockFacing facing, EnumRetentionType type)
		{
			if (api.World.BlockAccessor.GetBlockEntity(pos) is AutoRoofEntity be)
			{
				return be.GetRetention(facing, type);
			}

			return base.GetRetention(pos, facing, type);
		}


		/// <summary>
		/// Prevents light from spreading through a block.
		/// </summary>
		public override int GetLightAbsorption(IBlockAccessor blockAccessor, BlockPos pos)
		{
			return GetLightAbsorption(blockAccessor.GetChunkAtBlockPos(pos), pos);
		}


		/// <summary>
		/// Prevents light from spreading through a block.
		/// </summary>
		public override int GetLightAbsorption(IWorldChunk chunk, BlockPos pos)
		{
			// Without a loaded chunk or a roof entity the result is 99. Otherwise the entity's
			// precomputed absorption is returned.
			return (chunk?.GetLocalBlockEntityAtBlockPos(pos) as AutoRoofEntity)?.LightAbsorption ?? 99;
		}


		/// <summary>
		/// By default returns the first found material the roof is made of.
		/// </summary>
		public override EnumBlockMaterial GetBlockMaterial(IBlockAccessor blockAccessor, BlockPos pos, ItemStack stack = null)
		{
			// World generation accessors skip the entity lookup and use the base material. A null
			// position defaults to wood.
			if (blockAccessor is IWorldGenBlockAccessor)
			{
				return base.GetBlockMaterial(blockAccessor, pos, stack);
			}
			if (pos != null)
			{
				return (blockAccessor.GetBlockEntity(pos) as AutoRoofEntity)?.GetBlockMaterial() ?? base.GetBlockMaterial(blockAccessor, pos, stack);
			}
			return EnumBlockMaterial.Wood;
		}

		/// <summary>
		/// Returns true if the roof contains both soil and non-soil blocks.
		/// </summary>
		public virtual bool IsSoilNonSoilMix(IBlockAccessor blockAccessor, BlockPos pos)
		{
			return IsSoilNonSoilMix(GetBlockEntity<AutoRoofEntity>(pos));
		}

		/// <summary>
		/// Returns true if the roof contains both soil and non-soil blocks.
		/// </summary>
		public virtual bool IsSoilNonSoilMix(AutoRoofEntity be)
		{
			// A null fill list yields false, and so does an empty one, since neither flag can be
			// set.
			if (be?.BlockIds == null) return false;
			bool foundSoil = false;
			bool foundNonSoil = false;

			for (int j = 0; j < be.BlockIds.Length; j++)
			{
				Block childBlock = api.World.Blocks[be.BlockIds[j]];
				// Soil, sand and gravel count as soil. Every other material counts as non-soil, so
				// only a mix of both classes returns true.
				foundSoil |= childBlock.BlockMaterial == EnumBlockMaterial.Soil || childBlock.BlockMaterial == EnumBlockMaterial.Sand || childBlock.BlockMaterial == EnumBlockMaterial.Gravel;
				foundNonSoil |= !(childBlock.BlockMaterial == EnumBlockMaterial.Soil || childBlock.BlockMaterial == EnumBlockMaterial.Sand || childBlock.BlockMaterial == EnumBlockMaterial.Gravel);
			}

			return foundSoil && foundNonSoil;
		}

		public override bool DoEmitSideAo(IGeometryTester caller, BlockFacing facing)
		{
			// The roof entity is looked up on the side opposite the queried face. When there is
			// none, the base AO rule applies.
			return (caller.GetCurrentBlockEntityOnSide(facing.Opposite) as AutoRoofEntity)?.DoEmitSideAoAutoRoof(facing.Index) ?? base.DoEmitSideAo(caller, facing);
		}

		public override bool DoEmitSideAoByFlag(IGeometryTester caller, Vec3iAndFacingFlags vec, int flags)
		{
			return (caller.GetCurrentBlockEntityOnSide(vec) as AutoRoofEntity)?.DoEmitSideAoByFlag(flags) ?? base.DoEmitSideAoByFlag(caller, vec, flags);
		}


		public override AssetLocation GetRotatedBlockCode(int angle)
		{
			string fromside = LastCodePart();
			// Turns the facing in the code's last part by angle/90 steps. GameMath.Mod keeps the
			// index in 0..3, so index 0 with angle 270 gives (0 - 3) mod 4 = 1.
			int index = GameMath.Mod(BlockFacing.FromCode(fromside).HorizontalAngleIndex - angle / 90, 4);
			BlockFacing to = BlockFacing.HORIZONTALS_ANGLEORDER[index];
			return CodeWithParts(to.Code);
		}

		public override string GetPlacedBlockName(IWorldAccessor world, BlockPos pos)
		{
			AutoRoofEntity be = world.BlockAccessor.GetBlockEntity(pos) as AutoRoofEntity;
			// An entity without a frame gets the generic roof name.
			if (be == null || be.Frame == null) return Lang.Get("vsroofing:roof");

			string name = Lang.Get(Frames[be.FrameVariant].DisplayName) + " " + Lang.Get("vsroofing:frame");

			// The roof part is added only when the entity's variant code is a known variant, so
			// "None" yields just the frame name.
			if (AutoRoofVariants.TryGetValue(be.RoofVariant, out AutoRoofVariant roofVariant))
			{
				name += " - " + Lang.Get(roofVariant.DisplayName) + " " + Lang.Get("vsroofing:roof");
			}
			return name;
		}

		public static string FrameVariant(CollectibleObject collectible)
		{
			// Returns the first frame whose material code patterns wildcard-match the collectible.
			// When none match it returns "stick".
			foreach ((string code, AutoRoofFrame material) in Frames)
			{
				foreach (AssetLocation part in material.Material.Code)
				{
					if (WildcardUtil.Match(part, collectible.Code))
					{
						return code;
					}
				}
			}
			return "stick";
		}

		/// <summary>
		/// Maps each horizontal side to a rotation in degrees. An unknown side gives 0.
		/// </summary>
		public static float GetBaseRotation(string side)
		{
			switch (side)
			{
				case "east": return 0;
				case "west": return 180;
				case "north": return 90;
				case "south": return 270;
			}

			return 0;
		}

		/// <summary>
		/// Only east and north get the tiny offset. Every other side returns null, so callers must
		/// accept a null translation.
		/// </summary>
		public static Vec3f GetShapeTranslation(string side)
		{
			float height = 0.000468f;
			Vec3f trans = null;

			switch (side)
			{
				case "east":
					trans = new Vec3f(0, 0, height);
					break;
				case "north":
					trans = new Vec3f(height, 0, 0);
					break;
			}

			return trans;
		}

		public static string RoofVariant(IReadOnlyList<AutoRoofMaterialCollection> materials)
		{
			// Null input, or no variant matching the materials, both yield the code "None".
			if (materials == null || AutoRoofVariants == null)
				return "None";

			foreach ((string code, AutoRoofVariant variant) in AutoRoofVariants)
			{
				if (variant?.MatchesMaterialsCollection(materials) == true)
				{
					return code;
				}
			}
			return "None";
		}

		public override void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
		{
			base.OnBlockRemoved(world, pos);

			// Every direct neighbour is reconfigured so connected roofs can re-evaluate their
			// shape after this block is gone.
			for (int i = 0; i < 6; i++)
			{
				BlockPos bespos = pos.AddCopy(BlockFacing.ALLFACES[i]);

				world.BlockAccessor.GetBlockEntity<AutoRoofEntity>(bespos)?.ReconfigureEntity(false, true);
			}

			// The first four ALLFACES entries are the horizontal faces. The neighbours diagonally
			// above and below on those sides are reconfigured too, 14 positions in all.
			for (int i = 0; i < 4; i++)
			{
				BlockPos bespos = pos.AddCopy(BlockFacing.ALLFACES[i]).AddCopy(BlockFacing.UP);
				BlockPos bespos2 = pos.AddCopy(BlockFacing.ALLFACES[i]).AddCopy(BlockFacing.DOWN);

				world.BlockAccessor.GetBlockEntity<AutoRoofEntity>(bespos)?.ReconfigureEntity(false, true);
				world.BlockAccessor.GetBlockEntity<AutoRoofEntity>(bespos2)?.ReconfigureEntity(false, true);
			}
		}

		public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
		{
			base.OnNeighbourBlockChange(world, pos, neibpos);

			AutoRoofEntity be = world.BlockAccessor.GetBlockEntity<AutoRoofEntity>(pos);
			if (be == null) return;

			// Only a change in the block directly below matters here. That is where fence
			// connection meshes come from.
			if (pos.Y == neibpos.Y + 1)
			{
				if (world.BlockAccessor.GetBlock(neibpos) is BlockFence)
				{
					// A fence below with no connection mesh yet only marks the entity dirty, so
					// the mesh gets built on the next redraw.
					if (be.FenceConnectMesh == null)
					{
						be.MarkDirty(true);
					}
				}
				else if (be.FenceConnectMesh != null)
				{
					// Once the fence below is gone, the stale connection mesh is dropped and the
					// block redrawn.
					be.FenceConnectMesh = null;
					be.MarkDirty(true);
				}
			}
		}

		// Copper sheets do not resolve as roof material reliably, so they are swapped for copper plates.
		public static ItemStack ResolveMaterials(IWorldAccessor worldAccessForResolve, ItemStack stack)
		{
			if (WildcardUtil.Match(new AssetLocation("game:metalsheet-copper-*"), stack.Collectible.Code))
			{
				// The stack size is kept. If the plate item cannot be found, the original sheet
				// stack is returned unchanged.
				Item i = worldAccessForResolve.GetItem(new AssetLocation("game:metalplate-copper"));
				if (i != null)
				{
					return new ItemStack(i, stack.StackSize);
				}
			}
			return stack;
		}

		public static long MaterialHash64(List<AutoRoofMaterialCollection> materials)
		{
			// An FNV-1a style hash over the Primary stack of each collection, in order, so
			// reordering the layers changes the value. An empty list returns the offset basis.
			ulong hash = 1469598103934665603;
			for (int i = 0; i < materials.Count; i++)
			{
				// The cast to uint makes the int hash zero-extend into the ulong, so a negative
				// hash code does not set the upper 32 bits.
				hash ^= (uint)materials[i].Primary.GetHashCode();
				// Overflow wraps in the default unchecked context, which is what the multiply step
				// depends on.
				hash *= 1099511628211;
			}
			return (long)hash;
		}

		#region Drops
		public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
		{
			if (!(world.BlockAccessor.GetBlockEntity(pos) is AutoRoofEntity be))
			{
				return null;
			}

			// The entity state is copied into the stack and flagged as PickBlock, and the position
			// keys are removed so the stack is not tied to one location. OnBlockPlaced writes them
			// back.
			ITreeAttribute attributes = new TreeAttribute();

			be.ToTreeAttributes(attributes);
			attributes.SetBool("PickBlock", true);
			attributes.RemoveAttribute("posx");
			attributes.RemoveAttribute("posy");
			attributes.RemoveAttribute("posz");

			return new ItemStack(this.Id, EnumItemClass.Block, 1, (TreeAttribute)attributes, world);
		}
		public override bool CanAttachBlockAt(IBlockAccessor world, Block block, BlockPos pos, BlockFacing blockFace, Cuboidi attachmentArea = null)
		{
			if (world.GetBlockEntity(pos) is AutoRoofEntity be)
			{
				return be.CanAttachBlockAt(blockFace, attachmentArea);
			}

			// With no roof entity, base is asked with no attachment area.
			return base.CanAttachBlockAt(world, block, pos, blockFace, null);
		}

		public override void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack)
		{
			base.OnBlockPlaced(world, blockPos, byItemStack);

			if (world.BlockAccessor.GetBlockEntity(blockPos) is AutoRoofEntity be && byItemStack != null)
			{
				// Works on a clone so the held stack's attributes are left untouched. Only stacks
				// carrying the PickBlock flag are replayed into the entity.
				ITreeAttribute dataFromStack = byItemStack.Attributes.Clone();

				if (dataFromStack.HasAttribute("PickBlock"))
				{
					dataFromStack.SetInt("posx", blockPos.X);
					// Position keys are written before FromTreeAttributes, using InternalY to
					// match how the block position is stored.
					dataFromStack.SetInt("posy", blockPos.InternalY);
					dataFromStack.SetInt("posz", blockPos.Z);

					be.FromTreeAttributes(dataFromStack, world);
					// Reconfiguring after the load lets the restored roof adapt to its new
					// neighbours.
					be.ReconfigureEntity(true, true);
				}
			}
		}

		public override float OnGettingBroken(IPlayer player, BlockSelection blockSel, ItemSlot itemslot, float remainingResistance, float dt, int counter)
		{
			return base.OnGettingBroken(player, blockSel, itemslot, remainingResistance, dt, counter);
		}

		public override BlockSounds GetSounds(IBlockAccessor blockAccessor, BlockSelection blockSel, ItemStack stack = null)
		{
			return (blockAccessor.GetBlockEntity(blockSel.Position) as AutoRoofEntity)?.GetRoofSounds() ?? base.GetSounds(blockAccessor, blockSel, stack);
		}

		public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
		{
			// Each break removes one layer and keeps the block. Ctrl-breaking takes fill, then a
			// plant goes, then the top material. Only when all three decline does the base break
			// run and drop GetDrops.
			if (byPlayer != null && byPlayer.Entity.Controls.CtrlKey && TryToRemoveRoofFillFirst(world, pos, byPlayer))
			{
				return;
			}

			if (TryRemovePlantFirst(world, pos, byPlayer))
			{
				return;
			}

			if (TryToRemoveRoofMaterialFirst(world, pos, byPlayer))
			{
				return;
			}

			base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
		}

		public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
		{
			List<ItemStack> drops = new List<ItemStack>();
			AutoRoofEntity self = GetBlockEntity<AutoRoofEntity>(pos);
			// No entity or no frame gives an empty drop list.
			if (self != null && self.Frame != null)
			{
				AutoRoofFrame frameVariant = Frames[self.FrameVariant];

				// The frame drops as the frame item, in the quantity its frame material definition
				// requires.
				drops.Add(new ItemStack(self.Frame, frameVariant.Material.Quantity));

				if (self.Offhand != null)
				{
					drops.Add(self.Offhand);
				}

				if (AutoRoofVariants.TryGetValue(self.RoofVariant, out AutoRoofVariant roofVariant))
				{
					// Materials come back only for variants that set ReturnMaterials, one Primary
					// stack per layer plus any Additional stacks.
					if (roofVariant.ReturnMaterials)
					{
						var materialCollections = self.MaterialsReadOnly;
						foreach (var materialCollection in materialCollections)
						{
							drops.Add(materialCollection.Primary);
							if (materialCollection.Additional != null)
							{
								foreach (var extraMaterial in materialCollection.Additional)
								{
									drops.Add(extraMaterial);
								}
							}
						}
					}
				}

				// Chiselled fill drops one pick stack for each fill block id.
				if (self.VoxelCuboids.Count > 0 && self.BlockIds != null)
				{
					foreach (var blockId in self.BlockIds)
					{
						var block = world.BlockAccessor.GetBlock(blockId);
						if (block != null)
						{
							drops.Add(block.OnPickBlock(world, pos));
						}
					}
				}

				if (self.Plant != null)
				{
					drops.Add(self.Plant);
				}
			}
			return drops.ToArray();
		}

		/// <summary>
		/// Removes the topmost roof material layer before the rest of the roof.
		/// </summary>
		public bool TryToRemoveRoofMaterialFirst(IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
		{
			AutoRoofEntity be = GetBlockEntity<AutoRoofEntity>(pos);
			if (be == null) return false;

			// An unknown variant (for example "None") returns false, and OnBlockBroken then breaks
			// the whole block.
			if (!AutoRoofVariants.TryGetValue(be.RoofVariant, out AutoRoofVariant roofVariant)) return false;

			// The last entry in the list is the topmost layer, which is the one taken off.
			var materialCollection = be.MaterialsReadOnly[be.MaterialsReadOnly.Count - 1];

			// Drops spawn only on the server, for survival players or breaks with no player, and
			// only when the variant returns materials.
			if (world.Side == EnumAppSide.Server && (byPlayer == null || byPlayer.WorldData.CurrentGameMode == EnumGameMode.Survival) && roofVariant.ReturnMaterials)
			{
				world.SpawnItemEntity(materialCollection.Primary, pos.ToVec3d());
				if (materialCollection.Additional != null)
				{
					foreach (var extraMaterial in materialCollection.Additional)
					{
						world.SpawnItemEntity(extraMaterial, pos.ToVec3d());
					}
				}
			}

			SoundAttributes? soundAttributes = roofVariant.Sounds?.GetBreakSound(byPlayer);
			if (soundAttributes != null)
			{
				world.PlaySoundAt(soundAttributes.Value, pos, 0, byPlayer);
			}

			SpawnBrokenParticles(pos, byPlayer);
			be.RemoveMaterial();

			// Checked after RemoveMaterial. A plant on a roof whose variant is no longer sod is
			// dropped.
			if (be.Plant != null && !be.RoofVariant.Contains("sod"))
			{
				world.SpawnItemEntity(be.Plant, pos.ToVec3d());
				be.Plant = null;
			}

			// Collision boxes are rebuilt on both sides. Meshes, selection boxes and light are
			// client-side state.
			be.GenerateCollisionBoxes();
			if (api.Side == EnumAppSide.Client)
			{
				be.ClearMeshData();
				be.GenerateSelectionBoxes();
				be.UpdateLightAbsorption();
			}
			be.MarkDirty(true, byPlayer);
			return true;
		}

		public bool TryRemoveSnowFirst(IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
		{
			AutoRoofEntity be = GetBlockEntity<AutoRoofEntity>(pos);
			if (be == null) return false;

			// Returns false when there is no snow, so the shovel then does nothing else.
			if (be.SnowCovered > 0)
			{
				Block snowBlock = world.BlockAccessor.GetBlock(new AssetLocation("game:snowblock"));
				// The break sound is taken from the game's snow block.
				world.PlaySoundAt(snowBlock.Sounds?.Break, pos, 0, byPlayer);
				SpawnSnowParticles(world, pos, byPlayer);
				be.SnowCovered = 0;

				be.MarkDirty(true, byPlayer);
				return true;
			}
			return false;
		}

		public bool TryRemovePlantFirst(IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
		{
			AutoRoofEntity be = GetBlockEntity<AutoRoofEntity>(pos);
			if (be == null) return false;

			// A plant is dropped whole, with its own break sound and particles, before any roof
			// layer is touched.
			if (be.Plant != null)
			{
				world.PlaySoundAt(be.Plant.Block.Sounds?.Break, pos, 0, byPlayer);
				world.SpawnItemEntity(be.Plant, pos.ToVec3d());

				be.Plant.Block.SpawnBlockBrokenParticles(pos, byPlayer);

				be.Plant = null;

				be.MarkDirty(true, byPlayer);

				return true;
			}
			return false;
		}

		private void SpawnSnowParticles(IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
		{
			BlockBrokenParticleProps bps = new BlockBrokenParticleProps();
			bps.blockdamage = new BlockDamage { Facing = BlockFacing.UP };
			bps.Init(world.Api);
			bps.blockdamage.Block = world.BlockAccessor.GetBlock(new AssetLocation("game:snowblock"));
			bps.blockdamage.Position = pos;
			// Particles float when the block's material density is below 1000.
			bps.boyant = bps.blockdamage.Block.MaterialDensity < 1000;

			world.SpawnParticles(bps, byPlayer);
		}

		public void SpawnBrokenParticles(BlockPos pos, IPlayer plr = null)
		{
			AutoRoofBlockBrokenParticleProps bps = new AutoRoofBlockBrokenParticleProps
			{
				rgbaColor = api.Side == EnumAppSide.Server ? 0 : GetRandomColor(api as ICoreClientAPI, pos, BlockFacing.UP),
				blockdamage = new BlockDamage { Facing = BlockFacing.UP }
			};
			bps.Init(api);
			bps.blockdamage.Block = this;
			bps.blockdamage.Position = pos;
			bps.boyant = MaterialDensity < 1000;

			api.World.SpawnParticles(bps, plr);

			// Creative players get a second burst of the same particles.
			if (plr?.WorldData?.CurrentGameMode == EnumGameMode.Creative)
			{
				api.World.SpawnParticles(bps, plr);
			}
		}

		/// <summary>
		/// Removes all the extra roof filler before the rest of the roof.
		/// </summary>
		public bool TryToRemoveRoofFillFirst(IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
		{
			AutoRoofEntity be = GetBlockEntity<AutoRoofEntity>(pos);
			if (be == null) return false;

			// There must be voxel cuboids and at least one fill block id, otherwise the break
			// moves on to the next layer.
			if (be.VoxelCuboids.Count == 0) return false;
			if (be.BlockIds == null) return false;
			if (be.BlockIds.Length == 0) return false;

			// Particles use the first fill block only.
			Block firstBlockFromBlockBreaking = world.BlockAccessor.GetBlock(be.BlockIds[0]);
			if (firstBlockFromBlockBreaking != null)
			{
				SpawnFillParticles(pos, firstBlockFromBlockBreaking, byPlayer);
			}

			// byPlayer is not null-checked here. OnBlockBroken reaches this method only with a
			// non-null player.
			if (world.Side == EnumAppSide.Server && byPlayer.WorldData.CurrentGameMode == EnumGameMode.Survival)
			{
				foreach (int id in be.BlockIds)
				{
					Block roofBlock = world.BlockAccessor.GetBlock(id);
					if (roofBlock != null)
					{
						ItemStack st = roofBlock.OnPickBlock(world, pos);
						world.SpawnItemEntity(st, pos.ToVec3d());
					}
				}
			}

			// The particles and item drops above are issued before RemoveChisel runs.
			be.RemoveChisel();
			return true;
		}


		public void SpawnFillParticles(BlockPos pos, Block block, IPlayer plr = null)
		{
			AutoRoofBlockBrokenParticleProps bps = new AutoRoofBlockBrokenParticleProps
			{
				rgbaColor = api.Side == EnumAppSide.Server ? 0 : block.GetRandomColor(api as ICoreClientAPI, pos, BlockFacing.UP),
				blockdamage = new BlockDamage { Facing = BlockFacing.UP }
			};
			bps.Init(api);
			bps.blockdamage.Block = block;
			bps.blockdamage.Position = pos;
			// Buoyancy follows this roof block's density, not the fill block's.
			bps.boyant = MaterialDensity < 1000;

			api.World.SpawnParticles(bps, plr);

			if (plr?.WorldData?.CurrentGameMode == EnumGameMode.Creative)
			{
				api.World.SpawnParticles(bps, plr);
			}
		}
		#endregion
		#region Colors
		public override void GetDecal(IWorldAccessor world, BlockPos pos, ITexPositionSource decalTexSource, ref MeshData decalModelData, ref MeshData blockModelData)
		{
			if (world.BlockAccessor.GetBlockEntity(pos) is AutoRoofEntity micro)
			{
				// The decal needs the entity's full mesh as the base geometry and a decal mesh
				// built from the given texture source.
				blockModelData = micro.GenMesh();
				decalModelData = micro.CreateDecalMesh(decalTexSource);
			}
			else
			{
				base.GetDecal(world, pos, decalTexSource, ref decalModelData, ref blockModelData);
			}
		}

		// This is used for particles.
		public override int GetColorWithoutTint(ICoreClientAPI capi, BlockPos pos)
		{
			AutoRoofEntity be = capi.World.BlockAccessor.GetBlockEntity(pos) as AutoRoofEntity;
			ITexPositionSource source = be?.GenerateBlockTextureSource();
			if (be != null && source != null)
			{
				// A snowy roof takes its average colour from the "snow-1" texture, and any other
				// roof from "color".
				string texturecode = be.SnowCovered > 0 ? "snow-1" : "color";
				TextureAtlasPosition tpos = source[texturecode];
				if (tpos != null)
				{
					return capi.BlockTextureAtlas.GetAverageColor(tpos.atlasTextureId);
				}
			}
			return base.GetColorWithoutTint(capi, pos);
		}

		// This is used for particles
		public override int GetRandomColor(ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex = -1)
		{

			AutoRoofEntity be = capi.World.BlockAccessor.GetBlockEntity(pos) as AutoRoofEntity;
			ITexPositionSource source = be?.GenerateBlockTextureSource();

			if (be != null)
			{
				// A roof with fill but no materials takes its colour from the first fill block, as
				// chiselled blocks do.
				if (be.MaterialsReadOnly.Count == 0 && be.VoxelCuboids.Count > 0 && be.BlockIds.Length > 0)
				{
					// Match the chisel behavior even though this can lead to random decal colors on the material roof
					return capi.World.BlockAccessor.GetBlock(be.BlockIds[0]).GetRandomColor(capi, pos, facing, rndIndex);
				}
				else if (source != null)
				{
					string texturecode = be.SnowCovered > 0 ? "snow-1" : "color";
					// The random colour comes from the atlas texture of the snow or plain roof
					// surface.
					int color = capi.BlockTextureAtlas.GetRandomColor(source[texturecode], rndIndex);

					// If we're using the grass roof, color it to match grass
					if (be.RoofVariant == "sod" || be.RoofVariant == "sod-bare")
					{
						// Both sod variants are tinted with the seasonal grass colour map, using
						// the rainfall and temperature at this position.
						ColorMapData? colorMapData = capi.World.GetColorMapData(this, pos.X, pos.Y, pos.Z);
						if (colorMapData != null)
						{
							ColorMapData colorMapDataValue = colorMapData.Value;
							color = capi.World.ApplyColorMapOnRgba("climatePlantTint", "seasonalGrass", color, colorMapDataValue.Rainfall, colorMapDataValue.Temperature);
						}
					}

					return color;
				}
			}

			// With no entity, or no texture source, the base colour lookup is used.
			return base.GetRandomColor(capi, pos, facing, rndIndex);
		}
		#endregion
	}
}
