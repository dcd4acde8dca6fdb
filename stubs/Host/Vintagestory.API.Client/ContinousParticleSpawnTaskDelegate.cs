// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>A particle spawner run on the particle thread; it stays registered while it returns true.</summary>
    public delegate bool ContinousParticleSpawnTaskDelegate(float dt, IAsyncParticleManager manager);
}
