/*
 * Serves as the mod's entry point. On clients it builds the vanity client, applies every Harmony
 * patch in the assembly and sets up compatibility hooks; on servers it builds the relay. Static
 * members give the patches the client instance and prefix language keys with the mod ID.
 */
using Vanity.Command;
using Vanity.Data;
using Vanity.Gui;
using Vanity.Compat;
using Vanity.Net;
using Vanity.System;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Server;

namespace Vanity {
    public sealed class VanitySystem : ModSystem {

        private Harmony harmony;

        public static string ModId { get; private set; }

        /// <summary>
        /// Set only on the client side, so it stays null on a server-only process.
        /// </summary>
        public static VanitySystemClient Client { get; private set; }

        public override void Start (ICoreAPI api) {
            // Start runs before the side-specific methods, so ModId is set before either side
            // registers its network channel under it.
            ModId = Mod.Info.ModID;
        }

        public override void StartClientSide (ICoreClientAPI api) {
            Client = new VanitySystemClient(api);
            harmony = new Harmony(ModId);
            // Patching comes after Client is assigned, because the patches call
            // VanitySystem.Client.
            harmony.PatchAll();
            new VanityClientCompat(api.ModLoader, harmony);
        }

        public override void StartServerSide (ICoreServerAPI api) {
            // The instance is kept reachable through its channel handlers and event subscriptions,
            // so it is not stored.
            new VanitySystemServer(api);
        }

        public override void Dispose () {
            // harmony is null when only the server side started, and the null check skips
            // unpatching in that case.
            harmony?.UnpatchAll(ModId);
        }

        public static string GetLang (string path, params object[] args) {
            return Lang.Get(CreateKey(path), args);
        }

        public static string CreateKey (string path) {
            // For example, the path "servermissingvanity" becomes the mod ID, a colon, then
            // "servermissingvanity".
            return ModId + ":" + path;
        }
    }
}
