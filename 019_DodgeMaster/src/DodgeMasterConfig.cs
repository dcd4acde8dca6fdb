/*
 * Holds the dodge settings and their defaults, which the mod reads and writes as JSON and sends to
 * clients.
 */
namespace DodgeMaster;

public class DodgeMasterConfig
{
    public double DodgeCooldown { get; set; } = 1.5;     // sec
    public double DodgeSpeed { get; set; } = 100.5;  // % от walkspeed игрока
    public bool DodgeForwardWhenStationary { get; set; } = true;
    public bool DodgeInAir { get; set; } = true;
    public float VigorStaminaCost { get; set; } = 20f;
}
