/*
 * Tracks a riftbloom plant's growth and how nearby rifts affect it, and shows its growth and
 * harvest state in the block info tooltip. The server ticks growth once per second. Permanent
 * "fast" blooms have their target hour pulled forward, and any permanent bloom below stage 3 calls
 * the inherited tryTransition once its target hour passes. The client runs three timers. One may
 * flag a non-permanent bloom far from rifts to revert. One counts down and sends the revert
 * packet. One turns a non-slow, non-unstable bloom that is away from rifts into its "slow"
 * permanent variant. The growth target, the hours per stage and the old block identity are saved
 * and restored through the tree attributes.
 */
using System;
using System.Text;
using dravolor.src.system.enums;
using dravolor.src.system;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Vintagestory.API.Config;
using Vintagestory.API.Util;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity.plant
{
    public class BlockEntityRiftbloomRM : BlockEntityTransient
    {
        /// <summary>
        /// Client API, set only on the client because the cast yields null on the server; the
        /// client-only timers use it to send packets.
        /// </summary>
        protected ICoreClientAPI capi;
        /// <summary>
        /// Absolute calendar hour at which the current stage is due; growth is judged by comparing
        /// it with Calendar.TotalHours.
        /// </summary>
        private double totalHoursTillGrowthRM = 0;
        private TransientProperties? props;
        /// <summary>
        /// Hours a stage takes, counted from placement; starts at -1 so Initialize fills it from
        /// transientProps unless a positive value is already present.
        /// </summary>
        double transitionHoursLeftRM = -1;
        public static string NAME { get; } = "BlockEntityRiftbloomRM";
        private ModSystemRifts? RiftSystem { get; set; }
        /// <summary>
        /// Identity of the block this bloom replaced, restored from saved attributes and used to
        /// rebuild that block when the bloom reverts.
        /// </summary>
        private string? OldBlockDomain { get; set; }
        private string? OldBlockPath { get; set; }
        /// <summary>
        /// Set by the 3-second client check; once true, nothing in this class sets it back to
        /// false, so the countdown keeps running.
        /// </summary>
        public bool CanStartConvertingToFlower { get; set; }
        /// <summary>
        /// Counts one-second countdown ticks; the revert fires once it reaches 10.
        /// </summary>
        private int TickerForConvertingToFlower { get; set; }
        public long lastOwnPlayerCollideMs { get; private set; }
        public long lastEntityCollideMs { get; private set; }
        /// <summary>
        /// Game hours taken off the growth target on each one-second server tick for fast blooms,
        /// so 100 real seconds move it 2.7 hours closer.
        /// </summary>
        private double FastTicking { get; set; }
        public BlockEntityRiftbloomRM() { }

        public override void Initialize(ICoreAPI api)
        {
            // The server and the client each register their own timers, so the growth math runs on
            // the server and the packet-sending checks run on the client.
            base.Initialize(api);
            capi = api as ICoreClientAPI;
            if (api is ICoreServerAPI)
            {
                RegisterGameTickListener(CheckFastRiftbloomTick, 1000);
            }
            if(api is ICoreClientAPI)
            {
                // Intervals are in milliseconds, so these two checks run every 3 seconds and the
                // countdown runs every second.
                RegisterGameTickListener(CheckResetRiftbloomBackToFlower, 3000); // please dont use ontick for stuff like this or else it fires wayyy too fast
                RegisterGameTickListener(StartCountdownToConvertBackToFlower, 1000);
                RegisterGameTickListener(CheckResetRiftbloomBackToSlow, 3000); // please dont use ontick for stuff like this or else it fires wayyy too fast
            }
            CanStartConvertingToFlower = false;
            TickerForConvertingToFlower = 0;
            FastTicking = 0.027;
            // If the block has no transientProps, Initialize returns here before
            // transitionHoursLeftRM or RiftSystem are set; the later methods fetch RiftSystem
            // again themselves.
            props = Block.Attributes["transientProps"].AsObject<TransientProperties>();
            if (props == null) { return; }
            // Only a missing or non-positive value is replaced, so a positive value already
            // present is kept rather than reset to the full stage length.
            if (transitionHoursLeftRM <= 0)
            {
                transitionHoursLeftRM = props.InGameHours;
            }
            RiftSystem = api.ModLoader.GetModSystem<ModSystemRifts>();
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            // Days until the target hour, which can be negative once it has passed; for example a
            // target of 1000 with now at 988 and 24 hours per day gives 0.5.
            double daysleft = ((totalHoursTillGrowthRM - Api.World.Calendar.TotalHours) / Api.World.Calendar.HoursPerDay);
            // Raw timing values are shown only to a creative-mode player who is sneaking.
            if (forPlayer.Entity.Controls.Sneak && (forPlayer.WorldData.CurrentGameMode == EnumGameMode.Creative))
            {
                dsc.AppendLine("================================");
                dsc.AppendLine(Lang.Get("- TotalHoursTillGrowth: {0}", totalHoursTillGrowthRM.ToString("0.00")));
                dsc.AppendLine(Lang.Get("- daysleft: {0}", daysleft));
                dsc.AppendLine(Lang.Get("- transitionHoursLeftRM: {0}", transitionHoursLeftRM));
                dsc.AppendLine("================================");
            }
            // Code part 1 is the state and part 2 the growth stage, as in
            // "riftbloom-permanent-2-slow-rust-free". Permanent blooms below stage 3 get a time
            // estimate.
            if (Block.FirstCodePart(1).Equals("permanent") && !Block.FirstCodePart(2).Equals("3"))
            {
                // Stage 1 uses the "sprout" wording and later stages use "mature", with the same
                // thresholds for both.
                if (Block.FirstCodePart(2).Equals("1"))
                {
                    // Thresholds are checked from smallest to largest, so the first match wins.
                    // For example 0.5 days gives the half-day text, and 1.7 days hits the "<= 2"
                    // case and shows (int)1.7 = 1.
                    if (daysleft <= 0.1){ dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-willsproutsoon")); } else
                    if (daysleft <= 0.25){ dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-willsproutinaboutaquarterofaday")); } else
                    if (daysleft <= 0.5) { dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-willsproutinabouthalfaday")); } else
                    if (daysleft <= 1) { dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-willsproutinaboutaday")); } else     // per day
                    if (daysleft <= 2) { dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-willsproutinaboutday", (int)daysleft)); } else     // per single
                    { dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-willsproutinaboutdays", (int)daysleft)); } // per days
                }
                else
                {
                    if (daysleft <= 0.1){ dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-willmaturesoon")); } else     // soon
                    if (daysleft <= 0.25){ dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-willmatureinaboutaquarterofaday")); } else
                    if (daysleft <= 0.5) { dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-willmatureinabouthalfaday")); } else
                    if (daysleft <= 1) { dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-willmatureinaboutaday")); } else     // per day
                    if (daysleft <= 2) { dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-willmatureinaboutday", (int)daysleft)); } else     // per single
                    { dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-willmatureinaboutdays", (int)daysleft)); } // per days
                }
                // The fast variant also gets a line saying a nearby rift is affecting the plant.
                if (Block.Code.Path.Contains("-fast-"))
                {
                    dsc.AppendLine(" ");
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-anearbyriftiseffectingthisplant"));
                }
            }
            // A grown permanent bloom shows the yield for the tool held in the right hand; an
            // empty hand gets only the ready line.
            if (Block.FirstCodePart(1).Equals("permanent") && Block.FirstCodePart(2).Equals("3"))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-fullygrownandreadytoharvest"));
                if(!forPlayer.Entity.RightHandItemSlot.Empty)
                {
                    ItemStack stackinhand = forPlayer.Entity.RightHandItemSlot.Itemstack;
                    // knife 1-2
                    // tier 1, rustydust 2-4, fiber 2-4
                    // tier 2, rustydust 3-6, fiber 3-6
                    // tier 3, rustydust 4-8, fiber 4-8
                    if (stackinhand.Item is ItemKnife)
                    {
                        dsc.AppendLine(" ");
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldrustydust", "1"));
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldshiftingfibers", "1-2"));
                    }
                    // Wand yields are listed only when the player's magic-unlocked watched
                    // attribute is true. The tier checks run from highest to lowest, so only one
                    // tier's lines are added.
                    if (stackinhand.Collectible.Code.Path.Contains("toolprotowand-") && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                    {
                        if (stackinhand.Collectible.Code.Path.Contains("-tier3"))
                        {
                            dsc.AppendLine(" ");
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldrustydust", "4-8"));
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldshiftingfibers", "4-8"));
                        }
                        else if (stackinhand.Collectible.Code.Path.Contains("-tier2"))
                        {
                            dsc.AppendLine(" ");
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldrustydust", "3-6"));
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldshiftingfibers", "3-6"));
                        }
                        else if (stackinhand.Collectible.Code.Path.Contains("-tier1"))
                        {
                            dsc.AppendLine(" ");
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldrustydust", "2-4"));
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldshiftingfibers", "2-4"));
                        }
                    }
                }
            }
            // An unstable stage-3 bloom lists seed yields, and the drop rate shown depends on what
            // block the bloom replaced.
            if (Block.FirstCodePart(1).Equals("unstable") && Block.FirstCodePart(2).Equals("3"))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-unstablebutreadytoharvest"));
                if(!forPlayer.Entity.RightHandItemSlot.Empty)
                {
                    // Looks up the block entity at this bloom's own position and reads its saved
                    // attributes to get the stored old block path.
                    BlockEntityRiftbloomRM? bsriftbloom = Api.World.BlockAccessor.GetBlockEntity(Pos) as BlockEntityRiftbloomRM;
                    ItemStack stackinhand = forPlayer.Entity.RightHandItemSlot.Itemstack;
                    if (bsriftbloom != null)
                    {
                        TreeAttribute? tree = new TreeAttribute();
                        bsriftbloom.ToTreeAttributes(tree);
                        // The old block path is read back under the same key that ToTreeAttributes
                        // writes. A bloom that replaced a rift anchor riftbloom shows the
                        // rift-anchor drop rate for wands.
                        if (tree.HasAttribute("blockentity-riftbloom-oldblockpath_rm") && tree.GetString("blockentity-riftbloom-oldblockpath_rm", "air").Contains("riftanchor-riftbloom-"))
                        {
                            if (stackinhand.Collectible.Code.Path.Contains("toolprotowand-") && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                            {
                                // Tier 3 adds two bonus lines and tier 2 adds one, all using the
                                // rift-anchor drop rate.
                                if (stackinhand.Collectible.Code.Path.Contains("-tier3"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseed", DravoLor.config.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE));
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseedbonus", DravoLor.config.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE));
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseedbonus", DravoLor.config.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE));
                                }
                                else if (stackinhand.Collectible.Code.Path.Contains("-tier2"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseed", DravoLor.config.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE));
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseedbonus", DravoLor.config.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE));
                                }
                                else if (stackinhand.Collectible.Code.Path.Contains("-tier1"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseed", DravoLor.config.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE));
                                }
                            }
                            // Even on a rift-anchor bloom, a knife is shown the normal seed drop
                            // rate.
                            if (stackinhand.Item is ItemKnife)
                            {
                                dsc.AppendLine(" ");
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseed", DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE));
                            }
                        }
                        else
                        {
                            // For blooms that did not come from a rift anchor, every wand tier and
                            // the knife show the same normal drop-rate line.
                            if (stackinhand.Collectible.Code.Path.Contains("toolprotowand-") && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                            {
                                if (stackinhand.Collectible.Code.Path.Contains("-tier3"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseed", DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE));
                                }
                                else if (stackinhand.Collectible.Code.Path.Contains("-tier2"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseed", DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE));
                                }
                                else if (stackinhand.Collectible.Code.Path.Contains("-tier1"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseed", DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE));
                                }
                            }
                            if (stackinhand.Item is ItemKnife)
                            {
                                dsc.AppendLine(" ");
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseed", DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE));
                            }
                        }
                    }
                    else
                    {
                        // This branch is used when no riftbloom block entity is found at the
                        // position, and it shows the normal drop rate for the knife and each wand
                        // tier.
                        if (stackinhand.Collectible.Code.Path.Contains("toolprotowand-") && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                        {
                            if (stackinhand.Collectible.Code.Path.Contains("-tier3"))
                            {
                                dsc.AppendLine(" ");
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseed", DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE));
                            }
                            else if (stackinhand.Collectible.Code.Path.Contains("-tier2"))
                            {
                                dsc.AppendLine(" ");
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseed", DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE));
                            }
                            else if (stackinhand.Collectible.Code.Path.Contains("-tier1"))
                            {
                                dsc.AppendLine(" ");
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseed", DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE));
                            }
                        }
                        if (stackinhand.Item is ItemKnife)
                        {
                            dsc.AppendLine(" ");
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-resourceyieldriftbloomseed", DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE));
                        }
                    }
                }
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            // These key names must match FromTreeAttributes and the lookups in GetBlockInfo and
            // CheckFastRiftbloomTick; renaming one side breaks the others.
            tree.SetString("blockentity-riftbloom-oldblockdomain_rm", OldBlockDomain);
            tree.SetString("blockentity-riftbloom-oldblockpath_rm", OldBlockPath);
            tree.SetDouble("transitionHoursLeftRM", transitionHoursLeftRM);
            tree.SetDouble("totalHoursTillGrowth", totalHoursTillGrowthRM);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            OldBlockDomain = tree.GetString("blockentity-riftbloom-oldblockdomain_rm");
            OldBlockPath = tree.GetString("blockentity-riftbloom-oldblockpath_rm");
            // Missing keys are read as the accessor's default, so an entity saved without these
            // keys comes back with zero values.
            transitionHoursLeftRM = tree.GetDouble("transitionHoursLeftRM");
            totalHoursTillGrowthRM = tree.GetDouble("totalHoursTillGrowth");
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            // Converts the stage length into an absolute target hour; for example, placed at hour
            // 500 with a 48-hour stage, the target is 548.
            totalHoursTillGrowthRM = Api.World.Calendar.TotalHours + transitionHoursLeftRM;
            // Fetches the rift system again at placement, since Initialize skips it when
            // transientProps are missing.
            RiftSystem = Api.ModLoader.GetModSystem<ModSystemRifts>();
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken(null);
        }

        public virtual void RenderParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking, SimpleParticleProperties particles)
        {
            // Only the particle properties passed in are spawned; the position, wind and timing
            // arguments do not change them.
            manager.Spawn(particles);
        }

        protected virtual void HandleSoundClient(float dt)
        {
            
        }

        // WAY TO REUSE STUFF
        private MeshData dirtMoundMesh
        {
            get
            {
                // Returns null on the server, where there is no tesselator; only client-side
                // tesselation reaches this getter.
                ICoreClientAPI? capi = Api as ICoreClientAPI;
                if (capi == null) {return null!;}
                // The mesh is cached under one shared key for the whole API, so it is built once,
                // by the first block that asks, and then reused by every riftbloom.
                return ObjectCacheUtil.GetOrCreate(Api, "dirtMoundMesh", () =>
                {
                    MeshData mesh = null!;
                    // The dirt mound shape is loaded from the block's own asset domain.
                    var shape = Vintagestory.API.Common.Shape.TryGet(capi, AssetLocation.Create("shapes/blocks/plants/dirtmound.json", Block.Code.Domain));
                    capi.Tesselator.TesselateShape(Block, shape, out mesh);
                    return mesh;
                });
            }
        }
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            bool didred = false;
            // Only stage-1 blooms are drawn as the dirt mound; stages 2 and 3 return false and
            // keep their normal model.
            if (Block.FirstCodePart(2).Equals("1"))
            {
                mesher.AddMeshData(dirtMoundMesh, 1);
                didred = true;
            }
            return didred;
            // false makes it so the other textures are also rendered, true makes it so only the specific mesh part is rendered
        }

        #region backconvert
        private void CheckResetRiftbloomBackToFlower(float dt)
        {
            // Permanent blooms never revert to their old block; this check applies only to other
            // states such as unstable.
            if (Block.Code.Path.Contains("permanent")) { return; }
            RiftSystem = Api.ModLoader.GetModSystem<ModSystemRifts>();
            if (RiftSystem == null){ return; }
            // Any rift whose distance is under its size plus 3 blocks stops the check, so blooms
            // within that range stay as they are.
            for (int r = 0; r < RiftSystem.nearestRifts.Length; r++)
            {
                if (RiftSystem.nearestRifts[r].Position.DistanceTo(Pos.ToVec3d()) < (RiftSystem.nearestRifts[r].Size + 3))
                { return; }
            }
            Random random = new Random();
            // Next(0, 101) returns 0 to 100. Values 0 to 10 pass, which is 11 of the 101 values,
            // about a 10.9% chance per 3-second check.
            int randomnum = random.Next(0, 101);
            if (!(10 < randomnum))
            {
                CanStartConvertingToFlower = true;
            }
        }
        private void StartCountdownToConvertBackToFlower(float dt)
        {
            // Runs every second but does nothing until the 3-second check has set the flag.
            if (!CanStartConvertingToFlower) { return; }
            // A small rust effect is sent on each countdown tick as a visible warning before the
            // revert.
            RMHelpers.SendPacketSpellEffectBlockPos(capi.World, Pos, 0.05f, EParticleSpellEffects.rust.ToString());
            // The ticker is checked before it is incremented, so ticks 0 to 9 only show effects
            // and the revert is sent on the eleventh tick, about 10 seconds in. Later ticks send
            // it again for as long as this entity exists.
            if (!(TickerForConvertingToFlower < 10))
            {
                ConvertBackToFlower();
            }
            TickerForConvertingToFlower += 1;
        }

        private void CheckResetRiftbloomBackToSlow(float dt)
        {
            RiftSystem = Api.ModLoader.GetModSystem<ModSystemRifts>();
            // Unstable and already-slow blooms are skipped; every other bloom away from rifts is
            // turned into the slow permanent variant.
            if (Block.Code.Path.Contains("-unstable-") || Block.Code.Path.Contains("-slow-")) { return; }
            // The radius here is the rift's size plus 2, one block smaller than the revert check,
            // so a bloom at size+2 up to size+3 can be slowed but cannot revert.
            for (int r = 0; r < RiftSystem.nearestRifts.Length; r++)
            {
                if (RiftSystem.nearestRifts[r].Position.DistanceTo(Pos.ToVec3d()) < (RiftSystem.nearestRifts[r].Size + 2))
                { return; }
            }
            // The new code keeps the snow or free region and the growth stage, with stage 1 as the
            // default. For example "riftbloom-permanent-2-fast-rust-snow" becomes
            // "riftbloom-permanent-2-slow-rust-snow".
            string region = "free";
            if (Block.Code.Path.Contains("-snow")) { region = "snow"; }
            string growth = "1";
            if (Block.Code.Path.Contains("-2-")) { growth = "2"; }
            if (Block.Code.Path.Contains("-3-")) { growth = "3"; }
            // The change goes out as a packet from the client, since these checks run only on the
            // client side.
            RMHelpers.SendPacketRiftbloomBlockChange(capi.World, "dravolor:", "riftbloom-permanent-" + growth + "-slow-rust-" + region, Pos.X, Pos.Y, Pos.Z);
        }
        #endregion
        /// <summary>
        /// Runs once per second on the server; this is where growth is advanced and the next stage
        /// is triggered.
        /// </summary>
        private void CheckFastRiftbloomTick(float dt)
        {
            // what im doing is bypassing timetillnextgrowth to make it work faster
            // im removing the total hours till growth every second basically
            if (Block.Code.Path.Contains("-permanent-") && Block.Code.Path.Contains("-fast-"))
            {
                // Pulling the target hour forward adds to normal calendar time, so a fast bloom
                // loses 0.027 game hours of waiting per second on top of the clock.
                totalHoursTillGrowthRM -= FastTicking;
                // set attributes
                TreeAttribute tree = new TreeAttribute();
                // Writes all four saved fields into a fresh tree, replaces the growth target with
                // the same value, and reads the tree back into this object.
                ToTreeAttributes(tree);
                if (tree.HasAttribute("totalHoursTillGrowth"))
                {
                    tree.SetDouble("totalHoursTillGrowth", totalHoursTillGrowthRM);
                    FromTreeAttributes(tree, Api.World);
                }
                // Marks the entity as changed so the new target is saved and synced to clients.
                MarkDirty();
            }
            // Stage-3 permanent blooms are final and never transition further here.
            if (Block.Code.Path.Contains("-permanent-") && !Block.Code.Path.Contains("-3-"))
            {
                double daysleft = ((totalHoursTillGrowthRM - Api.World.Calendar.TotalHours) / Api.World.Calendar.HoursPerDay);
                // A negative value means the target hour has passed.
                if (daysleft < 0)
                {
                    if (props == null)
                    {
                        // Props are loaded again here in case Initialize returned before they were
                        // set.
                        props = Block.Attributes["transientProps"].AsObject<TransientProperties>();
                    }
                    if (props?.ConvertTo != null)
                    {
                        // The transition uses the inherited tryTransition with the configured
                        // ConvertTo code.
                        tryTransition(props.ConvertTo);
                    }
                }
            }
        }
        private void ConvertBackToFlower()
        {
            // With no stored path, the revert uses the "replacewithair" path.
            if (OldBlockPath == null || OldBlockPath == "")
            { OldBlockPath = "replacewithair"; }
            // A larger rust effect, 2 compared with 0.05 during the countdown, marks the moment of
            // revert.
            RMHelpers.SendPacketSpellEffectBlockPos(capi.World, Pos, 2, EParticleSpellEffects.rust.ToString());
            // The domain and path are joined with ":" into a block code. A null OldBlockDomain
            // joins as an empty string, leaving only ":" before the path.
            RMHelpers.SendPacketRiftBlockChangeToFlower(Api.World, OldBlockDomain + ":", OldBlockPath, Pos.X, Pos.Y, Pos.Z);
        }
    }
}
