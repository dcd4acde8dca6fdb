// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public interface ICommandArgumentParser
    {
        string ArgumentName { get; }
        bool IsMandatoryArg { get; }
        int ArgCount { get; }
        /// <summary>Whether the (optional) argument was left out.</summary>
        bool IsMissing => false;
        string LastErrorMessage { get; }
        void PreProcess(TextCommandCallingArgs args);
        EnumParseResult TryProcess(TextCommandCallingArgs args, System.Action<AsyncParseResults> onReady = null);
        object GetValue();
        void SetValue(object data);
        string GetSyntax();
    }

    public enum EnumParseResult { Good, Bad, Deferred, DependsOnSubsequent }
    public class AsyncParseResults { public EnumParseResult Status; public object Data; }
}
