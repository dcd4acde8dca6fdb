// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Common
{
    /// <summary>One seat of a mountable entity: who sits there and its settings.</summary>
    public class EntitySeat : IMountableSeat
    {
        public EntitySeat(IMountable mountable, string seatId, SeatConfig config)
        {
            MountSupplier = mountable;
            SeatId = seatId;
            Config = config ?? new SeatConfig { SeatId = seatId };
        }

        public string SeatId { get; set; }
        public SeatConfig Config { get; set; }
        public IMountable MountSupplier { get; }
        public Entity Passenger { get; set; }
        public Entity Entity => (MountSupplier as EntityBehavior)?.entity ?? MountSupplier as Entity;
        public EntityControls Controls => (Passenger as EntityAgent)?.Controls;
        public bool CanControl => Config?.Controllable == true;
    }
}
