/*
 * Has the same members as the buff timer contract: a read-only id, maximum and remaining duration,
 * and an affected player id.
 */
using Vintagestory.API.MathTools;

namespace dravolor.src.system.interfaces
{
    public interface IExtraGatewayInfoRM
    {
        public string Id { get; }
        public float MaxDuration { get; set; }
        public float RemainingDuration { get; set; }
        public string EffectedPlayerID { get; set; }
    }
}
