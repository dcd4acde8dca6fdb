// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common
{
    public delegate TextCommandResult OnCommandDelegate(TextCommandCallingArgs args);

    public interface IChatCommand
    {
        string Name { get; }
        string Description { get; }
        List<string> Aliases { get; }
        List<string> RootAliases { get; }
        Dictionary<string, IChatCommand> AllSubcommands { get; }
        IChatCommand WithName(string name);
        IChatCommand WithDescription(string description);
        IChatCommand WithAdditionalInformation(string detail);
        IChatCommand WithExamples(params string[] examples);
        IChatCommand WithAlias(params string[] name);
        IChatCommand WithRootAlias(string name);
        IChatCommand WithArgs(params ICommandArgumentParser[] args);
        IChatCommand RequiresPrivilege(string privilege);
        IChatCommand RequiresPlayer();
        IChatCommand IgnoreAdditionalArgs();
        IChatCommand HandleWith(OnCommandDelegate handler);
        IChatCommand BeginSubCommand(string name);
        IChatCommand BeginSubCommands(params string[] name);
        IChatCommand EndSubCommand();
        IChatCommand EndSub();
        IChatCommand WithPreCondition(CommandPreconditionDelegate p);
        void Execute(TextCommandCallingArgs callargs, System.Action<TextCommandResult> onCommandComplete = null);
        bool Incomplete { get; }
    }

    public delegate TextCommandResult CommandPreconditionDelegate(TextCommandCallingArgs args);
}
