/*
 * Defines a magic station block whose behaviour is picked by substrings of its code path: an
 * "-inert-" variant and the "-charged1", "-charged2" and "-charged3" variants. Right-clicks go to
 * the block entity at the position: an empty hand calls TryTake, any other item except the listed
 * wand, casting and scroll tools calls OnInteract, and either call is followed by MarkDirty.
 * Breaking the block spawns its drops by hand, because GetDrops returns null. A charged variant
 * gives back its inert block plus one extra item for its tier. Tooltips, interaction help,
 * selection colour and particles all depend on the variant, and the help and held tooltip also
 * depend on a watched player attribute read through the client API.
 */
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.block
{
    public class BlockStationRiftWeaverRM : BlockStationGenericRM
    {
        public BlockStationRiftWeaverRM() : base()
        {

        }

        public static string NAME { get; } = "BlockStationRiftWeaverRM";

        public override void OnLoaded(ICoreAPI api)
        {
            // The base load runs first, and capi is set after it. On the server the cast yields
            // null, so code below that dereferences capi (held-item info, interaction help) only
            // works when called client-side.
            base.OnLoaded(api);

            // Only access client APIs on the client!
            capi = api as ICoreClientAPI;
        }

        // Handle_Item Information
        // If you're holding the block.
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The first code part picks the tooltip key. For example, a code "abc-inert-north"
            // gives type "abc" and the key "dravolor:tooltip-block-abc-1".
            var type = inSlot.Itemstack.Collectible.FirstCodePart(0);
            var subType = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // The unlock flag is read from the client player's watched attributes. It is first
            // checked for presence and then read as a bool, so a missing attribute falls through
            // to the "beyond your comprehension" line instead of the real description.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + type + "-1"));
            }
            else
            {
                
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            dsc.AppendLine(Lang.Get(""));
            // The magic-station line is appended whether or not the player has unlocked the text,
            // and the base info follows it.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ismagicstation"));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            var itemslot = byPlayer.InventoryManager.ActiveHotbarSlot;
            
            // Held wands, casting tools and spell scrolls are matched by substring of their code
            // path. For these the method returns false before touching the block entity, so the
            // station does not consume the interaction.
            if ( !itemslot.Empty && (
                (itemslot.Itemstack.Collectible.Code.Path.Contains("toolbasicwand-")
                 || itemslot.Itemstack.Collectible.Code.Path.Contains("toolprotowand-")
                 || itemslot.Itemstack.Collectible.Code.Path.Contains("toolspellcasting-"))
                 || itemslot.Itemstack.Collectible.Code.Path.Contains("toolspellscroll-")) )
            {
                return false;
            }

            // An empty hand takes from the station, and a held item is offered to it through
            // OnInteract.
            if (itemslot.Empty)
            {
                if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStationRiftWeaverRM blockEntityStationRiftWeaverRM)
                {
                    blockEntityStationRiftWeaverRM.TryTake(byPlayer);
                    // Marking dirty after the change lets the updated block entity state be sent
                    // out.
                    blockEntityStationRiftWeaverRM.MarkDirty();
                }
            }
            else
            {
                if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStationRiftWeaverRM blockEntityStationRiftWeaverRM)
                {
                    blockEntityStationRiftWeaverRM.OnInteract(byPlayer);
                    blockEntityStationRiftWeaverRM.MarkDirty();
                }
            }

            // The base result is ignored: once past the tool filter, the method reports the
            // interaction as handled even when no matching block entity was found.
            base.OnBlockInteractStart(world, byPlayer, blockSel);
            return true;
        }

        /// <summary>
        /// Returns null; the actual drops are spawned directly in OnBlockBroken instead.
        /// </summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return null;
        }

        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            // Charged variants get a coloured selection outline, and every other variant gets the
            // all-zero colour with full alpha.
            if (Code.Path.Contains("-charged"))
            {
                return new Vec4f(0.0f, 255.0f, 255.0f, 1.0f);
            }

            return new Vec4f(0.0f, 0.0f, 0.0f, 1.0f);
        }

        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Only inert and charged variants are handled. For any other code path neither drops
            // are spawned nor base.OnBlockBroken is called.
            if (Code.Path.Contains("-inert-") || Code.Path.Contains("-charged"))
            {
                // The null-conditional makes a break with no player count as non-creative, so
                // drops still spawn. Creative-mode players get no drops but the base break still
                // runs.
                if (byPlayer?.WorldData.CurrentGameMode != EnumGameMode.Creative)
                {
                    if (Code.Path.Contains("-inert-"))
                    {
                        // An inert block drops itself, looked up under the dravolor domain with
                        // its own path.
                        Block itemStackblock1 = world.GetBlock(new AssetLocation("dravolor:" + Code.Path));
                        world.SpawnItemEntity(new ItemStack(itemStackblock1, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                    }
                    if (Code.Path.Contains("-charged1"))
                    {
                        // CodeWithPart replaces the second code part with "inert" and keeps the
                        // domain, e.g. "dravolor:abc-charged1-north" becomes
                        // "dravolor:abc-inert-north". The result is cast to string and rebuilt as
                        // an AssetLocation for the lookup. Items are spawned at the centre of the
                        // broken block.
                        Block itemStackblock1 = world.GetBlock(new AssetLocation((string)CodeWithPart("inert", 1)));
                        world.SpawnItemEntity(new ItemStack(itemStackblock1, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));

                        Item itemStackitem1 = world.GetItem(new AssetLocation("dravolor:riftcharge"));
                        world.SpawnItemEntity(new ItemStack(itemStackitem1, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                    }
                    if (Code.Path.Contains("-charged2"))
                    {
                        // Tier 2 returns the inert block plus one etherium.
                        Block itemStackblock1 = world.GetBlock(new AssetLocation((string)CodeWithPart("inert", 1)));
                        world.SpawnItemEntity(new ItemStack(itemStackblock1, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));

                        Item itemStackitem1 = world.GetItem(new AssetLocation("dravolor:etherium-normal"));
                        world.SpawnItemEntity(new ItemStack(itemStackitem1, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                    }
                    if (Code.Path.Contains("-charged3"))
                    {
                        // Tier 3 returns the inert block plus one chimerite.
                        Block itemStackblock1 = world.GetBlock(new AssetLocation((string)CodeWithPart("inert", 1)));
                        world.SpawnItemEntity(new ItemStack(itemStackblock1, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));

                        Item itemStackitem1 = world.GetItem(new AssetLocation("dravolor:chimerite-normal"));
                        world.SpawnItemEntity(new ItemStack(itemStackitem1, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
                    }
                }

                // The base break runs after the manual drops, for both creative and survival
                // players.
                base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
            }
        }

        public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            var sb = new StringBuilder();

            // If required mining tier is > 0, append required mining tier.
            if (RequiredMiningTier > 0)
            {
                // The mining-tier text is followed by AppendLine("\n"), which leaves a blank line
                // before the behaviour text.
                AddMiningTierInfo(sb);
                sb.AppendLine("\n");
            }

            // Get each behavior
            foreach (BlockBehavior behavior in BlockBehaviors)
            {
                // Each behaviour's text is appended as returned, with no separator added between
                // them.
                sb.Append(behavior.GetPlacedBlockInfo(world, pos, forPlayer));
            }

            sb.AppendLine("================================");

            if (Code.Path.Contains("-inert-"))
            {
                string[] msgs = { Lang.Get("dravolor:blockinfo-spellforge-infoidle-1"), Lang.Get("dravolor:blockinfo-spellforge-infoidle-2"), Lang.Get("dravolor:blockinfo-spellforge-infoidle-3") };
                // The flavour line rotates once per second of world time. For example, at 7500 ms,
                // 7500 / 1000 = 7 and 7 % 3 = 1, so the second message is shown.
                sb.AppendLine(msgs[(int)(world.ElapsedMilliseconds / 1000) % msgs.Length]);
                sb.AppendLine("================================");
                sb.AppendLine(" ");
                sb.AppendLine(Lang.Get("dravolor:tooltip-block-magicstationriftweaver-addariftcharge"));
            }

            if (Code.Path.Contains("-charged"))
            {
                string[] msgs = { Lang.Get("dravolor:blockinfo-spellforge-infoready-1"), Lang.Get("dravolor:blockinfo-spellforge-infoready-2"), Lang.Get("dravolor:blockinfo-spellforge-infoready-3") };
                sb.AppendLine(msgs[(int)(world.ElapsedMilliseconds / 1000) % msgs.Length]);
                sb.AppendLine("================================");
                sb.AppendLine(" ");
                sb.AppendLine(Lang.Get("dravolor:tooltip-block-magicstationriftweaver-thisresonateswiththerust"));

                // The rift notice is shown only when the block entity at this position is the
                // rift-weaver entity and reports a rift close by.
                if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityStationRiftWeaverRM blockEntityMagicStationRiftWeaver)
                {
                    if (blockEntityMagicStationRiftWeaver.HasRiftClose)
                    {
                        sb.AppendLine(Lang.Get("dravolor:tooltip-block-magicstationriftweaver-ariftisdetectednearby"));
                    }
                }
            }

            // TrimEnd removes the trailing blank lines and spaces left by the AppendLine calls.
            return sb.ToString().TrimEnd();
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return RunWorldInteraction(world);
        }

        /// <summary>
        /// Reads the unlock flag through capi, so it needs the client API. A player without the
        /// flag gets an empty array. Otherwise a code path containing "-charged" gets the cast
        /// prompt and any other gets the add-item prompt. Both the inert and the non-inert branch
        /// make the same choice.
        /// </summary>
        protected WorldInteraction[] RunWorldInteraction(IWorldAccessor world)
        {
            if (Code.Path.Contains("-inert-"))
            {
                if (capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    if (Code.Path.Contains("-charged"))
                    {
                        return [
                        new WorldInteraction()
                        {
                            ActionLangCode = "dravolor:blockhelp-transmutation2-casttransmutationtriggerrift",
                            MouseButton = EnumMouseButton.None,
                        }
                ];
                    }
                    else return [
                    new WorldInteraction()
                    {
                            ActionLangCode = "dravolor:blockhelp-riftweaver-additemtocharge",
                            MouseButton = EnumMouseButton.None,
                    }
            ];

                }
                else
                {
                    // A player who has not unlocked the text sees no interaction help.
                    return [

                ];
                }
            }
            else
            {
                if (capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    if (Code.Path.Contains("-charged")) {
                        return [
                        new WorldInteraction()
                        {
                            ActionLangCode = "dravolor:blockhelp-transmutation2-casttransmutationtriggerrift",
                            MouseButton = EnumMouseButton.None,
                        }
                    ];
                    }
                    else return [
                    new WorldInteraction()
                    {
                        ActionLangCode = "dravolor:blockhelp-riftweaver-additemtocharge",
                        MouseButton = EnumMouseButton.None,
                    }
                ];

                }
                else
                {
                    return [

                ];
                }
            }

            
        }

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            bool shouldReceive = base.ShouldReceiveClientParticleTicks(world, player, pos, out isWindAffected);
            // The base call still runs, but its wind flag is overwritten with false. The method
            // returns true for every variant, so particle ticks are always requested.
            isWindAffected = false;

            return true;
        }


        // Animation for FX.
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            if (!Code.Path.Contains("-inert-"))
            {
                // Every variant without "-inert-" in its path emits the ready particles on each
                // async tick. ParticlesRM is used here but is not declared in this class.
                ParticlesRM.SpawnParticleRiftWeaverReady(manager, api.World, pos, true, 5);
            }

            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
