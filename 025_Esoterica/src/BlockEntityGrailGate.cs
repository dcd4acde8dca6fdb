/*
 * Runs a block that, while a ten-block frame around a stored corner is intact, drips particles on
 * the client and on the server adds one litre of the red honey portion item to a container
 * directly below every five seconds. Initialize picks the side: the client registers a 50 ms
 * particle tick, while the server reshapes a 'ucontents' attribute on the block entity below once
 * and registers the fill tick. Each fill tick tries the block's own liquid logic, then single bowl
 * or bucket stacks in the block entity's inventory, then dropped bowl or bucket items, and stops
 * at the first success. The corner and axis come from SetGateData and persist through the tree
 * attribute methods. The reflection search and stack helpers below read or write a 'contents' item
 * stack in one-litre steps.
 */
using System;
using System.Reflection;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using Vintagestory.GameContent;

namespace Esoterica
{
    /// <summary>
    /// Grail gate - blood waterfall that fills containers with some amount of red honey every few seconds
    /// </summary>
    public class BlockEntityGrailGate : BlockEntity
    {
        /// <summary>
        /// Bottom corner of the gate frame; IsGateFrameIntact walks up to three blocks up and two
        /// sideways from it. It stays null until SetGateData runs or FromTreeAttributes finds a
        /// saved 'cornerX', and while it is null the frame counts as broken on both sides.
        /// </summary>
        private BlockPos cornerPos;
        /// <summary>
        /// Chooses the frame's horizontal direction: EnumAxis.Z lays the three-wide rows along X,
        /// and any other value lays them along Z. It is saved as an int next to the corner.
        /// </summary>
        private EnumAxis axis;
        /// <summary>
        /// Id of the client-side 50 ms particle listener; zero means none was registered, which
        /// OnBlockRemoved and OnBlockUnloaded test before unregistering.
        /// </summary>
        private long particleTickListener;
        /// <summary>
        /// Id of the server-side fill listener; like the particle id, zero means nothing to
        /// unregister.
        /// </summary>
        private long fillTickListener;
        
        /// <summary>
        /// Particle template built once on the client and reused by every spawn call;
        /// SpawnBloodParticles overwrites its MinPos and AddPos each tick, so between ticks it
        /// holds the last spawn position.
        /// </summary>
        private SimpleParticleProperties bloodParticles;

        /// <summary>
        /// Fill period: 5000 ms gives at most twelve fill attempts per minute, and each attempt
        /// adds at most one litre.
        /// </summary>
        private const int FILL_INTERVAL_MS = 5000;
        private const int LITRES_PER_FILL = 1;
        /// <summary>
        /// Items-per-litre value used when the red honey item has no containable props; with it one
        /// litre is 100 items and the ten-litre cap is 1000 items.
        /// </summary>
        private const float FALLBACK_ITEMS_PER_LITRE = 100f;

        /// <summary>
        /// Sets up side-specific work once the base class has attached the API; the client and
        /// server branches exclude each other, so each instance registers one listener, either the
        /// particle tick or the fill tick.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            // base.Initialize sets the Api property that the listeners and log calls below read.
            base.Initialize(api);

            // Initialize client-side particle effects
            if (api.Side == EnumAppSide.Client)
            {
                // The template has to exist before the first particle tick, because
                // SpawnBloodParticles writes into it without checking for null.
                InitializeBloodParticles();
                particleTickListener = RegisterGameTickListener(SpawnBloodParticles, 50); // Every 50ms for smooth particles
            }

            // Initialize server-side filling
            if (api.Side == EnumAppSide.Server)
            {
                // Attempt to sanitize existing container contents (removes malformed watched attributes)
                try
                {
                    // Runs once before any fill, so the container below has its 'ucontents'
                    // attribute reshaped before this gate writes to it; an exception here is only
                    // logged, so the fill listener is still registered.
                    SanitizeBelowContainer();
                }
                catch (Exception ex)
                {
                    Api.Logger.Warning("SanitizeBelowContainer threw: " + ex.ToString());
                }
                // Every call repeats the full frame and container check, so a broken frame is
                // noticed on the next tick, at most about five seconds later.
                fillTickListener = RegisterGameTickListener(TryFillContainer, FILL_INTERVAL_MS);
            }

            // Logged on both sides; cornerPos may still be null here when no corner has been set
            // or loaded yet.
            Api.Logger.Debug($"GrailGate initialized at {Pos}, corner: {cornerPos}, axis: {axis}");
        }

        /// <summary>
        /// Builds the particle template. The constructor values are only a base: sizes, life,
        /// gravity and collision are reassigned below, so the later lines decide the real look, for
        /// example a size of 0.15 to 0.25 instead of the constructor's 0.5 to 1.0.
        /// </summary>
        private void InitializeBloodParticles()
        {
            // Create a simple blood particle effect
            bloodParticles = new SimpleParticleProperties(
                1.0f, 3.0f, // min/max quantity per spawn
                ColorUtil.ToRgba(200, 139, 0, 0), // dark red blood color
                new Vec3d(Pos.X + 0.5, Pos.Y + 1.0, Pos.Z + 0.5), // min position
                new Vec3d(Pos.X + 0.5, Pos.Y + 1.0, Pos.Z + 0.5), // max position
                new Vec3f(-0.02f, -0.5f, -0.02f), // min velocity - fall down
                new Vec3f(0.02f, -0.3f, 0.02f), // max velocity
                0.5f, // life length
                0.1f, // grav strength
                0.5f, // min size
                1.0f,  // max size
                EnumParticleModel.Quad // particle model
            );

            bloodParticles.MinSize = 0.15f;
            bloodParticles.MaxSize = 0.25f;
            // Applies a linear change of -0.02 to size over each particle's life, so drops shrink
            // a little as they fall.
            bloodParticles.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.02f);
            // Base life of 2.5 plus up to 1 more gives each particle roughly 2.5 to 3.5 seconds,
            // replacing the constructor's 0.5.
            bloodParticles.LifeLength = 2.5f;
            bloodParticles.addLifeLength = 1f;
            // Full gravity together with terrain collision makes drops fall and land on blocks
            // below, instead of the constructor's weak 0.1 gravity.
            bloodParticles.GravityEffect = 1f;
            bloodParticles.WithTerrainCollision = true;
            bloodParticles.ParticleModel = EnumParticleModel.Quad;
            // Both liquid flags are off, so particles neither vanish nor float when they reach a
            // liquid.
            bloodParticles.ShouldDieInLiquid = false;
            bloodParticles.ShouldSwimOnLiquid = false;
        }

        /// <summary>
        /// Called every 50 ms on the client, about twenty times a second. It rechecks the frame on
        /// each call, so particles stop as soon as a frame block is gone and start again if it is
        /// put back.
        /// </summary>
        private void SpawnBloodParticles(float dt)
        {
            // Guard for a call on the server, where the particle template was never built.
            if (Api.Side != EnumAppSide.Client) return;

            // Only show particles if gate frame is intact
            if (!IsGateFrameIntact(Api.World)) return;

            // Spawn blood pebbles at the plug hole area
            var spawnPos = new Vec3d(
                Pos.X + 0.35 + Api.World.Rand.NextDouble() * 0.3, // slight horizontal variation
                Pos.Y + 0.95, // near the bottom
                Pos.Z + 0.35 + Api.World.Rand.NextDouble() * 0.3
            );

            // X and Z are drawn from 0.35 to 0.65 inside the block, so a random value of 0.5 puts
            // the drop at the block's centre, and Y sits 0.95 up; AddPos then spreads each
            // particle by up to 0.1 more on X and Z and 0.05 on Y.
            bloodParticles.MinPos = spawnPos;
            bloodParticles.AddPos = new Vec3d(0.1, 0.05, 0.1); // slight spawn variation

            // The number of particles per call comes from the template's quantity range of one to
            // three.
            Api.World.SpawnParticles(bloodParticles);
        }

        /// <summary>
        /// Server fill tick. After confirming the frame, it looks one block down and adds one litre
        /// of red honey through the first route that accepts it, returning right after that
        /// success, so each tick fills at most one container. The outer catch logs any exception
        /// and leaves the listener in place for the next interval.
        /// </summary>
        private void TryFillContainer(float dt)
        {
            try
            {
                // The listener is registered only on the server, and this guard keeps the method
                // inert anywhere else.
                if (Api.Side != EnumAppSide.Server) return;

                // Check if gate frame is still intact - if not, remove the gate block
                if (!IsGateFrameIntact(Api.World))
                {
                    Api.Logger.Debug($"Grail gate frame broken at {Pos}, removing gate block.");
                    // Block id 0 replaces the gate with air. A null cornerPos also fails the frame
                    // check, so SetGateData has to run before the first fill tick, or a gate
                    // without corner data is removed here.
                    Api.World.BlockAccessor.SetBlock(0, Pos); // Set to air
                    return;
                }

                // Check for container directly below
                BlockPos containerPos = Pos.DownCopy();
                // Only a null block stops the tick here; any other block, including one without
                // container logic, continues to the later routes and ends in the dropped-item
                // search.
                Block containerBlock = Api.World.BlockAccessor.GetBlock(containerPos);
                if (containerBlock == null) return;

                Api.Logger.Debug($"Attempting to fill container at {containerPos}, block: {containerBlock.Code?.Path}");

                // Get red honey portion item
                Item redHoney = Api.World.GetItem(new AssetLocation("esoterica:redhoneyportion"));
                // A missing item registration stops every route, and the error is logged again on
                // each tick.
                if (redHoney == null)
                {
                    Api.Logger.Error("Could not find redhoneyportion item!");
                    return;
                }

                // Get container capacity and create red honey stack with a reasonable amount
                var props = BlockLiquidContainerBase.GetContainableProps(new ItemStack(redHoney));
                // The honey's own props set the litre size, truncated to int; without props 100
                // items make a litre. For example, ItemsPerLitre 100 gives one-litre stacks of 100
                // items and a ten-litre cap of 1000.
                int itemsPerLitre = props != null ? (int)props.ItemsPerLitre : (int)FALLBACK_ITEMS_PER_LITRE;
                int containerCapacity = itemsPerLitre * 10; // Bowls and buckets alike hold ten litres
                int honeyAmount = itemsPerLitre;

                // Try method 1: Use the game's proper liquid filling logic
                if (containerBlock is BlockLiquidContainerBase liquidContainer)
                {
                    Api.Logger.Debug("Block is a liquid container, using TryPutLiquid");

                    // Create red honey stack (1 liter)
                    ItemStack redHoneyStack = new ItemStack(redHoney, itemsPerLitre);
                    // Resolving links the new stack to its item in this world before the container
                    // receives it.
                    redHoneyStack.ResolveBlockOrItem(Api.World);

                    // Try to put the red honey into the container (1 liter at a time)
                    int putAmount = liquidContainer.TryPutLiquid(containerPos, redHoneyStack, itemsPerLitre / itemsPerLitre);
                    if (putAmount > 0)
                    {
                        Api.Logger.Debug($"Successfully added {putAmount} litres to liquid container at {containerPos}");
                        // Both the block entity and the block are marked, so the new level is
                        // synced and the block redrawn.
                        Api.World.BlockAccessor.MarkBlockEntityDirty(containerPos);
                        Api.World.BlockAccessor.MarkBlockDirty(containerPos);
                        return;
                    }
                }

                // Try method 2: Check block entity for an inventory
                BlockEntity blockEntity = Api.World.BlockAccessor.GetBlockEntity(containerPos);
                // The inventory route only applies to block entities that expose an inventory
                // through IBlockEntityContainer; any other block entity goes straight on to the
                // dropped-item search.
                if (blockEntity != null)
                {
                    // Prefer an explicit IInventory implementation
                    if (blockEntity is IBlockEntityContainer container && container.Inventory != null)
                    {
                        Api.Logger.Debug($"Found IBlockEntityContainer at {containerPos}");

                        // Look for empty item containers (like wooden buckets without liquid)
                        for (int i = 0; i < container.Inventory.Count; i++)
                        {
                            ItemSlot slot = container.Inventory[i];
                            // Empty slots are skipped, and together with the size check below this
                            // means only single-item stacks are tried.
                            if (slot == null || slot.Empty || slot.Itemstack == null) continue;
                            ItemStack existingStack = slot.Itemstack;
                            // Items with containable props of their own are liquids rather than
                            // holders and are rejected. Of the rest, only code paths containing
                            // 'bowl' or 'bucket' anywhere pass.
                            var slotProps = BlockLiquidContainerBase.GetContainableProps(existingStack);

                            // Accept any item whose code includes 'bowl' or 'bucket', but not liquid items that have props themselves
                            if (slotProps != null || (!existingStack.Collectible.Code.Path.Contains("bowl") && !existingStack.Collectible.Code.Path.Contains("bucket"))) {
                                Api.Logger.Debug($"Slot {i} item {existingStack.Collectible.Code} cannot hold liquid");
                                continue;
                            }

                            // Stacks of two or more are skipped, because contents stored on a
                            // stack would apply to every item in it.
                            if (existingStack.StackSize > 1) continue;

                            Api.Logger.Debug($"Slot {i} has container item: {existingStack.Collectible.Code}");

                            if (existingStack.Attributes == null)
                            {
                                // Creating Attributes first keeps the attribute fallback in
                                // GetContents and SetContents from reaching a null tree.
                                existingStack.Attributes = new TreeAttribute();
                            }

                            // Check if container already has contents
                            ItemStack contents = null;
                            try
                            {
                                // GetContents prefers the holder's own GetContent and falls back
                                // to the 'contents' attribute; if it throws, contents stays null
                                // and the container is filled as if empty.
                                contents = GetContents(existingStack);
                            }
                            catch
                            {
                                // Attribute doesn't exist, which is fine
                            }

                            if (contents == null)
                            {
                                // Empty container - add red honey using proper liquid attributes
                                ItemStack redHoneyStack = new ItemStack(redHoney, itemsPerLitre);
                                redHoneyStack.ResolveBlockOrItem(Api.World);
                                // SetContents stores through the holder's SetContent when the item
                                // is a liquid container block and into the 'contents' attribute
                                // otherwise, the same place GetContents reads on the next tick.
                                SetContents(existingStack, redHoneyStack);
                                
                                // Slot, block entity and block are all marked, so the changed
                                // stack is saved and sent to clients.
                                slot.MarkDirty();
                                blockEntity.MarkDirty(true);
                                Api.World.BlockAccessor.MarkBlockDirty(containerPos);

                                Api.Logger.Debug($"Added {itemsPerLitre} red honey to empty container in slot {i}");
                                return;
                            }
                            else if (contents.Collectible?.Code?.Path == redHoney.Code.Path)
                            {
                                // Container has red honey - add more
                                int space = containerCapacity - contents.StackSize;
                                // Only code paths are compared, so honey is topped up up to ten
                                // litres. With 100 per litre and 950 inside, space is 50, so 50
                                // are added to reach 1000; at 1000 the slot is logged as full and
                                // the loop moves to the next slot.
                                if (space > 0)
                                {
                                    int addAmount = Math.Min(itemsPerLitre, space);
                                    // The stack read through GetContents is changed and then
                                    // stored through SetContents, so the stored value matches
                                    // whichever storage the holder uses.
                                    contents.StackSize += addAmount;
                                    SetContents(existingStack, contents);
                                    
                                    slot.MarkDirty();
                                    blockEntity.MarkDirty(true);
                                    Api.World.BlockAccessor.MarkBlockDirty(containerPos);

                                    Api.Logger.Debug($"Added {addAmount} red honey to slot {i}, new total: {contents.StackSize}");
                                    return;
                                }
                                else
                                {
                                    Api.Logger.Debug($"Slot {i} container is full");
                                }
                            }
                            else
                            {
                                Api.Logger.Debug($"Slot {i} container has different liquid: {contents.Collectible?.Code?.Path}");
                            }
                        } // for slots

                        // Reached when every slot was skipped, full or holding another liquid;
                        // control then falls through to the dropped-item search.
                        Api.Logger.Debug("No suitable containers found in inventory");
                    } // IBlockEntityContainer with inventory
                } // handled block entity inventories

                // If no slot-based containers were found, try dropped item entities near the container
                Vec3d center = containerPos.ToVec3d().Add(0.5, 0.5, 0.5);
                // Looks for dropped item entities within a range of 0.75 horizontally and
                // vertically around the centre of the block below the gate; for a gate at Y 65 the
                // centre is at Y 64.5, covering 63.75 to 65.25.
                Entity[] entities = Api.World.GetEntitiesAround(center, 0.75f, 0.75f, (e) => e is EntityItem);
                if (entities != null && entities.Length > 0)
                {
                    Api.Logger.Debug($"Found {entities.Length} item entities");
                    // Entities are tried in the order returned, and the first one that takes honey
                    // ends the tick.
                    foreach (var e in entities)
                    {
                        if (e is EntityItem ei && ei.Itemstack != null)
                        {
                            ItemStack existingStack = ei.Itemstack;
                            var slotProps = BlockLiquidContainerBase.GetContainableProps(existingStack);
                            // Dropped items use the same acceptance rule as inventory slots:
                            // "bowl" or "bucket" in the code path, but no liquid props.
                            if (slotProps != null || (!existingStack.Collectible.Code.Path.Contains("bowl") && !existingStack.Collectible.Code.Path.Contains("bucket"))) {
                                continue;
                            }

                            // Same single-item rule as in the inventory route.
                            if (existingStack.StackSize > 1) continue;

                            Api.Logger.Debug($"Found droppable container: {existingStack.Collectible.Code}");

                            if (existingStack.Attributes == null)
                            {
                                existingStack.Attributes = new TreeAttribute();
                            }

                            ItemStack contents = null;
                            try
                            {
                                // Same read as in the slot route; a throw counts as empty, so the
                                // container is filled from scratch.
                                contents = GetContents(existingStack);
                            }
                            catch { }

                            if (contents == null)
                            {
                                ItemStack redHoneyStack = new ItemStack(redHoney, itemsPerLitre);
                                redHoneyStack.ResolveBlockOrItem(Api.World);
                                // The dropped stack has no slot or block entity to mark, so the
                                // change reaches clients only through the entity's watched
                                // 'itemstack' path.
                                SetContents(existingStack, redHoneyStack);
                                // Mark entity watched attributes dirty so client updates
                                ei.WatchedAttributes.MarkPathDirty("itemstack");
                                Api.Logger.Debug($"Added {itemsPerLitre} red honey to dropped container");
                                return;
                            }
                            else if (contents.Collectible?.Code?.Path == redHoney.Code.Path)
                            {
                                // Same ten-litre cap as the slot route; a full dropped container
                                // is passed over without a log line and the next entity is tried.
                                int space = containerCapacity - contents.StackSize;
                                if (space > 0)
                                {
                                    int addAmount = Math.Min(itemsPerLitre, space);
                                    contents.StackSize += addAmount;
                                    SetContents(existingStack, contents);
                                    ei.WatchedAttributes.MarkPathDirty("itemstack");
                                    Api.Logger.Debug($"Added {addAmount} to dropped container, new total: {contents.StackSize}");
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from any route end up here; the tick ends and the next interval tries
                // again.
                Api.Logger.Error("Error in TryFillContainer: " + ex.ToString());
            }
        }

        /// <summary>
        /// Searches a block entity by reflection for anything that can take one litre of honey and
        /// returns true after the first success. It checks, in order, an 'Inventory' property, an
        /// 'inventory' field, any IInventory field, fields whose type name contains
        /// 'InWorldContainer', extra paths for types named like 'Bucket', and then every ItemStack,
        /// ItemStack array, ItemSlot or ITreeAttribute field and property. Inventories go to
        /// TryFillInventory, single stacks to TryFillItemStackSafe and trees to
        /// TryFillTreeAttributeContents.
        /// </summary>
        private bool TryFillBlockEntityInventories(BlockEntity be, BlockPos pos)
        {
            try
            {
                var bt = be.GetType();

                // Check property named 'Inventory'
                PropertyInfo pInv = bt.GetProperty("Inventory", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (pInv != null)
                {
                    // The 'as' cast makes a value that is not an inventory count as absent instead
                    // of throwing.
                    var candidate = pInv.GetValue(be) as IInventory;
                    if (candidate != null)
                    {
                        Api.Logger.Debug($"Found inventory property on BE ({bt.Name}) at {pos}, attempting to fill");
                        if (TryFillInventory(candidate, pos, be)) return true;
                    }
                }

                // Check field named 'inventory'
                FieldInfo fInv = bt.GetField("inventory", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (fInv != null)
                {
                    var candidate = fInv.GetValue(be) as IInventory;
                    if (candidate != null)
                    {
                        Api.Logger.Debug($"Found inventory field on BE ({bt.Name}) at {pos}, attempting to fill");
                        if (TryFillInventory(candidate, pos, be)) return true;
                    }
                }

                // Generic scan for fields that are IInventory
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // IInventory
                    if (typeof(IInventory).IsAssignableFrom(f.FieldType))
                    {
                        // This scan runs only after the two named lookups returned false, and can
                        // reach those same inventories again under their field names.
                        var inv = f.GetValue(be) as IInventory;
                        if (inv != null)
                        {
                            Api.Logger.Debug($"Found inventory-like field '{f.Name}' on BE ({bt.Name}) at {pos}, attempting to fill");
                            if (TryFillInventory(inv, pos, be)) return true;
                        }
                    }
                }

                // Inspect generic nested structs/objects that may contain an Inventory (e.g. InWorldContainer)
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    try
                    {
                        // Matches on type name text, ignoring case, so any type with
                        // 'InWorldContainer' in its name qualifies without referring to that type
                        // directly.
                        if (f.FieldType.Name.IndexOf("InWorldContainer", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            object contObj = null;
                            // Each reflective read is wrapped so that a throwing getter counts as
                            // null and the search carries on.
                            try { contObj = f.GetValue(be); } catch { contObj = null; }
                            if (contObj != null)
                            {
                                var innerInvProp = contObj.GetType().GetProperty("Inventory", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                if (innerInvProp != null)
                                {
                                    object propVal = null;
                                    try { propVal = innerInvProp.GetValue(contObj); } catch { propVal = null; }
                                    var invObj = propVal as IInventory;
                                    if (invObj != null)
                                    {
                                        Api.Logger.Debug($"Found nested InWorldContainer.Inventory on BE ({bt.Name}) at {pos}, attempting to fill");
                                        if (TryFillInventory(invObj, pos, be)) return true;
                                    }
                                }

                                var innerInvField = contObj.GetType().GetField("inventory", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                if (innerInvField != null)
                                {
                                    object fieldVal = null;
                                    try { fieldVal = innerInvField.GetValue(contObj); } catch { fieldVal = null; }
                                    var invObj = fieldVal as IInventory;
                                    if (invObj != null)
                                    {
                                        Api.Logger.Debug($"Found nested InWorldContainer.inventory field on BE ({bt.Name}) at {pos}, attempting to fill");
                                        if (TryFillInventory(invObj, pos, be)) return true;
                                    }
                                }

                                // Try to inspect fields/properties on the nested container object (generic bucket introspection)
                                try
                                {
                                    // When the nested object gave no inventory that accepted
                                    // honey, its tree-attribute fields and then its properties are
                                    // tried as direct 'contents' holders.
                                    foreach (var nf in contObj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                                    {
                                        if (typeof(ITreeAttribute).IsAssignableFrom(nf.FieldType))
                                        {
                                            var t = nf.GetValue(contObj) as ITreeAttribute;
                                            if (t != null)
                                            {
                                                Api.Logger.Debug("Found ITreeAttribute field '" + nf.Name + "' on nested container - attempting to fill");
                                                if (TryFillTreeAttributeContents(t, pos, be)) return true;
                                            }
                                        }
                                    }

                                    foreach (var np in contObj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                                    {
                                        // Indexed properties are skipped, because GetValue without
                                        // index arguments throws for them.
                                        if (np.GetIndexParameters().Length == 0 && typeof(ITreeAttribute).IsAssignableFrom(np.PropertyType))
                                        {
                                            object val = null;
                                            try { val = np.GetValue(contObj); } catch { val = null; }
                                            var t = val as ITreeAttribute;
                                            if (t != null)
                                            {
                                                Api.Logger.Debug("Found ITreeAttribute property '" + np.Name + "' on nested container - attempting to fill");
                                                if (TryFillTreeAttributeContents(t, pos, be)) return true;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Api.Logger.Warning("Nested-container tree inspection failed: " + ex.ToString());
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one field is logged and the loop goes on to the next field.
                        Api.Logger.Warning($"InWorldContainer inspection failed for field {f.Name} on BE {be.GetType().Name}: {ex}");
                    }
                }

                // Extra: vanilla bucket BEs may store inventories inside nested fields/properties; if this BE looks like a bucket, dump fields and check common containers explicitly
                try
                {
                    // The bucket-specific paths run only when the type's simple name contains
                    // 'Bucket', in any letter case.
                    if ((bt.Name ?? "").IndexOf("Bucket", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Api.Logger.Debug($"Bucket BE detected ({bt.FullName}) at {pos} - trying bucket-specific paths");

                        // WatchedAttributes (a ITreeAttribute) may own the 'contents' for buckets
                        try
                        {
                            // A 'WatchedAttributes' property, when the type has one and it holds a
                            // tree, is used as a 'contents' holder.
                            var pWatched = be.GetType().GetProperty("WatchedAttributes", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            if (pWatched != null)
                            {
                                object wvObj = null;
                                try { wvObj = pWatched.GetValue(be); } catch { wvObj = null; }
                                var tree = wvObj as ITreeAttribute;
                                if (tree != null)
                                {
                                    Api.Logger.Debug("Found WatchedAttributes on bucket BE; attempting to write to it");
                                    if (TryFillTreeAttributeContents(tree, pos, be)) return true;
                                }
                                else
                                {
                                    Api.Logger.Debug("WatchedAttributes property present but type: " + (wvObj?.GetType().FullName ?? "null"));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Api.Logger.Warning("Bucket WatchedAttributes check failed: " + ex.ToString());
                        }

                        // Candidate member names are tried one by one, first as a field and then
                        // as a property. An ItemStack value is filled directly, a tree gets a
                        // 'contents' entry, and a value whose type name contains
                        // 'InWorldContainer' is searched through its Inventory.
                        var candidateFields = new [] { "contents", "ucontents", "content", "liquidContent", "liquidcontents", "contained", "containedStack", "contentStack", "liquidstack", "containedLiquid", "container" };
                        foreach (var cf in candidateFields)
                        {
                            try
                            {
                                var fi = be.GetType().GetField(cf, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                if (fi != null)
                                {
                                    object v = null;
                                    try { v = fi.GetValue(be); } catch { v = null; }
                                    Api.Logger.Debug($"Bucket field '{cf}': {fi.FieldType.FullName} -> {(v == null ? "null" : v.GetType().FullName)}");
                                    if (v is ItemStack si)
                                    {
                                        // After a successful fill, the same stack reference is set
                                        // back into the field and both block entity and block are
                                        // marked dirty.
                                        if (TryFillItemStackSafe(si, pos)) { fi.SetValue(be, si); be.MarkDirty(true); Api.World.BlockAccessor.MarkBlockDirty(pos); Api.Logger.Debug($"Filled ItemStack in bucket field '{cf}' at {pos}"); return true; }
                                    }
                                    else if (v is ITreeAttribute tree)
                                    {
                                        if (TryFillTreeAttributeContents(tree, pos, be)) return true;
                                    }
                                    else if (v != null && v.GetType().Name.IndexOf("InWorldContainer", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        var invProp = v.GetType().GetProperty("Inventory", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                        if (invProp != null)
                                        {
                                            object invVal = null; try { invVal = invProp.GetValue(v); } catch { invVal = null; }
                                            var inv = invVal as IInventory;
                                            if (inv != null)
                                            {
                                                Api.Logger.Debug($"Found container field '{cf}' with inner Inventory on bucket BE at {pos}");
                                                if (TryFillInventory(inv, pos, be)) return true;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex2)
                            {
                                Api.Logger.Warning($"Bucket field access '{cf}' failed: {ex2}");
                            }

                            // try properties as well
                            try
                            {
                                var pi = be.GetType().GetProperty(cf, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                if (pi != null && pi.GetIndexParameters().Length == 0 && pi.CanRead)
                                {
                                    object v = null;
                                    // A throwing getter skips to the next candidate name.
                                    try { v = pi.GetValue(be); } catch (Exception exv) { Api.Logger.Debug($"Bucket property '{cf}' getter failed: {exv}"); continue; }
                                    Api.Logger.Debug($"Bucket property '{cf}': {pi.PropertyType.FullName} -> {(v == null ? "null" : v.GetType().FullName)}");
                                    if (v is ItemStack si)
                                    {
                                        // The setter call is guarded because the property may be
                                        // read-only; the stack has already been changed in place.
                                        if (TryFillItemStackSafe(si, pos)) { try { pi.SetValue(be, si); } catch { } be.MarkDirty(true); Api.World.BlockAccessor.MarkBlockDirty(pos); Api.Logger.Debug($"Filled ItemStack in bucket property '{cf}' at {pos}"); return true; }
                                    }
                                    else if (v is ITreeAttribute tree)
                                    {
                                        if (TryFillTreeAttributeContents(tree, pos, be)) return true;
                                    }
                                    else if (v != null && v.GetType().Name.IndexOf("InWorldContainer", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        var invProp = v.GetType().GetProperty("Inventory", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                        if (invProp != null)
                                        {
                                            object invVal = null; try { invVal = invProp.GetValue(v); } catch { invVal = null; }
                                            var inv = invVal as IInventory;
                                            if (inv != null)
                                            {
                                                Api.Logger.Debug($"Found container property '{cf}' with inner Inventory on bucket BE at {pos}");
                                                if (TryFillInventory(inv, pos, be)) return true;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Api.Logger.Warning($"Bucket property access '{cf}' failed: {ex}");
                            }
                        }

                        // Finally dump fields/properties for introspection (bindingFlags include non-public)
                        try
                        {
                            // Reached only when no bucket path succeeded; it writes each field's
                            // and property's declared type and value type to the debug log and
                            // fills nothing.
                            var t = be.GetType();
                            Api.Logger.Debug("Bucket introspection (" + t.FullName + ") fields:");
                            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                            {
                                object v = null; try { v = f.GetValue(be); } catch { }
                                Api.Logger.Debug($"  Field {f.Name}: {f.FieldType.FullName} = {(v == null ? "null" : v.GetType().FullName)}");
                            }
                            Api.Logger.Debug("Bucket introspection (" + t.FullName + ") properties:");
                            foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                            {
                                if (p.GetIndexParameters().Length > 0) continue;
                                object v = null; try { v = p.GetValue(be); } catch { }
                                Api.Logger.Debug($"  Prop {p.Name}: {p.PropertyType.FullName} = {(v == null ? "null" : v.GetType().FullName)}");
                            }
                        }
                        catch (Exception ex) { Api.Logger.Warning("Bucket introspection failed: " + ex.ToString()); }
                    }
                }
                catch (Exception ex)
                {
                    Api.Logger.Warning("Bucket-specific inspection failed: " + ex.ToString());
                }

                // Generic reflection fallback: inspect ItemSlot or ItemStack fields/properties on a block entity and try to fill them
                foreach (var f in be.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Generic fallback over all instance fields; null values are skipped before
                    // any type test.
                    var value = f.GetValue(be);
                    if (value == null) continue;
                    var vtype = f.FieldType;
                    try
                    {
                        if (typeof(ItemStack).IsAssignableFrom(vtype))
                        {
                            var stack = value as ItemStack;
                            if (stack != null && TryFillItemStackSafe(stack, pos))
                            {
                                f.SetValue(be, stack); // write back
                                be.MarkDirty(true);
                                Api.World.BlockAccessor.MarkBlockDirty(pos);
                                Api.Logger.Debug($"Filled ItemStack field '{f.Name}' on BE {be.GetType().Name} at {pos}");
                                return true;
                            }
                        }
                        // For ItemStack arrays, every non-null element that accepts honey is
                        // filled in the same pass, so an array holding two empty bowls gains one
                        // litre in each before true is returned.
                        if (vtype.IsArray && typeof(ItemStack).IsAssignableFrom(vtype.GetElementType()))
                        {
                            var arr = value as ItemStack[];
                            if (arr != null)
                            {
                                bool any = false;
                                for (int i = 0; i < arr.Length; i++) { if (arr[i] != null && TryFillItemStackSafe(arr[i], pos)) any = true; }
                                if (any) { f.SetValue(be, arr); be.MarkDirty(true); Api.World.BlockAccessor.MarkBlockDirty(pos); Api.Logger.Debug($"Filled ItemStack[] field '{f.Name}' on BE {be.GetType().Name} at {pos}"); return true; }
                            }
                        }
                        // ItemSlot values are filled through their stack, and then the slot itself
                        // is marked.
                        if (typeof(ItemSlot).IsAssignableFrom(vtype))
                        {
                            var slot = value as ItemSlot;
                            if (slot != null && slot.Itemstack != null && TryFillItemStackSafe(slot.Itemstack, pos))
                            {
                                slot.MarkDirty();
                                be.MarkDirty(true);
                                Api.World.BlockAccessor.MarkBlockDirty(pos);
                                Api.Logger.Debug($"Filled ItemSlot field '{f.Name}' on BE {be.GetType().Name} at {pos}");
                                return true;
                            }
                        }
                        if (typeof(ITreeAttribute).IsAssignableFrom(vtype))
                        {
                            var tree = value as ITreeAttribute;
                            if (tree != null && TryFillTreeAttributeContents(tree, pos, be)) return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Api.Logger.Warning($"Reflection-field handler for BE {be.GetType().Name} field '{f.Name}' failed: {ex}");
                    }
                }

                // Same handling for readable properties; a throwing getter skips the property and
                // a failing setter is ignored.
                foreach (var p in be.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!p.CanRead) continue;
                    object value = null;
                    try { value = p.GetValue(be); } catch { continue; }
                    if (value == null) continue;
                    var vtype = p.PropertyType;
                    try
                    {
                        if (typeof(ItemStack).IsAssignableFrom(vtype))
                        {
                            var stack = value as ItemStack;
                            if (stack != null && TryFillItemStackSafe(stack, pos))
                            {
                                try { p.SetValue(be, stack); } catch { }
                                be.MarkDirty(true);
                                Api.World.BlockAccessor.MarkBlockDirty(pos);
                                Api.Logger.Debug($"Filled ItemStack property '{p.Name}' on BE {be.GetType().Name} at {pos}");
                                return true;
                            }
                        }
                        if (vtype.IsArray && typeof(ItemStack).IsAssignableFrom(vtype.GetElementType()))
                        {
                            var arr = value as ItemStack[];
                            if (arr != null)
                            {
                                bool any = false;
                                for (int i = 0; i < arr.Length; i++) { if (arr[i] != null && TryFillItemStackSafe(arr[i], pos)) any = true; }
                                if (any) { try { p.SetValue(be, arr); } catch { } be.MarkDirty(true); Api.World.BlockAccessor.MarkBlockDirty(pos); Api.Logger.Debug($"Filled ItemStack[] property '{p.Name}' on BE {be.GetType().Name} at {pos}"); return true; }
                            }
                        }
                        if (typeof(ItemSlot).IsAssignableFrom(vtype))
                        {
                            var slot = value as ItemSlot;
                            if (slot != null && slot.Itemstack != null && TryFillItemStackSafe(slot.Itemstack, pos))
                            {
                                slot.MarkDirty();
                                be.MarkDirty(true);
                                Api.World.BlockAccessor.MarkBlockDirty(pos);
                                Api.Logger.Debug($"Filled ItemSlot property '{p.Name}' on BE {be.GetType().Name} at {pos}");
                                return true;
                            }
                        }
                        if (typeof(ITreeAttribute).IsAssignableFrom(vtype))
                        {
                            var tree = value as ITreeAttribute;
                            if (tree != null && TryFillTreeAttributeContents(tree, pos, be)) return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Api.Logger.Warning($"Reflection-property handler for BE {be.GetType().Name} property '{p.Name}' failed: {ex}");
                    }
                }
            }
            catch (Exception ex)
            {
                Api.Logger.Warning("Reflection while trying to discover BE inventory/fields failed: " + ex.ToString());
            }
            // False means that no member accepted honey, or that the outer catch logged an
            // exception.
            return false;
        }

        /// <summary>
        /// Writes red honey into a 'contents' item stack inside the given tree and returns true
        /// when some was added. Capacity follows the block entity's block path: 'bowl' allows one
        /// litre and anything else ten, and each call adds at most one litre. At 100 items per
        /// litre an empty bowl receives 100, and the next call finds freeSpace 0 and returns false.
        /// </summary>
        private bool TryFillTreeAttributeContents(ITreeAttribute tree, BlockPos pos, BlockEntity be)
        {
            try
            {
                Item redHoney = Api.World.GetItem(new AssetLocation("esoterica:redhoneyportion"));
                if (redHoney == null)
                {
                    Api.Logger.Error("Could not find redhoneyportion item!");
                    return false;
                }

                // Derive per-litre and capacity from container props when available
                int itemsPerLitre = (int)(BlockLiquidContainerBase.GetContainableProps(new ItemStack(redHoney, 1))?.ItemsPerLitre ?? FALLBACK_ITEMS_PER_LITRE);

                // Determine per-type fill amount: customize bowls so they hold 1 portion
                float containerLitres = 10f; // default bucket size in litres
                try
                {
                    // Bowl is tested before bucket, so a path containing both words counts as a
                    // bowl.
                    var blockPath = be.Block?.Code?.Path ?? "";
                    if (blockPath.Contains("bowl")) containerLitres = 1f;
                    else if (blockPath.Contains("bucket")) containerLitres = 10f;
                }
                catch { }

                int fillAmount = itemsPerLitre; // always add one portion (1 L)
                int space = (int)(itemsPerLitre * containerLitres); // total capacity (for display / space calc)
                ItemStack existing = null;
                // A throwing read is treated as an empty entry, which leads to a fresh write.
                try { existing = tree.GetItemstack("contents"); } catch { existing = null; }

                if (existing == null)
                {
                    // Created with size 1 and then set to the full litre amount, for example 100
                    // items.
                    var added = new ItemStack(redHoney, 1) { StackSize = fillAmount };
                    added.ResolveBlockOrItem(Api.World);
                    tree.SetItemstack("contents", added);
                    be.MarkDirty(true);
                    Api.World.BlockAccessor.MarkBlockDirty(pos);
                    Api.Logger.Debug($"Wrote red honey to BE attribute 'contents' on {be.GetType().Name} at {pos}");
                    return true;
                }
                else if (existing.Collectible?.Code == redHoney.Code)
                {
                    // Only honey with the same code is topped up; another liquid leaves the tree
                    // unchanged and the method returns false.
                    int current = existing.StackSize;
                    int freeSpace = space - current;
                    if (freeSpace > 0)
                    {
                        int toAdd = Math.Min(fillAmount, freeSpace);
                        existing.StackSize += toAdd;
                        tree.SetItemstack("contents", existing);
                        be.MarkDirty(true);
                        Api.World.BlockAccessor.MarkBlockDirty(pos);
                        Api.Logger.Debug($"Added {toAdd} red honey to BE attribute 'contents' on {be.GetType().Name} at {pos}");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Api.Logger.Warning("TryFillTreeAttributeContents failed: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Walks the inventory slot by slot and fills the first non-empty stack that
        /// TryFillItemStack accepts, then marks the slot, the block entity when one is given, and
        /// the block. No stack-size limit applies here.
        /// </summary>
        private bool TryFillInventory(IInventory inventory, BlockPos pos, BlockEntity be)
        {
            for (int i = 0; i < inventory.Count; i++)
            {
                ItemSlot slot = inventory[i];
                if (slot == null || slot.Empty) continue;

                ItemStack stack = slot.Itemstack;
                if (stack == null) continue;

                try
                {
                    // Exceptions are caught per slot, so one failing slot does not stop the
                    // remaining slots from being tried.
                    if (TryFillItemStack(stack, pos))
                    {
                        slot.MarkDirty();
                        if (be != null) be.MarkDirty(true);
                        Api.World.BlockAccessor.MarkBlockDirty(pos);
                        Api.Logger.Debug($"Successfully filled container at {pos}, slot {i}");
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Api.Logger.Warning($"Error while attempting to fill inventory slot {i} at {pos}: {ex}");
                }
            }
            return false;
        }

        // Safe wrapper for attempting to fill a single ItemStack
        private bool TryFillItemStackSafe(ItemStack stack, BlockPos pos)
        {
            // Used by the reflection paths so that a throw from TryFillItemStack becomes false and
            // the search keeps going.
            try
            {
                return TryFillItemStack(stack, pos);
            }
            catch (Exception ex)
            {
                Api.Logger.Warning("TryFillItemStack threw: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Adds one litre of honey to a single stack's 'contents' attribute if the stack has
        /// containable props, already carries a 'contents' attribute, or has 'bowl' or 'bucket' in
        /// its code path. It writes the attribute directly instead of going through SetContents,
        /// caps at ten litres, and returns true only when it changed the stack.
        /// </summary>
        private bool TryFillItemStack(ItemStack stack, BlockPos pos)
        {
            // Check if this is a container that can hold liquid
            var props = BlockLiquidContainerBase.GetContainableProps(stack);
            if (props == null)
            {
                // Allow custom-serialized containers (vanilla buckets sometimes store liquid as 'contents' but are not properly recognized as containable).
                bool customAllowed = false;
                try
                {
                    // Any existing 'contents' attribute, whatever it holds, is enough to accept
                    // the stack.
                    if (stack.Attributes != null && stack.Attributes.HasAttribute("contents")) customAllowed = true;
                }
                catch { }

                // Additionally allow common container types (bowls, buckets) even if they don't expose ContainableProps
                var codePath = stack.Collectible?.Code?.Path ?? "";
                if (!customAllowed && (codePath.Contains("bowl") || codePath.Contains("bucket"))) customAllowed = true;
                if (!customAllowed)
                {
                    Api.Logger.Debug($"Item {stack.Collectible.Code} has no containable props");
                    return false;
                }
                Api.Logger.Debug($"Item {stack.Collectible.Code} has no containable props but fallback is allowed");
            }

            if (props != null)
            {
                Api.Logger.Debug($"Container found: {stack.Collectible.Code}, ItemsPerLitre: {props.ItemsPerLitre}");
            }

            Item redHoney = Api.World.GetItem(new AssetLocation("esoterica:redhoneyportion"));
            if (redHoney == null)
            {
                Api.Logger.Error("Could not find redhoneyportion item!");
                return false;
            }

            // Use the container's items per litre, or the fallback
            float itemsPerLitre = props != null ? props.ItemsPerLitre : FALLBACK_ITEMS_PER_LITRE;
            // determine global fill amount: always add one portion (1 L)
            int honeyAmount = (int)itemsPerLitre;

            // The new stack starts at size 1 and is set to one litre, for example 100 items.
            ItemStack newStack = new ItemStack(redHoney, 1) { StackSize = honeyAmount };

            // Ensure Attributes exists on the stack (vanilla buckets may not expose ContainableProps)
            if (stack.Attributes == null)
            {
                stack.Attributes = new TreeAttribute();
            }

            // Check if container already has contents — prefer serialized `contents` attribute which vanilla buckets sometimes use
            ItemStack contents = null;
            try
            {
                // A throwing read is treated as no contents, so the stack is then written as if
                // empty.
                contents = stack.Attributes.GetItemstack("contents");
            }
            catch
            {
                // Attribute doesn't exist, which is fine
            }

            // Ten litres: 1000 items at 100 per litre.
            int containerCapacity = (int)(itemsPerLitre * 10); // generous default for buckets/bowls

            if (contents == null)
            {
                // Empty container - add red honey (write serialized itemstack under 'contents')
                Api.Logger.Debug($"Container empty, adding {honeyAmount} red honey (writing 'contents') to {stack.Collectible.Code}");
                newStack.ResolveBlockOrItem(Api.World);
                // This branch marks nothing dirty; TryFillInventory and the reflection callers
                // mark slot, block entity and block after a true result.
                stack.Attributes.SetItemstack("contents", newStack);
                return true;
            }
            else if (contents.Collectible?.Code == newStack.Collectible?.Code)
            {
                // Container has red honey - add more
                int currentAmount = contents.StackSize;
                // With contents at 980 and 100 per litre, space is 20, so only 20 are added and
                // the next call returns false.
                int space = containerCapacity - currentAmount;
                Api.Logger.Debug($"Container has {currentAmount}/{containerCapacity} red honey, space left: {space}");

                if (space > 0)
                {
                    int addAmount = Math.Min(honeyAmount, space);
                    contents.StackSize += addAmount;
                    stack.Attributes.SetItemstack("contents", contents);
                    Api.World.BlockAccessor.MarkBlockDirty(pos);
                    Api.Logger.Debug($"Added {addAmount} red honey, new total: {contents.StackSize}");
                    return true;
                }
            }
            else
            {
                Api.Logger.Debug($"Container has different liquid: {contents.Collectible?.Code}");
            }

            // Reached for a different liquid or a full container.
            return false;
        }

        /// <summary>
        /// On server start, inspect the block directly below the gate and remove any malformed 'ucontents'
        /// attribute (ItemStack stored in attribute) that can cause vanilla bucket initialization to crash.
        /// We attempt to replace malformed ItemStack attributes with an empty TreeAttribute so engine paths
        /// that expect a tree attribute (AddAttribute) don't receive an invalid type.
        /// </summary>
        private void SanitizeBelowContainer()
        {
            // Returns at once when Api is null or on the client; Initialize calls this only on the
            // server, after base.Initialize.
            if (Api == null || Api.Side != EnumAppSide.Server) return;

            BlockPos containerPos = Pos.DownCopy();
            try
            {
                var block = Api.World.BlockAccessor.GetBlock(containerPos);
                if (block == null) return;

                // With no block entity below, nothing is inspected; since this runs only from
                // Initialize, a container placed later is not sanitized by this gate.
                var be = Api.World.BlockAccessor.GetBlockEntity(containerPos);
                if (be == null) return;

                bool changed = false;

                // Inspect inventory items for malformed 'ucontents'
                if (be is IBlockEntityContainer cont && cont.Inventory != null)
                {
                    var inv = cont.Inventory;
                    // Each slot has its own try, so one failing stack is logged and the other
                    // slots are still checked.
                    for (int i = 0; i < inv.Count; i++)
                    {
                        try
                        {
                            var slot = inv[i];
                            if (slot == null || slot.Empty) continue;
                            var stack = slot.Itemstack;
                            if (stack == null) continue;

                            if (SanitizeItemstackUcontents(stack)) changed = true;
                        }
                        catch (Exception ex)
                        {
                            Api.Logger.Warning($"Sanitize: error while checking slot {i} at {containerPos}: {ex}");
                        }
                    }
                }

                // Also check watched attributes on the block entity for malformed 'ucontents'
                try
                {
                    // The property is looked up by name through reflection, so block entity types
                    // without a 'WatchedAttributes' property skip this check.
                    var pWatched = be.GetType().GetProperty("WatchedAttributes", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (pWatched != null)
                    {
                        var wv = pWatched.GetValue(be) as ITreeAttribute;
                        if (wv != null && wv.HasAttribute("ucontents"))
                        {
                            try
                            {
                                // If GetItemstack succeeds, then attribute is an ItemStack (malformed) — replace
                                var shouldBeStack = wv.GetItemstack("ucontents");
                                // A non-null read is replaced by an empty tree, while a null read
                                // leaves the attribute as it is.
                                if (shouldBeStack != null)
                                {
                                    wv["ucontents"] = new TreeAttribute();
                                    changed = true;
                                    Api.Logger.Warning($"Sanitize: replaced malformed watched 'ucontents' on BE {be.GetType().Name} at {containerPos}");
                                }
                            }
                            catch
                            {
                                // If GetItemstack fails, the attribute isn't an ItemStack — ensure it's a TreeAttribute
                                wv["ucontents"] = new TreeAttribute();
                                changed = true;
                                Api.Logger.Warning($"Sanitize: removed invalid watched 'ucontents' on BE {be.GetType().Name} at {containerPos}");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Api.Logger.Warning("Sanitize: error while checking BE watched attributes: " + ex.ToString());
                }

                // Marking happens only when a value was replaced, so an untouched container is not
                // resent.
                if (changed)
                {
                    try
                    {
                        be.MarkDirty(true);
                        Api.World.BlockAccessor.MarkBlockDirty(containerPos);
                        Api.Logger.Warning($"GrailGate sanitation: cleaned 'ucontents' at {containerPos}");
                    }
                    catch (Exception ex)
                    {
                        Api.Logger.Warning("Sanitize: error while marking BE/block dirty: " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Api.Logger.Warning("SanitizeBelowContainer failed: " + ex.ToString());
            }
        }

        // Liquid containers keep their contents where their own GetContent/SetContent put them;
        // other bowls and buckets use a "contents" stack attribute.
        private static ItemStack GetContents(ItemStack container)
        {
            // If the item is a liquid container block and its GetContent returns null, or the item
            // is not such a block, the 'contents' attribute is read, which needs a non-null
            // Attributes tree; callers in TryFillContainer create one first.
            return (container.Collectible as BlockLiquidContainerBase)?.GetContent(container) ?? container.Attributes.GetItemstack("contents");
        }

        private static void SetContents(ItemStack container, ItemStack contents)
        {
            // Writes to exactly one place, matching the first place GetContents reads, so a value
            // stored here is found on the next tick.
            if (container.Collectible is BlockLiquidContainerBase holder) holder.SetContent(container, contents);
            else container.Attributes.SetItemstack("contents", contents);
        }

        private bool SanitizeItemstackUcontents(ItemStack stack)
        {
            // Returns true only when it replaced the 'ucontents' attribute with an empty tree; a
            // null stack or missing attributes returns false.
            if (stack?.Attributes == null) return false;
            try
            {
                if (!stack.Attributes.HasAttribute("ucontents")) return false;
                try
                {
                    // If GetItemstack() succeeds, the attribute holds an ItemStack — that's malformed for
                    // the engine which expects an ITreeAttribute for 'ucontents' in some code paths.
                    var maybe = stack.Attributes.GetItemstack("ucontents");
                    // A read that returns null leaves the attribute as it is and reports no
                    // change.
                    if (maybe != null)
                    {
                        stack.Attributes["ucontents"] = new TreeAttribute();
                        Api.Logger.Warning($"SanitizeItemstackUcontents: replaced ItemStack stored in 'ucontents' for {stack.Collectible.Code}");
                        return true;
                    }
                    return false;
                }
                catch
                {
                    // GetItemstack failed: the attribute is not an ItemStack — ensure it's a TreeAttribute
                    stack.Attributes["ucontents"] = new TreeAttribute();
                    Api.Logger.Warning($"SanitizeItemstackUcontents: removed malformed 'ucontents' attribute for {stack.Collectible.Code}");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Api.Logger.Warning("SanitizeItemstackUcontents failed: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Stores the frame's corner and axis and marks the block entity dirty, so both are saved
        /// and reach clients through ToTreeAttributes; client particles stay off until that data
        /// arrives.
        /// </summary>
        public void SetGateData(BlockPos corner, EnumAxis gateAxis)
        {
            cornerPos = corner;
            axis = gateAxis;
            MarkDirty(true);
            Api.Logger.Debug($"SetGateData called: corner={corner}, axis={gateAxis}");
        }

        /// <summary>
        /// Checks the outline of a rectangle three wide and four tall starting at cornerPos: rows 0
        /// and 3 plus columns 0 and 2, ten positions in all, leaving the two middle cells
        /// unchecked. Each outline block's code path must contain 'blockoesoterica2', and the first
        /// mismatch or missing block returns false.
        /// </summary>
        public bool IsGateFrameIntact(IWorldAccessor world)
        {
            if (cornerPos == null)
            {
                Api?.Logger?.Debug("IsGateFrameIntact: cornerPos is null");
                return false;
            }

            // Check all blocks in gate frame
            for (int h = 0; h < 4; h++)
            {
                for (int w = 0; w < 3; w++)
                {
                    // For example, h 1 with w 1 is interior and skipped, while h 0 with w 1 is the
                    // bottom middle and is checked.
                    if (h == 0 || h == 3 || w == 0 || w == 2)
                    {
                        // With EnumAxis.Z the width runs along X, so w 2 is cornerPos plus (2, h,
                        // 0); any other axis runs it along Z, giving (0, h, 2).
                        BlockPos checkPos = axis == EnumAxis.Z
                            ? cornerPos.AddCopy(w, h, 0)
                            : cornerPos.AddCopy(0, h, w);

                        // A null block, code or path does not compare equal to true and fails the
                        // check, the same as a different block.
                        if (world.BlockAccessor.GetBlock(checkPos)?.Code?.Path?.Contains("blockoesoterica2") != true)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Saves corner and axis only when a corner is set; FromTreeAttributes uses the presence of
        /// 'cornerX' to decide whether to load them, so an unset corner stays null after a reload
        /// or sync.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            
            if (cornerPos != null)
            {
                tree.SetInt("cornerX", cornerPos.X);
                tree.SetInt("cornerY", cornerPos.Y);
                tree.SetInt("cornerZ", cornerPos.Z);
                // The axis is stored as its enum integer and cast back on load.
                tree.SetInt("axis", (int)axis);
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            
            // Only 'cornerX' is tested for presence; Y, Z and axis fall back to 0 if their keys
            // are missing.
            if (tree.HasAttribute("cornerX"))
            {
                cornerPos = new BlockPos(
                    tree.GetInt("cornerX", 0),
                    tree.GetInt("cornerY", 0),
                    tree.GetInt("cornerZ", 0)
                );
                axis = (EnumAxis)tree.GetInt("axis", 0);
            }
        }

        /// <summary>
        /// Each listener exists only on the side that registered it, so the side check together
        /// with a non-zero id picks the one to remove.
        /// </summary>
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            if (Api?.Side == EnumAppSide.Client && particleTickListener != 0)
            {
                UnregisterGameTickListener(particleTickListener);
            }
            if (Api?.Side == EnumAppSide.Server && fillTickListener != 0)
            {
                UnregisterGameTickListener(fillTickListener);
            }
        }

        /// <summary>
        /// Same cleanup as on removal, for when the gate is unloaded, so no ticks keep running for
        /// a block that is no longer loaded.
        /// </summary>
        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            if (Api?.Side == EnumAppSide.Client && particleTickListener != 0)
            {
                UnregisterGameTickListener(particleTickListener);
            }
            if (Api?.Side == EnumAppSide.Server && fillTickListener != 0)
            {
                UnregisterGameTickListener(fillTickListener);
            }
        }
    }
}
