// Stand-in for the host game's API.
using System;
using System.Collections;
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>The chat commands of one side: created by name, run from a typed line.</summary>
    public class ChatCommandApi : IChatCommandApi
    {
        readonly Dictionary<string, IChatCommand> commands = new Dictionary<string, IChatCommand>(StringComparer.OrdinalIgnoreCase);

        public ChatCommandApi(ICoreAPI api) { Parsers = new CommandArgumentParsers(api); }

        public CommandArgumentParsers Parsers { get; }
        public IEnumerable<string> Names => commands.Keys;

        public IChatCommand Create() => new ChatCommand(this, null);

        public IChatCommand Create(string name)
        {
            var cmd = new ChatCommand(this, name);
            commands[name] = cmd;
            return cmd;
        }

        public IChatCommand Get(string name) => name != null && commands.TryGetValue(name, out var c) ? c : null;
        public IChatCommand GetOrCreate(string name) => Get(name) ?? Create(name);

        internal void AddAlias(string name, IChatCommand cmd) => commands[name] = cmd;
        internal void Rename(IChatCommand cmd, string oldName, string newName)
        {
            if (oldName != null && commands.TryGetValue(oldName, out var c) && c == cmd) commands.Remove(oldName);
            commands[newName] = cmd;
        }

        /// <summary>Adds a command made elsewhere (the legacy RegisterCommand form).</summary>
        public void Add(string name, IChatCommand cmd) => commands[name] = cmd;

        public void Execute(string commandName, TextCommandCallingArgs args, Action<TextCommandResult> onCommandComplete = null)
        {
            var cmd = Get(commandName);
            var result = cmd == null ? new TextCommandResult { Status = EnumCommandStatus.NoSuchCommand, StatusMessage = "No such command: " + commandName } : ((ChatCommand)cmd).Run(args);
            onCommandComplete?.Invoke(result);
        }

        public void ExecuteUnparsed(string message, TextCommandCallingArgs args, Action<TextCommandResult> onCommandComplete = null)
        {
            message = message.TrimStart('/', '.');
            var raw = new CmdArgs(message);
            var name = raw.PopWord();
            args.RawArgs = raw;
            Execute(name, args, onCommandComplete);
        }

        /// <summary>Runs a typed line ("name args") for a caller and returns the result.</summary>
        public TextCommandResult Run(string line, Caller caller)
        {
            TextCommandResult result = null;
            ExecuteUnparsed(line, new TextCommandCallingArgs { Caller = caller }, r => result = r);
            return result;
        }

        public IEnumerator<KeyValuePair<string, IChatCommand>> GetEnumerator() => commands.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
