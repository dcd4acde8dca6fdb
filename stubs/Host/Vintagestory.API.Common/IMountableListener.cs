// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Told when an entity mounts or dismounts one of its seats.</summary>
    public interface IMountableListener
    {
        void DidMount(EntityAgent entityAgent);
        void DidUnmount(EntityAgent entityAgent);
    }
}
