/*
 * Runs a void vault spell block that shows light-processing particles on every client particle
 * tick. It gives its normal drops only when its variant code path contains -permanent-. Entities
 * standing inside it are left alone, and interaction and held item info go straight to the base
 * block.
 */
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.block.spell
{
    /// <summary>
    /// Represents the BlockSpellSummonVoidVaultRM class.
    /// </summary>
    public class BlockSpellSummonVoidVaultRM : Block
    {
        /// <summary>
        /// Represents the name of the BlockSpellSummonVoidVaultRM class.
        /// </summary>
        public static string NAME { get; } = "BlockSpellSummonVoidVaultRM";

        /// <summary>
        /// Particle helper for the vault. It is initialised in OnLoaded, which has to happen before
        /// the particle tick spawns anything from it.
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

        /// <summary>
        /// Represents the BlockSpellSummonVoidVaultRM class.
        /// </summary>
        public BlockSpellSummonVoidVaultRM()
        {
        }

        /// <summary>
        /// Called when the game has loaded.
        /// </summary>
        /// <param name="api">The ICoreAPI instance.</param>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // Runs on both sides after the base load, so the particle system is ready before any
            // client particle tick fires.
            this.ParticleSystem.InitEntityParticles();
        }

        /// <summary>
        /// Retrieves information about the item held in the player's hand.
        /// </summary>
        /// <param name="inSlot">The item slot containing the held item.</param>
        /// <param name="dsc">The StringBuilder to append the information to.</param>
        /// <param name="world">The world accessor.</param>
        /// <param name="withDebugInfo">Specifies whether to include debug information.</param>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Called when a block interaction starts.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="byPlayer">The player who triggered the interaction.</param>
        /// <param name="blockSel">The block selection.</param>
        /// <returns>True if the interaction was handled; otherwise, false.</returns>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        /// <summary>
        /// Gets the drops for a block when it is broken.
        /// </summary>
        /// <param name="world">The world where the block is located.</param>
        /// <param name="pos">The position of the block.</param>
        /// <param name="byPlayer">The player who triggered the drops.</param>
        /// <param name="dropQuantityMultiplier">The multiplier for the drop quantity.</param>
        /// <returns>The drops for the block.</returns>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Temporary variants drop nothing and return null rather than an empty array. Only
            // code paths containing -permanent- fall back to the base block's drops.
            if (Code.Path.Contains("-permanent-"))
            {
                return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Handles the event when an entity enters a block.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="entity">The entity that entered the block.</param>
        /// <param name="pos">The position of the block.</param>
        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
            // Null entities leave at once, and so do entities that are not players.
            if (entity == null)
            {
                return;
            }

            if (entity is not EntityPlayer)
            {
                return;
            }
        }

        /// <summary>
        /// Gets the selection color for the specified position.
        /// </summary>
        /// <param name="capi">The ICoreClientAPI instance.</param>
        /// <param name="pos">The position.</param>
        /// <returns>The selection color.</returns>
        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            // The outline uses the same red, green and blue values as the gateway block, but with
            // an alpha of 255 instead of 0.
            return new Vec4f(0, 100f, 255f, 255);
        }

        /// <summary>
        /// Determines whether the block should receive client particle ticks.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="player">The player to update particles for.</param>
        /// <param name="pos">The block position.</param>
        /// <param name="isWindAffected">Determines if the particles are wind affected.</param>
        /// <returns>True if the block should receive client particle ticks, false otherwise.</returns>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            bool test = base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
            isWindAffected = false;
            // Always returns true, so particle ticks are requested whatever the base class
            // decides, and they are marked as not wind affected.
            return true;
        }

        /// <summary>
        /// Called when an async client particle tick occurs.
        /// </summary>
        /// <param name="manager">The async particle manager.</param>
        /// <param name="pos">The position.</param>
        /// <param name="windAffectednessAtPos">The wind affectedness at the position.</param>
        /// <param name="secondsTicking">The number of seconds ticking.</param>
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
            // Spawns the same light-processing particles as the gateway block, with 0.7 as the
            // last argument, after the base tick on every client particle tick.
            this.ParticleSystem.SpawnParticleNexusLightProcessing(manager, api.World, pos, true, 0.7f);
        }
    }
}
