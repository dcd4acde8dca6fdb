/*
 * Registers a server chat command, /toolbelt with root alias tb, whose addbelt slots subcommand
 * lets a privileged player whitelist the belt item held in their main hand and set how many tool
 * slots it grants. Registration runs once, from the constructor. The handler checks the caller and
 * the parsed count, then hands the work to ToolbeltServer.TryUpsertBeltRuleFromHeldItem and turns
 * its out values or error text into the chat reply. A disposed flag, set by Dispose, makes the
 * handlers answer with an error instead of acting.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Toolbelt;

public sealed class ToolbeltCommandSystem : IDisposable
{
    private readonly ICoreServerAPI sapi;
    private readonly ToolbeltServer toolbeltServer;
    /// <summary>
    /// Upper bound for the slot count parser. The constructor raises anything below 1 to 1, so a
    /// value of 0 still permits counts 0 and 1.
    /// </summary>
    private readonly int maxSlots;

    /// <summary>
    /// Checked by RegisterCommands and by both handlers; nothing clears it once Dispose sets it.
    /// </summary>
    private bool disposed;

    private const string RequiredPrivilege = "controlserver";

    public ToolbeltCommandSystem(ICoreServerAPI sapi, ToolbeltServer toolbeltServer, int maxSlots)
    {
        this.sapi = sapi;
        this.toolbeltServer = toolbeltServer;
        this.maxSlots = Math.Max(1, maxSlots);

        RegisterCommands();
    }

    private void RegisterCommands()
    {
        if (disposed) return;

        // /toolbelt ...
        var cmd = sapi.ChatCommands
            .GetOrCreate("toolbelt")
            .RequiresPrivilege(RequiredPrivilege);

        // GetOrCreate can return an already existing toolbelt command, so tb is added only when
        // neither the root alias list nor the alias list has it yet, compared case-insensitively.
        if (!HasAlias(cmd.RootAliases, "tb") && !HasAlias(cmd.Aliases, "tb"))
        {
            cmd.WithRootAlias("tb");
        }

        // A bare /toolbelt with no subcommand lands here and gets the help text.
        cmd.HandleWith(OnRootHelp);

        var addBelt = cmd
            .BeginSubCommand("addbelt")
            .WithDescription("Whitelists or updates the held belt.")
            .WithAdditionalInformation(
                "Usage:\n" +
                "/toolbelt addbelt slots 4\n" +
                "Hold the belt item in your MAIN HAND and run the command.\n" +
                "Slots are capped to 4.\n" +
                "If the belt already exists in ToolbeltConfig.json, this updates its slot count.\n" +
                "If you're not holding a belt and run this command, the item code will be registered in the json but nothing will happen, since you can't equip a non belt into the belt slot."
            )
            .WithExamples(
                "/toolbelt addbelt slots 2",
                "/toolbelt addbelt slots 4",
                "/tb addbelt slots 3"
            )
            .RequiresPrivilege(RequiredPrivilege)
            .RequiresPlayer();

        // The count is parsed as an integer from 0 to maxSlots, so out-of-range values are
        // rejected before OnAddBelt runs. The handler sits on slots, and addbelt alone has none.
        addBelt.BeginSubCommand("slots")
            .WithDescription("Set how many tool slots the held belt grants (capped to 4). Updates existing ones too.")
            .WithArgs(sapi.ChatCommands.Parsers.IntRange("count", 0, maxSlots))
            .HandleWith(OnAddBelt)
        .EndSubCommand();

        addBelt.EndSubCommand();
    }

    /// <summary>
    /// A null list or alias gives false, and null entries compare as empty strings.
    /// </summary>
    private static bool HasAlias(List<string> list, string alias)
    {
        if (list == null || alias == null) return false;

        for (int i = 0; i < list.Count; i++)
        {
            var a = list[i] ?? "";
            if (string.Equals(a, alias, StringComparison.OrdinalIgnoreCase)) return true;
        }

        return false;
    }

    private TextCommandResult OnRootHelp(TextCommandCallingArgs args)
    {
        if (disposed) return TextCommandResult.Error("Toolbelt: command system is disposed.");
        return TextCommandResult.Success(
            "Toolbelt commands:\n" +
            "/toolbelt addbelt slots N  - Whitelist the held belt item and sets its slots count (capped to 4). Or Update slot count of existing ones.\n" +
            "Alias: /tb"
        );
    }

    private TextCommandResult OnAddBelt(TextCommandCallingArgs args)
    {
        if (disposed) return TextCommandResult.Error("Toolbelt: command system is disposed.");
        if (args == null) return TextCommandResult.Error("Toolbelt: missing command arguments.");

        var plr = args.Caller?.Player;
        if (plr == null) return TextCommandResult.Error("Toolbelt: this command must be run by a player.");

        var splr = plr as IServerPlayer;
        if (splr == null) return TextCommandResult.Error("Toolbelt: this command can only be run on the server by a player.");

        if (toolbeltServer == null) return TextCommandResult.Error("Toolbelt: server is not initialized.");

        // The integer parser's value arrives as the last parsed argument; anything else, including
        // null, gets the usage error.
        if (args.LastArg is not int slotCount)
        {
            return TextCommandResult.Error("Toolbelt: invalid slot count. Example: /toolbelt addbelt slots 4");
        }

        string beltCodeNoDomain;
        int storedSlots;
        string errMsg;

        // All belt-rule work happens in ToolbeltServer. On success it reports the item code
        // without domain and the slot count it stored, and the reply quotes both.
        if (!toolbeltServer.TryUpsertBeltRuleFromHeldItem(
                splr,
                slotCount,
                out beltCodeNoDomain,
                out storedSlots,
                out errMsg))
        {
            // Error text is trimmed and prefixed, so "  no item held " becomes "Toolbelt: no item
            // held". A null or blank message falls back to the generic failure text.
            var msg = (errMsg ?? "").Trim();
            if (msg.Length == 0) msg = "Toolbelt: failed to update the belt rule.";
            else msg = "Toolbelt: " + msg;

            return TextCommandResult.Error(msg);
        }

        return TextCommandResult.Success(
            $"Toolbelt: updated. {beltCodeNoDomain} now grants {storedSlots} slots. Saved and applied immediately."
        );
    }

    /// <summary>
    /// Dispose only flips the flag: the command stays registered with the chat system, and a second
    /// call does nothing.
    /// </summary>
    public void Dispose()
    {
        if (disposed) return;
        disposed = true;

        // After disposal, handlers early-return safely.
    }
}
