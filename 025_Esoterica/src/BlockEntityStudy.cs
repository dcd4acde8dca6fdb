using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Esoterica;

/// <summary>
/// Study desk: a history lore book plus an esoterica ink produce the matching lore book of the same
/// tier after maxStudyTime seconds of uninterrupted progress. Only the ink is consumed; the history
/// book stays.
/// </summary>
public class BlockEntityStudy : BlockEntityOpenableContainer
{
    internal InventoryGeneric inventory;

    public override string InventoryClassName => "study";

    // slot 0 = lore, slot 1 = ink, slot 2 = output
    public override InventoryBase Inventory => inventory;

    public virtual string DialogTitle => "Study";

    /// <summary>
    /// Seconds of accumulated progress; ticks run only on the server, and the value reaches clients
    /// through MarkDirty and tree attributes.
    /// </summary>
    public float studyTime;
    public float maxStudyTime = 30f; // 30 seconds

    private GuiDialogStudy clientDialog;

    public BlockEntityStudy()
    {
        // Three slots: 0 is lore, 1 is ink, 2 is output. Study accepts the two inputs in either
        // order, but only the ink is consumed.
        inventory = new InventoryGeneric(3, null, null);
        inventory.SlotModified += OnSlotModified;

        // Set specific slot size limits
        inventory[2].MaxSlotStackSize = 1;  // Max stack 1 for output slot
    }

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        inventory.LateInitialize("study-" + Pos.ToString(), api);
        RegisterGameTickListener(OnGameTick, 100);
    }

    private void OnGameTick(float dt)
    {
        // Progress, crafting and resets happen only on the server so that clients cannot produce
        // items on their own.
        if (Api.Side != EnumAppSide.Server) return;

        if (CanStudy())
        {        
            // Increment progress
            studyTime += dt;

            // With 100 ms ticks, dt is about 0.1, so 30 seconds takes roughly 300 ticks. Progress
            // is zeroed after each craft, not carried over.
            if (studyTime >= maxStudyTime)
            {
                Api.Logger.Debug("Study complete! Creating specific lore book...");
                StudyBook();
                studyTime = 0;
            }
            // Marking dirty on every progressing tick resends the block entity so the open
            // dialog's progress bar follows along.
            MarkDirty();
        }
        else
        {
            // Reset if conditions no longer met
            if (studyTime > 0)
            {
                studyTime = 0;
                MarkDirty();

            }
        }
    }

    /// <summary>
    /// True only when both input slots are filled, the output has room, and between them the inputs
    /// hold one history lore and one ink.
    /// </summary>
    private bool CanStudy()
    {
        var loreStack = inventory[0]?.Itemstack;
        var inkStack = inventory[1]?.Itemstack;
        // Room is measured against the smaller of the current item's own max stack and the max of
        // 1 set on the slot.
        var outputStack = inventory[2]?.Itemstack;

        // Check if both input slots have items
        if (loreStack == null || inkStack == null) return false;

        // Check if output slot is full (respecting max stack size)
        if (outputStack != null && inventory[2].GetRemainingSlotSpace(outputStack) == 0) return false;

        // Check for a history lore book
        bool hasLore = IsHistoryLore(loreStack) || IsHistoryLore(inkStack);

        // Check for ink
        bool hasValidInk = IsInk(loreStack) || IsInk(inkStack);

        return hasLore && hasValidInk;
    }

    private void StudyBook()
    {
        // Either input slot may hold either ingredient, so the roles are worked out from the
        // items, not from the slot positions.
        var loreStack = inventory[0].Itemstack;
        var inkStack = inventory[1].Itemstack;

        var historyLoreStack = IsHistoryLore(loreStack) ? loreStack : inkStack;
        var actualInkStack = IsInk(loreStack) ? loreStack : inkStack;

        string inkType = GetInkType(actualInkStack);
        int tier = GetHistoryLoreTier(historyLoreStack);

        if (string.IsNullOrEmpty(inkType))
        {
            Api.Logger.Warning("Study: Could not determine ink type");
            return;
        }

        // Tier 0 means no history pattern matched; CanStudy normally prevents this, so this is
        // only a guard.
        if (tier == 0)
        {
            Api.Logger.Warning("Study: Could not determine history lore tier");
            return;
        }

        // Determine which lore to create
        ItemStack loreBook = CreateLoreBook(inkType, tier);

        // A missing lore item is already logged by CreateLoreBook. Returning here consumes nothing
        // and leaves progress to be zeroed by the caller.
        if (loreBook == null) return;

        // Put lore book in output slot (stack with existing if same type)
        if (inventory[2].Itemstack == null)
        {
            // The study slot has MaxSlotStackSize 1, so this path is the normal route to filling
            // it.
            inventory[2].Itemstack = loreBook;
        }
        else if (inventory[2].Itemstack.Collectible.Equals(loreBook.Collectible))
        {
            // Can stack - we already checked in CanStudy that there's space
            inventory[2].Itemstack.StackSize += loreBook.StackSize;
        }
        else
        {
            // Different item type, shouldn't happen due to CanStudy check
            return;
        }

        // Don't consume history lore, only ink
        (actualInkStack == loreStack ? inventory[0] : inventory[1]).TakeOut(1);

        // Mark dirty
        inventory[0].MarkDirty();
        // TakeOut draws from whichever input slot holds the ink, so the history book is kept.
        inventory[1].MarkDirty();
        inventory[2].MarkDirty();

        // Play sound
        Api.World.PlaySoundAt(new AssetLocation("game:sounds/effect/writing"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 16);

        // Spawn completion particles (shared method)
        SpawnCompletionParticles();

        // The log reads the output slot rather than loreBook, so it reports whatever stack ended
        // up there.
        Api.Logger.Debug("Study: Created " + (inventory[2].Itemstack?.Item?.Code ?? new AssetLocation("null")));
    }

    private void SpawnCompletionParticles()
    {
        if (Api.Side != EnumAppSide.Server) return;

        Api.World.SpawnParticles(new SimpleParticleProperties
        {
            MinPos = new Vec3d(Pos.X + 0.2, Pos.Y + 0.8, Pos.Z + 0.2),
            AddPos = new Vec3d(0.6, 0.4, 0.6),
            MinVelocity = new Vec3f(-0.2f, 0.1f, -0.2f),
            AddVelocity = new Vec3f(0.4f, 0.3f, 0.4f),
            MinSize = 0.1f,
            MaxSize = 0.3f,
            GravityEffect = -0.1f,
            LifeLength = 2f,
            MinQuantity = 10,
            AddQuantity = 5,
            ShouldDieInLiquid = false,
            WithTerrainCollision = false,
            ParticleModel = EnumParticleModel.Quad,
            Color = ColorUtil.ToRgba(255, 180, 220, 255),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.4f)
        });
    }

    /// <summary>
    /// Matching uses substrings, so "lore-history" also matches any longer path that contains it.
    /// </summary>
    private bool IsHistoryLore(ItemStack stack)
    {
        if (stack?.Item == null || stack.Item.Code == null) return false;

        var path = stack.Item.Code.Path;
        if (path == null) return false;
        return 
            path.Contains("lore-history") ||
            path.Contains("lore2-history2") ||
            path.Contains("lore3-history3") ||
            path.Contains("lore4-history4") ||
            path.Contains("lore5-history5") ||
            path.Contains("lore6-history6") ||
            path.Contains("lore7-history7");
    }

    private int GetHistoryLoreTier(ItemStack stack)
    {
        if (stack?.Item == null || stack.Item.Code?.Path == null) return 0;
        var path = stack.Item.Code.Path;

        // Highest tier is checked first; "lore-history" is tested last as the most general
        // pattern.
        if (path.Contains("lore7-history7")) return 7;
        if (path.Contains("lore6-history6")) return 6;
        if (path.Contains("lore5-history5")) return 5;
        if (path.Contains("lore4-history4")) return 4;
        if (path.Contains("lore3-history3")) return 3;
        if (path.Contains("lore2-history2")) return 2;
        if (path.Contains("lore-history")) return 1; // Basic history lore

        return 0; // Not a history lore book
    }

    private bool IsInk(ItemStack stack)
    {
        if (stack?.Item == null || stack.Item.Code == null) return false;

        var path = stack.Item.Code.Path;
        return path != null && path.Contains("scribaesoterica-");
    }

    /// <summary>
    /// Returns the first listed type whose "scribaesoterica-&lt;type&gt;" appears in the path, or
    /// null for an ink not on the list.
    /// </summary>
    private string GetInkType(ItemStack stack)
    {
        if (stack == null || stack.Item?.Code?.Path == null) return null;

        // Check against known ink types
        string[] validInkTypes = { "heart", "edge", "forge", "grail", "knock", "lantern", "moth", "winter" };

        foreach (string inkType in validInkTypes)
        {
            if (stack.Item.Code.Path.Contains("scribaesoterica-" + inkType))
            {
                return inkType;
            }
        }

        return null;
    }

    /// <summary>
    /// Tier 1 gives "lore-heart". Tier 3 with heart gives "lore3-heart3". Always one book in the
    /// esoterica domain.
    /// </summary>
    private ItemStack CreateLoreBook(string inkType, int tier)
    {
        // Construct lore path
        // Tier 1: lore-{inkType} (no number suffix)
        // Tier 2+: lore{tier}-{inkType}{tier}
        string lorePath;
        if (tier == 1)
        {
            lorePath = "lore-" + inkType;
        }
        else
        {
            lorePath = $"lore{tier}-{inkType}{tier}";
        }

        AssetLocation loreAsset = new AssetLocation("esoterica", lorePath);

        var item = Api.World.GetItem(loreAsset);
        if (item == null)
        {
            Api.Logger.Warning($"Study: Could not find lore item: {loreAsset}");
            return null;
        }

        return new ItemStack(item, 1);
    }

    /// <summary>
    /// Any change to slot 0 or 1 restarts progress, so swapping ingredients partway through cannot
    /// finish a craft early. Output changes leave progress alone.
    /// </summary>
    private void OnSlotModified(int slotId)
    {
        if (Api is ICoreClientAPI)
        {
            clientDialog?.Update(studyTime, maxStudyTime);
        }

        // Reset study time when ingredients change
        if (slotId < 2)
        {
            studyTime = 0;
            MarkDirty();
        }
    }

    /// <summary>
    /// Packet 1000 tells the client to open the dialog. The server also opens the inventory for the
    /// player so slot traffic is accepted.
    /// </summary>
    public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
    {
        if (Api.World is IServerWorldAccessor)
        {
            ((ICoreServerAPI)Api).Network.SendBlockEntityPacket(
                (IServerPlayer)byPlayer,
                Pos,
                1000
            );

            byPlayer.InventoryManager.OpenInventory(inventory);
            MarkDirty();
        }

        return true;
    }

    public override void OnReceivedServerPacket(int packetId, byte[] data)
    {
        if (packetId == 1000)
        {
            // Reopening while a dialog is already shown is ignored. OnClosed clears the reference
            // so the next click builds a new dialog.
            if (clientDialog == null || !clientDialog.IsOpened())
            {
                clientDialog = new GuiDialogStudy(DialogTitle, Inventory, Pos, Api as ICoreClientAPI);
                clientDialog.TryOpen();

                clientDialog.OnClosed += () => clientDialog = null;

                // Initialize dialog with current values
                clientDialog.Update(studyTime, maxStudyTime);
            }

        }
    }

    /// <summary>
    /// Ids below 1000 are inventory slot packets handled by the inventory network helper; 1001
    /// means the client closed the dialog.
    /// </summary>
    public override void OnReceivedClientPacket(IPlayer player, int packetId, byte[] data)
    {
        if (packetId < 1000)
        {
            Inventory.InvNetworkUtil.HandleClientPacket(player, packetId, data);

            // Tell server to save this chunk to disk again
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos).MarkModified();

            return;
        }

        if (packetId == (int)EnumBlockEntityPacketId.Close)
        {
            if (player.InventoryManager != null)
            {
                player.InventoryManager.CloseInventory(Inventory);
            }
        }
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessor)
    {
        base.FromTreeAttributes(tree, worldAccessor);
        Inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));

        if (Api != null)
        {
            Inventory.AfterBlocksLoaded(Api.World);
        }

        // A missing key reads as 0, so freshly placed desks start idle.
        studyTime = tree.GetFloat("studyTime", 0);

        // If clientDialog is open, update it with new values
        if (Api?.Side == EnumAppSide.Client && clientDialog != null)
        {
            clientDialog.Update(studyTime, maxStudyTime);
        }
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        ITreeAttribute invTree = new TreeAttribute();
        Inventory.ToTreeAttributes(invTree);
        tree["inventory"] = invTree;
        tree.SetFloat("studyTime", studyTime);
    }

    public override void OnBlockRemoved()
    {
        clientDialog?.TryClose();
        base.OnBlockRemoved();
    }

    public override void OnBlockUnloaded()
    {
        clientDialog?.TryClose();
        base.OnBlockUnloaded();
    }
}
