// Replaces the outside leveling library XLib: the API its mod system hands out for reaching each player's skills.
using Vintagestory.API.Common;

namespace XLib.XLeveling
{
    public interface IXLevelingAPI
    {
        PlayerSkillSet GetPlayerSkillSet(IPlayer player);
    }
}
