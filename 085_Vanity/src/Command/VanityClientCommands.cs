/*
 * Registers the client-side "vanity" chat command, which takes an action word and an equipment
 * slot. The handler first asks the client system whether the slot may be changed, then sets the
 * slot's visibility and replies with a localized message.
 */
using Vanity.Data;
using Vanity.System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vanity.Command;

internal sealed class VanityClientCommands
{
    private readonly VanitySystemClient client;

    public VanityClientCommands(ICoreClientAPI api, VanitySystemClient client)
    {
        this.client = client;

        var parsers = api.ChatCommands.Parsers;

        api.ChatCommands
            .Create("vanity")
            .WithArgs(
                parsers.WordRange("action", "show", "hide", "toggle"),
                new EnumArgParser<EquipmentSlot>("slot", isMandatoryArg: true))
            .HandleWith(OnCmdVanity);
    }

    private TextCommandResult OnCmdVanity(TextCommandCallingArgs args)
    {
        var action = (string)args[0];
        var slot = (EquipmentSlot)args[1];

        if (!client.CanSetSlotVisibility(slot))
        {
            return TextCommandResult.Error(VanitySystem.GetLang("command-denied", slot));
        }

        // "show" gives true and "hide" gives false, while "toggle" inverts the slot's current
        // visibility.
        var visible = action == "show" || (action == "toggle" && !client.IsSlotVisible(slot));

        client.SetSlotVisible(slot, visible);

        return TextCommandResult.Success(VanitySystem.GetLang($"command-{(visible ? "visible" : "hidden")}", slot));
    }
}
