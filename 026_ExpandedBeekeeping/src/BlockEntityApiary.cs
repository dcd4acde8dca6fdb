/*
 * Runs a four-slot frame holder that sits on a brood box and turns inserted frames from their
 * "empty" state into "wax" and then "honey" over in-game hours. A server tick every 3 s measures
 * the calendar hours since the previous tick. While the block entity directly below reports it can
 * power the apiary, it adds those hours to each slot's progress. When progress reaches that slot's
 * randomised target, the slot's stack is replaced by the block variant with the next "state".
 * Inserting or removing a frame resets that slot's progress and rerolls its targets. The power
 * result is cached in poweredVisual and synced to clients through tree attributes, where it gates
 * bee particles and the info text. The three per-slot arrays run parallel to the inventory and are
 * saved as subtrees keyed "v0".."v3".
 */
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace ExpandedBeekeeping
{
    public class BlockEntityApiary : BlockEntityDisplay
    {
        // ------- Inventory (4 slots) -------
        InventoryGeneric inv;
        public override InventoryBase Inventory => inv;
        public override string InventoryClassName => "apiary";
        public override string AttributeTransformCode => "onapiaryTransform";

        // ------- Render state -------
        Block block;
        public float MeshAngle;
        Matrixf mat = new Matrixf();

        // ------- Production state -------
        bool poweredVisual;                 // last known powered-state (cached for GetBlockInfo/render)
        /// <summary>
        /// Calendar hours at the previous production tick; zero means no anchor has been stored
        /// yet.
        /// </summary>
        double lastCheckedAtTotalHours;     // Server-side anchor for the catch-up tick.
        /// <summary>
        /// Hour-based targets and the variance fraction all come from the shared mod config at the
        /// time of each roll.
        /// </summary>
        static ModConfig Cfg => ExpandedBeekeepingSystem.Config;

        // Per-slot progression. Indexed 0..3 to match inventory slots.
        double[] slotProgressHours = new double[4];
        /// <summary>
        /// Hours a slot must spend powered in the "empty" state before it becomes "wax".
        /// </summary>
        double[] slotTargetEmptyToWax = new double[4];
        /// <summary>
        /// Hours a slot must spend powered in the "wax" state before it becomes "honey".
        /// </summary>
        double[] slotTargetWaxToHoney = new double[4];

        // ------- Bee particles (gated on powered state) -------
        readonly SimpleParticleProperties Bees = new SimpleParticleProperties(
        1f, 1f,                                                      // min,max quantity
        ColorUtil.ToRgba(255, 215, 156, 65),                         // pale gold
        new Vec3d(),                                                 // min pos
        new Vec3d(),                                                 // max pos
        new Vec3f(0, 0, 0),                                          // min velo
        new Vec3f(0, 0, 0),                                          // max velo
        1.0f, 0f, 0.5f, 0.5f,
        EnumParticleModel.Quad
        )
        { RandomVelocityChange = true };
        /// <summary>
        /// Reused scratch vectors so each particle spawn does not allocate new ones.
        /// </summary>
        Vec3d startPos = new Vec3d();
        Vec3d endPos = new Vec3d();
        Vec3f minVelo = new Vec3f();

        public BlockEntityApiary()
        {
            // Four slots, matching the length of the three per-slot arrays.
            inv = new InventoryGeneric(4, null, null);
        }

        // -------- Brood Box lookup + power query ----------

        BlockEntityBroodBox GetBroodBox()
            => Api?.World?.BlockAccessor?.GetBlockEntity(Pos.DownCopy()) as BlockEntityBroodBox;

        // Powered = Brood Box directly below that reports it can power the Apiary.
        bool IsPowered(out BlockEntityBroodBox bb)
        {
            // Only the block position one below is checked, and only a BlockEntityBroodBox there
            // counts.
            bb = GetBroodBox();
            return bb != null && bb.CanPowerApiary();
        }

        // -------- Lifecycle ----------

        public override void Initialize(ICoreAPI api)
        {
            block = api.World.BlockAccessor.GetBlock(Pos);
            base.Initialize(api);
            // The inventory ID includes the position, so each apiary gets its own inventory
            // instance name.
            inv.LateInitialize("apiary-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);

            // Progression, catch-up and target rolling happen only on the server; clients learn
            // the results through MarkDirty syncs.
            if (api.Side == EnumAppSide.Server)
            {
                // Slower tick (3s) than the box — production is fine-grained but bounded.
                RegisterGameTickListener(TickProduction, 3000);

                // On first placement OR after schema upgrade: anchor to "now" so we don't
                // dump weeks' worth of catch-up at the first tick.
                if (lastCheckedAtTotalHours <= 0) lastCheckedAtTotalHours = api.World.Calendar.TotalHours;

                // First-time / freshly-added slots need their targets seeded.
                for (int i = 0; i < inv.Count; i++)
                {
                    // A zero or negative target would turn the frame at once on the next powered
                    // tick, so slots loaded without stored targets get fresh ones.
                    if (slotTargetEmptyToWax[i] <= 0 || slotTargetWaxToHoney[i] <= 0)
                        RerollSlotTargets(i);
                }
            }

            // Clients only draw: they spawn particles and react to transform-editor events.
            if (api.Side == EnumAppSide.Client)
            {
                // Client: bee ambient particles, gated by the cached poweredVisual flag.
                RegisterGameTickListener(SpawnBeeParticles, 300);
                mat.RotateY(MeshAngle);
                api.Event.RegisterEventBusListener(OnEventBusEvent, 0.5, null);
            }
        }

        /// <summary>
        /// Rolls both targets of slot i around the configured base periods. For example, with
        /// variance 0.2 and a roll of r = -0.5 the multiplier is 0.9, so a 24 h base becomes 21.6
        /// h.
        /// </summary>
        void RerollSlotTargets(int i)
        {
            // Random ± variance on the base period. Re-rolled on each transition for fresh frames.
            double RandMul()
            {
                // NextDouble is in [0, 1), so r lies in [-1, 1) and the multiplier in [1 -
                // variance, 1 + variance).
                double r = Api.World.Rand.NextDouble() * 2 - 1; // [-1, 1]
                return 1.0 + r * Cfg.ProductionVariance;
            }
            slotTargetEmptyToWax[i] = Cfg.EmptyToWaxHours * RandMul();
            slotTargetWaxToHoney[i] = Cfg.WaxToHoneyHours * RandMul();
        }

        /// <summary>
        /// Handles the transform-editor events. It drops the cached meshes of every occupied
        /// displayed slot so that updateMeshes rebuilds them with the edited transforms.
        /// </summary>
        void OnEventBusEvent(string eventname, ref EnumHandling handling, IAttribute data)
        {
            if (eventname != "genjsontransform"
                && eventname != "oncloseedittransforms"
                && eventname != "onapplytransforms")
                return;

            // With no frames there are no cached meshes to invalidate.
            if (Inventory.Empty) return;

            for (int i = 0; i < DisplayedItems; i++)
            {
                if (Inventory[i].Empty) continue;
                string key = getMeshCacheKey(Inventory[i]);
                MeshCache.Remove(key);
            }
            updateMeshes();
            MarkDirty(true);
        }

        // -------- Right-click behaviour ----------
        /// <summary>
        /// Empty hand (or anything that is not a frame): take a frame out.
        /// Frame in hand: insert into next free slot.
        /// </summary>
        internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            ItemSlot held = byPlayer.InventoryManager.ActiveHotbarSlot;
            // A stack qualifies for insertion only when its collectible's JSON attributes set
            // "apiaryframeable" to true; a missing attribute counts as false.
            bool isFrameOrNest =
                held?.Itemstack?.Collectible?.Attributes?["apiaryframeable"].AsBool(false) == true;

            // A non-frame in hand falls through to taking a frame out, so right-clicking with any
            // other item still empties the selected slot.
            if (held.Empty || !isFrameOrNest)
            {
                return TryTake(byPlayer, blockSel);
            }



            var interactSound = held.Itemstack?.Block?.Sounds?.Place;
            var frameCode = held.Itemstack?.Collectible?.Code;
            if (TryPut(held, blockSel))
            {
                Api.World.PlaySoundAt(new AssetLocation("sounds/player/build"),
                    byPlayer.Entity, byPlayer, true, 16);
                Api.World.Logger.Audit("{0} Put 1x{1} into Apiary at {2}.",
                    byPlayer.PlayerName, frameCode, Pos);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts at the aimed slot and wraps around. With selection 2 and four slots it tries 2,
        /// 3, 0, 1. An out-of-range selection starts at 0. Only the first empty slot found is
        /// tried: if it refuses the item, the method returns false without trying later empty
        /// slots.
        /// </summary>
        bool TryPut(ItemSlot held, BlockSelection blockSel)
        {
            int sel = blockSel.SelectionBoxIndex;
            if (sel < 0 || sel >= inv.Count) sel = 0;
            for (int off = 0; off < inv.Count; off++)
            {
                int i = (sel + off) % inv.Count;
                if (inv[i].Empty)
                {
                    int moved = held.TryPutInto(Api.World, inv[i], 1);
                    if (moved > 0)
                    {
                        // A new frame starts from zero progress with its own freshly rolled
                        // targets.
                        slotProgressHours[i] = 0;
                        RerollSlotTargets(i);
                        MarkDirty();
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike insertion, taking uses only the exact aimed slot; an out-of-range selection box
        /// or an empty slot does nothing.
        /// </summary>
        bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
        {
            int sel = blockSel.SelectionBoxIndex;
            if (sel < 0 || sel >= inv.Count) return false;
            if (inv[sel].Empty) return false;

            ItemStack stack = inv[sel].TakeOut(1);
            if (byPlayer.InventoryManager.TryGiveItemstack(stack))
            {
                Api.World.PlaySoundAt(new AssetLocation("sounds/player/build"),
                    byPlayer.Entity, byPlayer, true, 16);
            }
            // Whatever the player's inventory could not absorb drops as an item entity at the
            // block centre.
            if (stack.StackSize > 0)
            {
                Api.World.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
            }

            Api.World.Logger.Audit("{0} Took 1x{1} from Apiary at {2}.",
                byPlayer.PlayerName, stack.Collectible.Code, Pos);
            // The emptied slot is reset so the next frame inserted there starts clean.
            slotProgressHours[sel] = 0;
            RerollSlotTargets(sel);
            MarkDirty();
            return true;
        }

        // -------- Production tick (server, 3s) ----------
        /// <summary>
        /// Per-slot state progression. Each tick, the slot's progress accumulates only while
        /// the Apiary is currently powered.
        /// At threshold, the block at that slot is swapped to its next-state variant.
        /// </summary>
        void TickProduction(float dt)
        {
            // The listener is only registered on the server, so this check is defensive.
            if (Api.Side != EnumAppSide.Server) return;

            double nowH = Api.World.Calendar.TotalHours;
            double deltaH = nowH - lastCheckedAtTotalHours;
            // A backwards calendar jump counts as zero elapsed time rather than subtracting
            // progress.
            if (deltaH < 0) deltaH = 0;
            // The anchor advances on every tick, powered or not, so hours spent unpowered are
            // never credited later.
            lastCheckedAtTotalHours = nowH;

            bool nowPowered = IsPowered(out _);
            bool visualFlip = nowPowered != poweredVisual;
            poweredVisual = nowPowered;

            if (!poweredVisual)
            {
                // Nothing progresses while unpowered; only a change in the power state is worth
                // syncing, so client particles and info text stop.
                if (visualFlip) MarkDirty();      // power-bool flip for client particle gate
                return;
            }

            bool any = false;
            for (int i = 0; i < inv.Count; i++)
            {
                var stack = inv[i].Itemstack;
                // Slots holding items rather than blocks have no state variant and are skipped.
                if (stack?.Block == null) continue;

                string state = stack.Block.Variant?["state"];

                // Only the "empty" and "wax" states advance; "honey", "brood" or any other state
                // stays as it is.
                switch (state)
                {
                    
                    case "empty":
                        slotProgressHours[i] += deltaH;
                        // If the swap fails because no "wax" variant exists, progress keeps
                        // growing and the swap is retried on every later tick.
                        if (slotProgressHours[i] >= slotTargetEmptyToWax[i])
                        {
                            if (TrySwapFrameState(i, "wax"))
                            {
                                // Only the wax-to-honey target is rerolled here; the empty-to-wax
                                // target is rolled again when a frame is inserted or taken.
                                slotProgressHours[i] = 0;
                                // Re-roll the wax->honey target for the new wax state.
                                slotTargetWaxToHoney[i] = Cfg.WaxToHoneyHours
                                    * (1.0 + (Api.World.Rand.NextDouble() * 2 - 1) * Cfg.ProductionVariance);
                                any = true;
                            }
                        }
                        break;

                    case "wax":
                        slotProgressHours[i] += deltaH;
                        if (slotProgressHours[i] >= slotTargetWaxToHoney[i])
                        {
                            if (TrySwapFrameState(i, "honey"))
                            {
                                slotProgressHours[i] = 0;
                                any = true;
                            }
                        }
                        break;
                }
            }

            // One sync per tick covers every slot that changed state and any change in power.
            if (any || visualFlip) MarkDirty();
        }

        /// <summary>
        /// Swap the frame block at slot <paramref name="slotIndex"/> to the same block
        /// but the new state variant. Returns false on any missing block variant.
        /// </summary>
        bool TrySwapFrameState(int slotIndex, string newState)
        {
            // Only the block's state variant changes; the slot always ends up with a fresh stack
            // of size 1, so stack attributes are not carried over.
            var block = inv[slotIndex].Itemstack?.Block;
            if (block == null) return false;
            var newCode = block.CodeWithVariant("state", newState);
            var newBlock = Api.World.GetBlock(newCode);
            if (newBlock == null) return false;
            inv[slotIndex].Itemstack = new ItemStack(newBlock, 1);
            return true;
        }

        // -------- GetBlockInfo ----------

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            // Uses the cached power state from the last production tick.
            BlockEntityBroodBox bb = GetBroodBox();
            // The cached value is used rather than a fresh IsPowered check, so the server and
            // clients show the state from the last production tick.
            bool powered = poweredVisual;
            sb.AppendLine(powered ? Lang.Get("Populated") : Lang.Get("Unpopulated"));
            if (powered && bb != null)
            {
                sb.AppendLine(Lang.Get("Nearby flowers: {0}", bb.NearbyFlowers));

                // The colony size is turned into a language key ("population-" plus the value)
                // before translating.
                sb.AppendLine(Lang.Get("Population Size: {0}", Lang.Get("population-" + bb.ColonySize)));
            }

            BlockSelection sel = forPlayer.CurrentBlockSelection;
            if (sel != null)
            {
                int idx = sel.SelectionBoxIndex;
                // An out-of-range selection index shows slot 0 instead of nothing.
                if (idx < 0 || idx >= inv.Count) idx = 0;
                ItemSlot slot = inv[idx];
                sb.AppendLine();
                sb.AppendLine(slot.Empty ? Lang.Get("Empty") : DescribeFrame(slot.Itemstack));
            }
        }

        /// <summary>
        /// Gives a translated label per frame state. Non-frames and unknown states fall back to the
        /// stack's own name.
        /// </summary>
        string DescribeFrame(ItemStack stack)
        {
            if (stack?.Collectible == null) return Lang.Get("expandedbeekeeping:empty");

            string state = stack.Block?.Variant?["state"];

            // The frameable flag is accepted from any of three places: the stack's own attributes,
            // the collectible's JSON attributes, or the block's JSON attributes.
            bool isFrame = stack.Attributes?.GetBool("apiaryframeable", false) == true
                        || stack.Collectible.Attributes?["apiaryframeable"].AsBool(false) == true
                        || stack.Block?.Attributes?["apiaryframeable"].AsBool(false) == true;

            if (isFrame && state != null)
                switch (state)
                {
                    case "empty": return Lang.Get("expandedbeekeeping:frame-empty");
                    case "wax": return Lang.Get("expandedbeekeeping:frame-wax");
                    case "honey": return Lang.Get("expandedbeekeeping:frame-honey");
                    case "brood": return Lang.Get("expandedbeekeeping:frame-brood");
                }

            return stack.GetName();
        }

        // -------- Tree attribute serialisation --------

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            MeshAngle = tree.GetFloat("meshAngle", 0);
            poweredVisual = tree.GetBool("poweredVisual", false);
            lastCheckedAtTotalHours = tree.GetDouble("lastCheckedAtTotalHours", 0);

            ITreeAttribute invTree = tree.GetTreeAttribute("inventory");
            // The inventory is restored from its own "inventory" subtree.
            if (invTree != null) Inventory.FromTreeAttributes(invTree);

            // Parallel per-slot arrays.
            slotProgressHours = ReadArr("slotProgressHours", inv.Count);
            slotTargetEmptyToWax = ReadArr("slotTargetEmptyToWax", inv.Count);
            slotTargetWaxToHoney = ReadArr("slotTargetWaxToHoney", inv.Count);

            // Lets the display base class refresh its meshes for the newly received slot contents.
            RedrawAfterReceivingTreeAttributes(worldForResolving);

            double[] ReadArr(string key, int n)
            {
                double[] arr = new double[n];
                ITreeAttribute sub = tree.GetTreeAttribute(key);
                if (sub != null)
                {
                    for (int i = 0; i < n; i++) arr[i] = sub.GetDouble("v" + i, 0);
                }
                return arr;
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetFloat("meshAngle", MeshAngle);
            tree.SetBool("poweredVisual", poweredVisual);
            tree.SetDouble("lastCheckedAtTotalHours", lastCheckedAtTotalHours);

            TreeAttribute invTree = new TreeAttribute();
            inv.ToTreeAttributes(invTree);
            // Written as a separate subtree so FromTreeAttributes can read it back under the same
            // key.
            tree["inventory"] = invTree;

            WriteArr("slotProgressHours", slotProgressHours);
            WriteArr("slotTargetEmptyToWax", slotTargetEmptyToWax);
            WriteArr("slotTargetWaxToHoney", slotTargetWaxToHoney);

            // Each array becomes a subtree whose keys are "v" plus the slot index, matching
            // ReadArr.
            void WriteArr(string key, double[] arr)
            {
                TreeAttribute sub = new TreeAttribute();
                for (int i = 0; i < arr.Length; i++) sub.SetDouble("v" + i, arr[i]);
                tree[key] = sub;
            }
        }

        // -------- Render transforms ----------

        protected override float[][] genTransformationMatrices()
        {
            // One matrix per inventory slot, placing each frame side by side inside the housing.
            float[][] tfMatrices = new float[inv.Count][];

            float startX = -0.9375f;
            float spacingX = 0.25f;      // 4px spacing between frames
            float frameOffsetZ = 0.90625f;
            float frameHeightY = 0.53125f;

            float angleHor = MeshAngle;

            // At 0° and 180° mirror the left-to-right order
            // so frames always read in the same direction regardless of apiary facing.
            int angleDeg = (int)System.Math.Round(angleHor * GameMath.RAD2DEG) % 360;
            if (angleDeg < 0) angleDeg += 360;
            bool mirror = (angleDeg == 0 || angleDeg == 180);

            for (int i = 0; i < tfMatrices.Length; i++)
            {
                int visualIndex = mirror ? (tfMatrices.Length - 1 - i) : i;
                // Visual index 0 gives -1.4375 and index 3 gives -0.6875, 0.25 blocks apart,
                // before the facing rotation is applied.
                float posX = startX + (spacingX * visualIndex) - 0.5f;  // Frame X position

                // The steps rotate around the block centre by the facing, move to the frame's row
                // position, then turn the frame upright and flip it about its own centre.
                tfMatrices[i] = new Matrixf()
                    .Translate(0.5f, 0f, 0.5f)
                    .RotateY(angleHor)

                    .Translate(posX, frameHeightY, frameOffsetZ)

                    .Translate(0.5f, 0.5f, 0.5f)
                    .RotateZDeg(90)            // stand the frame up
                    .Translate(-0.5f, -0.5f, -0.5f)
                    .Translate(-0.5f, 0.0f, -0.5f)
                    .RotateXDeg(180)
                    .Values
                ;
            }

            return tfMatrices;
        }

        // -------- Bee ambient particles (only when powered) ----------

        void SpawnBeeParticles(float dt)
        {
            // Clients rely on the synced poweredVisual flag, not on their own brood box check.
            if (!poweredVisual) return;     // no bees rendering on unpowered Apiaries

            // Day/night gate: only spawns when daylight is strong enough.
            float light = Api.World.Calendar.GetDayLightStrength(Pos.X, Pos.Z);
            // A spawn happens only when a roll is at most 2·light − 0.5. At light 0.25 the
            // threshold is 0, so there are almost no bees; at 0.5 the chance is about half; at
            // 0.75 or more there is always a spawn.
            if (Api.World.Rand.NextDouble() > 2f * light - 0.5) return;

            Bees.MinQuantity = 1f;
            var rand = Api.World.Rand;
            // An even split between bees buzzing above the hive and bees arriving from a 5×2×5
            // area around it.
            if (rand.NextDouble() > 0.5)
            {
                // Bees hovering in place
                startPos.Set(Pos.X + 0.5, Pos.Y + 0.6, Pos.Z + 0.5);
                minVelo.Set((float)rand.NextDouble() * 3 - 1.5f,
                            (float)rand.NextDouble() * 1 - 0.5f,
                            (float)rand.NextDouble() * 3 - 1.5f);
                Bees.MinPos = startPos;
                Bees.MinVelocity = minVelo;
                Bees.LifeLength = 1f;
                Bees.WithTerrainCollision = true;
            }
            else
            {
                // Bees flying towards the hive
                startPos.Set(Pos.X + rand.NextDouble() * 5 - 2.5,
                             Pos.Y + rand.NextDouble() * 2 - 1,
                             Pos.Z + rand.NextDouble() * 5 - 2.5);
                endPos.Set(Pos.X + 0.5, Pos.Y + 0.6, Pos.Z + 0.5);

                // The velocity points from the random start to the hive entrance, halved.
                minVelo.Set((float)(endPos.X - startPos.X),
                            (float)(endPos.Y - startPos.Y),
                            (float)(endPos.Z - startPos.Z));
                minVelo /= 2f;

                Bees.MinPos = startPos;
                Bees.MinVelocity = minVelo;
                Bees.WithTerrainCollision = true;
            }
            // LifeLength is set only in the hovering branch, so arriving bees keep whatever length
            // the last spawn left.
            Api.World.SpawnParticles(Bees);
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }


        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            // Outside the client there is no mesher to draw with.
            if (Api == null || Api.Side != EnumAppSide.Client) return false;

            // Render the apiary housing itself.
            MeshData mesh;
            tesselator.TesselateBlock(Block, out mesh);

            // Apply the housing's own rotation before adding.
            if (MeshAngle != 0)
            {
                // The housing mesh is turned about its centre by the same MeshAngle the frame
                // transforms use, so frames and housing line up.
                mesh = mesh.Rotate(Vec3f.Half, 0f, MeshAngle, 0f);
            }
            mesher.AddMeshData(mesh);

            // Each occupied inventory slot draws its frame via the display base class.
            base.OnTesselation(mesher, tesselator);
            // Returning true reports that the housing mesh has already been added, so the default
            // block mesh is not added again.
            return true;
        }
    }
}
