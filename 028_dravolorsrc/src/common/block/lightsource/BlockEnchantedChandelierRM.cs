/*
 * Runs a chandelier block whose last code part, "candle0" to "candle8", records how many candles
 * it holds, while a "candletype" variant records the candle kind. Each right click with a plain
 * candle or a ritual mage candle swaps the block for the variant with one more candle of that
 * kind, until eight are held. A candle is taken from the hand only in survival mode. The
 * placed-block help lists the candles that can still be added, and the map colour changes in
 * colour-blind mode.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace dravolor.src.common.block.lightsource;
public class BlockEnchantedChandelierRM : Block
{
    //Static referencable name of this class without instantiating
    public static string NAME { get; } = "BlockEnchantedChandelierRM";
    /// <summary>
    /// Reads the count from the last code part. Any other ending gives -1.
    /// </summary>
    public int CandleCount
    {
        get
        {
            return LastCodePart() switch
            {
                "candle0" => 0,
                "candle1" => 1,
                "candle2" => 2,
                "candle3" => 3,
                "candle4" => 4,
                "candle5" => 5,
                "candle6" => 6,
                "candle7" => 7,
                "candle8" => 8,
                _ => -1
            };
        }
    }
    public BlockEnchantedChandelierRM()
    {

    }
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
    }
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    // on right-click, add one candle unit
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        int candleCount = CandleCount;

        ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
        ItemStack? stack = slot?.Itemstack;

        if (stack != null && CandleCount != 8)
        {
            // A plain candle must match the path "candle" exactly, while the ritual candle only
            // needs "magecandle-ritual" somewhere in its path.
            if (stack.Collectible.Code.Path == "candle")
            {
                // Creative and spectator players add candles without losing one from the slot.
                if (byPlayer is { WorldData.CurrentGameMode: EnumGameMode.Survival })
                {
                    byPlayer.InventoryManager.ActiveHotbarSlot.TakeOut(1);
                }
                // The candle type is set to the kind just added, so adding a different kind
                // switches the type for the whole chandelier. Example: a "candle3" block becomes
                // "candle4".
                Block toBlock = world.GetBlock(CodeWithVariants(["candletype", "type"], ["candle", GetNextCandleCount()]))!;
                world.BlockAccessor.ExchangeBlock(toBlock.BlockId, blockSel.Position);
                world.BlockAccessor.MarkBlockDirty(blockSel.Position);
                return true;
            }
            else if (stack.Collectible.Code.Path.Contains("magecandle-ritual"))
            {
                if (byPlayer is { WorldData.CurrentGameMode: EnumGameMode.Survival })
                {
                    byPlayer.InventoryManager.ActiveHotbarSlot.TakeOut(1);
                }
                Block toBlock = world.GetBlock(CodeWithVariants(["candletype", "type"], ["magecandleritual", GetNextCandleCount()]))!;
                world.BlockAccessor.ExchangeBlock(toBlock.BlockId, blockSel.Position);
                world.BlockAccessor.MarkBlockDirty(blockSel.Position);
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// A full chandelier gets no help. The "none", plain and ritual types each list only the
    /// candles they accept, and any other code falls back to the plain-candle hint. Base help is
    /// appended in every case.
    /// </summary>
    public override WorldInteraction[]? GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        if (CandleCount == 8)
        {
            return null;
        }
        if (Code.Path.Contains("-none-"))
        {
            return new WorldInteraction[] { new()
                {
                    ActionLangCode = "game:blockhelp-chandelier-addcandle",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = new ItemStack[] {
                        new(world.GetItem(new AssetLocation("game:candle")), 1),
                        new(world.GetBlock(new AssetLocation("dravolor:magecandle-ritual-inert-up")), 1)
                    },
                }
            }.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }
        if (Code.Path.Contains("-candle-"))
        {
            return new WorldInteraction[] { new()
                {
                    ActionLangCode = "game:blockhelp-chandelier-addcandle",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = new ItemStack[] {
                        new(world.GetItem(new AssetLocation("game:candle")), 1)
                    },
                }
            }.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }
        if (Code.Path.Contains("-magecandleritual-"))
        {
            return new WorldInteraction[] { new()
                {
                    ActionLangCode = "game:blockhelp-chandelier-addcandle",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = new ItemStack[] {
                        new(world.GetBlock(new AssetLocation("dravolor:magecandle-ritual-inert-up")), 1)
                    },
                }
            }.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }
        return new WorldInteraction[] { new()
            {
                ActionLangCode = "game:blockhelp-chandelier-addcandle",
                MouseButton = EnumMouseButton.Right,
                Itemstacks = new ItemStack[] {
                    new(world.GetItem(new AssetLocation("game:candle")), 1)
                },
            }
        }.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }
    /// <summary>
    /// Fixed map colour, replaced by a second value when the mod config enables colour-blind mode.
    /// </summary>
    public override int GetColor(ICoreClientAPI capi, BlockPos pos)
    {
        int color = 0xE7A0FF;
        if (DravoLor.config.COLORBLIND_MODE)
        {
            color = 0x18D675;
        }
        return color;
    }
    /// <summary>
    /// Builds the next count part from CandleCount plus one. A -1 count gives "candle0". The only
    /// caller, OnBlockInteractStart, already requires a count other than 8.
    /// </summary>
    private string GetNextCandleCount()
    {
        if (CandleCount != 8)
        {
            return $"candle{CandleCount + 1}";
        }
        return "";
    }
}
