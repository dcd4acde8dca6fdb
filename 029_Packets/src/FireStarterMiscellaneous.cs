/*
 * Turns lit basic torches into extinct ones on the server. Once the world is ready, a 200 ms tick
 * walks every online player and acts on the loaded config flags: it checks both hand slots for
 * wind exposure and scans the backpack inventory for lit torches. A hand torch goes out only when
 * horizontal wind at the player's block exceeds the fixed threshold and the room test finds no
 * shelter. Each conversion swaps in an equal-sized extinct stack, marks the slot dirty, plays a
 * sound and can send chat and log messages. All checks share the config, which is loaded once at
 * start.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;

public class FireStarterMiscellaneous : ModSystem
{
    /// <summary>
    /// The torch goes out only when the wind magnitude is strictly greater than this value, so a
    /// magnitude of exactly 0.8 leaves it lit.
    /// </summary>
    private const float WindThreshold = 0.8f;
    private ICoreServerAPI sapi;
    private MiscellaneousConfig config;

    public override void StartServerSide(ICoreServerAPI api)
    {
        sapi = api;
        // The config is loaded before the listener is registered, so every tick sees this one
        // instance. A null config makes every null-conditional flag test below false, which turns
        // all features off.
        config = MiscellaneousConfig.LoadOrCreate(api);

        // Registration waits for the WorldReady phase, so the first tick runs only after the world
        // is loaded.
        sapi.Event.ServerRunPhase(EnumServerRunPhase.WorldReady, () =>
        {
            sapi.Event.RegisterGameTickListener(CheckPlayersForTorch, 200); // Runs every 200ms
            if (config?.EnableLogs == true)
                sapi.Logger.Notification("FireStarterMiscellaneous: Tick listener registered after world is loaded.");
        });
    }

    private void CheckPlayersForTorch(float deltaTime)
    {
        // This guard runs on every tick. A missing world or player list skips the whole tick
        // instead of throwing.
        if (sapi == null || sapi.World == null || sapi.World.AllOnlinePlayers == null)
        {
            if (config?.EnableLogs == true)
                sapi?.Logger.Debug("[FireStarterMiscellaneous] Server or world not ready. Skipping this tick.");
            return;
        }

        foreach (var player in sapi.World.AllOnlinePlayers)
        {
            if (player == null || player.Entity == null) continue;

            var entity = player.Entity;

            // Check if RightHandItemSlot and LeftHandItemSlot are initialized
            if (!AreInventorySlotsInitialized(entity))
            {
                if (config?.EnableLogs == true)
                    sapi.Logger.Debug($"[FireStarterMiscellaneous] Player {player.PlayerName}: Inventory not yet initialized. Skipping.");
                continue;
            }

            if (config?.TorchExtinguishedByWind == true)
            {
                // The two hands are checked independently, so a lit torch in each hand can go out
                // in the same tick.
                HandleTorchExtinguishment(player, entity.RightHandItemSlot, entity);
                HandleTorchExtinguishment(player, entity.LeftHandItemSlot, entity);
            }

            if (config?.TorchExtinguishedByInventory == true)
            {
                ExtinguishTorchesInBackpack(player);
            }
        }
    }

    /// <summary>
    /// Reads both hand-slot properties and returns false if either access throws. The values read
    /// are discarded.
    /// </summary>
    private bool AreInventorySlotsInitialized(EntityPlayer entity)
    {
        try
        {
            var rightHand = entity.RightHandItemSlot;
            var leftHand = entity.LeftHandItemSlot;
            return true;
        }
        catch
        {
            return false;
        }
    }

    private void ExtinguishTorchesInBackpack(IPlayer player)
    {
        // Only the inventory fetched under the name "backpack" is scanned here.
        var backpackInventory = player.InventoryManager.GetOwnInventory("backpack");
        if (backpackInventory == null) return;

        foreach (var slot in backpackInventory)
        {
            if (slot?.Itemstack == null) continue;

            // Only this exact code path matches, so torches with any other code path are left
            // unchanged.
            if (slot.Itemstack.Collectible is Block block && block.Code.Path == "torch-basic-lit-up")
            {
                var unlitTorchBlock = sapi?.World.GetBlock(new AssetLocation("torch-basic-extinct-up"));
                if (unlitTorchBlock == null)
                {
                    sapi.Logger.Warning("[FireStarterMiscellaneous] Unable to retrieve unlit torch block for backpack extinguishment.");
                    continue;
                }

                int stackSize = slot.Itemstack.StackSize;
                // The new stack keeps the old count, so 12 lit torches become 12 extinct ones.
                // Nothing else from the old stack is copied over.
                slot.Itemstack = new ItemStack(unlitTorchBlock, stackSize);
                slot.MarkDirty();

                sapi?.World.PlaySoundFor(new AssetLocation("sounds/effect/extinguish1"), player, false, 16, 1.0f);

                if (config?.ShowWarnings == true)
                {
                    sapi?.SendMessage(player, GlobalConstants.GeneralChatGroup, "You cannot place lit torches in your inventory.", EnumChatType.Notification);
                }

                if (config?.EnableLogs == true)
                    sapi.Logger.Debug($"[FireStarterMiscellaneous] Extinguished a stack of {stackSize} torches in {player.PlayerName}'s backpack.");
            }
        }
    }

    private void HandleTorchExtinguishment(IPlayer player, ItemSlot handSlot, EntityPlayer entity)
    {
        if (handSlot?.Itemstack == null) return;

        var block = handSlot.Itemstack.Collectible as Block;
        if (block == null) return;

        if (block.Code.Path == "torch-basic-lit-up")
        {
            var windVector = sapi?.World.BlockAccessor.GetWindSpeedAt(entity.Pos.AsBlockPos);
            // Only the horizontal X and Z components count. For example, X = 0.6 and Z = 0.6 give
            // about 0.85, which is above the threshold.
            float windMagnitude = (float)Math.Sqrt(windVector.X * windVector.X + windVector.Z * windVector.Z);

            if (config?.EnableLogs == true)
                sapi.Logger.Debug($"[FireStarterMiscellaneous] Player {player.PlayerName}: Wind speed = {windMagnitude}, Threshold = {WindThreshold}");

            // Wind alone is not enough: the torch stays lit whenever IsPlayerInRoom reports
            // shelter.
            if (windMagnitude > WindThreshold && !IsPlayerInRoom(entity))
            {
                var unlitTorchBlock = sapi?.World.GetBlock(new AssetLocation("torch-basic-extinct-up"));
                if (unlitTorchBlock == null)
                {
                    sapi.Logger.Warning("[FireStarterMiscellaneous] Unable to retrieve unlit torch block. Skipping extinguishment.");
                    return;
                }

                int stackSize = handSlot.Itemstack.StackSize;
                handSlot.Itemstack = new ItemStack(unlitTorchBlock, stackSize);
                handSlot.MarkDirty();

                sapi?.World.PlaySoundFor(new AssetLocation("sounds/effect/extinguish1"), player, false, 16, 1.0f);

                if (config?.ShowWarnings == true)
                {
                    sapi?.SendMessage(player, GlobalConstants.GeneralChatGroup, "Your torch was extinguished by the wind!", EnumChatType.Notification);
                }

                if (config?.EnableLogs == true)
                    sapi?.Logger.Notification($"[FireStarterMiscellaneous] Player {player.PlayerName}'s stack of {stackSize} torches extinguished due to wind and outdoor exposure.");
            }
        }
    }

    /// <summary>
    /// Runs three tests in order and returns true at the first one that finds shelter. The tests
    /// are a mostly solid 3x3x3 neighbourhood, any non-air block straight above, and a mostly solid
    /// 6x6x6 neighbourhood. Only when all three fail is the player treated as outdoors. A null
    /// server API also counts as outdoors.
    /// </summary>
    private bool IsPlayerInRoom(EntityPlayer entity)
    {
        if (sapi == null) return false;

        var blockAccessor = sapi.World.BlockAccessor;
        // Every test is centred one block above the entity's block position.
        var centerPos = entity.Pos.AsBlockPos.AddCopy(0, 1, 0);

        int smallRadiusTotal = 27; 
        int smallRadiusAir = 0;

        for (int dx = -1; dx <= 1; dx++)
        {
            for (int dy = -1; dy <= 1; dy++)
            {
                for (int dz = -1; dz <= 1; dz++)
                {
                    var checkPos = centerPos.AddCopy(dx, dy, dz);
                    var block = blockAccessor.GetBlock(checkPos);

                    // Only block id 0 is counted as air.
                    if (block.BlockId == 0)
                    {
                        smallRadiusAir++;
                    }
                }
            }
        }

        // Half of 27 is 13.5, so 13 or fewer air blocks means enclosed. With 14 or more, the check
        // moves on to the ceiling test.
        if (smallRadiusAir < smallRadiusTotal / 2.0)
        {
            return true;
        }

        bool ceilingFound = false;
        int maxY = blockAccessor.MapSizeY;

        // Scans the column upward from the centre block itself to the top of the map. The first
        // non-air block counts as a ceiling.
        for (int y = centerPos.Y; y < maxY; y++)
        {
            var block = blockAccessor.GetBlock(centerPos.X, y, centerPos.Z);

            if (block.BlockId != 0)
            {
                ceilingFound = true;
                break;
            }
        }

        if (ceilingFound)
        {
            return true;
        }

        int largeRadiusTotal = 6 * 6 * 6; 
        int largeRadiusAir = 0;

        // Offsets -3 to 2 give six positions per axis, so the cube reaches one block further on
        // the negative side.
        for (int dx = -3; dx <= 2; dx++)
        {
            for (int dy = -3; dy <= 2; dy++)
            {
                for (int dz = -3; dz <= 2; dz++)
                {
                    var checkPos = centerPos.AddCopy(dx, dy, dz);
                    var block = blockAccessor.GetBlock(checkPos);

                    if (block.BlockId == 0)
                    {
                        largeRadiusAir++;
                    }
                }
            }
        }

        // Half of 216 is 108, so 107 or fewer air blocks means enclosed.
        if (largeRadiusAir < largeRadiusTotal / 2.0)
        {
            return true;
        }

        return false;
    }
}
