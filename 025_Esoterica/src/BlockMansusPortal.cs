/*
 * Defines a portal block that cannot be replaced, drops nothing when broken, and on server-side
 * use either removes itself or sends the player through. Using the portal works through the block
 * entity at the clicked position. Its frame check decides whether the portal collapses, and its
 * cooldown check decides whether the player is teleported. On the client the block asks for
 * particle ticks. Each tick emits four spiral particles and, at separate random odds, a wisp, a
 * core glow and a large swirl.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Esoterica
{
    public class BlockMansusPortal : Block
    {
        /// <summary>
        /// Returning false for every candidate block means nothing placed into this position can
        /// overwrite the portal.
        /// </summary>
        public override bool IsReplacableBy(Block block)
        {
            return false;
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // Only the server acts on use. The client falls through to the final return true, so
            // the interaction still counts as handled on both sides.
            if (world.Side == EnumAppSide.Server)
            {
                if (byPlayer is IServerPlayer serverPlayer)
                {
                    // The portal's logic lives on its block entity. If no block entity of that
                    // type exists at the clicked position, nothing happens, but the interaction is
                    // still consumed.
                    var blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityMansusPortal;
                    if (blockEntity != null)
                    {
                        // The frame check comes first, so a player using a portal with a broken
                        // frame is never teleported. Instead the portal is replaced with block id
                        // 0 and marked dirty so clients redraw the position.
                        if (!blockEntity.IsPortalFrameIntact(world))
                        {
                            world.BlockAccessor.SetBlock(0, blockSel.Position);
                            world.BlockAccessor.MarkBlockDirty(blockSel.Position);
                            return true;
                        }

                        // While the block entity reports the player as on cooldown, the use is
                        // silently ignored and no message is sent.
                        if (!blockEntity.IsOnCooldown(serverPlayer))
                        {
                            blockEntity.TeleportPlayer(world, serverPlayer);
                        }
                    }
                }
                return true;
            }
            return true;
        }

        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
        {
            // Passing 0 instead of the caller's multiplier scales any drops to zero, so breaking
            // the portal yields no item.
            base.OnBlockBroken(world, pos, byPlayer, 0f);
        }

            public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // Returning true opts every portal into client particle ticks, which is what makes the
            // engine call the tick method below. Wind never moves these particles.
            isWindAffected = false;
            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // The world's shared random source drives every position, speed, color and odds roll
            // below, so each tick produces a different pattern.
            Random rand = api.World.Rand;
            
            // Portal particle colors
            int[] originalColors = new int[]
            {
                ColorUtil.ToRgba(255, 0, 100, 200),
                ColorUtil.ToRgba(255, 20, 147, 180),
                ColorUtil.ToRgba(255, 0, 191, 180),
                ColorUtil.ToRgba(255, 50, 205, 150),
                ColorUtil.ToRgba(255, 148, 0, 160),
                ColorUtil.ToRgba(255, 184, 15, 150),
                ColorUtil.ToRgba(255, 0, 206, 140),
                ColorUtil.ToRgba(255, 34, 139, 180),
                ColorUtil.ToRgba(255, 75, 0, 150),
            };

            // Swirling spiral particles around the portal
            for (int i = 0; i < 4; i++)
            {
                // Each spiral particle starts on a ring around the block's vertical axis, 0.3 to
                // 0.5 blocks from the center, at any height from the block's base up to 1.2 above
                // it. For an angle of 0 and a radius of 0.4, the start is 0.9 along X and 0.5
                // along Z within the block.
                double angle = rand.NextDouble() * Math.PI * 2;
                double radius = 0.3 + rand.NextDouble() * 0.2;
                
                double offsetX = pos.X + 0.5 + Math.Cos(angle) * radius;
                double offsetY = pos.Y + rand.NextDouble() * 1.2;
                double offsetZ = pos.Z + 0.5 + Math.Sin(angle) * radius;
                
                // Swirling motion
                float speed = 0.03f + (float)rand.NextDouble() * 0.05f;
                // Horizontal velocity points along the same angle, so spiral particles move
                // outward from the axis at 0.03 to 0.08. Vertical speed ranges from -0.02 to 0.06,
                // so most of them rise.
                float velX = (float)Math.Cos(angle) * speed;
                float velZ = (float)Math.Sin(angle) * speed;
                float velY = -0.02f + (float)rand.NextDouble() * 0.08f;
                
                int particleColor = originalColors[rand.Next(originalColors.Length)];
                
                // MinVelocity is pulled back by 0.02 on X and Z while AddVelocity adds up to 0.04,
                // so the outward heading is jittered by up to 0.02 either way. Zero gravity and no
                // terrain collision let the particles pass through nearby blocks.
                manager.Spawn(new SimpleParticleProperties
                {
                    MinPos = new Vec3d(offsetX, offsetY, offsetZ),
                    AddPos = new Vec3d(0.05, 0.05, 0.05),
                    MinVelocity = new Vec3f(velX - 0.02f, velY, velZ - 0.02f),
                    AddVelocity = new Vec3f(0.04f, 0.04f, 0.04f),
                    MinSize = 0.15f,
                    MaxSize = 0.35f,
                    GravityEffect = 0f,
                    LifeLength = 3f + (float)rand.NextDouble() * 2f,
                    MinQuantity = 1,
                    AddQuantity = 0,
                    ShouldDieInLiquid = false,
                    WithTerrainCollision = false,
                    ParticleModel = EnumParticleModel.Quad,
                    Color = particleColor,
                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1.5f),
                    SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.2f)
                });
            }

            // Random wisps floating outward
            if (rand.NextDouble() < 0.7)
            {
                // In about 70 percent of ticks, a wisp starts in the block's middle 0.4 by 0.4
                // column. It is flung in any horizontal direction at up to 0.15, and its negative
                // gravity effect makes it slowly rise over its four seconds.
                double offsetX = pos.X + 0.3 + rand.NextDouble() * 0.4;
                double offsetY = pos.Y + 0.2 + rand.NextDouble() * 0.9;
                double offsetZ = pos.Z + 0.3 + rand.NextDouble() * 0.4;
                
                // Random outward motion
                float velX = -0.15f + (float)rand.NextDouble() * 0.3f;
                float velZ = -0.15f + (float)rand.NextDouble() * 0.3f;
                float velY = -0.03f + (float)rand.NextDouble() * 0.08f;
                
                int particleColor = originalColors[rand.Next(originalColors.Length)];
                
                manager.Spawn(new SimpleParticleProperties
                {
                    MinPos = new Vec3d(offsetX, offsetY, offsetZ),
                    AddPos = new Vec3d(0.1, 0.1, 0.1),
                    MinVelocity = new Vec3f(velX, velY, velZ),
                    AddVelocity = new Vec3f(0.05f, 0.05f, 0.05f),
                    MinSize = 0.2f,
                    MaxSize = 0.4f,
                    GravityEffect = -0.01f,
                    LifeLength = 4f,
                    MinQuantity = 1,
                    AddQuantity = 0,
                    ShouldDieInLiquid = false,
                    WithTerrainCollision = false,
                    ParticleModel = EnumParticleModel.Quad,
                    Color = particleColor,
                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f),
                    SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.3f)
                });
            }

            // Central pulsing glow
            if (rand.NextDouble() < 0.4)
            {
                // The glow appears in about 40 percent of ticks and starts in a narrow core 0.2
                // blocks wide. It picks from its own smaller palette rather than the portal
                // colors, and it shrinks over its life while its opacity drops fastest of all the
                // groups.
                double offsetX = pos.X + 0.4 + rand.NextDouble() * 0.2;
                double offsetY = pos.Y + 0.3 + rand.NextDouble() * 0.7;
                double offsetZ = pos.Z + 0.4 + rand.NextDouble() * 0.2;
                
                int[] brightColors = new int[]
                {
                    ColorUtil.ToRgba(255, 100, 200, 255),
                    ColorUtil.ToRgba(255, 215, 0, 255),
                    ColorUtil.ToRgba(255, 0, 255, 255),
                };
                
                manager.Spawn(new SimpleParticleProperties
                {
                    MinPos = new Vec3d(offsetX, offsetY, offsetZ),
                    AddPos = new Vec3d(0.02, 0.02, 0.02),
                    MinVelocity = new Vec3f(-0.05f, 0.02f, -0.05f),
                    AddVelocity = new Vec3f(0.1f, 0.06f, 0.1f),
                    MinSize = 0.1f,
                    MaxSize = 0.2f,
                    GravityEffect = 0f,
                    LifeLength = 2f,
                    MinQuantity = 1,
                    AddQuantity = 0,
                    ShouldDieInLiquid = false,
                    WithTerrainCollision = false,
                    ParticleModel = EnumParticleModel.Quad,
                    Color = brightColors[rand.Next(brightColors.Length)],
                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -2.5f),
                    SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.05f)
                });
            }

            // Large ethereal swirls occasionally
            if (rand.NextDouble() < 0.15)
            {
                // Large swirls appear in about 15 percent of ticks and start from the block's
                // center. They are the biggest and longest-lived particles, spread up to 0.3
                // blocks, and drift upward under negative gravity.
                double offsetX = pos.X + 0.5;
                double offsetY = pos.Y + 0.5 + rand.NextDouble() * 0.5;
                double offsetZ = pos.Z + 0.5;
                
                float velX = -0.2f + (float)rand.NextDouble() * 0.4f;
                float velZ = -0.2f + (float)rand.NextDouble() * 0.4f;
                
                manager.Spawn(new SimpleParticleProperties
                {
                    MinPos = new Vec3d(offsetX, offsetY, offsetZ),
                    AddPos = new Vec3d(0.3, 0.2, 0.3),
                    MinVelocity = new Vec3f(velX, 0.05f, velZ),
                    AddVelocity = new Vec3f(0.1f, 0.1f, 0.1f),
                    MinSize = 0.5f,
                    MaxSize = 0.9f,
                    GravityEffect = -0.02f,
                    LifeLength = 5f,
                    MinQuantity = 1,
                    AddQuantity = 0,
                    ShouldDieInLiquid = false,
                    WithTerrainCollision = false,
                    ParticleModel = EnumParticleModel.Quad,
                    Color = originalColors[rand.Next(originalColors.Length)],
                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.8f),
                    SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.4f)
                });
            }
        }
    }
}
