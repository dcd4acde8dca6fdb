// Replaces the outside genetics library Genelib: the registry of gene interpreters, by name.
using System.Collections.Generic;

namespace Genelib
{
    public class GenomeType
    {
        private static readonly Dictionary<string, GeneInterpreter> interpreters = new Dictionary<string, GeneInterpreter>();

        /// <summary>Keeps the interpreter under its Name; a later one of the same name replaces it.</summary>
        public static void RegisterInterpreter(GeneInterpreter interpreter)
        {
            lock (interpreters) interpreters[interpreter.Name] = interpreter;
        }

        public static GeneInterpreter GetInterpreter(string name)
        {
            lock (interpreters) return name != null && interpreters.TryGetValue(name, out var i) ? i : null;
        }
    }
}
