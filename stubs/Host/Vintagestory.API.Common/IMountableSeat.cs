// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public interface IMountableSeat
    {
        /// <summary>The entity the seat belongs to.</summary>
        Vintagestory.API.Common.Entities.Entity Entity { get; }
        /// <summary>The controls a mounted passenger drives; by default those of the seat's own entity.</summary>
        EntityControls Controls => (Entity as EntityAgent)?.Controls;
        /// <summary>Who sits here, or null.</summary>
        Vintagestory.API.Common.Entities.Entity Passenger => null;
        /// <summary>What the seat belongs to (e.g. an entity's seatable behaviour).</summary>
        IMountable MountSupplier => null;
        /// <summary>Where a passenger sits.</summary>
        Vintagestory.API.Common.Entities.EntityPos SeatPosition => Entity?.SidedPos;
    }
}
