/*
 * Turns a lore book into two stacks of produce, one step every 600 seconds of server ticks, for
 * the totem type read from the block's own code. The server tick checks CanProcess, adds elapsed
 * time, and at the limit calls CreateOutput, which parses the book with GetLoreInfo and builds
 * salts and a secondary item sized by tier. Each step wears the book down, and overflow is dropped
 * as item entities. Right-clicking opens the inventory on the server and sends packet 1000, which
 * makes the client build its dialog. The progress and totem type are saved in the tree attributes
 * and restored from them.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Esoterica;

public class BlockEntityTotem : BlockEntityOpenableContainer
{
    internal InventoryGeneric inventory;

    public override string InventoryClassName => "totem";

    public override InventoryBase Inventory => inventory;

    public virtual string DialogTitle => "Totem";

    public float processingTime;
    /// <summary>
    /// Progress limit in seconds, because the tick listener passes its elapsed time in seconds;
    /// processingTime counts up from 0 toward it.
    /// </summary>
    public float maxProcessingTime = 600f;

    private GuiDialogTotem clientDialog;

    // Slot indices
    private const int SLOT_LORE = 0;
    private const int SLOT_OUTPUT1 = 1;
    private const int SLOT_OUTPUT2 = 2;

    /// <summary>
    /// Lore kind this totem accepts, such as "heart"; it must equal the type parsed from the book
    /// for anything to happen, so null means nothing is processed.
    /// </summary>
    private string totemType;

    public BlockEntityTotem()
    {
        inventory = new InventoryGeneric(3, null, null);
        inventory.SlotModified += OnSlotModified;
    }

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);

        // Parse totem type from block code
        if (Block?.Code?.Path != null)
        {
            string path = Block.Code.Path;
            // Remove "totemaesoterica-" prefix to get the rest
            if (path.StartsWith("totemaesoterica-"))
            {
                // Example: "totemaesoterica-heart-north" leaves "heart-north" after the
                // 16-character prefix, and the loop below strips "-north" to give "heart".
                string afterPrefix = path.Substring(16); // Length of "totemaesoterica-"

                // Remove direction suffix if present
                string[] directions = { "-north", "-east", "-south", "-west" };
                foreach (string dir in directions)
                {
                    if (afterPrefix.EndsWith(dir))
                    {
                        totemType = afterPrefix.Substring(0, afterPrefix.Length - dir.Length);
                        break;
                    }
                }

                // If no direction suffix found, use the whole string
                if (totemType == null)
                {
                    totemType = afterPrefix;
                }
            }
        }

        // The inventory id includes the position, so each totem's inventory gets its own id.
        inventory.LateInitialize("totem-" + Pos.ToString(), api);
        // Ticks every 100 ms on both sides, but OnGameTick returns at once on the client, so only
        // the server advances progress.
        RegisterGameTickListener(OnGameTick, 100);
    }

    private void OnGameTick(float dt)
    {
        if (Api.Side != EnumAppSide.Server) return;

        if (CanProcess())
        {
            // Increment progress
            processingTime += dt;

            // Server spawns particles - send to nearby clients
            if (processingTime > 0 && Api.World.Rand.NextDouble() < 0.2)
            {
                SpawnProcessingParticles();
            }

            // Check if processing is complete
            if (processingTime >= maxProcessingTime)
            {
                Api.Logger.Debug("Totem processing complete! Creating output for " + totemType + "...");
                CreateOutput();
                // Progress restarts after each batch, so a book that stays in the slot keeps
                // producing one batch per full period until it is used up.
                processingTime = 0;
            }

            // Marked dirty on every working tick so the synced processingTime lets the client
            // dialog show progress.
            MarkDirty();
        }
        else
        {
            // Reset if conditions no longer met
            if (processingTime > 0)
            {
                processingTime = 0;
                MarkDirty();
            }
        }
    }

    private bool CanProcess()
    {
        var loreStack = inventory[SLOT_LORE]?.Itemstack;
        if (loreStack == null) return false;

        // Check output slots have space
        var output1 = inventory[SLOT_OUTPUT1]?.Itemstack;
        var output2 = inventory[SLOT_OUTPUT2]?.Itemstack;
        // Each output slot is only refused when it is already at the item's max stack size; a
        // batch larger than the space left still starts and overflows in AddToOutputSlot.
        if (output1 != null && output1.StackSize >= output1.Collectible.MaxStackSize) return false;
        if (output2 != null && output2.StackSize >= output2.Collectible.MaxStackSize) return false;

        // Get lore type and tier from the lore item
        if (!GetLoreInfo(loreStack, out string loreType, out int loreTier)) return false;

        // Check if lore type matches this totem type
        if (loreType != totemType) return false;

        // Tier must be 3 or higher
        if (loreTier < 3) return false;

        return true;
    }

    /// <summary>
    /// Parses paths like "lore4-moth4": the prefix "lore4-" and the trailing "4" are cut off,
    /// leaving "moth" as the type and 4 as the tier. Only the esoterica domain and tiers 3 to 7 are
    /// recognised, so tier 1 and 2 books and other mods' items return false with a null type and
    /// tier 0.
    /// </summary>
    private bool GetLoreInfo(ItemStack stack, out string loreType, out int loreTier)
    {
        loreType = null;
        loreTier = 0;

        if (stack?.Item == null || stack.Item.Code == null) return false;
        if (stack.Item.Code.Domain != "esoterica") return false;

        string path = stack.Item.Code.Path;
        if (path == null) return false;

        // Check for tier 3-7: lore3-heart3, lore4-heart4, etc.
        int[] tiers = { 3, 4, 5, 6, 7 };

        foreach (int tier in tiers)
        {
            string prefix = $"lore{tier}-";
            string suffix = tier.ToString();

            if (path.StartsWith(prefix) && path.EndsWith(suffix))
            {
                int typeStart = prefix.Length;
                int typeEnd = path.Length - suffix.Length;

                // Guards against a path that is only prefix and suffix, such as "lore3-3", which
                // would leave an empty type.
                if (typeEnd > typeStart)
                {
                    loreType = path.Substring(typeStart, typeEnd - typeStart);
                    loreTier = tier;
                    return true;
                }
            }
        }

        return false;
    }

    private void CreateOutput()
    {
        var loreStack = inventory[SLOT_LORE]?.Itemstack;
        if (loreStack == null) return;

        // Get lore info
        if (!GetLoreInfo(loreStack, out string loreType, out int loreTier)) return;

        // Calculate multiplier (2-6 for tiers 3-7)
        int multiplier = 1;
        // The multiplier is the tier minus one: tier 3 yields 2 of each output and tier 7 yields
        // 6.
        switch (loreTier)
        {
            case 3: multiplier = 2; break;
            case 4: multiplier = 3; break;
            case 5: multiplier = 4; break;
            case 6: multiplier = 5; break;
            case 7: multiplier = 6; break;
        }

        // Create output itemstacks
        ItemStack saltsOutput = GetSaltsOutput(loreType, multiplier);
        ItemStack secondaryOutput = GetSecondaryOutput(loreType, multiplier);

        // Both outputs must resolve before anything is added, so a missing item leaves the slots
        // and the book untouched, and progress still resets after this returns.
        if (saltsOutput == null || secondaryOutput == null)
        {
            Api.Logger.Warning("Totem: Could not create output for type " + loreType);
            return;
        }

        // Add to output slots
        AddToOutputSlot(SLOT_OUTPUT1, saltsOutput);
        AddToOutputSlot(SLOT_OUTPUT2, secondaryOutput);

        // Damage the lore by 5 durability points
        if (loreStack.Collectible.Durability > 0)
        {
            // Remaining wear is kept in the stack's "durability" attribute and starts at the
            // item's full durability when absent. Example: with durability 20 the book goes 20,
            // 15, 10, 5, and the fourth batch brings it to 0 and removes one book.
            int currentDurability = loreStack.Attributes.GetInt("durability", loreStack.Collectible.Durability);
            int damageAmount = 5;

            currentDurability -= damageAmount;

            // If durability reaches 0 or below, delete one lore
            if (currentDurability <= 0)
            {
                loreStack.StackSize -= 1;
                if (loreStack.StackSize <= 0)
                {
                    inventory[SLOT_LORE].Itemstack = null;
                }
                else
                {
                    // Reset durability for next one
                    loreStack.Attributes.SetInt("durability", loreStack.Collectible.Durability);
                }
            }
            else
            {
                // Update durability
                loreStack.Attributes.SetInt("durability", currentDurability);
            }

            // Changing the stack's size or attributes directly does not notify the slot, so it is
            // marked dirty here to sync the change.
            inventory[SLOT_LORE].MarkDirty();
        }

        // Play sound and particles
        Api.World.PlaySoundAt(new AssetLocation("game:sounds/effect/portal"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 16);
        SpawnCompletionParticles();

        Api.Logger.Debug($"Totem: Created output for {loreType} (tier {loreTier}, x{multiplier})");
    }

    /// <summary>
    /// Places a finished stack in one output slot. An empty slot takes the stack as is; a matching
    /// stack takes as much as fits; a different item in the slot sends the whole stack to the world
    /// at a point just above the block.
    /// </summary>
    private void AddToOutputSlot(int slotId, ItemStack stack)
    {
        if (inventory[slotId].Itemstack == null)
        {
            inventory[slotId].Itemstack = stack;
        }
        else if (inventory[slotId].Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes))
        {
            // CanProcess only checks that the slot is not already full, not that the whole batch
            // fits, so whatever exceeds the max stack size is dropped beside the totem.
            int moved = Math.Min(inventory[slotId].GetRemainingSlotSpace(stack), stack.StackSize);
            inventory[slotId].Itemstack.StackSize += moved;
            stack.StackSize -= moved;
            if (stack.StackSize > 0)
            {
                Api.World.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 1.1, 0.5));
            }
        }
        else
        {
            // Can't stack, drop it beside the totem
            Api.World.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 1.1, 0.5));
            return;
        }

        inventory[slotId].MarkDirty();
    }

    /// <summary>
    /// Resolves the esoterica item "salts-" plus the lore type, with the multiplier as stack size;
    /// an unknown type returns null, which makes CreateOutput give up on the whole batch.
    /// </summary>
    private ItemStack GetSaltsOutput(string loreType, int multiplier)
    {
        // All outputs use Esoterica: salts-{loreType}
        try
        {
            AssetLocation saltsAsset = new AssetLocation("esoterica", $"salts-{loreType}");
            Item saltsItem = Api.World.GetItem(saltsAsset);
            if (saltsItem == null)
            {
                Api.Logger.Warning($"Totem: Could not find salts item: {saltsAsset}");
                return null;
            }
            return new ItemStack(saltsItem, multiplier);
        }
        catch (Exception ex)
        {
            Api.Logger.Error("GetSaltsOutput crashed: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Maps each lore type to a "domain:path" code for the second output, such as "forge" to
    /// charcoal. Types without an entry return null and are logged.
    /// </summary>
    private ItemStack GetSecondaryOutput(string loreType, int multiplier)
    {
        try
        {
            // Map lore type to secondary output
            var outputMap = new System.Collections.Generic.Dictionary<string, string>
            {
                { "forge", "game:charcoal" },
                { "heart", "game:flower-horsetail-free" },
                { "edge", "game:ore-sulfur" },
                { "grail", "esoterica:redhoneycomb" },
                { "knock", "game:resin" },
                { "lantern", "game:clearquartz" },
                { "moth", "game:smokyquartz" },
                { "winter", "esoterica:wolfstone-chalk" }
            };

            if (!outputMap.ContainsKey(loreType))
            {
                Api.Logger.Warning("Totem: No secondary output mapped for " + loreType);
                return null;
            }

            // Split on the colon so the domain and the path become the two parts of the
            // AssetLocation; each mapped value holds exactly one colon.
            string[] parts = outputMap[loreType].Split(':');
            AssetLocation outputAsset = new AssetLocation(parts[0], parts[1]);

            // Try as item first, then block
            var item = Api.World.GetItem(outputAsset);
            if (item != null)
            {
                return new ItemStack(item, multiplier);
            }

            // If not an item, try as block
            Block block = Api.World.GetBlock(outputAsset);
            if (block != null)
            {
                return new ItemStack(block, multiplier);
            }

            Api.Logger.Warning($"Totem: Could not find secondary output: {outputAsset}");
            return null;
        }
        catch (Exception ex)
        {
            Api.Logger.Error("GetSecondaryOutput crashed: " + ex.Message);
            return null;
        }
    }

    private void SpawnProcessingParticles()
    {
        if (Api.Side != EnumAppSide.Server)
        {
            return;
        }

        // Without a parsed type there is no colour to pick, so the small working particles are
        // skipped.
        if (totemType == null)
        {
            return;
        }

        // Server spawns particles - automatically sent to nearby clients
        int colour = GetColorForType(totemType);
        
        Api.World.SpawnParticles(new SimpleParticleProperties
        {
            MinPos = new Vec3d(Pos.X + 0.3, Pos.Y + 0.5, Pos.Z + 0.3),
            AddPos = new Vec3d(0.4, 0.2, 0.4),
            MinVelocity = new Vec3f(-0.02f, 0.1f, -0.02f),
            AddVelocity = new Vec3f(0.04f, 0.15f, 0.04f),
            MinSize = 0.1f,
            MaxSize = 0.25f,
            GravityEffect = -0.05f,
            LifeLength = 2f,
            MinQuantity = 1,
            AddQuantity = 2,
            ShouldDieInLiquid = false,
            WithTerrainCollision = false,
            ParticleModel = EnumParticleModel.Quad,
            Color = colour,
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.5f)
        });
    }

    private void SpawnCompletionParticles()
    {
        if (Api.Side != EnumAppSide.Server)
        {
            return;
        }

        int colour = GetColorForType(totemType);

        // Server spawns particles - automatically sent to nearby clients
        Api.World.SpawnParticles(new SimpleParticleProperties
        {
            MinPos = new Vec3d(Pos.X + 0.2, Pos.Y + 0.5, Pos.Z + 0.2),
            AddPos = new Vec3d(0.6, 0.5, 0.6),
            MinVelocity = new Vec3f(-0.3f, 0.2f, -0.3f),
            AddVelocity = new Vec3f(0.6f, 0.4f, 0.6f),
            MinSize = 0.1f,
            MaxSize = 0.3f,
            GravityEffect = -0.05f,
            LifeLength = 2.5f,
            MinQuantity = 15,
            AddQuantity = 10,
            ShouldDieInLiquid = false,
            WithTerrainCollision = false,
            ParticleModel = EnumParticleModel.Quad,
            Color = colour,
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f)
        });
    }

    /// <summary>
    /// ColorUtil.ToRgba takes alpha first and then the three colour channels. Any type not listed,
    /// including null, falls back to an opaque light grey.
    /// </summary>
    private int GetColorForType(string type)
    {
        return type switch
        {
            "heart" => ColorUtil.ToRgba(255, 255, 100, 120),
            "edge" => ColorUtil.ToRgba(255, 50, 250, 70), // Green
            "forge" => ColorUtil.ToRgba(255, 255, 140, 60), // Orange
            "grail" => ColorUtil.ToRgba(255, 255, 50, 90), // Red
            "knock" => ColorUtil.ToRgba(255, 235, 60, 235), // Purple
            "lantern" => ColorUtil.ToRgba(255, 255, 220, 100), // White/Beige
            "moth" => ColorUtil.ToRgba(255, 200, 200, 240), // Grey
            "winter" => ColorUtil.ToRgba(255, 150, 200, 255), // Blue
            _ => ColorUtil.ToRgba(255, 200, 200, 200)
        };
    }

    private void OnSlotModified(int slotId)
    {
        // Update client dialog with new progress
        if (Api is ICoreClientAPI)
        {
            clientDialog?.Update(processingTime, maxProcessingTime);
        }

        // Reset processing time when inventory changes
        if (slotId == SLOT_LORE)
        {
            processingTime = 0;
            MarkDirty();
        }
    }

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

        // Returns true on both sides, so the click counts as handled even on the client, which
        // waits for the packet.
        return true;
    }

    public override void OnReceivedServerPacket(int packetId, byte[] data)
    {
        if (packetId == 1000)
        {
            // An already open dialog is not rebuilt when the packet arrives again.
            if (clientDialog == null || !clientDialog.IsOpened())
            {
                // The totem type is passed so the dialog can show which lore this totem takes.
                clientDialog = new GuiDialogTotem(DialogTitle, Inventory, Pos, Api as ICoreClientAPI, totemType);
                clientDialog.TryOpen();

                // Clearing the field when the dialog closes lets the next packet 1000 create a
                // fresh dialog.
                clientDialog.OnClosed += () => clientDialog = null;

                // Initialize dialog with current values
                clientDialog.Update(processingTime, maxProcessingTime);
            }
        }
    }

    public override void OnReceivedClientPacket(IPlayer player, int packetId, byte[] data)
    {
        // Packet ids below 1000 are slot actions from the open dialog and go to the inventory's
        // network handler.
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

        processingTime = tree.GetFloat("processingTime", 0);
        // Replaces whatever Initialize parsed; if the key is missing from the tree, the type
        // becomes null and processing stops until it is set again.
        totemType = tree.GetString("totemType", null);

        // If clientDialog is open, update it with new values
        if (Api?.Side == EnumAppSide.Client && clientDialog != null)
        {
            clientDialog.Update(processingTime, maxProcessingTime);
        }
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        ITreeAttribute invTree = new TreeAttribute();
        Inventory.ToTreeAttributes(invTree);
        tree["inventory"] = invTree;
        tree.SetFloat("processingTime", processingTime);
        // The type is saved so the client, which builds the dialog and particle colours, sees the
        // same value as the server.
        tree.SetString("totemType", totemType);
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

    /// <summary>
    /// The field is cleared before closing so that code run while the dialog closes already sees no
    /// dialog, then the dialog is closed and disposed.
    /// </summary>
    private void CloseClientDialog()
    {
        var dialog = clientDialog;
        clientDialog = null;
        dialog?.TryClose();
        dialog?.Dispose();
    }
}
