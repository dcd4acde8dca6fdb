/*
 * Runs a four-burner, wood-fired stove block that heats the items placed on it, cooks meals inside
 * fired clay pots and smelts items whose smelting type is Cook. Player clicks come through
 * OnInteract and are routed by selection box: box 0 is the firebox, boxes 1 to 4 are the burner
 * slots (inventory index box minus one), and box 5 is the door. A 100 ms tick in OnBurnTick burns
 * fuel, moves the stove temperature, passes that heat on to each slot, and completes cooking when
 * the timers run out. Meal ingredients are kept per slot in a list beside the inventory, not
 * inside the pot, and that list is saved and loaded together with fuel and temperature state.
 * OnTesselation draws the door and firepit meshes, which are built lazily, and then hands the slot
 * items to the base display renderer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace daldania
{
    /// <summary>
    /// Block entity for the stove. It displays its four inventory slots on top of the block and
    /// acts as a heat source for neighbouring heat receivers.
    /// </summary>
    public class BlockEntityStove : BlockEntityDisplay, IHeatSource
    {
        /// <summary>
        /// Four-slot displayed inventory. Slot i belongs to selection box i+1 and to index i of the
        /// per-slot arrays and lists below.
        /// </summary>
        private InventoryGeneric inventory;

        public override string InventoryClassName => "stove";

        public override InventoryBase Inventory => inventory;

        // Per-slot cooking progress
        private float[] cookingProgress = new float[4];

        /// <summary>
        /// Seconds a meal needs in each slot. OnBurnTick overwrites this from the ingredient count
        /// before comparing, so the starting 15s values only show up in block info until a pot
        /// first makes progress.
        /// </summary>
        private float[] mealcooktime = new float[4] {15f, 15f, 15f, 15f };

        // Optional: Cache meshes per slot if needed
        private MeshData[] itemMeshes = new MeshData[4];
        private bool[] hasItemMesh = new bool[4];

        private bool isDoorOpen;

        /// <summary>
        /// Current stove temperature in degrees. Every tick it moves toward 700 while burning and
        /// toward 20 otherwise, and the slot items move toward it.
        /// </summary>
        private float stoveTemperature = 20f;
        private float maxTemperature = 700f;

        private MeshData doorOpenMesh;
        private MeshData doorClosedMesh;
        private MeshData fireMeshEmpty;
        private MeshData fireMeshWithLogs;
        private MeshData fireMeshLit;
        private bool meshesGenerated;

        // Fuel timing
        private float fuelBurnTime = 0f;    // Total remaining burn time in seconds
        /// <summary>
        /// Burn time recorded at the moment of lighting. It is saved and loaded but not read
        /// anywhere else in this class.
        /// </summary>
        private float maxFuelBurnTime = 0f; // For dynamic burn intensity visual (optional)
        /// <summary>
        /// True from LightFire until fuelBurnTime runs down to zero. It drives heating, particles,
        /// the lit fire mesh and GetHeatStrength.
        /// </summary>
        private bool isBurning = false;

        /// <summary>
        /// Divisor in changeTemperature. A smaller value makes the rate of temperature change rise
        /// faster with the gap between the current and target temperatures.
        /// </summary>
        private const float HAF = 28f; // heat adjustment factor

        // Fuel / firewood management
        private int firewoodCount = 0;
        /// <summary>
        /// Log limit for an unlit fire. Here it also sets the burn-time ceiling for refuelling, the
        /// liquid amount drawn per click in TryPut, and the divisibility test in TryTakeLiquid.
        /// </summary>
        private const int maxFirewood = 10;

        /// <summary>
        /// Particle templates built in Initialize. Their positions are reset every burning tick
        /// before spawning.
        /// </summary>
        SimpleParticleProperties fireParticles;
        SimpleParticleProperties smokeParticles;

        /// <summary>
        /// A pot must already be at or above this temperature, before this tick's heating, for its
        /// meal timer to advance.
        /// </summary>
        private int mealcooktemp = 150; // minimum temp to start meal cooking

        /// <summary>
        /// Recipe codes, compared in lower case, that are refused in a pot. A match resets that
        /// slot's progress every tick, so those recipes never finish on the stove.
        /// </summary>
        private static readonly HashSet<string> blacklistedRecipeCodes = new(){ "potash", "candle", "glueportion-pitch-hot", "leather-sturdy-plain" };

        public BlockEntityStove()
        {
            // The inventory id set here is replaced in Initialize by one that includes the block
            // position.
            inventory = new InventoryDisplayed(this, 4, "stove-0", null);
        }

        /// <summary>
        /// Meal ingredients per burner slot, holding at most four entries each. Solid entries grow
        /// one item at a time and liquid entries grow by drawn portions. The pot itemstack itself
        /// stays unchanged until the meal completes.
        /// </summary>
        private List<ItemStack>[] slotIngredients = new List<ItemStack>[]
        {
            new List<ItemStack>(),
            new List<ItemStack>(),
            new List<ItemStack>(),
            new List<ItemStack>()
        };

        public bool IsDoorOpen()
        {
            return isDoorOpen;
        }

        /// <summary>
        /// Runs after the block entity is placed or loaded and has its API. The order matters: the
        /// inventory is given its position-based id first, then the tick, the meshes and the
        /// particles are set up.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // Builds the id as "stove-X/Y/Z", e.g. "stove-100/64/-20", so that every stove's
            // inventory is distinct.
            Inventory.LateInitialize(
                "stove-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z,
                api
            );

            // OnBurnTick receives dt in seconds, about 0.1 per call, and all burn and cook times
            // below are counted in those seconds.
            RegisterGameTickListener(OnBurnTick, 100); // every 100ms
            EnsureMeshesGenerated();

            // Create the new particle system

            fireParticles = new SimpleParticleProperties(
                1f, 3f, // min/max quantity
                ColorUtil.ToRgba(200, 255, 180, 80),
                new Vec3d(0.1, 0.2, 0.1), // min pos
                new Vec3d(0.7, 1.0, 0.7), // max pos
                new Vec3f(-0.05f, 0.05f, -0.05f), // min velocity
                new Vec3f(0.05f, 0.16f, 0.05f), // max velocity
                1f, // size - making this larger than smoke might make the glow more visible
                1f, // weight
                1f,
                1f,
                EnumParticleModel.Cube
            )
            {
                LifeLength = 0.9f, // longer life = more visible glow
                MinSize = .2f,    // overall size multiplier
                MaxSize = .5f,
                MinPos = new Vec3d(Pos.X + 0.5, Pos.Y + 0.2, Pos.Z + 0.5),
                AddPos = new Vec3d(0.05, 0.02, 0.05),
                GravityEffect = -0.002f, // slight upward float
                WindAffectednes = 0f, // resist drifting
                SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, 0.3f)
            };
            // Smoke uses a darker colour, starts slightly lower and floats up faster than the fire
            // particles.
            smokeParticles = new SimpleParticleProperties(
                1f, 2f, // min/max quantity
                ColorUtil.ToRgba(100, 80, 80, 80), // light gray/blue
                new Vec3d(0.1, 0.15, 0.1), // min pos
                new Vec3d(0.7, 1.0, 0.7), // max pos
                new Vec3f(-0.1f, 0.05f, -0.1f), // min velocity
                new Vec3f(0.1f, 0.18f, 0.1f), // max velocity
                1f, // size
                1f, // weight
                1f,
                1f,
                EnumParticleModel.Cube
            )
            {
                LifeLength = 0.9f,
                MinSize = .2f,    // overall size multiplier
                MaxSize = .5f,
                MinPos = new Vec3d(Pos.X + 0.5, Pos.Y + 0.15, Pos.Z + 0.5),
                AddPos = new Vec3d(0.05, 0.02, 0.05),
                GravityEffect = -0.004f,
                WindAffectednes = 0f,
                SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, 0.3f)
            };
        }

        /// <summary>
        /// Per-tick update, done in this order: burn fuel, spawn particles, move the stove
        /// temperature, then heat and cook each of the four slots. Because the temperature changes
        /// before the slot loop, the slots chase this tick's stove temperature.
        /// </summary>
        private void OnBurnTick(float dt)
        {
            // Reduce fuel burn time
            if (fuelBurnTime > 0f)
            {
                // When fuel runs out, the fire goes out and the log count drops to zero, so the
                // mesh shows an empty firepit and a new fire needs fresh logs.
                fuelBurnTime -= dt;

                if (fuelBurnTime <= 0f)
                {
                    fuelBurnTime = 0f;
                    isBurning = false;
                    firewoodCount = 0;
                    // No need to explicitly drop stoveTemperature here
                    // The main loop will naturally cool it down every tick

                    MarkDirty();
                }
            }

            // Particle spawn when burning
            if (isBurning)
            {
                // Fire particles come from the top centre of the block with an extra spread of up
                // to 0.125 to the sides and 0.25 upward.
                fireParticles.MinPos.Set(Pos.X + 0.5, Pos.Y + 0.2, Pos.Z + 0.5);
                fireParticles.AddPos.Set(0.125, 0.25, 0.125);

                Api.World.SpawnParticles(fireParticles);

                smokeParticles.MinPos.Set(Pos.X + 0.5, Pos.Y + 0.15, Pos.Z + 0.5);
                smokeParticles.AddPos.Set(0.125, 0.15, 0.125);

                Api.World.SpawnParticles(smokeParticles);
            }

            // --- Stove Temperature Update ---
            if (isBurning)
            {
                // Stove heats up toward max temp when burning
                stoveTemperature = changeTemperature(stoveTemperature, 700f, dt);
            }
            else
            {
                // Stove cools toward ambient
                stoveTemperature = changeTemperature(stoveTemperature, 20f, dt);
            }

            // --- Handle Cooking ---
            for (int i = 0; i < 4; i++)
            {
                // Empty slots are skipped. Every other slot takes one of two paths: a fired clay
                // pot follows the meal path, anything with smelting type Cook follows the smelt
                // path, and all other items stay untouched and unheated.
                var slot = inventory[i];
                var stack = slot.Itemstack;
                if (stack == null) continue;

                var combustProps = stack.Collectible?.CombustibleProps;
                // The enum name is turned into a string so it can be compared with "Cook" below.
                // Without combustible props the value is "none".
                string smeltingType = stack.Collectible?.CombustibleProps?.SmeltingType.ToString() ?? "none";

                //Check if this is a fired claypot

                if (stack != null && stack.Collectible?.Code?.Path != null &&
                    stack.Collectible.Code.Path.StartsWith("claypot-") && stack.Collectible.Code.Path.EndsWith("-fired"))
                {
                    // The pot's temperature is read before it is updated. That older value is the
                    // one checked against mealcooktemp below.
                    float panTemp = stack.Collectible.GetTemperature(Api.World, stack);
                    // Change pan's temperature based on stove
                    float newTemp = changeTemperature(panTemp, stoveTemperature, dt);
                    stack.Collectible.SetTemperature(Api.World, stack, newTemp, true);

                    // A snapshot of the slot's ingredient list, matched against every cooking
                    // recipe. The first recipe that matches is used.
                    ItemStack[] inputs = slotIngredients[i].ToArray();

                    // Only proceed if recipe matches AND we’re hot enough
                    var recipe = Api.GetCookingRecipes().FirstOrDefault(r => r.Matches(inputs));

                    // The blacklist check comes before the temperature check, so a blacklisted
                    // match resets progress even while the pot is cold.
                    if (recipe != null && blacklistedRecipeCodes.Contains(recipe.Code.ToLowerInvariant()))
                    {
                        cookingProgress[i] = 0;
                        continue;
                    }

                    // Without a recipe, or below 150 degrees, progress is kept but does not
                    // advance.
                    if (recipe == null || panTemp < mealcooktemp)
                        continue;

                    // Progress is counted in seconds.
                    cookingProgress[i] += dt;

                    // Sums the stack sizes, not the number of entries. For example, 2 carrots plus
                    // 1 onion gives 3, so the meal needs 3 × 8 = 24 seconds. Liquid entries count
                    // their full portion size.
                    int numIngredients = inputs.Sum(stack => stack?.StackSize ?? 0);
                    mealcooktime[i] = numIngredients * 8;

                    // On completion, the fired pot's code is changed from "-fired" to "-cooked" in
                    // the same domain, e.g. "claypot-blue-fired" becomes "claypot-blue-cooked",
                    // and that block becomes the result.
                    if (cookingProgress[i] >= mealcooktime[i])
                    {
                        // Servings are worked out by the recipe from the same input snapshot that
                        // was matched.
                        int resultQuantityServings = recipe.GetQuantityServings(inputs); // You can customize this
                        string cookedClayPotCode = stack.Collectible.Code.Path.Replace("-fired", "-cooked");
                        ItemStack result = new ItemStack(
                            Api.World.GetBlock(new AssetLocation(stack.Collectible.Code.Domain, cookedClayPotCode)), 1
                        );

                        //Before applying from the recipe clone and handle;
                        // Access the raw perishable settings
                        TransitionableProperties clonedPerishProps = recipe.PerishableProps?.Clone();

                        // Resolves the perished output stack on the cloned perish properties, so
                        // the recipe's own properties are not changed.
                        if (clonedPerishProps != null)
                        {
                            // Optional: resolve output item if needed
                            clonedPerishProps.TransitionedStack.Resolve(Api.World, "cooking container perished stack");
                        }

                        // Assign result to slot
                        if (result.Collectible is BlockCookedContainer cookedClayPot)
                        {
                            // Set contents and cooked block for visual model
                            cookedClayPot.SetContents(recipe.Code, result, slotIngredients[i].ToArray(), resultQuantityServings);

                            if (clonedPerishProps != null)
                            {

                                Api.World.Logger.Debug("[Stove] PerishProps: freshHours avg={0} var={1}, transitionHours avg={2} var={3}",
                                    clonedPerishProps.FreshHours?.avg, clonedPerishProps.FreshHours?.var,
                                    clonedPerishProps.TransitionHours?.avg, clonedPerishProps.TransitionHours?.var
                                );
                            }
                            else
                            {
                                Api.World.Logger.Debug("[Stove] PerishProps is null!");
                            }

                            // The perish values are written into the contents that SetContents
                            // just stored on the result, under the "contents" tree attribute.
                            if (clonedPerishProps != null)
                            {
                                // Access the backed uplying TreeAttribute
                                ITreeAttribute contentsTree = result.Attributes["contents"] as ITreeAttribute;

                                // Each itemstack entry in the contents tree gets a new transition
                                // state that starts now, with nothing transitioned yet.
                                if (contentsTree != null)
                                {
                                    Api.World.Logger.Debug("[Stove] passed first if contentsTree not null");
                                    // Iterate over the internal attributes of the contentsTree (which is the serialized cooking result)
                                    foreach (var entry in contentsTree)
                                    {
                                        Api.World.Logger.Debug("val: " + entry.ToString()); 
                                        // Only entries that are itemstack attributes are changed.
                                        // Other entries are only logged.
                                        ItemstackAttribute itemstackAttribute = entry.Value as ItemstackAttribute;
                                        if (itemstackAttribute != null)
                                        {
                                            
                                            // This TreeAttribute doesn't have values directly but it contains the item stack
                                            TreeAttribute itemStackTree = itemstackAttribute.value.Attributes as TreeAttribute;

                                            // Manually generate and inject the perished state
                                            var transitionTree = new TreeAttribute();
                                            // Both timestamps use the current calendar hours, so
                                            // the perish clock starts at the moment of cooking.
                                            transitionTree.SetDouble("createdTotalHours", Api.World.Calendar.TotalHours);
                                            transitionTree.SetDouble("lastUpdatedTotalHours", Api.World.Calendar.TotalHours);

                                            // Fresh and transition hours are each drawn at random
                                            // from the recipe's average and variance with
                                            // multiplier 1. For example, an average of 48 with a
                                            // variance of 12 gives a value within about 36 to 60.
                                            float fresh = clonedPerishProps.FreshHours.nextFloat(1f, Api.World.Rand);
                                            float transHours = clonedPerishProps.TransitionHours.nextFloat(1f, Api.World.Rand);

                                            transitionTree["freshHours"] = new FloatArrayAttribute(new float[] { fresh });
                                            transitionTree["transitionHours"] = new FloatArrayAttribute(new float[] { transHours });
                                            transitionTree["transitionedHours"] = new FloatArrayAttribute(new float[] { 0 });

                                            // The new state only replaces an existing
                                            // "transitionstate". Stacks that have none are left as
                                            // they are.
                                            if (itemStackTree.HasAttribute("transitionstate"))
                                            {
                                                Api.World.Logger.Debug("[stove] has transition state");
                                                itemStackTree.RemoveAttribute("transitionstate");
                                                itemStackTree.SetAttribute("transitionstate", transitionTree);
                                            }

                                        }
                                    }
                                }
                            }

                            // The pot in the slot is swapped for the cooked container, and both
                            // the slot and the block entity are marked dirty so clients see the
                            // new item.
                            slot.Itemstack = result;
                            slot.MarkDirty();
                            MarkDirty();
                        }

                        // These resets run once the cook time is reached, so the slot starts its
                        // next pot with no ingredients and zero progress.
                        slotIngredients[i].Clear(); // reset for next cook
                        cookingProgress[i] = 0f;
                    }
                    // Fired pots never fall through to the smelting path below.
                    continue;
                }

                // Normal cook-type smelting fallback
                if (smeltingType == "Cook")
                {
                    // Smelting heats the item itself toward the stove temperature and compares the
                    // updated value with the melting point.
                    float itemTemp = stack.Collectible.GetTemperature(Api.World, stack);
                    float newItemTemp = changeTemperature(itemTemp, stoveTemperature, dt);
                    stack.Collectible.SetTemperature(Api.World, stack, newItemTemp, true);

                    // Progress only rises while the item is at or above its melting point. Below
                    // it, the progress made so far is kept.
                    if (newItemTemp >= combustProps.MeltingPoint)
                    {
                        cookingProgress[i] += dt;

                        // For example, a melting duration of 30 needs about 300 ticks of 0.1 s
                        // while hot enough.
                        if (cookingProgress[i] >= combustProps.MeltingDuration)
                        {
                            // The smelted output keeps the input's stack size. For example, 4
                            // input items become 4 of the smelted stack, so the whole stack
                            // converts at once.
                            ItemStack smelted = combustProps.SmeltedStack.ResolvedItemstack.Clone();
                            smelted.StackSize = stack.StackSize;

                            slot.Itemstack = smelted;
                            cookingProgress[i] = 0f;
                            slot.MarkDirty();
                            MarkDirty();
                        }
                    }
                }
            }
        }

        

        /// <summary>
        /// Heat given to neighbouring receivers is fixed at 10 while burning and 0 otherwise. The
        /// positions passed in are not used.
        /// </summary>
        public float GetHeatStrength(IWorldAccessor world, BlockPos heatSourcePos, BlockPos heatReceiverPos)
        {
            if (!isBurning) return 0f;
            return 10f;
        }

        /// <summary>
        /// Moves fromTemp toward toTemp by dt × (1 + gap/HAF), snapping to the target when the step
        /// would overshoot. For example, going from 20 to 700 with dt 0.1: gap 680, step 0.1 + 0.1
        /// × 680/28 ≈ 2.53, giving about 22.53. Going from 500 to 20 gives a step of about 1.81
        /// downward.
        /// </summary>
        private float changeTemperature(float fromTemp, float toTemp, float dt)
        {
            float diff = Math.Abs(fromTemp - toTemp);
            float change = dt + dt * (diff / HAF);
            // The snap stops the value from oscillating around the target once the remaining gap
            // is smaller than one step.
            if (diff < change) return toTemp;
            if (fromTemp > toTemp) change = -change;

            return fromTemp + change;
        }

        /// <summary>
        /// Flips the door state. The door sound plays at the clicked position.
        /// </summary>
        public void ToggleDoor(IPlayer byPlayer, BlockSelection blockSel)
        {
            var targetPos = blockSel.Position;

            Api.World.PlaySoundAt(new AssetLocation("sounds/block/cokeovendoor-close"), targetPos, 0, byPlayer);

            isDoorOpen = !isDoorOpen;
            MarkDirty();
            // Marks the block for re-tesselation so OnTesselation swaps between the open and
            // closed door meshes.
            Api.World.BlockAccessor.MarkBlockDirty(Pos);
        }
        /// <summary>
        /// Routes a right click by selection box and held item. The first matching rule wins: Ctrl
        /// on the door, the firebox with the door open, an empty-handed take, an empty fired bowl
        /// drawing liquid, and finally placing the held item. The return value reports whether the
        /// click was used.
        /// </summary>
        public bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            bool isCtrlKeyPressed = byPlayer.Entity.Controls.CtrlKey;

            // Step 1: Handle door toggle separately
            if (isCtrlKeyPressed)
            {
                int boxIndex = blockSel.SelectionBoxIndex;
                // Box 5 is the door. Ctrl-clicking any other box continues to the rules below.
                if (boxIndex == 5)
                {
                    ToggleDoor(byPlayer, blockSel);
                    MarkDirty();
                    return true;
                }
            }

            // The hotbar slot is read before any rule runs, so every path below works on the item
            // in the player's hand.
            ItemSlot playerSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            bool isEmptyPlayerSlot = playerSlot.Empty;

            if (playerSlot.Itemstack != null)
            {
                Api.World.Logger.Debug("[Stove] player slot == " + playerSlot.Itemstack.Collectible.Code.Path);
            }
                

            //Door stuff done? "fully open to adding or removing fuel"
            if (blockSel.SelectionBoxIndex == 0 && isDoorOpen)
            {
                // The firebox only takes actions through an open door, and never with an empty
                // hand. With the door closed, box 0 falls through to TryPut, which rejects box 0.
                if (playerSlot?.Itemstack == null)
                    return false;

                // A lit torch or a firestarter only lights the fire when logs are loaded and it is
                // not already burning. Otherwise the code check below still runs.
                if (playerSlot.Itemstack.Collectible.Code.Path == "torch-basic-lit-up" || playerSlot.Itemstack.Collectible.Code.Path == "firestarter")
                {
                    if (firewoodCount > 0 && !isBurning)
                    {
                        LightFire();
                        return true; // You may want to break out after lighting to avoid adding fuel too
                    }
                }
                // Any item whose code path contains "firewood" counts as fuel.
                if (playerSlot.Itemstack.Collectible.Code.Path.Contains("firewood"))
                {
                    return TryPutFuel(playerSlot);
                }
                // Other held items are not consumed at the firebox.
                return false;
            }

            // With an empty hand, clicking burner boxes 1 to 4 takes the item from that slot.
            if (blockSel.SelectionBoxIndex > 0 && blockSel.SelectionBoxIndex != 5 && isEmptyPlayerSlot)
            {
                if (TryTake(byPlayer, blockSel))
                {
                    return true;
                }
                return false;
            }

            // Only run TryTakeLiquid if:
            // - The player is clicking a slot (box 1–4)
            // - The player holds an empty fired bowl
            if (blockSel.SelectionBoxIndex > 0 && blockSel.SelectionBoxIndex != 5 &&
                playerSlot.Itemstack?.Collectible?.Code?.Path != null &&
                playerSlot.Itemstack.Collectible.Code.Path.StartsWith("bowl-") &&
                playerSlot.Itemstack.Collectible.Code.Path.EndsWith("-fired") &&
                playerSlot.Itemstack.Attributes?["contents"] == null &&
                playerSlot.Itemstack.Attributes?["contents"] == null)
            {
                // Drawing liquid needs a fired bowl without "contents". A bowl that already holds
                // contents goes to TryPut instead, where it can add its liquid to a pot.
                if (TryTakeLiquid(playerSlot, byPlayer, blockSel))
                {
                    return true;
                }
                return false;
            }

            //last if its not any of those then it must be a dish or fuel source
            AssetLocation? sound = new AssetLocation("sounds/player/build"); // blank by default this needs sound else it crashes
           
            // Any remaining click, including one on the door without Ctrl, ends in TryPut, which
            // only accepts boxes 1 to 4.
            if (TryPut(playerSlot, blockSel, byPlayer))
            {
                Api.World.PlaySoundAt(sound ?? new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer);

                return true;
            }

            return false;
        }



        /// <summary>
        /// Total burn time is fixed at ignition from the loaded logs. For example, 10 logs × 24 =
        /// 240 seconds, about 2400 ticks.
        /// </summary>
        private void LightFire()
        {
            if (isBurning) return;

            isBurning = true;
            // Logs loaded before lighting are only counted. Their burn time is added here in a
            // single step.
            fuelBurnTime = firewoodCount * 24f; // 24s per log (24 in-game seconds = 1hour irl)
            maxFuelBurnTime = fuelBurnTime;     // Optional: scale for animation
            // Stored and saved, but the heating target in OnBurnTick is the constant 700, not this
            // field.
            maxTemperature = 500f;              // For fire texture/effect intensity

            MarkDirty(); // This will sync fuelBurnTime, isBurning, firewoodCount, etc. to the client
            Api.World.PlaySoundAt(new AssetLocation("sounds/torch-ignite"), Pos.X, Pos.Y, Pos.Z, null);
        }

        /// <summary>
        /// Builds the hover text for the box under the player's cursor. The firebox shows fuel, the
        /// door shows the Ctrl hint, and burner boxes show the item, its temperature, its progress
        /// and the stove temperature.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            base.GetBlockInfo(forPlayer, sb);
            sb.AppendLine();
            if (forPlayer?.CurrentBlockSelection == null)
            {
                return;
            }

            // Without a current block selection, only the base info and a blank line are shown.
            int boxIndex = forPlayer.CurrentBlockSelection.SelectionBoxIndex;
            if (boxIndex == 0) //firewood timer
            {
                sb.AppendLine("Burn time remaining:" + fuelBurnTime);
                sb.AppendLine(isBurning.ToString());
                return;
            }

            if(boxIndex== 5) //door
            {
                sb.AppendLine("open me: control right click");
                return;
            }


            // Boxes 1 to 4 map to inventory index box minus one.
            if (boxIndex <= inventory.Count)
            {
                if (!inventory[boxIndex - 1].Empty)
                {
                    
                    sb.AppendLine(inventory[boxIndex - 1].Itemstack.GetName());
                    sb.AppendLine(inventory[boxIndex - 1].Itemstack.Collectible.GetTemperature(Api.World, inventory[boxIndex - 1].Itemstack).ToString());

                    var combustProps = inventory[boxIndex - 1].Itemstack.Collectible?.CombustibleProps;

                    if (combustProps != null)
                    {
                        // This line is shown for any item with combustible props, whether or not
                        // it smelts, and always compares against MeltingDuration.
                        sb.AppendLine($"Cooked: {cookingProgress[boxIndex - 1]:0.0}s / {combustProps.MeltingDuration}s");
                    }

                    sb.AppendLine("stove temp:" + stoveTemperature.ToString());

                    //is this a clay pot with food inside?
                    string? code = inventory[boxIndex - 1].Itemstack.Collectible?.Code?.Path;
                    // Fired pots also show meal progress against the ingredient-based cook time,
                    // followed by each stored ingredient.
                    if (code != null && code.StartsWith("claypot-") && code.EndsWith("-fired"))
                    {
                        sb.AppendLine("complex recipe info below");//this part gets cut off by the overlay in game
                        sb.AppendLine($"Cooked: {cookingProgress[boxIndex - 1]:0.0}s / {mealcooktime[boxIndex -1]}s");
                        foreach (var ingredient in slotIngredients[boxIndex - 1])
                        {
                            sb.AppendLine(ingredient.ToString());
                        }
                    }
                }
                else
                {
                    sb.AppendLine("empty burner");
                    sb.AppendLine("stove temp:" + stoveTemperature.ToString());
                }
            }
        }

        /// <summary>
        /// Loads state saved by ToTreeAttributes. It also runs when the server sends an update, and
        /// it ends by redrawing so door, fire and slot visuals match the loaded state.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            // The inventory is read from its own subtree, keyed "inventory".
            if (tree.HasAttribute("inventory"))
            {
                Inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            }

            for (int i = 0; i < 4; i++)
            {
                cookingProgress[i] = tree.GetFloat($"cookingProgress{i}", 0f);

                // Each slot's list is cleared first so that a repeated load does not pile old
                // entries on top of new ones.
                slotIngredients[i].Clear();
                int index = 0;
                while (true)
                {
                    // Ingredients are read under keys "recipe_item_{slot}_{n}" from n = 0 upward,
                    // stopping at the first missing key. For example, keys _0, _1 and _3 load only
                    // two entries.
                    string key = $"recipe_item_{i}_{index}";
                    if (!tree.HasAttribute(key)) break;

                    var stack = tree.GetItemstack(key);
                    if (stack != null)
                    {
                        stack.ResolveBlockOrItem(worldForResolving);
                        slotIngredients[i].Add(stack);
                    }

                    index++;
                }
            }

            // Missing keys default to 0 or false, so a stove whose tree lacks these values loads
            // cold, unlit and with an empty firebox.
            stoveTemperature = tree.GetFloat("stoveTemperature", 0f);
            fuelBurnTime = tree.GetFloat("fuelBurnTime", 0f);
            maxFuelBurnTime = tree.GetFloat("maxFuelBurnTime", 0f);
            isDoorOpen = tree.GetBool("isDoorOpen", false);
            firewoodCount = tree.GetInt("firewoodCount", 0);
            isBurning = tree.GetBool("isBurning", false);

            maxTemperature = tree.GetFloat("maxTemperature", 0f);

            // Redraws after all fields are set, so the meshes use the loaded door and fire state.
            RedrawAfterReceivingTreeAttributes(worldForResolving);
        }

        /// <summary>
        /// Saves every piece of state that FromTreeAttributes reads: per-slot progress, ingredients
        /// under numbered keys, the inventory subtree, and the fuel, door and temperature values.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            for (int i = 0; i < 4; i++)
            {
                tree.SetFloat($"cookingProgress{i}", cookingProgress[i]);

                // Ingredient indices are written without gaps from 0, which matches the loader
                // that stops at the first missing index.
                int index = 0;
                foreach (var stack in slotIngredients[i])
                {
                    tree.SetItemstack($"recipe_item_{i}_{index}", stack);
                    index++;
                }
            }

            // The inventory is written into a separate tree so it can be loaded again from the
            // "inventory" key.
            var invTree = new TreeAttribute();
            Inventory.ToTreeAttributes(invTree);
            tree["inventory"] = invTree;

            tree.SetFloat("stoveTemperature", stoveTemperature);
            tree.SetFloat("fuelBurnTime", fuelBurnTime);
            tree.SetFloat("maxFuelBurnTime", maxFuelBurnTime);
            tree.SetBool("isDoorOpen", isDoorOpen);
            tree.SetInt("firewoodCount", firewoodCount);
            tree.SetBool("isBurning", isBurning);

            tree.SetFloat("maxTemperature", maxTemperature);
        }




        /// <summary>
        /// Adds one log from the held stack. Before lighting it is counted up to 10 logs. While
        /// burning, it adds 24 seconds as long as the remaining time is at most 216 (24 × 9). For
        /// example, 200 s left becomes 224, while 220 s left is refused. Burning logs do not raise
        /// firewoodCount.
        /// </summary>
        private bool TryPutFuel(ItemSlot playerSlot)
        {
            // Zero burn time means the fire is unlit, because burning starts with at least 24
            // seconds and the tick resets the value to exactly 0 when it runs out.
            if (fuelBurnTime == 0f)
            {
                if (firewoodCount >= maxFirewood)
                    return false;

                playerSlot.TakeOut(1); // consume the player's item
                firewoodCount++;

                MarkDirty();
                return true;
            }
            else if (fuelBurnTime <= 24f * (maxFirewood - 1))
            {
                // Unlike the unlit branch, this branch does not mark the block dirty.
                fuelBurnTime += 24f;
                playerSlot.TakeOut(1); // consume the player's item
                return true;
            }

            return false;
        }

        /// <summary>
        /// Puts the held item into burner slot box−1. An empty slot takes one item of any kind. A
        /// slot holding a fired clay pot takes a cooking ingredient or a liquid from a container
        /// instead. Any other occupied slot refuses.
        /// </summary>
        private bool TryPut(ItemSlot slot, BlockSelection blockSel, IPlayer player)
        {
            if (slot?.Itemstack == null)
                return false;

            int selectedBox = blockSel.SelectionBoxIndex;
            // Only boxes 1 to 4 are accepted, which rules out the firebox (0) and the door (5).
            if (selectedBox < 1 || selectedBox >= 5)
                return false;

            ItemSlot targetSlot = Inventory[selectedBox - 1];
            bool isLiquid = false;
            ItemStack liquidStack = null;
            ILiquidSource sourceLiquRecipeIngBlock = null;

            // One item is moved into the empty slot. This is how pots and smeltable items first
            // get onto a burner.
            if (targetSlot.Empty)
            {
                //if inventorystack is empty just put as normal
                int moved = slot.TryPutInto(Api.World, inventory[selectedBox - 1], 1);

                if (moved > 0)
                {
                    MarkDirty(false);

                }

                return moved > 0;
            }
           

            // --- Cooking stacking logic ---
            string? code = targetSlot.Itemstack?.Collectible?.Code?.Path;
            // For pots, the held item must either match some cooking recipe or carry "contents".
            // The contents case is handled as a liquid source below.
            if (code != null && code.StartsWith("claypot-") && code.EndsWith("-fired"))
            {
                // Check if the player's slot has valid cookable content
                if (!(IsValidCookingIngredient(slot.Itemstack) || slot.Itemstack.Attributes?["contents"] != null))
                {
                    return false;
                }
                else if(slot.Itemstack.Attributes?["contents"] != null)
                {
                    //puting liquids in please
                    if (slot.Itemstack.Collectible is ILiquidSource sourceItem)
                    {
                        // GetContent is used only to read the liquid for comparison. The liquid is
                        // actually drawn out later with TryTakeContent.
                        sourceLiquRecipeIngBlock = sourceItem;
                        liquidStack = sourceItem.GetContent(slot.Itemstack);
                        isLiquid = true;

                        if (liquidStack != null)
                        {
                            slot.MarkDirty();
                            MarkDirty(false);
                        }
                    }
                }

                // Holding Ctrl disables merging, so the item or liquid always goes into a new
                // ingredient entry, up to the four-entry limit.
                bool shiftKey = player.Entity.Controls.CtrlKey;
                bool foundCompatibleStack = false;

                // Track the stack size of each matching ingredient
                List<int> diffs = new List<int>() { 0, 0, 0, 0 };
                // diffs[i] holds the stack size of ingredient i when it has the same code as the
                // held item or the held liquid, and 0 otherwise. Four positions are enough because
                // the list never grows past four entries.
                int i = 0;

                // If liquid --> must compare liquid contents
                // If item --> must compare item stacks (like before)
                foreach (var ingredient in slotIngredients[selectedBox - 1])
                {
                    // The item comparison runs first. When the held item is a liquid container,
                    // only the liquid comparison can match its contents.
                    if (!shiftKey && ingredient != null && ingredient.Collectible.Code.Equals(slot.Itemstack.Collectible?.Code)) // Case 1 item compare
                    {
                        diffs[i] = ingredient.StackSize;
                    }
                    else if (!shiftKey && isLiquid && ingredient != null && ingredient.Collectible.Code.Equals(liquidStack.Collectible?.Code)) // Case 2 liquid compare
                    {
                        diffs[i] = ingredient.StackSize;
                    }
                    i++;
                }

                // --- Find the smallest matching stack, different limits for items vs liquids ---
                int index = -1;
                // Picks the smallest matching entry below the cap: 6 for items, 600 for liquids.
                // For example, diffs [5, 2, 0, 0] for a carrot selects index 1, which grows from 2
                // to 3. If every match is at or over the cap, a new entry is used instead.
                int bestDiff = int.MaxValue;

                for (int k = 0; k < diffs.Count; k++)
                {
                    int diff = diffs[k];

                    if (diff == 0)
                        continue;

                    if (!isLiquid && diff >= 6)
                        continue;

                    if (isLiquid && diff >= 600)
                        continue;

                    if (diff < bestDiff)
                    {
                        bestDiff = diff;
                        index = k;
                    }
                }

                // Add to existing stack if it's under 6/600
                if (index >= 0)
                {
                    // A solid item merge takes exactly one item from the held stack.
                    if (!isLiquid)
                    {
                        var existing = slotIngredients[selectedBox - 1][index];
                        existing.StackSize += 1;
                        slot.TakeOut(1);
                    }
                    else if (isLiquid)
                    {
                        var existing = slotIngredients[selectedBox - 1][index];
                        // Liquid portions grow by the amount drawn from the held container, up
                        // to maxFirewood (10) units per click.
                        ItemStack taken = sourceLiquRecipeIngBlock.TryTakeContent(slot.Itemstack, maxFirewood);
                        // When nothing could be drawn, the null result counts as adding 0.
                        existing.StackSize += taken?.StackSize ?? 0;
                    }
                    
                    foundCompatibleStack = true;
                }

                // If no stack found, create new one if under 4
                if (!foundCompatibleStack)
                {
                    // A fifth distinct entry is refused and nothing is taken from the player.
                    if (slotIngredients[selectedBox - 1].Count >= 4)
                    {
                        return false;
                    }

                    if(!isLiquid)
                    {
                        ItemStack item = slot.TakeOut(1);
                        slotIngredients[selectedBox - 1].Add(item);
                    }
                    else
                    {
                        // The new liquid entry holds whatever portion TryTakeContent returns, up
                        // to 10 units.
                        liquidStack = sourceLiquRecipeIngBlock.TryTakeContent(slot.Itemstack, maxFirewood);
                        slotIngredients[selectedBox - 1].Add(liquidStack);
                    }
                }

                slot.MarkDirty();
                MarkDirty();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts a stack if any loaded cooking recipe has an ingredient matching it, with no
        /// ingredients excluded. The first match ends the search.
        /// </summary>
        private bool IsValidCookingIngredient(ItemStack stack)
        {
            if (stack == null) return false;

            var recipes = Api.GetCookingRecipes();
            foreach (var recipe in recipes)
            {
                if ( recipe.GetIngrendientFor(stack, Array.Empty<CookingRecipeIngredient>()) != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Empty-handed take from burner box 1 to 4. A pot first drops its stored ingredients into
        /// the world, then one item leaves the slot for the player's inventory or the ground. The
        /// return value is true whenever the slot held something.
        /// </summary>
        private bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
        {
            int boxIndex = blockSel.SelectionBoxIndex;
            if (boxIndex < 0 || boxIndex >= 5)
                return false;

            // Box 0 never arrives here, because OnInteract only calls this for boxes above 0.
            ItemSlot targetSlot = Inventory[boxIndex - 1];
            if (!targetSlot.Empty)
            {
                string? code =targetSlot.Itemstack?.Collectible?.Code?.Path;
                // Pot ingredients are not kept with the pot. They are spawned as item entities so
                // they are not lost when the pot leaves the slot.
                if (code != null && code.StartsWith("claypot-") && code.EndsWith("-fired"))
                {
                    // Drop all the ingredients back to the player
                    foreach (var ingredient in slotIngredients[boxIndex - 1])
                    {
                        if (ingredient != null)
                        {
                            // Spawn the ingredients as item entities in the world
                            Vec3d pos = Pos.ToVec3d().Add(0.5, 1, 0.5); // Slightly above the block
                            // Each ingredient appears at the top centre of the block.
                            Api.World.SpawnItemEntity(ingredient, pos);
                        }
                    }

                    // Clear the ingredients list after dropping
                    slotIngredients[boxIndex - 1].Clear();
                    MarkDirty();
                }

                // Only one item is taken, but each slot holds a single item because TryPut moves
                // one at a time.
                ItemStack stack = Inventory[boxIndex - 1].TakeOut(1);

                // Try to give the item to player
                if (byPlayer.InventoryManager.TryGiveItemstack(stack))
                {
                    AssetLocation? sound = stack.Block?.Sounds?.Place;
                    Api.World.PlaySoundAt(sound ?? new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer);
                    // Progress is only reset when the give succeeded.
                    cookingProgress[boxIndex - 1] = 0; // Reset cooking timer
                }

                // Drop item if player's inventory was full
                if (stack.StackSize > 0)
                {
                    // Whatever the player could not receive is dropped at the block position.
                    Api.World.SpawnItemEntity(stack, this.Pos);
                }

                // Update visual mesh if needed
                updateMesh(boxIndex - 1);
                // Marks the block entity dirty so clients get the emptied slot and the cleared
                // ingredients.
                MarkDirty();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills a held empty bowl from the pot's liquid entries. Only entries whose size divides
        /// evenly by 10 are offered, e.g. 30 qualifies and 25 does not. It returns true for any
        /// fired pot, even if nothing was moved.
        /// </summary>
        private bool TryTakeLiquid(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (slot?.Itemstack == null)
                return false;

            int boxIndex = blockSel.SelectionBoxIndex;
            if (boxIndex < 0 || boxIndex >= 5)
                return false;

            // Box 0 never arrives here, because OnInteract only calls this for boxes above 0.
            ItemSlot targetSlot = Inventory[boxIndex - 1];
            string? targetCode = targetSlot.Itemstack?.Collectible?.Code?.Path;

            if (targetCode != null && targetCode.StartsWith("claypot-") && targetCode.EndsWith("-fired"))
            {
                // Emptied entries are gathered here and removed after the loop, since removing
                // from the list while enumerating it would throw.
                List<ItemStack> toRemove = new List<ItemStack>();

                foreach(var bowlCont in slotIngredients[boxIndex - 1])
                {
                    // Entries that are multiples of 10 are taken to be liquid portions, which
                    // TryPut adds in steps of up to 10.
                    if(bowlCont!=null && bowlCont.StackSize % maxFirewood == 0)
                    {
                        Api.World.Logger.Debug("attempt remove liquid");
                        if (slot.Itemstack.Collectible is ILiquidSink sink)
                        {
                            Api.World.Logger.Debug("sink not null");
                            int amountWanted = bowlCont.StackSize;
                            // The bowl decides how much of the entry it accepts. The entry then
                            // shrinks by the amount moved.
                            int moved = sink.TryPutLiquid(slot.Itemstack, bowlCont, amountWanted);

                            if (moved > 0)
                            {
                                Api.World.Logger.Debug($"[Stove] Returned {moved}x {bowlCont.Collectible.Code} to bowl.");
                                bowlCont.StackSize -= moved;

                                if(bowlCont.StackSize <= 0)
                                {
                                    toRemove.Add(bowlCont);
                                }

                                slot.MarkDirty();
                                MarkDirty(false);
                            }
                        }
                    }
                }

                // Entries that were fully moved leave the ingredient list, which frees space for a
                // new entry.
                foreach(var bowlCont in toRemove)
                {
                    slotIngredients[boxIndex-1].Remove(bowlCont);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the door and firepit meshes once per instance. On the server GenMesh returns
        /// empty meshes, so the flag is still set and this never retries.
        /// </summary>
        private void EnsureMeshesGenerated()
        {
            if (meshesGenerated) return;

            // The door shapes come from this mod's assets and are turned around the block centre
            // by the block's Y rotation, converted to radians.
            doorOpenMesh = GenMesh(new AssetLocation("daldania:shapes/block/stovedooropen.json"));
            doorClosedMesh = GenMesh(new AssetLocation("daldania:shapes/block/stovedoorclosed.json"));
            doorOpenMesh.Rotate(new Vec3f(0.5f, 0.0f, 0.5f), 0f, Block.Shape.rotateY * GameMath.DEG2RAD, 0f);
            doorClosedMesh.Rotate(new Vec3f(0.5f, 0.0f, 0.5f), 0f, Block.Shape.rotateY * GameMath.DEG2RAD, 0f);

            // Firepit meshes
            fireMeshEmpty = GenMesh(new AssetLocation("game:shapes/block/wood/firepit/extinct-normal.json"));
            // The firepit shapes come from the base game. They are shrunk to 0.9 width and depth
            // to fit inside the stove.
            fireMeshWithLogs = GenMesh(new AssetLocation("game:shapes/block/wood/firepit/construct5-normal.json")).Scale(Vec3f.Zero, .9f, 1f, .9f);
            fireMeshLit = GenMesh(new AssetLocation("game:shapes/block/wood/firepit/lit-normal.json")).Scale(Vec3f.Zero, .9f, 1f, .9f);

            // Each firepit mesh is raised by 1/16 of a block. The log and lit meshes are also
            // shifted by 0.05 to re-centre them after the scaling.
            fireMeshEmpty.Translate(0, 1 / 16f, 0);
            fireMeshWithLogs.Translate(0.05f, 1 / 16f, 0.05f);
            fireMeshLit.Translate(0.05f, 1 / 16f, 0.05f);

            // Setting the flag last means an exception in the calls above leaves it false.
            meshesGenerated = true;
        }

        /// <summary>
        /// Gives one transform per burner slot, placing slot items in the four quarters of the
        /// stove top. Each is rotated to match the block's "facing" attribute.
        /// </summary>
        protected override float[][] genTransformationMatrices()
        {
            float[][] tfMatrices = new float[4][];
            for (int j = 0; j < 4; j++)
            {

                // The facing comes from the block's attributes, where 0 to 3 are quarter turns. It
                // defaults to 0 when absent.
                int rotY = Block.Attributes?["facing"].AsInt(0) ?? 0; ;
                float x = 0;

                float y = 0;

                float z = 0;

                // Each slot sits a quarter block from the centre line on each axis. For example,
                // slot 0 is at x −1/4, z +1/4.
                switch (j)
                {
                    case 0: x = -1 / 4f; z = 1 / 4f; break;
                    case 1: x = -1 / 4f; z = -1 / 4f; break;
                    case 2: x = 1 / 4f; z = 1 / 4f; break;
                    case 3: x = 1 / 4f; z = -1 / 4f; break;
                    default: x = 1/2f; z = 1/2f; break;
                }

                // The rotation is applied around the origin, so these offsets bring the rotated
                // quarters back into the block. For example, facing 2 (180°) takes slot 0 from
                // (−1/4, 1/4) to (−5/4, −3/4) before rotating.
                switch (rotY)
                {
                    case 1: x -= 1; break;
                    case 2: x -= 1; z -= 1; break;
                    case 3: z -= 1; break;
                    case 0: break;
                }

                // One block up, so the items rest on top of the stove.
                y = 1f;

                // The rotation comes first in the chain, so the translation is done in the rotated
                // frame.
                float[] matrix =
                new Matrixf()
                .RotateYDeg(90 * rotY)
                .Translate(x, y, z)
                .Scale(1f, 1f, 1f)
                .Values
                ;

                // One matrix per inventory slot, in slot order.
                tfMatrices[j] = matrix;
            }
            return tfMatrices;
        }

        /// <summary>
        /// Adds the door mesh and one of three firepit meshes. It then returns the base result,
        /// which adds the displayed slot items using genTransformationMatrices.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            EnsureMeshesGenerated();

            // Render door
            if (isDoorOpen)
                mesher.AddMeshData(doorOpenMesh);
            else
                mesher.AddMeshData(doorClosedMesh);

            // Render firepit
            if (isBurning)
                mesher.AddMeshData(fireMeshLit);
            else if (firewoodCount > 0)
                mesher.AddMeshData(fireMeshWithLogs);
            else
                mesher.AddMeshData(fireMeshEmpty);

            // The base result is returned so that the display renderer can decide whether the
            // default block mesh is drawn as well.
            return base.OnTesselation(mesher, tessThreadTesselator);
        }

        /// <summary>
        /// Displayed slot items use each collectible's "onGroundTransform" placement.
        /// </summary>
        public override string AttributeTransformCode => "onGroundTransform";

        /// <summary>
        /// Loads a shape asset and tesselates it with this block as the texture source. On the
        /// server, or when the client API, tesselator or shape is unavailable, it returns an empty
        /// mesh instead of throwing.
        /// </summary>
        private MeshData GenMesh(AssetLocation assetLocation)
        {
            // Check if API is valid
            if (Api == null)
            {
                Api?.World.Logger.Error("[Stove] API is null when trying to generate mesh for: " + assetLocation);
                return new MeshData(true);
            }

            // Ensure this only runs on the client side
            if (Api.Side != EnumAppSide.Client)
            {
                // The server has no use for meshes, so it always receives an empty one.
                return new MeshData(true);
            }

            var capi = Api as ICoreClientAPI;
            if (capi == null)
            {
                Api.World.Logger.Error("[Stove] ICoreClientAPI is null - Cannot generate mesh.");
                return new MeshData(true);
            }

            if (capi.Tesselator == null)
            {
                Api.World.Logger.Error("[Stove] Tesselator is null!");
                return new MeshData(true);
            }

            // Load the shape
            Shape? shape = capi.Assets.TryGet(assetLocation, true)?.ToObject<Shape>();

            // A missing or unparsable shape is logged with its asset location, and an empty mesh
            // is returned.
            if (shape == null)
            {
                Api.World.Logger.Error($"[Stove] Failed to load shape: {assetLocation}");
                return new MeshData(true);
            }

            // Tesselate the shape into mesh data
            MeshData mesh;
            // The block is passed as the texture source, so the shape is drawn with this block's
            // textures.
            capi.Tesselator.TesselateShape(Block, shape, out mesh);

            return mesh;
        }

    }
}
