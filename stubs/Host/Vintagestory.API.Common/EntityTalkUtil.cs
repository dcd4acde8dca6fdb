// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Plays an entity's talk sounds; the stand-in only counts the ticks.</summary>
    public class EntityTalkUtil
    {
        public float Elapsed;
        public virtual void OnGameTick(float dt) => Elapsed += dt;
    }
}
