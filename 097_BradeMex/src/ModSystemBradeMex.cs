/*
 * Registers the lunar-spawn behavior under its NAME code when the mod starts, and logs progress.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace BradeMex;

public class ModSystemBradeMex : ModSystem
{
    public override void Start(ICoreAPI api)
    {
        base.Start(api);

        try
        {
            api.RegisterEntityBehaviorClass(BehaviorLunarSpawn.NAME, typeof(BehaviorLunarSpawn));
            api.Logger.Notification("[BradeMex] Registered BehaviorLunarSpawn");
        }
        catch (Exception ex)
        {
            api.Logger.Error("[BradeMex] Error registering behaviors: {0}", ex);
            // Rethrows after logging, so the registration failure still reaches the caller.
            throw;
        }

        api.Logger.Notification("[BradeMex] BradeMex loaded successfully.");
    }

    /// <summary>
    /// Runs only on the server, after Start, and adds only a log line.
    /// </summary>
    public override void StartServerSide(ICoreServerAPI api)
    {
        base.StartServerSide(api);
        api.Logger.Notification("[BradeMex] Loaded successfully on server.");
    }
}
