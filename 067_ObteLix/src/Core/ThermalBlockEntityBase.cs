/*
 * Base block entity that owns a ThermalState, reports its current temperature as its thermal
 * output, and saves and loads that temperature with the entity's tree attributes. Subclasses
 * supply CalculateTargetTemperature, and each call to UpdateThermalState moves the stored
 * temperature toward that target by the elapsed time.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace ObteLix.Core;

public abstract class ThermalBlockEntityBase : BlockEntity, IThermalEmitter
{
    protected ThermalState thermalState;

    protected ThermalBlockEntityBase()
    {
        thermalState = new ThermalState();
    }

    public virtual int GetThermalOutput()
    {
        return thermalState.CurrentTemperature;
    }

    protected abstract int CalculateTargetTemperature();

    protected virtual void UpdateThermalState(float deltaTime)
    {
        int targetTemp = CalculateTargetTemperature();
        thermalState.UpdateTemperature(targetTemp, deltaTime);
    }

    protected virtual int GetEnvironmentTemperature()
    {
        var climate = Api.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues);
        // When no climate data is returned, this falls back to the 20-degree ambient constant;
        // otherwise the float climate temperature is truncated toward zero.
        return climate != null ? (int)climate.Temperature : ThermalState.AMBIENT_TEMPERATURE;
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        thermalState.WriteToTree(tree);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
    {
        base.FromTreeAttributes(tree, worldAccessForResolve);
        thermalState.ReadFromTree(tree);
    }
}
