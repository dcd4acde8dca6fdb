// Stand-in for the host game's API.
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Gives an entity seats, read from the behaviour's "seats" attribute (each with seatId and controllable).</summary>
    public class EntityBehaviorSeatable : EntityBehavior, IMountable
    {
        public EntityBehaviorSeatable(Entity entity) : base(entity) { }

        public IMountableSeat[] Seats { get; set; } = new IMountableSeat[0];
        /// <summary>The passenger who steers.</summary>
        public Entity Controller { get; set; }

        public override string PropertyName() => "seatable";

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);
            var configs = attributes?["seats"].AsArray<SeatConfig>() ?? new SeatConfig[0];
            Seats = configs.Select((c, i) => CreateSeat(c.SeatId ?? ("seat" + i), c)).ToArray();
        }

        IMountableSeat CreateSeat(string seatId, SeatConfig config) =>
            (entity as ISeatInstSupplier)?.CreateSeat(this, seatId, config) ?? new EntitySeat(this, seatId, config);

        public bool AnyMounted() => Seats.Any(s => s.Passenger != null);
    }
}
