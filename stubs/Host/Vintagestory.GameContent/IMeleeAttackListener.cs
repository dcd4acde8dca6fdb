// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>An entity that wants to hear of the melee hits it deals.</summary>
    public interface IMeleeAttackListener
    {
        void DidAttack(Entity targetEntity);
    }
}
