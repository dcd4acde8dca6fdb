/*
 * Lets players on the server cool the hot item they are holding by holding right mouse toward
 * water, or while sneaking at a container with water in it or with a water bucket in the off hand.
 * A 200 ms tick checks each player's input and target. When the held stack is at least 50 degrees,
 * the tick plays a sizzle, marks the player as quenching in two per-player collections and
 * schedules GradualQuenching. That method reschedules itself every 200 ms, taking 50 degrees off
 * the stack and emitting smoke at each step. It stops when the item is cold, the slot or stack
 * changes, or the tick resets the player. A player leaving clears all of their entries.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

public class ManualQuenching : ModSystem
{
    /// <summary>
    /// Whether each player UID is mid-quench. It is set and cleared together with activeQuenchers,
    /// and a scheduled step continues only while both agree, so clearing either one ends the chain.
    /// </summary>
    private readonly Dictionary<string, bool> isQuenchingMap = new Dictionary<string, bool>();
    private readonly HashSet<string> activeQuenchers = new HashSet<string>();
    /// <summary>
    /// The tick removes each player from this set before anything else, so it only blocks a repeat
    /// within one tick. In effect the sizzle plays every time a new quench starts.
    /// </summary>
    private readonly HashSet<string> hasPlayedSizzleSound = new HashSet<string>();
    private ICoreServerAPI sapi;
    /// <summary>
    /// Serves both as the minimum temperature needed to start a quench and as the amount removed at
    /// each step.
    /// </summary>
    private const float MinQuenchTemp = 50f;

    public override void StartServerSide(ICoreServerAPI api)
    {
        sapi = api ?? throw new ArgumentNullException(nameof(api));
        // The 200 ms interval matches the delay used for each quench step.
        sapi.Event.RegisterGameTickListener(OnGameTick, 200);
        sapi.Event.PlayerLeave += OnPlayerLeave;
    }

    public override void Dispose()
    {
        if (sapi != null)
            sapi.Event.PlayerLeave -= OnPlayerLeave;

        base.Dispose();
    }
    
    private void OnPlayerLeave(IServerPlayer byPlayer)
    {
        if (byPlayer == null) return;
        var uid = byPlayer.PlayerUID;
        // Without entries, any pending callback for this player fails its flag check and returns.
        isQuenchingMap.Remove(uid);
        activeQuenchers.Remove(uid);
        hasPlayedSizzleSound.Remove(uid);
    }

    private void OnGameTick(float _)
    {
        if (sapi == null) return;

        foreach (var player in sapi.World.AllPlayers)
        {
            var serverPlayer = player as IServerPlayer;
            if (serverPlayer?.Entity == null) continue;

            var playerUID = serverPlayer.PlayerUID;
            // Guarantees an entry exists, so the indexer read further down never throws for a
            // player seen for the first time.
            isQuenchingMap.TryAdd(playerUID, false);
            hasPlayedSizzleSound.Remove(playerUID);

            if (!serverPlayer.Entity.Controls.RightMouseDown)
            {
                // Releasing right mouse is the only stop on the tick side: it clears both flags,
                // and the next scheduled step returns.
                ResetPlayer(playerUID);
                continue;
            }

            bool lookingAtWater = IsLookingAtWater(serverPlayer);
            bool atBarrel = IsLookingAtBarrelWithWater(serverPlayer);
            bool hasBucket = IsHoldingBucketWithWater(serverPlayer);

            // Skips without resetting, so a running quench continues while right mouse stays down,
            // even after the player looks away from the water.
            if (!lookingAtWater && !atBarrel && !hasBucket) continue;

            var slot = serverPlayer.InventoryManager?.ActiveHotbarSlot;
            if (slot?.Itemstack == null) continue;

            // Stops a second callback chain from starting while one is already running for this
            // player.
            if (!isQuenchingMap[playerUID] && !activeQuenchers.Contains(playerUID))
            {
                float temperature = GetItemTemperature(slot);
                if (temperature < MinQuenchTemp) continue;

                if (!hasPlayedSizzleSound.Contains(playerUID))
                {
                    PlaySizzleSound(serverPlayer);
                    hasPlayedSizzleSound.Add(playerUID);
                }

                isQuenchingMap[playerUID] = true;
                activeQuenchers.Add(playerUID);
                // Each later step compares the current slot and stack with these references.
                var stack = slot.Itemstack;
                sapi.World.RegisterCallback((_) =>
                {
                    GradualQuenching(serverPlayer, slot, stack, playerUID, atBarrel, hasBucket);
                }, 200);
            }
        }
    }

    private void ResetPlayer(string uid)
    {
        isQuenchingMap[uid] = false;
        activeQuenchers.Remove(uid);
    }

    /// <summary>
    /// Runs one cooling step, then schedules the next. The capture of atBarrel and hasBucket at
    /// start time means the particle height never changes during a quench.
    /// </summary>
    private void GradualQuenching(IServerPlayer player, ItemSlot slot, ItemStack stack, string uid, bool atBarrel, bool hasBucket)
    {
        if (sapi == null) return;

        // If we're no longer actively quenching, stop.
        if (!isQuenchingMap.TryGetValue(uid, out bool quenching) || quenching == false || !activeQuenchers.Contains(uid))
            return;

        // If current slot no longer matches, reset.
        var currentSlot = player.InventoryManager?.ActiveHotbarSlot;
        // Slot and stack are compared by reference with those the quench started on. Switching
        // hotbar slots, or anything that replaces the held stack, ends the quench even if the new
        // item is also hot.
        if (currentSlot == null || currentSlot.Itemstack == null || currentSlot != slot || currentSlot.Itemstack != stack)
        {
            ResetPlayer(uid);
            return;
        }

        var item = slot.Itemstack.Collectible;
        bool hasTemp = item.HasTemperature(slot.Itemstack);
        float temperature = GetItemTemperature(slot);
        if (!hasTemp && temperature <= 0f)
        {
            // If no temperature info and no temp value, nothing to quench.
            ResetPlayer(uid);
            return;
        }

        if (temperature >= MinQuenchTemp)
        {
            // Example: 120 drops to 70, then to 20; the next step takes the else branch and sets
            // it to 0. Starting from 1000, it takes 20 steps (4 s) to reach 0 and one more step to
            // reset.
            float newTemp = Math.Max(0f, temperature - MinQuenchTemp);
            SetItemTemperature(slot, newTemp);

            // Mark slot dirty so client sees update.
            slot.MarkDirty();

            // Smoke-only particles; lower position while at a barrel or holding a bucket.
            SpawnSmokeParticles(GetParticlePosition(player, atBarrel, hasBucket));

            if (Math.Abs(newTemp - temperature) < 0.1f)
            {
                ResetPlayer(uid);
            }
            else
            {
                // Checks the flags and the slot again before recursing, so a release or a slot
                // change during the delay ends the chain.
                sapi.World.RegisterCallback((_) => {
                    if (!isQuenchingMap.TryGetValue(uid, out bool stillQuenching) || stillQuenching == false || !activeQuenchers.Contains(uid))
                        return;

                    var slotNow = player.InventoryManager?.ActiveHotbarSlot;
                    if (slotNow == null || slotNow.Itemstack == null || slotNow != slot || slotNow.Itemstack != stack)
                    {
                        ResetPlayer(uid);
                        return;
                    }

                    GradualQuenching(player, slot, stack, uid, atBarrel, hasBucket);
                }, 200);
            }
        }
        else
        {
            // A leftover between 0 and 50 is cleared in a single step rather than left warm.
            SetItemTemperature(slot, 0f);
            slot.MarkDirty();
            ResetPlayer(uid);
        }
    }

    private float GetItemTemperature(ItemSlot slot)
    {
        if (sapi == null || slot.Itemstack == null) return 0f;

        var itemStack = slot.Itemstack;
        if (!itemStack.Collectible.HasTemperature(itemStack)) return 0f;

        // If the API reports 0 or less, the raw "temperature" float inside the "temperature"
        // attribute tree is read instead.
        float temp = itemStack.Collectible.GetTemperature(sapi.World, itemStack);
        if (temp <= 0f)
        {
            ITreeAttribute tempAttr = itemStack.Attributes?.GetTreeAttribute("temperature");
            if (tempAttr != null) temp = tempAttr.GetFloat("temperature", 0f);
        }
        return temp;
    }

    private void SetItemTemperature(ItemSlot slot, float newTemp)
    {
        if (sapi == null || slot.Itemstack == null) return;

        slot.Itemstack.Collectible.SetTemperature(sapi.World, slot.Itemstack, newTemp, true);

        // Also writes the attribute copy, so the fallback read in GetItemTemperature returns the
        // same value.
        ITreeAttribute tempAttr = slot.Itemstack.Attributes?.GetTreeAttribute("temperature");
        if (tempAttr != null)
            tempAttr.SetFloat("temperature", newTemp);
    }

    private bool IsLookingAtWater(IServerPlayer player)
    {
        if (sapi == null) return false;
        var blockSelection = player.CurrentBlockSelection;
        if (blockSelection == null) return false;

        var blockAtPos = sapi.World.BlockAccessor.GetBlock(blockSelection.Position);
        // The second lookup reads the fluid layer, which finds water sharing a position with a
        // solid block that the default lookup returns.
        var fluidBlock = sapi.World.BlockAccessor.GetBlock(blockSelection.Position, BlockLayersAccess.FluidOrSolid);
        if (IsWaterBlock(blockAtPos) || IsWaterBlock(fluidBlock))
        {
            return true;
        }
        else if (blockSelection.Face != null)
        {
            // Example: aiming at the top face of a submerged stone checks the block directly above
            // it.
            var offsetPos = blockSelection.Position.AddCopy(blockSelection.Face);
            var offsetBlock = sapi.World.BlockAccessor.GetBlock(offsetPos);
            var offsetFluid = sapi.World.BlockAccessor.GetBlock(offsetPos, BlockLayersAccess.FluidOrSolid);
            if (IsWaterBlock(offsetBlock) || IsWaterBlock(offsetFluid))
            {
                return true;
            }

        }
        return false;
    }

    private bool IsWaterBlock(Block block)
    {
        if (block == null) return false;

        // Robust detection:
        // - check BlockMaterial name
        // - check registry path patterns for 'water'
        try
        {
            var blockMaterial = block.BlockMaterial;
            // Compares the material's enum name; the try means any failure falls through to the
            // path checks.
            if (blockMaterial.ToString().Equals("Water", StringComparison.OrdinalIgnoreCase))
                return true;
        }
        catch { /* ignore */ }

        string path = block.Code?.Path ?? string.Empty;
        if (path.Equals("water", StringComparison.OrdinalIgnoreCase)) return true;
        // Example: a path such as "water-still-7" matches this prefix test.
        if (path.StartsWith("water-", StringComparison.OrdinalIgnoreCase)) return true;
        if (path.EndsWith("-water", StringComparison.OrdinalIgnoreCase)) return true;
        if (path.Contains("water-still", StringComparison.OrdinalIgnoreCase)) return true;
        if (path.Contains("water-flowing", StringComparison.OrdinalIgnoreCase)) return true;

        return false;
    }

    private bool IsLookingAtBarrelWithWater(IServerPlayer player)
    {
        if (sapi == null || !player.Entity.Controls.Sneak)
        {
            return false;
        }

        var blockSelection = player.CurrentBlockSelection;
        if (blockSelection == null) return false;

        var blockEntity = sapi.World.BlockAccessor.GetBlockEntity(blockSelection.Position);
        // Any block entity that is a container qualifies, not only barrels; a single stack whose
        // code path contains "waterportion" is enough.
        if (blockEntity is IBlockEntityContainer container)
        {
            foreach (var slot in container.Inventory)
            {
                if (slot.Itemstack?.Collectible?.Code?.Path?.Contains("waterportion", StringComparison.OrdinalIgnoreCase) == true)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool IsHoldingBucketWithWater(IServerPlayer player)
    {
        // This also requires sneaking. The bucket is held in the off hand, so the hot stack in the
        // active slot is the one quenched.
        if (sapi == null || !player.Entity.Controls.Sneak)
        {
            return false;
        }

        return player.InventoryManager?.OffhandHotbarSlot?.Itemstack?.Collectible?.Code?.Path?.Contains("bucket-water", StringComparison.OrdinalIgnoreCase) == true;
    }

    private Vec3d GetParticlePosition(IServerPlayer player, bool atBarrel, bool hasBucket)
    {
        var blockSelection = player.CurrentBlockSelection;
        if (blockSelection != null)
        {
            var blockFullPos = blockSelection.FullPosition;
            // With no face the normal is zero, so the hit point is used without the 0.02 nudge.
            var normal = blockSelection.Face != null ? blockSelection.Face.Normald : new Vec3d(0, 0, 0);
            return new Vec3d(
                blockFullPos.X + normal.X * 0.02,
                blockFullPos.Y + normal.Y * 0.02,
                blockFullPos.Z + normal.Z * 0.02
            );
        }

        // Use lower position when at barrel with water or holding bucket with water
        var playerPos = player.Entity?.Pos?.XYZ ?? new Vec3d(0, 0, 0);
        // This height offset applies only when nothing is selected; with a selection, the hit
        // point is used whatever the water source.
        double heightOffset = atBarrel || hasBucket ? 0.5 : 1.5;
        return playerPos.Add(0.5, heightOffset, 0.5);
    }

    private void SpawnSmokeParticles(Vec3d pos)
    {
        if (sapi == null) return;

        // Spawns one grey particle per call: saturation 0, brightness 180, fully opaque. Over a
        // life of 1.6 ± 0.4 s it fades linearly to transparent, grows, and rises through upward
        // velocity and negative gravity.
        AdvancedParticleProperties particleProps = new AdvancedParticleProperties
        {
            basePos = new Vec3d(pos.X, pos.Y, pos.Z),
            HsvaColor = new[] {
                NatFloat.createUniform(0f, 0f),
                NatFloat.createUniform(0f, 0f),
                NatFloat.createUniform(180f, 0f),
                NatFloat.createUniform(255f, 0f)
            },
            Velocity = new[] {
                NatFloat.createUniform(-0.02f, 0.015f),
                NatFloat.createUniform(0.06f, 0.03f),
                NatFloat.createUniform(-0.02f, 0.015f)
            },
            Size = NatFloat.createUniform(2f, 0.5f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.6f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -255f),
            LifeLength = NatFloat.createUniform(1.6f, 0.4f),
            Quantity = NatFloat.createUniform(1, 0),
            GravityEffect = NatFloat.createUniform(-0.002f, 0f),
            ParticleModel = EnumParticleModel.Quad,
            TerrainCollision = true,
            DieInAir = false,
            DieInLiquid = false,
            SwimOnLiquid = false,
            WindAffectednes = 0.2f
        };

        // Jitters the spawn point by up to 0.06 horizontally and 0.03 vertically around the base
        // position.
        particleProps.PosOffset = new[] {
            NatFloat.createUniform(0f, 0.06f),
            NatFloat.createUniform(0f, 0.03f),
            NatFloat.createUniform(0f, 0.06f)
        };

        sapi.World.SpawnParticles(particleProps);
    }

    private void PlaySizzleSound(IServerPlayer player)
    {
        if (sapi == null) return;

        var pos = player.Entity.Pos.XYZ;
        // Plays at the player's position with randomized pitch, an audible range of 16 blocks and
        // full volume.
        sapi.World.PlaySoundAt(
            new AssetLocation("sounds/sizzle.ogg"),
            pos.X, pos.Y, pos.Z,
            null, 
            true,
            16f,
            1.0f
        );
    }
}
