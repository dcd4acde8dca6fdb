// The asset domain that the rust orb, rust nova, root and shockwave spells build their sound and entity codes from.
namespace dravolor.src.system.spells
{
    public static class ModAPI
    {
        public const string Domain = DravoLor.MODID;
    }
}
