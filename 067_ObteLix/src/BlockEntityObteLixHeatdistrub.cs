using ObteLix.Core;
using System.Linq;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;



namespace ObteLix
{
    /// <summary>
    /// Heat distributor block entity.
    /// Manages its own temperature, takes heat from its neighbors, and controls smoke emission.
    /// </summary>
    public class BlockEntityObteLixHeatdistrub : ThermalBlockEntityBase
    {
        /// <summary>
        /// Temperature threshold for smoke emission activation (°C).
        /// </summary>
        private const int SMOKE_ACTIVATION_THRESHOLD = 95;

        /// <summary>
        /// Interval between thermal update ticks in milliseconds.
        /// </summary>
        private const int THERMAL_UPDATE_INTERVAL = 4500;

        /// <summary>
        /// Heat exchange faces; downward is excluded here, while the baking top reads from its own
        /// down neighbour too.
        /// </summary>
        private ThermalNetworkNode networkNode;
        private SmokeStateManager smokeManager;

        #region Initialization

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // Define which 5 sides can emit/receive heat
            networkNode = new ThermalNetworkNode(Pos, api.World, new BlockFacing[]
            {
                BlockFacing.EAST,
                BlockFacing.WEST,
                BlockFacing.NORTH,
                BlockFacing.SOUTH,
                BlockFacing.UP
            });

            // Smoke switches on at 95 degrees or more.
            smokeManager = new SmokeStateManager(SMOKE_ACTIVATION_THRESHOLD);

            if (api.Side == EnumAppSide.Server)
                RegisterGameTickListener(OnThermalTick, THERMAL_UPDATE_INTERVAL);
        }

        #endregion

        #region Server Tick

        private void OnThermalTick(float dt)
        {
            UpdateThermalState(dt);
            // Runs after the thermal update so smoke follows the temperature just calculated.
            smokeManager.UpdateBlockState(Block, Pos, Api.World, thermalState.CurrentTemperature);
            // Redraws every tick regardless of change, so smoke and temperature stay current on
            // clients.
            MarkDirty(redrawOnClient: true);
        }

        #endregion

        #region Temperature Calculation

        /// <summary>
        /// Calculate target temperature based on neighbor blocks only.
        /// </summary>
        protected override int CalculateTargetTemperature()
        {
            int ambientTemp = GetEnvironmentTemperature();
            // The target is the hottest adjacent source, with ambient as the floor; there is no
            // internal fuel.
            return networkNode.GetMaxAdjacentTemperature(ambientTemp);
        }

        #endregion

        #region Block Info

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            int value = GetEnvironmentTemperature();

            // Show temperature
            if (thermalState.CurrentTemperature <= value + 5)
                dsc.Append(Lang.Get("Temperature: {0}", Lang.Get("Cold")));
            else
                dsc.Append(Lang.Get("Temperature: {0}°C", thermalState.CurrentTemperature));
            
        }

        #endregion
    }
}
