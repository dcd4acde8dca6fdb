// Stand-in for the host game's API.
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace Vintagestory.GameContent
{
    /// <summary>Farmland soil; its info tells of the greenhouse bonus when it lies in one.</summary>
    public class BlockEntitySoilNutrition : BlockEntity
    {
        public bool Greenhouse;

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            if (Greenhouse) dsc.AppendLine(Lang.Get("greenhousetempbonus"));
        }
    }
}
