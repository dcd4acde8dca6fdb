// Stand-in for the host game's API.
namespace Vintagestory.API.Common.Entities
{
    public enum EnumDespawnReason { Death, Combusted, OutOfRange, PickedUp, Unload, Disconnect, Expire, Removed, Unloaded = Unload }

    public class EntityDespawnData
    {
        public EnumDespawnReason Reason;
        public DamageSource DamageSourceForDeath;
    }
}
