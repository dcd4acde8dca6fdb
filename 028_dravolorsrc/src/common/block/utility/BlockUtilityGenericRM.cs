/*
 * Supplies the shared behaviour of the mod's powered utility blocks; subclasses extend it mainly
 * by overriding the client particle tick. OnLoaded builds the particle helper and the research
 * trait that OnBeingLookedAt uses, so subclasses call base.OnLoaded. Tooltip, interaction help and
 * selection colour follow the block code, and the drop is always the "off" state variant. A
 * neighbour change recomputes the block entity's maximum burn time from its attached runestone
 * tier. Collecting or crafting the block sends an achievement unlock.
 */
using dravolor.src.common.blockentity.utility;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.traits;
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;


namespace dravolor.src.common.block.utility
{
    public class BlockUtilityGenericRM : Block
    {
        /// <summary>
        /// Null on the server, because OnLoaded fills it with an as-cast that succeeds only for a
        /// client API.
        /// </summary>
        public ICoreClientAPI capi;
        protected readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();
        /// <summary>
        /// Trait built in OnLoaded for researchutilityblock; OnBeingLookedAt checks whether the
        /// player knows it and grants it.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery; 
        /// <summary>
        /// In-game total hours at which meditation research on this block started, with 0 meaning
        /// none in progress. It is held on the block type and kept per player, so every placed
        /// instance of a variant shares a single timer for each player looking at one.
        /// </summary>
        protected double MeditationInsightResearchTimer { get; set; }
        protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
        private readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
        private readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();

        public BlockUtilityGenericRM()
        {
        }
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;
            ParticleSystem.InitEntityParticles();

            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;

            this.MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchutilityblock.ToString());

        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The first part of the held item's code picks the tooltip key: a first part "abc"
            // reads "dravolor:tooltip-block-abc-1".
            string utility = inSlot.Itemstack.Collectible.FirstCodePart(0);

            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + utility + "-1" ));
            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-isutilityblock"));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return RunWorldInteraction(world, selection, forPlayer);
        }
  
        /// <summary>
        /// Builds the help shown for a placed block: a sneak plus right-click toggle, and an
        /// add-time hint that lists the transmutation spell icons and rusty dust as example items.
        /// </summary>
        protected WorldInteraction[] RunWorldInteraction(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            // AddItemStack skips codes missing from the registry, so this list can hold fewer than
            // four stacks or none.
            List<ItemStack> itemstacks = new List<ItemStack>();
            AddItemStack(world, itemstacks, "spellicon-" + ESpellNames.transmutation1.ToString());
            AddItemStack(world, itemstacks, "spellicon-" + ESpellNames.transmutation2.ToString());
            AddItemStack(world, itemstacks, "spellicon-" + ESpellNames.transmutation3.ToString());
            AddItemStack(world, itemstacks, "rustydust");

            WorldInteraction[] interactions;

            // Off variants show the turn-on hint; every other variant shows turn-off.
            if (Code.Path.Contains("-off"))
            {
                interactions = new WorldInteraction[]
                {
                        new WorldInteraction()
                {
                    ActionLangCode = "dravolor:blockhelp-utilityblock-turnon",
                    HotKeyCode = "sneak",
                    MouseButton = EnumMouseButton.Right,
                },
                new WorldInteraction()
                {
                    ActionLangCode = "dravolor:blockhelp-utility-addtime",

                    Itemstacks = itemstacks.ToArray(),
                    MouseButton = EnumMouseButton.None
                }
                };
            }
            else
            {
                interactions = new WorldInteraction[]
                {
                        new WorldInteraction()
                {
                    ActionLangCode = "dravolor:blockhelp-utilityblock-turnoff",
                    HotKeyCode = "sneak",
                    MouseButton = EnumMouseButton.Right,
                },
                new WorldInteraction()
                {
                    ActionLangCode = "dravolor:blockhelp-utility-addtime",

                    Itemstacks = itemstacks.ToArray(),
                    MouseButton = EnumMouseButton.None
                }
                };

            }
            return interactions;
        }
        /// <summary>
        /// Always drops the state=off variant of this block, whatever state it was broken in, so an
        /// active block comes back as its off counterpart.
        /// </summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return new ItemStack[]
            {
                new ItemStack(world.GetBlock(CodeWithVariant("state","off")))
            };
        }
        /// <summary>
        /// A right click goes to the block entity: fuel, and the sneaking switch on and off.
        /// </summary>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
            => world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityUtilityGenericRM be ? be.OnPlayerRightClick(byPlayer, blockSel) : base.OnBlockInteractStart(world, byPlayer, blockSel);
        /// <summary>
        /// No body, so entity collisions with utility blocks trigger nothing, and subclasses that
        /// call base get the same.
        /// </summary>
        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {

        }
        /// <summary>
        /// No creature may spawn on top of any utility block.
        /// </summary>
        public override bool CanCreatureSpawnOn(IBlockAccessor blockAccessor, BlockPos pos, EntityProperties type, BaseSpawnConditions sc)
        {
            return false;
        }
        /// <summary>
        /// While the player is not meditating, the timer is reset to 0. While meditating, the timer
        /// is stamped with the current total hours on the first look tick or whenever it is 0, and
        /// research particles spawn on every call. Once MEDITATIONINSIGHT_RESEARCHTIME * 0.01 hours
        /// have passed, the trait is granted if the player does not know it yet.
        /// </summary>
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false))
            {
                MeditationInsightResearchTimer = 0;
                MeditationInsightResearchTimerSpawnParticles = false;
            }
            else
            {
                // Looking away and back restarts the timer, because the first tick of a new look
                // stamps it again.
                if (firstTick)
                {
                    MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    MeditationInsightResearchTimerSpawnParticles = true;
                }
                if (MeditationInsightResearchTimer == 0)
                {
                    MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                    MeditationInsightResearchTimerSpawnParticles = true;
                }

                ParticleSystem.BlockParticlesForMeditationInsightResearch(api.World, 1, true, -40, blockSel.Position.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f), 0, 180, 180, 120, 0, 50, 50, 135, 1.5f);


                if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
                {
                    // Example: a research time of 50 gives a threshold of 0.5 hours, so a start at
                    // TotalHours 100.0 grants the trait once the clock passes 100.5.
                    if (MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
                    {
                        MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
                    }
                }

            }
            meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
            meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
        }
        /// <summary>
        /// Recalculates MaxFuelBurnTime as 3600 * tier * 2 whenever a neighbour changes, so tier 1
        /// gives 7200 and tier 3 gives 21600. With no runestone attached (tier 0) it is 360000.
        /// </summary>
        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);

            if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityUtilityGenericRM blockEntity)
            {
                if (blockEntity.CurrentAttachedRunestoneTier != 0) 
                {
           
                    blockEntity.MaxFuelBurnTime = (3600 * (blockEntity.CurrentAttachedRunestoneTier*2));
                } else
                {
                    blockEntity.MaxFuelBurnTime = 360000f;
                }
            }
        }
        /// <summary>
        /// The colour depends only on the code path, not on whether the block entity is paused.
        /// </summary>
        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            if (Code.Path.Contains("-active"))
            {
                return new Vec4f((0), (255), (230), (1));
            }
            else
            {
                return new Vec4f((0), (0), (0), (1)); ;

            }

        }
        /// <summary>
        /// Picking up the stack calls the server helper to unlock the utility-block achievement for
        /// the collecting entity.
        /// </summary>
        public override void OnCollected(ItemStack stack, Entity entity)
        {
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementutilityblock.ToString(), true);
        }
        /// <summary>
        /// Crafting sends the same achievement through the packet helper before returning false.
        /// </summary>
        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementutilityblock.ToString(), true);
            return false;
        }
        /// <summary>
        /// Always answers true with wind turned off, whatever the base returns, so every utility
        /// block gets client particle ticks and each subclass's tick decides whether to spawn.
        /// </summary>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            bool value = base.ShouldReceiveClientParticleTicks(world, player, pos, out isWindAffected);
            isWindAffected = false;
            return true;
        }
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
        /// <summary>
        /// Looks the code up under the dravolor domain and adds a one-item stack only when
        /// the item exists.
        /// </summary>
        private static void AddItemStack(IWorldAccessor world, List<ItemStack> itemStacks, string code)
        {
            Item item = world.GetItem(new AssetLocation("dravolor:" + code));
            if (item != null)
            {
                itemStacks.Add(new ItemStack(item, 1));
            }
        }
    }
}
