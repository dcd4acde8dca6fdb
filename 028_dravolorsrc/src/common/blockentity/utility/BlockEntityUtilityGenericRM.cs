using dravolor.src.system;
using dravolor.src.system.enums;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;


namespace dravolor.src.common.blockentity.utility {

	/// <summary>
	///  A generic block entity class. Contains everything
	///  needed to give it quick new inventory slots and
	///  remembers slot processing state between world
	///  restarts. Formatting for UX with tool tips and
	///  dialog is pre-setup as well. 
	/// </summary>
	public class BlockEntityUtilityGenericRM : BlockEntityOpenableContainer {

		protected ICachingBlockAccessor BlockAccess;

		/// <summary>
		/// The inventory
		/// </summary>
		private InventoryGeneric inventory;

		/// <summary>
		/// Gets or sets a value indicating the
		/// current burn time. Default is 0.
		/// Rustydust is expressed in seconds.
		/// </summary>
		public float FuelBurnTime { get; set; }

		/// <summary>
		/// Is paused?
		/// </summary>
		public bool IsUtilityBlockPaused { get; set; }

		/// <summary>
		/// Slot indices within the MaxSlots inventory.
		/// </summary>
		public int SlotInput = 0;

		public int SlotOutput = 1;

		/// <summary>
		/// Gets or sets the maximum slots.
		/// </summary>
		public int MaxSlots { get; set; }

		/// <summary>
		/// Gets the inventory.
		/// </summary>
		/// <value>
		/// The inventory.
		/// </value>
		public override InventoryBase Inventory => inventory;

		/// <summary>
		/// Gets the name of the inventory class.
		/// </summary>
		/// <value>
		/// The name of the inventory class.
		/// </value>
		public override string InventoryClassName => "UtilityBlockContents";

		/// <summary>
		/// Gets the dialog title.
		/// </summary>
		/// <value>
		/// The dialog title.
		/// </value>
		public virtual string DialogTitle => Lang.Get("dravolor:utilityblock-title");

		public float MaxFuelBurnTime { get; set; }

		public string UtilityBlockType { get; set; }

		public int CurrentAttachedRunestoneTier { get; set; }

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="BlockEntityUtilityGenericRM"/> class.
		/// </summary>
		public BlockEntityUtilityGenericRM() {
			// 1 Fuel + 1 Input + 6 Tools
			MaxSlots = 8;
			// Both branches create a plain ItemSlot. The constructor assigns inventory, so
			// InitInventory only builds one when it is null, and the opened/closed handlers are
			// attached only in that case.
			inventory = new InventoryGeneric(MaxSlots, null, null, (id, self) => id == 0 ? new ItemSlot(self) : new ItemSlot(self));
			inventory.SlotModified += OnSlotModified;

			UtilityBlockType = EUtilityBlockType.RunestoneBottom.ToString();
		}

		/// <summary>
		/// InitInventory runs before base.Initialize, which relies on Inventory being present.
		/// LateInitialize uses the position in the inventory id, so Pos must already be set.
		/// </summary>
		public override void Initialize(ICoreAPI api) {
			InitInventory();
			base.Initialize(api);
			Inventory.Pos = Pos;
			Inventory.LateInitialize("UtilityBlock-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);

			// The tier is read once here so the cap below is set before the first tick.
			RunCheckForAttachedRunestoneBlockByType();
			RegisterGameTickListener(OnBurnTick, 100);
			RegisterGameTickListener(On500msTick, 500);

			// The tick listeners are registered before this is assigned. Tick code here does not
			// use BlockAccess.
			BlockAccess = api.World.GetCachingBlockAccessor(false, false);

			// This is the same tier-to-cap mapping as in On500msTick. Keep both in step.
			if (CurrentAttachedRunestoneTier != 0) {

				if (CurrentAttachedRunestoneTier == 1) {
					MaxFuelBurnTime = 60f * DravoLor.config.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER1;
				}
				if (CurrentAttachedRunestoneTier == 2) {
					MaxFuelBurnTime = 60f * DravoLor.config.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER2;
				}
				if (CurrentAttachedRunestoneTier == 3) {
					MaxFuelBurnTime = 60f * DravoLor.config.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER3;
				}
			} else {
				MaxFuelBurnTime = 360000f;
			}

		}

		/// <summary>
		/// Simple menu tooltip.
		/// </summary>
		/// <param name="forPlayer">For player.</param>
		/// <param name="dsc">The description.</param>
		public override void GetBlockInfo(IPlayer forPlayer, System.Text.StringBuilder dsc) {
			dsc.AppendLine("================================");
			// Branch order matters. Off with fuel shows paused, off without fuel shows off, and
			// IsUtilityBlockPaused is tested before the active states.
			if ((Block.Code.Path).Contains("-off") && FuelBurnTime > 0) {
				string[] burntimeOffInfoMessageVariants = { Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statuspaused") + ".</font>"),
														 Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statuspaused") + "..</font>"),
														 Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statuspaused") + "...</font>") };
				// ElapsedMilliseconds / 1000 % 3 picks index 0, 1 or 2, once per second. At 7500
				// ms this gives 7 % 3 = 1, so two dots are shown.
				dsc.AppendLine(burntimeOffInfoMessageVariants[(int)(Api.World.ElapsedMilliseconds / 1000 % 3)]);
			} else if ((Block.Code.Path).Contains("-off")) {
				string[] fuelOffInfoMessageVariants = { Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statusoff") + ".</font>"),
													 Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statusoff") + "..</font>"),
													 Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statusoff") + "...</font>") };
				dsc.AppendLine(fuelOffInfoMessageVariants[(int)(Api.World.ElapsedMilliseconds / 1000 % 3)]);
			} else if (IsUtilityBlockPaused) {
				string[] statusUtilityBlockActivePausedInfoMessageVariants = { Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statuspaused") + ".</font>"),
																			Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statuspaused") + "..</font>"),
																			Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statuspaused") + "...</font>") };
				dsc.AppendLine(statusUtilityBlockActivePausedInfoMessageVariants[(int)(Api.World.ElapsedMilliseconds / 1000 % 3)]);
			} else if ((Block.Code.Path).Contains("-active") && CurrentAttachedRunestoneTier == 0) {
				if (FuelBurnTime >= 0) {
					string[] unpoweredInfoMessageVariants = { Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statusdisabled") + ".</font>"),
														   Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statusdisabled") + "..</font>"),
														   Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statusdisabled") + "...</font>") };
					dsc.AppendLine(unpoweredInfoMessageVariants[(int)(Api.World.ElapsedMilliseconds / 1000 % 3)]);
				}
			} else if ((Block.Code.Path).Contains("-active") && CurrentAttachedRunestoneTier > 0) {
				if (FuelBurnTime >= 0) {
					string[] statusUtilityBlockActiveInfoMessageVariants = { Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statusactive") + ".</font>"),
																		  Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statusactive") + "..</font>"),
																		  Lang.Get("<font color=\"#eaa0ff\">" + Lang.Get("dravolor:tooltip-block-utilityblock-statusactive") + "...</font>") };
					dsc.AppendLine(statusUtilityBlockActiveInfoMessageVariants[(int)(Api.World.ElapsedMilliseconds / 1000 % 3)]);
				}
			}
			dsc.AppendLine("================================");
			// Tier 4 and above has no time limit, so both time lines show infinity instead of
			// values.
			if (CurrentAttachedRunestoneTier >= 4) {
				dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-time"));
				dsc.AppendLine(Lang.Get("    - {0}", "∞"));
				dsc.AppendLine("================================");
			} else {
				if (FuelBurnTime > 0f) {
					dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-time"));
					dsc.AppendLine(Lang.Get("    - {0}", CalcFuelTime()));
					dsc.AppendLine("================================");
				} else {
					dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-time"));
					dsc.AppendLine("    - " + Lang.Get("dravolor:tooltip-block-utilityblock-none"));
					dsc.AppendLine("================================");
				}
			}

			if (CurrentAttachedRunestoneTier >= 4) {
				dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-maxtime"));
				dsc.AppendLine(Lang.Get("    - {0}", "∞"));
				dsc.AppendLine("================================");
			} else {
				// Tiers 1 to 3 share the same output. Tier 0 shows "???" because its cap does not
				// come from a runestone.
				if (CurrentAttachedRunestoneTier > 1) {
					dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-maxtime"));
					dsc.AppendLine("    - " + CalcMaxTime());
					dsc.AppendLine("================================");
				} else if (CurrentAttachedRunestoneTier > 0) {
					dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-maxtime"));
					dsc.AppendLine("    - " + CalcMaxTime());
					dsc.AppendLine("================================");
				} else {
					dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-maxtime"));
					dsc.AppendLine("    - " + Lang.Get("dravolor:tooltip-block-utilityblock-totalofhours",
							"???"));
					dsc.AppendLine("================================");
				}
			}
			dsc.AppendLine(" ");
			dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-sneakrightclicktopause"));
		}

		/// <summary>
		/// Called when [tree attributes initialize].
		/// </summary>
		/// <param name="tree">The tree.</param>
		/// <param name="worldForResolving">The world for resolving.</param>
		public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving) {
			base.FromTreeAttributes(tree, worldForResolving);
			Inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
			// On world load, tree attributes can arrive before Initialize while Api is still null.
			// AfterBlocksLoaded then runs only once Api exists.
			if (Api != null) {
				Inventory.AfterBlocksLoaded(Api.World);
			}

			// These keys must match ToTreeAttributes, or saved fuel and pause state reload as 0
			// and false.
			FuelBurnTime = tree.GetFloat("blockentity-utilityblock-fuelburntime_rm");
			IsUtilityBlockPaused = tree.GetBool("blockentity-utilityblock-utilityblockpaused_rm", false);
		}

		/// <summary>
		/// Called when [tree attributes update].
		/// </summary>
		/// <param name="tree">The tree.</param>
		public override void ToTreeAttributes(ITreeAttribute tree) {
			base.ToTreeAttributes(tree);
			var invtree = new TreeAttribute();
			Inventory.ToTreeAttributes(invtree);
			tree["inventory"] = invtree;

			tree.SetFloat("blockentity-utilityblock-fuelburntime_rm", FuelBurnTime);
			tree.SetBool("blockentity-utilityblock-utilityblockpaused_rm", IsUtilityBlockPaused);
		}

		/// <summary>
		/// Initializes the inventory.
		/// </summary>
		private void InitInventory() {
			if (inventory == null) {
				inventory = new InventoryGeneric(MaxSlots, null, null, null);
				inventory.OnInventoryClosed += OnInventoryClosed;
				inventory.OnInventoryOpened += OnInvOpened;
				inventory.SlotModified += OnSlotModified;
			}
		}

		/// <summary>
		/// Called when [inventory opened].
		/// </summary>
		/// <param name="player">The player.</param>
		private void OnInvOpened(IPlayer player) {
		}

		/// <summary>
		/// Called when [inventory closed].
		/// </summary>
		/// <param name="player">The player.</param>
		private void OnInventoryClosed(IPlayer player) {
			invDialog?.Dispose();
			invDialog = null;
		}
		/// <summary>
		/// Called when [slot modified].
		/// </summary>
		/// <param name="slot">The slot.</param>
		private void OnSlotModified(int slot) {
			// Block is re-read because the stored variant can differ after ExchangeBlock. Only the
			// server side passes true to MarkDirty to request a redraw.
			Block = Api.World.BlockAccessor.GetBlock(Pos);
			MarkDirty(Api.Side == EnumAppSide.Server);

			// Marking the chunk modified ensures the changed slot contents are saved.
			Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
		}

		/// <summary>
		/// Call this to get this blocks inventory max stack size.
		/// </summary>
		/// <returns>This blocks inventory max stack size.</returns>
		public int getInventoryStackLimit() {
			// This is a fixed value that does not depend on slot or item.
			return 64;
		}

		/// <summary>
		/// Method that happens when the player right clicks on this block.
		/// </summary>
		/// <param name="byPlayer">The player.</param>
		/// <param name="blockSel">The block selected by the player.</param>
		/// <returns></returns>
		public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel) {

			// Turn off/pause or turn on/resume
			if (byPlayer.Entity.Controls.Sneak) {
				if ((Block.Code.Path).Contains("-off") && FuelBurnTime > 0f) {

					setBlockState("active");
					RunApplyActiveEffects(CurrentAttachedRunestoneTier, Api.World, Pos);

					return true;
				} else if ((Block.Code.Path).Contains("-active")) {
					setBlockState("off");
					RunRemoveActiveEffects(CurrentAttachedRunestoneTier, Api.World, Pos);

					return true;
				} else if ((Block.Code.Path).Contains("-off") && CurrentAttachedRunestoneTier >= 4) {
					// This branch does not return, so a tier 4 resume falls through to the dust
					// handling below.
					setBlockState("active");
					RunApplyActiveEffects(CurrentAttachedRunestoneTier, Api.World, Pos);
				}
			}
			if (!byPlayer.InventoryManager.ActiveHotbarSlot.Empty) {
				if (byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack.Class == EnumItemClass.Item && byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible.Code.Domain == "dravolor" && byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible.Code.Path == "rustydust") {

					RunCheckForAttachedRunestoneBlockByType();
					// Without a runestone, dust is never consumed and no fuel is added.
					if (CurrentAttachedRunestoneTier == 0) {//basic block....
						return true;
					}

					// Fuel is refused when adding would pass the cap. The test uses the
					// transmutation amount times 0.9, not the rusty dust amount that is actually
					// added below. Returning true without TakeOut means no dust is consumed.
					if (FuelBurnTime + DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 0.9f > MaxFuelBurnTime) {//block is full...
						return true;
					}

					if ((Block.Code.Path).Contains("-off")) {
						setBlockState("active");
						// Rusty dust config is in minutes, so * 60 converts it to seconds of
						// FuelBurnTime.
						FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_RUSTYDUST * 60;
						if (FuelBurnTime > MaxFuelBurnTime) {
							FuelBurnTime = MaxFuelBurnTime;
							RunApplyActiveEffects(CurrentAttachedRunestoneTier, Api.World, Pos);
						}
						// The item is removed only after the fuel is added. BroadcastHotbarSlot
						// syncs the reduced stack to the client.
						byPlayer.InventoryManager.ActiveHotbarSlot.TakeOut(1);
						byPlayer.InventoryManager.BroadcastHotbarSlot();
						MarkDirty(true);
					} else if ((Block.Code.Path).Contains("-active")) {
						FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_RUSTYDUST * 60;
						if (FuelBurnTime > MaxFuelBurnTime) {
							FuelBurnTime = MaxFuelBurnTime;
							RunApplyActiveEffects(CurrentAttachedRunestoneTier, Api.World, Pos);
						}
						byPlayer.InventoryManager.ActiveHotbarSlot.TakeOut(1);
						byPlayer.InventoryManager.BroadcastHotbarSlot();
						MarkDirty(true);
					}


					return true;
				}
			}

			return true;
		}

		/// <summary>
		/// Called when [block removed].
		/// </summary>
		public override void OnBlockRemoved() {
			// All slots are dropped at the block position before base removal runs.
			inventory.DropAll(new Vec3d(Pos.X, Pos.Y, Pos.Z), 0);
			base.OnBlockRemoved();
		}

		/// <summary>
		/// Called when [block broken].
		/// </summary>
		/// <param name="byPlayer">The by player.</param>
		public override void OnBlockBroken(IPlayer byPlayer = null) {
			inventory.DropAll(new Vec3d(Pos.X, Pos.Y, Pos.Z), 0);
			base.OnBlockBroken();
		}

		/// <summary>
		/// The function to tick the burn time (fuel) down.
		/// Burnt out at this point equals the "off" state
		/// of the block.
		/// </summary>
		/// <param name="dt">The dt.</param>
		private void OnBurnTick(float dt) {
			// No fuel is burnt while off, while paused, or at tier 4 and above, which has no time
			// limit.
			if ((Block.Code.Path).Contains("-off") || IsUtilityBlockPaused || CurrentAttachedRunestoneTier >= 4)
			{
			} else if (Api.World.Side.IsServer()) {
				if (FuelBurnTime > 0) {
					// dt is in seconds, so each 100 ms tick removes about 0.1 of FuelBurnTime.
					// Fuel is only counted down on the server; clients get the value through
					// MarkDirty.
					FuelBurnTime -= dt / 1f;
					// Reaching zero clamps to 0 and switches the block to its "off" variant, which
					// is what later removes the effects.
					if (FuelBurnTime <= 0f) {
						FuelBurnTime = 0f;
						setBlockState("off");
					}
					MarkDirty(true);
				}
			}
		}


		/// <summary>
		/// The function to tick the check for when the player has broken the attached runestone.
		/// </summary>
		/// <param name="dt">The dt.</param>
		public void On500msTick(float dt) {
			RunCheckForAttachedRunestoneBlockByType();
			
			if ((Block.Code.Path).Contains("-active") && CurrentAttachedRunestoneTier == 0) {
				RunRemoveActiveEffects(CurrentAttachedRunestoneTier, Api.World, Pos);
			}

			// Config values are minutes, and MaxFuelBurnTime is seconds. For example, a tier value
			// of 30 gives 60 * 30 = 1800 s. Tier 4 matches none of these branches, so the previous
			// value stays.
			if (CurrentAttachedRunestoneTier != 0) {

				if (CurrentAttachedRunestoneTier == 1) {
					MaxFuelBurnTime = 60f * DravoLor.config.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER1;
				}
				if (CurrentAttachedRunestoneTier == 2) {
					MaxFuelBurnTime = 60f * DravoLor.config.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER2;
				}
				if (CurrentAttachedRunestoneTier == 3) {
					MaxFuelBurnTime = 60f * DravoLor.config.BLOCK_UTILITY_MAXBURNTIMEAMOUNT_TIER3;
				}
			} else {
				// Without a runestone the cap is 360000 s, which is 100 hours.
				MaxFuelBurnTime = 360000f;
			}

			// This clamps fuel whenever the tier, and so the cap, changes, so fuel never exceeds
			// the current tier's cap.
			if (FuelBurnTime > MaxFuelBurnTime) {
				FuelBurnTime = MaxFuelBurnTime;
			}

			
			// && binds tighter than ||, so this reads as "off, or (no fuel and not tier 4)". A
			// tier 4 block with zero fuel still keeps its effects while active.
			if ((Block.Code.Path).Contains("-off") || FuelBurnTime <= 0 && CurrentAttachedRunestoneTier != 4) {
				RunRemoveActiveEffects(CurrentAttachedRunestoneTier, Api.World, Pos);
			}
			
			// The same precedence applies here: stop when there is no fuel outside tier 4, or when
			// there is no runestone at all. Otherwise the effect is reapplied every 500 ms.
			if (FuelBurnTime <= 0 && CurrentAttachedRunestoneTier != 4 || CurrentAttachedRunestoneTier == 0) {
				return;
			} else {
				RunApplyActiveEffects(CurrentAttachedRunestoneTier, Api.World, Pos);
			}
		}
		
		/// <summary>
		/// The function to apply the effect on tick.
		/// </summary>
		/// <param name="attachedrunestonetier">The attachedrunestonetier.</param>
		/// <param name="world">The world.</param>
		/// <param name="pos">The position.</param>
		public virtual void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos) {

		}

		/// <summary>
		/// The function to remove the effect on tick.
		/// </summary>
		/// <param name="attachedrunestonetier">The attachedrunestonetier.</param>
		/// <param name="world">The world.</param>
		/// <param name="pos">The position.</param>
		public virtual void RunRemoveActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos) {

		}


		/// <summary>
		/// The message is only sent from the client side.
		/// </summary>
		private void SendPlayerMessage(Entity entityIn, string messageIn) {
			if (entityIn.World.Side.IsClient()) {
				RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
			}
		}

		/// <summary>
		/// Set the block state of the block sense it
		/// will be consistent on world boots.....
		/// </summary>
		/// <param name="state">The state.</param>
		public void setBlockState(string state) {
			// The new code comes from the "state" variant of the current block. If no such block
			// exists, nothing changes.
			var blockCode = Block.CodeWithVariant("state", state);
			var newBlock = Api.World.GetBlock(blockCode);

			if (newBlock == null) {
				return;
			}

			// ExchangeBlock swaps the block while keeping this block entity and its fuel. Block is
			// then updated so later Code.Path checks see the new state.
			Api.World.BlockAccessor.ExchangeBlock(newBlock.Id, Pos);
			Block = newBlock;

		}

		/// <summary>
		/// TimeSpan.Hours is only the 0–23 hour part, and days are not shown. For example, 7500 s
		/// is 2 h 5 min, giving "About 2 hours 5 minutes." Anything under 60 s gives "Less than a
		/// minute."
		/// </summary>
		private string CalcFuelTime() {
			string actualvaluetimetext = "00s";

			var valtime = TimeSpan.FromSeconds(FuelBurnTime);

			// Hours > 1 means two or more, which selects plural "hours". Minutes > 9 selects D2
			// formatting.
			if (valtime.Hours > 1 && valtime.Minutes > 9) {// INPUTS: "2 hours 12 minutes"
				actualvaluetimetext = string.Format("About {0:D1} hours {1:D2} minutes.", valtime.Hours, valtime.Minutes);
			} else if (valtime.Hours > 1 && valtime.Minutes > 1) {// INPUTS: "2 hours 5 minutes"
				actualvaluetimetext = string.Format("About {0:D1} hours {1:D1} minutes.", valtime.Hours, valtime.Minutes);
			} else if (valtime.Hours > 1 && valtime.Minutes > 0) {// INPUTS: "2 hours 1 minute"
				actualvaluetimetext = string.Format("About {0:D1} hours {1:D1} minute.", valtime.Hours, valtime.Minutes);

			} else if (valtime.Hours > 0 && valtime.Minutes > 9) {// INPUTS: "1 hour 12 minutes"
				actualvaluetimetext = string.Format("About {0:D1} hour {1:D2} minutes.", valtime.Hours, valtime.Minutes);
			} else if (valtime.Hours > 0 && valtime.Minutes > 1) { // INPUTS: "1 hour 2 minutes"
				actualvaluetimetext = string.Format("About {0:D1} hour {1:D1} minutes.", valtime.Hours, valtime.Minutes);
			} else if (valtime.Hours > 0 && valtime.Minutes > 0) {  // INPUTS: "1 hour 1 minute"
				actualvaluetimetext = string.Format("About {0:D1} hour {1:D1} minute.", valtime.Hours, valtime.Minutes);
			} else if (valtime.Hours > 1) {// INPUTS: "2 hours"
				actualvaluetimetext = string.Format("About {0:D1} hours.", valtime.Hours);
			} else if (valtime.Hours > 0) {// INPUTS: "1 hour"
				actualvaluetimetext = string.Format("About {0:D1} hour.", valtime.Hours);

			} else if (valtime.Minutes > 9) {// INPUTS: "12 minutes"
				actualvaluetimetext = string.Format("About {0:D2} minutes.", valtime.Minutes);
			} else if (valtime.Minutes > 1) {// INPUTS: "2 minutes"
				actualvaluetimetext = string.Format("About {0:D1} minutes.", valtime.Minutes);
			} else if (valtime.Minutes > 0) {// INPUTS: "1 minute"
				actualvaluetimetext = string.Format("About {0:D1} minute.", valtime.Minutes);
			} else {// INPUTS: "0 minutes"
				actualvaluetimetext = "Less than a minute.";
			}

			if (actualvaluetimetext == "00s") {
				actualvaluetimetext = "Less than a minute.";
			}

			return actualvaluetimetext;
		}

		/// <summary>
		/// Days, hours and minutes are joined with single spaces. For example, 360000 s gives
		/// "Total of 4 days 4 hours." A cap under one minute is shown as "1 minute".
		/// </summary>
		private string CalcMaxTime() {
			var valtime = TimeSpan.FromSeconds(MaxFuelBurnTime);
			var actualvaluetimetext = "Total of ";
			if (valtime.Days > 0) {
				actualvaluetimetext += string.Format("{0:D1} {1}", valtime.Days, valtime.Days == 1 ? "day" : "days");
				if (valtime.Hours > 0 || valtime.Minutes > 0) {
					actualvaluetimetext += " ";
				}
			}
			if (valtime.Hours > 0) {
				actualvaluetimetext += string.Format("{0:D1} {1}", valtime.Hours, valtime.Hours == 1 ? "hour" : "hours");
				if (valtime.Minutes > 0) {
					actualvaluetimetext += " ";
				}
			}
			if (valtime.Minutes > 0) {
				actualvaluetimetext += string.Format("{0:D1} {1}", valtime.Minutes, valtime.Minutes == 1 ? "minute" : "minutes");
			}
			if (valtime.Days == 0 && valtime.Hours == 0 && valtime.Minutes == 0) {
				actualvaluetimetext += "1 minute";
			}
			actualvaluetimetext += ".";
			return actualvaluetimetext;
		}

		/// <summary>
		/// Check for the player to break the attached runestone block
		/// logic.
		/// </summary>
		protected void RunCheckForAttachedRunestoneBlockByType() {
			// For RunestoneTopAndBottom, the block below is checked first. The block above is
			// checked only when nothing below set a tier, so a runestone below takes precedence.
			if (UtilityBlockType.Equals(EUtilityBlockType.RunestoneBottom.ToString())) {
				CheckForAttachedRunestoneBlock(-1, Api.World, Pos);
			}
			if (UtilityBlockType.Equals(EUtilityBlockType.RunestoneTop.ToString())) {
				CheckForAttachedRunestoneBlock(1, Api.World, Pos);
			}
			if (UtilityBlockType.Equals(EUtilityBlockType.RunestoneTopAndBottom.ToString())) {
				CheckForAttachedRunestoneBlock(-1, Api.World, Pos);
				if (CurrentAttachedRunestoneTier == 0) {
					CheckForAttachedRunestoneBlock(1, Api.World, Pos);
				}
			}
		}

		/// <summary>
		/// Checks for attached runestone block.
		/// </summary>
		/// <param name="world">The world.</param>
		/// <param name="pos">The position.</param>
		public virtual void CheckForAttachedRunestoneBlock(int yIn, IWorldAccessor world, BlockPos pos) {

			// currenttier is only used to copy into CurrentAttachedRunestoneTier. Without a valid
			// runestone the stored tier drops to 0 and is never raised here. A null pos leaves the
			// tier unchanged.
			int currenttier = 0;

			if (pos != null) {

				// yIn is -1 for the block below and 1 for the block above.
				var basePos = pos.AddCopy(0, yIn, 0);

				// LEVEL 1, etc. RUNESTONE BLOCK
				int torches1 = 0;
				// LEVEL 2, etc. RUNESTONE BLOCK
				int torches2 = 0;
				// LEVEL 3, etc. RUNESTONE BLOCK
				int torches3 = 0;
				// LEVEL 4, etc. RUNESTONE BLOCK
				int torches4 = 0;


				// Detection order matters. Moonstone and bloodstone are tested first, then
				// mastercraft, advanced and basic, and the first matching path suffix wins. The
				// name match only picks the branch; the class check inside decides the tier.
				if ((world.BlockAccessor.GetBlock(new BlockPos(basePos.X, basePos.Y, basePos.Z, 0))).Code.Path.Contains("-moonstone") || (world.BlockAccessor.GetBlock(new BlockPos(basePos.X, basePos.Y, basePos.Z, 0))).Code.Path.Contains("-bloodstone")) {
					if (world.BlockAccessor.GetBlock(new BlockPos(basePos.X, basePos.Y, basePos.Z, 0)) is dravolor.src.common.block.BlockMoonstoneRM || world.BlockAccessor.GetBlock(new BlockPos(basePos.X, basePos.Y, basePos.Z, 0)) is dravolor.src.common.block.BlockBloodstoneRM) {
						torches4++;
					}

					if (torches4 >= 1)//moonstone or bloodstone...
					{
						currenttier = 4;
						// A tier is only adopted when none is set. If one runestone is swapped for
						// another, the stored tier stays until a check finds no valid runestone
						// and resets it to 0.
						if (CurrentAttachedRunestoneTier == 0)//new set....go!
						{
							CurrentAttachedRunestoneTier = currenttier;
							MarkDirty(false);
						}
					} else {
						// A block whose path has the suffix but is not the expected class counts
						// as a loss and clears the tier.
						if (CurrentAttachedRunestoneTier > 0)//loss.....
						{
							CurrentAttachedRunestoneTier = 0;
							MarkDirty(false);
						}
					}
				} else if ((world.BlockAccessor.GetBlock(new BlockPos(basePos.X, basePos.Y, basePos.Z, 0))).Code.Path.Contains("-mastercraft")) {
					if (world.BlockAccessor.GetBlock(new BlockPos(basePos.X, basePos.Y, basePos.Z, 0)) is dravolor.src.common.block.BlockRunestoneRM) {
						torches3++;
					}

					if (torches3 >= 1)//master_craftsman...
					{
						currenttier = 3;
						if (CurrentAttachedRunestoneTier == 0)//new set....go!
						{
							CurrentAttachedRunestoneTier = currenttier;
							MarkDirty(false);
						}
					} else {
						if (CurrentAttachedRunestoneTier > 0)//loss.....
						{
							CurrentAttachedRunestoneTier = 0;
							MarkDirty(false);
						}
					}
				} else if ((world.BlockAccessor.GetBlock(new BlockPos(basePos.X, basePos.Y, basePos.Z, 0))).Code.Path.Contains("-advanced")) {
					if (world.BlockAccessor.GetBlock(new BlockPos(basePos.X, basePos.Y, basePos.Z, 0)) is dravolor.src.common.block.BlockRunestoneRM) {
						torches2++;
					}

					if (torches2 >= 1)//advanced...
					{
						currenttier = 2;
						if (CurrentAttachedRunestoneTier == 0)//new set....go!
						{
							CurrentAttachedRunestoneTier = currenttier;
							MarkDirty(false);
						}
					} else {
						if (CurrentAttachedRunestoneTier > 0)//loss.....
						{
							CurrentAttachedRunestoneTier = 0;
							MarkDirty(false);
						}
					}
				} else if ((world.BlockAccessor.GetBlock(new BlockPos(basePos.X, basePos.Y, basePos.Z, 0))).Code.Path.Contains("-basic")) {
					if (world.BlockAccessor.GetBlock(new BlockPos(basePos.X, basePos.Y, basePos.Z, 0)) is dravolor.src.common.block.BlockRunestoneRM) {
						torches1++;
					}

					if (torches1 >= 1)//We have stone a minimum of 1 next to the utility block...
					{
						currenttier = 1;
						if (CurrentAttachedRunestoneTier == 0)//new set....go!
						{
							CurrentAttachedRunestoneTier = currenttier;
							MarkDirty(false);
						}
					} else {
						if (CurrentAttachedRunestoneTier > 0)//loss.....
						{
							CurrentAttachedRunestoneTier = 0;
							MarkDirty(false);
						}
					}
				} else {
					if (CurrentAttachedRunestoneTier > 0)//loss.....
					{
						CurrentAttachedRunestoneTier = 0;
						MarkDirty(false);
					}
				}

			}
		}
	}
}
