/*
 * Implements a brazier block whose fill state lives in its block code: code part 1 holds an
 * element name, or "none" when the brazier is empty. An empty-handed interaction with a filled
 * brazier hands the player one large upward elemental crystal of that element and swaps the block
 * to its "none" variant. Interacting with an empty brazier while holding a large elemental crystal
 * consumes one crystal and swaps in the matching element variant. OnLoaded builds the particle
 * helper that the client particle tick later uses to emit idle particles tinted per element. The
 * interaction help follows the same empty/filled split.
 */
using dravolor.src.common.block.crystal;
using dravolor.src.common.particle;
using dravolor.src.system.enums.spells;
using System;
using System.Text;
using Vintagestory.API.Client; using Vintagestory.API.Common; using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.block.lightsource
{
    /// <summary>
    /// Filling or emptying never changes fields; it replaces the block at the position with another
    /// variant of the same code, so every per-position difference lives in the block code.
    /// </summary>
    public class BlockElementalBrazierRM : Block
    {
        public static string NAME { get; } = "BlockElementalBrazierRM";

        /// <summary>
        /// Set in OnLoaded with an as-cast, so it is null when the block type loads on the server
        /// rather than throwing.
        /// </summary>
        public ICoreClientAPI capi;
        /// <summary>
        /// One particle helper is shared by every placed brazier of this block type. It is created
        /// in OnLoaded, so particle ticks depend on OnLoaded having run first.
        /// </summary>
        public ParticleSystemRM ParticlesRM;

        public BlockElementalBrazierRM() : base()
        {
        }

        /// <summary>
        /// The base load runs first. Then the client API is cached and the particle helper is built
        /// and initialised; this happens on either side.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            capi = api as ICoreClientAPI;

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
        }

        /// <summary>
        /// Adds a description line to the held-item tooltip, then appends the base tooltip info
        /// after it.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string commonName = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string specificName = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // The description lines are added only on the client, where api can be cast to the
            // client API.
            if (api.World.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;

                // Both the attribute's presence and a true value are needed. A missing or false
                // flag shows the fallback line instead of the brazier description.
                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-elementalbrazier"));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }

            dsc.AppendLine(Lang.Get(""));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        /// <summary>
        /// Decides everything from the block code and the active hotbar slot. An empty hand takes a
        /// crystal out of a filled brazier, and a held large elemental crystal fills an empty one.
        /// Returns false only for missing arguments or one of the blocked tool prefixes. Every
        /// other case returns true, including those where nothing changes.
        /// </summary>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // Any missing player, selection, position or block code ends the interaction with
            // false before any of them is dereferenced.
            if (byPlayer == null || blockSel == null || blockSel.Position == null || Code == null || Code.Path == null)
            {
                return false;
            }
            else
            {
                BlockPos pos = blockSel.Position;
                string path = Code.Path;
                // The branches below split on this slot: an empty slot means take out, and a
                // non-empty slot means try to insert.
                ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;

                // If the held item's code path contains any of these four prefixes, the brazier
                // declines with false and leaves both the slot and the block untouched.
                if (!slot.Empty && (slot.Itemstack.Collectible.Code.Path.Contains("toolbasicwand-") || slot.Itemstack.Collectible.Code.Path.Contains("toolprotowand-") || slot.Itemstack.Collectible.Code.Path.Contains("toolspellcasting-") || slot.Itemstack.Collectible.Code.Path.Contains("toolspellscroll-")))
                {
                    return false;
                }

                if (slot.Empty)
                {
                    // A brazier whose path contains "none" is already empty, so an empty-handed
                    // interaction with it only reaches the base call.
                    if (!path.Contains("none"))
                    {
                        // Each element is tested in turn by plain substring match, and every hit
                        // overwrites the slot, so the test run last among several matches decides
                        // the crystal. Example: a path containing "fire" puts one
                        // "dravolor:elementalcrystals-fire-large-up" into the hand.
                        if (path.Contains(EnumMagicElement.rust.ToString()))
                        {
                            slot.Itemstack = new ItemStack(GetCustomBlock(world, path, EnumMagicElement.rust.ToString()), 1);
                            // MarkDirty flags the changed slot so the new stack is synced to the
                            // player.
                            slot.MarkDirty();
                        }
                        if (path.Contains(EnumMagicElement.fire.ToString()))
                        {
                            slot.Itemstack = new ItemStack(GetCustomBlock(world, path, EnumMagicElement.fire.ToString()), 1);
                            slot.MarkDirty();
                        }
                        if (path.Contains(EnumMagicElement.water.ToString()))
                        {
                            slot.Itemstack = new ItemStack(GetCustomBlock(world, path, EnumMagicElement.water.ToString()), 1);
                            slot.MarkDirty();
                        }
                        if (path.Contains(EnumMagicElement.wind.ToString()))
                        {
                            slot.Itemstack = new ItemStack(GetCustomBlock(world, path, EnumMagicElement.wind.ToString()), 1);
                            slot.MarkDirty();
                        }
                        if(path.Contains(EnumMagicElement.earth.ToString()))
                        {
                            slot.Itemstack = new ItemStack(GetCustomBlock(world, path, EnumMagicElement.earth.ToString()), 1);
                            slot.MarkDirty();
                        }
                        if (path.Contains(EnumMagicElement.lightning.ToString()))
                        {
                            slot.Itemstack = new ItemStack(GetCustomBlock(world, path, EnumMagicElement.lightning.ToString()), 1);
                            slot.MarkDirty();
                        }
                        if (path.Contains(EnumMagicElement.frost.ToString()))
                        {
                            slot.Itemstack = new ItemStack(GetCustomBlock(world, path, EnumMagicElement.frost.ToString()), 1);
                            slot.MarkDirty();
                        }
                        if (path.Contains(EnumMagicElement.nature.ToString()))
                        {
                            slot.Itemstack = new ItemStack(GetCustomBlock(world, path, EnumMagicElement.nature.ToString()), 1);
                            slot.MarkDirty();
                        }
                        if (path.Contains(EnumMagicElement.arcane.ToString()))
                        {
                            slot.Itemstack = new ItemStack(GetCustomBlock(world, path, EnumMagicElement.arcane.ToString()), 1);
                            slot.MarkDirty();
                        }
                        // Ghost and blood are matched by literal strings rather than through
                        // EnumMagicElement names.
                        if (path.Contains("ghost"))
                        {
                            slot.Itemstack = new ItemStack(GetCustomBlock(world, path, "ghost"), 1);
                            slot.MarkDirty();
                        }
                        if (path.Contains("blood"))
                        {
                            slot.Itemstack = new ItemStack(GetCustomBlock(world, path, "blood"), 1);
                            slot.MarkDirty();
                        }

                        // After the crystal is handed out, the brazier becomes the variant with
                        // "none" at code part 1. For example, a code with "fire" as part 1 becomes
                        // the same code with "none" there. MarkBlockDirty flags the position as
                        // changed.
                        Block newblock = world.GetBlock(new AssetLocation(CodeWithPart("none", 1)));
                        world.BlockAccessor.SetBlock(newblock.Id, pos);
                        world.BlockAccessor.MarkBlockDirty(pos);
                    }

                    // The base handler still runs here, but the method reports true whatever it
                    // returns.
                    base.OnBlockInteractStart(world, byPlayer, blockSel);

                    return true;
                }
                else
                {
                    // Insertion applies only to an empty brazier. Holding anything while
                    // interacting with a filled one changes neither the slot nor the block.
                    if (path.Contains("none"))
                    {
                        if (slot.Itemstack.Class == EnumItemClass.Block)
                        {
                            // Only block-class stacks whose block is a BlockElementalCrystalRM can
                            // be inserted. Any other held item falls through to the base call.
                            if (slot.Itemstack.Block is BlockElementalCrystalRM)
                            {
                                ItemStack itemStack = slot.Itemstack;
                                CollectibleObject collectible = itemStack.Collectible;
                                string path2 = collectible.Code.Path;

                                // Only crystal codes containing "-large-" are accepted. Other
                                // crystals are neither consumed nor placed.
                                if (path2.Contains("-large-"))
                                {
                                    // Starts from the rust variant, so a large crystal whose path
                                    // matches none of the tests below still fills the brazier as
                                    // rust. As in the take-out branch, each later match overwrites
                                    // newblock.
                                    Block newblock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.rust.ToString(), 1)));

                                    if (path2.Contains(EnumMagicElement.rust.ToString()))
                                    {
                                        newblock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.rust.ToString(), 1)));
                                    }
                                    if (path2.Contains(EnumMagicElement.fire.ToString()))
                                    {
                                        newblock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.fire.ToString(), 1)));
                                    }
                                    if (path2.Contains(EnumMagicElement.water.ToString()))
                                    {
                                        newblock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.water.ToString(), 1)));
                                    }
                                    if (path2.Contains(EnumMagicElement.wind.ToString()))
                                    {
                                        newblock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.wind.ToString(), 1)));
                                    }
                                    if (path2.Contains(EnumMagicElement.earth.ToString()))
                                    {
                                        newblock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.earth.ToString(), 1)));
                                    }
                                    if (path2.Contains(EnumMagicElement.lightning.ToString()))
                                    {
                                        newblock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.lightning.ToString(), 1)));
                                    }
                                    if (path2.Contains(EnumMagicElement.frost.ToString()))
                                    {
                                        newblock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.frost.ToString(), 1)));
                                    }
                                    if (path2.Contains(EnumMagicElement.nature.ToString()))
                                    {
                                        newblock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.nature.ToString(), 1)));
                                    }
                                    if (path2.Contains(EnumMagicElement.arcane.ToString()))
                                    {
                                        newblock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.arcane.ToString(), 1)));
                                    }
                                    if (path2.Contains("ghost"))
                                    {
                                        newblock = world.GetBlock(new AssetLocation(CodeWithPart("ghost", 1)));
                                    }
                                    if (path2.Contains("blood"))
                                    {
                                        newblock = world.GetBlock(new AssetLocation(CodeWithPart("blood", 1)));
                                    }

                                    // One crystal is removed from the held stack before the
                                    // element variant replaces the empty brazier at the same
                                    // position.
                                    slot.TakeOut(1);
                                    slot.MarkDirty();
                                    world.BlockAccessor.SetBlock(newblock.Id, pos);
                                    world.BlockAccessor.MarkBlockDirty(pos);
                                }
                            }
                        }
                    }

                    base.OnBlockInteractStart(world, byPlayer, blockSel);

                    return true;
                }
            }
        }

        /// <summary>
        /// Defers entirely to the base drop logic with the same arguments.
        /// </summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
        }

        /// <summary>
        /// Returns one fixed integer color for every brazier variant, or a second fixed value when
        /// the mod config's COLORBLIND_MODE is on. Neither the position nor the client API is
        /// consulted.
        /// </summary>
        public override int GetColor(ICoreClientAPI capi, BlockPos pos)
        {
            int ColorIn = 34559;
            if (DravoLor.config.COLORBLIND_MODE)
            {
                ColorIn = 24831;
            }

            return ColorIn;
        }

        /// <summary>
        /// The help ignores the selection and the player. It depends only on whether this block's
        /// code marks it as empty.
        /// </summary>
        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return RunWorldInteraction(world);
        }
        /// <summary>
        /// An empty ("-none-") brazier gets one right-click hint listing the eleven large upward
        /// crystals it accepts. Any other variant gets a right-click removal hint with no item
        /// stacks.
        /// </summary>
        protected WorldInteraction[] RunWorldInteraction(IWorldAccessor world)
        {
            if (Code.Path.Contains("-none-"))
            {
                // These full codes match the ones GetCustomBlock builds as
                // "dravolor:elementalcrystals-" + element + "-large-up", so the hint shows the
                // same crystals that insertion and removal deal in.
                ItemStack rust = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-rust-large-up")));
                ItemStack fire = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-fire-large-up")));
                ItemStack water = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-water-large-up")));
                ItemStack wind = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-wind-large-up")));
                ItemStack earth = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-earth-large-up")));
                ItemStack lightning = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-lightning-large-up")));
                ItemStack frost = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-frost-large-up")));
                ItemStack nature = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-nature-large-up")));
                ItemStack arcane = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-arcane-large-up")));
                ItemStack blood = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-blood-large-up")));
                ItemStack ghost = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-ghost-large-up")));

                if (rust != null && fire != null && water != null && wind != null && earth != null && lightning != null && frost != null && nature != null && arcane != null && blood != null && ghost != null)
                {
                    return new WorldInteraction[]
                    {
                        new WorldInteraction
                        {
                            ActionLangCode = "dravolor:blockhelp-elementalbrazier-additem",
                            Itemstacks = new ItemStack[] { rust, fire, water, wind, earth, lightning, frost, nature, arcane, blood, ghost },
                            MouseButton = EnumMouseButton.Right,
                        }
                    };
                }
                else
                {
                    return new WorldInteraction[0];
                }
            }
            else
            {
                return new WorldInteraction[]
                {
                    new WorldInteraction
                    {
                        ActionLangCode = "dravolor:blockhelp-elementalbrazier-removeitem",
                        MouseButton = EnumMouseButton.Right,
                    }
                };
            }
        }

        /// <summary>
        /// Opts every brazier into client particle ticks whatever the base returns. It sets
        /// isWindAffected to false after the base call, overriding the value the base wrote.
        /// </summary>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            bool shouldReceivePTicks = base.ShouldReceiveClientParticleTicks(world, player, pos, out isWindAffected);
            isWindAffected = false;

            return true;
        }
        /// <summary>
        /// Emits idle particles for filled braziers, colored by element. The base tick runs on
        /// every path, whether particles are spawned or skipped.
        /// </summary>
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // About one tick in four, picked at random, spawns particles, so each brazier emits at
            // roughly a quarter of the tick rate.
            if (api.World.Rand.Next(4) != 0)
            {
                base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
                return;
            }

            // Empty braziers ("-none-") spawn no idle particles of their own.
            if (!Code.Path.Contains("-none-"))
            {
                // These default ranges apply when no element test below matches. Rand.Next(n)
                // returns 0 to n-1, so r is 30–54, g 120–144 and b 230–254.
                int r = 30 + api.World.Rand.Next(25);
                int g = 120 + api.World.Rand.Next(25);
                int b = 230 + api.World.Rand.Next(25);
                // Alpha is drawn as 220–254 here and in every element branch, so only the color
                // channels differ per element.
                int a = 220 + api.World.Rand.Next(35);

                // Element tests here use the hyphen-delimited form ("-rust-"), unlike the bare
                // substrings in OnBlockInteractStart. Each match redraws all four channels, and
                // the test run last among several matches wins.
                if (Code.Path.Contains("-rust-"))
                {
                    r = 105 + api.World.Rand.Next(25);
                    g = 60 + api.World.Rand.Next(20);
                    b = 25 + api.World.Rand.Next(15);
                    a = 220 + api.World.Rand.Next(35);
                }
                // Example: fire gives r 235–254, g 80–139 and b 0–19. Every range in these
                // branches stays within 0–255; the highest tops are lightning r (230 + 25) and
                // frost b (225 + 30), both exactly 255.
                if (Code.Path.Contains("-fire-"))
                {
                    r = 235 + api.World.Rand.Next(20);
                    g = 80 + api.World.Rand.Next(60);
                    b = 0 + api.World.Rand.Next(20);
                    a = 220 + api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-water-"))
                {
                    r = 0 + api.World.Rand.Next(15);
                    g = 80 + api.World.Rand.Next(40);
                    b = 210 + api.World.Rand.Next(45);
                    a = 220 + api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-wind-"))
                {
                    r = 185 + api.World.Rand.Next(55);
                    g = 185 + api.World.Rand.Next(55);
                    b = 185 + api.World.Rand.Next(55);
                    a = 220 + api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-earth-"))
                {
                    r = 240 + api.World.Rand.Next(15);
                    g = 105 + api.World.Rand.Next(30);
                    b = 15 + api.World.Rand.Next(10);
                    a = 220 + api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-lightning-"))
                {
                    r = 230 + api.World.Rand.Next(26);
                    g = 185 + api.World.Rand.Next(45);
                    b = 0 + api.World.Rand.Next(20);
                    a = 220 + api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-frost-"))
                {
                    r = 20 + api.World.Rand.Next(20);
                    g = 190 + api.World.Rand.Next(45);
                    b = 225 + api.World.Rand.Next(31);
                    a = 220 + api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-nature-"))
                {
                    r = 20 + api.World.Rand.Next(20);
                    g = 170 + api.World.Rand.Next(60);
                    b = 20 + api.World.Rand.Next(20);
                    a = 220 + api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-arcane-"))
                {
                    r = 135 + api.World.Rand.Next(45);
                    g = 20 + api.World.Rand.Next(30);
                    b = 215 + api.World.Rand.Next(40);
                    a = 220 + api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-blood-"))
                {
                    r = 130 + api.World.Rand.Next(30);
                    g = 10 + api.World.Rand.Next(15);
                    b = 10 + api.World.Rand.Next(10);
                    a = 220 + api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-ghost-"))
                {
                    r = 185 + api.World.Rand.Next(40);
                    g = 165 + api.World.Rand.Next(35);
                    b = 225 + api.World.Rand.Next(30);
                    a = 220 + api.World.Rand.Next(35);
                }
                // The chosen channels go to the helper built in OnLoaded, together with the world
                // and the block position.
                ParticlesRM.SpawnParticleElementalBrazierIdle(manager, api.World, pos, r, g, b, a);
                base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
            }
            else
            {
                base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
            }
        }
        /// <summary>
        /// Maps an element name to its large upward crystal block, e.g. "fire" gives
        /// "dravolor:elementalcrystals-fire-large-up". If the path does not contain the element,
        /// the rust crystal is returned instead.
        /// </summary>
        protected Block GetCustomBlock(IWorldAccessor world, string path, string elementIn)
        {
            if (path.Contains(elementIn))
            {
                return world.GetBlock(new AssetLocation("dravolor:elementalcrystals-" + elementIn + "-large-up"));
            }
            else
            {
                return world.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
            }
        }
    }
}
