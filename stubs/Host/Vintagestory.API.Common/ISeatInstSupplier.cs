// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Creates the seat objects of a mountable entity.</summary>
    public interface ISeatInstSupplier
    {
        IMountableSeat CreateSeat(IMountable mountable, string seatId, SeatConfig config);
    }
}
