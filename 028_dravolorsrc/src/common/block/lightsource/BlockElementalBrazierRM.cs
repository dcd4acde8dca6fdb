/*
 * Runs a brazier block whose code's second part records the crystal it holds, either "none" or an
 * element name, so filling and emptying swap the block for another variant instead of storing
 * state. A right click with a large elemental crystal block on an empty brazier takes one crystal
 * and switches to that element's variant. An empty-hand click on a filled brazier puts a large
 * crystal of the matching element in the hand and switches back to the "none" variant.
 * Spellcasting tools are ignored. On the client, every fourth particle tick spawns one idle
 * particle tinted by the element found in the block code. The block also supplies a held tooltip,
 * placed-block help and a map colour.
 */
using dravolor.src.common.block.crystal;
using dravolor.src.common.particle;
using dravolor.src.common.item.tool;
using dravolor.src.system.enums.spells;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.lightsource;

/// <summary>
/// Each filled or empty state is a separate block variant, so the code path is the only state this
/// class reads when deciding what a click or particle tick does.
/// </summary>
public class BlockElementalBrazierRM : Block
{
    public static string NAME { get; } = "BlockElementalBrazierRM";

    /// <summary>
    /// The cast in OnLoaded leaves this null on the server side.
    /// </summary>
    public ICoreClientAPI? capi;

    /// <summary>
    /// One particle helper per block object, prepared in OnLoaded and used by the client particle
    /// tick.
    /// </summary>
    private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

    public BlockElementalBrazierRM()
    {
    }
    /// <summary>
    /// The particle helper's entity particles are set up here, before any particle tick can reach
    /// SpawnParticleElementalBrazierIdle.
    /// </summary>
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        capi = api as ICoreClientAPI;
        ParticleSystem.InitEntityParticles();
    }
    /// <summary>
    /// The description line depends on the local player's magic-unlocked flag, so it is only added
    /// on the client. The server adds no description line before the base info.
    /// </summary>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string pathOne = inSlot.Itemstack.Collectible.FirstCodePart(0);
        string pathTwo = inSlot.Itemstack.Collectible.FirstCodePart(1);
        if (api.World.Side.IsClient())
        {
            ICoreClientAPI capiCheck = api as ICoreClientAPI;
            // The flag must both exist and be true; a player without the attribute gets the same
            // message as one with it set to false.
            if (capiCheck.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
            && capiCheck.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-elementalbrazier"));
            }
            else
            {
                //Client tried to activate but does not have rust
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
        }

        dsc.AppendLine(Lang.Get(""));

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    /// <summary>
    /// When right clicked with an empty hand and the brazier holds a crystal then the crystal is given back to the player and the brazier is emptied
    /// When right clicked with a large elemental crystal on an empty brazier then the crystal is consumed and the brazier takes its element
    /// </summary>
    /// <param name="world"></param>
    /// <param name="byPlayer"></param>
    /// <param name="blockSel"></param>
    /// <returns></returns>
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        // Without a position or a block code path there is nothing to read or replace, so the
        // click is left unhandled.
        if (
            blockSel == null
            || blockSel.Position == null
            || Code == null
            || Code.Path == null
        )
        {
            return false;
        }
        //Local variables for position and block code
        BlockPos pos = blockSel.Position;
        // Path such as a "none" or element variant; the substring checks below read the crystal
        // state from it.
        string blockCode = Code.Path;


        // All decisions below depend on the stack in the player's selected hotbar slot.
        ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;

        //Spellcasting tools do not interact with the brazier

        if (!slot.Empty
            && slot.Itemstack.Class == EnumItemClass.Item && slot.Itemstack.Item is ItemToolSpellcastingRM
            && (slot.Itemstack.Collectible.Code.Path.Contains("toolbasicwand-") ||
             slot.Itemstack.Collectible.Code.Path.Contains("toolprotowand-") ||
              slot.Itemstack.Collectible.Code.Path.Contains("toolspellcasting-") ||
              slot.Itemstack.Collectible.Code.Path.Contains("toolstaff-") ||
              slot.Itemstack.Collectible.Code.Path.Contains("toolspellscroll-")
            ))
        {
            // Returning false leaves the click unhandled by the brazier, so a held spellcasting
            // item in one of these code families never fills or empties it.
            return false;
        }

        //Give the crystal back to an empty hand


        if (slot.Empty)
        {
            // An empty hand on an empty brazier does nothing beyond the base call below.
            if (!blockCode.Contains("none"))
            {
                // These checks do not exclude each other. If the path holds more than one element
                // name, each matching block writes the slot again, and the last match wins.
                if (blockCode.Contains(EnumMagicElement.rust.ToString()))
                {
                    slot.Itemstack = new ItemStack(GetCustomBlock(world, blockCode, EnumMagicElement.rust.ToString()), 1);
                    slot.MarkDirty();
                }
                if (blockCode.Contains(EnumMagicElement.fire.ToString()))
                {
                    slot.Itemstack = new ItemStack(GetCustomBlock(world, blockCode, EnumMagicElement.fire.ToString()), 1);
                    slot.MarkDirty();
                }
                if (blockCode.Contains(EnumMagicElement.water.ToString()))
                {
                    slot.Itemstack = new ItemStack(GetCustomBlock(world, blockCode, EnumMagicElement.water.ToString()), 1);
                    slot.MarkDirty();
                }
                if (blockCode.Contains(EnumMagicElement.wind.ToString()))
                {
                    slot.Itemstack = new ItemStack(GetCustomBlock(world, blockCode, EnumMagicElement.wind.ToString()), 1);
                    slot.MarkDirty();
                }
                if (blockCode.Contains(EnumMagicElement.earth.ToString()))
                {
                    slot.Itemstack = new ItemStack(GetCustomBlock(world, blockCode, EnumMagicElement.earth.ToString()), 1);
                    slot.MarkDirty();
                }
                if (blockCode.Contains(EnumMagicElement.lightning.ToString()))
                {
                    slot.Itemstack = new ItemStack(GetCustomBlock(world, blockCode, EnumMagicElement.lightning.ToString()), 1);
                    slot.MarkDirty();
                }
                if (blockCode.Contains(EnumMagicElement.frost.ToString()))
                {
                    slot.Itemstack = new ItemStack(GetCustomBlock(world, blockCode, EnumMagicElement.frost.ToString()), 1);
                    slot.MarkDirty();
                }
                if (blockCode.Contains(EnumMagicElement.nature.ToString()))
                {
                    slot.Itemstack = new ItemStack(GetCustomBlock(world, blockCode, EnumMagicElement.nature.ToString()), 1);
                    slot.MarkDirty();
                }
                if (blockCode.Contains(EnumMagicElement.arcane.ToString()))
                {
                    slot.Itemstack = new ItemStack(GetCustomBlock(world, blockCode, EnumMagicElement.arcane.ToString()), 1);
                    slot.MarkDirty();
                }
                // Ghost and blood are matched by literal text rather than through
                // EnumMagicElement, in both this branch and the placing branch.
                if (blockCode.Contains("ghost"))
                {
                    slot.Itemstack = new ItemStack(GetCustomBlock(world, blockCode, "ghost"), 1);
                    slot.MarkDirty();
                }
                if (blockCode.Contains("blood"))
                {
                    slot.Itemstack = new ItemStack(GetCustomBlock(world, blockCode, "blood"), 1);
                    slot.MarkDirty();
                }

                //Reset the brazier to an empty block


                Block toBlock = world.GetBlock(new AssetLocation(CodeWithPart("none", 1)));
                // The crystal is already in the slot before the brazier becomes the "none"
                // variant, so the crystal goes only to the hand and is not dropped.
                world.BlockAccessor.SetBlock(toBlock.Id, pos);
                world.BlockAccessor.MarkBlockDirty(pos);
            }
            // Both outcomes of the empty-hand branch report the click as handled, including a
            // click on an already empty brazier.
            base.OnBlockInteractStart(world, byPlayer, blockSel);
            return true;
        }

        //Place a crystal into an empty brazier
        else
        {
            // Only an empty brazier accepts a crystal. A held stack on a filled brazier falls
            // through to the base call and still returns true.
            if (blockCode.Contains("none"))
            {
                if (slot.Itemstack.Class == EnumItemClass.Block)
                {
                    // The held stack must be a block of the elemental crystal class. Items and
                    // other blocks are ignored.
                    if (slot.Itemstack.Block is BlockElementalCrystalRM)
                    {
                        ItemStack itemInHand = slot.Itemstack;
                        CollectibleObject item = itemInHand.Collectible;
                        //Assign the next crystal in case we never have a matching element/crystal
                        // to avoid compiler error

                        string name = item.Code.Path;
                        // Only crystals whose code contains "-large-" fit; smaller sizes are not
                        // taken.
                        if (name.Contains("-large-"))
                        {
                            // Rust is the starting choice so toBlock is always assigned. Any later
                            // matching element replaces it, and the last match in the list wins.
                            // For example, a code path containing "-large-" and "fire" ends on the
                            // fire variant.
                            Block toBlock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.rust.ToString(), 1)));
                            if (name.Contains(EnumMagicElement.rust.ToString()))
                            {
                                toBlock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.rust.ToString(), 1)));
                            }
                            if (name.Contains(EnumMagicElement.fire.ToString()))
                            {
                                toBlock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.fire.ToString(), 1)));
                            }
                            if (name.Contains(EnumMagicElement.water.ToString()))
                            {
                                toBlock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.water.ToString(), 1)));
                            }
                            if (name.Contains(EnumMagicElement.wind.ToString()))
                            {
                                toBlock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.wind.ToString(), 1)));
                            }
                            if (name.Contains(EnumMagicElement.earth.ToString()))
                            {
                                toBlock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.earth.ToString(), 1)));
                            }
                            if (name.Contains(EnumMagicElement.lightning.ToString()))
                            {
                                toBlock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.lightning.ToString(), 1)));
                            }
                            if (name.Contains(EnumMagicElement.frost.ToString()))
                            {
                                toBlock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.frost.ToString(), 1)));
                            }
                            if (name.Contains(EnumMagicElement.nature.ToString()))
                            {
                                toBlock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.nature.ToString(), 1)));
                            }
                            if (name.Contains(EnumMagicElement.arcane.ToString()))
                            {
                                toBlock = world.GetBlock(new AssetLocation(CodeWithPart(EnumMagicElement.arcane.ToString(), 1)));
                            }
                            if (name.Contains("ghost"))
                            {
                                toBlock = world.GetBlock(new AssetLocation(CodeWithPart("ghost", 1)));
                            }
                            if (name.Contains("blood"))
                            {
                                toBlock = world.GetBlock(new AssetLocation(CodeWithPart("blood", 1)));
                            }

                            //Consume the blocks
                            slot.TakeOut(1);
                            // One crystal has just been removed from the stack in every game mode,
                            // and marking the slot dirty syncs the smaller stack to the player.
                            slot.MarkDirty();

                            //Set the brazier to the crystal's element

                            world.BlockAccessor.SetBlock(toBlock.Id, pos);
                            // The block swap is what stores the new element. From here on,
                            // particles, help and the empty-hand branch read it from the new code.
                            world.BlockAccessor.MarkBlockDirty(pos);
                        }
                    }
                }
            }

            base.OnBlockInteractStart(world, byPlayer, blockSel);
            // Any held stack that reached this branch counts as handled, even when nothing was
            // placed.
            return true;
        }

    }

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
    }
    public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
    }
    /// <summary>
    /// Fixed map colour. A second value is used when the mod config enables colour-blind mode.
    /// </summary>
    public override int GetColor(ICoreClientAPI capi, BlockPos pos)
    {
        int color = 0x0086FF;
        if (DravoLor.config.COLORBLIND_MODE)
        {
            color = 0x0060FF;
        }
        return color;
    }
    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        return RunWorldInteraction(world);
    }
    /// <summary>
    /// An empty brazier (code containing "-none-") shows one right-click hint that cycles through
    /// every large crystal. Any other variant shows only the remove hint. The stacks are built
    /// fresh from world.GetBlock on each call.
    /// </summary>
    protected WorldInteraction[] RunWorldInteraction(IWorldAccessor world)
    {
        if (Code.Path.Contains("-none-"))
        {
            // Each stack uses the "up" variant of the large crystal block in the dravolor
            // domain. The same variant is what the empty-hand branch gives back through
            // GetCustomBlock.
            ItemStack itemStackRust = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-rust-large-up", "game")));
            ItemStack itemStackFire = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-fire-large-up", "game")));
            ItemStack itemStackWater = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-water-large-up", "game")));
            ItemStack itemStackWind = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-wind-large-up", "game")));
            ItemStack itemStackEarth = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-earth-large-up", "game")));
            ItemStack itemStackLightning = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-lightning-large-up", "game")));
            ItemStack itemStackFrost = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-frost-large-up", "game")));
            ItemStack itemStackNature = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-nature-large-up", "game")));
            ItemStack itemStackArcane = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-arcane-large-up", "game")));
            ItemStack itemStackBlood = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-blood-large-up", "game")));
            ItemStack itemStackGhost = new ItemStack(world.GetBlock(AssetLocation.Create("dravolor:elementalcrystals-ghost-large-up", "game")));
            if (
            itemStackRust != null
            && itemStackFire != null
            && itemStackWater != null
            && itemStackWind != null
            && itemStackEarth != null
            && itemStackLightning != null
            && itemStackFrost != null
            && itemStackNature != null
            && itemStackArcane != null
            && itemStackBlood != null
            && itemStackGhost != null
            )
            {
                return
                [
                    new WorldInteraction()
                    {
                        ActionLangCode = "dravolor:blockhelp-elementalbrazier-additem",
                        Itemstacks =
                        [
                            itemStackRust,
                            itemStackFire,
                            itemStackWater,
                            itemStackWind,
                            itemStackEarth,
                            itemStackLightning,
                            itemStackFrost,
                            itemStackNature,
                            itemStackArcane,
                            itemStackBlood,
                            itemStackGhost
                        ],
                        MouseButton = EnumMouseButton.Right
                    }
                ];
            }
            return [];
        }
        else
        {
            // A filled brazier lists no item, because removal needs an empty hand.
            return
            [
                new WorldInteraction()
                {
                    ActionLangCode = "dravolor:blockhelp-elementalbrazier-removeitem",
                    MouseButton = EnumMouseButton.Right
                }
            ];
        }
    }
    /// <summary>
    /// Every placed brazier asks for client particle ticks, including the empty variant. Emptiness
    /// is checked later, in the tick itself. Wind has no effect on these particles.
    /// </summary>
    public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
    {
        // Always have awesome particles going off
        base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
        isWindAffected = false;
        return true;
    }
    /// <summary>
    /// About one tick in four, picked at random for each brazier, does any work and may spawn a
    /// particle; the others only pass through to the base method. Both paths call the base method.
    /// </summary>
    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
        if (api.World.Rand.Next(4) == 0)
        {
            // An empty brazier never spawns a particle.
            if (!Code.Path.Contains("-none-"))
            {
                // Default colour used when no element below matches. Rand.Next(n) adds 0 to n-1,
                // so red falls in 30 to 54 and alpha in 220 to 254.
                int RShade = 30 + api.World.Rand.Next(25);
                int GShade = 120 + api.World.Rand.Next(25);
                int BShade = 230 + api.World.Rand.Next(25);
                int Alpha = 220 + api.World.Rand.Next(35);

                // Elements are matched with surrounding dashes. The checks are independent, so
                // when more than one matches, the last matching block sets the colour.
                if (Code.Path.Contains("-rust-"))
                {
                    RShade = 105 + api.World.Rand.Next(25);
                    GShade = 60 + api.World.Rand.Next(20);
                    BShade = 25 + api.World.Rand.Next(15);
                    Alpha = 220 + api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-fire-"))
                {
                    // Fire example: red 235 to 254, green 80 to 139, blue 0 to 19, giving a hot
                    // orange that varies from particle to particle.
                    RShade = 235 + api.World.Rand.Next(20);
                    GShade = 80 + api.World.Rand.Next(60);
                    BShade = api.World.Rand.Next(20);
                    Alpha = 220 + api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-water-"))
                {
                    RShade = api.World.Rand.Next(15);
                    GShade = 80 + api.World.Rand.Next(40);
                    BShade = 210 + api.World.Rand.Next(45);
                    Alpha = 220 + api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-wind-"))
                {
                    RShade = 185+api.World.Rand.Next(55);
                    GShade = 185+api.World.Rand.Next(55);
                    BShade = 185+api.World.Rand.Next(55);
                    Alpha = 220+api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-earth-"))
                {
                    RShade = 240+api.World.Rand.Next(15);
                    GShade = 105+api.World.Rand.Next(30);
                    BShade = 15+api.World.Rand.Next(10);
                    Alpha = 220+api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-lightning-"))
                {
                    RShade = 230+api.World.Rand.Next(26);
                    GShade = 185+api.World.Rand.Next(45);
                    BShade = api.World.Rand.Next(20);
                    Alpha = 220+api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-frost-"))
                {
                    RShade = 20+api.World.Rand.Next(20);
                    GShade = 190+api.World.Rand.Next(45);
                    BShade = 225+api.World.Rand.Next(31);
                    Alpha = 220+api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-nature-"))
                {
                    RShade = 20+api.World.Rand.Next(20);
                    GShade = 170+api.World.Rand.Next(60);
                    BShade = 20+api.World.Rand.Next(20);
                    Alpha = 220+api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-arcane-"))
                {
                    RShade = 135+api.World.Rand.Next(45);
                    GShade = 20+api.World.Rand.Next(30);
                    BShade = 215+api.World.Rand.Next(40);
                    Alpha = 220+api.World.Rand.Next(35);

                }
                if (Code.Path.Contains("-blood-"))
                {
                    RShade = 130+api.World.Rand.Next(30);
                    GShade = 10+api.World.Rand.Next(15);
                    BShade = 10+api.World.Rand.Next(10);
                    Alpha = 220+api.World.Rand.Next(35);
                }
                if (Code.Path.Contains("-ghost-"))
                {
                    RShade = 185+api.World.Rand.Next(40);
                    GShade = 165+api.World.Rand.Next(35);
                    BShade = 225+api.World.Rand.Next(30);
                    Alpha = 220+api.World.Rand.Next(35);
                }

                // Exactly one idle particle is spawned per qualifying tick, with the randomly
                // picked colour and alpha.
                ParticleSystem.SpawnParticleElementalBrazierIdle(manager, api.World, pos, RShade, GShade, BShade, Alpha);
            }

            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
        else
        {
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);

        }

    }
    /// <summary>
    /// Maps an element name to the large "up" crystal block in the dravolor domain. If the
    /// name is not in the path, it returns the rust crystal instead.
    /// </summary>
    protected Block GetCustomBlock(IWorldAccessor world, string path, string elementIn)
    {
        if (path.Contains(elementIn))
        {
            // The element text goes straight into the asset code, so it must match the crystal
            // block's own element part; "ghost" and "blood" are passed as literals for that
            // reason.
            return world.GetBlock(new AssetLocation("dravolor:elementalcrystals-" + elementIn + "-large-up"));
        }
        return world.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
    }
}
