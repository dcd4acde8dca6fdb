// Stand-in for the host game's API.
namespace Vintagestory.API.Common.Entities
{
    public enum EnumDespawnReason { Death, Combusted, OutOfRange, PickedUp, Unload, Disconnect, Expire, Removed }

    public class EntityDespawnData
    {
        public EnumDespawnReason Reason;
        public DamageSource DamageSourceForDeath;
    }
}
