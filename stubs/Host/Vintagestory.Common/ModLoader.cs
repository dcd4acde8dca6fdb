// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>Knows the loaded parts of one side and their started systems.</summary>
    public class ModLoader : IModLoader
    {
        public readonly List<Mod> ModList = new List<Mod>();
        public readonly List<ModSystem> SystemList = new List<ModSystem>();

        public IEnumerable<Mod> Mods => ModList;
        public IEnumerable<ModSystem> Systems => SystemList;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Mod GetMod(string modID) => ModList.FirstOrDefault(m => m.Info?.ModID == modID);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsModEnabled(string modID) => GetMod(modID) != null;
        public bool IsModSystemEnabled(string fullName) => GetModSystem(fullName) != null;
        public ModSystem GetModSystem(string fullName) => SystemList.FirstOrDefault(s => s.GetType().FullName == fullName);

        public T GetModSystem<T>(bool withInheritance = true) where T : ModSystem
        {
            if (withInheritance) return SystemList.OfType<T>().FirstOrDefault();
            return (T)SystemList.FirstOrDefault(s => s.GetType() == typeof(T));
        }
    }
}
