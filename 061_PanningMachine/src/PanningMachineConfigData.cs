/*
 * Holds the machine's tunable settings with defaults, which the mod system loads from or writes to
 * its config file.
 */
namespace PanningMachine {
    public class PanningMachineConfigData {
        public float PanningInterval { get; set; } = 5.0f;
        public int MaxPanningProcesses { get; set; } = 6;
        public float MechanicalResistance { get; set; } = 0.085f;
        public float SpeedMultiplier { get; set; } = 1.6f;
        public bool RequiresWater { get; set; } = true;
    }
}
