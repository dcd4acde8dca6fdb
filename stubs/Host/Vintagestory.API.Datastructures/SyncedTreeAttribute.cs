// Stand-in for the host game's API.
using System;
using System.Collections.Generic;

namespace Vintagestory.API.Datastructures
{
    public class SyncedTreeAttribute : TreeAttribute
    {
        readonly List<(string path, Action handler)> listeners = new List<(string, Action)>();

        public List<TreeModifiedListener> OnModified = new List<TreeModifiedListener>();

        public void MarkPathDirty(string path)
        {
            foreach (var l in listeners) if (l.path == path) l.handler();
            foreach (var l in OnModified.ToArray()) if (l.path == null || l.path == path) l.listener?.Invoke();
        }
        /// <summary>
        /// Empty in this stub; in the game it marks the whole tree to be resent to clients.
        /// </summary>
        public void MarkAllDirty() { }
        public void RegisterModifiedListener(string path, Action listener) => listeners.Add((path, listener));
        public void UnregisterListener(Action listener) => listeners.RemoveAll(l => l.handler == listener);
    }
}
