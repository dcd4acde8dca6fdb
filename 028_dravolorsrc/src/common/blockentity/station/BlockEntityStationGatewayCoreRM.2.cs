/*
 * Runs a gateway core block entity. Once a second, on the server side, it checks whether the
 * surrounding runestones, frame blocks, chiseled base block and stairs form a valid gateway for
 * the block's facing. When that frame and a linked pedestal are both present, it places portal
 * blocks below the core and registers the gateway in DravoLor's shared gateway dictionary, and it
 * removes both when a part goes missing. A half-second tick records which kind of essence provider
 * is linked, and CalculateEssenceTravelCost turns distance, runestone tier and sunlight into a
 * travel price. On the client, right-clicking an incomplete core toggles highlights of the missing
 * blocks, and a timer clears them after about eleven seconds.
 */
#region

using System;
using System.Collections.Generic;
using System.Text;
using dravolor.src.client.dialog.stations;
using dravolor.src.common.block;
using dravolor.src.common.block.station;
using dravolor.src.common.item;
using dravolor.src.common.particle;
using dravolor.src.common.slot.nexus;
using dravolor.src.system;
using dravolor.src.system.entity.datastructure;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

#endregion

namespace dravolor.src.common.blockentity.station;

public class BlockEntityStationGatewayCoreRM : BEMSEssenceConsumerRM
{
	/// <summary>
	/// Dialog reference that is only checked, closed and disposed here; while it is non-null, slot
	/// changes and loaded state are pushed into its attributes.
	/// </summary>
	private GuiDialogStationGatewaySystemRM? clientDialog;

	public static string NAME { get; } = "BlockEntityStationGatewayCoreRM";
	/// <summary>
	/// Rift system looked up in Initialize; SpawnRiftAtLocation needs it, so rifts can only be
	/// spawned after Initialize has run.
	/// </summary>
	protected ModSystemRifts RiftSys;
	/// <summary>
	/// Index of the keystone slot. The inventory factory in the constructor uses it to decide which
	/// slot becomes an ItemSlotGatewayKeystone.
	/// </summary>
	public int SlotKeystone = 0;
	/// <summary>
	/// Prefix of the inventory ID. Initialize appends the block position, so two cores never share
	/// an inventory ID.
	/// </summary>
	protected string GatewayCoreInventoryIDTextOnly { get; } = "gatewayinventoryid";

	/// <summary>
	/// Runestone tier from 0 to 3, recomputed each second by RunRunestoneCapUpdate and used as the
	/// divisor multiplier in CalculateEssenceTravelCost.
	/// </summary>
	public int RunestoneTierCaps { get; set; }

	/// <summary>
	/// Holds an ELinkedEssenceProvider name as a string (none, neutral, light or dark);
	/// OnGameTick500 keeps it in step with the linked provider block.
	/// </summary>
	public string? CurrentLinkedEssenceProvider { get; set; }

	/// <summary>
	/// Position of the linked pedestal. Completion, the tooltip and dictionary registration all
	/// read the keystone from the pedestal found here.
	/// </summary>
	public Vec3i? ConnectedGatewayPedestalPos { get; set; }

	/// <summary>
	/// True once the runestone, frame, chiseled base and stair checks all pass at the same time; it
	/// is set back to false as soon as any of them fails.
	/// </summary>
	public bool MultiblockStructureComplete { get; set; }

	/// <summary>
	/// True when the frame is complete and a pedestal is linked; while it is true, the portal
	/// blocks are kept in place.
	/// </summary>
	public bool CompletedGateway { get; set; }

	/// <summary>
	/// Chosen destination. The server clears it once that position is no longer a key in the shared
	/// gateway dictionary.
	/// </summary>
	public Vec3i? CurrentDestinationGatewayPos { get; set; }

	public string? CurrentDestinationGatewayName { get; set; }

	public int EssenceTravelCost { get; set; }

	public string? Id { get; set; }

	public string? Name { get; set; }

	public int PosX { get; set; }

	public int PosY { get; set; }

	public int PosZ { get; set; }

	public bool NeedsRunePosition { get; set; }

	public int RunePosition1 { get; set; }

	public int RunePosition2 { get; set; }

	public int RunePosition3 { get; set; }

	public int RunePosition4 { get; set; }

	public bool Locked { get; set; }

	public override InventoryBase Inventory => inventory;

	public override string InventoryClassName => "StationGatewayCoreContents";

	public virtual string DialogTitle => Lang.Get("Gateway Core");

	/// <summary>
	/// Null when the block has no animatable behavior, which the null-conditional access allows
	/// for.
	/// </summary>
	private BlockEntityAnimationUtil? animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;

	public float EssenceProcessingItemCost { get; set; }

	public float EssenceProviderAvailableEssenceAmount { get; set; }

	public double BlastRadiusDamageBlock { get; set; }

	public double BlastRadiusDamageEntity { get; set; }

	/// <summary>
	/// Set only inside this class; OnInfusionTick stamps lastEntityCollideMs with elapsed world
	/// time on every tick.
	/// </summary>
	public long lastOwnPlayerCollideMs { get; private set; }

	public long lastEntityCollideMs { get; private set; }

	public int BaseEssenceTravelCost { get; set; }

	/// <summary>
	/// Number of blocks of travel that one essence pays for before the runestone tier multiplier is
	/// applied; the constructor sets it to 5.
	/// </summary>
	public int BaseTravelDistancePerEssence { get; set; }

	/// <summary>
	/// Set by Interact and checked by OnGameTickHighlights, which counts TimerForHighlightReset up
	/// once per second while this flag is true.
	/// </summary>
	public bool IsTimerForHighlightResetRunning { get; set; }

	public int TimerForHighlightReset { get; set; }

	public BlockEntityStationGatewayCoreRM()
	{
		// The single slot must exist before the inventory is built, because the InventoryGeneric
		// below is sized by MaxSlots.
		MaxSlots = 1;
		BaseEssenceTravelCost = 1;
		BaseTravelDistancePerEssence = 5;
		IsTimerForHighlightResetRunning = false;
		TimerForHighlightReset = 0;
		// The slot factory gives index SlotKeystone (0) a keystone slot and any other index a
		// plain ItemSlot; with MaxSlots at 1, the only slot is the keystone slot.
		inventory = new InventoryGeneric(MaxSlots, null, null, ((id, self) => id == SlotKeystone ? new ItemSlotGatewayKeystone(self) : new ItemSlot(self)));
		// Event handlers are wired in the constructor, so they fire for changes made after loading
		// as well as for changes made by players.
		inventory.SlotModified += OnSlotModified;
		inventory.OnInventoryClosed += OnInventoryClosed;
		inventory.OnInventoryOpened += OnInvOpened;
	}

	public override void Initialize(ICoreAPI api)
	{
		// base.Initialize must run first, because Api, Pos and Block, which are used below, come
		// from it.
		base.Initialize(api);
		capi = api as ICoreClientAPI;
		inventory.Pos = Pos;
		// The ID has the form gatewayinventoryid-X/Y/Z; for a core at 10,70,-3 it is
		// "gatewayinventoryid-10/70/-3".
		inventory.LateInitialize($"{GatewayCoreInventoryIDTextOnly}-{Pos.X}/{Pos.Y}/{Pos.Z}", api);
		CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
		// Three timers: link tracking every 500 ms, structure and gateway checks every 1000 ms,
		// and on the client only the highlight timeout every 1000 ms.
		RegisterGameTickListener(OnGameTick500, 500);
		RegisterGameTickListener(OnInfusionTick, 1000);
		if (api.World.Side.IsClient())
		{
			RegisterGameTickListener(OnGameTickHighlights, 1000);
		}

		if (api.World.Side.IsClient())
		{
			ParticlesRM = new ParticleSystemRM();
			ParticlesRM.InitEntityParticles();
		}

		// Fixed blast radii. TriggerExplosion passes each value plus one as the injury radius, and
		// nearToClaimedLand sizes its search cube from the block radius.
		BlastRadiusDamageBlock = 5.0;
		BlastRadiusDamageEntity = 6.0;
		RiftSys = api.ModLoader.GetModSystem<ModSystemRifts>();
		// Keeps a power status that is already set; a core without one starts as incomplete.
		if (PowerStatus is null)
		{
			PowerStatus = EOculusCorePowerStatus.incomplete.ToString();
		}

		// The caching accessor has to exist before RunGatewayChecksForCompletion, because portal
		// placement and removal write through BlockAccess.
		BlockAccess = api.World.GetCachingBlockAccessor(false, false);
		// Runs an immediate check so a loaded gateway gets its completion state and portal blocks
		// without waiting for the first one-second tick.
		RunGatewayChecksForCompletion(api.World, Pos);
		if (Block.Attributes != null)
		{
			// Each entry of the block's multiblockStructures attribute becomes a candidate layout
			// in msPossibleList; Interact compares all of them and highlights the closest match.
			foreach (JsonObject ms in Block.Attributes["multiblockStructures"].AsArray())
			{
				MultiblockStructure mstemp = ms.AsObject<MultiblockStructure>(null);
				mstemp.InitForUse(0.0f);
				msPossibleList.Add(mstemp);
			}
		}
	}

	/// <summary>
	/// Players without the magic-unlocked watched attribute see only the keystone name from the
	/// linked pedestal. Unlocked players see connection counts, leyline details while sneaking,
	/// completion status and what is missing.
	/// </summary>
	public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
	{
		// The tooltip is reduced when the attribute is absent and also when it is present but
		// false.
		if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
		{
			dsc.AppendLine("================================");
			if (ConnectedGatewayPedestalPos != null)
			{
				BlockEntityStationGatewayPedestalRM? beStationGatewayPedestal = Api.World.BlockAccessor.GetBlockEntity(ConnectedGatewayPedestalPos.AsBlockPos) as BlockEntityStationGatewayPedestalRM;
				if (beStationGatewayPedestal is not null)
				{
					if (!beStationGatewayPedestal.inventory[beStationGatewayPedestal.SlotKeystone].Empty)
					{
						// The name comes from the keystone stack's attributes and falls back to "[
						// Default name ]" when the stack has no name.
						string? coreName = beStationGatewayPedestal.inventory[beStationGatewayPedestal.SlotKeystone].Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-name_rm", "[ Default name ]");
						dsc.AppendLine(Lang.Get("dravolor:tooltip-block-gatewaypedestal-gatewayinfo"));
						dsc.AppendLine(Lang.Get("dravolor:tooltip-block-gatewaypedestal-corename", coreName));
						dsc.AppendLine("================================");
					}
				}
			}
		}
		else
		{
			// Full view: the base class writes its own lines first, then the lines about the
			// gateway follow.
			base.GetBlockInfo(forPlayer, dsc);
			int connectedSystemNumberDisplayInt = 0;
			if (ConnectedEssenceProviderPos != null)
			{
				connectedSystemNumberDisplayInt++;
			}

			if (ConnectedGatewayPedestalPos != null)
			{
				connectedSystemNumberDisplayInt++;
			}

			// The word for full is added only when both stations are connected. Zero or one
			// connection shows just the number.
			if (connectedSystemNumberDisplayInt == 2)
			{
				dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + ' ' + connectedSystemNumberDisplayInt + ' ' + Lang.Get("dravolor:tooltip-block-essencegenerator-full"));
			}
			else
			{
				dsc.AppendLine(Lang.Get("dravolor:tooltip-block-essencegenerator-connectedmagicstations") + ' ' + connectedSystemNumberDisplayInt);
			}

			// The four branches below cover each combination of provider and pedestal links. Only
			// one applies, and its details appear only while the player sneaks; the separator line
			// is written either way.
			if (ConnectedEssenceProviderPos != null && ConnectedGatewayPedestalPos != null)
			{
				dsc.AppendLine("================================");
				if (forPlayer.Entity.Controls.Sneak)
				{
					if (ConnectedGatewayPedestalPos != null)
					{
						AddLeylineInfoToInfoBox(ConnectedGatewayPedestalPos, dsc);
					}

					if (ConnectedEssenceProviderPos != null)
					{
						AddLeylineInfoToInfoBox(ConnectedEssenceProviderPos, dsc);
					}

					dsc.AppendLine("================================");
				}
			}

			if (ConnectedEssenceProviderPos != null && ConnectedGatewayPedestalPos == null)
			{
				dsc.AppendLine("================================");
				if (forPlayer.Entity.Controls.Sneak)
				{
					dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-nogatewaypedestal"));
					if (ConnectedEssenceProviderPos != null)
					{
						AddLeylineInfoToInfoBox(ConnectedEssenceProviderPos, dsc);
					}

					dsc.AppendLine("================================");
				}
			}

			if (ConnectedEssenceProviderPos == null && ConnectedGatewayPedestalPos != null)
			{
				dsc.AppendLine("================================");
				if (forPlayer.Entity.Controls.Sneak)
				{
					if (ConnectedGatewayPedestalPos != null)
					{
						AddLeylineInfoToInfoBox(ConnectedGatewayPedestalPos, dsc);
					}

					dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-noessencegenerator"));
					dsc.AppendLine("================================");
				}
			}

			if (ConnectedEssenceProviderPos == null && ConnectedGatewayPedestalPos == null)
			{
				dsc.AppendLine("================================");
				if (forPlayer.Entity.Controls.Sneak)
				{
					dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-nogatewaypedestal"));
					dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-noessencegenerator"));
					dsc.AppendLine("================================");
				}
			}

			if (ConnectedGatewayPedestalPos != null)
			{
				BlockEntityStationGatewayPedestalRM? beStationGatewayPedestal = Api.World.BlockAccessor.GetBlockEntity(ConnectedGatewayPedestalPos.AsBlockPos) as BlockEntityStationGatewayPedestalRM;
				if (beStationGatewayPedestal is not null)
				{
					if (!beStationGatewayPedestal.inventory[beStationGatewayPedestal.SlotKeystone].Empty)
					{
						string? coreName = beStationGatewayPedestal.inventory[beStationGatewayPedestal.SlotKeystone].Itemstack.Attributes.GetString("item-attribute-toolkeystonegateway-name_rm", "[ Default name ]");
						dsc.AppendLine(Lang.Get("dravolor:tooltip-block-gatewaypedestal-gatewayinfo"));
						dsc.AppendLine(Lang.Get("dravolor:tooltip-block-gatewaypedestal-corename", coreName));
						dsc.AppendLine("================================");
					}
				}
			}

			// Status goes from most to least complete: full gateway, frame only, or an incomplete
			// frame with a hint that right-clicking shows the missing blocks.
			if (CompletedGateway)
			{
				dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-structurecomplete"));
			}
			else if (MultiblockStructureComplete)
			{
				dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-framecomplete"));
			}
			else
			{
				dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-frameincomplete"));
				if (Api.World.Side.IsClient() && !MultiblockStructureComplete)
				{
					IPlayer p = capi!.World.Player;
					dsc.AppendLine(Lang.Get("dravolor:tooltip-block-gatewaycore-showmissingwrongblocks"));
				}
			}

			// Keystone status can only be judged when the pedestal entity can be loaded; a
			// pedestal link whose entity is gone adds no keystone line.
			if (ConnectedGatewayPedestalPos != null)
			{
				BlockEntityStationGatewayPedestalRM? beStationGatewayPedestal = Api.World.BlockAccessor.GetBlockEntity(ConnectedGatewayPedestalPos.AsBlockPos) as BlockEntityStationGatewayPedestalRM;
				if (beStationGatewayPedestal is not null)
				{
					if (!beStationGatewayPedestal.inventory[beStationGatewayPedestal.SlotKeystone].Empty)
					{
						dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-haskeystone"));
					}
					else
					{
						dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-missingkeystone"));
					}
				}
			}
			else
			{
				dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-missingpedestal"));
			}

			if (ConnectedEssenceProviderPos != null)
			{
				dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-hasessencegenerator"));
			}
			else
			{
				dsc.AppendLine(Lang.Get("dravolor:msg-world-gateway-missingessencegenerator"));
			}

			dsc.AppendLine("================================");
			dsc.AppendLine(Lang.Get("dravolor:tooltip-block-gatewaycore-checkthepedestalformoreinfo"));
			dsc.AppendLine("================================");
		}
	}

	/// <summary>
	/// Adds two lines for a linked station: its localized block name with the distance in metres,
	/// rounded to one decimal, and its position shifted so that the map centre reads as zero on X
	/// and Z.
	/// </summary>
	public void AddLeylineInfoToInfoBox(Vec3i? posIn, StringBuilder dsc)
	{
		if (posIn != null)
		{
			dsc.AppendLine("  <font color=\"#DEB887\">[ " + Lang.Get(Api.World.BlockAccessor.GetBlock(new BlockPos(posIn.X, posIn.Y, posIn.Z)).GetPlacedBlockName(Api.World, new BlockPos(posIn.X, posIn.Y, posIn.Z))) + " ]</font> " + Math.Round(posIn.DistanceTo(Pos.AsVec3i), 1) + "m");
			// With a map size of 1024000 on X and Z, a station at X 512100, Z 511900 is shown as
			// 100 and -100; Y is shown unchanged.
			dsc.AppendLine("    • " + Lang.Get("dravolor:tooltip-block-essencegenerator-position") + ": <font color=\"#99c9f9\">" + (posIn.X - Api.World.BlockAccessor.MapSizeX / 2) + ", " + posIn.Y + ", " + (posIn.Z - Api.World.BlockAccessor.MapSizeZ / 2) + "</font>");
		}
	}

	/// <summary>
	/// Keys must match ToTreeAttributes exactly. Positions are written only when they are non-null,
	/// so a missing key comes back through TreeAttributeUtil.GetVec3i.
	/// </summary>
	public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
	{
		base.FromTreeAttributes(tree, worldForResolving);
		inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
		// AfterBlocksLoaded is skipped while Api is still null, which is the case until Initialize
		// has run.
		if (Api != null)
			inventory.AfterBlocksLoaded(Api.World);
		RunestoneTierCaps = tree.GetInt("blockentity-oculusanchor-runestonetier-caps_rm", 0);
		CurrentLinkedEssenceProvider = tree.GetString("blockentity-thaumicworkbench-currentlinkedessenceprovider_rm");
		ConnectedGatewayPedestalPos = TreeAttributeUtil.GetVec3i(tree, "blockentity-oculuscore-connectedoculuspedestal-blockpos_rm");
		MultiblockStructureComplete = tree.GetBool("blockentity-oculusanchor-multiblockstructurecomplete_rm");
		CompletedGateway = tree.GetBool("blockentity-oculusanchor-multiblockstructurecomplete_rmfull");
		CurrentDestinationGatewayPos = TreeAttributeUtil.GetVec3i(tree, "blockentity-gatewaycore-currentdestinationgateway-blockpos_rm");
		// A missing destination name falls back to "[ Default name ]", the same placeholder
		// OnInfusionTick writes when it clears a destination.
		CurrentDestinationGatewayName = tree.GetString("blockentity-gatewaycore-currentdestinationgateway-name_rm", "[ Default name ]");
		EssenceTravelCost = tree.GetInt("blockentity-gatewaycore-essencetravelcost_rm", 0);
		// These fields are stored under generic test keys, so renaming a key here without changing
		// it in ToTreeAttributes loses the value on reload.
		Id = tree.GetString("testid1");
		Name = tree.GetString("testid2");
		PosX = tree.GetInt("testid3");
		PosY = tree.GetInt("testid4");
		PosZ = tree.GetInt("testid5");
		NeedsRunePosition = tree.GetBool("testid6");
		RunePosition1 = tree.GetInt("testid7");
		RunePosition2 = tree.GetInt("testid8");
		RunePosition3 = tree.GetInt("testid9");
		RunePosition4 = tree.GetInt("testid10");
		Locked = tree.GetBool("testid11");
		// On the client a received update triggers a redraw, and an open dialog, if one exists,
		// gets the new values.
		if (Api != null && Api.Side == EnumAppSide.Client)
		{
			MarkDirty(true);
			if (clientDialog != null)
				SetDialogValues(clientDialog.Attributes);
		}
	}

	/// <summary>
	/// Mirrors FromTreeAttributes. The inventory goes into its own subtree under "inventory", and
	/// nullable positions and the destination name are written only when set.
	/// </summary>
	public override void ToTreeAttributes(ITreeAttribute tree)
	{
		base.ToTreeAttributes(tree);
		ITreeAttribute invtree = new TreeAttribute();
		inventory.ToTreeAttributes(invtree);
		tree["inventory"] = invtree;
		tree.SetInt("blockentity-oculusanchor-runestonetier-caps_rm", RunestoneTierCaps);
		if (ConnectedGatewayPedestalPos != null)
			TreeAttributeUtil.SetVec3i(tree, "blockentity-oculuscore-connectedoculuspedestal-blockpos_rm", ConnectedGatewayPedestalPos);
		if (CurrentDestinationGatewayPos != null)
			TreeAttributeUtil.SetVec3i(tree, "blockentity-gatewaycore-currentdestinationgateway-blockpos_rm", CurrentDestinationGatewayPos);
		if (CurrentDestinationGatewayName != null)
			tree.SetString("blockentity-gatewaycore-currentdestinationgateway-name_rm", CurrentDestinationGatewayName);
		tree.SetBool("blockentity-oculusanchor-multiblockstructurecomplete_rm", MultiblockStructureComplete);
		// The power status is written here alongside the other flags.
		tree.SetString("blockentity-oculusanchor-powerstatus_rm", PowerStatus);
		tree.SetBool("blockentity-oculusanchor-multiblockstructurecomplete_rmfull", CompletedGateway);
		tree.SetInt("blockentity-gatewaycore-essencetravelcost_rm", EssenceTravelCost);
		tree.SetString("testid1", Id);
		tree.SetString("testid2", Name);
		tree.SetInt("testid3", PosX);
		tree.SetInt("testid4", PosY);
		tree.SetInt("testid5", PosZ);
		tree.SetBool("testid6", NeedsRunePosition);
		tree.SetInt("testid7", RunePosition1);
		tree.SetInt("testid8", RunePosition2);
		tree.SetInt("testid9", RunePosition3);
		tree.SetInt("testid10", RunePosition4);
		tree.SetBool("testid11", Locked);
		tree.SetString("blockentity-thaumicworkbench-currentlinkedessenceprovider_rm", CurrentLinkedEssenceProvider);
	}

	private void OnInvOpened(IPlayer player)
	{
	}

	/// <summary>
	/// Closing the inventory disposes the dialog and marks the chunk modified, so the inventory
	/// state is included when the chunk is saved.
	/// </summary>
	private void OnInventoryClosed(IPlayer player)
	{
		invDialog?.Dispose();
		invDialog = null;
		Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
	}

	/// <summary>
	/// After a slot change, the block reference is refreshed, the chunk is marked for saving, and
	/// the client sends a gateway list sync packet.
	/// </summary>
	private void OnSlotModified(int slot)
	{
		Block = Api.World.BlockAccessor.GetBlock(Pos);
		if (Api is ICoreClientAPI && clientDialog != null)
			SetDialogValues(clientDialog.Attributes);
		Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
		if (Api.World.Side.IsClient())
		{
			RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(Api.World);
		}
	}

	public int getInventoryStackLimit()
	{
		return 64;
	}

	/// <summary>
	/// Right-clicking with an ItemToolResonatorRM is ignored at once. Otherwise, on the client, an
	/// incomplete frame toggles its missing-block highlights. The method always returns false.
	/// </summary>
	public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
	{
		if (!byPlayer.Entity.RightHandItemSlot.Empty && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null && byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM)
		{
			return false;
		}

		if (Api.World.Side.IsClient() && !MultiblockStructureComplete)
		{
			// The second click clears the highlights that the first click created through
			// Interact.
			if (CanSeeMissingBlocks)
			{
				msHighlighted?.ClearHighlights(Api.World, byPlayer);
				CanSeeMissingBlocks = false;
			}
			else
			{
				Interact(byPlayer, true);
				CanSeeMissingBlocks = true;
			}
		}

		return false;
	}

	private void SetDialogValues(ITreeAttribute dialogTree)
	{
	}

	/// <summary>
	/// Removal clears the dictionary entry, the dialog and the portal blocks, then plays a
	/// disconnect effect at each linked station. base.OnBlockRemoved runs last so that Api and Pos
	/// are still usable.
	/// </summary>
	public override void OnBlockRemoved()
	{
		DravoLor.RemoveFullGatewayInfoToDictionary(Pos, Api);
		if (clientDialog != null)
		{
			clientDialog.TryClose();
			clientDialog?.Dispose();
			clientDialog = null;
		}

		// Portal blocks have to go with the core; otherwise they would stay in the world with no
		// core checking them.
		RunGatewayPortalBlockPlacementRemove(Api.World, Pos);
		if (ConnectedGatewayPedestalPos != null)
		{
			RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedGatewayPedestalPos.AsBlockPos, 3.0f, EParticleSpellEffects.toolresonatordisconnect.ToString());
		}

		if (ConnectedEssenceProviderPos != null)
		{
			RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedEssenceProviderPos.AsBlockPos, 3.0f, EParticleSpellEffects.toolresonatordisconnect.ToString());
		}

		base.OnBlockRemoved();
	}

	/// <summary>
	/// Breaking also clears the back-links stored on the pedestal and the provider, so they no
	/// longer point at a core that is gone.
	/// </summary>
	public override void OnBlockBroken(IPlayer? byPlayer = null)
	{
		DravoLor.RemoveFullGatewayInfoToDictionary(Pos, Api);
		if (ConnectedGatewayPedestalPos != null)
		{
			BlockEntityStationGatewayPedestalRM? be = Api.World.BlockAccessor.GetBlockEntity(ConnectedGatewayPedestalPos.AsBlockPos) as BlockEntityStationGatewayPedestalRM;
			if (be is not null)
			{
				RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedGatewayPedestalPos.AsBlockPos, 3.0f, EParticleSpellEffects.toolresonatordisconnect.ToString());
				be.ConnectedGatewayCorePos = null;
				be.MarkDirty(true);
			}
		}

		if (ConnectedEssenceProviderPos != null)
		{
			// The provider can be any of four station types. Each cast is tried in turn, and only
			// the one that matches the entity at that position clears its link and redraws.
			BlockEntityStationObeliskRM? be = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationObeliskRM;
			if (be is not null)
			{
				RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedEssenceProviderPos.AsBlockPos, 3.0f, EParticleSpellEffects.toolresonatordisconnect.ToString());
				be.LeylineBlockPosConnectedStation1 = null;
				be.MarkDirty(true);
			}

			BlockEntityStationCelestialPrismRM? be2 = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationCelestialPrismRM;
			if (be2 is not null)
			{
				RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedEssenceProviderPos.AsBlockPos, 3.0f, EParticleSpellEffects.toolresonatordisconnect.ToString());
				be2.LeylineBlockPosConnectedStation1 = null;
				be2.MarkDirty(true);
			}

			BlockEntityStationDevouringVoidRM? be3 = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationDevouringVoidRM;
			if (be3 is not null)
			{
				RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedEssenceProviderPos.AsBlockPos, 3.0f, EParticleSpellEffects.toolresonatordisconnect.ToString());
				be3.LeylineBlockPosConnectedStation1 = null;
				be3.MarkDirty(true);
			}

			BlockEntityStationEssenceNexusRM? be4 = Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
			if (be4 is not null)
			{
				RMHelpers.SendPacketSpellEffectBlockPos(Api.World, ConnectedEssenceProviderPos.AsBlockPos, 3.0f, EParticleSpellEffects.toolresonatordisconnect.ToString());
				be4.LeylineBlockPosConnectedStation1 = null;
				be4.MarkDirty(true);
			}
		}

		base.OnBlockBroken();
	}

	public override void OnBlockUnloaded()
	{
		base.OnBlockUnloaded();
	}

	/// <summary>
	/// Handles only the Close packet: the client closes this inventory for its player and disposes
	/// the inventory dialog. Other packet IDs are ignored.
	/// </summary>
	public override void OnReceivedServerPacket(int packetid, byte[] data)
	{
		if (packetid == (int)EnumBlockEntityPacketId.Close)
		{
			(Api.World as IClientWorldAccessor).Player.InventoryManager.CloseInventory(Inventory);
			invDialog?.TryClose();
			invDialog?.Dispose();
			invDialog = null;
		}
	}

	/// <summary>
	/// Counts incomplete blocks for every candidate layout at this position and picks the layout
	/// with the fewest. If any are missing, it reports the count and highlights them on the client
	/// and returns false. A complete layout returns true only when the player's active hotbar slot
	/// is empty.
	/// </summary>
	public bool Interact(IPlayer byPlayer, bool preferThis)
	{
		// Starts the roughly eleven-second timeout that OnGameTickHighlights uses to clear the
		// highlights.
		IsTimerForHighlightResetRunning = true;
		TimerForHighlightReset = 0;
		int[] incompleteBlockCountArray = new int[msPossibleList.Count];
		int[] incompleteBlockCountExcludeEphemeralArray = new int[msPossibleList.Count];
		int msIndex = 0;
		BlockPos startPos = Pos;
		for (int index = 0; index < msPossibleList.Count; index++)
		{
			int blockIncompleteExtraCount = 0;
			// The callback runs once for each offending block and increments
			// blockIncompleteExtraCount; that count, not the return value, is the number shown in
			// the error message.
			int blockIncomplete = msPossibleList[index].InCompleteBlockCount(Api.World, Pos, (haveBlock, wantLoc) => blockIncompleteExtraCount++);
			incompleteBlockCountExcludeEphemeralArray[index] = blockIncompleteExtraCount;
			incompleteBlockCountArray[index] = blockIncomplete;
		}

		int min = int.MaxValue;

		// The comparison is strict, so on a tie the first layout in the list wins. For counts of
		// 4, 2 and 2, the layout at index 1 is chosen.
		for (int index = 0; index < msPossibleList.Count; index++)
		{
			if (incompleteBlockCountArray[index] < min)
			{
				min = incompleteBlockCountArray[index];
				msIndex = index;
			}
		}

		if (incompleteBlockCountArray[msIndex] > 0)
			msHighlighted = msPossibleList[msIndex];

		if (incompleteBlockCountArray[msIndex] > 0)
		{
			// The error toast appears only when the callback counted blocks; highlighting depends
			// on the returned count alone.
			if (incompleteBlockCountExcludeEphemeralArray[msIndex] > 0)
			{
				capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-gatewaycore-incomplete", incompleteBlockCountExcludeEphemeralArray[msIndex]));
			}

			if (Api.Side == EnumAppSide.Client)
			{
				msHighlighted.HighlightIncompleteParts(Api.World, byPlayer, startPos);
			}

			return false;
		}

		ItemSlot hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
		if (hotbarSlot.Empty)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Rewrites the keys of a layout's block-count dictionary by wildcard replacement. Keys for
	/// which WildCardReplace returns null are left unchanged.
	/// </summary>
	public void ReplaceBlockCodeInMultiblockStructure(ref MultiblockStructure ms, AssetLocation search, AssetLocation replace)
	{
		var changes = new Dictionary<AssetLocation, AssetLocation>();

		// Changes are collected first and applied afterwards, because changing a Dictionary while
		// it is being enumerated throws InvalidOperationException.
		foreach (KeyValuePair<AssetLocation, int> val in ms.BlockNumbers)
		{
			AssetLocation bam = val.Key.WildCardReplace(search, replace);
			if (bam != null)
			{
				changes.Add(val.Key, bam);
			}
		}

		foreach (KeyValuePair<AssetLocation, AssetLocation> change in changes)
		{
			ChangeKeyInDict(ms.BlockNumbers, change.Key, change.Value);
		}
	}

	/// <summary>
	/// Moves a value from oldKey to newKey. It returns false without changes when oldKey is absent,
	/// and the indexer overwrites any value already stored under newKey.
	/// </summary>
	public bool ChangeKeyInDict<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
	{
		if (!dict.Remove(oldKey, out TValue value))
		{
			return false;
		}

		dict[newKey] = value;
		return true;
	}

	/// <summary>
	/// Returning false leaves the block's default mesh to be drawn.
	/// </summary>
	public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
	{
		return false;
	}

	/// <summary>
	/// Once Interact starts the timer, the count rises by one per second; on the eleventh tick it
	/// passes 10, the client clears the highlights, and the timer stops and resets.
	/// </summary>
	private void OnGameTickHighlights(float dt)
	{
		if (IsTimerForHighlightResetRunning)
			TimerForHighlightReset++;
		if (TimerForHighlightReset > 10)
		{
			if (Api.World.Side.IsClient())
			{
				IPlayer p = capi!.World.Player;
				msHighlighted?.ClearHighlights(Api.World, p);
				msHighlighted = null;
			}

			IsTimerForHighlightResetRunning = false;
			TimerForHighlightReset = 0;
		}
	}

	private void OnGameTickMultiblockStructure(float dt)
	{
	}

	/// <summary>
	/// Each second: stamps the time, refreshes the runestone tier and completion state, drops a
	/// destination that no longer exists, and makes sure a completed gateway with a pedestal is
	/// registered in the shared dictionary.
	/// </summary>
	private void OnInfusionTick(float dt)
	{
		lastEntityCollideMs = Api.World.ElapsedMilliseconds;
		if (ConnectedEssenceProviderPos == null)
		{
			// With no provider linked, the nexus type is reset to "none".
			ConnectedNexusType = "none";
		}

		// The tier is updated before the completion check runs.
		RunRunestoneCapUpdate(Api.World, Pos);
		RunGatewayChecksForCompletion(Api.World, Pos);
		// Continues only when the block is the gateway core block type.
		if ((Block as BlockStationGatewayCoreRM)! != null!)
		{
			if (Api.World.Side.IsServer())
			{
				if (CurrentDestinationGatewayPos != null)
				{
					// Destinations are checked against the shared dictionary of completed
					// gateways, so a destination whose gateway was broken or disassembled is
					// cleared here.
					if (!DravoLor.FullGatewayDictionary.ContainsKey(new BlockPos(CurrentDestinationGatewayPos.X, CurrentDestinationGatewayPos.Y, CurrentDestinationGatewayPos.Z)))
					{
						CurrentDestinationGatewayName = "[ Default name ]";
						CurrentDestinationGatewayPos = null;
					}
				}
			}
		}

		if (CompletedGateway)
		{
			if (ConnectedGatewayPedestalPos != null)
			{
				BlockEntityStationGatewayPedestalRM? beStationGatewayPedestal = Api.World.BlockAccessor.GetBlockEntity(ConnectedGatewayPedestalPos.AsBlockPos) as BlockEntityStationGatewayPedestalRM;
				if (beStationGatewayPedestal is not null)
				{
					// Registration needs the pedestal inventory to hold something, and containsKey
					// prevents registering the same gateway twice.
					if (beStationGatewayPedestal.inventory is not null && !beStationGatewayPedestal.inventory.Empty)
					{
						if (!DravoLor.FullGatewayDictionary.ContainsKey(Pos))
						{
							DravoLor.SyncFullGatewayInfoToDictionary(Pos, beStationGatewayPedestal.inventory, Api);
						}
					}
				}
			}
			else
			{
				if (DravoLor.FullGatewayDictionary.ContainsKey(Pos))
				{
					DravoLor.RemoveFullGatewayInfoToDictionary(Pos, Api);
				}
			}
		}
	}

	/// <summary>
	/// Every 500 ms: sets CurrentLinkedEssenceProvider from the type of the linked provider block.
	/// An obelisk gives neutral, a celestial prism light and a devouring void dark; a nexus takes
	/// the kind from the lacrima item in its input slot.
	/// </summary>
	private void OnGameTick500(float dt)
	{
		if (ConnectedEssenceProviderPos != null)
		{
			// The four type checks run one after another without else, but a block matches only
			// one type, so at most one branch applies.
			if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z)) is BlockStationObeliskRM)
			{
				if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()))
				{
					CurrentLinkedEssenceProvider = ELinkedEssenceProvider.neutral.ToString();
				}
			}

			if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z)) is BlockStationCelestialPrismRM)
			{
				if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
				{
					CurrentLinkedEssenceProvider = ELinkedEssenceProvider.light.ToString();
				}
			}

			if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z)) is BlockStationDevouringVoidRM)
			{
				if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()))
				{
					CurrentLinkedEssenceProvider = ELinkedEssenceProvider.dark.ToString();
				}
			}

			if (Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z)) is BlockStationEssenceNexusRM)
			{
				BlockEntityStationEssenceNexusRM? beEssenceNexus =
					Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
				if (beEssenceNexus is not null)
				{
					ItemSlot slotEssenceNexusInputLacrima = beEssenceNexus.inventory[beEssenceNexus.SlotEssenceLacrimaInput];
					if (!slotEssenceNexusInputLacrima.Empty)
					{
						ItemStack inputLacrimaItemStack = slotEssenceNexusInputLacrima.Itemstack;
						CollectibleObject nexusLacrimaLootCollectibleObject = inputLacrimaItemStack.Collectible;
						AssetLocation nexusLacrimaLootAssetLocation = nexusLacrimaLootCollectibleObject.Code;
						string collectibleObjectAssetLocationNamePath = nexusLacrimaLootAssetLocation.Path;


						// A path is matched by substring in the order neutral, light, dark, so
						// when a path contains more than one of these words the last match wins.
						if (collectibleObjectAssetLocationNamePath.Contains(ELinkedEssenceProvider.neutral.ToString()))
						{
							if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()))
							{
								CurrentLinkedEssenceProvider = ELinkedEssenceProvider.neutral.ToString();
							}
						}

						if (collectibleObjectAssetLocationNamePath.Contains(ELinkedEssenceProvider.light.ToString()))
						{
							if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
							{
								CurrentLinkedEssenceProvider = ELinkedEssenceProvider.light.ToString();
							}
						}

						if (collectibleObjectAssetLocationNamePath.Contains(ELinkedEssenceProvider.dark.ToString()))
						{
							if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()))
							{
								CurrentLinkedEssenceProvider = ELinkedEssenceProvider.dark.ToString();
							}
						}
					}
					else
					{
						if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
						{
							CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
						}

						if (EssenceProviderAvailableEssenceAmount > 0f)
						{
							EssenceProviderAvailableEssenceAmount = 0f;
						}
					}

					// The nexus's stored essence is copied whenever the nexus entity exists,
					// whether or not its input slot holds a lacrima.
					EssenceProviderAvailableEssenceAmount = beEssenceNexus.StoredEssenceCurrent;
				}
				else
				{
					if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
					{
						CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
					}

					if (EssenceProviderAvailableEssenceAmount > 0f)
					{
						EssenceProviderAvailableEssenceAmount = 0f;
					}
				}
			}
		}
		else
		{
			// Runs only when the link changes to no provider: the kind is set to none, the cached
			// essence is zeroed, and the inventory is dropped one block above the core. Later
			// ticks skip it because the value already reads none.
			if (!CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.none.ToString()))
			{
				CurrentLinkedEssenceProvider = ELinkedEssenceProvider.none.ToString();
				if (EssenceProviderAvailableEssenceAmount > 0f)
				{
					EssenceProviderAvailableEssenceAmount = 0f;
				}

				inventory.DropAll(new Vec3d(Pos.X, Pos.Y + 1, Pos.Z));
			}
		}
	}

	/// <summary>
	/// Sets RunestoneTierCaps from the four runestone corners. All four must be BlockRunestoneRM,
	/// and the tier is the highest of mastercraft (3), advanced (2) or basic (1) that every one of
	/// their code paths contains; mixed grades or a missing stone give 0.
	/// </summary>
	protected void RunRunestoneCapUpdate(IWorldAccessor world, BlockPos pos)
	{
		/// get surrounding blocks //////////////////////////////////////////////////////////////////////////////////////////
		/// get diamond positions ///////////////////////////////////////////////////////////////////////////////////////////
		BlockPos aPos = pos.AddCopy(-2, 0, -1);
		BlockPos bPos = pos.AddCopy(-2, 0, 1);
		BlockPos cPos = pos.AddCopy(2, 0, -1);
		BlockPos dPos = pos.AddCopy(2, 0, 1);

		// Corner offsets follow the last part of the block code. North and south place the corners
		// on the X axis, east and west on the Z axis, and any other ending keeps the default
		// offsets.
		if (Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south"))
		{
			aPos = pos.AddCopy(-2, -1, 0);
			bPos = pos.AddCopy(-2, -3, 0);
			cPos = pos.AddCopy(2, -1, 0);
			dPos = pos.AddCopy(2, -3, 0);
		}

		if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
		{
			aPos = pos.AddCopy(0, -1, -2);
			bPos = pos.AddCopy(0, -3, -2);
			cPos = pos.AddCopy(0, -1, 2);
			dPos = pos.AddCopy(0, -3, 2);
		}

		if (world.BlockAccessor.GetBlock(new BlockPos(aPos.X, aPos.Y, aPos.Z)) is BlockRunestoneRM &&
		    world.BlockAccessor.GetBlock(new BlockPos(bPos.X, bPos.Y, bPos.Z)) is BlockRunestoneRM &&
		    world.BlockAccessor.GetBlock(new BlockPos(cPos.X, cPos.Y, cPos.Z)) is BlockRunestoneRM &&
		    world.BlockAccessor.GetBlock(new BlockPos(dPos.X, dPos.Y, dPos.Z)) is BlockRunestoneRM)
		{
			if (world.BlockAccessor.GetBlock(new BlockPos(aPos.X, aPos.Y, aPos.Z)).Code.Path.Contains("mastercraft") &&
			    world.BlockAccessor.GetBlock(new BlockPos(bPos.X, bPos.Y, bPos.Z)).Code.Path.Contains("mastercraft") &&
			    world.BlockAccessor.GetBlock(new BlockPos(cPos.X, cPos.Y, cPos.Z)).Code.Path.Contains("mastercraft") &&
			    world.BlockAccessor.GetBlock(new BlockPos(dPos.X, dPos.Y, dPos.Z)).Code.Path.Contains("mastercraft"))
			{
				RunestoneTierCaps = 3;
			}
			else if (
				world.BlockAccessor.GetBlock(new BlockPos(aPos.X, aPos.Y, aPos.Z)).Code.Path.Contains("advanced") &&
				world.BlockAccessor.GetBlock(new BlockPos(bPos.X, bPos.Y, bPos.Z)).Code.Path.Contains("advanced") &&
				world.BlockAccessor.GetBlock(new BlockPos(cPos.X, cPos.Y, cPos.Z)).Code.Path.Contains("advanced") &&
				world.BlockAccessor.GetBlock(new BlockPos(dPos.X, dPos.Y, dPos.Z)).Code.Path.Contains("advanced"))
			{
				RunestoneTierCaps = 2;
			}
			else if (world.BlockAccessor.GetBlock(new BlockPos(aPos.X, aPos.Y, aPos.Z)).Code.Path.Contains("basic") && world.BlockAccessor.GetBlock(new BlockPos(bPos.X, bPos.Y, bPos.Z)).Code.Path.Contains("basic") &&
			         world.BlockAccessor.GetBlock(new BlockPos(cPos.X, cPos.Y, cPos.Z)).Code.Path.Contains("basic") && world.BlockAccessor.GetBlock(new BlockPos(dPos.X, dPos.Y, dPos.Z)).Code.Path.Contains("basic"))
			{
				RunestoneTierCaps = 1;
			}
			else
			{
				RunestoneTierCaps = 0;
			}
		}
		else
		{
			RunestoneTierCaps = 0;
		}
	}

	/// <summary>
	/// Server only. It tests four parts of the frame (runestone corners of one shared grade, six
	/// frame blocks, a chiseled base, and four facing-matched stairs), updates
	/// MultiblockStructureComplete and CompletedGateway, and then places or removes the portal
	/// blocks to match.
	/// </summary>
	protected void RunGatewayChecksForCompletion(IWorldAccessor world, BlockPos pos)
	{
		if (world.Api.Side == EnumAppSide.Server)
		{
			if (pos != null)
			{
				bool isMagicRunestoneStructure = false;
				bool isMagicFrameStructure = false;
				bool isChiseledBlockStructure = false;
				// isStairsStructure can only become true inside the two facing branches below, so
				// a core whose code ends in neither a north/south nor an east/west part never
				// completes.
				bool isStairsStructure = false;
				/// get surrounding blocks //////////////////////////////////////////////////////////////////////////////////////////
				/// get diamond positions ///////////////////////////////////////////////////////////////////////////////////////////
				BlockPos aPos = pos.AddCopy(-2, 0, -1);
				BlockPos bPos = pos.AddCopy(-2, 0, 1);
				BlockPos cPos = pos.AddCopy(2, 0, -1);
				BlockPos dPos = pos.AddCopy(2, 0, 1);
				/// get cross positions ///////////////////////////////////////////////////////////////////////////////////////////
				BlockPos ePos = pos.AddCopy(-1, -4, 0);
				BlockPos fPos = pos.AddCopy(0, -4, 0);
				BlockPos gPos = pos.AddCopy(1, -4, 0);
				BlockPos hPos = pos.AddCopy(2, -3, 0);
				BlockPos iPos = pos.AddCopy(2, -2, 0);
				BlockPos jPos = pos.AddCopy(2, -1, 0);
				BlockPos kPos = pos.AddCopy(1, -1, 0);
				BlockPos lPos = pos.AddCopy(-1, -1, 0);
				BlockPos mPos = pos.AddCopy(1, -3, 0);
				BlockPos nPos = pos.AddCopy(-1, -3, 0);
				BlockPos oPos = pos.AddCopy(0, -4, 0);
				if (Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south"))
				{
					aPos = pos.AddCopy(-2, -1, 0);
					bPos = pos.AddCopy(-2, -3, 0);
					cPos = pos.AddCopy(2, -1, 0);
					dPos = pos.AddCopy(2, -3, 0);
					oPos = pos.AddCopy(0, -4, 0);
					/// cross positions ///////////////////////////////////////////////////////////////////////////////////////////
					ePos = pos.AddCopy(-1, 0, 0);
					fPos = pos.AddCopy(1, 0, 0);
					gPos = pos.AddCopy(2, -2, 0);
					hPos = pos.AddCopy(-2, -2, 0);
					iPos = pos.AddCopy(1, -4, 0);
					jPos = pos.AddCopy(-1, -4, 0);
					kPos = pos.AddCopy(1, -1, 0);
					lPos = pos.AddCopy(-1, -1, 0);
					mPos = pos.AddCopy(1, -3, 0);
					nPos = pos.AddCopy(-1, -3, 0);
					// The stairs must be dravolor stairs whose codes match the expected
					// up/down and facing parts at each of the four inner corners. Any other stair,
					// or one from another domain, fails the frame.
					if (
						world.BlockAccessor.GetBlock(new BlockPos(kPos.X, kPos.Y, kPos.Z)).Code.Path.Contains("stairs-") &&
						world.BlockAccessor.GetBlock(new BlockPos(kPos.X, kPos.Y, kPos.Z)).Code.Path.Contains("-down-east-") &&
						world.BlockAccessor.GetBlock(new BlockPos(kPos.X, kPos.Y, kPos.Z)).Code.Domain.Equals("dravolor") &&
						world.BlockAccessor.GetBlock(new BlockPos(lPos.X, lPos.Y, lPos.Z)).Code.Path.Contains("stairs-") &&
						world.BlockAccessor.GetBlock(new BlockPos(lPos.X, lPos.Y, lPos.Z)).Code.Path.Contains("-down-west-") &&
						world.BlockAccessor.GetBlock(new BlockPos(lPos.X, lPos.Y, lPos.Z)).Code.Domain.Equals("dravolor") &&
						world.BlockAccessor.GetBlock(new BlockPos(mPos.X, mPos.Y, mPos.Z)).Code.Path.Contains("stairs-") &&
						world.BlockAccessor.GetBlock(new BlockPos(mPos.X, mPos.Y, mPos.Z)).Code.Path.Contains("-up-east-") &&
						world.BlockAccessor.GetBlock(new BlockPos(mPos.X, mPos.Y, mPos.Z)).Code.Domain.Equals("dravolor") &&
						(world.BlockAccessor.GetBlock(new BlockPos(nPos.X, nPos.Y, nPos.Z)).Code.Path.Contains("stairs-") &&
						 world.BlockAccessor.GetBlock(new BlockPos(nPos.X, nPos.Y, nPos.Z)).Code.Path.Contains("-up-west-") &&
						 world.BlockAccessor.GetBlock(new BlockPos(nPos.X, nPos.Y, nPos.Z)).Code.Domain.Equals("dravolor")))
					{
						isStairsStructure = true;
					}
				}

				if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
				{
					aPos = pos.AddCopy(0, -1, -2);
					bPos = pos.AddCopy(0, -3, -2);
					cPos = pos.AddCopy(0, -1, 2);
					dPos = pos.AddCopy(0, -3, 2);
					oPos = pos.AddCopy(0, -4, 0);
					/// cross positions ///////////////////////////////////////////////////////////////////////////////////////////
					ePos = pos.AddCopy(0, 0, -1);
					fPos = pos.AddCopy(0, 0, 1);
					gPos = pos.AddCopy(0, -2, 2);
					hPos = pos.AddCopy(0, -2, -2);
					iPos = pos.AddCopy(0, -4, 1);
					jPos = pos.AddCopy(0, -4, -1);
					kPos = pos.AddCopy(0, -1, 1);
					lPos = pos.AddCopy(0, -1, -1);
					mPos = pos.AddCopy(0, -3, 1);
					nPos = pos.AddCopy(0, -3, -1);
					if (
						world.BlockAccessor.GetBlock(new BlockPos(kPos.X, kPos.Y, kPos.Z)).Code.Path.Contains("stairs-") &&
						world.BlockAccessor.GetBlock(new BlockPos(kPos.X, kPos.Y, kPos.Z)).Code.Path.Contains("-down-south-") &&
						world.BlockAccessor.GetBlock(new BlockPos(kPos.X, kPos.Y, kPos.Z)).Code.Domain.Equals("dravolor") &&
						world.BlockAccessor.GetBlock(new BlockPos(lPos.X, lPos.Y, lPos.Z)).Code.Path.Contains("stairs-") &&
						world.BlockAccessor.GetBlock(new BlockPos(lPos.X, lPos.Y, lPos.Z)).Code.Path.Contains("-down-north-") &&
						world.BlockAccessor.GetBlock(new BlockPos(lPos.X, lPos.Y, lPos.Z)).Code.Domain.Equals("dravolor") &&
						world.BlockAccessor.GetBlock(new BlockPos(mPos.X, mPos.Y, mPos.Z)).Code.Path.Contains("stairs-") &&
						world.BlockAccessor.GetBlock(new BlockPos(mPos.X, mPos.Y, mPos.Z)).Code.Path.Contains("-up-south-") &&
						world.BlockAccessor.GetBlock(new BlockPos(mPos.X, mPos.Y, mPos.Z)).Code.Domain.Equals("dravolor") &&
						(world.BlockAccessor.GetBlock(new BlockPos(nPos.X, nPos.Y, nPos.Z)).Code.Path.Contains("stairs-") &&
						 world.BlockAccessor.GetBlock(new BlockPos(nPos.X, nPos.Y, nPos.Z)).Code.Path.Contains("-up-north-") &&
						 world.BlockAccessor.GetBlock(new BlockPos(nPos.X, nPos.Y, nPos.Z)).Code.Domain.Equals("dravolor")))
					{
						isStairsStructure = true;
					}
				}

				if (world.BlockAccessor.GetBlock(new BlockPos(aPos.X, aPos.Y, aPos.Z)) is BlockRunestoneRM &&
				    world.BlockAccessor.GetBlock(new BlockPos(bPos.X, bPos.Y, bPos.Z)) is BlockRunestoneRM &&
				    world.BlockAccessor.GetBlock(new BlockPos(cPos.X, cPos.Y, cPos.Z)) is BlockRunestoneRM &&
				    world.BlockAccessor.GetBlock(new BlockPos(dPos.X, dPos.Y, dPos.Z)) is BlockRunestoneRM)
				{
					if (world.BlockAccessor.GetBlock(new BlockPos(aPos.X, aPos.Y, aPos.Z)).Code.Path.Contains("mastercraft") &&
					    world.BlockAccessor.GetBlock(new BlockPos(bPos.X, bPos.Y, bPos.Z)).Code.Path.Contains("mastercraft") &&
					    world.BlockAccessor.GetBlock(new BlockPos(cPos.X, cPos.Y, cPos.Z)).Code.Path.Contains("mastercraft") && world.BlockAccessor.GetBlock(new BlockPos(dPos.X, dPos.Y, dPos.Z)).Code.Path.Contains("mastercraft"))
					{
						isMagicRunestoneStructure = true;
					}
					else if (world.BlockAccessor.GetBlock(new BlockPos(aPos.X, aPos.Y, aPos.Z)).Code.Path.Contains("advanced") &&
					         world.BlockAccessor.GetBlock(new BlockPos(bPos.X, bPos.Y, bPos.Z)).Code.Path.Contains("advanced") &&
					         world.BlockAccessor.GetBlock(new BlockPos(cPos.X, cPos.Y, cPos.Z)).Code.Path.Contains("advanced") &&
					         world.BlockAccessor.GetBlock(new BlockPos(dPos.X, dPos.Y, dPos.Z)).Code.Path.Contains("advanced"))
					{
						isMagicRunestoneStructure = true;
					}
					else if (world.BlockAccessor.GetBlock(new BlockPos(aPos.X, aPos.Y, aPos.Z)).Code.Path.Contains("basic") &&
					         world.BlockAccessor.GetBlock(new BlockPos(bPos.X, bPos.Y, bPos.Z)).Code.Path.Contains("basic") &&
					         world.BlockAccessor.GetBlock(new BlockPos(cPos.X, cPos.Y, cPos.Z)).Code.Path.Contains("basic") && world.BlockAccessor.GetBlock(new BlockPos(dPos.X, dPos.Y, dPos.Z)).Code.Path.Contains("basic"))
					{
						isMagicRunestoneStructure = true;
					}
					else
					{
						isMagicRunestoneStructure = false;
					}
				}
				else
				{
					isMagicRunestoneStructure = false;
				}

				if (
					world.BlockAccessor.GetBlock(new BlockPos(ePos.X, ePos.Y, ePos.Z)) is BlockMultiblockMagicFrameRM &&
					world.BlockAccessor.GetBlock(new BlockPos(fPos.X, fPos.Y, fPos.Z)) is BlockMultiblockMagicFrameRM &&
					world.BlockAccessor.GetBlock(new BlockPos(gPos.X, gPos.Y, gPos.Z)) is BlockMultiblockMagicFrameRM &&
					world.BlockAccessor.GetBlock(new BlockPos(hPos.X, hPos.Y, hPos.Z)) is BlockMultiblockMagicFrameRM &&
					world.BlockAccessor.GetBlock(new BlockPos(iPos.X, iPos.Y, iPos.Z)) is BlockMultiblockMagicFrameRM &&
					world.BlockAccessor.GetBlock(new BlockPos(jPos.X, jPos.Y, jPos.Z)) is BlockMultiblockMagicFrameRM)
				{
					isMagicFrameStructure = true;
				}

				if (world.BlockAccessor.GetBlock(new BlockPos(oPos.X, oPos.Y, oPos.Z)) is BlockMultiblockMagicFrameRM && world.BlockAccessor.GetBlock(new BlockPos(oPos.X, oPos.Y, oPos.Z)).Code.Path.Contains("-chiseled"))
				{
					isChiseledBlockStructure = true;
				}

				// The completion flag changes only on a transition, so MarkDirty and the
				// dictionary removal run once per change instead of every tick.
				if (!MultiblockStructureComplete)
				{
					if (isMagicRunestoneStructure && isMagicFrameStructure && isChiseledBlockStructure && isStairsStructure)
					{
						MultiblockStructureComplete = true;
						MarkDirty(true);
					}
				}
				else
				{
					if (!(isMagicRunestoneStructure && isMagicFrameStructure && isChiseledBlockStructure && isStairsStructure))
					{
						MultiblockStructureComplete = false;
						DravoLor.RemoveFullGatewayInfoToDictionary(Pos, Api);
						MarkDirty(true);
					}
				}

				// A full gateway needs the finished frame and a loaded pedestal entity. It then
				// powers off, places the portal, registers with the pedestal's inventory and
				// redraws; losing either the frame or the pedestal link reverts all of this.
				if (!CompletedGateway)
				{
					if (MultiblockStructureComplete && ConnectedGatewayPedestalPos != null)
					{
						BlockEntityStationGatewayPedestalRM? beStationGatewayPedestal = Api.World.BlockAccessor.GetBlockEntity(ConnectedGatewayPedestalPos.AsBlockPos) as BlockEntityStationGatewayPedestalRM;
						if (beStationGatewayPedestal is not null)
						{
							PowerStatus = EOculusCorePowerStatus.off.ToString();

							CompletedGateway = true;
							RunGatewayPortalBlockPlacement(world, pos, PowerStatus);
							DravoLor.SyncFullGatewayInfoToDictionary(Pos, beStationGatewayPedestal.inventory, Api);

							MarkDirty(true);
						}
					}
				}
				else
				{
					if (!MultiblockStructureComplete || ConnectedGatewayPedestalPos == null)
					{
						PowerStatus = EOculusCorePowerStatus.incomplete.ToString();
						CompletedGateway = false;

						RunGatewayPortalBlockPlacementRemove(world, pos);
						DravoLor.RemoveFullGatewayInfoToDictionary(Pos, Api);

						MarkDirty(true);
					}
				}

				// Placement or removal runs on every check. Placement rebuilds any portal block
				// that has gone missing and does nothing when all five are already present.
				if (CompletedGateway)
				{
					RunGatewayPortalBlockPlacement(world, pos, PowerStatus);
				}
				else
				{
					RunGatewayPortalBlockPlacementRemove(world, pos);
				}
			}
		}
	}

	/// <summary>
	/// Places the portal below the core: a primary block two below, and secondary blocks one and
	/// three below and one to each side at two below. The side pair lies along X for north/south
	/// and along Z for east/west.
	/// </summary>
	public void RunGatewayPortalBlockPlacement(IWorldAccessor world, BlockPos pos, string powerstatusIn)
	{
		bool magicPortalAlreadyExists = false;
		BlockPos primaryPos = pos.AddCopy(0, -2, 0);
		BlockPos secondaryPos = pos.AddCopy(0, -1, 0);
		BlockPos tertiary1Pos = pos.AddCopy(-1, -2, 0);
		BlockPos tertiary2Pos = pos.AddCopy(1, -2, 0);
		BlockPos quad1Pos = pos.AddCopy(0, -3, 0);
		// The facing part of the core's code is reused in the portal block codes, for example
		// dravolor:gatewayportal-primary-north for a core whose code ends in north.
		string minorblockpath = Block.LastCodePart();
		if (Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south"))
		{
			primaryPos = pos.AddCopy(0, -2, 0);
			secondaryPos = pos.AddCopy(0, -1, 0);
			tertiary1Pos = pos.AddCopy(-1, -2, 0);
			tertiary2Pos = pos.AddCopy(1, -2, 0);
			quad1Pos = pos.AddCopy(0, -3, 0);
		}

		if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
		{
			primaryPos = pos.AddCopy(0, -2, 0);
			secondaryPos = pos.AddCopy(0, -1, 0);
			tertiary1Pos = pos.AddCopy(0, -2, -1);
			tertiary2Pos = pos.AddCopy(0, -2, 1);
			quad1Pos = pos.AddCopy(0, -3, 0);
		}

		// Nothing is written while all five positions already hold blocks whose paths contain
		// "gatewayportal-". A gap at any one of them causes all five to be rewritten.
		if (world.BlockAccessor.GetBlock(new BlockPos(secondaryPos.X, secondaryPos.Y, secondaryPos.Z)).Code.Path.Contains("gatewayportal-") &&
		    world.BlockAccessor.GetBlock(new BlockPos(tertiary1Pos.X, tertiary1Pos.Y, tertiary1Pos.Z)).Code.Path.Contains("gatewayportal-") &&
		    world.BlockAccessor.GetBlock(new BlockPos(tertiary2Pos.X, tertiary2Pos.Y, tertiary2Pos.Z)).Code.Path.Contains("gatewayportal-") &&
		    world.BlockAccessor.GetBlock(new BlockPos(quad1Pos.X, quad1Pos.Y, quad1Pos.Z)).Code.Path.Contains("gatewayportal-") &&
		    world.BlockAccessor.GetBlock(new BlockPos(primaryPos.X, primaryPos.Y, primaryPos.Z)).Code.Path.Contains("gatewayportal-"))
		{
			magicPortalAlreadyExists = true;
		}

		if (!magicPortalAlreadyExists)
		{
			Block magicportalBlockPrimary = Api.World.GetBlock(new AssetLocation($"dravolor:gatewayportal-primary-{minorblockpath}"));
			BlockAccess.SetBlock(magicportalBlockPrimary.Id, new BlockPos(primaryPos.X, primaryPos.Y, primaryPos.Z));
			BlockAccess.MarkBlockDirty(new BlockPos(primaryPos.X, primaryPos.Y, primaryPos.Z));
			Block magicportalBlockSecondary = Api.World.GetBlock(new AssetLocation($"dravolor:gatewayportal-secondary-{minorblockpath}"));
			BlockAccess.SetBlock(magicportalBlockSecondary.Id, new BlockPos(secondaryPos.X, secondaryPos.Y, secondaryPos.Z));
			BlockAccess.MarkBlockDirty(new BlockPos(secondaryPos.X, secondaryPos.Y, secondaryPos.Z));
			BlockAccess.SetBlock(magicportalBlockSecondary.Id, new BlockPos(tertiary1Pos.X, tertiary1Pos.Y, tertiary1Pos.Z));
			BlockAccess.MarkBlockDirty(new BlockPos(tertiary1Pos.X, tertiary1Pos.Y, tertiary1Pos.Z));
			BlockAccess.SetBlock(magicportalBlockSecondary.Id, new BlockPos(tertiary2Pos.X, tertiary2Pos.Y, tertiary2Pos.Z));
			BlockAccess.MarkBlockDirty(new BlockPos(tertiary2Pos.X, tertiary2Pos.Y, tertiary2Pos.Z));
			BlockAccess.SetBlock(magicportalBlockSecondary.Id, new BlockPos(quad1Pos.X, quad1Pos.Y, quad1Pos.Z));
			BlockAccess.MarkBlockDirty(new BlockPos(quad1Pos.X, quad1Pos.Y, quad1Pos.Z));
			MarkDirty(true);
		}
	}

	/// <summary>
	/// Clears every block whose path contains "gatewayportal-" within the box between two corners,
	/// one below and one to one side and three below and one to the other side, which holds all
	/// five portal positions. Block entities at those positions are removed as well.
	/// </summary>
	public void RunGatewayPortalBlockPlacementRemove(IWorldAccessor world, BlockPos pos)
	{
		string minorblockpath = Block.LastCodePart();
		BlockPos centerPos = pos.AddCopy(-1, -1, 0);
		BlockPos cornerPos = pos.AddCopy(1, -3, 0);
		if (Block.LastCodePart().Equals("north") || Block.LastCodePart().Equals("south"))
		{
			centerPos = pos.AddCopy(-1, -1, 0);
			cornerPos = pos.AddCopy(1, -3, 0);
		}

		if (Block.LastCodePart().Equals("east") || Block.LastCodePart().Equals("west"))
		{
			centerPos = pos.AddCopy(0, -1, -1);
			cornerPos = pos.AddCopy(0, -3, 1);
		}

		// Begin resets the caching accessor, so the walk reads current blocks and not values
		// cached from earlier calls.
		BlockAccess.Begin();
		BlockAccess.WalkBlocks(centerPos, cornerPos, (block, x, y, z) =>
		{
			if (block.Code.Path.Contains("gatewayportal-"))
			{
				BlockAccess.SetBlock(0, new BlockPos(x, y, z));
				BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
				BlockAccess.RemoveBlockEntity(new BlockPos(x, y, z));
				BlockAccess.MarkBlockEntityDirty(new BlockPos(x, y, z));
			}
		});
		MarkDirty(true);
	}

	/// <summary>
	/// Registers a rift at the centre of the given block and broadcasts the rift list. Its lifetime
	/// is the current total hours plus a random value from 0 up to 1 plus dieIn, so dieIn 2 gives
	/// between 2 and 3 in-game hours.
	/// </summary>
	public void SpawnRiftAtLocation(BlockPos posIn, float sizeIn, double dieIn)
	{
		Vec3d vec = posIn.ToVec3d().Add(0.5, 0.5, 0.5);
		float size = sizeIn;
		Rift rift = new Rift { RiftId = RiftSys.NextRiftId, Position = vec, Size = size, SpawnedTotalHours = Api.World.Calendar.TotalHours, DieAtTotalHours = Api.World.Calendar.TotalHours + Api.World.Rand.NextDouble() + dieIn };
		RiftSys.riftsById[rift.RiftId] = rift;
		RiftSys.BroadCastRifts();
	}

	/// <summary>
	/// Server only, and skipped entirely near a land claim. Each blast type fires only when its
	/// config flag allows it, with an injury radius one larger than the damage radius: 5 and 6 for
	/// blocks, 6 and 7 for entities.
	/// </summary>
	public void TriggerExplosion(IWorldAccessor worldIn, BlockPos posIn)
	{
		if (worldIn.Api.Side == EnumAppSide.Server)
		{
			if (!nearToClaimedLand(worldIn, posIn))
			{
				if (DravoLor.config.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_BLOCKS)
				{
					(worldIn as IServerWorldAccessor)!.CreateExplosion(posIn, EnumBlastType.OreBlast, BlastRadiusDamageBlock, BlastRadiusDamageBlock + 1.0);
				}

				if (DravoLor.config.CAN_SPELL_FAILURE_EXPLOSION_AFFECT_ENTITIES)
				{
					(worldIn as IServerWorldAccessor)!.CreateExplosion(posIn, EnumBlastType.EntityBlast, BlastRadiusDamageEntity, BlastRadiusDamageEntity + 1.0);
				}
			}
		}
	}

	/// <summary>
	/// Builds a cube extending ceil(BlastRadiusDamageBlock) in every direction, which is 5 for the
	/// default 5.0, so 11 blocks per side. It returns true as soon as any server land claim
	/// intersects the cube.
	/// </summary>
	public bool nearToClaimedLand(IWorldAccessor worldIn, BlockPos posIn)
	{
		int blockRadiusAsInt = (int)Math.Ceiling(BlastRadiusDamageBlock);
		Cuboidi v = new Cuboidi(posIn.AddCopy(-blockRadiusAsInt, -blockRadiusAsInt, -blockRadiusAsInt), posIn.AddCopy(blockRadiusAsInt, blockRadiusAsInt, blockRadiusAsInt));
		// The cast to ICoreServerAPI only succeeds on the server, which is why TriggerExplosion
		// checks the side before calling this method.
		List<LandClaim> landClaims = (worldIn.Api as ICoreServerAPI)!.WorldManager.LandClaims;
		for (int i = 0; i < landClaims.Count; i++)
		{
			if (landClaims[i].Intersects(v))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the essence price for a trip. It stores the pre-modifier cost in EssenceTravelCost
	/// and returns at least 1 after the global modifier. With no provider linked, it stores and
	/// returns 0.
	/// </summary>
	public int CalculateEssenceTravelCost(BlockPos startinglocationIn, BlockPos destinationlocationIn)
	{
		if (ConnectedEssenceProviderPos == null)
		{
			EssenceTravelCost = 0;
			return EssenceTravelCost;
		}

		int providerType = 0;
		float boonBonusMultiplier = 0.25f;
		// The distance is truncated to a whole number of blocks before dividing, so 99.9 counts as
		// 99.
		int DistanceBetweenPointsInt = (int)startinglocationIn.DistanceTo(destinationlocationIn);
		// Sunlight at the core decides boons: 18 or more counts as bright, 15 or less as dim, and
		// 16 or 17 changes nothing.
		bool isMaxLightLevel = Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.TimeOfDaySunLight) >= 18;
		bool isMinLightLevel = Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.TimeOfDaySunLight) <= 15;
		Block inputLacrimaSlotCollectableObject = Api.World.BlockAccessor.GetBlock(new BlockPos(ConnectedEssenceProviderPos.X, ConnectedEssenceProviderPos.Y, ConnectedEssenceProviderPos.Z));
		if (inputLacrimaSlotCollectableObject is not null)
		{
			if (inputLacrimaSlotCollectableObject is BlockStationObeliskRM)
			{
				providerType = 0;
			}

			if (inputLacrimaSlotCollectableObject is BlockStationCelestialPrismRM)
			{
				providerType = 1;
			}

			if (inputLacrimaSlotCollectableObject is BlockStationDevouringVoidRM)
			{
				providerType = 2;
			}

			if (inputLacrimaSlotCollectableObject is BlockStationEssenceNexusRM)
			{
				providerType = 3;
			}
		}

		// Tiers 2 and 3 divide by 5 times the tier, and tiers 0 and 1 by 5 alone. For 100 blocks,
		// tier 3 gives 100/15 = 6, tier 2 gives 10, and tier 1 or 0 gives 20.
		if (RunestoneTierCaps >= 3)
		{
			EssenceTravelCost = DistanceBetweenPointsInt / (BaseTravelDistancePerEssence * RunestoneTierCaps);
		}
		else if (RunestoneTierCaps >= 2)
		{
			EssenceTravelCost = DistanceBetweenPointsInt / (BaseTravelDistancePerEssence * RunestoneTierCaps);
		}
		else
		{
			EssenceTravelCost = DistanceBetweenPointsInt / BaseTravelDistancePerEssence;
		}

		// A light provider is 25% cheaper in bright light and 25% dearer in dim light, truncated
		// to an integer. A cost of 6 becomes 6 - (int)1.5 = 5 when bright and 7 when dim.
		if (providerType == 1)
		{
			// light
			if (isMaxLightLevel)
			{
				EssenceTravelCost -= (int)(EssenceTravelCost * boonBonusMultiplier);
			}

			if (isMinLightLevel)
			{
				EssenceTravelCost += (int)(EssenceTravelCost * boonBonusMultiplier);
			}
		}

		// A dark provider is the reverse of light: dearer in bright light and cheaper in dim
		// light.
		if (providerType == 2)
		{
			// dark
			if (isMaxLightLevel)
			{
				EssenceTravelCost += (int)(EssenceTravelCost * boonBonusMultiplier);
			}

			if (isMinLightLevel)
			{
				EssenceTravelCost -= (int)(EssenceTravelCost * boonBonusMultiplier);
			}
		}

		// For a nexus, the boon follows the nexus's own linked kind. Light and dark behave like
		// the matching station, and any other kind, or a missing nexus entity, leaves the cost
		// unchanged.
		if (providerType == 3)
		{
			BlockEntityStationEssenceNexusRM? beEssenceNexus =
				Api.World.BlockAccessor.GetBlockEntity(ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
			switch (beEssenceNexus is not null)
			{
				case true when beEssenceNexus.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()):
				{
					// light
					switch (isMaxLightLevel)
					{
						case true:
							EssenceTravelCost -= (int)(EssenceTravelCost * boonBonusMultiplier);
							break;
					}

					switch (isMinLightLevel)
					{
						case true:
							EssenceTravelCost += (int)(EssenceTravelCost * boonBonusMultiplier);
							break;
					}

					break;
				}
				case true when beEssenceNexus.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()):
				{
					// dark
					switch (isMaxLightLevel)
					{
						case true:
							EssenceTravelCost += (int)(EssenceTravelCost * boonBonusMultiplier);
							break;
					}

					switch (isMinLightLevel)
					{
						case true:
							EssenceTravelCost -= (int)(EssenceTravelCost * boonBonusMultiplier);
							break;
					}

					break;
				}
			}
		}

		// The global modifier is applied last and truncated. A result of 0 or less becomes 1, so
		// even a very short trip costs one essence.
		int essenceCost = (int)(EssenceTravelCost * DravoLor.config.GATEWAY_ESSENCECOST_GLOBALMODIFIER);
		if (essenceCost <= 0)
			essenceCost = 1;
		return essenceCost;
	}

	/// <summary>
	/// Sends the message packet only when running on the client; on the server nothing is sent.
	/// </summary>
	private void SendPlayerMessage(Entity entityIn, string messageIn)
	{
		if (entityIn.World.Side.IsClient())
			RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
	}
}
