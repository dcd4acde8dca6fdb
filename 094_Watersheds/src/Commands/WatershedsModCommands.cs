/*
 * Registers the /watersheds chat command and its two subcommands, on the server only. It builds
 * the handler objects for the subcommands and binds each subcommand to one of their methods.
 */
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Watersheds.Commands
{
    public class WatershedsModCommands
    {
        private ICoreAPI api;
        private WatershedsMod mod;

        public WatershedsModCommands(ICoreAPI api, WatershedsMod mod)
        {
            this.api = api;
            this.mod = mod;
        }

        public void RegisterCommands()
        {
            // On the client, nothing is registered.
            if (api is not ICoreServerAPI) return;

            ConfigOverrideCommands configOverrideCommands = new ConfigOverrideCommands();
            // The utility handlers are given the mod instance; the config override handlers are
            // built without arguments.
            UtilityCommands utilityCommands = new UtilityCommands(mod);
            @CommandArgumentParsers parsers = api.ChatCommands.Parsers;
            // Root privilege is required on the parent command and again on each subcommand.
            // Testconfigchange receives everything after its name as one OptionalAll argument,
            // while clearstreammaps takes no arguments.
            IChatCommand watersheds = api.ChatCommands.Create("watersheds")
                .WithDescription("Watersheds mod commands.")
                .RequiresPrivilege(Privilege.root)
                .BeginSubCommand("testconfigchange") // /watersheds testconfigchange [Category][PropertyPath][Value]
                    .WithDescription("Change a config value until next restart so you can test it. Usage: testconfigchange [Category] [PropertyPath] [Value]")
                    .RequiresPrivilege(Privilege.root)
                    .WithArgs(parsers.OptionalAll("args"))
                    .HandleWith(configOverrideCommands.CmdTestConfigChange)
                .EndSubCommand()
                .BeginSubCommand("clearstreammaps") // /watersheds clearstreammaps
                    .WithDescription("Clear stream map caches to force regeneration of the stream maps.")
                    .RequiresPrivilege(Privilege.root)
                    .HandleWith(utilityCommands.CmdClearStreamMaps)
                .EndSubCommand();
        }
    }
}
