/*
 * Wires the mod's static subsystems into the game's client and server start-up and disposal. The
 * client starts input, movement controls, animation suppression, animations, effects, config sync,
 * vigor reflection and networking; the server starts animations, networking, config sync and vigor
 * reflection.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace climbmountain
{
    public sealed class ClimbMountainModSystem : ModSystem
    {
        public override void StartClientSide(ICoreClientAPI capi)
        {
            ClimbMountainInput.Init(capi);
            Controls.Init(capi);
            SuppressVanillaAnimations.Init(capi);
            Animations.InitClient(capi);
            Effects.Init(capi);
            ClimbMountainConfigSync.InitClient(capi);
            VigorReflection.InitClient(capi);
            ClimbMountainNetworking.InitClient(capi);
        }

        public override void StartServerSide(ICoreServerAPI sapi)
        {
            Animations.InitServer(sapi);
            ClimbMountainNetworking.InitServer(sapi);
            ClimbMountainConfigSync.InitServer(sapi);
            VigorReflection.InitServer(sapi);


        }


        /// <summary>
        /// Dispose runs on both sides, so each Shutdown must cope with never having been
        /// initialised on that side; ClimbMountainInput and Controls return early when their
        /// instance is null.
        /// </summary>
        public override void Dispose()
        {
            Controls.Shutdown();
            SuppressVanillaAnimations.Shutdown();
            Animations.Shutdown();
            ClimbMountainInput.Shutdown();
            MountainClimbing.Shutdown();
            Effects.Shutdown();

            ClimbMountainNetworking.Shutdown();
            ClimbMountainConfigSync.Shutdown();
            VigorReflection.Shutdown();
        }
    }
}
