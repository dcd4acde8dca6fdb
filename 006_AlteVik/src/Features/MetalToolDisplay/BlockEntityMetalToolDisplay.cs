/*
 * Holds up to nine tool stacks in one block entity and lets players place them one item at a time
 * into empty slots and take them back out. Each slot is drawn with its own transform, turned to
 * match the block's facing. A stack is accepted only if two checks pass: the rules registry must
 * allow it for that slot, and it must match the metal lock. The lock is the first metal token
 * found in the lowest-index filled slot, and every later stack must share it. After each put or
 * take, the slot and the entity are marked dirty and the meshes are rebuilt so clients redraw. The
 * block info lists enabled tool slots that are still empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlteVik.Shared.Util;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace AlteVik.Features.MetalToolDisplay;

public sealed class BlockEntityMetalToolDisplay : BlockEntityDisplay
{
    /// <summary>
    /// Sets the inventory size and the upper bound of every slot index check, so valid indices run
    /// from 0 to 8.
    /// </summary>
    public const int SlotCount = 9;
    /// <summary>
    /// Each dash-separated token of an item code path is checked against this set, ignoring case;
    /// the first token that matches is taken as the stack's metal.
    /// </summary>
    private static readonly HashSet<string> KnownMetals = new(StringComparer.OrdinalIgnoreCase)
    {
        "copper", "tinbronze", "bismuthbronze", "blackbronze",
        "iron", "meteoriciron", "steel", "gold", "silver",
        "cobalune", "pyrelle", "amethyne",
        "redsunder", "aureline", "blush",
        "cyrenite", "verdyx", "obryx", "mirrane"
    };
    /// <summary>
    /// This order sets the order of the lines in the open-slot list. Each token is looked up among
    /// the registry's slot names, and a token with no matching slot produces no line.
    /// </summary>
    private static readonly (string Label, string Token)[] ToolStatusEntries =
    {
        ("Sword", "sword"),
        ("Axe", "axe"),
        ("Knife", "knife"),
        ("Shovel", "shovel"),
        ("Hammer", "hammer"),
        ("Chisel", "chisel"),
        ("Shuriken", "shuriken"),
        ("Saw", "saw"),
        ("Pickaxe", "pickaxe")
    };

    private InventoryGeneric inventory;
    public override InventoryBase Inventory => this.inventory;
    public override string InventoryClassName => "tooldisplay";
    public override string AttributeTransformCode => "onToolDisplayTransform";

    public BlockEntityMetalToolDisplay()
    {
        // The inventory is created in the constructor so it already exists if tree attributes are
        // read before Initialize.
        this.inventory = new InventoryGeneric(SlotCount, "tooldisplay-0", null);
    }

    public override void Initialize(ICoreAPI api)
    {
        // Runs before base.Initialize so the inventory that the base class reaches through
        // Inventory is already in place.
        this.EnsureInventory();
        base.Initialize(api);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
    {
        this.EnsureInventory();
        base.FromTreeAttributes(tree, worldAccessForResolve);
        // Redraws after loading so that contents received from the server show up.
        this.RedrawAfterReceivingTreeAttributes(worldAccessForResolve);
    }

    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
        // Contents drop only when both the inventory and the Api are set, at the block centre a
        // quarter block up.
        if (this.inventory != null && this.Api != null)
        {
            this.DropContents(this.Pos.ToVec3d().Add(0.5, 0.25, 0.5));
        }

        base.OnBlockBroken(byPlayer);
    }

    public override void DropContents(Vec3d atPos)
    {
        StorageTransferUtil.SpawnAllContents(this.inventory, this.Api, atPos);
    }

    /// <summary>
    /// Moves exactly one item from sourceSlot into the given slot. It returns false with nothing
    /// changed when the Api or inventory is missing, the index is outside 0..8, the source is
    /// empty, the target is occupied, the stack is refused, or the transfer moves nothing.
    /// </summary>
    public bool TryPut(ItemSlot sourceSlot, int slotIndex, IPlayer byPlayer)
    {
        if (this.Api == null || this.inventory == null) return false;
        if (slotIndex < 0 || slotIndex >= SlotCount) return false;
        if (sourceSlot.Empty || sourceSlot.Itemstack == null) return false;
        if (!this.inventory[slotIndex].Empty) return false;
        if (!this.CanAcceptInSlot(sourceSlot.Itemstack, slotIndex)) return false;
        // TryPutInto returns how many items moved; asking for 1 keeps each slot to a single item.
        if (sourceSlot.TryPutInto(this.Api.World, this.inventory[slotIndex], 1) <= 0) return false;

        sourceSlot.MarkDirty();
        this.inventory[slotIndex].MarkDirty();
        // The meshes are rebuilt first, then MarkDirty(true) sends the new contents so clients
        // redraw.
        updateMeshes();
        MarkDirty(true);
        return true;
    }

    /// <summary>
    /// Slots are tried in order from 0 to 8, so the lowest-index empty slot that accepts the item
    /// wins.
    /// </summary>
    public bool TryPutAuto(ItemSlot sourceSlot, IPlayer byPlayer)
    {
        if (sourceSlot.Empty || sourceSlot.Itemstack == null) return false;
        for (int i = 0; i < SlotCount; i++)
        {
            if (this.TryPut(sourceSlot, i, byPlayer))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Takes the whole stack out of the slot. If the player cannot hold it, the stack is spawned as
    /// an item entity 0.7 above the block, so a filled slot is always emptied.
    /// </summary>
    public bool TryTake(IPlayer byPlayer, int slotIndex)
    {
        if (this.Api == null || this.inventory == null) return false;
        if (slotIndex < 0 || slotIndex >= SlotCount) return false;
        if (this.inventory[slotIndex].Empty) return false;

        ItemStack stack = this.inventory[slotIndex].TakeOutWhole();
        bool gave = byPlayer.InventoryManager.TryGiveItemstack(stack, false);
        if (!gave)
        {
            this.Api.World.SpawnItemEntity(stack, this.Pos.ToVec3d().Add(0.5, 0.7, 0.5));
        }

        this.inventory[slotIndex].MarkDirty();
        updateMeshes();
        MarkDirty(true);
        return true;
    }

    /// <summary>
    /// A stack passes only if all of these hold: its code path is non-empty, the index is in range,
    /// the registry allows it for that slot, and the path holds a known metal token. That metal
    /// must also equal the locked metal, unless nothing metal is on display yet. For example, while
    /// a copper piece is shown, a path containing the token "iron" is refused in every slot.
    /// </summary>
    public bool CanAcceptInSlot(ItemStack stack, int slotIndex)
    {
        string path = stack.Collectible?.Code?.Path;
        if (string.IsNullOrEmpty(path)) return false;
        if (slotIndex < 0 || slotIndex >= SlotCount) return false;

        if (!BnbMetalToolDisplayRulesRegistry.IsAllowed(stack, slotIndex))
        {
            return false;
        }

        string metal = extractKnownMetal(path);
        if (string.IsNullOrEmpty(metal))
        {
            return false;
        }

        string lockedMetal = this.GetLockedMetal();
        return string.IsNullOrEmpty(lockedMetal) || string.Equals(lockedMetal, metal, StringComparison.OrdinalIgnoreCase);
    }

    public bool SlotHasItem(int slotIndex)
    {
        if (this.inventory == null) return false;
        if (slotIndex < 0 || slotIndex >= SlotCount) return false;
        return !this.inventory[slotIndex].Empty;
    }

    /// <summary>
    /// Slot names come from the registry; FindSlotIndex compares them with the status tokens,
    /// ignoring case.
    /// </summary>
    public static string GetExpectedToolToken(int slotIndex)
    {
        return BnbMetalToolDisplayRulesRegistry.GetSlotName(slotIndex);
    }

    /// <summary>
    /// Open-slot lines are collected in a separate builder so the header is written only when at
    /// least one enabled slot is empty.
    /// </summary>
    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        base.GetBlockInfo(forPlayer, sb);

        StringBuilder missingToolStatus = new StringBuilder();
        for (int i = 0; i < ToolStatusEntries.Length; i++)
        {
            (string label, string token) = ToolStatusEntries[i];
            AppendOpenToolStatusLine(missingToolStatus, label, token);
        }

        if (missingToolStatus.Length == 0)
        {
            return;
        }

        sb.AppendLine();
        sb.AppendLine("Open tool slots:");
        sb.Append(missingToolStatus);
    }

    /// <summary>
    /// Builds one matrix per slot. It moves to the block centre, turns by the facing around Y, and
    /// offsets by the slot position measured from the centre. It then applies the slot's X, Y and Z
    /// rotations and its uniform scale, and shifts back by half a block in X and Z so the model
    /// turns and scales around its centre.
    /// </summary>
    protected override float[][] genTransformationMatrices()
    {
        float[][] tfMatrices = new float[SlotCount][];
        float yFacingDeg = this.GetToolDisplayFacingYRotationDeg();

        for (int slotIndex = 0; slotIndex < SlotCount; slotIndex++)
        {
            MetalToolDisplaySlotTransform slotTransform = BnbMetalToolDisplayRulesRegistry.GetSlotTransform(slotIndex);
            
            tfMatrices[slotIndex] = new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(yFacingDeg)
                .Translate(slotTransform.X - 0.5f, slotTransform.Y, slotTransform.Z - 0.5f)
                .RotateXDeg(slotTransform.RotX)
                .RotateYDeg(slotTransform.RotY)
                .RotateZDeg(slotTransform.RotZ)
                .Scale(slotTransform.Scale, slotTransform.Scale, slotTransform.Scale)
                .Translate(-0.5f, 0f, -0.5f)
                .Values;
        }

        return tfMatrices;
    }

    /// <summary>
    /// Skips a label when no slot carries its token, when the registry reports that slot as
    /// disabled, or when the slot is filled; otherwise it appends the label in red.
    /// </summary>
    private void AppendOpenToolStatusLine(StringBuilder sb, string label, string token)
    {
        int slotIndex = FindSlotIndex(token);
        if (slotIndex < 0)
        {
            return;
        }

        if (!BnbMetalToolDisplayRulesRegistry.IsSlotEnabled(slotIndex))
        {
            return;
        }

        if (this.SlotHasItem(slotIndex))
        {
            return;
        }

        sb.AppendLine($"<font color=\"#ff5555\">{label}</font>");
    }

    /// <summary>
    /// Returns the first index whose slot name matches the token, or -1 when none does.
    /// </summary>
    private static int FindSlotIndex(string token)
    {
        for (int i = 0; i < SlotCount; i++)
        {
            if (string.Equals(GetExpectedToolToken(i), token, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Scans the slots in index order. Because the lock is read fresh from the current contents,
    /// taking items out can change it, and an emptied display accepts any metal again.
    /// </summary>
    private string GetLockedMetal()
    {
        if (this.inventory == null) return string.Empty;

        for (int i = 0; i < this.inventory.Count; i++)
        {
            string path = this.inventory[i].Itemstack?.Collectible?.Code?.Path;
            if (string.IsNullOrEmpty(path)) continue;
            string metal = extractKnownMetal(path);
            if (!string.IsNullOrEmpty(metal)) return metal;
        }

        return string.Empty;
    }

    /// <summary>
    /// Splits the path on '-', drops empty pieces and returns the first piece found in KnownMetals,
    /// keeping the path's own casing. Only whole tokens match, so a path like "blade-tinbronze-x"
    /// yields "tinbronze", while "copperish" yields an empty string.
    /// </summary>
    private static string extractKnownMetal(string path)
    {
        string[] tokens = path.Split('-', StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < tokens.Length; i++)
        {
            if (KnownMetals.Contains(tokens[i]))
            {
                return tokens[i];
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Hands the inventory field to the helper by reference, together with a factory that uses the
    /// same size and id as the constructor.
    /// </summary>
    private void EnsureInventory()
    {
        InventoryLifecycleHelper.Ensure(
            ref this.inventory,
            () => new InventoryGeneric(SlotCount, "tooldisplay-0", null),
            null);
    }

    /// <summary>
    /// Maps the last variant part of the block code to a Y rotation: north 180, east 90, south 0
    /// and west 270. Any other or missing variant falls back to 0, the same as south.
    /// </summary>
    private float GetToolDisplayFacingYRotationDeg()
    {
        string variant = this.Block?.Code?.EndVariant();
        switch (variant)
        {
            case "north":
                return 180f;
            case "east":
                return 90f;
            case "south":
                return 0f;
            case "west":
                return 270f;
            default:
                return 0f;
        }
    }

}
