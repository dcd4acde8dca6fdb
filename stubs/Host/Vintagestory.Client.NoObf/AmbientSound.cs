// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

namespace Vintagestory.Client.NoObf
{
    /// <summary>An ambient sound found by the client's scan of the blocks around the player.</summary>
    public class AmbientSound
    {
        public ILoadedSound Sound;
        public float VolumeMul = 1;
        public string AssetLoc;
        public List<Cuboidi> BoundingBoxes = new List<Cuboidi>();

        public void FadeToNewVolumne(float newVolume) { VolumeMul = newVolume; }
    }

    /// <summary>The client's ambient sound system.</summary>
    public class SystemPlayerSounds
    {
        private ClientMain game;
        private Dictionary<AmbientSound, AmbientSound> ambientSounds = new Dictionary<AmbientSound, AmbientSound>();

        public SystemPlayerSounds(ClientMain game) { this.game = game; }

        public void OnAmbientSoundScan(float dt) { }
    }
}
