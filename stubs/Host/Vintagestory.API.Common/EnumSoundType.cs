// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumSoundType { Sound, Music, Ambient, Weather, SoundGlitchunaffected, AmbientGlitchunaffected, MusicGlitchunaffected, Entity, Environment, AmbientInEffect }
}
