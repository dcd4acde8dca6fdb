/*
 * Tracks how far a broken bloomery has been rebuilt, as a stage from 0 to 12, and turns back into
 * a working bloomery once all 12 missing brick sections are filled. Each fire brick the player
 * adds raises the stage. The stage drives currentModel, a list of shape element selectors that the
 * tesselator uses so that one more section shows per stage. The stage is saved in tree attributes,
 * and the model is rebuilt after loading and after each rebuild step. At stage 12 the block entity
 * is removed and a bloomery base with a chimney above it is placed.
 */
using System.Text;
using System.Threading;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using RebuildableBloomery.Config;
using Vintagestory.API.Server;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace RebuildableBloomery.BlockEntities
{
    public class BlockEntityDestroyedBloomery : BlockEntity
    {
		/// <summary>
		/// Held while OnTesselation reads currentModel on the tesselator thread; locktaken is the
		/// flag SpinLock.Enter sets.
		/// </summary>
		SpinLock destroyedbloomerylock;
		bool locktaken = false;
		private int stage = 0;

		// For Stage 0 undamaged block, for every level of stage,
		string[] currentModel;

		/// <summary>
		/// The setter clamps to 0..12, so 15 becomes 12 and -3 becomes 0. The 12 matches the count
		/// of brick sections used throughout this class.
		/// </summary>
		public int Stage {
			get {
				return stage;
			}
			set {
                if (value >= 0 && value <= 12)
                {
                    this.stage = value;
                }
                else if (value > 12)
                {
                    this.stage = 12;
                }
                else
                {
                    this.stage = 0;
                }
            }
		}

		public override void Initialize(ICoreAPI api)
		{
			base.Initialize(api);
			
			updateModel();
		}

		private void updateModel()
		{
			var model = new string[Stage + 1];
			model[0] = "Undestroyed/*";
			for (int i = 1; i <= Stage; i++)
			{
				model[i] = $"Destroyed/Section{i}/*";
			}
			currentModel = model;
		}

		public void TryRebuildBloomery(IPlayer player, IWorldAccessor world, BlockPos pos)
		{
			// May be unnecessary to have this check, yet here it is just in case
			if (world.Side != EnumAppSide.Server)
            {
				return;
            }
			
			// Always takes the next brick you had in your hand before. I'm not sure if there's an inventory tab conflict and players not being warned about it, but this might have a multiplayer problem
			var heldSlot = player.InventoryManager.ActiveHotbarSlot;
			int takenAmount = 1;

			// With Ctrl held, up to 5 bricks are taken, limited by the bricks still missing and by
			// the stack size. For example, Stage 4 with 20 in hand takes 5; Stage 9 with 20 takes
			// 3; Stage 4 with 2 takes 2. Without Ctrl it takes 1.
			if (Stage != 12)
            {
				var numberOfBricksToCompletion = 12 - Stage;
				
				if (player.Entity.Controls.CtrlKey) {
					if (numberOfBricksToCompletion >= 5 && heldSlot.Itemstack.StackSize >= 5)
                    {
						takenAmount = 5;
					}
					else if (heldSlot.Itemstack.StackSize >= numberOfBricksToCompletion)
                    {
						takenAmount = numberOfBricksToCompletion;
                    }
					else
                    {
						takenAmount = heldSlot.Itemstack.StackSize;
                    }
				}

				heldSlot.TakeOut(takenAmount);
				heldSlot.MarkDirty();

				// The setter clamps the new stage at 12.
				Stage += takenAmount;
				updateModel();

				// Both the entity data and the block are marked dirty, so the new stage syncs and
				// the mesh is rebuilt with the new model.
				world.BlockAccessor.MarkBlockEntityDirty(pos);
				world.BlockAccessor.MarkBlockDirty(pos);
			}

			if (Stage == 12)
            {
				// The code ending of the destroyed block is reused as the variant of the
				// bloomerybase that is placed.
				var parts = world.BlockAccessor.GetBlock(pos).CodeEndWithoutParts(1);

				var buildingBlock = world.BlockAccessor.GetBlock(new AssetLocation($"game:bloomerybase-{parts}"));
				var topBlock = world.BlockAccessor.GetBlock(new AssetLocation("game:bloomerychimney"));

                // The entity is removed before the base block is placed, so this entity does not
                // stay at the rebuilt position.
                world.BlockAccessor.RemoveBlockEntity(pos);
				world.BlockAccessor.SetBlock(buildingBlock.Id, pos);
				world.BlockAccessor.MarkBlockDirty(pos);
				
				world.BlockAccessor.SetBlock(topBlock.Id, pos.UpCopy()); // may also be unnecessary for chimney, but just in case
				world.BlockAccessor.MarkBlockDirty(pos.UpCopy());
            }
		}

		// Displays missing bricks when hovering over the block
		public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
		{
			// Shows the bricks still needed; for example, Stage 7 shows 5.
			dsc.AppendLine(Lang.Get("rebuildablebloomery:block-destroyedbloomery-missingbricks") + (12 - Stage));
			base.GetBlockInfo(forPlayer, dsc);
		}

		public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
		{
			var api = Api as ICoreClientAPI;
			
			MeshData mesh = new MeshData(true);

			destroyedbloomerylock.Enter(ref locktaken);

			Shape shape = api.TesselatorManager.GetCachedShape(this.Block.Shape.Base);
			// Only the shape elements matched by currentModel are tesselated. Returning true keeps
			// the default block mesh from being added as well.
			tessThreadTesselator.TesselateShape(this.Block, shape, out mesh, this.Block.Shape.RotateXYZCopy, null, currentModel);
			mesher.AddMeshData(mesh, 1);

			destroyedbloomerylock.Exit();
			locktaken = false;
			return true;
		}

		public override void ToTreeAttributes(ITreeAttribute tree)
		{
			base.ToTreeAttributes(tree);
			tree.SetInt("destroyedBloomeryStage", this.Stage);
		}

		public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
		{
			base.FromTreeAttributes(tree, worldAccessForResolve);

			// Goes through the clamping setter, defaulting to 0 when the key is absent.
			// updateModel then makes the rendered sections match the loaded stage.
			this.Stage = tree.GetInt("destroyedBloomeryStage", 0);
			updateModel();
		}
	}
}
