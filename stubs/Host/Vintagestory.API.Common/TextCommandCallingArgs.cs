// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common
{
    public class TextCommandCallingArgs
    {
        public string LanguageCode = "en";
        public IChatCommand Command;
        public string SubCmdCode;
        public Caller Caller;
        public CmdArgs RawArgs;
        public List<ICommandArgumentParser> Parsers = new List<ICommandArgumentParser>();

        public int ArgCount => Parsers.Count;
        public object this[int index] => Parsers[index].GetValue();
        public object LastArg => Parsers.Count > 0 ? Parsers[Parsers.Count - 1].GetValue() : null;
    }

    public class Caller
    {
        public EnumCallerType Type;
        public IPlayer Player;
        public Vintagestory.API.Common.Entities.Entity Entity;
        public Vintagestory.API.MathTools.Vec3d Pos;
        public int FromChatGroupId;
        public string CallerRole;
        public string[] CallerPrivileges;

        public string GetName() => Player?.PlayerName ?? Type.ToString();
        public bool HasPrivilege(string privilege) => Player == null || Player.HasPrivilege(privilege);
    }

    public enum EnumCallerType { Player, Entity, Block, Console }
}
