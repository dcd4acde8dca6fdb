/*
 * Lists the projectile shader elements with explicit values 0 to 8, Rust first and Arcane last, so
 * reordering the lines does not change any number.
 */
namespace dravolor.src.system.enums
{
    public enum EProjectileShaderType
    {
        Rust = 0,
        Fire = 1,
        Water = 2,
        Wind = 3,
        Earth = 4,
        Lightning = 5,
        Frost = 6,
        Nature = 7,
        Arcane = 8,
    } // Close enum EProjectileShaderType
} // Close namespace dravolor.src.system.enums
