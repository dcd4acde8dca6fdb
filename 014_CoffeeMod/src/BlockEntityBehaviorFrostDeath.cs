/*
 * Kills a plant block when it gets too cold. On the server, a periodic tick reads the current
 * temperature at the block and adds a bonus when the block stands in an enclosed greenhouse. Once
 * the result falls below the minimum, the block is replaced with a configured dead block. The
 * greenhouse test reads the farming system's room registry through reflection. The dead block code
 * is a template whose cover and variant placeholders are filled from the current block code and
 * the position.
 */
using System;
using System.Reflection;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace CoffeeMod
{
    public class BlockEntityBehaviorFrostDeath : BlockEntityBehavior
    {
        private const float GreenhouseTemperatureBonus = 5f;

        private double minimumTemperature;
        private string deadBlockCode = "";
        private int variants = 1;
        private ModSystemFarming farmingSystem;

        public BlockEntityBehaviorFrostDeath(BlockEntity blockentity) : base(blockentity)
        {
        }

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);

            // With the defaults of -999 degrees and an empty dead code, an unconfigured block
            // effectively never freezes. With no dead code, no tick is registered at all.
            minimumTemperature = properties["minimumTemperature"].AsDouble(-999);
            deadBlockCode = properties["deadBlockCode"].AsString("");
            variants = Math.Max(1, properties["variants"].AsInt(1));

            // Checks run at most every 5 seconds, and every 30 seconds by default.
            int intervalMs = Math.Max(5000, properties["checkIntervalMs"].AsInt(30000));

            if (api.Side == EnumAppSide.Server && !string.IsNullOrEmpty(deadBlockCode))
            {
                farmingSystem = api.ModLoader.GetModSystem<ModSystemFarming>();
                Blockentity.RegisterGameTickListener(CheckFrostDeath, intervalMs);
            }
        }

        private void CheckFrostDeath(float dt)
        {
            ICoreAPI api = Blockentity.Api;
            if (api?.World == null || Blockentity.Pos == null)
            {
                return;
            }

            ClimateCondition conds = api.World.BlockAccessor.GetClimateAt(
                Blockentity.Pos,
                EnumGetClimateMode.ForSuppliedDate_TemperatureOnly,
                api.World.Calendar.TotalDays
            );

            if (conds == null)
            {
                return;
            }

            float adjustedTemperature = conds.Temperature + GetGreenhouseTemperatureBonus(api);
            if (adjustedTemperature >= minimumTemperature)
            {
                return;
            }

            // Carries the snow-covered state of the living block over to the dead one; any other
            // last variant maps to free.
            string cover = Blockentity.Block?.Code?.EndVariant() == "snow" ? "snow" : "free";
            // Picks a stable variant from 1 to variants based on the position, so the same spot
            // always gets the same dead look. For example, with variants 3 at (1, 0, 0), 734287 %
            // 3 = 1, giving variant 2.
            int variant = Math.Abs((Blockentity.Pos.X * 734287) + (Blockentity.Pos.Y * 912271) + (Blockentity.Pos.Z * 438289)) % variants + 1;
            string deadCode = deadBlockCode.Replace("{cover}", cover, StringComparison.Ordinal).Replace("{variant}", variant.ToString(), StringComparison.Ordinal);
            Block deadBlock = api.World.GetBlock(new AssetLocation(deadCode));
            // An unknown dead code leaves the living block in place.
            if (deadBlock == null)
            {
                return;
            }

            api.World.BlockAccessor.SetBlock(deadBlock.BlockId, Blockentity.Pos);
        }

        private float GetGreenhouseTemperatureBonus(ICoreAPI api)
        {
            if (farmingSystem == null || api?.World?.BlockAccessor == null || Blockentity.Pos == null)
            {
                return 0f;
            }

            IBlockAccessor blockAccessor = api.World.BlockAccessor;
            // A block at or above the rain map height is open to the sky, so it cannot be inside a
            // greenhouse.
            if (blockAccessor.GetRainMapHeightAt(Blockentity.Pos.X, Blockentity.Pos.Z) <= Blockentity.Pos.Y)
            {
                return 0f;
            }

            object roomRegistry = typeof(ModSystemFarming).GetField("Roomreg")?.GetValue(farmingSystem);
            object room = roomRegistry?.GetType().GetMethod("GetRoomForPosition")?.Invoke(roomRegistry, new object[] { Blockentity.Pos });
            if (room == null)
            {
                return 0f;
            }

            int skylightCount = GetIntMember(room, "SkylightCount");
            int nonSkylightCount = GetIntMember(room, "NonSkylightCount");
            int exitCount = GetIntMember(room, "ExitCount");

            // Counts as a greenhouse only when the skylight count exceeds the non-skylight count
            // and the room has no exits.
            return skylightCount > nonSkylightCount && exitCount == 0 ? GreenhouseTemperatureBonus : 0f;
        }

        private static int GetIntMember(object instance, string name)
        {
            Type type = instance.GetType();
            // Tries a property first, then a field; a missing member or a non-int value reads as
            // 0.
            object value = type.GetProperty(name)?.GetValue(instance) ?? type.GetField(name)?.GetValue(instance);
            return value is int intValue ? intValue : 0;
        }
    }
}
