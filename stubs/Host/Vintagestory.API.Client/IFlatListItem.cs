// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Client
{
    /// <summary>A row of a flat list element: whether it shows, and how it draws itself.</summary>
    public interface IFlatListItem : IDisposable
    {
        bool Visible { get; }
        void RenderListEntryTo(ICoreClientAPI capi, float dt, double x, double y, double cellWidth, double cellHeight);
    }
}
