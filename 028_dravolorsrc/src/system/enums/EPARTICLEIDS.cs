// Particle ids that items hand to ParticleSystemRM.SpawnParticleItemUseStep as its tier byte (0 draws the failure aura).
namespace dravolor.src.system.enums
{
    public enum EPARTICLEIDS : byte
    {
        itemuse_runecast_rustdust_rusty
    }
}
