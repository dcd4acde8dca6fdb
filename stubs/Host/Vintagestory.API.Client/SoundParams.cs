// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    public class SoundParams
    {
        public SoundParams() { }
        public SoundParams(AssetLocation location) { Location = location; }

        public AssetLocation Location;
        /// <summary>Distance within which the sound plays at full volume.</summary>
        public float ReferenceDistance = 3;
        public Vec3f Position;
        public bool ShouldLoop;
        public bool RelativePosition;
        public bool DisposeOnFinish = true;
        public float Volume = 1;
        public float Range = 32;
        public float Pitch = 1;
        public EnumSoundType SoundType = EnumSoundType.Sound;
    }
}
