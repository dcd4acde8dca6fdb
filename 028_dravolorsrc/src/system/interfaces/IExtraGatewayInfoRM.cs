/*
 * Holds the same duration and affected-player fields as a buff timer, but has no millisecond
 * expiry time.
 */
using Vintagestory.API.Common;

namespace dravolor.src.system.interfaces
{
    public interface IExtraGatewayInfoRM
    {
        //properties
        public string Id { get; }
        public float MaxDuration { get; set; }
        public float RemainingDuration { get; set; }
        public string EffectedPlayerID { get; set; }
    }
}
