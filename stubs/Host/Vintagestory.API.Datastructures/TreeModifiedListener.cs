// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Datastructures
{
    public class TreeModifiedListener
    {
        public string path;
        public Action listener;
    }
}
