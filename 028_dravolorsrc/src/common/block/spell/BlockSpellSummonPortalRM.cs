/*
 * Runs a gateway spell block that, on the server, teleports any player standing in it to that
 * player's spawn position and then puts a cooldown status effect on the player. While that effect
 * is active every gateway ignores the player, because the check reads the player's effects rather
 * than anything stored on the block. Only variants whose code path contains -permanent- drop items
 * when broken. On the client the block spawns light particles on every particle tick.
 */
using dravolor.src.common.blockentity.spell;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.common.block.spell
{
    /// <summary>
    /// Represents the BlockSpellSummonPortalRM class.
    /// </summary>
    public class BlockSpellSummonPortalRM : Block
    {
        /// <summary>
        /// Represents the name of the BlockSpellSummonPortalRM class.
        /// </summary>
        public static string NAME { get; } = "BlockSpellSummonPortalRM";

        /// <summary>
        /// The particle system used for the portal effects.
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

        /// <summary>
        /// The StatusEffects class is responsible for handling status effects in the RM system.
        /// </summary>
        private readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();

        /// <summary>
        /// Scratch dictionary handed to ApplyStatusEffect and cleared before each use. It lives on
        /// the block object, so it is one instance shared by every placed gateway of this block
        /// type.
        /// </summary>
        public Dictionary<string, float> dic = new Dictionary<string, float>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BlockSpellSummonPortalRM"/> class.
        /// </summary>
        public BlockSpellSummonPortalRM()
        {
        }

        /// <summary>
        /// Called when the game is loaded.
        /// </summary>
        /// <param name="api">The core API.</param>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // Particle templates are set up on both sides before the particle tick spawns from
            // them.
            this.ParticleSystem.InitEntityParticles();
        }

        /// <summary>
        /// Retrieves information about the held item.
        /// </summary>
        /// <param name="inSlot">The slot containing the held item.</param>
        /// <param name="dsc">The StringBuilder to store the information.</param>
        /// <param name="world">The world accessor.</param>
        /// <param name="withDebugInfo">Specifies whether to include debug information.</param>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Called when a player interacts with a block.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="byPlayer">The player who triggered the interaction.</param>
        /// <param name="blockSel">The block selection.</param>
        /// <returns>True if the interaction was successful, otherwise false.</returns>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        /// <summary>
        /// Called when an entity is inside the block.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="entity">The entity inside the block.</param>
        /// <param name="pos">The position of the block.</param>
        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
            if (entity == null) {
                return;
            }

            // Only players are teleported; items and creatures pass through untouched.
            if (entity is not EntityPlayer) {
                return;
            }

            EntityPlayer entityPlayer = (EntityPlayer)entity;
            // All teleport work happens on the server; on the client this method does nothing.
            if (world.Side.IsServer()) {
                IServerPlayer serverPlayer = world.PlayerByUid(entityPlayer.PlayerUID) as IServerPlayer;
                ICoreServerAPI capi = world.Api as ICoreServerAPI;

                // Check if teleportation is still in global cooldown
                if (this.StatusEffects.IsEffectActive(entityPlayer, ESpellNames.globalcooldownforgatewayteleport.ToString())) {
                    // A player still under the cooldown effect stays put, even though this method
                    // keeps firing while they stand in the block.
                    return;
                }

                // Player is able to teleport
                if (entityPlayer.World.Side == EnumAppSide.Server) {
                    // The sound plays at the gateway's block position before the teleport, so it
                    // is heard where the player left rather than where they arrive.
                    entityPlayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/effects/instant-transmission.ogg"), pos.X, pos.Y, pos.Z, null, 1f, 8, 1);
                }

                // The player is moved to the position returned by their own GetSpawnPosition, with
                // XYZ giving the coordinates that TeleportTo takes.
                serverPlayer.Entity.TeleportTo(serverPlayer.GetSpawnPosition(false).XYZ);

                this.dic.Clear();
                // The cooldown is applied after the teleport, with a duration argument of 15 and
                // an empty parameter dictionary. Until it ends, the check above makes every
                // gateway skip this player.
                this.StatusEffects.ApplyStatusEffect(entityPlayer, this.dic, "dravolor", 15, ESpellNames.globalcooldownforgatewayteleport.ToString());

                this.SpawnParticlesForPortal(entityPlayer, pos);
                this.SpawnParticlesForPlayer(entityPlayer, pos);
            }
        }

        /// <summary>
        /// Retrieves the drops for a block when it is broken.
        /// </summary>
        /// <param name="world">The world where the block is located.</param>
        /// <param name="pos">The position of the block.</param>
        /// <param name="byPlayer">The player who broke the block.</param>
        /// <param name="dropQuantityMultiplier">The multiplier for the quantity of drops.</param>
        /// <returns>An array of ItemStacks representing the drops for the block.</returns>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Only variants with -permanent- in their code path give their normal drops. All
            // others return null and leave nothing behind when broken.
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
        /// Gets the selection color for the specified position.
        /// </summary>
        /// <param name="capi">The ICoreClientAPI instance.</param>
        /// <param name="pos">The position.</param>
        /// <returns>The selection color.</returns>
        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            // Returns red 0, green 100, blue 255 and alpha 0 as the outline colour.
            return new Vec4f(0, 100f, 255f, 0);
        }

        /// <summary>
        /// Determines whether the block should receive client particle ticks.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="player">The player to update particles for.</param>
        /// <param name="pos">The position of the block.</param>
        /// <param name="isWindAffected">Whether the particles are affected by wind.</param>
        /// <returns>True if the block should receive client particle ticks; otherwise, false.</returns>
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
        /// <param name="pos">The position of the block.</param>
        /// <param name="windAffectednessAtPos">The wind affectedness at the position.</param>
        /// <param name="secondsTicking">The number of seconds ticking.</param>
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
            // Spawns light-processing particles after the base tick on every client particle tick,
            // passing 0.7 as the last argument.
            this.ParticleSystem.SpawnParticleNexusLightProcessing(manager, api.World, pos, true, 0.7f);
        }

        /// <summary>
        /// Spawns particles for a portal.
        /// </summary>
        /// <param name="player">The player.</param>
        /// <param name="pos">The position of the block.</param>
        public void SpawnParticlesForPortal(EntityPlayer player, BlockPos pos)
        {
        }

        /// <summary>
        /// Spawns particles for the player at the specified position.
        /// </summary>
        /// <param name="player">The player.</param>
        /// <param name="pos">The position.</param>
        public void SpawnParticlesForPlayer(EntityPlayer player, BlockPos pos)
        {
        }
    }
}
