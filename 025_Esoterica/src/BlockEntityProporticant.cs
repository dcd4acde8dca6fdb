/*
 * Runs a three-slot machine: slots 0 and 1 are inputs in either order, and slot 2 is the output. A
 * server tick every 100 ms adds elapsed seconds to proporticantTime while CanTransform allows a
 * recipe. When the total reaches maxProporticantTime, TransformLore runs and the timer restarts.
 * Lore plus winter fuel yields one history lore of the same tier, and breakable lore plus edge
 * fuel yields tier×2 gray lore. Any change to an input slot resets progress. A right-click on the
 * server opens the inventory and sends packet 1000, which makes the client build its dialog.
 * Progress reaches the client through tree attributes.
 */
using System;
using System.IO;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Esoterica;

/// <summary>
/// Transforms specific lore combinations into permanent history/gray versions
/// </summary>
public class BlockEntityProporticant : BlockEntityOpenableContainer
{
    internal InventoryGeneric inventory;
    public float proporticantTime = 0f;
    public float maxProporticantTime = 30f; // 30 seconds real time

    private GuiDialogProporticant clientDialog;

    public override string InventoryClassName => "proporticant";

    public override InventoryBase Inventory => inventory;

    public virtual string DialogTitle => "Proporticant";

    public BlockEntityProporticant()
    {
        // Slot 2 is the output. Its 64 limit applies to that slot, while CanTransform checks
        // against the item's own MaxStackSize.
        inventory = new InventoryGeneric(3, null, null);
        // This handler fires on every slot change. It refreshes the client dialog and resets
        // progress whenever an input slot changes.
        inventory.SlotModified += OnSlotModified;

        inventory[2].MaxSlotStackSize = 64;
    }

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        // The inventory id includes Pos, so this has to wait until Initialize, when Pos is known.
        inventory.LateInitialize("proporticant-" + Pos, api);

        // Registered on both sides, but OnGameTick returns at once on the client.
        RegisterGameTickListener(OnGameTick, 100);
    }

    private void OnGameTick(float dt)
    {
        if (Api.Side != EnumAppSide.Server) return;

        if (CanTransform())
        {
            // dt is in seconds. At about 0.1 per tick, roughly 300 ticks reach 30.
            proporticantTime += dt;

            if (proporticantTime >= maxProporticantTime)
            {
                Api.Logger.Debug("Proporticant transformation complete!");
                TransformLore();
                proporticantTime = 0f;
            }

            // Marking dirty each running tick sends the new proporticantTime to clients, which
            // update their dialog in FromTreeAttributes.
            MarkDirty(false);
        }
        else
        {
            // This resets only a nonzero timer, so an idle machine does not mark itself dirty
            // every tick.
            if (proporticantTime > 0)
            {
                proporticantTime = 0f;
                MarkDirty(false);
            }
        }
    }

    private bool CanTransform()
    {
        var stack0 = inventory[0]?.Itemstack;
        var stack1 = inventory[1]?.Itemstack;
        var stack2 = inventory[2]?.Itemstack;

        // Both inputs must be filled, one with lore and one with fuel.
        if (stack0 == null || stack1 == null) return false;

        // The winter recipe is checked first. TransformLore uses the same order, so winter fuel
        // wins whenever it is present.
        bool hasValidLore = IsValidLore(stack0) || IsValidLore(stack1);
        bool hasWinterFuel = IsWinterFuel(stack0) || IsWinterFuel(stack1);

        if (hasValidLore && hasWinterFuel)
        {
            // Adding one history item can only exceed the limit if the output is already full, so
            // a fullness check is enough here. If the output holds a different item,
            // TransformToHistory returns without consuming anything, and the timer restarts.
            if (stack2 != null && stack2.StackSize >= stack2.Collectible.MaxStackSize)
            {
                return false;
            }
            return true;
        }

        bool hasEdgeFuel = IsEdgeFuel(stack0) || IsEdgeFuel(stack1);

        if ((IsBreakableLore(stack0) || IsBreakableLore(stack1)) && hasEdgeFuel)
        {
            // For example, lore3-heart gives tier 3, so grayCount is 6. An output of 60 with a
            // limit of 64 fails because 60+6 > 64.
            var loreStack = IsBreakableLore(stack0) ? stack0 : stack1;
            int grayCount = GetGrayCountFromLore(loreStack);

            if (stack2 != null)
            {
                // This recipe can only stack onto existing gray lore.
                if (!IsGrayLore(stack2))
                {
                    return false;
                }


                if (stack2.StackSize + grayCount > stack2.Collectible.MaxStackSize)
                {
                    return false;
                }
            }

            return true;
        }

        return false;
    }

    private bool IsWinterFuel(ItemStack stack)
    {
        if (stack?.Item == null || stack.Item.Code == null) return false;

        return stack.Item.Code.Equals(new AssetLocation("esoterica:subsaesoterica-winter"));
    }

    private bool IsEdgeFuel(ItemStack stack)
    {
        if (stack?.Item == null || stack.Item.Code == null) return false;

        return stack.Item.Code.Equals(new AssetLocation("esoterica:subsaesoterica-edge"));
    }


    private void TransformLore()
    {
        var stack0 = inventory[0].Itemstack;
        var stack1 = inventory[1].Itemstack;

        bool hasWinterFuel = IsWinterFuel(stack0) || IsWinterFuel(stack1);
        bool hasEdgeFuel = IsEdgeFuel(stack0) || IsEdgeFuel(stack1);

        if (hasWinterFuel)
        {
            // Create history lore with same tier as original
            TransformToHistory(stack0, stack1);
        }
        else if (hasEdgeFuel)
        {
            // Create gray lore
            TransformToGray(stack0, stack1);
        }
    }

    private void TransformToHistory(ItemStack slot1, ItemStack slot2)
    {
        // One input is lore and the other is fuel, so whichever slot is not valid lore holds the
        // fuel.
        var loreStack = IsValidLore(slot1) ? slot1 : slot2;

        string loreType = GetLoreType(loreStack);
        int tier = GetLoreTier(loreStack);

        if (string.IsNullOrEmpty(loreType))
        {
            Api.Logger.Warning("Proporticant: Could not determine lore type");
            return;
        }

        // A tier of 0 means the path matched none of the lore prefixes in GetLoreTier.
        if (tier == 0)
        {
            Api.Logger.Warning("Proporticant: Could not determine lore tier");
            return;
        }

        var historyLore = CreateHistoryLore(loreType, tier);
        if (historyLore == null) return;

        // Stack or set in output slot
        if (inventory[2].Itemstack == null)
        {
            inventory[2].Itemstack = historyLore;
        }
        else if (inventory[2].Itemstack.Collectible.Equals(historyLore.Collectible))
        {
            // CanTransform already ensured the stack is below its maximum, so adding this single
            // item stays within it.
            inventory[2].Itemstack.StackSize += historyLore.StackSize;
        }
        else
        {
            return;
        }

        // Consume items
        inventory[0].TakeOut(1);
        inventory[1].TakeOut(1);

        inventory[0].MarkDirty();
        inventory[1].MarkDirty();
        inventory[2].MarkDirty();

        // Completion sound and particles
        Api.World.PlaySoundAt(new AssetLocation("esoterica:sounds/gong2"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 16);
        SpawnCompletionParticles();

        Api.Logger.Debug($"Proporticant: Created history lore {inventory[2].Itemstack?.Item?.Code ?? (AssetLocation)"null"}");
    }

    private void TransformToGray(ItemStack slot1, ItemStack slot2)
    {
        var loreStack = IsBreakableLore(slot1) ? slot1 : slot2;
        int grayCount = GetGrayCountFromLore(loreStack);

        var grayLore = CreateGrayLore(grayCount);
        if (grayLore == null) return;

        if (inventory[2].Itemstack == null)
        {
            inventory[2].Itemstack = grayLore;
        }
        else if (IsGrayLore(inventory[2].Itemstack))
        {
            // This adds grayCount directly. CanTransform already confirmed the sum fits
            // MaxStackSize.
            inventory[2].Itemstack.StackSize += grayCount;
        }
        else
        {
            return;
        }

        inventory[0].TakeOut(1);
        inventory[1].TakeOut(1);

        inventory[0].MarkDirty();
        inventory[1].MarkDirty();
        inventory[2].MarkDirty();

        Api.World.PlaySoundAt(new AssetLocation("esoterica:sounds/gong2"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 16);
        SpawnCompletionParticles();

        Api.Logger.Debug($"Proporticant: Created {grayCount} lore-gray items");
    }

    private void SpawnCompletionParticles()
    {
        // Particles are spawned only from the server side, which matches where the transformation
        // runs.
        if (Api.Side != EnumAppSide.Server) return;

        // ✨ First cloud - top area golden particles
        Api.World.SpawnParticles(new SimpleParticleProperties
        {
            MinPos = new Vec3d(Pos.X + 0.2, Pos.Y + 0.8, Pos.Z + 0.2),
            AddPos = new Vec3d(0.6, 0.4, 0.6),
            MinVelocity = new Vec3f(-0.2f, 0.2f, -0.2f),
            AddVelocity = new Vec3f(0.4f, 0.4f, 0.4f),
            MinSize = 0.15f,
            MaxSize = 0.4f,
            GravityEffect = -0.15f,
            LifeLength = 2.5f,
            MinQuantity = 15,
            AddQuantity = 10,
            ShouldDieInLiquid = false,
            WithTerrainCollision = false,
            ParticleModel = EnumParticleModel.Quad,
            Color = ColorUtil.ToRgba(255, 255, 20, 200),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f)
        });

        // Second cloud - larger, orange/gold particles
        Api.World.SpawnParticles(new SimpleParticleProperties
        {
            MinPos = new Vec3d(Pos.X + 0.3, Pos.Y + 0.7, Pos.Z + 0.3),
            AddPos = new Vec3d(0.4, 0.5, 0.4),
            MinVelocity = new Vec3f(-0.15f, 0.15f, -0.15f),
            AddVelocity = new Vec3f(0.3f, 0.35f, 0.3f),
            MinSize = 0.2f,
            MaxSize = 0.5f,
            GravityEffect = -0.1f,
            LifeLength = 3.0f,
            MinQuantity = 10,
            AddQuantity = 8,
            ShouldDieInLiquid = false,
            WithTerrainCollision = false,
            ParticleModel = EnumParticleModel.Quad,
            Color = ColorUtil.ToRgba(255, 180, 100, 255),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.6f)
        });
    }


    private bool IsValidLore(ItemStack stack)
    {
        if (stack?.Item == null || stack.Item.Code == null) return false;

        string path = stack.Item.Code.Path;
        if (path == null) return false;

        // This accepts any base lore path, including ones without a known type. History and gray
        // outputs are excluded, so they cannot be fed back in.
        return path.StartsWith("lore") && !path.Contains("-gray") && !path.Contains("-history");
    }

    private bool IsBreakableLore(ItemStack stack)
    {
        if (stack?.Item == null || stack.Item.Code == null) return false;

        string path = stack.Item.Code.Path;
        if (path == null) return false;

        // This is stricter than IsValidLore because it also requires one of the eight type names
        // after a hyphen.
        if (!path.StartsWith("lore") || path.Contains("-gray") || path.Contains("-history"))
            return false;

        string[] types = { "heart", "edge", "forge", "grail", "knock", "lantern", "moth", "winter" };
        foreach (var type in types)
        {
            if (path.Contains($"-{type}"))
                return true;
        }

        return false;
    }

    private bool IsGrayLore(ItemStack stack)
    {
        if (stack?.Item == null || stack.Item.Code == null) return false;
        return stack.Item.Code.Path == "lore-gray";
    }

    private int GetGrayCountFromLore(ItemStack stack)
    {
        int tier = GetLoreTier(stack);
        if (tier == 0) return 0;
        // For example, tier 1 gives 2 gray lore and tier 7 gives 14.
        return tier * 2;
    }

    private ItemStack CreateGrayLore(int count)
    {
        var code = new AssetLocation("esoterica", "lore-gray");
        var item = Api.World.GetItem(code);
        if (item == null)
        {
            Api.Logger.Warning("Proporticant: Could not find lore-gray item");
            return null;
        }

        return new ItemStack(item, count);
    }

    private int GetLoreTier(ItemStack stack)
    {
        if (stack?.Item == null || stack.Item.Code?.Path == null) return 0;

        string path = stack.Item.Code.Path;

        // These use the format: loreN-type (e.g., lore-heart, lore2-heart, lore3-heart)
        if (path.StartsWith("lore7-")) return 7;
        if (path.StartsWith("lore6-")) return 6;
        if (path.StartsWith("lore5-")) return 5;
        if (path.StartsWith("lore4-")) return 4;
        if (path.StartsWith("lore3-")) return 3;
        if (path.StartsWith("lore2-")) return 2;
        if (path.StartsWith("lore-")) return 1;

        return 0;
    }

    private string GetLoreType(ItemStack stack)
    {
        if (stack == null || stack.Item?.Code?.Path == null) return null;

        string path = stack.Item.Code.Path;

        string[] types = { "heart", "edge", "forge", "grail", "knock", "lantern", "moth", "winter" };

        foreach (var type in types)
        {
            // The first match in array order wins, so a path containing two type names reports the
            // earlier one.
            if (path.Contains($"-{type}"))
                return type;
        }

        return null;
    }

    private ItemStack CreateHistoryLore(string loreType, int tier)
    {
        string itemName;

        if (tier == 1)
        {
            // Tier 1 has no digits, and higher tiers repeat the number. For example, tier 3 gives
            // "lore3-history3".
            itemName = "lore-history";
        }
        else
        {
            itemName = $"lore{tier}-history{tier}";
        }

        var code = new AssetLocation("esoterica", itemName);
        var item = Api.World.GetItem(code);
        if (item == null)
        {
            Api.Logger.Warning($"Proporticant: Could not find lore item: {code}");
            return null;
        }

        return new ItemStack(item, 1);
    }

    private void OnSlotModified(int slotId)
    {
        // On the client, the dialog is refreshed with the last synced progress.
        if (Api is ICoreClientAPI)
        {
            clientDialog?.Update(proporticantTime, maxProporticantTime);
        }

        // Changes to slot 2 (taking output) leave progress alone, while any input change restarts
        // the 30-second count.
        if (slotId < 2)
        {
            proporticantTime = 0f;
            MarkDirty(false);
        }
    }

    public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
    {
        // Only the server opens the inventory and tells the client to show the dialog. Returning
        // true on both sides marks the click as handled.
        if (Api.World is IServerWorldAccessor)
        {
            ((ICoreServerAPI)Api).Network.SendBlockEntityPacket(
                (IServerPlayer)byPlayer,
                Pos,
                1000
            );

            byPlayer.InventoryManager.OpenInventory(inventory);
            MarkDirty(false);
        }
        return true;
    }

    public override void OnReceivedServerPacket(int packetId, byte[] data)
    {
        if (packetId == 1000)
        {
            // A dialog is built only if none is open. The OnClosed handler clears the field so the
            // next packet can build a fresh one.
            if (clientDialog == null || !clientDialog.IsOpened())
            {
                clientDialog = new GuiDialogProporticant(DialogTitle, Inventory, Pos, Api as ICoreClientAPI);
                clientDialog.TryOpen();
                clientDialog.OnClosed += () => clientDialog = null;

                // Update with current data
                clientDialog.Update(proporticantTime, maxProporticantTime);
            }
        }
    }

    public override void OnReceivedClientPacket(IPlayer player, int packetId, byte[] data)
    {
        // Ids below 1000 are inventory slot packets. Marking the chunk modified makes the changed
        // contents get saved.
        if (packetId < 1000)
        {
            Inventory.InvNetworkUtil.HandleClientPacket(player, packetId, data);
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos).MarkModified();
            return;
        }
        if (packetId == (int)EnumBlockEntityPacketId.Close)
        {
            player.InventoryManager?.CloseInventory(Inventory);
        }
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessor)
    {
        base.FromTreeAttributes(tree, worldAccessor);
        Inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
        // Api is null when this runs before Initialize, so item resolution is deferred until then.
        if (Api != null) Inventory.AfterBlocksLoaded(Api.World);

        proporticantTime = tree.GetFloat("proporticantTime", 0f);

        // This keeps an open dialog's progress in step with each server sync.
        if (Api?.Side == EnumAppSide.Client && clientDialog != null)
        {
            clientDialog.Update(proporticantTime, maxProporticantTime);
        }
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);

        ITreeAttribute invTree = new TreeAttribute();
        Inventory.ToTreeAttributes(invTree);
        tree["inventory"] = invTree;

        tree.SetFloat("proporticantTime", proporticantTime);
    }

    public override void OnBlockRemoved()
    {
        base.OnBlockRemoved();
        CloseClientDialog();
    }

    public override void OnBlockUnloaded()
    {
        base.OnBlockUnloaded();
        CloseClientDialog();
    }

    private void CloseClientDialog()
    {
        // The field is cleared first so the OnClosed handler, which also nulls it, has nothing
        // left to act on. The local copy is then closed and disposed.
        var dlg = clientDialog;
        clientDialog = null;
        dlg?.TryClose();
        dlg?.Dispose();
    }
}
