// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
namespace Vintagestory.GameContent
{
    /// <summary>A block the wrench turns: dir is +1 or -1.</summary>
    public interface IWrenchOrientable
    {
        void Rotate(EntityAgent byEntity, BlockSelection blockSel, int dir);
    }
}
