// Stand-in for the host game's API.
using System;
using System.Collections.Generic;

namespace Vintagestory.API.Common
{
    /// <summary>Logger that keeps every line (tests read Lines) and echoes warnings and errors to the console.</summary>
    public class LoggerBase : ILogger
    {
        public static bool EchoToConsole = true;
        public string Prefix = "";
        public readonly List<string> Lines = new List<string>();

        public LoggerBase(string prefix = "") { Prefix = prefix; }

        public virtual void Log(EnumLogType logType, string format, params object[] args)
        {
            string msg = args == null || args.Length == 0 ? format : SafeFormat(format, args);
            string line = $"[{logType}] {Prefix}{msg}";
            lock (Lines) Lines.Add(line);
            if (EchoToConsole && (logType == EnumLogType.Error || logType == EnumLogType.Fatal)) Console.Error.WriteLine(line);
        }

        static string SafeFormat(string format, object[] args)
        {
            try { return string.Format(format, args); } catch (FormatException) { return format; }
        }

        public void Chat(string format, params object[] args) => Log(EnumLogType.Chat, format, args);
        public void Event(string format, params object[] args) => Log(EnumLogType.Event, format, args);
        public void StoryEvent(string format, params object[] args) => Log(EnumLogType.StoryEvent, format, args);
        public void Build(string format, params object[] args) => Log(EnumLogType.Build, format, args);
        public void VerboseDebug(string format, params object[] args) => Log(EnumLogType.VerboseDebug, format, args);
        public void Debug(string format, params object[] args) => Log(EnumLogType.Debug, format, args);
        public void Notification(string format, params object[] args) => Log(EnumLogType.Notification, format, args);
        public void Warning(string format, params object[] args) => Log(EnumLogType.Warning, format, args);
        public void Warning(Exception e) => Log(EnumLogType.Warning, e.ToString());
        public void Error(string format, params object[] args) => Log(EnumLogType.Error, format, args);
        public void Error(Exception e) => Log(EnumLogType.Error, e.ToString());
        public void Fatal(string format, params object[] args) => Log(EnumLogType.Fatal, format, args);
        public void Fatal(Exception e) => Log(EnumLogType.Fatal, e.ToString());
        public void Audit(string format, params object[] args) => Log(EnumLogType.Audit, format, args);
        public void Worldgen(string format, params object[] args) => Log(EnumLogType.Worldgen, format, args);
    }
}
