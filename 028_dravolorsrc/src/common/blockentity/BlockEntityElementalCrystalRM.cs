/*
 * Drives a crystal block that can turn into an elemental crystal, revert to a stored earlier
 * block, and punish players who handle it. Initialize registers client-side timers: one rolls
 * whether an unstable crystal far from every rift should start reverting, one counts that
 * reversion down, and one turns a stable rust crystal into an elemental crystal once an essence
 * counter passes a size-based limit. The block changes themselves are sent as packets through
 * RMHelpers, using the earlier block's domain and path that are saved and loaded with the three
 * essence counters. GetBlockInfo builds the tooltip, and RunAttemptToProduceNegativeEffect rolls,
 * by tier, for sickness, damage, stability loss and a hostile spawn.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;

namespace dravolor.src.common.blockentity
{
    public class BlockEntityElementalCrystalRM : BlockEntityTransient
    {
        /// <summary>
        /// Client API, cast in Initialize; it is null on the server, so every path that reads
        /// capi.World is reached only from the tick listeners, which are registered on the client
        /// alone.
        /// </summary>
        protected ICoreClientAPI capi;
        public ModSystemRifts RiftSystem { get; set; }
        /// <summary>
        /// Essence counters, one per attunement, compared against
        /// MaxTicksForConvertingToElementalCrystal; they are saved and loaded through the tree
        /// attributes but nothing in this class increments them.
        /// </summary>
        public int TickerForConvertingToElementalCrystalUsingLight { get; set; }
        public int TickerForConvertingToElementalCrystalUsingNeutral { get; set; }
        public int TickerForConvertingToElementalCrystalUsingDark { get; set; }
        /// <summary>
        /// Domain and path of the block to restore on reversion, persisted under the riftbloom
        /// keys; both load as null when absent.
        /// </summary>
        private string OldBlockDomain { get; set; }
        private string OldBlockPath { get; set; }
        public long lastOwnPlayerCollideMs { get; private set; }
        public long lastEntityCollideMs { get; private set; }
        /// <summary>
        /// Set to true by the 3-second random roll and never cleared here; it is not persisted, so
        /// a reload starts it false again through Initialize.
        /// </summary>
        public bool CanStartConvertingToStone { get; set; }
        /// <summary>
        /// Counts one-second countdown ticks after CanStartConvertingToStone becomes true; not
        /// persisted.
        /// </summary>
        private int TickerForConvertingToStone { get; set; }
        public int TickerForTransmutation { get; set; }
        /// <summary>
        /// Limit each essence counter must exceed: 10 for small and 50 for large blocks, otherwise
        /// 0, so any positive counter would trigger conversion.
        /// </summary>
        public int MaxTicksForConvertingToElementalCrystal { get; set; }

        public static string NAME { get; } = "BlockEntityElementalCrystalRM";

        public BlockEntityElementalCrystalRM() { }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            capi = api as ICoreClientAPI;

            if (api is ICoreClientAPI)
            {
                // Listeners run only on the client: the reversion roll every 3000 ms and the
                // countdown every 1000 ms, registered for every variant (the roll itself exits
                // unless the block is unstable).
                RegisterGameTickListener(CheckResetElementalRustCrystalBackToStone, 3000, 0);
                RegisterGameTickListener(StartCountdownToConvertBack, 1000, 0);

                if (Block.Code.Path.Contains("-rust-") && !Block.Code.Path.Contains("-unstable-"))
                {
                    // Only stable rust crystals check for elemental conversion, every 10 s after a
                    // 1000 ms initial delay.
                    RegisterGameTickListener(CheckToConvertIntoElementalCrystal, 10000, 1000);
                }
            }

            // Reversion state starts fresh on every initialize, because it is not saved with the
            // block.
            CanStartConvertingToStone = false;
            TickerForConvertingToStone = 0;

            RiftSystem = api.ModLoader.GetModSystem<ModSystemRifts>();

            if (Block.Code.Path.Contains("-small-"))
            {
                MaxTicksForConvertingToElementalCrystal = 10;
            }

            // Checked after the small test, so a path containing both markers ends up with the
            // large limit of 50.
            if (Block.Code.Path.Contains("-large-"))
            {
                MaxTicksForConvertingToElementalCrystal = 50;
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);

            // Both clauses reduce to "the unlock flag is not true", so a missing attribute and a
            // false one give the same short tooltip and return early.
            if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || (forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false)))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                dsc.AppendLine(Lang.Get(" "));
                return;
            }

            // Any essence counter above zero shows the resonance line, even if no conversion limit
            // has been reached yet.
            if (TickerForConvertingToElementalCrystalUsingLight > 0 || TickerForConvertingToElementalCrystalUsingNeutral > 0 || TickerForConvertingToElementalCrystalUsingDark > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-elementalcrystals-resonatingwithanearbyessencegenerator"));
            }

            // Small unstable variant: with an item in the right hand, shows the transmutation drop
            // chance for the held wand's tier.
            if (Block.Code.Path.Contains("-small-unstable"))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-unstablebutreadytoharvest"));

                if (!forPlayer.Entity.RightHandItemSlot.Empty)
                {
                    ItemStack rightHandItemStack = forPlayer.Entity.RightHandItemSlot.Itemstack;
                    // Looks up the block entity at its own position and serializes it into a fresh
                    // tree to read the saved earlier-block path from there.
                    object blockEntity = Api.World.BlockAccessor.GetBlockEntity(Pos);

                    if (blockEntity is BlockEntityElementalCrystalRM blockEntityElementalCrystalRM)
                    {
                        TreeAttribute tree = new TreeAttribute();
                        blockEntityElementalCrystalRM.ToTreeAttributes(tree);

                        // The chosen rate depends only on block size and wand tier: this branch,
                        // its else and the outer else append identical lines.
                        if (tree.HasAttribute("blockentity-riftbloom-oldblockpath_rm") && tree.GetString("blockentity-riftbloom-oldblockpath_rm", "air").Contains("riftanchor-riftbloom-"))
                        {
                            if (rightHandItemStack.Collectible.Code.Path.Contains("toolprotowand-") && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                            {
                                // Tier checks run from 3 down to 1, so a path containing several
                                // tier markers uses the highest; a wand with none adds nothing.
                                if (rightHandItemStack.Collectible.Code.Path.Contains("-tier3"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE));
                                }
                                else if (rightHandItemStack.Collectible.Code.Path.Contains("-tier2"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE));
                                }
                                else if (rightHandItemStack.Collectible.Code.Path.Contains("-tier1"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE));
                                }
                            }
                        }
                        else
                        {
                            if (rightHandItemStack.Collectible.Code.Path.Contains("toolprotowand-") && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                            {
                                if (rightHandItemStack.Collectible.Code.Path.Contains("-tier3"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE));
                                }
                                else if (rightHandItemStack.Collectible.Code.Path.Contains("-tier2"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE));
                                }
                                else if (rightHandItemStack.Collectible.Code.Path.Contains("-tier1"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE));
                                }
                            }
                        }
                    }
                    else
                    {
                        if (rightHandItemStack.Collectible.Code.Path.Contains("toolprotowand-") && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                        {
                            if (rightHandItemStack.Collectible.Code.Path.Contains("-tier3"))
                            {
                                dsc.AppendLine(" ");
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE));
                            }
                            else if (rightHandItemStack.Collectible.Code.Path.Contains("-tier2"))
                            {
                                dsc.AppendLine(" ");
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE));
                            }
                            else if (rightHandItemStack.Collectible.Code.Path.Contains("-tier1"))
                            {
                                dsc.AppendLine(" ");
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE));
                            }
                        }
                    }
                }
            }

            // Large unstable variant follows the same pattern as the small one but uses the
            // large-crystal drop-rate settings.
            if (Block.Code.Path.Contains("-large-unstable"))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftbloom-unstablebutreadytoharvest"));

                if (!forPlayer.Entity.RightHandItemSlot.Empty)
                {
                    ItemStack rightHandItemStack = forPlayer.Entity.RightHandItemSlot.Itemstack;
                    object blockEntity = Api.World.BlockAccessor.GetBlockEntity(Pos);

                    if (blockEntity is BlockEntityElementalCrystalRM blockEntityElementalCrystalRM)
                    {
                        TreeAttribute tree = new TreeAttribute();
                        blockEntityElementalCrystalRM.ToTreeAttributes(tree);

                        // Here the saved path is tested for the rust-crystal anchor prefix instead
                        // of the riftbloom prefix; the appended lines are the same either way.
                        if (tree.HasAttribute("blockentity-riftbloom-oldblockpath_rm") && tree.GetString("blockentity-riftbloom-oldblockpath_rm", "air").Contains("riftanchor-rustcrystal-"))
                        {
                            if (rightHandItemStack.Collectible.Code.Path.Contains("toolprotowand-") && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                            {
                                if (rightHandItemStack.Collectible.Code.Path.Contains("-tier3"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE));
                                }
                                else if (rightHandItemStack.Collectible.Code.Path.Contains("-tier2"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE));
                                }
                                else if (rightHandItemStack.Collectible.Code.Path.Contains("-tier1"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE));
                                }
                            }
                        }
                        else
                        {
                            if (rightHandItemStack.Collectible.Code.Path.Contains("toolprotowand-") && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                            {
                                if (rightHandItemStack.Collectible.Code.Path.Contains("-tier3"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE));
                                }
                                else if (rightHandItemStack.Collectible.Code.Path.Contains("-tier2"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE));
                                }
                                else if (rightHandItemStack.Collectible.Code.Path.Contains("-tier1"))
                                {
                                    dsc.AppendLine(" ");
                                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE));
                                }
                            }
                        }
                    }
                    else
                    {
                        if (rightHandItemStack.Collectible.Code.Path.Contains("toolprotowand-") && forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                        {
                            if (rightHandItemStack.Collectible.Code.Path.Contains("-tier3"))
                            {
                                dsc.AppendLine(" ");
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE));
                            }
                            else if (rightHandItemStack.Collectible.Code.Path.Contains("-tier2"))
                            {
                                dsc.AppendLine(" ");
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE));
                            }
                            else if (rightHandItemStack.Collectible.Code.Path.Contains("-tier1"))
                            {
                                dsc.AppendLine(" ");
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-rustcrystal-resourceyielddropchance", DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the three essence counters, the transmutation count and the earlier block's domain
        /// and path; the reversion flag and countdown are not written.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetInt("lighttick", TickerForConvertingToElementalCrystalUsingLight);
            tree.SetInt("neutraltick", TickerForConvertingToElementalCrystalUsingNeutral);
            tree.SetInt("darktick", TickerForConvertingToElementalCrystalUsingDark);
            tree.SetInt("transmuted", TickerForTransmutation);
            tree.SetString("blockentity-riftbloom-oldblockdomain_rm", OldBlockDomain);
            tree.SetString("blockentity-riftbloom-oldblockpath_rm", OldBlockPath);
        }

        /// <summary>
        /// Mirrors ToTreeAttributes: missing counters load as 0, and missing domain and path load
        /// as null, which ConvertBackToStone later handles.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            TickerForConvertingToElementalCrystalUsingLight = tree.GetInt("lighttick", 0);
            TickerForConvertingToElementalCrystalUsingNeutral = tree.GetInt("neutraltick", 0);
            TickerForConvertingToElementalCrystalUsingDark = tree.GetInt("darktick", 0);
            TickerForTransmutation = tree.GetInt("transmuted", 0);
            OldBlockDomain = tree.GetString("blockentity-riftbloom-oldblockdomain_rm", null);
            OldBlockPath = tree.GetString("blockentity-riftbloom-oldblockpath_rm", null);
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            // Fetches the rift mod system again at placement, since Initialize may have run before
            // the block entity was fully placed.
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

        /// <summary>
        /// Spawns the supplied particle properties and ignores the position, wind and timing
        /// arguments; subclasses can override it.
        /// </summary>
        public virtual void RenderParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking, SimpleParticleProperties particles)
        {
            manager.Spawn(particles);
        }

        /// <summary>
        /// Empty per-tick sound hook for subclasses; nothing in this class calls it.
        /// </summary>
        protected virtual void HandleSoundClient(float dt) { }

        /// <summary>
        /// Runs every 3 s: only unstable blocks take part, and any block inside the reach of a
        /// nearby rift is kept as it is.
        /// </summary>
        private void CheckResetElementalRustCrystalBackToStone(float dt)
        {
            if (!Block.Code.Path.Contains("-unstable-"))
            {
                return;
            }

            // The mod system is looked up again on each tick, so a system that was missing at
            // initialize is picked up later.
            RiftSystem = Api.ModLoader.GetModSystem<ModSystemRifts>();

            if (RiftSystem == null)
            {
                return;
            }

            for (int i = 0; i < RiftSystem.nearestRifts.Length; i++)
            {
                // A rift holds the crystal within Size + 3 blocks; for example a rift of size 5
                // keeps a crystal at distance 7.5 (7.5 < 8) but not one at 8.
                if (RiftSystem.nearestRifts[i].Position.DistanceTo(Pos.ToVec3d()) < RiftSystem.nearestRifts[i].Size + 3)
                {
                    return;
                }
            }

            Random random = new Random();
            // Next(1, 101) yields 1 to 100, so the test below passes for 10 of 100 values, a 10%
            // chance per 3-second tick once the block is out of range of every rift.
            int randomnumberOne = random.Next(1, 101);

            if (randomnumberOne <= 10)
            {
                CanStartConvertingToStone = true;
            }
        }

        /// <summary>
        /// Runs every second on the client; does nothing until the roll above has set the flag.
        /// </summary>
        private void StartCountdownToConvertBack(float dt)
        {
            if (!CanStartConvertingToStone)
            {
                return;
            }

            // Sends a faint rust effect (strength 0.05) on each countdown second.
            RMHelpers.SendPacketSpellEffectBlockPos(capi.World, Pos, 0.05F, EParticleSpellEffects.rust.ToString());

            // The check precedes the increment, so ticks 0 to 9 only show the effect and the
            // eleventh call, at value 10, triggers the reversion.
            if (TickerForConvertingToStone >= 10)
            {
                ConvertBackToStone();
            }

            TickerForConvertingToStone++;
        }

        /// <summary>
        /// Runs every 10 s for stable rust crystals; returns unless at least one counter is
        /// strictly above the limit, so a counter equal to the limit does not convert.
        /// </summary>
        private void CheckToConvertIntoElementalCrystal(float dt)
        {
            if (TickerForConvertingToElementalCrystalUsingLight <= MaxTicksForConvertingToElementalCrystal && TickerForConvertingToElementalCrystalUsingNeutral <= MaxTicksForConvertingToElementalCrystal && TickerForConvertingToElementalCrystalUsingDark <= MaxTicksForConvertingToElementalCrystal)
            {
                return;
            }

            // Counters are tested in the order neutral, light, dark, and each one above the limit
            // issues its own conversion request in the same tick.
            if (TickerForConvertingToElementalCrystalUsingNeutral > MaxTicksForConvertingToElementalCrystal)
            {
                ConvertToElementalCrystal(EEssenceAttunement.neutral.ToString());
            }

            if (TickerForConvertingToElementalCrystalUsingLight > MaxTicksForConvertingToElementalCrystal)
            {
                ConvertToElementalCrystal(EEssenceAttunement.light.ToString());
            }

            if (TickerForConvertingToElementalCrystalUsingDark > MaxTicksForConvertingToElementalCrystal)
            {
                ConvertToElementalCrystal(EEssenceAttunement.dark.ToString());
            }
        }

        /// <summary>
        /// Restores the saved earlier block, or air when no path was saved.
        /// </summary>
        private void ConvertBackToStone()
        {
            if (OldBlockPath == null || OldBlockPath == "")
            {
                // A null or empty saved path becomes the "replacewithair" path.
                OldBlockPath = "replacewithair";
            }

            // Sends a strong rust burst (strength 2), then the block-change request built from the
            // saved domain plus ":" and the path; a null domain concatenates as empty, leaving
            // just ":".
            RMHelpers.SendPacketSpellEffectBlockPos(capi.World, Pos, 2, EParticleSpellEffects.rust.ToString());
            RMHelpers.SendPacketRiftBlockChangeToFlower(Api.World, OldBlockDomain + ":", OldBlockPath, Pos.X, Pos.Y, Pos.Z);
        }

        /// <summary>
        /// Picks a new element from the essence type and requests a block change to the matching
        /// elemental crystal, keeping the current stage and size.
        /// </summary>
        private void ConvertToElementalCrystal(string essencetypeIn)
        {
            // Only the client builds and sends the request; on the server the call does nothing.
            if (Api.World.Side.IsClient())
            {
                // FirstCodePart(n) takes the n-th dash-separated part of the block code; for a
                // path a-b-c-d, parts 1, 2 and 3 are b, c and d. An essence string that matches
                // none of the three types keeps part 1 unchanged.
                string newMagicElement = Block.FirstCodePart(1);
                string newTypeStage = Block.FirstCodePart(2);
                string newSize = Block.FirstCodePart(3);

                if (essencetypeIn.Equals(EEssenceAttunement.light.ToString()))
                {
                    // Next(1, 4) yields 1, 2 or 3, which here select fire, lightning or nature,
                    // about one third each.
                    int randomElementalType = Api.World.Rand.Next(1, 4);

                    if (randomElementalType > 3)
                    {
                        randomElementalType = 0;
                    }

                    switch (randomElementalType)
                    {
                        case 0:
                            newMagicElement = EnumMagicElement.fire.ToString();
                            break;
                        case 1:
                            newMagicElement = EnumMagicElement.fire.ToString();
                            break;
                        case 2:
                            newMagicElement = EnumMagicElement.lightning.ToString();
                            break;
                        case 3:
                            newMagicElement = EnumMagicElement.nature.ToString();
                            break;
                        default:
                            break;
                    }
                }

                if (essencetypeIn.Equals(EEssenceAttunement.neutral.ToString()))
                {
                    // Next(1, 3) yields 1 or 2, selecting water or earth with even odds.
                    int randomElementalType = Api.World.Rand.Next(1, 3);

                    if (randomElementalType > 2)
                    {
                        randomElementalType = 0;
                    }

                    switch (randomElementalType)
                    {
                        case 0:
                            newMagicElement = EnumMagicElement.water.ToString();
                            break;
                        case 1:
                            newMagicElement = EnumMagicElement.water.ToString();
                            break;
                        case 2:
                            newMagicElement = EnumMagicElement.earth.ToString();
                            break;
                        default:
                            break;
                    }
                }

                if (essencetypeIn.Equals(EEssenceAttunement.dark.ToString()))
                {
                    // Next(1, 4) yields 1, 2 or 3, selecting wind, frost or arcane, about one
                    // third each.
                    int randomElementalType = Api.World.Rand.Next(1, 4);

                    if (randomElementalType > 3)
                    {
                        randomElementalType = 0;
                    }

                    switch (randomElementalType)
                    {
                        case 0:
                            newMagicElement = EnumMagicElement.wind.ToString();
                            break;
                        case 1:
                            newMagicElement = EnumMagicElement.wind.ToString();
                            break;
                        case 2:
                            newMagicElement = EnumMagicElement.frost.ToString();
                            break;
                        case 3:
                            newMagicElement = EnumMagicElement.arcane.ToString();
                            break;
                        default:
                            break;
                    }
                }

                RMHelpers.SendPacketSpellEffectBlockPos(capi.World, Pos, 2, EParticleSpellEffects.rust.ToString());
                // The new code is built in the dravolor domain as
                // elementalcrystals-element-stage-size, from the parts chosen above.
                RMHelpers.SendPacketSpellTransmutationBlockChange(Api.World, "dravolor:", "elementalcrystals-" + newMagicElement + "-" + newTypeStage + "-" + newSize, Pos.X, Pos.Y, Pos.Z);
            }
        }

        /// <summary>
        /// Rolls once from 1 to 100: below the mind threshold gives the severe outcome, from there
        /// up to the trauma threshold the mild one, and anything higher gives nothing.
        /// </summary>
        public void RunAttemptToProduceNegativeEffect(EntityPlayer playerIn, int tierIn)
        {
            int minNumToDamageTrauma = 0;
            int minNumToDamageMind = 0;

            // Thresholds by tier: tier 1 gives rolls 1-9 severe (9%) and 10-24 mild (15%); tier 2
            // gives 1-34 severe and 35-74 mild; tier 3 has a trauma threshold of 200, so every
            // roll hits and 1-39 are severe.
            if (tierIn >= 3)
            {
                minNumToDamageTrauma = 200;
                minNumToDamageMind = 40;
            }
            else if (tierIn >= 2)
            {
                minNumToDamageTrauma = 75;
                minNumToDamageMind = 35;
            }
            else if (tierIn >= 1)
            {
                minNumToDamageTrauma = 25;
                minNumToDamageMind = 10;
            }
            else if (tierIn >= 0)
            {
                // Tier 0 keeps both thresholds at 0, and a negative tier leaves them at their
                // initial 0, so in both cases no roll can qualify.
                minNumToDamageTrauma = 0;
                minNumToDamageMind = 0;
            }


            int randomnumberOne = playerIn.World.Rand.Next(1, 101);

            // Comparisons are strict, so with tier 1 a roll of exactly 10 is mild and a roll of
            // exactly 25 is harmless.
            if (randomnumberOne < minNumToDamageTrauma)
            {
                if (randomnumberOne < minNumToDamageMind)
                {
                    // Severe outcome: rust sickness of strength 12 and stability loss, then a
                    // possible hostile spawn at the block, and finally the chat message.
                    RMHelpers.SendPacketApplyDebuffRustSickness(12, playerIn);
                    RunDealStabilityDMG(playerIn);

                    int randomnumberTwo = playerIn.World.Rand.Next(1, 101);

                    // Values 50 to 100 pass, so the spawn happens on 51 of 100 rolls.
                    if (randomnumberTwo >= 50)
                    {
                        RunDrifterSpawning(playerIn, Pos.ToVec3d());
                    }

                    SendServerToPlayerMessage(playerIn, "msg-world-yourmindshatters");
                    return;
                }
                else
                {
                    // Mild outcome: rust sickness of strength 6 plus 1 to 3 suffocation damage,
                    // attributed to weather.
                    RMHelpers.SendPacketApplyDebuffRustSickness(6, playerIn);

                    float damagev = 1F;

                    int randomnumberThree = playerIn.World.Rand.Next(1, 101);

                    // Damage by the third roll: 66-100 gives 3 (35%), 33-65 gives 2 (33%), and
                    // 1-32 gives 1 (32%).
                    if (randomnumberThree >= 66)
                    {
                        damagev = 3F;
                    }
                    else if (randomnumberThree >= 33)
                    {
                        damagev = 2F;
                    }
                    else
                    {
                        damagev = 1F;
                    }

                    playerIn.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Weather, Type = EnumDamageType.Suffocation }, damagev);
                    SendServerToPlayerMessage(playerIn, "msg-world-yourbodywithers");
                    return;
                }
            }
        }

        /// <summary>
        /// Spawns one vanilla hostile at the given position: a normal drifter for rolls 50-100
        /// (51%), otherwise a surface shiver.
        /// </summary>
        private void RunDrifterSpawning(EntityPlayer playerIn, Vec3d spawnPos)
        {
            EntityProperties entityProperties = playerIn.World.GetEntityType(new AssetLocation("game:drifter-normal"));
            EntityProperties entityPropertiesTwo = playerIn.World.GetEntityType(new AssetLocation("game:shiver-surface"));
            int randomnumberOne = Api.World.Rand.Next(1, 101);

            if (randomnumberOne >= 50)
            {
                DoSpawn(entityProperties, spawnPos, 0);
            }
            else
            {
                DoSpawn(entityPropertiesTwo, spawnPos, 0);
            }
        }

        /// <summary>
        /// Zeroes the player's temporal stability only when the world config enables temporal
        /// stability and the player already carries the attribute; otherwise it does nothing.
        /// </summary>
        public void RunDealStabilityDMG(EntityPlayer playerIn)
        {
            if (playerIn.Api.World.Config.HasAttribute("temporalStability") && playerIn.Api.World.Config.GetBool("temporalStability", false))
            {
                if (playerIn.WatchedAttributes.HasAttribute("temporalStability"))
                {
                    playerIn.WatchedAttributes.SetDouble("temporalStability", 0);
                }
            }
        }

        /// <summary>
        /// Creates the entity from its type, places it with a random facing and registers it in the
        /// world; the herd id is applied only to agents.
        /// </summary>
        private void DoSpawn(EntityProperties entityType, Vec3d spawnPosition, long herdid)
        {
            Entity entity = Api.ClassRegistry.CreateEntity(entityType);

            if (entity is EntityAgent)
            {
                (entity as EntityAgent).HerdId = herdid;
            }

            entity.Pos.SetPos(spawnPosition);
            // NextDouble in [0, 1) times 2π gives a yaw anywhere around the full circle.
            entity.Pos.SetYaw((float)Api.World.Rand.NextDouble() * 2 * (float)Math.PI);
            entity.Pos.SetFrom(entity.Pos);
            // Sets the fall-tracking position to the spawn point, so fall distance is measured
            // from the spawn point.
            entity.PositionBeforeFalling.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);
            // Tags the entity's origin as a time distortion before it is added to the world.
            entity.Attributes.SetString("origin", "timedistortion");
            Api.World.SpawnEntity(entity);
            // This flag is set after SpawnEntity, on the already spawned entity.
            entity.Attributes.SetBool("ignoreDaylightFlee", true);
        }

        /// <summary>
        /// Sends a localized notification to the player's general chat; on the client it does
        /// nothing, so messages appear only when the effect runs on the server.
        /// </summary>
        private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
        {
            if (byEntityIn.World.Side == EnumAppSide.Server)
            {
                // Resolves the server player from the entity's UID and calls SendMessage directly
                // on the cast result, with no null check.
                IServerPlayer serverPlayer = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification, null);
            }
        }
    }
}
