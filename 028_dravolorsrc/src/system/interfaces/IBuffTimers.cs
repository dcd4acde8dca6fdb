/*
 * Describes a buff timer: spell id, full and remaining duration, the affected player id, and an
 * absolute expiry time in milliseconds.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace dravolor.src.system.interfaces
{
    public interface IBuffTimers
    {
        //properties
        public string Id { get; } // Spellname
        public float MaxDuration { get; set; }
        public float RemainingDuration { get; set; }
        public string EffectedPlayerID { get; set; }
        public long ExpirationTimeMilliseconds { get; set; }
    }
}
