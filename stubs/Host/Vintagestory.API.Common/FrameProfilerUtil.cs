// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>The frame profiler: marks are accepted and not measured.</summary>
    public class FrameProfilerUtil
    {
        public bool Enabled;
        public void Mark(string code) { }
        public void Mark(string prefix, string code) { }
    }
}
