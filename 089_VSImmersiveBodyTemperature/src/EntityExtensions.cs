using System.Globalization;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace VS_ImmersiveBodyTemperature;

public static class EntityExtensions {

    /// <summary>The entity's "bodyTemp" watched tree (null until the body temperature behavior made it).</summary>
    public static ITreeAttribute GetTempTree(this Entity entity) => entity?.WatchedAttributes?.GetTreeAttribute("bodyTemp");

    public static EntityPlayer GetEntityPlayer(this Entity entity) => entity as EntityPlayer;

    /// <summary>The climate at the entity's position now (null without a block accessor).</summary>
    public static ClimateCondition GetClimateCondition(this Entity entity, IBlockAccessor blockAccessor)
        => blockAccessor?.GetClimateAt(entity.Pos.AsBlockPos, EnumGetClimateMode.NowValues);

    /// <summary>
    /// A temperature for display in °C with at most one decimal: an absolute temperature when
    /// isBodyTemp, else a difference between temperatures.
    /// </summary>
    public static string ToTemperatureString(this float value, bool isBodyTemp = false)
        => value.ToString("0.#", CultureInfo.InvariantCulture) + "°C";
}
