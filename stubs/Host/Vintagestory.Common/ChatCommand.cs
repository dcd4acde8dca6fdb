// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>A chat command (or sub command): walks sub commands by name, checks the privilege, parses its typed args and calls the handler.</summary>
    public class ChatCommand : IChatCommand
    {
        readonly ChatCommandApi commands;
        readonly ChatCommand parent;
        readonly List<ICommandArgumentParser> parsers = new List<ICommandArgumentParser>();
        readonly List<CommandPreconditionDelegate> preconditions = new List<CommandPreconditionDelegate>();
        OnCommandDelegate handler;
        string privilege;
        bool requiresPlayer;

        public ChatCommand(ChatCommandApi commands, string name, ChatCommand parent = null) { this.commands = commands; Name = name; this.parent = parent; }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public List<string> Aliases { get; } = new List<string>();
        public Dictionary<string, IChatCommand> AllSubcommands { get; } = new Dictionary<string, IChatCommand>();
        public bool Incomplete => handler == null && AllSubcommands.Count == 0;
        public string Privilege => privilege ?? parent?.Privilege;

        public IChatCommand WithName(string name) { if (parent == null) commands.Rename(this, Name, name); Name = name; return this; }
        public IChatCommand WithDescription(string description) { Description = description; return this; }
        /// <summary>
        /// The detail text and the examples are dropped in this stub, while the game keeps them for
        /// the command's help.
        /// </summary>
        public IChatCommand WithAdditionalInformation(string detail) => this;
        public IChatCommand WithExamples(params string[] examples) => this;
        public IChatCommand WithAlias(params string[] names)
        {
            foreach (var n in names)
            {
                Aliases.Add(n);
                if (parent != null) parent.AllSubcommands[n] = this; else commands.AddAlias(n, this);
            }
            return this;
        }
        public List<string> RootAliases { get; } = new List<string>();
        public IChatCommand WithRootAlias(string name) { commands.AddAlias(name, this); RootAliases.Add(name); return this; }
        public IChatCommand WithArgs(params ICommandArgumentParser[] args) { parsers.AddRange(args); return this; }
        public IChatCommand RequiresPrivilege(string privilege) { this.privilege = privilege; return this; }
        public IChatCommand RequiresPlayer() { requiresPlayer = true; return this; }
        /// <summary>
        /// This keeps nothing, and Run in this stub never turns down words left after the parsed
        /// arguments, so the call changes nothing here; the game's command rejects such extra words
        /// unless this is set.
        /// </summary>
        public IChatCommand IgnoreAdditionalArgs() => this;
        public IChatCommand HandleWith(OnCommandDelegate handler) { this.handler = handler; return this; }
        public IChatCommand WithPreCondition(CommandPreconditionDelegate p) { preconditions.Add(p); return this; }

        public IChatCommand BeginSubCommand(string name)
        {
            if (AllSubcommands.TryGetValue(name, out var existing)) return existing;
            var sub = new ChatCommand(commands, name, this);
            AllSubcommands[name] = sub;
            return sub;
        }

        public IChatCommand BeginSubCommands(params string[] names)
        {
            var sub = (ChatCommand)BeginSubCommand(names[0]);
            foreach (var alias in names.Skip(1)) { sub.Aliases.Add(alias); AllSubcommands[alias] = sub; }
            return sub;
        }

        public IChatCommand EndSubCommand() => parent ?? this;
        public IChatCommand EndSub() => EndSubCommand();

        public void Execute(TextCommandCallingArgs callargs, Action<TextCommandResult> onCommandComplete = null)
        {
            onCommandComplete?.Invoke(Run(callargs));
        }

        public TextCommandResult Run(TextCommandCallingArgs callargs)
        {
            callargs.Command = this;
            var priv = Privilege;
            if (priv != null && callargs.Caller?.Player != null && !callargs.Caller.Player.HasPrivilege(priv))
                return TextCommandResult.Error("Sorry, you don't have the privilege to use this command", "noprivilege");
            if (requiresPlayer && callargs.Caller?.Player == null) return TextCommandResult.Error("This command can only be run by a player", "requiresplayer");
            foreach (var p in preconditions)
            {
                var r = p(callargs);
                if (r.Status != EnumCommandStatus.Success) return r;
            }

            if (AllSubcommands.Count > 0 && parsers.Count == 0 || AllSubcommands.ContainsKey(callargs.RawArgs.PeekWord() ?? ""))
            {
                var word = callargs.RawArgs.PeekWord();
                if (word != null && AllSubcommands.TryGetValue(word, out var sub))
                {
                    callargs.RawArgs.PopWord();
                    callargs.SubCmdCode = word;
                    return ((ChatCommand)sub).Run(callargs);
                }
                if (handler == null) return TextCommandResult.Error("Choose a subcommand: " + string.Join(", ", AllSubcommands.Keys), "missingsubcommand");
            }

            callargs.Parsers.Clear();
            foreach (var p in parsers)
            {
                p.PreProcess(callargs);
                if (p.TryProcess(callargs) == EnumParseResult.Bad) return TextCommandResult.Error(p.LastErrorMessage ?? ("Bad argument " + p.ArgumentName), "invalidargs");
                callargs.Parsers.Add(p);
            }

            if (handler == null) return TextCommandResult.Error("No handler for this command", "nohandler");
            return handler(callargs);
        }

        public string Syntax => "/" + Name + " " + string.Join(" ", parsers.Select(p => p.GetSyntax()));
    }
}
