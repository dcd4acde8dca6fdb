namespace ObteLix.Core
{
    // Implemented by any block that emits residual heat into the heat-source group pool.
    public interface IThermalEmitter
    {
        // Returns current thermal output in degrees (0 = silent/cold).
        int GetThermalOutput();
    }
}
