/*
 * Turns a long look at a painting block into a client-side vision. The engine's look-at callback
 * drives a timer kept in fields on the block. The first look tick starts the timer; at ten seconds
 * a particle burst and a chat line begin, and further bursts follow every two seconds. At thirty
 * seconds the painting is cleared locally, the server is notified over a network channel, and a
 * dialog opens. Finishing the vision or removing the block clears the timer.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;
using System;

namespace Esoterica
{
    public class BlockMasterpiece : Block
    {
        /// <summary>
        /// These fields hold one gaze in progress. They are set on the first look tick, cleared by
        /// ResetGazeState, and only ever touched on the client.
        /// </summary>
        private long gazeStartTime = 0;
        private bool isGazing = false;
        private bool particlesSpawned = false;
        private long lastParticleTime = 0;
        private BlockPos gazedBlockPos = null;

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            base.OnBeingLookedAt(byPlayer, blockSel, firstTick);

            // Gaze timing runs only on the client, because it drives particles, chat and a dialog
            // that exist only there.
            if (api.Side != EnumAppSide.Client) return;

            var capi = api as ICoreClientAPI;
            if (capi == null) return;

            long currentTime = api.World.ElapsedMilliseconds;

            // Every new look restarts the timer from zero, so looking away and back begins the
            // thirty-second count again. The position is copied so the stored value does not
            // follow later changes to the selection object.
            if (firstTick)
            {
                gazeStartTime = currentTime;
                isGazing = true;
                particlesSpawned = false;
                lastParticleTime = 0;
                gazedBlockPos = blockSel.Position.Copy();
            }

            if (isGazing)
            {
                long gazeElapsed = currentTime - gazeStartTime;

                // After 10 seconds, start spawning particles
                if (gazeElapsed >= 10000 && !particlesSpawned)
                {
                    // The flag makes the first burst and the chat message happen once per gaze.
                    // Setting lastParticleTime here makes the repeating bursts count from this
                    // moment.
                    particlesSpawned = true;
                    lastParticleTime = currentTime;
                    SpawnGazeParticles(blockSel.Position, capi);
                    capi.ShowChatMessage("You lock your gaze on the painting...");
                }

                // Continue spawning particles every 2 seconds after the initial burst
                if (particlesSpawned && currentTime - lastParticleTime >= 2000)
                {
                    // For example, a gaze starting at 5000 ms bursts at 15000, then at 17000,
                    // 19000 and so on, and triggers the vision at 35000.
                    lastParticleTime = currentTime;
                    SpawnGazeParticles(blockSel.Position, capi);
                }

                // After 30 seconds, trigger the effect
                if (gazeElapsed >= 30000)
                {
                    // The stored position is copied before ResetGazeState clears the field. It is
                    // null only if this gaze never saw a first tick.
                    var pos = gazedBlockPos?.Copy();
                    TriggerMansusVision(capi, pos);
                    ResetGazeState();
                }
            }
        }

        public override void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
        {
            base.OnBlockRemoved(world, pos);
            // Clearing state on removal stops a running timer from still counting toward a vision
            // for a painting that is gone.
            ResetGazeState();
        }

        private void ResetGazeState()
        {
            isGazing = false;
            particlesSpawned = false;
            gazeStartTime = 0;
            lastParticleTime = 0;
            gazedBlockPos = null;
        }

        private void SpawnGazeParticles(BlockPos pos, ICoreClientAPI capi)
        {
            // The first burst spawns between 5 and 10 particles across the block's central 0.4
            // cube; they drift upward and slightly outward. The second adds 3 to 6 smaller
            // particles that rise straight up from a tighter 0.2 core.
            capi.World.SpawnParticles(new SimpleParticleProperties
            {
                MinPos = new Vec3d(pos.X + 0.3, pos.Y + 0.3, pos.Z + 0.3),
                AddPos = new Vec3d(0.4, 0.4, 0.4),
                MinVelocity = new Vec3f(-0.1f, 0.1f, -0.1f),
                AddVelocity = new Vec3f(0.2f, 0.2f, 0.2f),
                MinSize = 0.1f,
                MaxSize = 0.3f,
                GravityEffect = -0.05f,
                LifeLength = 3f,
                MinQuantity = 5,
                AddQuantity = 5,
                ShouldDieInLiquid = false,
                WithTerrainCollision = false,
                ParticleModel = EnumParticleModel.Quad,
                Color = ColorUtil.ToRgba(255, 180, 100, 220),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.3f)
            });

            capi.World.SpawnParticles(new SimpleParticleProperties
            {
                MinPos = new Vec3d(pos.X + 0.4, pos.Y + 0.4, pos.Z + 0.4),
                AddPos = new Vec3d(0.2, 0.2, 0.2),
                MinVelocity = new Vec3f(0, 0.05f, 0),
                AddVelocity = new Vec3f(0f, 0.1f, 0f),
                MinSize = 0.05f,
                MaxSize = 0.15f,
                GravityEffect = 0f,
                LifeLength = 2f,
                MinQuantity = 3,
                AddQuantity = 3,
                ShouldDieInLiquid = false,
                WithTerrainCollision = false,
                ParticleModel = EnumParticleModel.Quad,
                Color = ColorUtil.ToRgba(255, 255, 200, 150),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.5f)
            });
        }

        private void TriggerMansusVision(ICoreClientAPI capi, BlockPos paintingPos)
        {
            // Play destroy sound
            capi.World.PlaySoundAt(new AssetLocation("esoterica:sounds/dreambad"), 
                capi.World.Player.Entity.Pos.X, 
                capi.World.Player.Entity.Pos.Y, 
                capi.World.Player.Entity.Pos.Z, 
                capi.World.Player, false, 16);
		
		// Without a position, only the sound and the dialog happen. With one, the painting is
		// first cleared on the client for an immediate visual, and then the server is asked,
		// through a packet tagged "temple", to carry out the removal itself.
		if (paintingPos != null) {
                capi.World.BlockAccessor.SetBlock(0, paintingPos);
                capi.World.BlockAccessor.MarkBlockDirty(paintingPos);

                capi.World.PlaySoundAt(new AssetLocation("game:sounds/block/planks"), 
                    paintingPos.X + 0.5, paintingPos.Y + 0.5, paintingPos.Z + 0.5, 
                    capi.World.Player, false, 8, 1f);

                capi.World.Logger.Debug($"Consumed masterpiece painting (client visual) at {paintingPos}");

                // Tell server to perform authoritative removal after animation
                try {
                    // Failures to find the channel or send the packet are logged rather than
                    // thrown, so the vision dialog still opens when the server cannot be told.
                    var channel = capi.Network.GetChannel("mansusinteract");
                    if (channel != null) {
                        var pkt = new MansusInteractPacket("temple", null, paintingPos);
                        channel.SendPacket(pkt);
                        capi.World.Logger.Debug($"Sent MansusInteractPacket for {paintingPos} to server");
                    } else {
                        capi.World.Logger.Warning("mansusinteract channel not found on client when sending packet.");
                    }
                } catch (Exception ex) {
                    capi.World.Logger.Error("Error sending MansusInteractPacket: " + ex);
                }
            }
		
            // Open the Mansus vision dialog
            var guiMansusVision = new GuiDialogMansusStagDoor(capi);
            // The dialog opens whenever the thirty seconds pass, whether or not a painting
            // position was known.
            guiMansusVision.TryOpen();

            capi.World.Logger.Debug($"Triggered Mansus vision through masterpiece painting");
        }

        /// <summary>
        /// Breaks the block on the client side
        /// </summary>
        public void ConsumeBlock(BlockPos pos)
        {
            // On the server this method does nothing; on the client it breaks the block as the
            // local player.
            if (api.Side == EnumAppSide.Client)
            {
                var capi = api as ICoreClientAPI;
                api.World.BlockAccessor.BreakBlock(pos, capi.World.Player);
                
                capi.World.Logger.Debug($"(Client-side) Consumed masterpiece painting at {pos}");
            }
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }
    }
}
