// Stand-in for the host game's API.
using System;
using System.Collections.Generic;

namespace Vintagestory.API.Util
{
    public static class EnumerableExtensions
    {
        /// <summary>Calls the action for each element.</summary>
        public static void Foreach<T>(this IEnumerable<T> array, Action<T> onElement)
        {
            foreach (var e in array) onElement(e);
        }
    }
}
