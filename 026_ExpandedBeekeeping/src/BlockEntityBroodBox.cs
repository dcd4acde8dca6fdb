/*
 * Runs a single-slot brood box that holds one apiary frame and, on the server, turns an empty or
 * wax frame into a brood frame once enough warm in-game hours pass near an occupied beehive or
 * skep. A 3-second tick adds up those hours. A tick of roughly 30 seconds scans the area in four
 * quadrant passes, counting bee-feed plants, occupied hives and empty skeps. Each completed scan
 * updates the colony size and may start or finish swarming a brood frame into the nearest empty
 * skep. A 1-second tick spawns beemobs near close players unless smoke is active. Progress, scan
 * state and swarm timers persist through the tree attributes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace ExpandedBeekeeping
{
    /// <summary>
    /// Derives from the display base so the frame in the slot is rendered with the single matrix
    /// built by genTransformationMatrices, and the base's mesh cache and redraw helpers are reused.
    /// </summary>
    public class BlockEntityBroodBox : BlockEntityDisplay
    {
        /// <summary>
        /// One slot, holding at most one frame; index 0 is the only slot the code reads or writes.
        /// </summary>
        private InventoryGeneric inv;

        Block block;
        /// <summary>
        /// Y rotation shared by the box mesh in OnTesselation and the frame's display matrix, so
        /// the frame turns together with the box.
        /// </summary>
        public float MeshAngle;
        MeshData cachedBlockMesh = null;

        /// <summary>
        /// Read on every use rather than copied, so thresholds, radii and cooldowns follow whatever
        /// the mod system currently holds.
        /// </summary>
        private static ModConfig Cfg => ExpandedBeekeepingSystem.Config;
        public int NearbyFlowers => nearbyFlowers;
        public EnumHivePopSize ColonySize => colonySize;

        /// <summary>
        /// Skep positions gathered during the scan that is in progress; they are copied into
        /// emptySkeps only after all four passes finish, so the swarm logic never sees a half-built
        /// list.
        /// </summary>
        List<BlockPos> scanEmptySkeps = [];
        List<BlockPos> emptySkeps = [];

        /// <summary>
        /// In-game hours of incubation accrued for the current empty or wax frame, compared against
        /// BroodHoursWax or BroodHoursEmpty.
        /// </summary>
        double broodHours;
        /// <summary>
        /// Calendar hours at the last server tick; the gap to the current time is what gets added
        /// to broodHours.
        /// </summary>
        double lastBroodCheckedAtTotalHours;
        /// <summary>
        /// Which of the four scan quadrants runs next (0 to 3); the scan fields below accumulate
        /// across those passes.
        /// </summary>
        int scanIteration;
        int nearbyFlowers;
        int scanNearbyFlowers;
        EnumHivePopSize colonySize;
        int nearbyHives;
        int scanNearbyHives;
        /// <summary>
        /// Empty skep chosen as the swarm target, with beginPopStartTotalHours and
        /// popHiveAfterHours forming its countdown; cooldownUntilTotalHours blocks a new target
        /// after a successful swarm.
        /// </summary>
        BlockPos skepToPop;
        double beginPopStartTotalHours;
        float popHiveAfterHours;
        double cooldownUntilTotalHours;
        /// <summary>
        /// Measured in ElapsedMilliseconds rather than calendar hours, so bee spawning is paced in
        /// real time.
        /// </summary>
        long nextNearbyBeeSpawnMs;

        public override InventoryBase Inventory => inv;

        public override string InventoryClassName => "broodbox";
        public override string AttributeTransformCode => "onbroodboxTransform";

        public BlockEntityBroodBox()
        {
            inv = new InventoryGeneric(1, null, null);
        }

        public override void Initialize(ICoreAPI api)
        {
            this.block = api.World.BlockAccessor.GetBlock(this.Pos);
            // The inventory id includes the block position, so each box gets its own inventory id.
            inv.LateInitialize($"broodbox-{Pos.X}/{Pos.Y}/{Pos.Z}", api);
            base.Initialize(api);
            // A zero timestamp means none was loaded; starting from the current time stops the
            // first tick from crediting all hours since the world began.
            if (lastBroodCheckedAtTotalHours <= 0)
            {
                lastBroodCheckedAtTotalHours = api.World.Calendar.TotalHours;
            }

            if (api.Side == EnumAppSide.Server)
            {
                RegisterGameTickListener(OnTickServer, 3000, 0);
                // The 30000 to 34999 ms interval is random per box, which spreads the multiblock
                // walks of many boxes over time.
                RegisterGameTickListener(ScanForBeeFeed, api.World.Rand.Next(5000) + 30000);
                RegisterGameTickListener(OnNearbyBeeTick, 1000, 0);
            }

            if (api is ICoreClientAPI capi)
            {
                // Client-side only: these events come from the in-game transform editor.
                capi.Event.RegisterEventBusListener(OnEventBusEvent, 0.5, null);
            }
        }

        private void OnEventBusEvent(string eventname, ref EnumHandling handling, IAttribute data)
        {
            // Only the three transform-editor events matter here; any other event leaves the
            // cached meshes alone.
            if (eventname != "genjsontransform" && eventname != "oncloseedittransforms" && eventname != "onapplytransforms")
            {
                return;
            }

            if (Inventory.Empty)
            {
                return;
            }

            // Removing the cached mesh of each displayed stack forces updateMeshes to rebuild it
            // with the edited transform instead of reusing the old one.
            for (int i = 0; i < this.DisplayedItems; i++)
            {
                if (Inventory[i].Empty)
                {
                    continue;
                }
                string meshkey = getMeshCacheKey(Inventory[i]);
                MeshCache.Remove(meshkey);
            }
            updateMeshes();
            MarkDirty(true);
        }

        protected override float[][] genTransformationMatrices()
        {
            // The array length of one matches the single inventory slot.
            float[][] tfMatrices = new float[1][];
            float x = MeshAngle;

            // Rotates about the block's vertical centre line by MeshAngle, lifts the frame 13/16
            // of a block and pushes it 31/32 along z, then flips it 180 degrees about X; the
            // paired half-block translations offset each other.
            tfMatrices[0] = new Matrixf()
            .Translate(0.5f, 0f, 0.5f)
            .RotateY(x)
            .Translate(0f, 13f / 16f, 31f / 32f)
            .Translate(0.5f, 0.5f, 0.5f)
            .Translate(-0.5f, -0.5f, -0.5f)
            .Translate(-0.5f, 0f, -0.5f)
            .RotateXDeg(180f)
            .Values
            ;

            return tfMatrices;
        }

        internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            var held = byPlayer.InventoryManager.ActiveHotbarSlot;
            // A stack counts as a frame only when its collectible attributes set "apiaryframeable"
            // to true; a missing attribute reads as false.
            bool frameable = held?.Itemstack?.Collectible?.Attributes?["apiaryframeable"]?.AsBool(false) ?? false;

            // An empty hand, or any item that is not a frame, turns the click into a take attempt.
            if (held.Empty || !frameable)
            {
                return TryTake(byPlayer);
            }

            if (TryPut(held))
            {
                Api.World.PlaySoundAt(new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer, true, 16);
                this.MarkDirty();
                return true;
            }

            return false;
        }


        private bool TryPut(ItemSlot held)
        {
            // The box holds one frame; a filled slot refuses any new frame.
            if (!inv[0].Empty)
            {
                return false;
            }

            string state = held.Itemstack?.Block?.Variant?["state"];
            // Only empty, wax or brood frames go in; any other state, such as honey, or a
            // non-block stack, is refused.
            if (state != "empty" && state != "wax" && state != "brood")
            {
                return false;
            }
            
            // The frame is stored at rotation 0 whatever rotation variant the held stack had, so
            // the stored item is always the same variant.
            var toPut = NormalizeFrameRot0(held.Itemstack);

            inv[0].Itemstack = toPut.Clone();
            // Forces a count of one, because the clone would otherwise keep the held stack's size.
            inv[0].Itemstack.StackSize = 1;
            held.TakeOut(1);
            held.MarkDirty();

            // A new frame starts from zero: no incubation, no flowers and a nonviable colony until
            // the next full scan fills them in, and no swarm in progress.
            broodHours = 0;
            nearbyFlowers = 0;
            colonySize = EnumHivePopSize.Nonviable;

            ResetSwarmState();

            MarkDirty();
            return true;
        }

        private bool TryTake(IPlayer byPlayer)
        {
            if (inv[0].Empty) return false;

            var stack = inv[0].TakeOut(1);
            string state = stack?.Block?.Variant?["state"];

            // Taking a brood frame on the server without active smoke releases a beemob at the
            // box; the client side never spawns.
            if (Api.Side == EnumAppSide.Server && state == "brood" && !IsSmokeActive(byPlayer))
            {
                SpawnBeesAtBox(byPlayer, "broodbox-take");
            }

            if (byPlayer.InventoryManager.TryGiveItemstack(stack))
            {
                Api.World?.PlaySoundAt(new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer, true, 16);
            }

            // Whatever did not fit in the player's inventory is dropped at the block centre, so
            // the frame is never lost.
            if (stack.StackSize > 0)
            {
                Api.World.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
            }

            // Same reset as in TryPut, so an empty box carries no leftover progress or swarm
            // target.
            broodHours = 0;
            nearbyFlowers = 0;
            colonySize = EnumHivePopSize.Nonviable;

            ResetSwarmState();

            MarkDirty();
            return true;
        }

        private void OnTickServer(float dt)
        {
            double totalHours = Api.World.Calendar.TotalHours;
            // Calendar hours since the last tick; a backwards jump in time is clamped to zero
            // rather than removing progress.
            double elapsedHours = totalHours - lastBroodCheckedAtTotalHours;
            if (elapsedHours < 0)
            {
                elapsedHours = 0;
            }
            // The timestamp moves forward before any early return, so hours spent empty, already
            // brooded, without a hive source or too cold are never counted later.
            lastBroodCheckedAtTotalHours = totalHours;

            if (inv[0].Empty)
            {
                broodHours = 0;
                return;
            }

            string state = inv[0].Itemstack?.Block?.Variant?["state"];
            if (state == "brood")
            {
                // Brood frames are finished and other states cannot incubate, so the counter is
                // held at zero for them.
                broodHours = 0;
                return;
            }

            if (state != "empty" && state != "wax")
            {
                broodHours = 0;
                return;
            }

            // Without an occupied hive or skep in range the hours pass without accruing but
            // existing progress is kept; only a removed or finished frame resets it.
            if (!HasExternalHiveSourceNearby())
            {
                return;
            }

            // Gate progression on temperature so broods incubate only within a viable range.
            var climate = Api.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues, Api.World.Calendar.TotalDays);
            if (climate.Temperature + Cfg.TemperatureBonus <= Cfg.MinActiveTemperature)
            {
                return;
            }

            double incubationHours = (state == "wax") ? Cfg.BroodHoursWax : Cfg.BroodHoursEmpty;
            // Progress is tracked as a whole percent only to decide when to sync. Example: with 48
            // incubation hours, 24 accrued hours give 50; the box is marked dirty only when that
            // integer changes, not on every 3-second tick.
            int oldProgress = (int)GameMath.Clamp(broodHours / incubationHours * 100, 0, 100);

            broodHours += elapsedHours;

            int newProgress = (int)GameMath.Clamp(broodHours / incubationHours * 100, 0, 100);
            if (newProgress != oldProgress)
            {
                MarkDirty();
            }

            // On completion the frame becomes the brood variant of its rot-0 form; if that block
            // code does not exist the frame stays as it was, but the counter still resets.
            if (broodHours >= incubationHours)
            {
                var normalized = NormalizeFrameRot0(inv[0].Itemstack);
                var loc = normalized?.Block?.CodeWithVariant("state", "brood");
                var toblock = loc != null ? Api.World.GetBlock(loc) : null;
                broodHours = 0;
                if (toblock != null)
                {
                    inv[0].Itemstack = new ItemStack(toblock);
                }

                this.MarkDirty(false);
            }
        }

        private void ScanForBeeFeed(float dt)
        {
            // Scans run only on the server and only with a frame in the slot.
            if (Api.Side == EnumAppSide.Client || inv[0].Empty)
            {
                return;
            }

            string state = inv[0].Itemstack?.Block?.Variant?["state"];
            if (state != "brood" && state != "empty" && state != "wax")
            {
                return;
            }

            // Brood frames always scan because they need flower counts for colony size and
            // swarming; empty and wax frames also need a hive source nearby.
            if (state != "brood" && !HasExternalHiveSourceNearby())
            {
                return;
            }

            // Avoid multiblock scans outside the viable active temperature range.
            var climate = Api.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues, Api.World.Calendar.TotalDays);
            if (climate.Temperature + Cfg.TemperatureBonus <= Cfg.MinActiveTemperature)
            {
                return;
            }

            // The first pass of a scan clears the accumulators that the four passes then add to.
            if (scanIteration == 0)
            {
                scanNearbyFlowers = 0;
                scanNearbyHives = 0;
                scanEmptySkeps.Clear();
            }

            // Splits the area into four R-by-R quadrants. Example with radius 8: passes 0 to 3
            // start at (x,z) = (-8,-8), (-8,0), (0,-8), (0,0), each covering 8 blocks per axis, so
            // together they cover x and z from -8 to 7, with y between FlowerScanMinY and
            // FlowerScanMaxY relative to the box.
            var offx = -Cfg.FlowerScanRadius + Cfg.FlowerScanRadius * (scanIteration / 2);
            var offz = -Cfg.FlowerScanRadius + Cfg.FlowerScanRadius * (scanIteration % 2);
            Api.World.BlockAccessor.WalkBlocks(
                Pos.AddCopy(offx, Cfg.FlowerScanMinY, offz),
                Pos.AddCopy(offx + Cfg.FlowerScanRadius - 1, Cfg.FlowerScanMaxY, offz + Cfg.FlowerScanRadius - 1),
                OnNearbyBlock
            );
            scanIteration++;

            // After the fourth pass the accumulated counts replace the published ones, the colony
            // size is recomputed and the swarm logic runs once per full scan.
            if (scanIteration == 4)
            {
                scanIteration = 0;
                int oldNearbyFlowers = nearbyFlowers;
                var oldColonySize = colonySize;
                nearbyFlowers = scanNearbyFlowers;
                RecalcColonySize();
                nearbyHives = scanNearbyHives;
                // A copy, so the next scan can clear scanEmptySkeps without touching the list the
                // swarm logic reads.
                emptySkeps = new(scanEmptySkeps);

                TrySwarmToEmptySkep();

                if (nearbyFlowers != oldNearbyFlowers || colonySize != oldColonySize)
                {
                    MarkDirty();
                }
            }
        }

        private void TrySwarmToEmptySkep()
        {
            if (Api.Side == EnumAppSide.Client)
            {
                return;
            }

            // Only a brood frame can swarm; any other frame drops the current target.
            if (!IsPopulated())
            {
                skepToPop = null;
                return;
            }

            // Too cold keeps the current target and its countdown, unlike the checks around it,
            // which clear the target.
            if (!CanBroodTemperatureNow())
            {
                return;
            }

            double totalHours = Api.World.Calendar.TotalHours;
            if (totalHours < cooldownUntilTotalHours)
            {
                skepToPop = null;
                return;
            }

            if (emptySkeps == null || emptySkeps.Count == 0)
            {
                skepToPop = null;
                return;
            }

            // Swarming needs at least three flowers plus three per occupied hive in range.
            // Example: with 1 hive, 6 or more flowers pass this check.
            if (3 * nearbyHives + 3 > nearbyFlowers)
            {
                skepToPop = null;
                return;
            }

            // With a target already chosen, the countdown only runs while that skep was still
            // empty in the latest scan; otherwise the target is dropped.
            if (skepToPop != null)
            {
                if (!emptySkeps.Contains(skepToPop))
                {
                    skepToPop = null;
                    return;
                }

                if (totalHours > beginPopStartTotalHours + popHiveAfterHours)
                {
                    if (TryPopCurrentSkep())
                    {
                        // Only a successful conversion starts the cooldown; after a failed one the
                        // target is simply cleared and a new one can be chosen on the next scan.
                        cooldownUntilTotalHours = totalHours + Cfg.SwarmCooldownHours;
                    }
                    skepToPop = null;
                    MarkDirty();
                }

                return;
            }

            skepToPop = FindClosestEmptySkep();
            if (skepToPop == null)
            {
                return;
            }

            beginPopStartTotalHours = totalHours;
            // Aggressiveness is the flower surplus over the requirement, clamped to 0 to 20 and
            // divided by 5. Example: 13 flowers and 1 hive give (13-3-3)/5 = 1.4. At exactly the
            // minimum, such as 6 flowers with 1 hive, it is 0 and no target is kept.
            float aggressiveness = GameMath.Clamp(nearbyFlowers - 3 - 3 * nearbyHives, 0, 20) / 5f;
            if (aggressiveness <= 0)
            {
                skepToPop = null;
                return;
            }

            // Higher aggressiveness shortens the wait. Continuing the example: (4-1.4)*2.5 = 6.5,
            // times a SwarmSpeedFactor of 1, gives 24*6.5 = 156 hours. At the cap of 4 the wait is
            // 0, and the swarm happens on the next completed scan.
            float base_ = (4f - aggressiveness) * 2.5f;
            base_ *= Cfg.SwarmSpeedFactor;
            popHiveAfterHours = 24f * base_;
            MarkDirty();
        }

        private BlockPos FindClosestEmptySkep()
        {
            // Picks the skep nearest the box from the last completed scan; on equal distances the
            // earlier entry in the list wins, and an empty list returns null.
            float bestDistSq = 999999f;
            BlockPos closestSkep = null;

            foreach (var skep in emptySkeps)
            {
                float distSq = skep.DistanceTo(Pos);
                if (distSq < bestDistSq)
                {
                    bestDistSq = distSq;
                    closestSkep = skep;
                }
            }

            return closestSkep;
        }

        private bool TryPopCurrentSkep()
        {
            if (skepToPop == null)
            {
                return false;
            }

            // The block at the target is read again because it may have changed since the scan;
            // anything but an empty skep cancels the swarm.
            if (Api.World.BlockAccessor.GetBlock(skepToPop) is not BlockSkep destSkep)
            {
                return false;
            }

            string type = destSkep.Variant?["type"];
            if (type == null || !type.EqualsFast("empty"))
            {
                return false;
            }

            // The populated form is the same skep block with its type variant swapped, so any
            // other variants of the skep are kept.
            AssetLocation newCode = destSkep.CodeWithVariant("type", "populated");
            if (Api.World.GetBlock(newCode) is not BlockSkep newBlock)
            {
                Api.World.Logger.Warning("BroodBox.TryPopCurrentSkep() - block with code {0} does not exist?", newCode.ToShortString());
                return false;
            }

            Api.World.BlockAccessor.SetBlock(newBlock.BlockId, skepToPop);
            Api.World.BlockAccessor.MarkBlockDirty(skepToPop);

            return true;
        }

        private void RecalcColonySize()
        {
            // The large threshold is checked first, so a count meeting both thresholds gives
            // Large.
            if (nearbyFlowers >= Cfg.ColonyLargeFlowerThreshold)
            {
                colonySize = EnumHivePopSize.Large;
                return;
            }

            if (nearbyFlowers >= Cfg.ColonySmallFlowerThreshold)
            {
                colonySize = EnumHivePopSize.Small;
                return;
            }

            colonySize = EnumHivePopSize.Nonviable;
        }

        private bool HasExternalHiveSourceNearby()
        {
            bool found = false;
            // Searches a box of plus or minus HiveSourceRadius horizontally and 4 blocks
            // vertically around the brood box.
            BlockPos start = Pos.AddCopy(-Cfg.HiveSourceRadius, -4, -Cfg.HiveSourceRadius);
            BlockPos end = Pos.AddCopy(Cfg.HiveSourceRadius, 4, Cfg.HiveSourceRadius);

            Api.World.BlockAccessor.WalkBlocks(start, end, (b, x, y, z) =>
            {
                // Once a source is found the remaining blocks are skipped cheaply, though the walk
                // itself still visits them; air and null blocks are ignored.
                if (found || b == null || b.Id == 0)
                {
                    return;
                }

                // Any beehive block counts whatever its variants, while a skep counts only when
                // its type variant exists and is not "empty".
                if (b is BlockBeehive)
                {
                    found = true;
                    return;
                }

                if (b is BlockSkep)
                {
                    string type = b.Variant?["type"];
                    if (type != null && !type.EqualsFast("empty"))
                    {
                        found = true;
                    }
                }
            });

            return found;
        }

        private void ResetSwarmState()
        {
            skepToPop = null;
            // Zero values mean no target, no countdown and no cooldown, since any current calendar
            // time is past a cooldown of zero.
            beginPopStartTotalHours = 0;
            popHiveAfterHours = 0;
            cooldownUntilTotalHours = 0;
        }

        public bool IsPopulated()
        {
            // Covers a missing or empty inventory as well as any non-brood frame.
            if (inv == null || inv.Count < 1 || inv[0].Empty)
                return false;

            var frame = inv[0].Itemstack;
            return frame?.Block?.Variant?["state"] == "brood";
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            tree.SetFloat("meshAngle", MeshAngle);

            // The inventory is nested under its own subtree so FromTreeAttributes can restore it
            // separately from the scalar state.
            var invTree = new TreeAttribute();
            inv.ToTreeAttributes(invTree);
            tree["inventory"] = invTree;
            tree.SetDouble("broodHours", broodHours);
            tree.SetDouble("lastBroodCheckedAtTotalHours", lastBroodCheckedAtTotalHours);
            tree.SetInt("nearbyFlowers", nearbyFlowers);
            tree.SetInt("colonySize", (int)colonySize);
            // Scan progress and partial counts are saved as well, so a reload in the middle of a
            // scan resumes with the same passes.
            tree.SetInt("scanIteration", scanIteration);
            tree.SetInt("scanNearbyFlowers", scanNearbyFlowers);
            tree.SetInt("nearbyHives", nearbyHives);
            tree.SetInt("scanNearbyHives", scanNearbyHives);
            // A missing target is written as 0,0,0, and FromTreeAttributes reads all-zero
            // coordinates back as no target.
            tree.SetInt("skepToPopX", skepToPop?.X ?? 0);
            tree.SetInt("skepToPopY", skepToPop?.Y ?? 0);
            tree.SetInt("skepToPopZ", skepToPop?.Z ?? 0);
            tree.SetDouble("beginPopStartTotalHours", beginPopStartTotalHours);
            tree.SetFloat("popHiveAfterHours", popHiveAfterHours);
            tree.SetDouble("cooldownUntilTotalHours", cooldownUntilTotalHours);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            MeshAngle = tree.GetFloat("meshAngle", 0f);
            // Dropping the cached mesh makes the next OnTesselation tesselate the block again.
            cachedBlockMesh = null;

            if (!inv[0].Empty)
            {
                inv[0].Itemstack = NormalizeFrameRot0(inv[0].Itemstack);
            }

            var invTree = tree.GetTreeAttribute("inventory");
            if (invTree != null)
            {
                inv.FromTreeAttributes(invTree);
            }
            broodHours = tree.GetDouble("broodHours", 0);
            lastBroodCheckedAtTotalHours = tree.GetDouble("lastBroodCheckedAtTotalHours", 0);
            nearbyFlowers = tree.GetInt("nearbyFlowers", 0);
            colonySize = (EnumHivePopSize)tree.GetInt("colonySize", 0);
            scanIteration = tree.GetInt("scanIteration", 0);
            scanNearbyFlowers = tree.GetInt("scanNearbyFlowers", 0);
            nearbyHives = tree.GetInt("nearbyHives", 0);
            scanNearbyHives = tree.GetInt("scanNearbyHives", 0);

            int skepX = tree.GetInt("skepToPopX", 0);
            int skepY = tree.GetInt("skepToPopY", 0);
            int skepZ = tree.GetInt("skepToPopZ", 0);
            // All-zero coordinates mean no target, matching how ToTreeAttributes writes a null
            // target.
            skepToPop = skepX == 0 && skepY == 0 && skepZ == 0 ? null : new BlockPos(skepX, skepY, skepZ);

            beginPopStartTotalHours = tree.GetDouble("beginPopStartTotalHours", 0);
            popHiveAfterHours = tree.GetFloat("popHiveAfterHours", 0);
            cooldownUntilTotalHours = tree.GetDouble("cooldownUntilTotalHours", 0);

            // Lets the display base class refresh what is drawn from the newly loaded inventory.
            RedrawAfterReceivingTreeAttributes(worldForResolving);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            if (inv[0].Empty)
            {
                sb.AppendLine(Lang.Get("expandedbeekeeping:empty"));
                return;
            }

            var state = inv[0].Itemstack?.Block?.Variant?["state"] ?? "";
            // Computed for every info request, so looking at the box runs the same block walk as
            // the server tick.
            bool hasExternalHive = HasExternalHiveSourceNearby();
            bool tempOk = hasExternalHive && CanBroodTemperatureNow();

            if (state == "brood")
            {
                sb.AppendLine(Lang.Get("expandedbeekeeping:nearby-flowers", nearbyFlowers));
                // The language key is built from the enum name, so each EnumHivePopSize value
                // needs its own "population-" entry.
                sb.AppendLine(Lang.Get("expandedbeekeeping:population-size", Lang.Get("population-" + colonySize)));
                sb.AppendLine();
                sb.AppendLine(Lang.Get("expandedbeekeeping:broodbox-brooded"));
                return;
            }

            if (state == "empty" || state == "wax")
            {
                sb.AppendLine(Lang.Get("expandedbeekeeping:nearby-flowers", nearbyFlowers));
                sb.AppendLine(state == "empty" ? Lang.Get("expandedbeekeeping:frame-empty") : Lang.Get("expandedbeekeeping:frame-wax"));
                sb.AppendLine();
                // Shows brooding only when a hive source is nearby and the temperature is warm
                // enough, the two conditions OnTickServer requires.
                sb.AppendLine(!tempOk ? Lang.Get("expandedbeekeeping:broodbox-not-brooding") : Lang.Get("expandedbeekeeping:broodbox-brooding"));
                return;
            }

            // Honey frames only show a label; other unknown states add nothing.
            if (state == "honey")
            {
                sb.AppendLine(Lang.Get("expandedbeekeeping:frame-honey"));
            }
        }

        /// <summary>
        /// Public check that needs a brood frame, at least one bee-feed flower from the last
        /// completed scan and a temperature, plus TemperatureBonus, above MinActiveTemperature.
        /// </summary>
        public bool CanPowerApiary()
        {
            if (!IsPopulated()) return false;
            if (nearbyFlowers <= 0) return false;

            var climate = Api.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues, Api.World.Calendar.TotalDays);
            return climate.Temperature + Cfg.TemperatureBonus > Cfg.MinActiveTemperature;
        }

        private bool CanBroodTemperatureNow()
        {
            var climate = Api.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues, Api.World.Calendar.TotalDays);
            return climate.Temperature + Cfg.TemperatureBonus > Cfg.MinActiveTemperature;
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            // Only the client builds meshes; returning false on other sides adds nothing.
            if (Api == null || Api.Side != EnumAppSide.Client)
            {
                return false;
            }

            if (cachedBlockMesh == null)
            {
                // The unrotated block mesh is built once and reused; rotation is applied to a
                // clone so the cached copy stays at angle zero.
                tesselator.TesselateBlock(Block, out cachedBlockMesh);
            }

            MeshData meshData = cachedBlockMesh;
            if (MeshAngle != 0)
                meshData = meshData.Clone().Rotate(Vec3f.Half, 0.0f, MeshAngle, 0.0f);

            mesher.AddMeshData(meshData, 1);

            // The base call adds the displayed frame meshes on top of the box mesh.
            base.OnTesselation(mesher, tesselator);

            return true;
        }

        ItemStack NormalizeFrameRot0(ItemStack stack)
        {
            // Non-block stacks and null pass through unchanged.
            if (stack?.Block == null) return stack;

            bool frameable = stack.Collectible?.Attributes?["apiaryframeable"]?.AsBool(false) ?? false;
            if (frameable)
            {
                // Frames are mapped to their "rot" variant 0. If no such block exists the original
                // stack is returned, and the stack size is kept.
                AssetLocation newCode = stack.Block.CodeWithVariant("rot", "0");
                Block newBlock = Api.World.GetBlock(newCode);
                if (newBlock == null) return stack;
                return new ItemStack(newBlock, stack.StackSize);
            }
            
            return stack;
        }

        private void OnNearbyBeeTick(float dt)
        {
            // Bees appear only on the server and only around a brood frame.
            if (Api.Side != EnumAppSide.Server || !IsPopulated())
            {
                return;
            }

            long nowMs = Api.World.ElapsedMilliseconds;
            // Waits until the randomized cooldown has passed before checking for players.
            if (nowMs < nextNearbyBeeSpawnMs)
            {
                return;
            }

            var player = FindClosestPlayerInRange(Cfg.BeePlayerDetectionRange, Cfg.BeePlayerDetectionRange);
            if (player == null)
            {
                return;
            }

            if (IsSmokeActive(player))
            {
                // Smoke and the beemob cap both restart the cooldown. Adding 1 to the maximum
                // makes the exclusive upper bound of Rand.Next include BeeSpawnMaxCooldownMs.
                nextNearbyBeeSpawnMs = nowMs + Api.World.Rand.Next(Cfg.BeeSpawnMinCooldownMs, Cfg.BeeSpawnMaxCooldownMs + 1);
                return;
            }

            int nearbyBeemobs = CountBeemobsNearBox(Cfg.BeePlayerDetectionRange, Cfg.BeePlayerDetectionRange);
            if (nearbyBeemobs >= Cfg.MaxBeemobsNearBroodBox)
            {
                nextNearbyBeeSpawnMs = nowMs + Api.World.Rand.Next(Cfg.BeeSpawnMinCooldownMs, Cfg.BeeSpawnMaxCooldownMs + 1);
                return;
            }

            SpawnBeesAtBox(player, "broodbox-nearby");
            nextNearbyBeeSpawnMs = nowMs + Api.World.Rand.Next(Cfg.BeeSpawnMinCooldownMs, Cfg.BeeSpawnMaxCooldownMs + 1);
        }

        private IPlayer FindClosestPlayerInRange(float horiz, float vert)
        {
            // Measures from the block centre. The search is a cylinder: the vertical gap must be
            // within vert and the horizontal distance within horiz, and the nearest player
            // horizontally wins.
            var center = Pos.ToVec3d().Add(0.5, 0.5, 0.5);
            IPlayer closest = null;
            double bestDistSq = double.MaxValue;

            foreach (var player in Api.World.AllOnlinePlayers)
            {
                if (player?.Entity == null)
                {
                    continue;
                }

                var pos = player.Entity.Pos.XYZ;
                double dx = pos.X - center.X;
                double dz = pos.Z - center.Z;
                double dy = Math.Abs(pos.Y - center.Y);
                if (dy > vert)
                {
                    continue;
                }

                // Squared distances avoid a square root. Example: with horiz 10, a player 6 east
                // and 8 north has 36+64 = 100, which is not greater than 100, so they are in
                // range.
                double distSq = dx * dx + dz * dz;
                if (distSq > horiz * horiz)
                {
                    continue;
                }

                if (distSq < bestDistSq)
                {
                    bestDistSq = distSq;
                    closest = player;
                }
            }

            return closest;
        }

        /// <summary>
        /// Counts how many beemob entities are already within range of the brood box.
        /// </summary>
        private int CountBeemobsNearBox(float horiz, float vert)
        {
            var center = Pos.ToVec3d().Add(0.5, 0.5, 0.5);
            var entities = Api.World.GetEntitiesAround(center, horiz, vert);
            int count = 0;
            if (entities == null)
                return count;

            foreach (var entity in entities)
            {
                // Matches on the code path alone, so a beemob from any domain counts.
                if (entity?.Code?.Path == "beemob")
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Public hook for when the box is broken: a brood frame broken without smoke releases a
        /// beemob on the server.
        /// </summary>
        public void OnBroodBoxBroken(IPlayer byPlayer)
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            if (!IsPopulated() || IsSmokeActive(byPlayer))
            {
                return;
            }

            SpawnBeesAtBox(byPlayer, "broodbox-broken");
        }

        private void SpawnBeesAtBox(IPlayer byPlayer, string origin)
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            // Spawns a single beemob at the block centre with a random facing; the origin string
            // is stored on the entity as the "origin" attribute.
            var etype = Api.World.GetEntityType(new AssetLocation("beemob"));
            var entity = Api.World.ClassRegistry.CreateEntity(etype);
            // Returns without spawning if the entity could not be created.
            if (entity == null)
            {
                return;
            }

            entity.Pos.X = Pos.X + 0.5f;
            entity.Pos.Y = Pos.Y + 0.5f;
            entity.Pos.Z = Pos.Z + 0.5f;
            entity.Pos.Yaw = (float)Api.World.Rand.NextDouble() * GameMath.TWOPI;
            entity.Attributes.SetString("origin", origin);
            Api.World.SpawnEntity(entity);
        }

        private void OnNearbyBlock(Block b, int x, int y, int z)
        {
            // Air and null blocks are skipped, as every counter below ignores them.
            if (b == null || b.Id == 0)
            {
                return;
            }

            // Plants count as flowers only when their block attributes mark them as "beeFeed".
            if (b.BlockMaterial == EnumBlockMaterial.Plant)
            {
                if (b.Attributes?.IsTrue("beeFeed") ?? false)
                {
                    scanNearbyFlowers++;
                }
            }
            else if (b is BlockSkep || b is BlockBeehive)
            {
                string type = b.Variant?["type"];
                // A skep or beehive whose type variant is present and not "empty" counts as an
                // occupied hive and is never listed as an empty skep.
                if (type != null && !type.EqualsFast("empty"))
                {
                    scanNearbyHives++;
                    return;
                }

                // A skep whose type is missing or "empty" becomes a swarm candidate; beehives
                // never do.
                if (b is BlockSkep)
                {
                    scanEmptySkeps.Add(new BlockPos(x, y, z));
                }
            }
            else if (b is BlockPlantContainer container && container.GetContents(Api.World, new BlockPos(x, y, z))?.Collectible?.Attributes?.IsTrue("beeFeed") == true)
            {
                scanNearbyFlowers++;
            }
        }

        private bool IsSmokeActive(IPlayer contextPlayer)
        {
            return SmokerUtil.IsSmokeActiveFor(Api.World, Pos, contextPlayer, -1);
        }
    }
}
