/*
 * Registers ToolbeltInventory under the inventory class name "toolbelt" by reaching, through
 * reflection, into the class registry's non-public registry field and calling its
 * RegisterInventoryClass(string, Type). Client and server keep separate state, and each API
 * instance gets at most one attempt per side.
 */
using System;
using System.Reflection;
using Vintagestory.API.Common;

namespace Toolbelt;

internal static class ToolbeltInventoryClassRegister
{
    private static bool attemptedClient;
    private static bool attemptedServer;
    private static bool registeredClient;
    private static bool registeredServer;

    /// <summary>
    /// Stored only to spot a new API object; a different instance resets that side's attempted and
    /// registered flags.
    /// </summary>
    private static object lastClientApi;
    private static object lastServerApi;

    public static bool EnsureRegistered(ICoreAPI api)
    {
        if (api == null) return false;

        bool isClient = api.Side == EnumAppSide.Client;

        if (isClient)
        {
            if (!ReferenceEquals(lastClientApi, api))
            {
                lastClientApi = api;
                attemptedClient = false;
                registeredClient = false;
            }
        }
        else
        {
            if (!ReferenceEquals(lastServerApi, api))
            {
                lastServerApi = api;
                attemptedServer = false;
                registeredServer = false;
            }
        }

        if (isClient)
        {
            if (registeredClient) return true;
            // After one failed try, the same API object gets false at once without a retry, while
            // a success is remembered and returns true.
            if (attemptedClient) return false;
            attemptedClient = true;
        }
        else
        {
            if (registeredServer) return true;
            if (attemptedServer) return false;
            attemptedServer = true;
        }

        try
        {
            var classRegistry = api.ClassRegistry;
            // A missing piece (registry, field, or a method with exactly the (string, Type)
            // signature) returns false with no log entry; only exceptions are logged.
            if (classRegistry == null) return false;

            var classRegistryType = classRegistry.GetType();
            var registryField = classRegistryType.GetField("registry", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var registry = registryField?.GetValue(classRegistry);
            if (registry == null) return false;

            var registryType = registry.GetType();
            var method = registryType.GetMethod(
                "RegisterInventoryClass",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                new Type[] { typeof(string), typeof(Type) },
                null);

            if (method == null) return false;

            // The name matches the class name the runtime constructor passes to its base.
            method.Invoke(registry, new object[] { "toolbelt", typeof(ToolbeltInventory) });
            if (isClient) registeredClient = true; else registeredServer = true;
            return true;
        }
        catch (Exception e)
        {
            api.Logger.Warning("Toolbelt: Failed to register inventory class mapping for 'toolbelt' via reflection. {0}", e);
            return false;
        }
    }
}
