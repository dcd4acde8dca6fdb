// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Vintagestory.API.Common
{
    /// <summary>The words of a command line, consumed from the front.</summary>
    public class CmdArgs
    {
        readonly List<string> args;

        public CmdArgs() { args = new List<string>(); }
        public CmdArgs(string joinedargs) { args = (joinedargs ?? "").Split(' ').Where(s => s.Length > 0).ToList(); }
        public CmdArgs(string[] args) { this.args = args.ToList(); }

        public int Length => args.Count;
        public string this[int index] { get => args[index]; set => args[index] = value; }
        public string PeekWord(string defaultValue = null) => args.Count > 0 ? args[0] : defaultValue;

        public string PopWord(string defaultValue = null)
        {
            if (args.Count == 0) return defaultValue;
            var w = args[0];
            args.RemoveAt(0);
            return w;
        }

        public string PopAll()
        {
            var s = string.Join(" ", args);
            args.Clear();
            return s;
        }

        public int? PopInt(int? defaultValue = null)
        {
            var w = PopWord();
            return w != null && int.TryParse(w, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        }

        public long? PopLong(long? defaultValue = null)
        {
            var w = PopWord();
            return w != null && long.TryParse(w, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        }

        public double? PopDouble(double? defaultValue = null)
        {
            var w = PopWord();
            return w != null && double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        }

        public float? PopFloat(float? defaultValue = null)
        {
            var w = PopWord();
            return w != null && float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        }

        public bool? PopBool(bool? defaultValue = null, string trueAlias = "on")
        {
            var w = PopWord()?.ToLowerInvariant();
            if (w == null) return defaultValue;
            return w == "1" || w == "true" || w == "yes" || w == trueAlias || w == "on";
        }

        public void PushSingle(string arg) => args.Insert(0, arg);
        public CmdArgs Clone() => new CmdArgs(args.ToArray());
        public override string ToString() => string.Join(" ", args);
    }
}
