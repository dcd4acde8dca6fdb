/*
 * Item class for the trussell, which may carry a coinType attribute holding the id of a stored
 * coin design. On the client, using one without that attribute opens the coin designer if the mod
 * system allows the player to create coins, and shows a chat message otherwise. Its name and
 * tooltip look the design up through the mod system. The crafting hooks let the trussell-blank
 * recipe accept only trussells with a coin type id and durability above smoothingDamageAmount. The
 * output then gets that durability minus smoothingDamageAmount.
 */
using System.Linq;
using Coinage.Database.Entities;
using Coinage.Extensions;
using Coinage.Gui;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;

namespace Coinage.Items;

internal sealed class ItemTrussell : Item
{
    public const string Identifier = "trussell";

    /// <summary>
    /// Holds the last designer opened from this item; it is disposed before a new one is made, so
    /// opening again replaces it.
    /// </summary>
    GuiDialog? _dialog;

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        var player = (byEntity as EntityPlayer)?.Player;
        var coinTypeId = slot.Itemstack.Attributes.TryGetLong("coinType");

        // Only client-side use, by a player, of a trussell without coinType reaches this branch.
        // Handling is set to PreventDefault whether or not the designer opens.
        if (api.IsClientSide() && coinTypeId == null && player != null)
        {
            if (api.ModLoader.GetModSystem<CoinageModSystem>(true).CanPlayerCreateCoin(player))
            {
                _dialog?.Dispose();
                _dialog = new GuiCoinDesigner((api as ICoreClientAPI)!);
                _dialog.TryOpen();
            }
            else
            {
                (api as ICoreClientAPI)?.ShowChatMessage($"<font color='#f55142'>{Lang.Get("coinage:no-coin-permission")}</font>");
            }

            handling = EnumHandHandling.PreventDefault;
        }

        base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
    }

    public override string GetHeldItemName(ItemStack itemStack)
    {
        var coinTypeId = itemStack.Attributes.TryGetLong("coinType");

        if (coinTypeId == null)
        {
            return Lang.Get("coinage:trussell-blank");
        }

        // When the lookup gives no design, or one with an empty name, the coin-loading text is
        // shown instead of a name.
        var coinType = api.ModLoader.GetModSystem<CoinageModSystem>(true).GetCoinType(coinTypeId.Value);

        if (!string.IsNullOrEmpty(coinType?.Name))
        {
            return base.GetHeldItemName(itemStack) + $" ({coinType.Name})";
        }

        return Lang.Get("coinage:coin-loading");
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, System.Text.StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        var coinTypeId = inSlot.Itemstack.Attributes.TryGetLong("coinType");

        if (coinTypeId == null)
        {
            return;
        }

        var coinType = api.ModLoader.GetModSystem<CoinageModSystem>(true).GetCoinType(coinTypeId.Value);

        // The creator line appears only when the design is found with a CreatedBy value, while the
        // coin id line appears for every trussell that has a coinType.
        if (!string.IsNullOrEmpty(coinType?.CreatedBy))
        {
            dsc.AppendLine($"<font color=\"orange\">{Lang.Get("coinage:created-by")} {coinType.CreatedBy}</font>");
        }

        dsc.AppendLine($"{Lang.Get("coinage:Coin ID")}: {coinTypeId}");

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override bool MatchesForCrafting(ItemStack inputStack, GridRecipe gridRecipe, CraftingRecipeIngredient ingredient)
    {
        if (gridRecipe.Name.ToString() == "coinage:trussell-blank")
        {
            // A trussell without a design id, or with durability at or below smoothingDamageAmount
            // (100 by default), does not match this recipe.
            var coinTypeId = ItemCoin.GetCoinTypeId(inputStack);
            var durability = GetRemainingDurability(inputStack);
            var smoothingDamageAmount = Attributes["smoothingDamageAmount"].AsInt(100);

            if (coinTypeId == null || durability <= smoothingDamageAmount)
            {
                return false;
            }
        }

        return base.MatchesForCrafting(inputStack, gridRecipe, ingredient);
    }

    public override void OnCreatedByCrafting(ItemSlot[] allInputslots, ItemSlot outputSlot, GridRecipe byRecipe)
    {
        // Dummy output slots are skipped, so no durability is written to them.
        if (outputSlot is DummySlot)
        {
            return;
        }

        if (byRecipe.Name.ToString() == "coinage:trussell-blank")
        {
            // The input trussell is found by its collectible type, and its remaining durability
            // drives the output's durability attribute.
            var coinTypeSlot = allInputslots.FirstOrDefault(s => s.Itemstack?.Collectible is ItemTrussell);
            var durability = GetRemainingDurability(coinTypeSlot.Itemstack);
            var smoothingDamageAmount = Attributes["smoothingDamageAmount"].AsInt(100);

            // With 250 durability and the default of 100, the output gets a durability of 150. At
            // 100 or less, nothing is written.
            if (durability > smoothingDamageAmount)
            {
                outputSlot.Itemstack.Attributes.SetInt("durability", durability - smoothingDamageAmount);
            }
        }

        base.OnCreatedByCrafting(allInputslots, outputSlot, byRecipe);
    }
}
