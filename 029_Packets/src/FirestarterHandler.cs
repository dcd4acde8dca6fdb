using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using System;

/// <summary>
/// FirestarterHandler enforces environmental checks (rain/wind/temp) for the vanilla firestarter
/// while allowing SHIFT+CTRL to place a vanilla firestarter item if not ignitable.
/// </summary>
public class FirestarterHandler
{
    /// <summary>
    /// Enforces weather limits on the vanilla firestarter. Setting args.Handled blocks the built-in
    /// use, and leaving it unset lets the game proceed.
    /// </summary>
    private readonly ICoreClientAPI capi;
    private readonly FirestarterClient firestarterClient;
    private readonly VanillaFirestarterConfig config;

    /// <summary>
    /// Thresholds compared against GetClimateAt rainfall, horizontal wind magnitude, and
    /// temperature. Equal values pass, since only strictly greater (or, for temperature, strictly
    /// lower) values block.
    /// </summary>
    private const float MAX_RAINFALL    = 0.3f;
    private const float MAX_WIND_SPEED  = 0.5f;
    private const float MIN_TEMPERATURE = 10f;

    public FirestarterHandler(ICoreClientAPI api, FirestarterClient client)
    {
        capi              = api;
        firestarterClient = client;
        // This handler reads its own config file on each client and is not replaced by the server
        // config.
        config            = VanillaFirestarterConfig.LoadOrCreate(api);
    }

    /// <summary>
    /// Called by FirestarterClient upon right-click (MouseDown):
    ///   1) If SHIFT+CTRL + not ignitable => skip environment checks => let item be placed
    ///   2) Otherwise => run environment checks => if fail => block built-in place
    /// </summary>
    public void HandleMouseDown(MouseEvent args)
    {
        // Only handle right‐click
        if (args.Button != EnumMouseButton.Right)
            return;

        var player = capi.World.Player?.Entity;
        if (player == null) return;

        bool ctrlPressed  = IsCtrlPressed();
        bool shiftPressed = IsShiftPressed();

        // If SHIFT+CTRL + NOT pointing at an ignitable => skip checks => place item
        if (shiftPressed && ctrlPressed)
        {
            // Shift+Ctrl skips the checks only when the target is not ignitable. Aiming at fuel
            // with Shift+Ctrl still runs the weather checks.
            if (!IsPointingAtIgnitableBlock())
            {
                LogDebug("VanillaFirestarter: SHIFT+CTRL + non-ignitable => skip environment checks (placing item).");
                return;
            }
            LogDebug("VanillaFirestarter: SHIFT+CTRL + ignitable => environment checks proceed.");
        }

        // Otherwise => environment checks
        var pos = player.Pos.AsBlockPos;
        // Checked at the player's feet, not at the targeted block.
        if (!CanUseVanillaFirestarter(pos))
        {
            // If environment checks fail => block the usage
            args.Handled = true;
        }
        // If pass => do nothing => let Vintage Story place the item
    }

    private bool IsPointingAtIgnitableBlock()
    {
        var targetBlockSel = capi.World.Player?.CurrentBlockSelection;
        if (targetBlockSel == null)
        {
            return false; // not pointing at a block
        }
        var block = capi.World.BlockAccessor.GetBlock(targetBlockSel.Position);
        if (block == null)
        {
            return false;
        }
        // Check IIgnitable or combustible
        var ignitable = block.GetInterface<IIgnitable>(capi.World, targetBlockSel.Position);
        if (ignitable != null)
        {
            return true;
        }
        // A block with no IIgnitable interface still counts if it has a positive burn duration. A
        // duration of zero does not.
        if (block.CombustibleProps != null && block.CombustibleProps.BurnDuration > 0f)
        {
            return true;
        }
        return false;
    }

    #region Environmental Checks

    /// <summary>
    /// Called only if not skipping.
    /// Checks rain/wind/temp if enabled in config, returning false if conditions fail.
    /// </summary>
    private bool CanUseVanillaFirestarter(BlockPos pos)
    {
        // If no sky => no environment checks
        if (!HasSkyAccess3x3(pos))
        {
            // If the player is sheltered, rain, wind and cold are all ignored, including
            // temperature.
            LogDebug("VanillaFirestarter: No sky access => ignoring rain/wind/temp => allowed.");
            return true;
        }

        var climate = capi.World.BlockAccessor.GetClimateAt(pos, EnumGetClimateMode.NowValues);
        // Missing climate data blocks ignition rather than allowing it.
        if (climate == null)
        {
            LogDebug("VanillaFirestarter: Could not get climate data => blocking ignition.");
            ShowWarning("firestarter-climate", "Cannot determine local climate!");
            return false;
        }

        // Rain
        if (config.CheckRain && climate.Rainfall > MAX_RAINFALL)
        {
            LogDebug($"VanillaFirestarter: Rainfall={climate.Rainfall} > {MAX_RAINFALL} => blocked.");
            ShowWarning("firestarter-rain", "It's raining too heavily to start a fire!");
            return false;
        }

        // Wind
        if (config.CheckWind)
        {
            var wind = capi.World.BlockAccessor.GetWindSpeedAt(pos);
            // Only the X and Z components are used, so vertical wind never blocks. For example
            // X=0.3 and Z=0.4 give 0.5, which is not above the limit and passes.
            float speed = (float)Math.Sqrt(wind.X*wind.X + wind.Z*wind.Z);
            if (speed > MAX_WIND_SPEED)
            {
                LogDebug($"VanillaFirestarter: windSpeed={speed} > {MAX_WIND_SPEED} => blocked.");
                ShowWarning("firestarter-wind", "It's too windy to start a fire!");
                return false;
            }
        }

        // Temperature
        if (config.CheckTemperature && climate.Temperature < MIN_TEMPERATURE)
        {
            LogDebug($"VanillaFirestarter: temperature={climate.Temperature} < {MIN_TEMPERATURE} => blocked.");
            ShowWarning("firestarter-temp", "It's too cold to start a fire!");
            return false;
        }

        // If pass => proceed => Vintage Story place that item
        LogDebug("VanillaFirestarter: Conditions met => allowing ignition.");
        return true;
    }

    /// <summary>
    /// Check a 3×3 horizontal area for open sky at or above rainMapHeight.
    /// </summary>
    private bool HasSkyAccess3x3(BlockPos centerPos)
    {
        // One open column among the nine positions counts as sky access. Only a position fully
        // covered in all nine columns counts as sheltered.
        for (int dx = -1; dx <= 1; dx++)
        {
            for (int dz = -1; dz <= 1; dz++)
            {
                var checkPos = centerPos.AddCopy(dx, 0, dz);
                int rainMapY = capi.World.BlockAccessor.GetRainMapHeightAt(checkPos);
                // Being at or above the rain map height means nothing overhead blocks rain at that
                // column.
                if (checkPos.Y >= rainMapY)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Strictly boolean checks for ctrl/shift keys.
    /// </summary>
    private bool IsCtrlPressed()
    {
        // Reads the raw key state at click time, so either left or right modifier key counts.
        return capi.Input.KeyboardKeyStateRaw[(int)GlKeys.LControl] ||
               capi.Input.KeyboardKeyStateRaw[(int)GlKeys.RControl];
    }

    private bool IsShiftPressed()
    {
        return capi.Input.KeyboardKeyStateRaw[(int)GlKeys.LShift] ||
               capi.Input.KeyboardKeyStateRaw[(int)GlKeys.RShift];
    }

    #endregion

    #region Helpers

    private void LogDebug(string msg)
    {
        if (config.EnableDebugLogging)
        {
            capi.Logger.Debug($"[VanillaFirestarterHandler] {msg}");
        }
    }

    private void ShowWarning(string key, string msg)
    {
        if (config.ShowRedNotification)
        {
            // The key passed here is also used by the game to identify the message. Warnings are
            // only shown when the config enables them.
            capi.TriggerIngameError(this, key, msg);
        }
    }

    #endregion
}
