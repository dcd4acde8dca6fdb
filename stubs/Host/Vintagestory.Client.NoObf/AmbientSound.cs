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

        /// <summary>Fades the playing sound to VolumeMul; sounds are not played by the stand-in.</summary>
        public void FadeToNewVolumne() { }
    }

    /// <summary>The client's ambient sound system.</summary>
    public class SystemPlayerSounds
    {
        private ClientMain game;
        private Dictionary<AmbientSound, AmbientSound> ambientSounds = new Dictionary<AmbientSound, AmbientSound>();

        public SystemPlayerSounds(ClientMain game) { this.game = game; }

        /// <summary>Takes the ambient sounds a scan of the blocks around the player found.</summary>
        public void OnAmbientSoundScan(List<AmbientSound> newAmbientSounds)
        {
            ambientSounds.Clear();
            foreach (var sound in newAmbientSounds) ambientSounds[sound] = sound;
        }
    }
}
