/*
 * Shift-right-clicking the top face of a listed game-domain rock block turns it into the matching
 * industrialstory stone anvil, plays the anvil sound and damages the hammer. If the player may not
 * build there, the face isn't the top, or no anvil block exists for that rock, the method returns
 * without doing anything else. All other uses go to the normal hammer behavior.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory;

/// <summary>
/// Stone hammer - right-click on rock to convert to stone anvil
/// </summary>
public class ItemStoneHammer : ItemHammer
{
    /// <summary>
    /// Each entry must match both the rock block's code suffix and the variant part of a stoneanvil
    /// block code.
    /// </summary>
    private static readonly HashSet<string> ValidAnvilRocks = new HashSet<string>
    {
        "granite", "andesite", "basalt", "peridotite", "obsidian",
        "kimberlite", "scoria", "tuff", "phyllite", "slate",
        "suevite", "whitemarble", "redmarble", "greenmarble",
        "dacite", "rhyolite", "diorite", "gabbro", "gneiss", "schist", "quartzite"
    };

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        // Requiring firstEvent means holding the button does not repeat the conversion.
        if (blockSel != null && byEntity.Controls.ShiftKey && firstEvent)
        {
            var world = byEntity.World;
            var block = world.BlockAccessor.GetBlock(blockSel.Position);

            if (block.Code?.Domain == "game" && block.Code.Path.StartsWith("rock-"))
            {
                // Substring(5) strips the "rock-" prefix, so "rock-granite" gives "granite", which
                // is then looked up in the set.
                var rockType = block.Code.Path.Substring(5);

                if (ValidAnvilRocks.Contains(rockType))
                {
                    var player = (byEntity as EntityPlayer)?.Player;

                    // Only players are checked against land claims. A non-player entity skips this
                    // check.
                    if (player != null)
                    {
                        if (!world.Claims.TryAccess(player, blockSel.Position, EnumBlockAccessFlags.BuildOrBreak))
                        {
                            return;
                        }
                    }

                    if (blockSel.Face != BlockFacing.UP)
                    {
                        return;
                    }

                    var newBlock = world.GetBlock(new AssetLocation($"industrialstory:stoneanvil-{rockType}"));
                    if (newBlock != null)
                    {
                        // The block swap, sound and durability loss happen only on the server. The
                        // client still sets PreventDefault, so the default hammer action does not
                        // run there either.
                        if (world.Side == EnumAppSide.Server)
                        {
                            world.BlockAccessor.SetBlock(newBlock.BlockId, blockSel.Position);
                            world.PlaySoundAt(new AssetLocation("game:sounds/block/anvil"), blockSel.Position, 0, player);
                            slot.Itemstack.Collectible.DamageItem(world, byEntity, slot);
                        }

                        handling = EnumHandHandling.PreventDefault;
                    }
                    // This return also covers a missing anvil block: handling is left as it was
                    // and the base hammer logic is not called.
                    return;
                }
            }
        }

        base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
    }
}
