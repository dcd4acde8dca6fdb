/*
 * Defines the riftbloom plant block and its behaviour. Loading builds the particle system, a
 * meditation research trait and a knife hint that all loaded riftbloom types share through the
 * object cache. Moving living entities take damage inside any plant except stage 1, on the server.
 * While a meditating player looks at a riftbloom, a per-player start time is kept until enough
 * in-game hours pass to grant the research trait. Knife harvesting picks drops by variant
 * (unstable, stage 3, stage 1 or 2) before the block is cleared. Placement and neighbour updates
 * both use CanPlantStay, and client particle ticks add extra particles for fast-growing variants.
 */
using dravolor.src.common.blockentity.plant;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.block.plant
{
    public class BlockRiftbloomRM : BlockPlant
    {
        public static string NAME { get; } = $"{nameof(BlockRiftbloomRM)}";

        /// <summary>
        /// Created in OnLoaded and used only by OnAsyncClientParticleTick; it stays null until
        /// OnLoaded has run.
        /// </summary>
        public ParticleSystemRM ParticlesRM;

        public int StressCounter { get; set; } = 0;

        /// <summary>
        /// Meditation state lives on the block type, which all placed riftblooms share, and is kept
        /// per player, so each player's timer and particle flag cover any riftbloom on this side.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;
        /// <summary>
        /// Holds the calendar's TotalHours at the moment meditation research started, with 0
        /// meaning not started. OnBeingLookedAt reloads it and the particle flag below from the
        /// per-player dictionaries at the start of each call and writes them back at the end, so
        /// these two properties are only scratch values for the current call.
        /// </summary>
        protected double MeditationInsightResearchTimer { get; set; } = 0;
        protected bool MeditationInsightResearchTimerSpawnParticles { get; set; } = false;
        /// <summary>
        /// Both dictionaries are keyed by PlayerUID; a player's entries are removed as soon as they
        /// are seen looking while not meditating.
        /// </summary>
        private readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
        private readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();

        /// <summary>
        /// One array shared by every riftbloom block type through ObjectCacheUtil, holding the
        /// left-click knife hint.
        /// </summary>
        private WorldInteraction[] interactions;

        public BlockRiftbloomRM() : base()
        {
        }

        public override void OnLoaded(ICoreAPI api)
        {
            // Base loading runs first so the plant defaults it sets can then be overridden, such
            // as disappearOnSoilRemoved.
            base.OnLoaded(api);

            // With this false, OnNeighbourBlockChange breaks an unsupported permanent riftbloom
            // instead of silently removing it.
            disappearOnSoilRemoved = false;
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;

            // The factory runs only when the cache key is missing, so the knife list reflects the
            // items registered when the first riftbloom type loads, and later types reuse that
            // array.
            interactions = ObjectCacheUtil.GetOrCreate(api, "riftbloomBlockInteractions", () =>
            {
                List<ItemStack> knivesList = new();

                foreach (Item item in api.World.Items)
                {
                    // Items without a code or without a tool type can't be knives, so they are
                    // skipped before reading Tool.Value.
                    if (item.Code == null) continue;
                    if (item.Tool == null) continue;

                    EnumTool enumTool = item.Tool.Value;
                    
                    if (enumTool == EnumTool.Knife)
                    {
                        knivesList.Add(new ItemStack(item));
                    }
                }

                return new WorldInteraction[]
                {
                    new WorldInteraction
                    {
                        ActionLangCode = "dravolor:blockhelp-riftbloom-collect",
                        MouseButton = EnumMouseButton.Left,
                        Itemstacks = knivesList.ToArray()
                    }
                };
            });

            // The trait is named after the researchriftbloom enum value and is checked and granted
            // in OnBeingLookedAt.
            MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchriftbloom.ToString());
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The first two dash-separated parts of the code path build the language key; for
            // example riftbloom-permanent-1-slow-rust-free gives the key
            // dravolor:tooltip-block-riftbloom-permanent.
            string prefix = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string name = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // Unstable variants get no custom tooltip lines and show only the base info.
            if (inSlot.Itemstack.Collectible.Code.Path.Contains("-unstable-")) {}
            else
            {
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-{prefix}-{name}"));
                dsc.AppendLine(Lang.Get(""));
            }            
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            // The base result is ignored, so placement through this method always reports success.
            base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);

            return true;
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            // The knife hint comes first in the list, followed by whatever help the base plant
            // gives.
            return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }

        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
            // Stage 1 plants skip even the base handling, so entities pass through them with no
            // effect at all.
            if (Variant["stage"] == "1")
            {
            }
            else
            {
                base.OnEntityInside(world, entity, pos);
                if (entity.Alive && world.Side.IsServer())
                {
                    // This is the absolute value of the summed motion components, not the speed,
                    // so opposite components can cancel. Motion (0.2, -0.05, 0) gives 0.15 and 0.3
                    // damage; motion (0.2, 0, -0.2) gives 0 and no damage.
                    float motionSum = (float)Math.Abs(entity.Pos.Motion.X + entity.Pos.Motion.Y + entity.Pos.Motion.Z);
                    if (motionSum > 0.1f)
                    {
                        entity.ReceiveDamage(new DamageSource
                        {
                            Source = EnumDamageSource.Block,
                            Type = EnumDamageType.Injury,
                            SourcePos = pos.ToVec3d(),
                        }, 2f * motionSum);
                    }
                }
            }
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            // Restores this player's saved timer and particle flag; a player with no entries
            // starts at 0 and false.
            MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            //if have not meditating then do nothing, only if meditating is active will MeditationResearchTimer be tracking seconds and spawning the particles of meditation and
            //MeditationResearchTimerSpawnParticles true to spawn particles
            if (byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false) == false)
            {
                // A player who isn't meditating loses all progress and returns early, before the
                // save at the end of the method.
                MeditationInsightResearchTimer = 0;
                MeditationInsightResearchTimerSpawnParticles = false;
                meditationTimersByPlayer.Remove(byPlayer.PlayerUID);
                meditationParticlesByPlayer.Remove(byPlayer.PlayerUID);
                return;
            }
            else
            {
                // Each new look restarts the timer from the current time, so the research time has
                // to pass during one continuous look.
                if (firstTick)
                {
                    MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    MeditationInsightResearchTimerSpawnParticles = true;
                }

                // Covers later ticks that have no saved timer, for example after the player's
                // entries were removed.
                if (MeditationInsightResearchTimer == 0)
                {
                    MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours; //Note this will be relative because the calendar will go through weeks, days, hours, and seconds so 24 hours -> 12 hours will count as day night cycles.
                    MeditationInsightResearchTimerSpawnParticles = true;
                }

                // Timing and particles only apply while the player doesn't yet know the trait;
                // once it is known, the state is still saved but nothing else happens.
                if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
                {
                    // The flag is cleared as soon as the packet is sent, so the client sends the
                    // meditation effect once per timer start rather than every tick.
                    if (byPlayer.Entity.World.Side.IsClient() && blockSel != null && MeditationInsightResearchTimerSpawnParticles == true)
                    {
                        MeditationInsightResearchTimerSpawnParticles = false;
                        RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5f, EParticleSpellEffects.meditationinsight.ToString());
                    }

                    // The config value is scaled by 0.01 to give in-game hours. With a value of
                    // 100 and a start at 10.0, the trait is added once TotalHours goes past 11.0.
                    if (MeditationInsightResearchTimer + DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01 < byPlayer.Entity.World.Calendar.TotalHours)
                    {
                        // This keeps running on every tick past the threshold until the check
                        // above reports the trait as known.
                        MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
                    }
                }
            }
            // Reached by every meditating path, including when the trait is already known, so the
            // player's progress carries over to the next look.
            meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
            meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
        }

        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            BlockEntityRiftbloomRM? blockEntity = world.BlockAccessor.GetBlockEntity(pos) as BlockEntityRiftbloomRM;

            // Only a player holding a knife gets drops from this method. A null player or any
            // other tool goes straight to particles and clearing, with no drops, because the base
            // OnBlockBroken is never called.
            if (byPlayer != null && byPlayer.InventoryManager.ActiveTool == EnumTool.Knife)
            {
                if (!Code.Path.Contains("unstable"))
                {
                    // Non-unstable riftblooms send the harvest achievement packet; unstable ones
                    // don't.
                    RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementharvestriftbloom.ToString(), true);
                }

                if (Code.Path.Contains("unstable"))
                {
                    Random rnd = new Random();

                    // The roll runs from 1 to 100 inclusive, so a drop rate of 25 passes for 25 of
                    // the 100 values, which is a 25 percent chance.
                    int seedFindChance = rnd.Next(1, 101);


                    BlockEntityRiftbloomRM? blockEntityAPI = api.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityRiftbloomRM;

                    if (blockEntityAPI != null)
                    {
                        // The block entity is serialized to read the old block path it stored,
                        // which tells whether this riftbloom grew on a rift anchor.
                        TreeAttribute tree = new TreeAttribute();
                        // Serialize the block entity data
                        blockEntityAPI.ToTreeAttributes(tree);

                        // Check if the serialized data contains "oldblockpath_rm"
                        if (tree.HasAttribute("blockentity-riftbloom-oldblockpath_rm") && tree.GetString("blockentity-riftbloom-oldblockpath_rm", "air").Contains("riftanchor-riftbloom-") == true)
                        {
                            // On an anchor, exactly one item drops: the seed if the anchor drop
                            // rate roll passes, otherwise the anchor riftbloom.
                            bool cancelDropOnAnchor = true;

                            //RiftAnchor riftbloom dropping riftbloomseed
                            if (seedFindChance <= DravoLor.config.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE)
                            {
                                Block droppedItemBlock = world.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));


                                // Spawn itemstack at the position
                                world.SpawnItemEntity(new ItemStack(droppedItemBlock, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));

                                cancelDropOnAnchor = false;
                            }

                            if (cancelDropOnAnchor)
                            {
                                //Dropping riftbloom on anchor
                                Block droppedItemBlock = world.GetBlock(new AssetLocation("dravolor:riftanchor-riftbloom-rust-free"));


                                // Spawn itemstack at the position
                                world.SpawnItemEntity(new ItemStack(droppedItemBlock, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                            }
                        }
                        else
                        {
                            // Without an anchor path, the seed drops only on the standard drop
                            // rate roll.
                            if (seedFindChance <= DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE)
                            {
                                Block droppedItemBlock = world.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));


                                // Spawn itemstack at the position
                                world.SpawnItemEntity(new ItemStack(droppedItemBlock, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                            }
                        }
                    }
                    else
                    {
                        // With no block entity found, the same standard seed roll applies.
                        if (seedFindChance <= DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE)
                        {
                            // Standard riftbloom dropping riftbloomseed
                            Block droppedItemBlock = world.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));

                            // Spawn itemstack at the position
                            world.SpawnItemEntity(new ItemStack(droppedItemBlock, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                        }
                    }
                } //Is unstable riftbloom
                else if (Variant["stage"] == "3")
                {
                    Random rnd = new Random();

                    // Next's upper bound is exclusive, so this is always 1 and the rustydust stack
                    // below always has one item; the fibers roll gives 1 or 2.
                    int shiftingfibersDrop = rnd.Next(1, 2);
                    int shiftingfibersFindChance = rnd.Next(1, 3);
                    int seedFindChance = rnd.Next(1, 101); //1-100

                    // Mature stage 3 plants use the knife-specific seed rate, while the dust and
                    // fibers below always drop.
                    if (seedFindChance <= DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE_KNIFE)
                    {
                        // Standard riftbloom dropping riftbloomseed
                        Block droppedItemBlock = world.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));

                        // Spawn itemstack at the position
                        world.SpawnItemEntity(new ItemStack(droppedItemBlock, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                    }

                    //Guaranteed drop
                    Item droppedItemItem = world.GetItem(new AssetLocation("dravolor:rustydust"));
                    world.SpawnItemEntity(new ItemStack(droppedItemItem, shiftingfibersDrop), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));


                    Item shiftingFiberItem = world.GetItem(new AssetLocation("dravolor:shiftingfibers"));
                    world.SpawnItemEntity(new ItemStack(shiftingFiberItem, shiftingfibersFindChance), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                }
                else if (Variant["stage"] == "1" || Variant["stage"] == "2")
                {
                    //Always drop one riftbloomseed
                    Block droppedItemBlock = world.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));

                    // Spawn itemstack at the position
                    world.SpawnItemEntity(new ItemStack(droppedItemBlock, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));

                }
                else return;
            }

            // A knife break on a variant that is not unstable and not stage 1, 2 or 3 returned
            // early, so it never reaches this particle and clearing step.
            SpawnBlockBrokenParticles(pos);
            // Block id 0 replaces the riftbloom with air.
            world.BlockAccessor.SetBlock(0, pos);
        }

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer? byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            // Side-attached variants leave placement to the base; all other variants must pass
            // CanPlantStay first.
            if (Variant.ContainsKey("side"))
            {
                return base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode);
            }
            else
            {
                if (CanPlantStay(world.BlockAccessor, blockSel.Position))
                {
                    return base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode);
                }
                else
                    return false;
            }
        }

        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            //Some riftbloom is meta block that can only exist in certain environments. If environment isnt correct then destroy itself, similar to livingcoral
            if (this.Code.Path.Contains("riftbloom-permanent"))
            {
                if (!this.CanPlantStay(world.BlockAccessor, pos))
                {
                    //If block below is air and disappearOnSoilRemoved is enabled, completely remove itself
                    if (world.BlockAccessor.GetBlock(pos.DownCopy(1)).Id == 0 && this.disappearOnSoilRemoved)
                    {
                        world.BlockAccessor.SetBlock(0, pos);
                        world.BlockAccessor.MarkBlockDirty(pos, (IPlayer)null);
                        world.BlockAccessor.RemoveBlockEntity(pos);
                    }
                    else//smash and destroy
                    {
                        world.BlockAccessor.BreakBlock(pos, null, 1f);
                        world.BlockAccessor.MarkBlockDirty(pos, (IPlayer)null);
                        world.BlockAccessor.RemoveBlockEntity(pos);
                    }
                }
            }
        }

        public override bool CanPlantStay(IBlockAccessor blockAccessor, BlockPos pos)
        {
            if (Variant.ContainsKey("side"))
            {
                // The side variant names the direction of the supporting block; that neighbour is
                // asked whether it accepts an attachment on its face pointing back at the
                // riftbloom.
                BlockFacing face = BlockFacing.FromCode(Variant["side"]);
                BlockPos attachingPos = pos.AddCopy(face);

                Block block = blockAccessor.GetBlock(attachingPos);
                return block.CanAttachBlockAt(blockAccessor, this, attachingPos, face.Opposite);
            }
            else
            {
                // Variants without a side need a block below with fertility above 0.
                return blockAccessor.GetBlock(new BlockPos(pos.X, pos.Y - 1, pos.Z)).Fertility > 0;
            }
        }

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // The base call's return value and wind output are both overridden, so every riftbloom
            // always receives client particle ticks with no wind effect.
            base.ShouldReceiveClientParticleTicks(world, player, pos, out isWindAffected);
            isWindAffected = false;
            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // Fast-growing variants make three particle spawn calls per tick before the base plant
            // particles.
            if (this.Code.Path.Contains("-fast-")) //riftbloom fastgrowing
            {
                ParticlesRM.SpawnParticleRiftbloomFastGrowing(manager, this.api.World, pos, true);
                ParticlesRM.SpawnParticleRiftbloomFastGrowing(manager, this.api.World, pos, true);
                ParticlesRM.SpawnParticleRiftbloomFastGrowing(manager, this.api.World, pos, true);
            }
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }

    }
}
