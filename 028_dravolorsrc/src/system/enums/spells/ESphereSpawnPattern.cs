// How many particles a sphere preview spawns per step: one close burst while the cast runs, three spread out at the end
// (the counts the other touch and breed spells pass to TrySpawnParticlesEntitySelectionSphere).
namespace dravolor.src.system.enums.spells
{
    public enum ESphereSpawnPattern
    {
        allparticlesspawnclose = 1,
        allparticlesspawnequally = 3
    }
}
