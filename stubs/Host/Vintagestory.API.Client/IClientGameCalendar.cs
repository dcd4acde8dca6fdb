// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    /// <summary>The calendar as the client sees it.</summary>
    public interface IClientGameCalendar : IGameCalendar
    {
    }
}
