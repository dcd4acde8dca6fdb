/*
 * Adds a cube particle effect to resin log blocks, on the client only. Once assets are finalized,
 * it walks every loaded block, picks those whose code matches the wildcard pattern, and appends
 * one shared particle definition to each block's particle list, so any particles the block already
 * had are kept.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Client;

namespace BarkBeetleParticles
{
    public class BarkBeetleParticlesMod : ModSystem
    {
        /// <summary>
        /// The asterisk lets this one pattern match every block whose code begins with log-resin-.
        /// </summary>
        private static readonly string[] TargetBlockCodes = new[] { "log-resin-*" };

        /// <summary>
        /// One instance is shared by every matching block, so a change to it would show on all of
        /// them at once. Gravity and wind are zeroed and terrain collision is off, so particles
        /// move only by their own velocity.
        /// </summary>
        private static readonly AdvancedParticleProperties BarkBeetleProps = new AdvancedParticleProperties
        {
            HsvaColor = new[]
            {
                new NatFloat(210, 0, EnumDistribution.UNIFORM),  // h
                new NatFloat(67, 0, EnumDistribution.UNIFORM),   // s
                new NatFloat(12, 5f, EnumDistribution.UNIFORM),  // v, with fluctuation
                new NatFloat(255, 0, EnumDistribution.UNIFORM),  // a
            },
            GravityEffect = NatFloat.createUniform(0, 0),
            PosOffset = new NatFloat[]
            {
                new NatFloat(0f, 1f, EnumDistribution.UNIFORM),    // X
                new NatFloat(-1f, 0f, EnumDistribution.UNIFORM),   // Y
                new NatFloat(0f, 1f, EnumDistribution.UNIFORM),    // Z
            },
            Velocity = new NatFloat[]
            {
                new NatFloat(0.01f, 0, EnumDistribution.UNIFORM),     // X
                new NatFloat(0, 0.05f, EnumDistribution.UNIFORM),     // Y
                new NatFloat(0.01f, 0, EnumDistribution.UNIFORM),     // Z
            },
            Quantity = NatFloat.createUniform(0, 0.07f),
            Size = new NatFloat(1.0f, 0.05f, EnumDistribution.UNIFORM),
            SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, -0.05f),  // Shrinks over lifetime
            LifeLength = new NatFloat(5f, 5f, EnumDistribution.UNIFORM),
            TerrainCollision = false,
            ParticleModel = EnumParticleModel.Cube,
            WindAffectednes = 0.0f
        };

        public override void AssetsFinalize(ICoreAPI api)
        {
            // Particle properties only affect rendering, so the server leaves its blocks
            // unchanged.
            if (api.Side != EnumAppSide.Client) return;
            foreach (var block in api.World.Blocks)
            {
                if (block.WildCardMatch(TargetBlockCodes))
                {
                    // Enumerable.Append throws on a null source, so a block without particles gets
                    // an empty array first.
                    if (block.ParticleProperties == null)
                        block.ParticleProperties = Array.Empty<AdvancedParticleProperties>();

                    // Existing entries keep their order, and this definition goes at the end of
                    // the array.
                    block.ParticleProperties = block.ParticleProperties.Append(BarkBeetleProps).ToArray();
                }
            }
            // Written once per load, after every block has been checked.
            api.Logger.Notification("BarkBeetleParticles: Updated to fewer, larger, centered 3D particles (no wind).");
        }
    }
}
