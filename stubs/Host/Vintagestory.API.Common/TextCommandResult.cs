// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public class TextCommandResult
    {
        public EnumCommandStatus Status;
        public string StatusMessage;
        public string ErrorCode;
        public object Data;
        public object[] MessageParams;

        public static TextCommandResult Deferred => new TextCommandResult { Status = EnumCommandStatus.Deferred };
        public static TextCommandResult Success(string message = "", object data = null) => new TextCommandResult { Status = EnumCommandStatus.Success, StatusMessage = message, Data = data };
        public static TextCommandResult Error(string message, string errorCode = "") => new TextCommandResult { Status = EnumCommandStatus.Error, StatusMessage = message, ErrorCode = errorCode };
    }

    public enum EnumCommandStatus { NoSuchCommand, Success, Deferred, UnknownError, Unknown, Error }
}
