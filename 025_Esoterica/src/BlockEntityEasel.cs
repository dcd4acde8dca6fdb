/*
 * Runs an easel block that slowly turns painting materials into a masterpiece block item on the
 * server. A 100 ms tick checks the four input slots, which are classified by item code rather than
 * by slot position. It needs at least four sticks, one parchment, and a substance and a lore item
 * of the same type. While that holds and the output slot has room, elapsed time builds up to
 * maxPaintingTime; then the matching masterpiece goes to the output and the inputs are consumed.
 * Any change to an input slot restarts the timer. A right-click opens the inventory on the server
 * and sends packet 1000 so the client builds the dialog; progress reaches the client through tree
 * attributes after MarkDirty.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.API.Client;
using Vintagestory.GameContent;

namespace Esoterica;

/// <summary>
/// Holds a five-slot inventory and the painting progress. Crafting runs only on the server, and the
/// client only displays the dialog.
/// </summary>
public class BlockEntityEasel : BlockEntityOpenableContainer
{
    /// <summary>
    /// Created in the constructor and given its instance id later in Initialize, so code that runs
    /// before Initialize sees an inventory with no id.
    /// </summary>
    internal InventoryGeneric inventory;

    // Inventory slot indices
    private const int SLOT_STICKS = 0;
    /// <summary>
    /// The slot roles are not enforced: CanPaint and CreateMasterpiece scan slots 0 to SLOT_INK and
    /// classify each stack by its code, so any input can sit in any of those four slots.
    /// </summary>
    private const int SLOT_PARCHMENT = 1;
    private const int SLOT_SUBSTANCE = 2;
    private const int SLOT_INK = 3;
    private const int SLOT_OUTPUT = 4;

    // Painting state
    public float paintingTime = 0f;
    /// <summary>
    /// Compared against accumulated tick deltas. It is not saved in ToTreeAttributes, so only
    /// paintingTime survives a reload.
    /// </summary>
    public float maxPaintingTime = 30f;

    // Client-side dialog
    private GuiDialogEasel clientDialog;

    public override string InventoryClassName => "easel";
    public override InventoryBase Inventory => inventory;
    public virtual string DialogTitle => "Easel";

    public BlockEntityEasel()
    {
        // The inventory is created without a class name or instance id; LateInitialize supplies
        // the id once the position and API are known.
        inventory = new InventoryGeneric(5, null, null, null); // 5 slots: 0-3 inputs, 4 output
        // Subscribed before Api is set, so OnSlotModified must tolerate a null Api. A null Api
        // fails the "is ICoreClientAPI" test and skips the dialog update.
        inventory.SlotModified += OnSlotModified;
        // With a cap of one, any item left in the output slot leaves no remaining space, and
        // CanPaint then refuses to paint until a player takes it out.
        inventory[SLOT_OUTPUT].MaxSlotStackSize = 1; // Output slot holds a single item
    }

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        // The id "easel-" plus the block position ties the inventory to this block, so two easels
        // never share an id.
        inventory.LateInitialize("easel-" + Pos, api);
        // The listener runs on both sides, so OnGameTick itself returns early on the client.
        RegisterGameTickListener(OnGameTick, 100); // Check every 100ms
    }

    private void OnGameTick(float dt)
    {
        // Only the server advances progress; clients learn paintingTime from synced tree
        // attributes.
        if (Api.Side != EnumAppSide.Server)
        {
            return; // Only run on server
        }

        // Check if we can paint (materials present AND room in the output slot)
        bool canPaint = CanPaint();

        if (canPaint)
        {
            // With the default of 30 and ticks about 0.1 apart, a masterpiece takes roughly 300
            // valid ticks in a row.
            paintingTime += dt;

            // Spawn painting particles for visual feedback
            if (paintingTime > 0 && Api.World.Rand.NextDouble() < 0.3)
            {
                // Each valid tick has a 30% chance of particles, colored by the type that
                // GetMatchingLoreType finds.
                string loreType = GetMatchingLoreType();
                SpawnPaintingParticles(loreType);
            }

            // Create masterpiece when time is up
            if (paintingTime >= maxPaintingTime)
            {
                Api.Logger.Debug("Painting complete! Creating masterpiece...");
                CreateMasterpiece();
                // The reset happens even if CreateMasterpiece returned early, for example because
                // the masterpiece block was missing, so a failed attempt still restarts the full
                // wait.
                paintingTime = 0f;
            }

            // Marking dirty on every painting tick pushes the new paintingTime to clients, and
            // their FromTreeAttributes refreshes an open dialog.
            MarkDirty();
        }
        else
        {
            // Reset if we lose everything
            if (paintingTime > 0)
            {
                // Losing a requirement throws progress away rather than pausing it. The guard
                // avoids a dirty mark on every idle tick.
                paintingTime = 0f;
                MarkDirty();
            }
        }
    }

    /// <summary>
    /// Returns true only when the output has room and slots 0 to 3 together hold the required
    /// materials. It is evaluated every tick, so the requirements are rechecked continuously.
    /// </summary>
    private bool CanPaint()
    {
        // Can only paint if output slot is not full
        ItemStack output = inventory[SLOT_OUTPUT]?.Itemstack;
        // An empty output always has room. An occupied one, capped at one item, does not.
        if (output != null)
        {
            // Output slot is full - don't paint!
            if (inventory[SLOT_OUTPUT].GetRemainingSlotSpace(output) == 0)
            {
                return false;
            }
        }

        // Stick and parchment counts add up across slots, so two stacks of two sticks meet the
        // requirement of four.
        int sticksCount = 0;
        int parchmentCount = 0;
        string substanceType = null;
        string loreType = null;

        for (int i = 0; i <= SLOT_INK; i++)
        {
            ItemStack stack = inventory[i]?.Itemstack;
            if (stack == null) continue;

            // The checks run in order, so a stack whose code contains both "stick" and "parchment"
            // counts only as sticks. Substance is tested before lore, and a later slot of the same
            // kind overwrites an earlier one.
            if (IsStick(stack))
            {
                sticksCount += stack.StackSize;
            }
            else if (IsParchment(stack))
            {
                parchmentCount += stack.StackSize;
            }
            else
            {
                string substance = GetSubstanceType(stack);
                if (substance != null)
                {
                    substanceType = substance;
                }
                else
                {
                    string lore = GetLoreType(stack);
                    if (lore != null)
                    {
                        loreType = lore;
                    }
                }
            }
        }

        // Requirements: 4 sticks, 1 parchment, substance and lore that match
        if (sticksCount < 4) return false;
        if (parchmentCount < 1) return false;
        if (substanceType == null || loreType == null) return false;
        // For example, "subsaesoterica-heart" yields "heart" and "lore5-heart5" yields "heart", so
        // painting can proceed. A "moth" substance with a "heart" lore cannot.
        if (substanceType != loreType) return false;

        return true;
    }

    /// <summary>
    /// Called from the tick once the timer runs out. It rechecks the match, builds the item, places
    /// it, and only after placement succeeds consumes the inputs and plays effects.
    /// </summary>
    private void CreateMasterpiece()
    {
        // The match is recomputed here rather than passed in, so this uses the same slot scan and
        // last-wins rule as GetMatchingLoreType.
        string loreType = GetMatchingLoreType();
        if (loreType == null) return;

        // Create output item
        ItemStack masterpiece = GetMasterpiece(loreType);
        // A missing masterpiece block returns before anything is consumed, so the inputs survive.
        if (masterpiece == null) return;

        // Place in output slot
        if (inventory[SLOT_OUTPUT].Itemstack == null)
        {
            // The new stack is assigned directly to the empty output slot.
            inventory[SLOT_OUTPUT].Itemstack = masterpiece;
        }
        else if (inventory[SLOT_OUTPUT].Itemstack.Collectible.Equals(masterpiece.Collectible))
        {
            // Same collectible stacks up; a different item aborts before consumption.
            inventory[SLOT_OUTPUT].Itemstack.StackSize += masterpiece.StackSize;
        }
        else
        {
            return; // Output slot has different item
        }

        // Consume materials
        int sticksToConsume = 4;
        // Consumption also classifies stacks by content. Sticks are taken across slots until four
        // are gone. One parchment and one substance are taken from each matching stack. Lore items
        // are not taken.
        for (int i = 0; i <= SLOT_INK; i++)
        {
            ItemStack stack = inventory[i]?.Itemstack;
            if (stack == null) continue;

            // Once four sticks have been taken, later stick stacks are left alone, because the
            // quota check fails and they are neither parchment nor substance.
            if (IsStick(stack) && sticksToConsume > 0)
            {
                int toConsume = Math.Min(sticksToConsume, stack.StackSize);
                inventory[i].TakeOut(toConsume);
                sticksToConsume -= toConsume;
                inventory[i].MarkDirty();
            }
            else if (IsParchment(stack))
            {
                // Taken one at a time per parchment slot; CanPaint guarantees at least one exists.
                inventory[i].TakeOut(1);
                inventory[i].MarkDirty();
            }
            else if (GetSubstanceType(stack) != null)
            {
                inventory[i].TakeOut(1); // Consume 1 substance per masterpiece
                inventory[i].MarkDirty();
            }
        }

        // Marks the output slot changed so the new masterpiece is synced along with the emptied
        // input slots.
        inventory[SLOT_OUTPUT].MarkDirty();

        // Play sound
        Api.World.PlaySoundAt(new AssetLocation("game:sounds/effect/writing"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 16);

        // Spawn completion particles
        SpawnCompletionParticles(loreType);

        // This debug line repeats the one GetMasterpiece already logs for the same creation.
        Api.Logger.Debug("Easel: Created masterpiece-" + loreType);
    }

    /// <summary>
    /// Tests the collectible, so both blocks and items whose code path contains "stick" count, in
    /// any domain.
    /// </summary>
    private bool IsStick(ItemStack stack)
    {
        if (stack?.Collectible == null || stack.Collectible.Code == null) return false;
        return stack.Collectible.Code.Path?.Contains("stick") == true;
    }

    /// <summary>
    /// Uses stack.Item, so only items (not blocks) whose path contains "parchment" match, in any
    /// domain.
    /// </summary>
    private bool IsParchment(ItemStack stack)
    {
        if (stack?.Item == null || stack.Item.Code == null) return false;
        return stack.Item.Code.Path?.Contains("parchment") == true;
    }

    /// <summary>
    /// Accepts only items in the esoterica domain whose path starts with "subsaesoterica-", and
    /// returns the rest of the path as the type.
    /// </summary>
    private string GetSubstanceType(ItemStack stack)
    {
        if (stack?.Item == null || stack.Item.Code == null) return null;
        if (stack.Item.Code.Domain != "esoterica") return null;

        string path = stack.Item.Code.Path;
        if (path != null && path.StartsWith("subsaesoterica-"))
        {
            // The prefix is 15 characters long, so "subsaesoterica-winter" gives "winter".
            return path.Substring(15); // Remove "subsaesoterica-"
        }

        return null;
    }

/// <summary>
/// Accepts esoterica items of tiers 4 to 7 whose path starts with "loreN-" and ends with the same
/// digit N, and returns the text between them. Other tiers return null.
/// </summary>
private string GetLoreType(ItemStack stack)
{
    if (stack?.Item == null || stack.Item.Code == null) return null;
    if (stack.Item.Code.Domain != "esoterica") return null;

    string path = stack.Item.Code.Path;
    if (path != null)
    {
        // Check for all lore types with tier ending: lore4-TYPE4, lore5-TYPE5, etc.
        if ((path.StartsWith("lore4-") && path.EndsWith("4")) ||
            (path.StartsWith("lore5-") && path.EndsWith("5")) ||
            (path.StartsWith("lore6-") && path.EndsWith("6")) ||
            (path.StartsWith("lore7-") && path.EndsWith("7")))
        {
            // Extract the type from the middle
            // lore5-heart5 -> we want "heart"
            // Find the first hyphen, then extract until the last digit
            int firstHyphen = path.IndexOf('-');
            // Only the final character is treated as the tier digit, so exactly one trailing
            // character is dropped.
            int lastDigit = path.Length - 1;

            // For "lore5-heart5" the length is 12, firstHyphen is 4 and lastDigit is 11, so
            // Substring(5, 6) returns "heart". The guard rejects a path such as "lore5-5", where
            // nothing lies between the hyphen and the last digit.
            if (firstHyphen > 0 && lastDigit > firstHyphen)
            {
                // Extract characters between first hyphen and last digit
                return path.Substring(firstHyphen + 1, lastDigit - firstHyphen - 1);
            }
        }
    }

    return null;
}

    /// <summary>
    /// Unlike CanPaint, each stack is tested for both substance and lore independently, with the
    /// last slot of each kind winning. It returns the shared type, or null if either is missing or
    /// they differ.
    /// </summary>
    private string GetMatchingLoreType()
    {
        // Find substance type
        string substance = null;
        string lore = null;

        for (int i = 0; i <= SLOT_INK; i++)
        {
            ItemStack stack = inventory[i]?.Itemstack;
            if (stack == null) continue;

            string sub = GetSubstanceType(stack);
            if (sub != null)
            {
                substance = sub;
            }

            string loreItem = GetLoreType(stack);
            if (loreItem != null)
            {
                lore = loreItem;
            }
        }

        // Substance and lore must be of the same type
        if (substance != null && substance == lore)
        {
            // A null lore can never equal a non-null substance, so this single comparison also
            // covers a missing lore item.
            return substance;
        }

        return null;
    }

    /// <summary>
    /// Maps a type to the block esoterica:masterpiece-{type}-north, so "heart" looks up
    /// masterpiece-heart-north. It returns one block item, or null if the block is not registered
    /// or the lookup throws.
    /// </summary>
    private ItemStack GetMasterpiece(string loreType)
{
    try
    {
        // Get the north-facing masterpiece block
        AssetLocation blockCode = new AssetLocation("esoterica", $"masterpiece-{loreType}-north");
        // An unknown code yields null here, which the next check turns into a logged warning
        // rather than an empty stack.
        Block masterpieceBlock = Api.World.GetBlock(blockCode);

        if (masterpieceBlock == null)
        {
            Api.Logger.Warning($"Easel: Could not find block: {blockCode}");
            return null;
        }

        Api.Logger.Debug("Easel: Created masterpiece-" + loreType);
        
        return new ItemStack(masterpieceBlock, 1);
    }
    catch (Exception ex)
    {
        // Swallowed into a logged error and a null result, so the tick continues and
        // CreateMasterpiece consumes nothing.
        Api.Logger.Error("GetMasterpiece crashed: " + ex.Message);
        return null;
    }
}

    /// <summary>
    /// Called from the server tick. Particles spawned on the server with no player argument are
    /// sent to nearby clients.
    /// </summary>
    private void SpawnPaintingParticles(string loreType)
    {
        // A null type means there is nothing to color, so no particles are produced.
        if (Api.Side != EnumAppSide.Server || loreType == null) return;
        
        // Color based on lore type
        int color = GetColorForType(loreType);
        
        // Spawn color droplets on left face
        var colorDroplets = new SimpleParticleProperties
        {
            MinPos = new Vec3d(Pos.X + 0.3, Pos.Y + 0.5, Pos.Z + 0.3),
            AddPos = new Vec3d(0.4, 0.3, 0.4),
            MinVelocity = new Vec3f(-0.05f, -0.1f, -0.05f),
            AddVelocity = new Vec3f(0.1f, 0.05f, 0.1f),
            MinSize = 0.05f,
            MaxSize = 0.15f,
            GravityEffect = 0.3f,
            LifeLength = 1.5f,
            MinQuantity = 1,
            AddQuantity = 2,
            ShouldDieInLiquid = true,
            WithTerrainCollision = true,
            ParticleModel = EnumParticleModel.Quad,
            Color = color,
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.5f),
        };
        
        // The first burst falls from the lower middle of the block with gravity and collides with
        // terrain.
        Api.World.SpawnParticles(colorDroplets, null);
        
        // Spawn splash on canvas (top area)
        var canvasSplash = new SimpleParticleProperties
        {
            MinPos = new Vec3d(Pos.X + 0.35, Pos.Y + 1.4, Pos.Z + 0.1),
            AddPos = new Vec3d(0.5, 0.4, 0.15),
            MinVelocity = new Vec3f(-0.15f, 0.05f, -0.05f),
            AddVelocity = new Vec3f(0.3f, 0.1f, 0.1f),
            MinSize = 0.08f,
            MaxSize = 0.2f,
            GravityEffect = 0.1f,
            LifeLength = 2.0f,
            MinQuantity = 2,
            AddQuantity = 3,
            ShouldDieInLiquid = false,
            WithTerrainCollision = false,
            ParticleModel = EnumParticleModel.Quad,
            Color = color,
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.8f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f)
        };
        
        // Canvas splashes start about 1.4 blocks up near one z edge; the next group mirrors them
        // at the opposite z edge.
        Api.World.SpawnParticles(canvasSplash, null);
        
        // Spawn splash on other side of canvas
        var otherSideSplash = new SimpleParticleProperties
        {
            MinPos = new Vec3d(Pos.X + 0.35, Pos.Y + 1.4, Pos.Z + 0.75),
            AddPos = new Vec3d(0.5, 0.4, 0.15),
            MinVelocity = new Vec3f(-0.15f, 0.05f, -0.05f),
            AddVelocity = new Vec3f(0.3f, 0.1f, 0.1f),
            MinSize = 0.08f,
            MaxSize = 0.2f,
            GravityEffect = 0.1f,
            LifeLength = 2.0f,
            MinQuantity = 2,
            AddQuantity = 3,
            ShouldDieInLiquid = false,
            WithTerrainCollision = false,
            ParticleModel = EnumParticleModel.Quad,
            Color = color,
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.8f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f)
        };
        
        Api.World.SpawnParticles(otherSideSplash, null);
        
        // Occasional drips on sides
        if (Api.World.Rand.NextDouble() < 0.15)
        {
            // Drips on the two z faces move along +x, and the pair on the x faces moves along +z.
            // Each pair has its own independent 15% roll per call.
            var northDrips = new SimpleParticleProperties
            {
                MinPos = new Vec3d(Pos.X + 0.3, Pos.Y + 1.5, Pos.Z + 0.08),
                AddPos = new Vec3d(0.1, 0.3, 0.05),
                MinVelocity = new Vec3f(0.2f, 0, 0),
                AddVelocity = new Vec3f(0.3f, 0.05f, 0.02f),
                MinSize = 0.12f,
                MaxSize = 0.25f,
                GravityEffect = 0.05f,
                LifeLength = 1.2f,
                MinQuantity = 3,
                AddQuantity = 4,
                ShouldDieInLiquid = false,
                WithTerrainCollision = false,
                ParticleModel = EnumParticleModel.Quad,
                Color = color,
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1.2f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.1f)
            };
            
            Api.World.SpawnParticles(northDrips, null);
            
            var southDrips = new SimpleParticleProperties
            {
                MinPos = new Vec3d(Pos.X + 0.3, Pos.Y + 1.5, Pos.Z + 0.87),
                AddPos = new Vec3d(0.1, 0.3, 0.05),
                MinVelocity = new Vec3f(0.2f, 0, 0),
                AddVelocity = new Vec3f(0.3f, 0.05f, 0.02f),
                MinSize = 0.12f,
                MaxSize = 0.25f,
                GravityEffect = 0.05f,
                LifeLength = 1.2f,
                MinQuantity = 3,
                AddQuantity = 4,
                ShouldDieInLiquid = false,
                WithTerrainCollision = false,
                ParticleModel = EnumParticleModel.Quad,
                Color = color,
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1.2f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.1f)
            };
            
            Api.World.SpawnParticles(southDrips, null);
        }
        
        // An independent roll, so both drip pairs, either one, or neither can appear on the same
        // tick.
        if (Api.World.Rand.NextDouble() < 0.15)
        {
            var westDrips = new SimpleParticleProperties
            {
                MinPos = new Vec3d(Pos.X + 0.08, Pos.Y + 1.5, Pos.Z + 0.3),
                AddPos = new Vec3d(0.05, 0.3, 0.1),
                MinVelocity = new Vec3f(0f, 0f, 0.2f),
                AddVelocity = new Vec3f(0.02f, 0.05f, 0.3f),
                MinSize = 0.12f,
                MaxSize = 0.25f,
                GravityEffect = 0.05f,
                LifeLength = 1.2f,
                MinQuantity = 3,
                AddQuantity = 4,
                ShouldDieInLiquid = false,
                WithTerrainCollision = false,
                ParticleModel = EnumParticleModel.Quad,
                Color = color,
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1.2f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.1f)
            };
            
            Api.World.SpawnParticles(westDrips, null);

            var eastDrips = new SimpleParticleProperties
            {
                MinPos = new Vec3d(Pos.X + 0.87, Pos.Y + 1.5, Pos.Z + 0.3),
                AddPos = new Vec3d(0.05, 0.3, 0.1),
                MinVelocity = new Vec3f(0f, 0f, 0.2f),
                AddVelocity = new Vec3f(0.02f, 0.05f, 0.3f),
                MinSize = 0.12f,
                MaxSize = 0.25f,
                GravityEffect = 0.05f,
                LifeLength = 1.2f,
                MinQuantity = 3,
                AddQuantity = 4,
                ShouldDieInLiquid = false,
                WithTerrainCollision = false,
                ParticleModel = EnumParticleModel.Quad,
                Color = color,
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1.2f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.1f)
            };
            
            Api.World.SpawnParticles(eastDrips, null);
        }
    }

    /// <summary>
    /// Unlike SpawnPaintingParticles, this has no null check on the type; a null type falls through
    /// GetColorForType's switch to the grey default.
    /// </summary>
    private void SpawnCompletionParticles(string loreType)
    {
        if (Api.Side != EnumAppSide.Server) return;
        
        // The type color is used for the large burst, and a fixed translucent white is used for
        // the smaller one.
        int color = GetColorForType(loreType);
        
        // Big burst of color
        var colorBurst = new SimpleParticleProperties
        {
            MinPos = new Vec3d(Pos.X + 0.2, Pos.Y + 0.6, Pos.Z + 0.2),
            AddPos = new Vec3d(0.6, 0.4, 0.6),
            MinVelocity = new Vec3f(-0.3f, 0.2f, -0.3f),
            AddVelocity = new Vec3f(0.6f, 0.4f, 0.6f),
            MinSize = 0.1f,
            MaxSize = 0.3f,
            GravityEffect = -0.05f,
            LifeLength = 2.5f,
            MinQuantity = 20,
            AddQuantity = 15,
            ShouldDieInLiquid = false,
            WithTerrainCollision = false,
            ParticleModel = EnumParticleModel.Quad,
            Color = color,
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f)
        };
        
        Api.World.SpawnParticles(colorBurst, null);
        
        // White burst
        var whiteBurst = new SimpleParticleProperties
        {
            MinPos = new Vec3d(Pos.X + 0.3, Pos.Y + 0.7, Pos.Z + 0.3),
            AddPos = new Vec3d(0.4, 0.3, 0.4),
            MinVelocity = new Vec3f(-0.1f, 0.1f, -0.1f),
            AddVelocity = new Vec3f(0.2f, 0.2f, 0.2f),
            MinSize = 0.05f,
            MaxSize = 0.2f,
            GravityEffect = 0f,
            LifeLength = 2f,
            MinQuantity = 10,
            AddQuantity = 10,
            ShouldDieInLiquid = false,
            WithTerrainCollision = false,
            ParticleModel = EnumParticleModel.Quad,
            Color = ColorUtil.ToRgba(255, 255, 255, 200),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.3f)
        };
        
        Api.World.SpawnParticles(whiteBurst, null);
    }

    /// <summary>
    /// Every color is fully opaque. Types outside the nine listed, including null, get grey.
    /// </summary>
    private int GetColorForType(string type)
    {
        switch (type)
        {
            case "heart": return ColorUtil.ToRgba(255, 255, 100, 120);
            case "edge": return ColorUtil.ToRgba(255, 150, 250, 170);
            case "forge": return ColorUtil.ToRgba(255, 255, 140, 60);
            case "grail": return ColorUtil.ToRgba(255, 255, 50, 90);
            case "knock": return ColorUtil.ToRgba(255, 235, 60, 235);
            case "lantern": return ColorUtil.ToRgba(255, 255, 220, 100);
            case "moth": return ColorUtil.ToRgba(255, 200, 200, 240);
            case "history": return ColorUtil.ToRgba(255, 180, 140, 100);
            case "winter": return ColorUtil.ToRgba(255, 150, 200, 255);
            default: return ColorUtil.ToRgba(255, 200, 200, 200); // Default grey
        }
    }

    /// <summary>
    /// Fires on both sides whenever any slot changes, including changes made by the painting
    /// itself.
    /// </summary>
    private void OnSlotModified(int slotId)
    {
        // Refreshes an open client dialog with whatever progress was last synced.
        if (Api is ICoreClientAPI)
        {
            clientDialog?.Update(paintingTime, maxPaintingTime);
        }

        // Only input slots reset progress, so taking the masterpiece out of the output does not
        // disturb a painting in progress. Consuming inputs in CreateMasterpiece also lands here
        // and resets the timer again.
        if (slotId < SLOT_OUTPUT)
        {
            paintingTime = 0f;
            MarkDirty();
        }
    }

    /// <summary>
    /// Always returns true so the click counts as handled on both sides. Only the server opens the
    /// inventory and tells the client to show the dialog.
    /// </summary>
    public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
    {
        // The packet goes to the clicking player only. The server-side OpenInventory lets that
        // player's slot clicks be accepted.
        if (Api.World is IServerWorldAccessor)
        {
            ((ICoreServerAPI)Api).Network.SendBlockEntityPacket((IServerPlayer)byPlayer, Pos, 1000);
            byPlayer.InventoryManager.OpenInventory(inventory);
            MarkDirty();
        }
        return true;
    }

    /// <summary>
    /// Packet 1000 is the open signal sent by OnPlayerRightClick; other ids are ignored here.
    /// </summary>
    public override void OnReceivedServerPacket(int packetId, byte[] data)
    {
        if (packetId == 1000)
        {
            // An already open dialog is kept, so repeated right-clicks do not stack windows.
            if (clientDialog == null || !clientDialog.IsOpened())
            {
                clientDialog = new GuiDialogEasel(DialogTitle, Inventory, Pos, Api as ICoreClientAPI);
                clientDialog.TryOpen();
                // Clearing the reference on close lets the next open request build a fresh dialog.
                clientDialog.OnClosed += () =>
                {
                    clientDialog = null;
                };
                clientDialog.Update(paintingTime, maxPaintingTime);
            }
        }
    }

    /// <summary>
    /// Ids below 1000 are inventory actions from the dialog, and the close id releases the player's
    /// hold on the inventory.
    /// </summary>
    public override void OnReceivedClientPacket(IPlayer player, int packetId, byte[] data)
    {
        if (packetId < 1000)
        {
            Inventory.InvNetworkUtil.HandleClientPacket(player, packetId, data);
            // Marking the chunk modified makes sure the changed inventory gets saved with it.
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos).MarkModified();
        }

        if (packetId == (int)EnumBlockEntityPacketId.Close)
        {
            if (player.InventoryManager != null)
            {
                player.InventoryManager.CloseInventory(Inventory);
            }
        }
    }

    /// <summary>
    /// Runs on load and on each client sync after MarkDirty, and reads back the keys written by
    /// ToTreeAttributes.
    /// </summary>
    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessor)
    {
        base.FromTreeAttributes(tree, worldAccessor);

        // Load inventory
        Inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
        // Api is null when loading happens before Initialize, so the post-load step runs only once
        // the world is available.
        if (Api != null)
        {
            Inventory.AfterBlocksLoaded(Api.World);
        }

        // Load painting time
        paintingTime = tree.GetFloat("paintingTime", 0f);

        // Update UI if open (client only)
        if (Api?.Side == EnumAppSide.Client && clientDialog != null)
        {
            clientDialog.Update(paintingTime, maxPaintingTime);
        }
    }

    /// <summary>
    /// Writes the inventory under "inventory" and the progress under "paintingTime", matching the
    /// reads in FromTreeAttributes.
    /// </summary>
    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);

        // Save inventory
        ITreeAttribute invtree = new TreeAttribute();
        Inventory.ToTreeAttributes(invtree);
        tree["inventory"] = invtree;

        // Save painting time
        tree.SetFloat("paintingTime", paintingTime);
    }

    /// <summary>
    /// Closing the dialog here keeps a client window from outliving the block it edits.
    /// </summary>
    public override void OnBlockRemoved()
    {
        clientDialog?.TryClose();
        base.OnBlockRemoved();
    }

    /// <summary>
    /// Same as removal: an unloaded easel must not leave its dialog open.
    /// </summary>
    public override void OnBlockUnloaded()
    {
        clientDialog?.TryClose();
        base.OnBlockUnloaded();
    }
}
