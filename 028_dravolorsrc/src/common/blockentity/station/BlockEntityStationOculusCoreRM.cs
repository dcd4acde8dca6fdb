/*
 * Runs the core block of a multiblock crafting station. On every one-second tick, the server
 * checks that four runestones of one tier, an eleven-block frame and a 3×3 open portal space sit
 * at fixed offsets from the core, with the offsets rotated for north/south or east/west facing.
 * When the frame is complete and a pedestal is linked, the portal space is filled with portal
 * blocks whose variant follows PowerStatus. Losing either condition removes them and drops the
 * inventory. RunOculusStartItemBlockCreationProcess copies a recipe's ingredients and essence cost
 * into this entity. TryConsumeRequiredRecipeEssence then draws essence from the linked provider
 * until the cost reaches zero, after which a grimoire (with rolled stats when enabled in config)
 * can be spawned below the core. On the client, right-clicking an incomplete structure highlights
 * missing or wrong blocks for about eleven seconds, and all recipe progress and structure flags
 * round-trip through the tree attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using dravolor.src.client.renderer.block;
using dravolor.src.common.block;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.item;
using dravolor.src.common.item.spell;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
namespace dravolor.src.common.blockentity.station
{
	/// <summary>
	/// Inherits ConnectedEssenceProviderPos, PowerStatus, RequiredEssenceAmount, the provider
	/// essence helpers, the inventory fields and the client API handle from BEMSEssenceConsumerRM.
	/// This class adds the structure layout, the recipe state and the portal handling on top of
	/// them.
	/// </summary>
	public class BlockEntityStationOculusCoreRM : BEMSEssenceConsumerRM
	{
		//
		protected ModSystemRifts RiftSys;
		//
		private static readonly List<Vec3i> OculusRunestonesNorthSouth = new List<Vec3i>
		{
			//Runestones (North & South)
			new Vec3i(-2, 0, -1),
			new Vec3i(-2, 0, 1),
			new Vec3i(2, 0, -1),
			new Vec3i(2, 0, 1),
		};
		/// <summary>
		/// Runestone offsets from the core. In the north/south layout they sit two blocks out on x
		/// and one block forward and back on z, all level with the core; the east/west list is the
		/// same four spots with x and z swapped. GetMissingOculusBlocks reads these lists, but
		/// RunRunestoneCapUpdate and RunOculusChecksForCompletion repeat the same offsets inline,
		/// so a layout change must be made in all three places.
		/// </summary>
		private static readonly List<Vec3i> OculusRunestonesEastWest = new List<Vec3i>
		{
			//Runestones (East & West)
			new Vec3i(-1, 0, -2),
			new Vec3i(1, 0, -2),
			new Vec3i(-1, 0, 2),
			new Vec3i(1, 0, 2),
		};
		//
		private static readonly List<Vec3i> OculusFrameNorthSouth = new List<Vec3i>
		{
			//Top Bar (North & South)
			new Vec3i(-1, -4, 0),
			new Vec3i(0, -4, 0),
			new Vec3i(1, -4, 0),
			new Vec3i(2, -3, 0),
			new Vec3i(2, -2, 0),
			new Vec3i(2, -1, 0),
			new Vec3i(-2, -3, 0),
			new Vec3i(-2, -2, 0),
			new Vec3i(-2, -1, 0),
			new Vec3i(1, 0, 0),
			new Vec3i(-1, 0, 0),
		};
		/// <summary>
		/// Eleven frame offsets per facing: three blocks four below the core, a column of three on
		/// each side two blocks out at depths one to three, and one block directly beside the core
		/// on each side. The east/west list is the north/south list with x moved onto z.
		/// RunOculusChecksForCompletion repeats these offsets as separate variables.
		/// </summary>
		private static readonly List<Vec3i> OculusFrameEastWest = new List<Vec3i>
		{
			//Top Bar (East & West)
			new Vec3i(0, -4, -1),
			new Vec3i(0, -4, 0),
			new Vec3i(0, -4, 1),
			new Vec3i(0, -3, 2),
			new Vec3i(0, -2, 2),
			new Vec3i(0, -1, 2),
			new Vec3i(0, -3, -2),
			new Vec3i(0, -2, -2),
			new Vec3i(0, -1, -2),
			new Vec3i(0, 0, 1),
			new Vec3i(0, 0, -1),
		};
		//
		private static readonly List<Vec3i> OculusPortalNorthSouth = new List<Vec3i>
		{
			//Oculus Portal (North & South)
			new Vec3i(-1, -1, 0),
			new Vec3i(0, -1, 0),
			new Vec3i(1, -1, 0),
			new Vec3i(-1, -2, 0),
			new Vec3i(0, -2, 0),
			new Vec3i(1, -2, 0),
			new Vec3i(-1, -3, 0),
			new Vec3i(0, -3, 0),
			new Vec3i(1, -3, 0),
		};
		/// <summary>
		/// The 3×3 opening inside the frame, one to three blocks below the core. All nine cells
		/// must be air or portal blocks for the structure to count as complete, and they are
		/// exactly the cells that RunOculusPortalBlockPlacement fills and
		/// RunOculusPortalBlockPlacementRemove clears.
		/// </summary>
		private static readonly List<Vec3i> OculusPortalEastWest = new List<Vec3i>
		{
			//Oculus Portal (East & West)
			new Vec3i(0, -1, -1),
			new Vec3i(0, -1, 0),
			new Vec3i(0, -1, 1),
			new Vec3i(0, -2, -1),
			new Vec3i(0, -2, 0),
			new Vec3i(0, -2, 1),
			new Vec3i(0, -3, -1),
			new Vec3i(0, -3, 0),
			new Vec3i(0, -3, 1)
		};
		//
		ShapeBlockStationOculusPortalRendererRM renderer;
		//
		protected string OculusInventoryIDTextOnly { get; } = "blockentity-oculus-anchorinventoryid_rm";
		/// <summary>
		/// Highlight slot id shared by HighlightMissingOculusBlocks and ClearOculusHighlights.
		/// Clearing sends an empty list to this same slot, so it replaces only the highlights this
		/// entity set.
		/// </summary>
		private const int OCULUS_HIGHLIGHT_SLOT = 9413;
		/// <summary>
		/// Null when the block carries no BEBehaviorAnimatable, because the behavior lookup is
		/// null-conditional.
		/// </summary>
		private BlockEntityAnimationUtil animUtil { get => GetBehavior<BEBehaviorAnimatable>()?.animUtil; }
		//
		public override InventoryBase Inventory { get => inventory; }
		public override string InventoryClassName { get => "StationOculusContents"; }
		public virtual string DialogTitle { get => Lang.Get("Oculus"); }

		/// <summary>
		/// Tier read from the four runestones: 3 when every code path contains mastercraft, 2 for
		/// advanced, 1 for basic, and 0 when a stone is missing or the tiers do not all match.
		/// RunRunestoneCapUpdate rewrites it on every tick on both sides, and the server-side
		/// completion check sets it again.
		/// </summary>
		public int RunestoneTierCaps { get; set; }
		/// <summary>
		/// Copied from the active recipe in RunOculusStartItemBlockCreationProcess and set back to
		/// 0 on reset.
		/// </summary>
		public int RunestoneTierRecipe { get; set; }
		/// <summary>
		/// Null when no pedestal is linked. Portal placement, completion and payout all require it,
		/// and breaking this block clears the pedestal's link back to it.
		/// </summary>
		public Vec3i ConnectedOculusPedestalPos { get; set; }
		/// <summary>
		/// Set true on the server once runestones, frame and portal space all pass. It goes false
		/// again only when runestones or frame fail, so blocking the portal space after completion
		/// does not reset it.
		/// </summary>
		public bool MultiblockStructureComplete { get; set; }
		/// <summary>
		/// Stricter than MultiblockStructureComplete, because it also needs a linked pedestal whose
		/// block entity exists; losing either condition clears it.
		/// </summary>
		public bool CompletedOculus { get; set; }
		//
		public int WrongItemCounter { get; set; }
		//
		public int BaseTick { get; set; }
		//
		public bool CraftingRecipePaused { get; set; }
		//
		public string NextIngredientInRecipe { get; set; }
		//
		public bool RequireEssenceNeutral { get; set; }
		public bool RequireEssenceLight { get; set; }
		public bool RequireEssenceDark { get; set; }
		//
		public int RequireEssenceNeutralAmount { get; set; }
		/// <summary>
		/// Remaining essence still owed for the current recipe, one field per type. Recipe start
		/// fills only the field matching RequiredEssenceType, and payment steps count it down to 0.
		/// An "anything" recipe keeps its remaining cost in the inherited RequiredEssenceAmount
		/// instead.
		/// </summary>
		public int RequireEssenceLightAmount { get; set; }
		public int RequireEssenceDarkAmount { get; set; }
		//
		public bool AltarBlockPoweredOn { get; set; }
		//
		public float StoredManaCurrent { get; set; }
		public float StoredManaMax { get; set; }
		//
		public float InputTotalTimeToCompleteRecipe { get; set; }
		public float InputItemProcessingTime { get; set; }
		public float InputItemProcessCounter { get; set; }
		//
		public float ProcessingTimeCurrent { get; set; }
		public float ProcessingTimeMax { get; set; }
		//
		public string NextReagentInOculusRecipe { get; set; }
		//
		public Dictionary<string, AssetLocation> IngredientItems { get; set; }
		/// <summary>
		/// Keyed by ESynthesisRecipeSlot names such as ingredientslot1, with the matching amounts
		/// in IngredientAmounts under the same keys. Recipe start fills both with copies, so
		/// changes here never reach the shared recipe definitions.
		/// </summary>
		public Dictionary<string, int> IngredientAmounts { get; set; }
		//
		public Dictionary<string, AssetLocation> OptionalIngredientItems { get; set; }
		public Dictionary<string, int> OptionalIngredientAmounts { get; set; }
		//
		public Dictionary<string, int> IngredientAmountsOriginalDictionary { get; set; }
		//
		public string RequiredEssenceType { get; set; }
		//
		public string OutputItemId { get; set; }
		public string OutputBlockId { get; set; }
		public int OutputAmount { get; set; }
		//

		public double BlastRadiusDamageBlock { get; set; }
		public double BlastRadiusDamageEntity { get; set; }
		/// <summary>
		/// Read-only from outside. lastEntityCollideMs is stamped with the world's elapsed
		/// milliseconds on every infusion tick.
		/// </summary>
		public long lastOwnPlayerCollideMs { get; private set; }
		public long lastEntityCollideMs { get; private set; }
		/// <summary>
		/// Client-side highlight timeout. Interact starts it at 0, OnGameTickHighlights adds one
		/// per second while it runs, and once the count passes 10 the highlights are cleared.
		/// </summary>
		public bool IsTimerForHighlightResetRunning { get; set; }
		public int TimerForHighlightReset { get; set; }
		/// <summary>
		/// Cache for UpdateOculusPortalState holding the existence and power values it last acted
		/// on, so portal blocks are rewritten only when one of them changes. These values are not
		/// saved, so the first call after loading always rebuilds.
		/// </summary>
		private bool OculusPortalStateInitialized { get; set; }
		private bool LastOculusPortalShouldExist { get; set; }
		private string LastOculusPortalPowerStatus { get; set; }

		public static string NAME { get; } = "BlockEntityStationOculusCoreRM";

		/// <summary>
		/// Slot 0 holds the item whose code selects the recipe.
		/// RunCheckToSeeIfTooManyItemsWereConsumed matches slots from index 1 up to recipe
		/// ingredient slots.
		/// </summary>
		public int SlotInput1 = 0;
		public int SlotInput2 = 1;
		public int SlotFuel = 2;
		public int SlotOutput = 3;
		//Not real items in GUI slots, just used as prefixed indexes for the items consumed by the recipe.
		public int ItemCostInput1 = 4;
		public int ItemCostInput2 = 4;
		public int ItemCostFuel = 8;
		//
		public BlockEntityStationOculusCoreRM()
		{
			//Size adjustments
			MaxSlots = 32;

			// One tick unit, and the highlight timer starts stopped at zero.
			BaseTick = 1;
			IsTimerForHighlightResetRunning = false;
			TimerForHighlightReset = 0;

			// Built after MaxSlots is set to 32, so the inventory has 32 slots, each made by
			// CreateSlot. Its id and position are assigned later in Initialize, because Pos is not
			// known during construction.
			inventory = new InventoryGeneric(MaxSlots, null, null, CreateSlot);
			((InventoryBase)inventory).SlotModified += new Action<int>(OnSlotModified);
			((InventoryBase)inventory).OnInventoryClosed += new OnInventoryClosedDelegate(OnInventoryClosed);
			((InventoryBase)inventory).OnInventoryOpened += new OnInventoryOpenedDelegate(OnInvOpened);
		}
		//
		public override void Initialize(ICoreAPI api)
		{
			//
			base.Initialize(api);
			//
			((InventoryBase)inventory).Pos = Pos;
			((InventoryBase)inventory).LateInitialize(OculusInventoryIDTextOnly + "-" + Pos.X.ToString() + "/" + Pos.Y.ToString() + "/" + Pos.Z.ToString(), api);
			//
			RegisterGameTickListener(OnInfusionTick, 1000, 0);
			//
			if (api.World.Side.IsClient())
			{
				// The highlight timeout runs only on the client, where the highlights exist. The
				// infusion tick registered above runs on both sides once per second.
				RegisterGameTickListener(OnGameTickHighlights, 1000, 0);
			}
			//
			BlastRadiusDamageBlock = 5;
			// Radii used by TriggerExplosion; the block radius also sizes the land-claim scan in
			// nearToClaimedLand.
			BlastRadiusDamageEntity = 6;
			RiftSys = api.ModLoader.GetModSystem<ModSystemRifts>(true);
			// Caching accessor shared by the completion check and the portal walks. It is created
			// here, so those methods cannot run before Initialize.
			BlockAccess = api.World.GetCachingBlockAccessor(false, false);
			// Checks the structure once at load, so the completion flags are current before the
			// first tick; on the client this call does nothing.
			RunOculusChecksForCompletion(api.World, Pos);
			//
			if (api is ICoreClientAPI)
			{
				//
				if (Block.Code.Path.Contains("-normal"))
				{
					//Renderer
					renderer = new ShapeBlockStationOculusPortalRendererRM(api as ICoreClientAPI, Pos);
					(api as ICoreClientAPI).Event.RegisterRenderer(renderer, EnumRenderStage.AfterBlit, "stationoculusportalrenderer");
				}
			}
		}
		/// <summary>
		/// Override the Tooltip from a Block
		/// </summary>
		/// <param name="forPlayer"></param>
		/// <param name="dsc"></param>
		public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
		{
			// Players without the magic-unlocked attribute set to true see a single placeholder
			// line. Everyone else gets the base info plus the link, structure and hint lines.
			if(!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") ||
				!forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
			{
				dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
			}
			else
			{
				//
				base.GetBlockInfo(forPlayer, dsc);
				//
				int numconnected = 0;
				// Counts the two possible links, provider and pedestal, so the total is 0, 1 or 2,
				// and 2 is reported as full.
				if (ConnectedEssenceProviderPos != null) numconnected++;
				if (ConnectedOculusPedestalPos != null) numconnected++;
				//
				if (numconnected >= 2)
					dsc.AppendLine("Connected magic stations: " + numconnected.ToString() + " (Full)");
				else
					dsc.AppendLine("Connected magic stations: " + numconnected.ToString());

				// The four blocks below cover each combination of provider and pedestal links.
				// Each prints a separator, and only while the player sneaks does it add leyline
				// details for the links present and a message for each missing one.
				if (ConnectedEssenceProviderPos != null && ConnectedOculusPedestalPos != null)
				{
					dsc.AppendLine("================================");
					if (forPlayer.Entity.Controls.Sneak)
					{
						if (ConnectedOculusPedestalPos != null)
						{
							AddLeylineInfoToInfoBox(ConnectedOculusPedestalPos, dsc);
						}
						if (ConnectedEssenceProviderPos != null)
						{
							AddLeylineInfoToInfoBox(ConnectedEssenceProviderPos, dsc);
						}
						dsc.AppendLine("================================");
					}
				}
				if (ConnectedEssenceProviderPos != null && ConnectedOculusPedestalPos == null)
				{
					dsc.AppendLine("================================");
					if (forPlayer.Entity.Controls.Sneak)
					{
						dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-nooculuspedestal"));

						if (ConnectedEssenceProviderPos != null)
						{
							AddLeylineInfoToInfoBox(ConnectedEssenceProviderPos, dsc);
						}
						dsc.AppendLine("================================");
					}
				}
				if (ConnectedEssenceProviderPos == null && ConnectedOculusPedestalPos != null)
				{
					dsc.AppendLine("================================");
					if (forPlayer.Entity.Controls.Sneak)
					{
						if (ConnectedOculusPedestalPos != null)
						{
							AddLeylineInfoToInfoBox(ConnectedOculusPedestalPos, dsc);
						}
						dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-noessencegenerator"));
						dsc.AppendLine("================================");
					}
				}
				if (ConnectedEssenceProviderPos == null && ConnectedOculusPedestalPos == null)
				{
					dsc.AppendLine("================================");
					if (forPlayer.Entity.Controls.Sneak)
					{
						dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-nooculuspedestal"));
						dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-noessencegenerator"));
						dsc.AppendLine("================================");
					}
				}
				// A full completion outranks the frame-only message. The right-click hint appears
				// only while the frame is incomplete.
				if (CompletedOculus)
				{
					dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-structurecomplete"));
				}
				else
				{
					if (MultiblockStructureComplete)
					{
						dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-framecomplete"));
					}
					else
					{
						dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-frameincomplete"));

						dsc.AppendLine("================================");
						// The hint is shown only on the client, where OnPlayerRightClick toggles
						// the highlights.
						if (Api.World.Side.IsClient() && !MultiblockStructureComplete)
						{
							var be = capi.World.Player;

							dsc.AppendLine("[Right-Click] to show missing/wrong blocks.");

							dsc.AppendLine("================================");
						}
					}
				}
				if (ConnectedOculusPedestalPos == null)
				{
					dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-missingpedestal"));
				}
				if (ConnectedEssenceProviderPos != null)
				{
					dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-hasessencegenerator"));
				}
				else
				{
					dsc.AppendLine(Lang.Get("dravolor:msg-world-oculus-missingessencegenerator"));
				}
				dsc.AppendLine("================================");
				dsc.AppendLine("Check the pedestal for more info.");
				dsc.AppendLine("================================");
			}
		}
		/// <summary>
		/// Take the data out of the TreeAttributes.
		/// </summary>
		/// <param name="tree"></param>
		/// <param name="worldForResolving"></param>
		public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
		{
			//
			base.FromTreeAttributes(tree, worldForResolving);
			//
			((InventoryBase)inventory).FromTreeAttributes(tree.GetTreeAttribute("inventory"));
			// Api is still null when loading happens before Initialize, and in that case the
			// inventory's after-load resolution is skipped here.
			if (Api != null)
			{
				((InventoryBase)inventory).AfterBlocksLoaded(Api.World);
			}
			//
			RunestoneTierCaps = tree.GetInt("blockentity-oculusanchor-runestonetier-caps_rm", 0);
			RunestoneTierRecipe = tree.GetInt("blockentity-oculusanchor-runestonetier-recipe_rm", 0);
			//
			ConnectedOculusPedestalPos = TreeAttributeUtil.GetVec3i(tree, "blockentity-oculuscore-connectedoculuspedestal-blockpos_rm", null);
			//
			MultiblockStructureComplete = tree.GetBool("blockentity-oculusanchor-multiblockstructurecomplete_rm", false);
			
			// Defaults to incomplete when the key is absent, so a freshly loaded core stays
			// unpowered until the server's completion check decides otherwise.
			PowerStatus = tree.GetString("blockentity-oculusanchor-powerstatus_rm", EOculusCorePowerStatus.incomplete.ToString()); //Internal Power Status

			// This key differs from the frame flag's key only by its suffix; the one ending in
			// "full" belongs to CompletedOculus.
			CompletedOculus = tree.GetBool("blockentity-oculusanchor-multiblockstructurecomplete_rmfull", false);

			//
			WrongItemCounter = tree.GetInt("wrongitemcounter", 0);
			//
			CraftingRecipePaused = tree.GetBool("blockentity-oculusanchor-craftingrecipepaused_rm", false);
			//
			NextIngredientInRecipe = tree.GetString("blockentity-oculusanchor-nextingredient_rm", "game:rot");
			//
			RequireEssenceNeutral = tree.GetBool("blockentity-oculusanchor-requireessenceneutral_rm", false);

			RequireEssenceLight = tree.GetBool("blockentity-oculusanchor-requireessencelight_rm", false);

			RequireEssenceDark = tree.GetBool("blockentity-oculusanchor-requireessencedark_rm", false);
			//
			RequireEssenceNeutralAmount = tree.GetInt("blockentity-oculusanchor-requireessenceneutral-amount_rm", 0);

			RequireEssenceLightAmount = tree.GetInt("blockentity-oculusanchor-requireessencelight-amount_rm", 0);

			RequireEssenceDarkAmount = tree.GetInt("blockentity-oculusanchor-requireessencedark-amount_rm", 0);
			//
			RequiredEssenceType = tree.GetString("blockentity-oculusanchor-requiredessencetype_rm");
			RequiredEssenceAmount = tree.GetInt("blockentity-oculusanchor-requiredessenceamount_rm");
			//
			OutputItemId = tree.GetString("blockentity-oculusanchor-outputitemid_rm");
			OutputBlockId = tree.GetString("blockentity-oculusanchor-outputblockid_rm");
			OutputAmount = tree.GetInt("blockentity-oculusanchor-outputamount_rm");

			// Ingredient dictionaries are restored only when they are null or empty, so a recipe
			// already held in memory is not overwritten. They are stored as two parallel
			// comma-joined strings, one for keys and one for values.
			if (IngredientItems == null || IngredientItems.Count == 0)
			{
				List<string> keys = new List<string>();
				List<string> values = new List<string>();

				if (tree.GetString("testarray1key") != null && tree.GetString("testarray1value") != null)
				{
					keys = tree.GetString("testarray1key").Split(',').ToList();
					values = tree.GetString("testarray1value").Split(',').ToList();
					// Zip pairs keys and values by position and stops at the shorter list, and
					// ToDictionary throws on a repeated key. For example, keys
					// "ingredientslot1,ingredientslot2" with values "game:flint,game:stick" give
					// two entries.
					if (keys.Zip(values, (k, v) => new { Key = k, Value = v })
							.ToDictionary(x => x.Key, x => new AssetLocation(x.Value)).Count > 0)
					{
						IngredientItems = keys.Zip(values, (k, v) => new { Key = k, Value = v })
							.ToDictionary(x => x.Key, x => new AssetLocation(x.Value));
					}
				}
			}
			if (IngredientAmounts == null || IngredientAmounts.Count == 0)
			{
				List<string> keys = new List<string>();
				List<string> values = new List<string>();

				if (tree.GetString("testarray2key") != null && tree.GetString("testarray2value") != null)
				{
					keys = tree.GetString("testarray2key").Split(',').ToList();
					values = tree.GetString("testarray2value").Split(',').ToList();

					// Same scheme for amounts. int.Parse throws on a value that is not a whole
					// number; the values "4,2" parse to 4 and 2.
					if (keys.Zip(values, (k, v) => new { Key = k, Value = v })
							.ToDictionary(x => x.Key, x => int.Parse(x.Value)).Count > 0)
					{
						IngredientAmounts = keys.Zip(values, (k, v) => new { Key = k, Value = v })
							.ToDictionary(x => x.Key, x => int.Parse(x.Value));
					}
				}
			}
		}
		/// <summary>
		/// Push the data into the TreeAttributes.
		/// </summary>
		/// <param name="tree"></param>
		public override void ToTreeAttributes(ITreeAttribute tree)
		{
			//
			base.ToTreeAttributes(tree);
			//
			ITreeAttribute invTree = new TreeAttribute();

			((InventoryBase)inventory).ToTreeAttributes(invTree);

			// The inventory gets its own subtree under "inventory", which FromTreeAttributes reads
			// back.
			tree["inventory"] = invTree;
			//
			tree.SetInt("blockentity-oculusanchor-runestonetier-caps_rm", RunestoneTierCaps);
			tree.SetInt("blockentity-oculusanchor-runestonetier-recipe_rm", RunestoneTierRecipe);
			//
			if (ConnectedOculusPedestalPos != null)
			{
				// Written only while linked. On load a missing key yields null, which is how the
				// unlinked state round-trips.
				TreeAttributeUtil.SetVec3i(tree, "blockentity-oculuscore-connectedoculuspedestal-blockpos_rm", ConnectedOculusPedestalPos);
			}
			tree.SetBool("blockentity-oculusanchor-multiblockstructurecomplete_rm", MultiblockStructureComplete);

			tree.SetString("blockentity-oculusanchor-powerstatus_rm", PowerStatus); //Internal Power Status
			
			//
			tree.SetBool("blockentity-oculusanchor-multiblockstructurecomplete_rmfull", CompletedOculus);

			tree.SetInt("wrongitemcounter", WrongItemCounter);
			//
			tree.SetBool("blockentity-oculusanchor-craftingrecipepaused_rm", CraftingRecipePaused);

			tree.SetString("blockentity-oculusanchor-nextingredient_rm", NextIngredientInRecipe);
			//
			tree.SetBool("blockentity-oculusanchor-requireessenceneutral_rm", RequireEssenceNeutral);

			tree.SetBool("blockentity-oculusanchor-requireessencelight_rm", RequireEssenceLight);

			tree.SetBool("blockentity-oculusanchor-requireessencedark_rm", RequireEssenceDark);
			//
			tree.SetInt("blockentity-oculusanchor-requireessenceneutral-amount_rm", RequireEssenceNeutralAmount);

			tree.SetInt("blockentity-oculusanchor-requireessencelight-amount_rm", RequireEssenceLightAmount);

			tree.SetInt("blockentity-oculusanchor-requireessencedark-amount_rm", RequireEssenceDarkAmount);
			//
			tree.SetString("blockentity-oculusanchor-requiredessencetype_rm", RequiredEssenceType);

			tree.SetInt("blockentity-oculusanchor-requiredessenceamount_rm", RequiredEssenceAmount);
			//
			tree.SetString("blockentity-oculusanchor-outputitemid_rm", OutputItemId);

			tree.SetString("blockentity-oculusanchor-outputblockid_rm", OutputBlockId);

			tree.SetInt("blockentity-oculusanchor-outputamount_rm", OutputAmount);
			//
			if (IngredientItems != null && IngredientItems.Count > 0 &&
				IngredientAmounts != null && IngredientAmounts.Count > 0 &&
				!Inventory[0].Empty)
			{
				// Ingredient strings are written only while both dictionaries have entries and
				// slot 0 holds an item; otherwise nothing is written for them here.
				string keystring1 = "";
				string valuestring1 = "";
				string keystring2 = "";
				string valuestring2 = "";

				foreach (KeyValuePair<string, AssetLocation> entry in IngredientItems)
				{
					keystring1 += entry.Key + ",";
					valuestring1 += entry.Value + ",";
				}
				// Each entry appends "key," and "value,", and the trailing commas are trimmed
				// below. For example, ingredientslot1→4 and ingredientslot2→2 give
				// "ingredientslot1,ingredientslot2" and "4,2".
				foreach (KeyValuePair<string, int> entry in IngredientAmounts)
				{
					keystring2 += entry.Key + ",";
					valuestring2 += entry.Value.ToString() + ",";
				}

				// With at least one entry in each dictionary none of these strings can be empty,
				// so the trim and write always run inside the outer check.
				if (keystring1.Equals("") == false && valuestring1.Equals("") == false && keystring2.Equals("") == false && valuestring2.Equals("") == false)
				{
					keystring1 = keystring1.TrimEnd(',');
					valuestring1 = valuestring1.TrimEnd(',');
					keystring2 = keystring2.TrimEnd(',');
					valuestring2 = valuestring2.TrimEnd(',');

					tree.SetString("testarray1key", keystring1);
					tree.SetString("testarray1value", valuestring1);
					tree.SetString("testarray2key", keystring2);
					tree.SetString("testarray2value", valuestring2);
				}
			}
		}

		private void OnInvOpened(IPlayer player)
		{
			//
		}
		//
		private void OnInventoryClosed(IPlayer player)
		{
			// Dropping the dialog reference lets a later open create a new one. The chunk is
			// marked modified so that whatever was left in the inventory gets saved.
			invDialog?.Dispose();
			invDialog = null;
			Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
		}
		//
		private void OnSlotModified(int slot)
		{
			// Re-reads the block at Pos, so Block matches the world before the change is synced.
			base.Block = Api.World.BlockAccessor.GetBlock(Pos);

			// True only on the server, which asks clients to redraw the block after the sync; the
			// client marks it locally without a redraw.
			MarkDirty(Api.Side == EnumAppSide.Server);

			Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
		}

		//
		public int getInventoryStackLimit()
		{
			return 64;
		}
		//
		/// <summary>
		/// Called when the player right-clicks the block.
		/// </summary>
		/// <param name="byPlayer"></param>
		/// <param name="blockSel"></param>
		/// <returns></returns>
		public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
		{
			//
			if(!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") ||
				!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
			{
				// The message goes out only from the client side (see SendPlayerMessage).
				// Returning false leaves the click unhandled.
				SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");

				return false;
			}
			else
			{
				//
				if (!byPlayer.Entity.RightHandItemSlot.Empty &&
					byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null &&
					(byPlayer.Entity.RightHandItemSlot.Itemstack.Item as ItemToolResonatorRM) != null)
				{
					// With a resonator in hand the click is not handled here, so using that tool
					// never toggles the highlights.
					return false;
				}
				// Highlights are per player, live on the client, and are offered only while the
				// frame is incomplete. Each click toggles them on or off.
				if (Api.World.Side.IsClient() && !MultiblockStructureComplete)
				{
					if (CanSeeMissingBlocks)
					{
						ClearOculusHighlights(byPlayer);
						CanSeeMissingBlocks = false;
					}
					else
					{
						// Interact highlights the problem blocks and starts the timeout.
						// CanSeeMissingBlocks flips even when Interact finds nothing to show.
						Interact(byPlayer, true);
						CanSeeMissingBlocks = true;
					}
				}
				//
				return false; //If set to true then it starts looping the sound of picking up wool or picking up a block or etc.
			}
		}

		private void SetDialogValues(ITreeAttribute dialogTree)
		{
			//
		}
		//
		/// <summary>
		/// Called when the block has been broken or unloaded
		/// </summary>
		public override void OnBlockRemoved()
		{
			//
			DisposeRenderer();
			//
			RunOculusPortalBlockPlacementRemove(Api.World, Pos);
			//
			if(ConnectedOculusPedestalPos != null)
			{
				//
				RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedOculusPedestalPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
			}
			// Both links get a disconnect particle effect at their positions. The portal blocks
			// were cleared just before this, so none remain after the core is gone.
			if (ConnectedEssenceProviderPos != null)
			{
				//
				RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
			}
			//
			base.OnBlockRemoved();
		}
		public override void OnBlockBroken(IPlayer byPlayer = null)
		{
			// Highlights exist only on the client. byPlayer may be null, and ClearOculusHighlights
			// ignores that case.
			if (Api.Side == EnumAppSide.Client)
			{
				ClearOculusHighlights(byPlayer);
			}
			//
			if (ConnectedOculusPedestalPos != null)
			{
				//
				BlockEntityStationOculusPedestalRM savedOculusPedestal = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusPedestalPos.AsBlockPos) as BlockEntityStationOculusPedestalRM;
				// Clears the pedestal's back-link so it no longer points at a core that is gone.
				// If a different block entity, or none, stands at the stored position, this step
				// is skipped.
				if (savedOculusPedestal != null)
				{
					RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedOculusPedestalPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
					//
					savedOculusPedestal.ConnectedOculusCorePos = null;
					savedOculusPedestal.MarkDirty(true);
				}
			}
			//
			base.OnBlockBroken(byPlayer);
		}
		//
		/// <summary>
		/// Called when the instance of the chunk the block is loaded in gets discarded/unloaded
		/// (Not called serverside apparently, so you should probably also use the Dispose() method in your BlockEntity)
		/// </summary>
		public override void OnBlockUnloaded()
		{
			// Unloading also frees the client renderer; the base frees the caching block accessor.
			// The null guard in DisposeRenderer makes a later DisposeRenderer call harmless.
			DisposeRenderer();
			//
			base.OnBlockUnloaded();
		}
		//
		public override void OnReceivedServerPacket(int packetid, byte[] data)
		{
			//
			if (packetid == 1001)
			{
				(Api.World as IClientWorldAccessor).Player.InventoryManager.CloseInventory(Inventory);
				// For this packet id the client closes the inventory and disposes any open dialog;
				// other ids are ignored.
				invDialog?.TryClose();
				invDialog?.Dispose();
				invDialog = null;
			}
		}
		//
		public bool Interact(IPlayer byPlayer, bool preferThis)
		{
			// Restarting the timer on every call keeps the highlights for a full timeout after the
			// latest click.
			IsTimerForHighlightResetRunning = true;
			TimerForHighlightReset = 0;

			// An empty dictionary means frame, runestones and portal space all pass. Otherwise
			// every listed position is counted; for example, two missing frame blocks plus four
			// mixed-tier runestones give 6.
			Dictionary<string, List<BlockPos>> missingBlocks = GetMissingOculusBlocks();
			if (missingBlocks.Count > 0)
			{
				int missingCount = 0;
				foreach (List<BlockPos> positions in missingBlocks.Values)
				{
					missingCount += positions.Count;
				}
				// capi is set only on the client. On the server the message is skipped, but
				// highlights are still requested.
				if (capi != null)
				{
					capi.TriggerIngameError(this, "incomplete", Lang.Get("<strong>Incomplete oculus frame, {0} blocks are missing or wrong.</strong>", missingCount));
				}
				HighlightMissingOculusBlocks(byPlayer, missingBlocks);
				return false;
			}
			else
			{
				//
				ItemSlot currentActiveHotbarObj = byPlayer.InventoryManager.ActiveHotbarSlot;

				// With a complete structure, the result is true only when the player's active
				// hotbar slot is empty.
				if (currentActiveHotbarObj.Empty)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}
		//
		private Dictionary<string, List<BlockPos>> GetMissingOculusBlocks()
		{
			// Groups problem positions by category (magicframe, runestone, portalspace), which
			// HighlightMissingOculusBlocks turns into colours. Any facing other than north or
			// south uses the east/west lists.
			Dictionary<string, List<BlockPos>> missingBlocks = new Dictionary<string, List<BlockPos>>();
			bool northSouth = Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south");
			List<Vec3i> runestones = northSouth ? OculusRunestonesNorthSouth : OculusRunestonesEastWest;
			List<Vec3i> frame = northSouth ? OculusFrameNorthSouth : OculusFrameEastWest;
			List<Vec3i> portal = northSouth ? OculusPortalNorthSouth : OculusPortalEastWest;

			foreach (Vec3i offset in frame)
			{
				BlockPos pos = Pos.AddCopy(offset.X, offset.Y, offset.Z);
				Block checkBlock = Api.World.BlockAccessor.GetBlock(pos);

				if (!(checkBlock is BlockMultiblockMagicFrameRM))
				{
					AddMissingOculusBlock(missingBlocks, "magicframe", pos);
				}
			}

			// Every runestone must exist and have a recognised tier. When all four do but the
			// tiers differ, all four positions are flagged, because no single stone is wrong on
			// its own. For example, three basic and one advanced flag all four.
			bool hasValidRunestones = true;
			string foundTier = null;
			bool hasMixedTiers = false;
			List<BlockPos> validRunestonePositions = new List<BlockPos>();
			foreach (Vec3i offset in runestones)
			{
				BlockPos pos = Pos.AddCopy(offset.X, offset.Y, offset.Z);
				validRunestonePositions.Add(pos);
				Block checkBlock = Api.World.BlockAccessor.GetBlock(pos);

				if (!(checkBlock is BlockRunestoneRM))
				{
					hasValidRunestones = false;
					AddMissingOculusBlock(missingBlocks, "runestone", pos);
					continue;
				}

				string runestoneTier = GetOculusRunestoneTier(checkBlock);
				if (runestoneTier == null)
				{
					hasValidRunestones = false;
					AddMissingOculusBlock(missingBlocks, "runestone", pos);
					continue;
				}

				// The first valid stone sets the reference tier, and each later stone is compared
				// against it.
				if (foundTier == null)
				{
					foundTier = runestoneTier;
				}
				else if (foundTier != runestoneTier)
				{
					hasMixedTiers = true;
				}
			}

			// Mixed tiers are reported only when no stone was missing, so a gap is shown first.
			// The duplicate check in AddMissingOculusBlock keeps each position listed once.
			if (hasValidRunestones && hasMixedTiers)
			{
				foreach (BlockPos pos in validRunestonePositions)
				{
					AddMissingOculusBlock(missingBlocks, "runestone", pos);
				}
			}

			foreach (Vec3i offset in portal)
			{
				BlockPos pos = Pos.AddCopy(offset.X, offset.Y, offset.Z);
				Block checkBlock = Api.World.BlockAccessor.GetBlock(pos);

				// Air (id 0) and existing portal blocks are acceptable, and any other block in the
				// opening is flagged.
				if (checkBlock.Id != 0 && !(checkBlock is BlockStationOculusPortalRM))
				{
					AddMissingOculusBlock(missingBlocks, "portalspace", pos);
				}
			}

			return missingBlocks;
		}
		//
		private string GetOculusRunestoneTier(Block blockIn)
		{
			// A null block or a block without a code has no tier.
			if ((blockIn != null ? blockIn.Code : null) == null)
			{
				return null;
			}
			// Mastercraft is checked before advanced, and advanced before basic, so a code path
			// containing several of these words gets the first match. A path with none returns
			// null and counts as a wrong runestone.
			if (blockIn.Code.Path.Contains("mastercraft"))
			{
				return "mastercraft";
			}
			if (blockIn.Code.Path.Contains("advanced"))
			{
				return "advanced";
			}
			if (blockIn.Code.Path.Contains("basic"))
			{
				return "basic";
			}

			return null;
		}
		//
		private void AddMissingOculusBlock(Dictionary<string, List<BlockPos>> missingBlocksIn, string blockTypeIn, BlockPos blockPosIn)
		{
			// Creates the category list on first use, and skips a position the list already
			// contains.
			if (!missingBlocksIn.ContainsKey(blockTypeIn))
			{
				missingBlocksIn[blockTypeIn] = new List<BlockPos>();
			}
			if (!missingBlocksIn[blockTypeIn].Contains(blockPosIn))
			{
				missingBlocksIn[blockTypeIn].Add(blockPosIn);
			}
		}

		private void ClearOculusHighlights(IPlayer byPlayer)
		{
			// A null player has no highlights to clear.
			if (byPlayer == null)
			{
				return;
			}

			// Sending an empty list to this slot replaces the earlier highlights with nothing.
			Api.World.HighlightBlocks(byPlayer, OCULUS_HIGHLIGHT_SLOT, new List<BlockPos>(), EnumHighlightBlocksMode.Absolute, EnumHighlightShape.Arbitrary);
		}
		//
		private void HighlightMissingOculusBlocks(IPlayer byPlayer, Dictionary<string, List<BlockPos>> missingBlocksIn)
		{
			// Parallel lists: each position's colour sits at the same index, taken per category
			// from RMUtilities.GetHighlightColor.
			List<BlockPos> highlightPositions = new List<BlockPos>();
			List<int> highlightColors = new List<int>();

			foreach (KeyValuePair<string, List<BlockPos>> entry in missingBlocksIn)
			{
				int colorIn = RMUtilities.GetHighlightColor(entry.Key);
				foreach (BlockPos pos in entry.Value)
				{
					highlightPositions.Add(pos);
					highlightColors.Add(colorIn);
				}
			}
			// Absolute mode means the positions are world coordinates.
			Api.World.HighlightBlocks(byPlayer, OCULUS_HIGHLIGHT_SLOT, highlightPositions, highlightColors, EnumHighlightBlocksMode.Absolute, EnumHighlightShape.Arbitrary, 1f);
		}

		//Legacy Vintage Story 1.21.4 and earlier function to render the mod extra models.
		public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
		{
			//
			return false;
		}
        //

        //Clientside only
        private void OnGameTickHighlights(float dt)
        {
            // Counts only while a highlight is active. With one-second ticks the counter reaches
            // 11 on the eleventh tick, which clears the highlights about eleven seconds after
            // Interact.
            if (IsTimerForHighlightResetRunning)
            {
				TimerForHighlightReset++;
			}
			//
			if (TimerForHighlightReset > 10)
			{
				if (Api.World.Side.IsClient())
				{
					ClearOculusHighlights(capi.World.Player);

					CanSeeMissingBlocks = false;
				}
				// Stops and zeroes the timer, so the next Interact starts a new countdown.
				IsTimerForHighlightResetRunning = false;
				TimerForHighlightReset = 0;
			}
		}
		//

		/// <summary>
		/// Server and Client is running this tick function.
		/// </summary>
		/// <param name="dt"></param>
		private void OnInfusionTick(float dt)
		{
			// Stamped on every tick, on both sides.
			lastEntityCollideMs = Api.World.ElapsedMilliseconds;

			// Without a provider, the nexus type is forced back to "none" on every tick.
			if (ConnectedEssenceProviderPos == null)
			{
				ConnectedNexusType = "none";
			}

			// Recomputes RunestoneTierCaps on both sides, so the client has a value even though
			// the completion check runs only on the server.
			RunRunestoneCapUpdate(Api.World, Pos);

			//Server Stuff
			if (Api.World.Side == EnumAppSide.Server)
			{
				if (IngredientItems != null)
				{
					// Walks ESynthesisRecipeSlot in declaration order and stops at the first slot
					// still present in IngredientItems, so NextIngredientInRecipe always names the
					// earliest remaining ingredient. For example, once ingredientslot1 is no
					// longer a key, the next tick picks ingredientslot2.
					foreach (ESynthesisRecipeSlot entry in Enum.GetValues(typeof(ESynthesisRecipeSlot)))
					{
						if (IngredientItems.ContainsKey(entry.ToString()))
						{
							//Start the next ingredient being assigned from recipe
							if (NextIngredientInRecipe == null || NextIngredientInRecipe.Equals(IngredientItems[entry.ToString()].ToString()) == false)
							{
								// Runs only when the value changes: the pedestal rebuilds its
								// inventory mesh and both entities sync, so clients see the new
								// ingredient.
								NextIngredientInRecipe = IngredientItems[entry.ToString()].ToString();
								if (ConnectedOculusPedestalPos != null)
								{
									BlockEntityStationOculusPedestalRM savedOculusPedestal = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusPedestalPos.AsBlockPos) as BlockEntityStationOculusPedestalRM;
									if (savedOculusPedestal != null)
									{
										savedOculusPedestal.GenInventoryMesh();
										savedOculusPedestal?.MarkDirty(true);
									}
								}
								MarkDirty(true);
							}
							break; //Helps improve multiple check iterations down to 1 (won't check again if at least one is found).
						}
					}
				}
			}
			//Both sides
			RunOculusChecksForCompletion(Api.World, Pos);
			// Runs after the completion check, so the portal reflects the flags just computed.
			UpdateOculusPortalState();
			//
			if (MultiblockStructureComplete)
			{
				// A complete frame without a pedestal cannot hold a recipe, so its contents are
				// dropped and power goes off.
				if (ConnectedOculusPedestalPos == null)
				{
					if (!Inventory.Empty)
					{
						// Drop point three blocks below the core and two blocks out along the
						// facing axis: north gives +2 z, south −2 z, east −2 x and west +2 x. An
						// unknown facing uses the core itself, and the +0.5 centres the drop in
						// the block.
						BlockPos vector = Pos.AddCopy(0, 0, 0);
						if (Block.LastCodePart().Equals("north"))
						{
							vector = Pos.AddCopy(0, -3, 2);
						}
						if (Block.LastCodePart().Equals("south"))
						{
							vector = Pos.AddCopy(0, -3, -2);
						}
						if (Block.LastCodePart().Equals("east"))
						{
							vector = Pos.AddCopy(-2, -3, 0);
						}
						if (Block.LastCodePart().Equals("west"))
						{
							vector = Pos.AddCopy(2, -3, 0);
						}

						// "none" marks that no ingredient is awaited after the drop.
						NextIngredientInRecipe = "none";
						Inventory.DropAll(new Vec3d(vector.X + 0.5f, vector.Y + 0.5f, vector.Z + 0.5f));
						//
						PowerStatus = EOculusCorePowerStatus.off.ToString();
						MarkDirty(true);
					}
				}
			}
			else
			{
				// An incomplete frame drops its contents at the same facing-based point.
				if (!Inventory.Empty)
				{
					BlockPos vector = Pos.AddCopy(0, 0, 0);
					if (Block.LastCodePart().Equals("north"))
					{
						vector = Pos.AddCopy(0, -3, 2);
					}
					if (Block.LastCodePart().Equals("south"))
					{
						vector = Pos.AddCopy(0, -3, -2);
					}
					if (Block.LastCodePart().Equals("east"))
					{
						vector = Pos.AddCopy(-2, -3, 0);
					}
					if (Block.LastCodePart().Equals("west"))
					{
						vector = Pos.AddCopy(2, -3, 0);
					}

					NextIngredientInRecipe = "none";
					Inventory.DropAll(new Vec3d(vector.X + 0.5f, vector.Y + 0.5f, vector.Z + 0.5f));
					MarkDirty(true);
				}

				// Forced back to incomplete whenever the frame is incomplete. Comparing first
				// avoids marking the entity dirty on every tick.
				if (!PowerStatus.Equals(EOculusCorePowerStatus.incomplete.ToString()))
				{
					PowerStatus = EOculusCorePowerStatus.incomplete.ToString();
					MarkDirty(true);
				}
			}
		}
		//
		private void UpdateOculusPortalState()
		{
			// Portal blocks are placed only by the server, and clients receive them through the
			// usual block sync.
			if (Api == null || Api.World.Side.IsClient())
			{
				return;
			}

			// The portal exists only with a complete frame and a linked pedestal. While it exists,
			// a power change also forces a rebuild so the portal variant matches; for example,
			// off→on with an unchanged link gives powerChanged true and rewrites all nine cells.
			bool shouldExist = MultiblockStructureComplete && ConnectedOculusPedestalPos != null;
			bool existsChanged = shouldExist != LastOculusPortalShouldExist;
			bool powerChanged = shouldExist && !string.Equals(PowerStatus, LastOculusPortalPowerStatus, StringComparison.Ordinal);

			// The first call after construction always goes through, because the cache starts
			// uninitialised.
			if (OculusPortalStateInitialized && !existsChanged && !powerChanged)
			{
				return;
			}

			// The cache is updated before the world is changed.
			OculusPortalStateInitialized = true;
			LastOculusPortalShouldExist = shouldExist;
			LastOculusPortalPowerStatus = PowerStatus;

			if (!shouldExist)
			{
				RunOculusPortalBlockPlacementRemove(Api.World, Pos);
			}
			else
			{
				RunOculusPortalBlockPlacement(Api.World, Pos, PowerStatus);
			}
		}
		//
		protected void RunRunestoneCapUpdate(IWorldAccessor world, BlockPos pos)
		{
			//
			BlockPos rune1 = pos.AddCopy(-2, 0, -1);
			// Same four offsets as OculusRunestonesNorthSouth and OculusRunestonesEastWest. The
			// defaults are the north/south set, so an unrecognised facing reads those positions.
			BlockPos rune2 = pos.AddCopy(-2, 0, 1);
			BlockPos rune3 = pos.AddCopy(2, 0, -1);
			BlockPos rune4 = pos.AddCopy(2, 0, 1);

			if (Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south"))
			{
				rune1 = pos.AddCopy(-2, 0, -1);
				rune2 = pos.AddCopy(-2, 0, 1);
				rune3 = pos.AddCopy(2, 0, -1);
				rune4 = pos.AddCopy(2, 0, 1);
			}
			if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
			{
				rune1 = pos.AddCopy(-1, 0, -2);
				rune2 = pos.AddCopy(1, 0, -2);
				rune3 = pos.AddCopy(-1, 0, 2);
				rune4 = pos.AddCopy(1, 0, 2);
			}

			//
			if (world.BlockAccessor.GetBlock(new BlockPos(rune1.X, rune1.Y, rune1.Z, Pos.dimension)) is BlockRunestoneRM &&
				world.BlockAccessor.GetBlock(new BlockPos(rune2.X, rune2.Y, rune2.Z, Pos.dimension)) is BlockRunestoneRM &&
				world.BlockAccessor.GetBlock(new BlockPos(rune3.X, rune3.Y, rune3.Z, Pos.dimension)) is BlockRunestoneRM &&
				world.BlockAccessor.GetBlock(new BlockPos(rune4.X, rune4.Y, rune4.Z, Pos.dimension)) is BlockRunestoneRM)
			{
				//
				if (world.BlockAccessor.GetBlock(new BlockPos(rune1.X, rune1.Y, rune1.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
					world.BlockAccessor.GetBlock(new BlockPos(rune2.X, rune2.Y, rune2.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
					world.BlockAccessor.GetBlock(new BlockPos(rune3.X, rune3.Y, rune3.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
					world.BlockAccessor.GetBlock(new BlockPos(rune4.X, rune4.Y, rune4.Z, Pos.dimension)).Code.Path.Contains("mastercraft"))
				{
					// All four stones match the highest tier word. Each tier is checked in turn,
					// and only one shared by all four is accepted.
					RunestoneTierCaps = 3;
				}
				else if (world.BlockAccessor.GetBlock(new BlockPos(rune1.X, rune1.Y, rune1.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
					world.BlockAccessor.GetBlock(new BlockPos(rune2.X, rune2.Y, rune2.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
					world.BlockAccessor.GetBlock(new BlockPos(rune3.X, rune3.Y, rune3.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
					world.BlockAccessor.GetBlock(new BlockPos(rune4.X, rune4.Y, rune4.Z, Pos.dimension)).Code.Path.Contains("advanced"))
				{
					RunestoneTierCaps = 2;
				}
				else if (world.BlockAccessor.GetBlock(new BlockPos(rune1.X, rune1.Y, rune1.Z, Pos.dimension)).Code.Path.Contains("basic") &&
					world.BlockAccessor.GetBlock(new BlockPos(rune2.X, rune2.Y, rune2.Z, Pos.dimension)).Code.Path.Contains("basic") &&
					world.BlockAccessor.GetBlock(new BlockPos(rune3.X, rune3.Y, rune3.Z, Pos.dimension)).Code.Path.Contains("basic") &&
					world.BlockAccessor.GetBlock(new BlockPos(rune4.X, rune4.Y, rune4.Z, Pos.dimension)).Code.Path.Contains("basic"))
				{
					RunestoneTierCaps = 1;
				}
				else
				{
					// All four are runestones, but they do not share one tier word.
					RunestoneTierCaps = 0;
				}
			}
			else
			{
				// At least one position holds something other than a runestone.
				RunestoneTierCaps = 0;
			}
		}
		//
		protected void RunOculusChecksForCompletion(IWorldAccessor world, BlockPos pos)
		{
			//
			if (world.Api.Side == EnumAppSide.Server)
			{
				//
				if (pos != null)
				{
					// The check runs only on the server, and clients see its results through the
					// synced attributes.
					int countportalairspaces = 0;

					// Opposite corners of the 3×3 portal opening, walked further below.
					BlockPos portspace1 = pos.AddCopy(-1, -1, 0);
					BlockPos portspace2 = pos.AddCopy(1, -3, 0);
					//

					bool isRunestonesComplete = false;
					bool isMagicFrameComplete = false;
					bool isPortalAirSpacesComplete = false;
					bool isOculusMultiblockComplete = false;

					// The four port variables hold the runestone offsets, and b1 through p2 hold
					// the eleven frame offsets, the same positions as in the static lists.
					BlockPos portbottomleft = pos.AddCopy(-2, 0, -1);
					BlockPos portbottomright = pos.AddCopy(-2, 0, 1);
					BlockPos porttopleft = pos.AddCopy(2, 0, -1);
					BlockPos porttopright = pos.AddCopy(2, 0, 1);
					BlockPos b1 = pos.AddCopy(-1, -4, 0);
					BlockPos b2 = pos.AddCopy(0, -4, 0);
					BlockPos b3 = pos.AddCopy(1, -4, 0);
					BlockPos r1 = pos.AddCopy(2, -3, 0);
					BlockPos r2 = pos.AddCopy(2, -2, 0);
					BlockPos r3 = pos.AddCopy(2, -1, 0);
					BlockPos l1 = pos.AddCopy(-2, -3, 0);
					BlockPos l2 = pos.AddCopy(-2, -2, 0);
					BlockPos l3 = pos.AddCopy(-2, -1, 0);
					BlockPos p1 = pos.AddCopy(1, 0, 0);
					BlockPos p2 = pos.AddCopy(-1, 0, 0);

					//North or South is forward, Easts and West are if the pedestal is placed on either side of the Oculus!
					if ((Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south")))
					{
						// Repeats the default offsets for north/south; east/west swaps x and z.
						portspace1 = pos.AddCopy(-1, -1, 0);
						portspace2 = pos.AddCopy(1, -3, 0);
						//
						portbottomleft = pos.AddCopy(-2, 0, -1);
						portbottomright = pos.AddCopy(-2, 0, 1);
						porttopleft = pos.AddCopy(2, 0, -1);
						porttopright = pos.AddCopy(2, 0, 1);
						b1 = pos.AddCopy(-1, -4, 0);
						b2 = pos.AddCopy(0, -4, 0);
						b3 = pos.AddCopy(1, -4, 0);
						r1 = pos.AddCopy(2, -3, 0);
						r2 = pos.AddCopy(2, -2, 0);
						r3 = pos.AddCopy(2, -1, 0);
						l1 = pos.AddCopy(-2, -3, 0);
						l2 = pos.AddCopy(-2, -2, 0);
						l3 = pos.AddCopy(-2, -1, 0);
						p1 = pos.AddCopy(1, 0, 0);
						p2 = pos.AddCopy(-1, 0, 0);
					}
					if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
					{
						portspace1 = pos.AddCopy(0, -1, -1);
						portspace2 = pos.AddCopy(0, -3, 1);
						//
						portbottomleft = pos.AddCopy(-1, 0, -2);
						portbottomright = pos.AddCopy(1, 0, -2);
						porttopleft = pos.AddCopy(-1, 0, 2);
						porttopright = pos.AddCopy(1, 0, 2);
						b1 = pos.AddCopy(0, -4, -1);
						b2 = pos.AddCopy(0, -4, 0);
						b3 = pos.AddCopy(0, -4, 1);
						r1 = pos.AddCopy(0, -3, 2);
						r2 = pos.AddCopy(0, -2, 2);
						r3 = pos.AddCopy(0, -1, 2);
						l1 = pos.AddCopy(0, -3, -2);
						l2 = pos.AddCopy(0, -2, -2);
						l3 = pos.AddCopy(0, -1, -2);
						p1 = pos.AddCopy(0, 0, 1);
						p2 = pos.AddCopy(0, 0, -1);
					}
					//
					if (world.BlockAccessor.GetBlock(new BlockPos(portbottomleft.X, portbottomleft.Y, portbottomleft.Z, Pos.dimension)) is BlockRunestoneRM &&
						world.BlockAccessor.GetBlock(new BlockPos(portbottomright.X, portbottomright.Y, portbottomright.Z, Pos.dimension)) is BlockRunestoneRM &&
						world.BlockAccessor.GetBlock(new BlockPos(porttopleft.X, porttopleft.Y, porttopleft.Z, Pos.dimension)) is BlockRunestoneRM &&
						world.BlockAccessor.GetBlock(new BlockPos(porttopright.X, porttopright.Y, porttopright.Z, Pos.dimension)) is BlockRunestoneRM)
					{
						//
						if (world.BlockAccessor.GetBlock(new BlockPos(portbottomleft.X, portbottomleft.Y, portbottomleft.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
							world.BlockAccessor.GetBlock(new BlockPos(portbottomright.X, portbottomright.Y, portbottomright.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
							world.BlockAccessor.GetBlock(new BlockPos(porttopleft.X, porttopleft.Y, porttopleft.Z, Pos.dimension)).Code.Path.Contains("mastercraft") &&
							world.BlockAccessor.GetBlock(new BlockPos(porttopright.X, porttopright.Y, porttopright.Z, Pos.dimension)).Code.Path.Contains("mastercraft"))
						{
							// Runestones count as complete only with one shared tier, and that
							// tier also becomes RunestoneTierCaps.
							isRunestonesComplete = true;
							RunestoneTierCaps = 3;
						}
						else if (world.BlockAccessor.GetBlock(new BlockPos(portbottomleft.X, portbottomleft.Y, portbottomleft.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
							world.BlockAccessor.GetBlock(new BlockPos(portbottomright.X, portbottomright.Y, portbottomright.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
							world.BlockAccessor.GetBlock(new BlockPos(porttopleft.X, porttopleft.Y, porttopleft.Z, Pos.dimension)).Code.Path.Contains("advanced") &&
							world.BlockAccessor.GetBlock(new BlockPos(porttopright.X, porttopright.Y, porttopright.Z, Pos.dimension)).Code.Path.Contains("advanced"))
						{
							isRunestonesComplete = true;
							RunestoneTierCaps = 2;
						}
						else if (world.BlockAccessor.GetBlock(new BlockPos(portbottomleft.X, portbottomleft.Y, portbottomleft.Z, Pos.dimension)).Code.Path.Contains("basic") &&
							world.BlockAccessor.GetBlock(new BlockPos(portbottomright.X, portbottomright.Y, portbottomright.Z, Pos.dimension)).Code.Path.Contains("basic") &&
							world.BlockAccessor.GetBlock(new BlockPos(porttopleft.X, porttopleft.Y, porttopleft.Z, Pos.dimension)).Code.Path.Contains("basic") &&
							world.BlockAccessor.GetBlock(new BlockPos(porttopright.X, porttopright.Y, porttopright.Z, Pos.dimension)).Code.Path.Contains("basic"))
						{
							isRunestonesComplete = true;
							RunestoneTierCaps = 1;
						}
						else
						{
							isRunestonesComplete = false;
							RunestoneTierCaps = 0;
						}
					}
					else
					{
						isRunestonesComplete = false;
						RunestoneTierCaps = 0;
					}
					//
					if (world.BlockAccessor.GetBlock(new BlockPos(b1.X, b1.Y, b1.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
						world.BlockAccessor.GetBlock(new BlockPos(b2.X, b2.Y, b2.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
						world.BlockAccessor.GetBlock(new BlockPos(b3.X, b3.Y, b3.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
						world.BlockAccessor.GetBlock(new BlockPos(r1.X, r1.Y, r1.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
						world.BlockAccessor.GetBlock(new BlockPos(r2.X, r2.Y, r2.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
						world.BlockAccessor.GetBlock(new BlockPos(r3.X, r3.Y, r3.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
						world.BlockAccessor.GetBlock(new BlockPos(l1.X, l1.Y, l1.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
						world.BlockAccessor.GetBlock(new BlockPos(l2.X, l2.Y, l2.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
						world.BlockAccessor.GetBlock(new BlockPos(l3.X, l3.Y, l3.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
						world.BlockAccessor.GetBlock(new BlockPos(p1.X, p1.Y, p1.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM &&
						world.BlockAccessor.GetBlock(new BlockPos(p2.X, p2.Y, p2.Z, Pos.dimension)) is BlockMultiblockMagicFrameRM)
					{
						// All eleven frame positions must hold magic frame blocks.
						isMagicFrameComplete = true;
					}
					// Always true at this point, so completion depends only on the other three
					// flags.
					isOculusMultiblockComplete = true;
					//
					countportalairspaces = 0;
					BlockAccess.Begin();
					// Counts cells that are air or portal blocks. The box between the two corners
					// is 3×3×1, so all nine must pass; for example, one stone block inside leaves
					// 8 and the portal space fails.
					BlockAccess.WalkBlocks(portspace1, portspace2, delegate (Block block, int x, int y, int z)
					{
						if (block.Id == 0 || block is BlockStationOculusPortalRM)
						{
							countportalairspaces++;
						}
					});
					if (countportalairspaces == 9)
					{
						isPortalAirSpacesComplete = true;
					}

					//Server has checks the multiblock placement and do visual/sound cues.
					if (MultiblockStructureComplete == false)
					{
						//
						if (isRunestonesComplete == true && isMagicFrameComplete == true && isOculusMultiblockComplete == true && isPortalAirSpacesComplete == true)
						{
							// Completion switches power from incomplete to off. Once a pedestal is
							// linked, UpdateOculusPortalState turns that into off-variant portal
							// blocks.
							PowerStatus = EOculusCorePowerStatus.off.ToString();
							MultiblockStructureComplete = true;
							MarkDirty(true);
						}
					}
					else
					{
						//
						if (isRunestonesComplete == false || isMagicFrameComplete == false || isOculusMultiblockComplete == false)
						{
							// Once complete, only a runestone or frame failure reverts it, because
							// the portal space is not rechecked in this branch.
							PowerStatus = EOculusCorePowerStatus.incomplete.ToString();
							MultiblockStructureComplete = false;
							MarkDirty(true);
						}
					}
					//Start the completion of the Oculus.
					if (CompletedOculus == false)
					{
						// CompletedOculus also requires the pedestal's block entity to exist. If
						// it is gone, the flag simply stays false on each tick.
						if (MultiblockStructureComplete && ConnectedOculusPedestalPos != null)
						{
							//If the Pedestal does not exist (removed) -> It will just keep running and ignore it.
							BlockEntityStationOculusPedestalRM savedOculusPedestal = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusPedestalPos.AsBlockPos) as BlockEntityStationOculusPedestalRM;
							if (savedOculusPedestal != null)
							{
								if (Api.World.Side == EnumAppSide.Server)
								{
									CompletedOculus = true;
									MarkDirty(true);
								}
							}
						}
					}
					else
					{
						// Losing the frame or the link clears full completion.
						if (MultiblockStructureComplete == false || ConnectedOculusPedestalPos == null)
						{
							CompletedOculus = false;
							MarkDirty(true);
						}
					}
				}
			}
		}
		//
		public void RunOculusPortalBlockPlacement(IWorldAccessor world, BlockPos pos, string powerstatusIn)
		{
			// An incomplete status never places blocks.
			if (powerstatusIn.Equals(EOculusCorePowerStatus.incomplete.ToString()))
			{
				return;
			}

			// The facing becomes part of the portal block code; for example, status on with facing
			// north looks up dravolor:oculusportal-on-north.
			string orientation = Block.LastCodePart();
			BlockPos start = pos.AddCopy(-1, -1, 0);
			BlockPos end = pos.AddCopy(1, -3, 0);
			if (Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south"))
			{
				start = pos.AddCopy(-1, -1, 0);
				end = pos.AddCopy(1, -3, 0);
			}
			if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
			{
				start = pos.AddCopy(0, -1, -1);
				end = pos.AddCopy(0, -3, 1);
			}
			//
			BlockAccess.Begin();
			// Cells that already show the requested variant are left alone. Other air or portal
			// cells get a new block and a new portal block entity, and any other block is not
			// touched.
			BlockAccess.WalkBlocks(start, end, delegate (Block block, int x, int y, int z)
			{
				// Check to see if its in the same power mode for rendering client side (Server side sprite too but don't think it matters there.)
				if (powerstatusIn.Equals(EOculusCorePowerStatus.off.ToString()) && block.Code.Path.Contains("oculusportal-" + EOculusCorePowerStatus.off.ToString()))
				{
					return;
				}
				//
				else if (powerstatusIn.Equals(EOculusCorePowerStatus.on.ToString()) && block.Code.Path.Contains("oculusportal-" + EOculusCorePowerStatus.on.ToString() + "-"))
				{
					return;
				}
				//
				else if (powerstatusIn.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()) && block.Code.Path.Contains("oculusportal-" + EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
				{
					return;
				}
				//
				else if (powerstatusIn.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()) && block.Code.Path.Contains("oculusportal-" + EOculusCorePowerStatus.onrequiresessencelight.ToString()))
				{
					return;
				}
				//
				else if (powerstatusIn.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()) && block.Code.Path.Contains("oculusportal-" + EOculusCorePowerStatus.onrequiresessencedark.ToString()))
				{
					return;
				}
				//
				else if (powerstatusIn.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()) && block.Code.Path.Contains("oculusportal-" + EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
				{
					return;
				}
				//
				if (block.Id == 0 || block is BlockStationOculusPortalRM)
				{
					// Each portal block entity is created by hand, given its position and
					// OculusAnchorPos pointing back at this core, and spawned through the same
					// caching accessor.
					Block spawnBlock = Api.World.GetBlock(new AssetLocation("dravolor:oculusportal-" + powerstatusIn + "-" + orientation));
					BlockAccess.SetBlock(spawnBlock.Id, new BlockPos(x, y, z, Pos.dimension));
					BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, Pos.dimension));
					//
					BlockEntityStationOculusPortalRM blockEntityStationOculusPortalRMSpawn = Api.World.ClassRegistry.CreateBlockEntity(BlockEntityStationOculusPortalRM.NAME) as BlockEntityStationOculusPortalRM;
					blockEntityStationOculusPortalRMSpawn.Api = Api;
					blockEntityStationOculusPortalRMSpawn.CreateBehaviors(spawnBlock, world);
					blockEntityStationOculusPortalRMSpawn.Pos = new BlockPos(x, y, z, Pos.dimension);
					blockEntityStationOculusPortalRMSpawn.OculusAnchorPos = Pos.AsVec3i;
					BlockAccess.SpawnBlockEntity(blockEntityStationOculusPortalRMSpawn);
					BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z, Pos.dimension));
					blockEntityStationOculusPortalRMSpawn.MarkDirty(true);
					//
				}
			});
			// Syncs the core after the walk.
			MarkDirty(true);
		}
		//
		public void RunOculusPortalBlockPlacementRemove(IWorldAccessor world, BlockPos pos)
		{
			BlockPos start = pos.AddCopy(-1, -1, 0);
			BlockPos end = pos.AddCopy(1, -3, 0);
			if (Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south"))
			{
				start = pos.AddCopy(-1, -1, 0);
				end = pos.AddCopy(1, -3, 0);
			}
			if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
			{
				start = pos.AddCopy(0, -1, -1);
				end = pos.AddCopy(0, -3, 1);
			}
			//
			BlockAccess.Begin();
			// RemovePortalBlock clears only air or portal cells, so a block the player placed in
			// the opening survives.
			BlockAccess.WalkBlocks(start, end, RemovePortalBlock);
			MarkDirty(true);
		}
		//
		public void RunOculusCreateSpecificGrimoire(IWorldAccessor worldIn, string specificspellIn)
		{
			// An unknown spell name produces nothing and leaves the inventory and power as they
			// are.
			if (!DravoLor.FullSpellDictionary.ContainsKey(specificspellIn))
			{
				return;
			}

			// The item code is built from the spell name as dravolor:grimoire-<spell>.
			ItemStack itemstack = new ItemStack(Api.World.GetItem(new AssetLocation("dravolor:grimoire-" + specificspellIn)), 1);

			// Stats are rolled only when enabled in config; otherwise the grimoire gets no stat
			// attributes here.
			if (DravoLor.config.OCULUS_GRIMOIRE_CREATION_ENABLERANDOMATTRIBUTESFROMSYNTHESIS)
			{
				int baseManacost = 0;
				float baseCastTime = 0;
				float baseDuration = 0;
				float baseDamage = 0;
				float baseStats = 0;
				float baseEffect = 0;
				float baseRange = 0;

				int rolledManacost = 0;
				float rolledCastTime = 0;
				float rolledDuration = 0;
				float rolledDamage = 0;
				float rolledStats = 0;
				float rolledEffect = 0;
				float rolledRange = 0;

				// All five variables refer to the same shared world Random.
				Random rngManacost = worldIn.Rand;
				Random rngCastTime = worldIn.Rand;
				Random rngDuration = worldIn.Rand;
				Random rngDamage = worldIn.Rand;
				Random rngStats = worldIn.Rand;

				baseManacost = DravoLor.FullSpellDictionary[specificspellIn].ManaCost;
				baseCastTime = DravoLor.FullSpellDictionary[specificspellIn].CastTime;
				baseDuration = DravoLor.FullSpellDictionary[specificspellIn].Duration;
				baseDamage = DravoLor.FullSpellDictionary[specificspellIn].Damage;
				baseStats = DravoLor.FullSpellDictionary[specificspellIn].Stats;
				baseEffect = DravoLor.FullSpellDictionary[specificspellIn].Effect;
				baseRange = DravoLor.FullSpellDictionary[specificspellIn].Range;

				// Rolls between base×LOW and base×HIGH, then divides by 100, so the config values
				// act as percentages. Random.Next excludes the upper bound and needs low ≤ high.
				// For example, base 50 with LOW 80 and HIGH 120 gives Next(4000, 6000), a value in
				// 4000..5999, and 40..59 after integer division.
				rolledManacost = (rngManacost.Next(baseManacost * DravoLor.config.OCULUS_GRIMOIRE_CREATION_MANACOST_LOWRNG, baseManacost * DravoLor.config.OCULUS_GRIMOIRE_CREATION_MANACOST_HIGHRNG)) / 100;
				rolledCastTime = (rngCastTime.Next((int)(baseCastTime * DravoLor.config.OCULUS_GRIMOIRE_CREATION_CASTTIME_LOWRNG), (int)(baseCastTime * DravoLor.config.OCULUS_GRIMOIRE_CREATION_CASTTIME_HIGHRNG))) / 100f;
				rolledDuration = (rngDuration.Next((int)(baseDuration * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DURATION_LOWRNG), (int)(baseDuration * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DURATION_HIGHRNG))) / 100f;
				rolledDamage = (rngDamage.Next((int)(baseDamage * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DAMAGE_LOWRNG), (int)(baseDamage * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DAMAGE_HIGHRNG))) / 100f;
				// Stats, effect and range are copied from the spell as they are, without a roll.
				rolledStats = baseStats;
				rolledEffect = baseEffect;
				rolledRange = baseRange;

				itemstack.Attributes.SetInt("itemstack-attribute-grimoire-manacost_rm", rolledManacost);
				itemstack.Attributes.SetFloat("itemstack-attribute-grimoire-casttime_rm", rolledCastTime);
				itemstack.Attributes.SetFloat("itemstack-attribute-grimoire-duration_rm", rolledDuration);
				itemstack.Attributes.SetFloat("itemstack-attribute-grimoire-damage_rm", rolledDamage);
				itemstack.Attributes.SetFloat("itemstack-attribute-grimoire-stats_rm", rolledStats);
				itemstack.Attributes.SetFloat("itemstack-attribute-grimoire-effect_rm", rolledEffect);
				itemstack.Attributes.SetFloat("itemstack-attribute-grimoire-range_rm", rolledRange);
			}

			//Oculus is above the newly created Grimoire. Sticking it perfectly between the portal blocks spots. Thus, -3 to the y-axis.
			worldIn.SpawnItemEntity(itemstack, new Vec3d((Pos.X + 0.5f), (Pos.Y + 0.5f - 3), (Pos.Z + 0.5f)));
			//
			worldIn.PlaySoundAt(new AssetLocation("game:sounds/weather/lightning-verynear.ogg"), Pos.X, Pos.Y, Pos.Z, null, false, 16f, 0.4f);
			//
			Inventory.Clear();
			//
			PowerStatus = EOculusCorePowerStatus.off.ToString();
			// Clearing the inventory, turning power off and refreshing the portal reset the
			// station for the next recipe, and the portal switches to its off variant in the same
			// call.
			UpdateOculusPortalState();
			MarkDirty(true);
		}
		//
		public void RunOculusStartItemBlockCreationProcess(string recipeIn)
		{
			// The dictionary indexer throws if recipeIn is not a registered recipe key.
			OculusRecipes oculusrecipesIn = DravoLor.OculusRecipes[recipeIn];

			OutputItemId = null;
			OutputBlockId = null;
			// Output ids are cleared first, so no output from a previous recipe carries over if
			// the new recipe leaves one unset.
			InputTotalTimeToCompleteRecipe = oculusrecipesIn.TotalTimeToCompleteRecipe;
			//
			IngredientItems = new Dictionary<string, AssetLocation>(oculusrecipesIn.IngredientItems);
			// Copies, so that counting ingredients down later does not change
			// DravoLor.OculusRecipes.
			IngredientAmounts = new Dictionary<string, int>(oculusrecipesIn.IngredientAmounts);
			// Optional ingredients are copied only when the recipe defines them; otherwise the
			// previous optional dictionaries stay.
			if (oculusrecipesIn.OptionalIngredientItems != null)
			{
				OptionalIngredientItems = new Dictionary<string, AssetLocation>(oculusrecipesIn.OptionalIngredientItems);
			}
			if (oculusrecipesIn.OptionalIngredientAmounts != null)
			{
				OptionalIngredientAmounts = new Dictionary<string, int>(oculusrecipesIn.OptionalIngredientAmounts);
			}
			//
			RunestoneTierRecipe = oculusrecipesIn.RunestoneTier;
			// The recipe must define RequiredEssenceType, because the Equals calls below run on
			// it.
			RequiredEssenceType = oculusrecipesIn.RequiredEssenceType;
			RequiredEssenceAmount = oculusrecipesIn.RequiredEssenceAmount;

			OutputItemId = oculusrecipesIn.OutputItemId;
			OutputBlockId = oculusrecipesIn.OutputBlockId;
			OutputAmount = oculusrecipesIn.OutputAmount;
			//
			if (RequiredEssenceType.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
			{
				// Only the matching per-type amount is filled. For an "anything" recipe the cost
				// lives only in RequiredEssenceAmount.
				RequireEssenceNeutralAmount = RequiredEssenceAmount;
			}
			if (RequiredEssenceType.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
			{
				RequireEssenceLightAmount = RequiredEssenceAmount;
			}
			if (RequiredEssenceType.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
			{
				RequireEssenceDarkAmount = RequiredEssenceAmount;
			}
			//Make the first time through not call for starting the particles to be put into the altar (handled in the OnInfusionTick)
			NextIngredientInRecipe = IngredientItems[ESynthesisRecipeSlot.ingredientslot1.ToString()].ToString();
			// NextIngredientInRecipe was just set to ingredientslot1, so the next tick sees no
			// change and does not refresh the pedestal; the refresh happens here instead. The
			// recipe must contain ingredientslot1, or that lookup throws.
			if (ConnectedOculusPedestalPos != null)
			{
				BlockEntityStationOculusPedestalRM savedOculusPedestal = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusPedestalPos.AsBlockPos) as BlockEntityStationOculusPedestalRM;
				if (savedOculusPedestal != null)
				{
					savedOculusPedestal.GenInventoryMesh();
					savedOculusPedestal.MarkDirty(true);
				}
			}
			MarkDirty(true);
		}
		//
		public void RunOculusResetItemBlockCreationProcess()
		{
			// Clears every piece of recipe state set by RunOculusStartItemBlockCreationProcess.
			WrongItemCounter = 0;
			InputTotalTimeToCompleteRecipe = 0;
			// Uses empty dictionaries rather than null, so the tick's ingredient walk runs but
			// finds nothing.
			IngredientItems = new Dictionary<string, AssetLocation>();
			IngredientAmounts = new Dictionary<string, int>();
			OptionalIngredientItems = new Dictionary<string, AssetLocation>();
			OptionalIngredientAmounts = new Dictionary<string, int>();
			RunestoneTierRecipe = 0;
			RequiredEssenceType = null;
			RequiredEssenceAmount = 0;
			OutputItemId = null;
			OutputBlockId = null;
			OutputAmount = 0;
			RequireEssenceNeutral = false;
			RequireEssenceNeutralAmount = 0;
			RequireEssenceLight = false;
			RequireEssenceLightAmount = 0;
			RequireEssenceDark = false;
			RequireEssenceDarkAmount = 0;
			//

			BlockPos spawnitem = Pos.AddCopy(0, 0, 0);
			// Same facing-based drop point as in OnInfusionTick.
			if (Block.LastCodePart().Equals("north"))
			{
				spawnitem = Pos.AddCopy(0, -3, 2);
			}
			if (Block.LastCodePart().Equals("south"))
			{
				spawnitem = Pos.AddCopy(0, -3, -2);
			}
			if (Block.LastCodePart().Equals("east"))
			{
				spawnitem = Pos.AddCopy(-2, -3, 0);
			}
			if (Block.LastCodePart().Equals("west"))
			{
				spawnitem = Pos.AddCopy(2, -3, 0);
			}

			Inventory.DropAll(new Vec3d(spawnitem.X + 0.5f, spawnitem.Y + 0.5f, spawnitem.Z + 0.5f));
			// "game:rot" matches the default used when loading.
			NextIngredientInRecipe = "game:rot";
			// Power goes to off, not incomplete, because the frame itself is still standing.
			PowerStatus = EOculusCorePowerStatus.off.ToString();

			MarkDirty(true);
		}
		/// <summary>
		/// Registers a rift with the ModSystemRifts instance at the centre of posIn and broadcasts
		/// the updated set. Its lifetime is dieIn hours plus a random 0–1 hour; for example, at
		/// total hour 100 with a roll of 0.4 and dieIn 2, it dies at hour 102.4.
		/// </summary>
		public void SpawnRiftAtLocation(BlockPos posIn, float sizeIn, double dieIn)
		{
			Vec3d riftLocOnServer = posIn.ToVec3d().Add(0.5, 0.5, 0.5);
			float riftLocSize = sizeIn;
			Rift rift = new Rift
			{
				RiftId = RiftSys.NextRiftId,
				Position = riftLocOnServer,
				Size = riftLocSize,
				SpawnedTotalHours = Api.World.Calendar.TotalHours,
				DieAtTotalHours = Api.World.Calendar.TotalHours + Api.World.Rand.NextDouble() + dieIn,
			};
			//
			RiftSys.riftsById[rift.RiftId] = rift;
			RiftSys.BroadCastRifts();
		}
		/// <summary>
		/// Runs only on the server and does nothing near any land claim. The block and entity
		/// blasts are separate calls, each gated by its own config flag, with destruction radius 5
		/// for blocks and 6 for entities and an injure radius one larger.
		/// </summary>
		public void TriggerExplosion(IWorldAccessor worldIn, BlockPos posIn)
		{
			if (worldIn.Api.Side == EnumAppSide.Server)
			{
				//
				if (!nearToClaimedLand(worldIn, posIn))
				{
					//
					if (DravoLor.config.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS)
					{
						(worldIn as IServerWorldAccessor).CreateExplosion(posIn, EnumBlastType.OreBlast, BlastRadiusDamageBlock, BlastRadiusDamageBlock + 1);
					}
					//
					if (DravoLor.config.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES)
					{
						(worldIn as IServerWorldAccessor).CreateExplosion(posIn, EnumBlastType.EntityBlast, BlastRadiusDamageEntity, BlastRadiusDamageEntity + 1);
					}
				}
			}
		}
		//
		public bool nearToClaimedLand(IWorldAccessor worldIn, BlockPos posIn)
		{
			//
			int radius = (int)System.Math.Ceiling(BlastRadiusDamageBlock);
			// The scan cube reaches the rounded-up block radius in each direction, so radius 5
			// covers five blocks each way from posIn. Because of the ICoreServerAPI cast it has to
			// run on the server, which TriggerExplosion ensures.
			Cuboidi scanArea = new Cuboidi(posIn.AddCopy(-radius, -radius, -radius), posIn.AddCopy(radius, radius, radius));

			List<LandClaim> claims = (worldIn.Api as ICoreServerAPI).WorldManager.LandClaims;
			for (int i = 0; i < claims.Count; i++)
			{
				// The first claim that intersects the cube ends the search.
				if (claims[i].Intersects(scanArea))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only the client sends the message packet; on the server the call does nothing.
		/// </summary>
		private void SendPlayerMessage(Entity entityIn, string messageIn)
		{
			if (entityIn.World.Side.IsClient())
			{
				RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
			}
		}

		/// <summary>
		/// Callback for the walk in RunOculusPortalBlockPlacementRemove: it sets air or portal
		/// cells to air and removes any block entity there, and keeps every other block.
		/// </summary>
		private void RemovePortalBlock(Block block, int x, int y, int z)
		{
			if (block.Id == 0 || block is BlockStationOculusPortalRM)
			{
				BlockAccess.SetBlock(0, new BlockPos(x, y, z, Pos.dimension));
				BlockAccess.MarkBlockDirty(new BlockPos(x, y, z, Pos.dimension));
				//
				BlockAccess.RemoveBlockEntity(new BlockPos(x, y, z, Pos.dimension));
				BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z, Pos.dimension));
			}
		}

		/// <summary>
		/// Trims each ingredient slot back to the recipe amount and drops the excess at the
		/// facing-based drop point. Slot 0's code part picks the recipe, and slot i for i ≥ 1 maps
		/// to ESynthesisRecipeSlot value i−1, whose name must be a key in the recipe's amounts or
		/// the lookup throws.
		/// </summary>
		public void RunCheckToSeeIfTooManyItemsWereConsumed()
		{
			if (!Inventory[0].Empty)
			{
				OculusRecipes oculusrecipesIn = DravoLor.OculusRecipes[Inventory[0].Itemstack.Collectible.FirstCodePart(1)];

				foreach (ItemSlot slot in Inventory)
				{
					int slotIndex = slot.Inventory.GetSlotId(slot);
					if (!slot.Empty && slotIndex > 0)
					{
						int recipeIndex = slotIndex - 1;
						string ingredientName = Enum.ToObject(typeof(ESynthesisRecipeSlot), recipeIndex).ToString();

						// Both values go through a string and int.Parse, which gives the same
						// whole numbers back.
						int ingredientRecipeAmount = int.Parse(oculusrecipesIn.IngredientAmounts[ingredientName] + "");
						int ingredientSlotAmount = int.Parse(slot.StackSize + "");

						if (ingredientSlotAmount > ingredientRecipeAmount)
						{
							// Example: the recipe wants 4 and the slot holds 7, so the slot gets a
							// new stack of 4 and a stack of 3 is spawned.
							var firstSlotStackSize = ingredientSlotAmount - ingredientRecipeAmount;
							ItemStack newFirstItemStackRM = slot.Itemstack.Clone();
							newFirstItemStackRM.StackSize = slot.StackSize - firstSlotStackSize;
							slot.Itemstack = newFirstItemStackRM;
							slot.MarkDirty();
							//
							BlockPos vector = Pos.AddCopy(0, 0, 0);
							if (Block.LastCodePart().Equals("north"))
							{
								vector = Pos.AddCopy(0, -3, 2);
							}
							if (Block.LastCodePart().Equals("south"))
							{
								vector = Pos.AddCopy(0, -3, -2);
							}
							if (Block.LastCodePart().Equals("east"))
							{
								vector = Pos.AddCopy(-2, -3, 0);
							}
							if (Block.LastCodePart().Equals("west"))
							{
								vector = Pos.AddCopy(2, -3, 0);
							}
							//
							MarkDirty(true);
							//
							ItemStack newSecondItemStack = slot.Itemstack.Clone();
							newSecondItemStack.StackSize = firstSlotStackSize;
							// Zero velocity, so the excess drops in place.
							Api.World.SpawnItemEntity(newSecondItemStack, new Vec3d(vector.X + 0.5f, vector.Y + 0.5f, vector.Z + 0.5f), new Vec3d(0, 0, 0));
						}
					}
				}
			}
		}
		/// <summary>
		/// Maps the current PowerStatus to its remaining-essence field; any status that does not
		/// require essence gives 0.
		/// </summary>
		private int GetCurrentRequiredEssenceAmount()
		{
			if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
			{
				return RequireEssenceNeutralAmount;
			}
			else if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
			{
				return RequireEssenceLightAmount;
			}
			else if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
			{
				return RequireEssenceDarkAmount;
			}
			else if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
			{
				return RequiredEssenceAmount;
			}

			return 0;
		}
		/// <summary>
		/// Writes the field chosen by the current PowerStatus, clamped at 0. For other statuses it
		/// changes nothing, so it must be called while PowerStatus still names the essence
		/// requirement.
		/// </summary>
		private void SetCurrentRequiredEssenceAmount(int essenceAmountIn)
		{
			int remainingEssenceAmount = Math.Max(0, essenceAmountIn);

			if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
			{
				RequireEssenceNeutralAmount = remainingEssenceAmount;
			}
			else if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
			{
				RequireEssenceLightAmount = remainingEssenceAmount;
			}
			else if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
			{
				RequireEssenceDarkAmount = remainingEssenceAmount;
			}
			else if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
			{
				RequiredEssenceAmount = remainingEssenceAmount;
			}
		}
		/// <summary>
		/// A null or empty type never matches, and "anything" accepts any provider. Otherwise the
		/// provider's essence type must equal the matching ELinkedEssenceProvider name.
		/// </summary>
		private bool IsConnectedProviderValidForRecipe()
		{
			if (string.IsNullOrEmpty(RequiredEssenceType))
			{
				return false;
			}
			if (RequiredEssenceType.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
			{
				return true;
			}

			string connectedEssenceType = GetConnectedProviderEssenceType();
			if (RequiredEssenceType.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
			{
				return connectedEssenceType.Equals(ELinkedEssenceProvider.neutral.ToString());
			}
			if (RequiredEssenceType.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
			{
				return connectedEssenceType.Equals(ELinkedEssenceProvider.light.ToString());
			}
			if (RequiredEssenceType.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
			{
				return connectedEssenceType.Equals(ELinkedEssenceProvider.dark.ToString());
			}

			return false;
		}
		/// <summary>
		/// Server-side payment step: draws as much of the outstanding essence as the linked
		/// provider holds, and returns true only when the requirement is fully paid. For example,
		/// with 30 owed and 20 available, 20 is consumed, 10 is left and it returns false; a later
		/// call with 15 available consumes 10, completes and returns true.
		/// </summary>
		public bool TryConsumeRequiredRecipeEssence(Entity playerIn)
		{
			if (Api == null || Api.World.Side.IsClient() || ConnectedEssenceProviderPos == null)
			{
				return false;
			}
			if (!IsWaitingForRecipeEssence())
			{
				return false;
			}
			if (!IsConnectedProviderValidForRecipe())
			{
				return false;
			}

			int requiredAmount = GetCurrentRequiredEssenceAmount();
			// A requirement already at 0 completes at once without touching the provider.
			if (requiredAmount <= 0)
			{
				CompleteRecipeEssenceRequirement(playerIn);
				return true;
			}

			int availableEssence = GetConnectedProviderAvailableEssence();
			if (availableEssence <= 0)
			{
				return false;
			}

			int amountToConsume = Math.Min(requiredAmount, availableEssence);
			// If the provider refuses the draw, nothing is recorded and the call fails.
			if (!TryConsumeEssenceFromConnectedProvider(amountToConsume))
			{
				return false;
			}

			int remainingAmount = requiredAmount - amountToConsume;
			SetCurrentRequiredEssenceAmount(remainingAmount);
			// Refreshes the cached stored essence from the provider after the draw.
			CurrentStoredNexusEssence = GetConnectedProviderAvailableEssence();

			if (remainingAmount <= 0)
			{
				CompleteRecipeEssenceRequirement(playerIn);
			}
			else
			{
				MarkDirty(true);
			}

			return remainingAmount <= 0;
		}
		/// <summary>
		/// Ordinal comparison, so a null PowerStatus simply returns false.
		/// </summary>
		private bool IsWaitingForRecipeEssence()
		{
			return String.Equals(PowerStatus, EOculusCorePowerStatus.onrequiresessenceneutral.ToString(), StringComparison.Ordinal) ||
				String.Equals(PowerStatus, EOculusCorePowerStatus.onrequiresessencelight.ToString(), StringComparison.Ordinal) ||
				String.Equals(PowerStatus, EOculusCorePowerStatus.onrequiresessencedark.ToString(), StringComparison.Ordinal) ||
				String.Equals(PowerStatus, EOculusCorePowerStatus.onrequiresessenceanything.ToString(), StringComparison.Ordinal);
		}
		private void CompleteRecipeEssenceRequirement(Entity playerIn)
		{
			// Zeroed before the status changes, because SetCurrentRequiredEssenceAmount picks its
			// field from PowerStatus and would write nothing once the status is "on".
			SetCurrentRequiredEssenceAmount(0);
			CraftingRecipePaused = false;
			PowerStatus = EOculusCorePowerStatus.on.ToString();
			// Rebuilds the portal as its "on" variant before the payout runs.
			UpdateOculusPortalState();

			MarkDirty(true);

			CompleteRecipeAfterEssencePayment(playerIn);
		}
		private void CompleteRecipeAfterEssencePayment(Entity playerIn)
		{
			// Payout happens only on the server.
			if (Api == null || Api.World.Side.IsClient())
			{
				return;
			}

			//
			int grimoireExpGain = 1;

			if (ConnectedOculusPedestalPos == null)
			{
				return;
			}

			BlockEntityStationOculusPedestalRM savedOculusPedestal = Api.World.BlockAccessor.GetBlockEntity(ConnectedOculusPedestalPos.AsBlockPos) as BlockEntityStationOculusPedestalRM;
			if (savedOculusPedestal == null)
			{
				return;
			}

			// && binds before ||, so this returns when ingredients remain or slot 0 is empty; the
			// payout needs IngredientItems to be null or empty.
			if (IngredientItems != null && IngredientItems.Count > 0 || Inventory[0].Empty)
			{
				MarkDirty(true);
				savedOculusPedestal.MarkDirty(true);
				return;
			}
			// Slot 0 must hold a spell cipher item, and its last code part names the spell passed
			// to RunOculusCreateSpecificGrimoire.
			if (Inventory[0].Itemstack.Class != EnumItemClass.Item || !(Inventory[0].Itemstack.Item is ItemSpellCipherRM))
			{
				MarkDirty(true);
				savedOculusPedestal.MarkDirty(true);
				return;
			}
			string lastcodepart = Inventory[0].Itemstack.Collectible.LastCodePart();
			// Item recipes produce a grimoire at once and give 1 magic exp to a player caller.
			// Block recipes instead pay essence through whichever provider type is found below.
			if (OutputItemId != null)
			{
				RunOculusCreateSpecificGrimoire(Api.World, lastcodepart);
				//
				if (playerIn is EntityPlayer entityPlayer)
				{
					ApplyPlayerMagicExpGain(entityPlayer, grimoireExpGain);
				}
			}
			else if (OutputBlockId != null)
			{
				//
				if (ConnectedEssenceProviderPos != null)
				{
					//
					if (Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) is BlockEntityStationObeliskRM savedObelisk)
					{
						// The obelisk pays neutral essence. For example, 50 stored and 30 owed
						// leave 20 stored and 0 owed and rebuild the portal as "on"; 10 stored and
						// 30 owed empty it and leave 20 owed.
						if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()))
						{
							if (savedObelisk.StoredEssenceCurrent > 0)
							{
								int StoredEssenceCurrentTemp = 0;
								int RequireEssenceNeutralAmountTemp = 0;
								if (savedObelisk.StoredEssenceCurrent >= RequireEssenceNeutralAmount)
								{
									StoredEssenceCurrentTemp = (savedObelisk.StoredEssenceCurrent - RequireEssenceNeutralAmount);
									RequireEssenceNeutralAmountTemp = 0;
									PowerStatus = EOculusCorePowerStatus.on.ToString();
									RunOculusPortalBlockPlacementRemove(Api.World, Pos);
									RunOculusPortalBlockPlacement(Api.World, Pos, EOculusCorePowerStatus.on.ToString());
								}
								else
								{
									StoredEssenceCurrentTemp = 0;
									RequireEssenceNeutralAmountTemp = (RequireEssenceNeutralAmount - savedObelisk.StoredEssenceCurrent);
								}
								savedObelisk.StoredEssenceCurrent = StoredEssenceCurrentTemp;
								RequireEssenceNeutralAmount = RequireEssenceNeutralAmountTemp;

								// Particles are spawned whenever any essence was taken, even when
								// some cost is still owed.
								SpawnRecipeEssenceConsumptionEffects();

								if (RequireEssenceNeutralAmountTemp == 0)
								{
									CraftingRecipePaused = false;
									if (IngredientItems == null || (IngredientItems.Count == 0 && IngredientItems != null))
									{
										if (!Inventory[0].Empty)
										{
											if (!Inventory[0].Empty && Inventory[0].Itemstack.Class == EnumItemClass.Item && Inventory[0].Itemstack.Item is ItemSpellCipherRM)
											{
												if (OutputItemId != null)
												{
													RunOculusCreateSpecificGrimoire(Api.World, lastcodepart);
													//
													if (playerIn != null && playerIn is EntityPlayer)
													{
														ApplyPlayerMagicExpGain((EntityPlayer)playerIn, grimoireExpGain);
													}
												}
											}
										}
									}
								}
								//
								savedObelisk.MarkDirty(true);
								MarkDirty(true);
								savedOculusPedestal.MarkDirty(true);
							}
						}
					}
					//
					if (Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) is BlockEntityStationCelestialPrismRM savedCelestialPrism)
					{
						// The celestial prism pays light essence with the same arithmetic as the
						// obelisk.
						if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()))
						{
							if (savedCelestialPrism.StoredEssenceCurrent > 0)
							{
								int StoredEssenceCurrentTemp = 0;
								int RequireEssenceLightAmountTemp = 0;
								if (savedCelestialPrism.StoredEssenceCurrent >= RequireEssenceLightAmount)
								{
									StoredEssenceCurrentTemp = (savedCelestialPrism.StoredEssenceCurrent - RequireEssenceLightAmount);
									RequireEssenceLightAmountTemp = 0;
									CraftingRecipePaused = false;
									PowerStatus = EOculusCorePowerStatus.on.ToString();
									RunOculusPortalBlockPlacementRemove(Api.World, Pos);
									RunOculusPortalBlockPlacement(Api.World, Pos, EOculusCorePowerStatus.on.ToString());
								}
								else
								{
									StoredEssenceCurrentTemp = 0;
									RequireEssenceLightAmountTemp = (RequireEssenceLightAmount - savedCelestialPrism.StoredEssenceCurrent);
								}
								savedCelestialPrism.StoredEssenceCurrent = StoredEssenceCurrentTemp;
								RequireEssenceLightAmount = RequireEssenceLightAmountTemp;

								SpawnRecipeEssenceConsumptionEffects();

								if (RequireEssenceLightAmountTemp == 0)
								{
									CraftingRecipePaused = false;
									if (IngredientItems == null || (IngredientItems.Count == 0 && IngredientItems != null))
									{
										if (!Inventory[0].Empty)
										{
											if (!Inventory[0].Empty && Inventory[0].Itemstack.Class == EnumItemClass.Item && Inventory[0].Itemstack.Item is ItemSpellCipherRM)
											{
												if (OutputItemId != null)
												{
													RunOculusCreateSpecificGrimoire(Api.World, lastcodepart);
													//
													if (playerIn != null && playerIn is EntityPlayer)
													{
														ApplyPlayerMagicExpGain((EntityPlayer)playerIn, grimoireExpGain);
													}
												}
											}
										}
									}
								}
								//
								savedCelestialPrism.MarkDirty(true);
								MarkDirty(true);
								savedOculusPedestal.MarkDirty(true);
							}
						}
					}
					//
					if (Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) is BlockEntityStationDevouringVoidRM savedDevouringVoid)
					{
						// The devouring void pays dark essence here and the "anything" requirement
						// below, which is counted in RequiredEssenceAmount.
						if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()))
						{
							if (savedDevouringVoid.StoredEssenceCurrent > 0)
							{
								int StoredEssenceCurrentTemp = 0;
								int RequireEssenceDarkAmountTemp = 0;
								if (savedDevouringVoid.StoredEssenceCurrent >= RequireEssenceDarkAmount)
								{
									StoredEssenceCurrentTemp = (savedDevouringVoid.StoredEssenceCurrent - RequireEssenceDarkAmount);
									RequireEssenceDarkAmountTemp = 0;
									CraftingRecipePaused = false;
									PowerStatus = EOculusCorePowerStatus.on.ToString();
									RunOculusPortalBlockPlacementRemove(Api.World, Pos);
									RunOculusPortalBlockPlacement(Api.World, Pos, EOculusCorePowerStatus.on.ToString());
								}
								else
								{
									StoredEssenceCurrentTemp = 0;
									RequireEssenceDarkAmountTemp = (RequireEssenceDarkAmount - savedDevouringVoid.StoredEssenceCurrent);
								}
								savedDevouringVoid.StoredEssenceCurrent = StoredEssenceCurrentTemp;
								RequireEssenceDarkAmount = RequireEssenceDarkAmountTemp;

								SpawnRecipeEssenceConsumptionEffects();

								if (RequireEssenceDarkAmountTemp == 0)
								{
									CraftingRecipePaused = false;
									if (IngredientItems == null || (IngredientItems.Count == 0 && IngredientItems != null))
									{
										if (!Inventory[0].Empty)
										{
											if (!Inventory[0].Empty && Inventory[0].Itemstack.Class == EnumItemClass.Item && Inventory[0].Itemstack.Item is ItemSpellCipherRM)
											{
												if (OutputItemId != null)
												{
													RunOculusCreateSpecificGrimoire(Api.World, lastcodepart);
													//
													if (playerIn != null && playerIn is EntityPlayer)
													{
														ApplyPlayerMagicExpGain((EntityPlayer)playerIn, grimoireExpGain);
													}
												}
											}
										}
									}
								}
								//
								savedDevouringVoid.MarkDirty(true);
								MarkDirty(true);
								savedOculusPedestal.MarkDirty(true);
							}
						}
						//
						if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()))
						{
							// Same arithmetic applied to RequiredEssenceAmount for an "anything"
							// recipe.
							if (savedDevouringVoid.StoredEssenceCurrent > 0)
							{
								int StoredEssenceCurrentTemp = 0;
								int RequiredEssenceAmountTemp = 0;
								if (savedDevouringVoid.StoredEssenceCurrent >= RequiredEssenceAmount)
								{
									StoredEssenceCurrentTemp = (savedDevouringVoid.StoredEssenceCurrent - RequiredEssenceAmount);
									RequiredEssenceAmountTemp = 0;
									CraftingRecipePaused = false;
									PowerStatus = EOculusCorePowerStatus.on.ToString();
									RunOculusPortalBlockPlacementRemove(Api.World, Pos);
									RunOculusPortalBlockPlacement(Api.World, Pos, EOculusCorePowerStatus.on.ToString());
								}
								else
								{
									StoredEssenceCurrentTemp = 0;
									RequiredEssenceAmountTemp = (RequiredEssenceAmount - savedDevouringVoid.StoredEssenceCurrent);
								}
								savedDevouringVoid.StoredEssenceCurrent = StoredEssenceCurrentTemp;
								RequiredEssenceAmount = RequiredEssenceAmountTemp;

								SpawnRecipeEssenceConsumptionEffects();

								if (RequiredEssenceAmountTemp == 0)
								{
									CraftingRecipePaused = false;
									if (IngredientItems == null || (IngredientItems.Count == 0 && IngredientItems != null))
									{
										if (!Inventory[0].Empty)
										{
											if (!Inventory[0].Empty && Inventory[0].Itemstack.Class == EnumItemClass.Item && Inventory[0].Itemstack.Item is ItemSpellCipherRM)
											{
												if (OutputItemId != null)
												{
													RunOculusCreateSpecificGrimoire(Api.World, lastcodepart);
													//
													if (playerIn != null && playerIn is EntityPlayer)
													{
														ApplyPlayerMagicExpGain((EntityPlayer)playerIn, grimoireExpGain);
													}
												}
											}
										}
									}
								}
								//
								savedDevouringVoid.MarkDirty(true);
								MarkDirty(true);
								savedOculusPedestal.MarkDirty(true);
							}
						}
					}
					//
					if (Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) is BlockEntityStationEssenceNexusRM savedEssenceNexus)
					{
						// An essence nexus pays the requirement that matches its
						// CurrentLinkedEssenceProvider. The remaining cost goes into
						// RequiredEssenceAmount, and the nexus's stored amount is changed through
						// UpdateStoredEssenceOnItemLacrima instead of being set directly.
						if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessenceneutral.ToString()) && savedEssenceNexus.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()))
						{
							if (savedEssenceNexus.StoredEssenceCurrent > 0)
							{
								int StoredEssenceCurrentTemp = 0;
								int RequireEssenceNeutralAmountTemp = 0;
								if (savedEssenceNexus.StoredEssenceCurrent >= RequireEssenceNeutralAmount)
								{
									StoredEssenceCurrentTemp = (savedEssenceNexus.StoredEssenceCurrent - RequireEssenceNeutralAmount);
									RequireEssenceNeutralAmountTemp = 0;
									CraftingRecipePaused = false;
									PowerStatus = EOculusCorePowerStatus.on.ToString();
									RunOculusPortalBlockPlacementRemove(Api.World, Pos);
									RunOculusPortalBlockPlacement(Api.World, Pos, EOculusCorePowerStatus.on.ToString());
								}
								else
								{
									StoredEssenceCurrentTemp = 0;
									RequireEssenceNeutralAmountTemp = (RequireEssenceNeutralAmount - savedEssenceNexus.StoredEssenceCurrent);
								}
								RequiredEssenceAmount = RequireEssenceNeutralAmountTemp;
								savedEssenceNexus.UpdateStoredEssenceOnItemLacrima(RequireEssenceNeutralAmount);

								SpawnRecipeEssenceConsumptionEffects();

								if (RequireEssenceNeutralAmountTemp == 0)
								{
									CraftingRecipePaused = false;
									if (IngredientItems == null || (IngredientItems.Count == 0 && IngredientItems != null))
									{
										if (!Inventory[0].Empty)
										{
											if (!Inventory[0].Empty && Inventory[0].Itemstack.Class == EnumItemClass.Item && Inventory[0].Itemstack.Item is ItemSpellCipherRM)
											{
												if (OutputItemId != null)
												{
													RunOculusCreateSpecificGrimoire(Api.World, lastcodepart);
													//
													if (playerIn != null && playerIn is EntityPlayer)
													{
														ApplyPlayerMagicExpGain((EntityPlayer)playerIn, grimoireExpGain);
													}
												}
											}
										}
									}
								}
								//
								savedEssenceNexus.MarkDirty(true);
								MarkDirty(true);
								savedOculusPedestal.MarkDirty(true);
							}
						}
						if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessencelight.ToString()) && savedEssenceNexus.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
						{
							if (savedEssenceNexus.StoredEssenceCurrent > 0)
							{
								int StoredEssenceCurrentTemp = 0;
								int RequireEssenceLightAmountTemp = 0;
								if (savedEssenceNexus.StoredEssenceCurrent >= RequireEssenceLightAmount)
								{
									StoredEssenceCurrentTemp = (savedEssenceNexus.StoredEssenceCurrent - RequireEssenceLightAmount);
									RequireEssenceLightAmountTemp = 0;
									CraftingRecipePaused = false;
									PowerStatus = EOculusCorePowerStatus.on.ToString();
									RunOculusPortalBlockPlacementRemove(Api.World, Pos);
									RunOculusPortalBlockPlacement(Api.World, Pos, EOculusCorePowerStatus.on.ToString());
								}
								else
								{
									StoredEssenceCurrentTemp = 0;
									RequireEssenceLightAmountTemp = (RequireEssenceLightAmount - savedEssenceNexus.StoredEssenceCurrent);
								}
								RequiredEssenceAmount = RequireEssenceLightAmountTemp;
								savedEssenceNexus.UpdateStoredEssenceOnItemLacrima(RequireEssenceLightAmount);

								SpawnRecipeEssenceConsumptionEffects();

								if (RequireEssenceLightAmountTemp == 0)
								{
									CraftingRecipePaused = false;
									if (IngredientItems == null || (IngredientItems.Count == 0 && IngredientItems != null))
									{
										if (!Inventory[0].Empty)
										{
											if (!Inventory[0].Empty && Inventory[0].Itemstack.Class == EnumItemClass.Item && Inventory[0].Itemstack.Item is ItemSpellCipherRM)
											{
												if (OutputItemId != null)
												{
													RunOculusCreateSpecificGrimoire(Api.World, lastcodepart);
													//
													if (playerIn != null && playerIn is EntityPlayer)
													{
														ApplyPlayerMagicExpGain((EntityPlayer)playerIn, grimoireExpGain);
													}
												}
											}
										}
									}
								}
								//
								savedEssenceNexus.MarkDirty(true);
								MarkDirty(true);
								savedOculusPedestal.MarkDirty(true);
							}
						}
						if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessencedark.ToString()) && savedEssenceNexus.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()))
						{
							if (savedEssenceNexus.StoredEssenceCurrent > 0)
							{
								int StoredEssenceCurrentTemp = 0;
								int RequireEssenceDarkAmountTemp = 0;
								if (savedEssenceNexus.StoredEssenceCurrent >= RequireEssenceDarkAmount)
								{
									StoredEssenceCurrentTemp = (savedEssenceNexus.StoredEssenceCurrent - RequireEssenceDarkAmount);
									RequireEssenceDarkAmountTemp = 0;
									CraftingRecipePaused = false;
									PowerStatus = EOculusCorePowerStatus.on.ToString();
									RunOculusPortalBlockPlacementRemove(Api.World, Pos);
									RunOculusPortalBlockPlacement(Api.World, Pos, EOculusCorePowerStatus.on.ToString());
								}
								else
								{
									StoredEssenceCurrentTemp = 0;
									RequireEssenceDarkAmountTemp = (RequireEssenceDarkAmount - savedEssenceNexus.StoredEssenceCurrent);
								}
								RequiredEssenceAmount = RequireEssenceDarkAmountTemp;
								savedEssenceNexus.UpdateStoredEssenceOnItemLacrima(RequireEssenceDarkAmount);

								SpawnRecipeEssenceConsumptionEffects();

								if (RequireEssenceDarkAmountTemp == 0)
								{
									CraftingRecipePaused = false;
									if (IngredientItems == null || (IngredientItems.Count == 0 && IngredientItems != null))
									{
										if (!Inventory[0].Empty)
										{
											if (!Inventory[0].Empty && Inventory[0].Itemstack.Class == EnumItemClass.Item && Inventory[0].Itemstack.Item is ItemSpellCipherRM)
											{
												if (OutputItemId != null)
												{
													RunOculusCreateSpecificGrimoire(Api.World, lastcodepart);
													//
													if (playerIn != null && playerIn is EntityPlayer)
													{
														ApplyPlayerMagicExpGain((EntityPlayer)playerIn, grimoireExpGain);
													}
												}
											}
										}
									}
								}
								//
								savedEssenceNexus.MarkDirty(true);
								MarkDirty(true);
								savedOculusPedestal.MarkDirty(true);
							}
						}
						if (PowerStatus.Equals(EOculusCorePowerStatus.onrequiresessenceanything.ToString()) &&
							(savedEssenceNexus.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()) ||
							savedEssenceNexus.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()) ||
							savedEssenceNexus.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString())))
						{
							if (savedEssenceNexus.StoredEssenceCurrent > 0)
							{
								int StoredEssenceCurrentTemp = 0;
								int RequiredEssenceAmountTemp = 0;
								// Example: the nexus holds 40 and 25 is owed, so 15 is passed as
								// its new stored amount and nothing stays owed.
								if (savedEssenceNexus.StoredEssenceCurrent >= RequiredEssenceAmount)
								{
									StoredEssenceCurrentTemp = (savedEssenceNexus.StoredEssenceCurrent - RequiredEssenceAmount);
									RequiredEssenceAmountTemp = 0;
									CraftingRecipePaused = false;
									PowerStatus = EOculusCorePowerStatus.on.ToString();
									RunOculusPortalBlockPlacementRemove(Api.World, Pos);
									RunOculusPortalBlockPlacement(Api.World, Pos, EOculusCorePowerStatus.on.ToString());
								}
								else
								{
									StoredEssenceCurrentTemp = 0;
									RequiredEssenceAmountTemp = (RequiredEssenceAmount - savedEssenceNexus.StoredEssenceCurrent);
								}
								RequiredEssenceAmount = RequiredEssenceAmountTemp;
								savedEssenceNexus.UpdateStoredEssenceOnItemLacrima(StoredEssenceCurrentTemp);

								SpawnRecipeEssenceConsumptionEffects();

								if (RequiredEssenceAmountTemp == 0)
								{
									CraftingRecipePaused = false;
									if (IngredientItems == null || (IngredientItems.Count == 0 && IngredientItems != null))
									{
										if (!Inventory[0].Empty)
										{
											if (!Inventory[0].Empty && Inventory[0].Itemstack.Class == EnumItemClass.Item && Inventory[0].Itemstack.Item is ItemSpellCipherRM)
											{
												if (OutputItemId != null)
												{
													RunOculusCreateSpecificGrimoire(Api.World, lastcodepart);
													//
													if (playerIn != null && playerIn is EntityPlayer)
													{
														ApplyPlayerMagicExpGain((EntityPlayer)playerIn, grimoireExpGain);
													}
												}
											}
										}
									}
								}
								//
								savedEssenceNexus.MarkDirty(true);
								MarkDirty(true);
								savedOculusPedestal.MarkDirty(true);
							}
						}
					}
				}
			}
			// Every path that reaches this point syncs both this core and the pedestal.
			MarkDirty(true);
			savedOculusPedestal.MarkDirty(true);
		}
		//
		private void ApplyPlayerMagicExpGain(EntityPlayer playerIn, int expIn)
		{
			// Adds exp only when the attribute already exists; players without it are left
			// unchanged.
			if (playerIn.WatchedAttributes.HasAttribute("entitybehavior-resource-currentexptonextmaxmanalevel_rm"))
			{
				playerIn.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm",
					playerIn.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0) + expIn);
			}
		}
		//
		private void SpawnRecipeEssenceConsumptionEffects()
		{
			if (Api == null || Api.World.Side.IsClient())
			{
				return;
			}

			// Particle bursts at the core, the pedestal and the provider, each passing the value 3
			// to RunBlockParticleSpawning; only the positions that are set get one.
			RMHelpers.RunBlockParticleSpawning(Api.World, Pos.X, Pos.Y, Pos.Z, EParticleSpellEffects.oculuscompletion.ToString(), 3);
			if (ConnectedOculusPedestalPos != null)
			{
				RMHelpers.RunBlockParticleSpawning(Api.World, ConnectedOculusPedestalPos.X, ConnectedOculusPedestalPos.Y, ConnectedOculusPedestalPos.Z, EParticleSpellEffects.oculuscompletion.ToString(), 3);
			}
			if (ConnectedEssenceProviderPos != null)
			{
				RMHelpers.RunBlockParticleSpawning(Api.World, ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z, EParticleSpellEffects.oculuscompletion.ToString(), 3);
			}
		}
		//
		private ItemSlot CreateSlot(int id, InventoryGeneric self)
		{
			// Both branches create ItemSlotOutput, so every slot, SlotInput1 included, has the
			// same slot type.
			if (id == SlotInput1)
			{
				return new ItemSlotOutput(self);
			}
			else
			{
				return new ItemSlotOutput(self);
			}
		}
		//
		private void DisposeRenderer()
		{
			// The renderer exists only on the client for "-normal" variants. The null guard
			// together with the reset below makes repeated calls no-ops.
			if (renderer == null)
			{
				return;
			}

			ICoreClientAPI clientApi = Api as ICoreClientAPI;
			if (clientApi != null)
			{
				clientApi.Event.UnregisterRenderer(renderer, EnumRenderStage.AfterBlit);
			}
			// Released after being unregistered, so the render loop no longer holds it when it is
			// disposed.
			renderer.Dispose();
			renderer = null;
		}
	}
}
