// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The chisel: held, it puts chiselled blocks in detailing mode.</summary>
    public class ItemChisel : Item
    {
    }
}
