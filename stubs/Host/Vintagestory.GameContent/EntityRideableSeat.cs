// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A seat of a rideable entity: who may mount, where the passenger sits, and what happens on (dis)mount.</summary>
    public class EntityRideableSeat : EntitySeat
    {
        protected Matrixf modelmat = new Matrixf();
        protected EntityPos seatPos = new EntityPos();
        protected IMountable mountedEntity;
        protected SeatConfig config;
        public string RideableClassName;
        /// <summary>The controls the passenger drives the seat with (its own, or idle ones when empty).</summary>
        public EntityControls controls => (Passenger as EntityAgent)?.Controls ?? idleControls;
        readonly EntityControls idleControls = new EntityControls();

        public EntityRideableSeat(IMountable mountablesupplier, string seatId, SeatConfig config) : base(mountablesupplier, seatId, config)
        {
            mountedEntity = mountablesupplier;
            this.config = Config;
        }

        public virtual EnumMountAngleMode AngleMode => EnumMountAngleMode.PushYaw;
        public virtual AnimationMetaData SuggestedAnimation => null;
        /// <summary>Where the passenger sits: at the mounted entity.</summary>
        public virtual EntityPos SeatPosition => seatPos.SetFrom(mountedEntity.Position);

        public virtual bool CanMount(EntityAgent entityAgent) => Passenger == null;
        public virtual bool CanUnmount(EntityAgent entityAgent) => true;
        public virtual void DidMount(EntityAgent entityAgent) => Passenger = entityAgent;

        public virtual void DidUnmount(EntityAgent entityAgent)
        {
            tryTeleportToFreeLocation();
            Passenger = null;
        }

        /// <summary>Moves the leaving passenger to a free spot (the stand-in leaves it where it is).</summary>
        protected virtual void tryTeleportToFreeLocation() { }
    }
}
