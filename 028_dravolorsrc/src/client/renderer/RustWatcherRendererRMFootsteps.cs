using Vintagestory.API.MathTools;

namespace dravolor.src.client.renderer;

public partial class RustWatcherRendererRM
{
    /// <summary>
    /// Plays one of the game's four stone footstep sounds with a random pitch at soundPos, lifted
    /// into the given dimension, heard within 16 blocks at the given volume.
    /// </summary>
    private void PlayWatcherFootstep(Vec3d soundPos, float volume, int dimension)
    {
        if (soundPos == null)
        {
            return;
        }
        Vec3d pos = new Vec3d(soundPos.X, soundPos.Y + dimension * BlockPos.DimensionBoundary, soundPos.Z);
        PlayWatcherSound("game:sounds/walk/stone" + (1 + capi.World.Rand.Next(4)), pos, true, 16, volume);
    }
}
