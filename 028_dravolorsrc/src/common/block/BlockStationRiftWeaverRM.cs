/*
 * Drives a magic station block whose variant code marks it as inert or charged, with the charge
 * material encoded as -charged1, -charged2 or -charged3. Tooltips, hover hints and placed-block
 * info depend on the player's magic-unlocked watched attribute, and their text changes with the
 * code path. Clicks go to the BlockEntityStationRiftWeaverRM at the position: an empty hand takes
 * from it, and anything else interacts with it. Normal drops are suppressed, so OnBlockBroken
 * spawns the inert base block and the matching charge item itself. Placed-block info reads the
 * block entity's HasRiftClose flag to report a nearby rift, and non-inert variants emit particles
 * on every client tick.
 */
namespace dravolor.src.common.block
{
    using dravolor.src.common.block.station;
    using dravolor.src.common.blockentity;
    using dravolor.src.common.item.tool;
    using dravolor.src.common.particle;
    using dravolor.src.system.enums.spells;
    using System.Text;
    using Vintagestory.API.Client;
    using Vintagestory.API.Common;
    using Vintagestory.API.Config;
    using Vintagestory.API.Datastructures;
    using Vintagestory.API.MathTools;

    public class BlockStationRiftWeaverRM : BlockStationGenericRM
    {
        // Mod pointers.

        public static string NAME {
            get;
        } = "BlockStationRiftWeaverRM";

        // Life cycle.

        public BlockStationRiftWeaverRM() { }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // Stores the API as the client API; the as cast leaves it null when loaded on the
            // server side.
            this.capi = api as ICoreClientAPI;
        }

        // User interface.

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The first code part selects the tooltip language key, so every variant of this block
            // shares one tooltip text.
            string blocktips = inSlot.Itemstack.Collectible.FirstCodePart();
            string stationname = inSlot.Itemstack.Collectible.FirstCodePart(1);
            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                // On the client, players without the magic-unlocked flag get only the
                // incomprehension line plus the base info, and the early return skips the station
                // tooltip. On the server this check is skipped and the full tooltip is always
                // built.
                if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) != true)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }
            dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-{blocktips}-1"));
            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-ismagicstation"));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return RunWorldInteraction(world);
        }

        /// <summary>
        /// Builds the hover hints for both states. Every branch returns an empty array when the
        /// player's IsMagicUnlockedTextOnly attribute is false, so locked players see no hints. The
        /// API is cast to the client API here, so the method expects to run on the client.
        /// </summary>
        protected WorldInteraction[] RunWorldInteraction(IWorldAccessor world)
        {
            ItemStack spell1icon_itemstack;
            ItemStack spell2icon_itemstack;
            ItemStack spell3icon_itemstack;

            if (Code.Path.Contains("-inert-"))
            {
                // Inert state, allow to display addable itemstacks

                ICoreClientAPI capi = api as ICoreClientAPI;
                if (capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                {
                    // Inert variants list the three chargeable items (rift charge, etherium shard,
                    // chimerite shard) as icons beside the add-item hint.
                    ItemStack riftcharge_itemstack = new ItemStack(world.GetItem(AssetLocation.Create("dravolor:riftcharge")), 1);
                    ItemStack etheriumshard_itemstack = new ItemStack(world.GetItem(AssetLocation.Create("dravolor:etherium-normal")), 1);
                    ItemStack chimeriteshard_itemstack = new ItemStack(world.GetItem(AssetLocation.Create("dravolor:chimerite-normal")), 1);

                    // Gives text instead!
                    if (Code.Path.Contains("-charged"))
                    {
                        // MouseButton None makes the hint text only, with no mouse prompt.
                        return [new WorldInteraction
                        {
                            ActionLangCode = "dravolor:blockhelp-transmutation2-casttransmutationtriggerrift",
                            MouseButton = EnumMouseButton.None
                        }];
                    }
                    else return [new WorldInteraction
                        {
                            ActionLangCode = "dravolor:blockhelp-riftweaver-additemtocharge",
                            MouseButton = EnumMouseButton.None,
                            Itemstacks = [riftcharge_itemstack, etheriumshard_itemstack, chimeriteshard_itemstack]
                        }];
                }
                else
                {
                    return [];
                }
            }
            else
            {
                // Charged state, allow to display castrift if st transmutation.

                ICoreClientAPI capi = api as ICoreClientAPI;
                if (capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                {
                    // Non-inert variants show the three transmutation spell icons instead of the
                    // charge materials.
                    spell1icon_itemstack = new ItemStack(world.GetItem(AssetLocation.Create($"dravolor:spellicon-{ESpellNames.transmutation1}")), 1);
                    spell2icon_itemstack = new ItemStack(world.GetItem(AssetLocation.Create($"dravolor:spellicon-{ESpellNames.transmutation2}")), 1);
                    spell3icon_itemstack = new ItemStack(world.GetItem(AssetLocation.Create($"dravolor:spellicon-{ESpellNames.transmutation3}")), 1);

                    // Gives text instead!
                    if (Code.Path.Contains("-charged"))
                    {
                        return [new WorldInteraction
                        {
                            ActionLangCode = "dravolor:blockhelp-transmutation2-casttransmutationtriggerrift",
                            MouseButton = EnumMouseButton.None
                        }];
                    }
                    else return [new WorldInteraction
                        {
                            ActionLangCode = "dravolor:blockhelp-riftweaver-additemtocharge",
                            MouseButton = EnumMouseButton.None,
                            Itemstacks = [spell1icon_itemstack, spell2icon_itemstack, spell3icon_itemstack]
                        }];
                }
                else
                {
                    return [];
                }
            }
                
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            // Holding any spellcasting tool, matched by its item type or by wand, staff or scroll
            // code fragments, returns false so the block does not handle the click.
            if (slot != null && !slot.Empty && slot.Itemstack?.Collectible != null && ((slot.Itemstack.Class == EnumItemClass.Item && slot.Itemstack.Item is ItemToolSpellcastingRM) || slot.Itemstack.Collectible.Code.Path.Contains("toolbasicwand-") || slot.Itemstack.Collectible.Code.Path.Contains("toolprotowand-") || slot.Itemstack.Collectible.Code.Path.Contains("toolspellcasting-") || slot.Itemstack.Collectible.Code.Path.Contains("toolstaff-") || slot.Itemstack.Collectible.Code.Path.Contains("toolspellscroll-"))) 
            {
                return false;
            }

            // An empty hand asks the block entity to hand back its contents, and any other held
            // stack is offered to it through OnInteract. MarkDirty(true) resends the block entity
            // state and redraws the block so the change shows at once.
            if (slot.Empty)
            {
                BlockEntityStationRiftWeaverRM bew = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityStationRiftWeaverRM;
                if (bew != null)
                {
                    bew.TryTake(byPlayer);
                    bew.MarkDirty(true);
                }
            } else
            {
                BlockEntityStationRiftWeaverRM bew = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityStationRiftWeaverRM;
                if (bew != null)
                {
                    bew.OnInteract(byPlayer);
                    bew.MarkDirty(true);
                }
            }
            
            
            // Returning true claims the interaction whether or not a block entity was found at the
            // position.
            base.OnBlockInteractStart(world, byPlayer, blockSel);
            return true;
        }

        // Drops and Destroy.

        public override ItemStack[]? GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
        {
            // Returns no drops, because OnBlockBroken below spawns the base block and the charge
            // itself before calling the base break logic.
            return null;
            }

        // Visuals and Particles.

        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            // Charged variants get a cyan selection outline and all others a black one.
            if (Code.Path.Contains("-charged"))
            {
                return new Vec4f(0, 255, 255, 1f);
            }
            return new Vec4f(0, 0, 0, 1f);
        }

        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier =1)
        {

            // Items are spawned at the block centre, offset by 0.5 on each axis. Base break
            // handling runs only for inert or charged variants.
            if (Code.Path.Contains("-inert-") || Code.Path.Contains("-charged"))
            {
                if (byPlayer?.WorldData.CurrentGameMode != EnumGameMode.Creative)
                {
                    if (Code.Path.Contains("-inert-"))
                    {
                        // An inert block drops a copy of itself, resolved by rebuilding its own code
                        // path in the dravolor domain.
                        Block blockbase_drop = world.GetBlock(new AssetLocation($"dravolor:{Code.Path}"));
                        world.SpawnItemEntity(new ItemStack(blockbase_drop, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                    }
                
                    // The interpolation yields -charged1, -charged2 and -charged3. Each drops the
                    // inert base variant, made by CodeWithPart("inert", 1) replacing the second code
                    // part, plus its material: 1 gives a rift charge, 2 an etherium shard, 3 a
                    // chimerite shard.
                    if (Code.Path.Contains($"-charged{1}"))
                    {
                        Block blockbase_drop = world.GetBlock(new AssetLocation($"{CodeWithPart("inert", 1)}"));
                        world.SpawnItemEntity(new ItemStack(blockbase_drop, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                    
                        var item_riftcharge = world.GetItem(new AssetLocation("dravolor:riftcharge"));
                        world.SpawnItemEntity(new ItemStack(item_riftcharge, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                    }
                    if (Code.Path.Contains($"-charged{2}"))
                    {
                        Block blockbase_drop = world.GetBlock(new AssetLocation($"{CodeWithPart("inert", 1)}"));
                        world.SpawnItemEntity(new ItemStack(blockbase_drop, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));

                        var item_etheriumshard = world.GetItem(new AssetLocation("dravolor:etherium-normal"));
                        world.SpawnItemEntity(new ItemStack(item_etheriumshard, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                    }
                    if (Code.Path.Contains($"-charged{3}"))
                    {
                        Block blockbase_drop = world.GetBlock(new AssetLocation($"{CodeWithPart("inert", 1)}"));
                        world.SpawnItemEntity(new ItemStack(blockbase_drop, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));

                        var item_chimeriteshard = world.GetItem(new AssetLocation("dravolor:chimerite-normal"));
                        world.SpawnItemEntity(new ItemStack(item_chimeriteshard, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                    }
                }
                // Runs after the manual drops; because GetDrops returns null, it adds no further
                // items.
                base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
            }
        }

        /// <summary>
        /// Assembles placed-block info in this order: mining tier, behavior texts, a separator,
        /// then a status section chosen by variant.
        /// </summary>
        public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            StringBuilder sb = new StringBuilder();

            // Show hardness if any
            if (RequiredMiningTier > 0)
            {
                AddMiningTierInfo(sb);
                sb.AppendLine("\n");
            }

            foreach (BlockBehavior behavior in BlockBehaviors)
            {
                sb.Append(behavior.GetPlacedBlockInfo(world, pos, forPlayer));
            }

            sb.AppendLine("================================");

            {
                if (Code.Path.Contains("-inert-"))
                {
                    string[] idleStates = [Lang.Get($"dravolor:blockinfo-spellforge-infoidle-1"), Lang.Get($"dravolor:blockinfo-spellforge-infoidle-2"), Lang.Get($"dravolor:blockinfo-spellforge-infoidle-3")];
                    // The status line rotates once per second through three texts. For example, at
                    // 7500 ms elapsed, 7500 / 1000 = 7.5 truncates to 7, and 7 % 3 = 1 picks the
                    // second text.
                    sb.AppendLine(idleStates[((int)(world.ElapsedMilliseconds / 1000f) % 3)]);
                    sb.AppendLine("================================");
                    sb.AppendLine(" ");
                    sb.AppendLine($"{Lang.Get("dravolor:tooltip-block-magicstationriftweaver-addariftcharge")}");
                }
                if (Code.Path.Contains("-charged"))
                {
                    string[] idleStates = [Lang.Get($"dravolor:blockinfo-spellforge-infoready-1"), Lang.Get($"dravolor:blockinfo-spellforge-infoready-2"), Lang.Get($"dravolor:blockinfo-spellforge-infoready-3")];
                    sb.AppendLine(idleStates[((int)(world.ElapsedMilliseconds / 1000f) % 3)]);
                    sb.AppendLine("================================");
                    sb.AppendLine(" ");
                    sb.AppendLine($"{Lang.Get("dravolor:tooltip-block-magicstationriftweaver-thisresonateswiththerust")}");


                    // Riftweaver info

                    BlockEntityStationRiftWeaverRM bew = world.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationRiftWeaverRM;
                    if (bew != null)
                    {
                        if (bew.HasRiftClose)
                        {
                            sb.AppendLine($"{Lang.Get("dravolor:tooltip-block-magicstationriftweaver-ariftisdetectednearby")}");
                        }
                    }
                }
            }

            // Remove trailing extra newline.
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// RM: Client sends ShouldReceiveClientParticleTick every so often, which seems every second or two by default.
        /// By setting the 2nd parameter to true of ShouldReceiveClientParticleTick, the client will instead send events every tick (or 50ms?).
        /// </summary>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // isWindAffected is forced to false, so wind never moves these particles.
            bool valueOut = base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
            isWindAffected = false;
            return true; // (true), send the OnClientTick events every tick.
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // Every non-inert variant spawns rift-weaver-ready particles through the inherited
            // ParticleSystem on each tick, before the base tick runs.
            if (!Code.Path.Contains("-inert-"))
            {
                this.ParticleSystem.SpawnParticleRiftWeaverReady(manager, this.api.World, pos, true, 5f);
            }
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
