// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Common
{
    public interface ILogger
    {
        void Log(EnumLogType logType, string format, params object[] args);
        void Chat(string format, params object[] args);
        void Event(string format, params object[] args);
        void StoryEvent(string format, params object[] args);
        void Build(string format, params object[] args);
        void VerboseDebug(string format, params object[] args);
        void Debug(string format, params object[] args);
        void Notification(string format, params object[] args);
        void Warning(string format, params object[] args);
        void Warning(Exception e);
        void Error(string format, params object[] args);
        void Error(Exception e);
        void Fatal(string format, params object[] args);
        void Fatal(Exception e);
        void Audit(string format, params object[] args);
        void Worldgen(string format, params object[] args);
    }
}
