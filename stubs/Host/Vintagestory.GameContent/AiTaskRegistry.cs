// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The AI task classes by the code that entity JSON names them with.</summary>
    public static class AiTaskRegistry
    {
        public static Dictionary<string, Type> TaskTypes = new Dictionary<string, Type>();

        public static void Register(string code, Type type) => TaskTypes[code] = type;
        public static void Register<T>(string code) where T : AiTaskBase => Register(code, typeof(T));
    }
}
