// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common
{
    public interface IChatCommandApi : IEnumerable<KeyValuePair<string, IChatCommand>>
    {
        IChatCommand Create();
        IChatCommand Create(string name);
        IChatCommand Get(string name);
        IChatCommand GetOrCreate(string name);
        CommandArgumentParsers Parsers { get; }
        void Execute(string commandName, TextCommandCallingArgs args, System.Action<TextCommandResult> onCommandComplete = null);
        void ExecuteUnparsed(string message, TextCommandCallingArgs args, System.Action<TextCommandResult> onCommandComplete = null);
    }
}
