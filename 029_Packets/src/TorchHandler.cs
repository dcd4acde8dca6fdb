using Vintagestory.GameContent;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using System;

/// <summary>
/// Right-click gate for torch ignition. It can only cancel the click through args.Handled, never
/// start a fire itself. Environment checks use the player's position, not the target block's.
/// </summary>
public class TorchHandler
{
    private readonly ICoreClientAPI capi;
    private readonly TorchFirestarterConfig config;

    // Local approximations, or retrieved from config    
    private const float MAX_RAINFALL  = 0.3f; // how much rain is considered "heavy" for blocking ignition
    private const float MAX_WIND_SPEED = 0.5f; // how windy is "too windy"
    private const float MIN_TEMPERATURE = 10f; // let’s define 10°C as "too cold"

    public TorchHandler(ICoreClientAPI api)
    {
        capi = api;
        // Loads its own config from disk instead of taking one in, unlike SpyglassHandler.
        config = TorchFirestarterConfig.LoadOrCreate(api); // Load settings
    }

    public void HandleMouseDown(MouseEvent args)
    {
        // Only handle right‐click
        if (args.Button != EnumMouseButton.Right) return;

        // Retrieve player & sneaking
        EntityPlayer? player = capi?.World.Player?.Entity;
        if (player == null) return;
        // Sneaking decides whether a combustible block is being lit or the click is an ordinary
        // torch use.
        bool sneaking = player.Controls.Sneak;

        // Check block type
        IgniteType igniteType
            = GetBlockIgniteType(capi?.World?.Player?.CurrentBlockSelection);

        // If it's not IIgnitable or combustible, do nothing (we let Vanilla handle).
        if (igniteType == IgniteType.None)
        {
            // no log => let Vanilla handle
            return;
        }

        // *** IIgnitable LOGIC ***
        if (igniteType == IgniteType.IIgnitable)
        {
            // *** If NOT sneaking → Block vanilla if bad environment. ***
            if (!sneaking)
            {
                // If environment is bad, block vanilla
                if (!CheckEnvironment(player.Pos.AsBlockPos))
                {
                    // Handled = true stops the game's own ignition for this click.
                    args.Handled = true;
                    LogDebug("TorchHandler: Non-sneaking + IIgnitable => environment fail => block ignition.");
                }
                else
                {
                    // environment good => let vanilla handle
                    LogDebug("TorchHandler: Non-sneaking + IIgnitable => environment pass => allow ignition.");
                }
                // Non-sneaking and sneaking IIgnitable clicks get the same check; the early return
                // only splits the logging.
                return;
            }

            // *** If SNEAKING → Block if bad environment. ***
            if (!CheckEnvironment(player.Pos.AsBlockPos))
            {
                // environment bad => block
                args.Handled = true;
                LogDebug("TorchHandler: Sneaking + IIgnitable => environment fail => block ignition.");
            }
            else
            {
                // environment good => let vanilla or something else run
                LogDebug("TorchHandler: Sneaking + IIgnitable => environment pass => allow ignition.");
            }
        }
        // *** COMBUSTIBLE LOGIC ***
        else if (igniteType == IgniteType.Combustible)
        {
            // If NOT sneaking → no ignition, leave torch placement alone
            if (!sneaking)
            {
                // Without sneaking, combustible targets are never blocked, so normal torch
                // placement goes ahead.
                LogDebug("TorchHandler: Non-sneaking + Combustible => no ignition => normal torch placement.");
            }
            else
            { 
                // *** SNEAKING → Block if bad environment. ***
                if (!CheckEnvironment(player.Pos.AsBlockPos))
                {
                    // environment bad => block
                    args.Handled = true;
                    LogDebug("TorchHandler: Sneaking + Combustible => environment fail => block ignition.");
                }
                else
                {
                    // environment good => let vanilla or some other code handle ignition
                    LogDebug("TorchHandler: Sneaking + Combustible => environment pass => allow ignition.");
                }
            }
        }
    }

    // Determines whether the block is IIgnitable, combustible or neither
    private IgniteType GetBlockIgniteType(BlockSelection? sel)
    {
        if (sel == null) return IgniteType.None;
        var blockPos = sel.Position;
        var block = capi.World.BlockAccessor.GetBlock(blockPos);

        if (block == null) return IgniteType.None;

        // First check the IIgnitable interface, then the combustible props
        var ignitableInterface = block.GetInterface<IIgnitable>(capi.World, blockPos);
        // Same order as in SpyglassHandler: IIgnitable first, then combustible props with a
        // BurnDuration above zero.
        if (ignitableInterface != null) {
            return IgniteType.IIgnitable;
        }

        else if (block.CombustibleProps != null && block.CombustibleProps.BurnDuration > 0)
        {
            // e.g. Hay, throughfare, etc.
            return IgniteType.Combustible;
        }

        // else none
        return IgniteType.None;
    }

    /// <summary>
    /// Returns true to allow ignition and false to block it. Checks run in the order sky, climate,
    /// rain, wind, temperature, and the first failure decides the warning shown.
    /// </summary>
    private bool CheckEnvironment(BlockPos pos)
    {
        // 1) If no sky access in 3×3 => indoors => skip everything => pass
        if (!HasSkyAccess3x3(pos))
        {
            LogDebug("CheckEnvironment: Indoors => skip wind/rain/temp => pass.");
            // Without open sky in the 3x3 area, no weather check applies and ignition is always
            // allowed.
            return true; // "pass" meaning no environmental block
        }

        // 2) Climate
        ClimateCondition? climate = capi.World.BlockAccessor.GetClimateAt(
            pos,
            EnumGetClimateMode.NowValues,
            0
        );

        // With open sky but no climate data, ignition is blocked rather than guessed.
        if (climate == null)
        {
            // No climate data => block
            ShowWarning("torch-climate", "Cannot determine local climate! Ignition blocked.");
            return false; // false => block
        }

        // 3) Rain check
        if (config.CheckRain && climate.Rainfall > MAX_RAINFALL)
        {
            ShowWarning("torch-rain", "Too rainy for torch ignition!");
            return false;
        }

        // 4) Wind check
        if (config.CheckWind)
        {
            Vec3d windInfo = capi.World.BlockAccessor.GetWindSpeedAt(pos);
            // Horizontal magnitude only. For X = 0.3 and Z = 0.4 the speed is 0.5, which passes
            // because the test is strictly greater.
            float windSpeed = (float)Math.Sqrt(windInfo.X * windInfo.X + windInfo.Z * windInfo.Z);

            if (windSpeed > 0.5f)
            {
                ShowWarning("torch-wind", "Too windy for torch ignition!");
                return false;
            }
        }

        // 5) Temperature check
        if (config.CheckTemperature && climate.Temperature < config.MinTemperature)
        {
            ShowWarning("torch-temp", "It's too cold for a torch ignition!");
            return false;
        }

        // If we pass all checks => environment is good
        return true;
    }

    // returns true if at least one block in 3×3 has sky access
    // e.g. RainMapHeightY
    private bool HasSkyAccess3x3(BlockPos centerPos)
    {
        for (int offX = -1; offX <= 1; offX++)
        {
            for (int offZ = -1; offZ <= 1; offZ++)
            {
                BlockPos checkPos = centerPos.AddCopy(offX, 0, offZ);
                int rainMapY = capi.World.BlockAccessor.GetRainMapHeightAt(checkPos);

                // At or above the rain map height, nothing overhead stops rain. One such column is
                // enough.
                if (checkPos.Y >= rainMapY)
                {
                    return true; // one sky-access block is enough
                }
            }
        }
        return false;
    }

    // 5) Debug logs & UI warnings
    private void LogDebug(string msg)
    {
        if (config.EnableDebugLogging)
        {
            capi.Logger.Debug("[TorchHandler] " + msg);
        }
    }

    /// <summary>
    /// The key is passed along with each message to the in-game error call.
    /// </summary>
    private void ShowWarning(string key, string msg)
    {
        if (config.ShowRedNotification)
        {
            capi.TriggerIngameError(this, key, msg);
        }
    }
}
