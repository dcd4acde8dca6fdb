/*
 * Copies call arguments into packet objects and hands them to the two static channels on
 * NetworkHandlerRM, the only shared state here, which must be assigned before any method runs.
 * Each method checks world.Side first. Client-gated methods send one packet to the server through
 * clientChannel. Server-gated ones either send to chosen players or broadcast through
 * serverChannel with an array of players to skip. The world-taking Run and TryRun wrappers repeat
 * the side check and forward to a SendPacket method, and a call made on the wrong side returns
 * silently with nothing sent.
 */
namespace dravolor.src.system
{
    using dravolor.src.common.entity;
    using dravolor.src.system.enums;
    using dravolor.src.system.enums.companions;
    using System.Linq;
    using Vintagestory.API.Common;
    using Vintagestory.API.Common.Entities;
    using Vintagestory.API.MathTools;
    using Vintagestory.API.Server;

    /// <summary>
    /// Has no fields and only static members, so nothing is kept between calls. Each method builds
    /// its packet from its own arguments and sends it at once, and calls need no particular order
    /// among themselves.
    /// </summary>
    public partial class RMHelpers
    {
        #region Main Particle Spawning Networking

        //
        // Summary:
        //      Sends a spell effect particle packet to nearby connected clients so the visual effect is
        //      replicated on their side.
        // Logic:
        //      - Builds a shared "shader world effect" network packet from the provided world position,
        //        dimension, effect type, colors, scale, and duration values.
        //      - Returns immediately unless the world is valid, running on the server side, and the effect
        //        position is non-null.
        //      - Collects only online players who are in the same dimension and within the specified range
        //        of the effect position, then sends the packet once per matching player.
        // Params:
        //      world - World accessor used to resolve the current server/client-side context and online players.
        //      position - World position where the visual effect should originate.
        //      dimension - Dimension identifier used to restrict which players receive the packet.
        //      effectType - Shader-world effect type that determines which visual behavior to replicate client-side.
        //      primaryColor - Primary RGBA color multiplier sent to the client.
        //      secondaryColor - Secondary RGBA color multiplier sent to the client.
        //      durationMilliseconds - Lifetime of the visual effect in milliseconds. Default is 3000.
        //      scale - Client-side scale multiplier applied to the displayed effect. Default is 1.
        //      range - Maximum player-to-position distance allowed for packet delivery. Default is 64 blocks.
        //
        // Returns:
        //      Nothing
        public static void SendPacketShaderWorldEffect(
            IWorldAccessor world,
            Vec3d position,
            int dimension,
            EShaderWorldEffectType effectType,
            Vec4f primaryColor,
            Vec4f secondaryColor,
            float durationMilliseconds = 3000,
            float scale = 1,
            float range = 64f)
        {
            // The guard rejects a missing world or position before position.X, Y and Z are read,
            // since reading them would throw. primaryColor and secondaryColor must be non-null,
            // because all four of their components are read while the packet is built below.
            if (world == null || world.Side != EnumAppSide.Server || position == null)
                return;

            // One packet instance can be reused for every matching player.
            PCShaderWorldEffectRM recipient = new PCShaderWorldEffectRM
            {
                inputDoublePosX = position.X,
                inputDoublePosY = position.Y,
                inputDoublePosZ = position.Z,

                inputIntDimension = dimension,

                inputEnumEffectType = effectType,
                inputFloatDurationMilliseconds = durationMilliseconds,
                inputFloatScale = scale,

                inputFloatPrimaryRed = primaryColor.X,
                inputFloatPrimaryGreen = primaryColor.Y,
                inputFloatPrimaryBlue = primaryColor.Z,
                inputFloatPrimaryAlpha = primaryColor.W,

                inputFloatSecondaryRed = secondaryColor.X,
                inputFloatSecondaryGreen = secondaryColor.Y,
                inputFloatSecondaryBlue = secondaryColor.Z,
                inputFloatSecondaryAlpha = secondaryColor.W,
            };

            // Filter players by dimension and radius before sending the packet.
            foreach (IPlayer playerBase in world.AllOnlinePlayers)
            {
                // A null entry in the player list, or a player with no entity, is skipped here, so
                // the Pos reads in the next checks never dereference null.
                if (playerBase?.Entity == null)
                    continue;

                // The test is against the dimension argument, not a value taken from position, so
                // the caller must pass the dimension the position lies in. A player at the same
                // coordinates in another dimension receives nothing.
                if (playerBase.Entity.Pos.Dimension != dimension)
                    continue;

                // Squared distances avoid a square root. With the default range 64 the limit is
                // 4096. A player 30 and 40 blocks off on two axes (900 + 1600 = 2500) receives the
                // packet, and one 60 and 30 off (3600 + 900 = 4500) does not. A player exactly 64
                // away (4096) is still included, because the test is strictly greater-than.
                if (playerBase.Entity.Pos.XYZ.SquareDistanceTo(position) > (range * range))
                    continue;

                // The pattern match yields the IServerPlayer that serverChannel.SendPacket needs
                // as a target. An entry that is not a server player is passed over without any
                // message.
                if (playerBase is IServerPlayer player)
                {
                    // One send per matching player, all sharing the packet built above. If no
                    // player passes the three filters, the loop ends and nothing is sent at all.
                    NetworkHandlerRM.serverChannel.SendPacket(recipient, player);
                }
            }
        }

        //
        // Summary:
        //      Sends a spell effect particle packet that also carries an explicit yaw value to nearby
        //      connected clients.
        // Logic:
        //      - Builds the same base shader-world-effect packet as the non-yaw variant, but also includes
        //        the supplied yaw so the client can orient the rendered effect.
        //      - Returns immediately unless the world is valid, running on the server side, and the effect
        //        position is non-null.
        //      - Sends the packet only to online players in the same dimension who are within the configured
        //        range of the effect position.
        // Params:
        //      world - World accessor used to resolve the current server/client-side context and online players.
        //      position - World position where the visual effect should originate.
        //      yaw - Orientation value in radians or game-specific yaw units expected by the client renderer.
        //      dimension - Dimension identifier used to restrict which players receive the packet.
        //      effectType - Shader-world effect type that determines which visual behavior to replicate client-side.
        //      primaryColor - Primary RGBA color multiplier sent to the client.
        //      secondaryColor - Secondary RGBA color multiplier sent to the client.
        //      durationMilliseconds - Lifetime of the visual effect in milliseconds. Default is 3000.
        //      scale - Client-side scale multiplier applied to the displayed effect. Default is 1.
        //      range - Maximum player-to-position distance allowed for packet delivery. Default is 64 blocks.
        //
        // Returns:
        //      Nothing
        public static void SendPacketShaderWorldEffectWithYaw(
            IWorldAccessor world,
            Vec3d position,
            float yaw,
            int dimension,
            EShaderWorldEffectType effectType,
            Vec4f primaryColor,
            Vec4f secondaryColor,
            float durationMilliseconds = 3000,
            float scale = 1,
            float range = 64f)
        {
            // Same guard as the yaw-less variant. The two colors must likewise be non-null, since
            // their X, Y, Z and W are read while the packet is built.
            if (world == null || world.Side != EnumAppSide.Server || position == null)
                return;

            // Differs from the yaw-less packet only by inputFloatPosYaw. The yaw-less variant
            // never assigns that field, so its packets carry whatever value the packet type starts
            // that field with.
            PCShaderWorldEffectRM recipient = new PCShaderWorldEffectRM()
            {
                inputDoublePosX = position.X,
                inputDoublePosY = position.Y,
                inputDoublePosZ = position.Z,

                inputIntDimension = dimension,

                inputFloatPosYaw = (float)yaw,

                inputEnumEffectType = effectType,
                inputFloatDurationMilliseconds = durationMilliseconds,
                inputFloatScale = scale,

                inputFloatPrimaryRed = primaryColor.X,
                inputFloatPrimaryGreen = primaryColor.Y,
                inputFloatPrimaryBlue = primaryColor.Z,
                inputFloatPrimaryAlpha = primaryColor.W,

                inputFloatSecondaryRed = secondaryColor.X,
                inputFloatSecondaryGreen = secondaryColor.Y,
                inputFloatSecondaryBlue = secondaryColor.Z,
                inputFloatSecondaryAlpha = secondaryColor.W,
            };

            // Player selection mirrors the yaw-less variant step for step. A change to the
            // selection rules has to be made in both methods, or the two senders reach different
            // audiences.
            foreach (IPlayer playerBase in world.AllOnlinePlayers)
            {
                // Skips null entries and players without an entity before any Pos access below.
                if (playerBase?.Entity == null)
                    continue;

                // The match is against the dimension argument, so position and dimension must
                // describe the same place for the right players to be found.
                if (playerBase.Entity.Pos.Dimension != dimension)
                    continue;

                // Same squared test as the yaw-less variant. With range 32 the limit is 1024, so a
                // player at distance 32 (1024) is included and one at distance 33 (1089) is not.
                if (playerBase.Entity.Pos.XYZ.SquareDistanceTo(position) > (range * range))
                    continue;

                // Only server-side player objects can be addressed by serverChannel.SendPacket, so
                // any other entry is left out.
                if (playerBase is IServerPlayer player)
                {
                    // The same packet object goes to every matching player, each receiving an
                    // identical yaw, color, scale and duration.
                    NetworkHandlerRM.serverChannel.SendPacket(recipient, player);
                }
            }
        }

        #endregion Main Particle Spawning Networking

        #region RMFamiliar Main Networking

        //
        // Summary:
        //      Sends a companion rename packet from the client to the server.
        // Logic:
        //      - Builds a companion-rename packet containing the companion entity id, the persistent
        //        companion uid, and the player-entered replacement name.
        //      - Returns immediately unless the world is valid, running on the client side, and the supplied
        //        companion identifying values and name are valid.
        //      - Sends the packet to the configured server channel.
        // Params:
        //      world - World accessor used to resolve the current client-side context.
        //      companionEntityID - Runtime entity id of the companion being renamed.
        //      companionUID - Persistent companion identifier used by the server to locate the record.
        //      companionName - Replacement display name entered by the player.
        //
        // Returns:
        //      Nothing
        public static void SendPacketCompanionRename(
            IWorldAccessor world,
            long companionEntityID,
            string companionUID,
            string companionName)
        {
            // All inputs are checked before any packet is built. Entity id 0 or any negative id is
            // refused, and so is a uid or name that is null, empty or only whitespace such as "
            // ". A name with surrounding spaces such as " Rex " still passes and is sent
            // unchanged, because nothing here trims it.
            if (world == null ||
                !world.Side.IsClient() ||
                companionEntityID <= 0 ||
                string.IsNullOrWhiteSpace(companionUID) ||
                string.IsNullOrWhiteSpace(companionName))
            {
                // Returning here means the server never sees the rename request, and the caller
                // gets no signal that its input was refused.
                return;
            }

            // The runtime entity id and the persistent uid travel together in one packet. The name
            // is placed in it exactly as passed.
            NetworkHandlerRM.clientChannel.SendPacket(new PCCompanionRenameRM
            {
                inputLongCompanionEntityID = companionEntityID,
                inputStringCompanionUID = companionUID,
                inputStringCompanionName = companionName
            });
        }

        //
        // Summary:
        //      Sends a companion buff add/refresh packet from the server to the owning player.
        // Logic:
        //      - Builds a companion-buff packet containing the companion entity id, persistent companion
        //        uid, buff effect id, and buff duration.
        //      - Returns immediately unless the world is valid, the companion reference exists, and the
        //        world side is the server.
        //      - Sends the packet only to the player that currently owns this companion.
        // Params:
        //      world - World accessor used to resolve the current server/client-side context and owning player.
        //      companion - Companion entity whose owning player should receive the buff update.
        //      effectId - Buff effect identifier that should be added or refreshed client-side.
        //      duration - Buff duration value in seconds.
        //
        // Returns:
        //      Nothing
        public static void SendPacketCompanionBuffAddOrRefresh(
            IWorldAccessor world,
            EntityCompanionRM companion,
            string effectId,
            float duration)
        {
            // Null checks come first, so the side test and the owner lookup below never
            // dereference a missing world or companion.
            if (world == null || companion == null)
                return;

            // This status handler is server-driven, so we ignore client invocation.
            if (world.Side != EnumAppSide.Server)
                return;

            // The recipient is found through the companion's OwnerPlayerUID, so only the owner's
            // client is told about the buff. The as-cast yields null when the lookup returns
            // nothing or returns a player object that is not an IServerPlayer.
            IServerPlayer player = world.PlayerByUid(companion.OwnerPlayerUID) as IServerPlayer;
            // When the owner cannot be resolved, the update is dropped, not kept for later. No
            // check applies to effectId or duration; both are sent as given.
            if (player == null)
                return;

            // This update runs from the server to the owner. Removal, in
            // SendPacketCompanionBuffRemove, runs from the client to the server, so adding and
            // removing a buff travel in opposite directions.
            NetworkHandlerRM.serverChannel.SendPacket(new PCCompanionBuffAddOrRefresh
            {
                CompanionEntityId = companion.EntityId,
                CompanionUID = companion.CompanionUID,
                EffectId = effectId,
                Duration = duration
            },
            player);
        }

        //
        // Summary:
        //      Sends a companion buff removal packet from the client to the server.
        // Logic:
        //      - Builds a companion-buff-removal packet containing the companion entity id, persistent
        //        companion uid, and the buff effect id that should be removed.
        //      - Returns immediately unless the world is valid, the companion reference exists, and the
        //        world side is the client.
        //      - Sends the packet to the configured server channel.
        // Params:
        //      world - World accessor used to resolve the current client-side context.
        //      companion - Companion entity whose buff should be removed.
        //      effectID - Buff effect identifier to remove from the companion's tracked buff state.
        //
        // Returns:
        //      Nothing
        public static void SendPacketCompanionBuffRemove(
            IWorldAccessor world,
            EntityCompanionRM companion,
            string effectID)
        {
            // Unlike the add path, this one also refuses a null, empty or whitespace effect id, so
            // a blank removal request never leaves the client.
            if (world == null || companion == null || world.Side != EnumAppSide.Client || string.IsNullOrWhiteSpace(effectID))
                return;

            // EntityId and CompanionUID are read from the companion at call time, so the packet
            // identifies the companion as it is at the moment the removal is requested.
            NetworkHandlerRM.clientChannel.SendPacket(new PCCompanionBuffRemove
            {
                inputLongCompanionEntityID = companion.EntityId,
                inputStringCompanionUID = companion.CompanionUID,
                inputStringEffectID = effectID
            });
        }

        //
        // Summary:
        //      Sends a companion command packet from the client to the server.
        // Logic:
        //      - Only runs when the current world reports the client side.
        //      - Builds a PCCompanionCommands payload using the provided enum command value.
        //      - Sends the packet through the shared client network channel so the server can dispatch the
        //        command to the player's tracked companion entity.
        // Params:
        //      world - World accessor used to determine whether this call is happening on the client side.
        //      inputEnumCommandIn - Companion command enum value that should be transmitted to the server.
        //
        // Returns:
        //      Nothing
        public static void SendPacketCompanionCommands(IWorldAccessor world, ECompanionCommand inputEnumCommandIn)
        {
            // world must be non-null here, since Side is read without a prior check. Off the
            // client the command is dropped without notice.
            if (world.Side.IsClient())
            {
                // The packet carries only the command value. Unlike the rename and buff packets,
                // it includes no companion entity id or uid.
                NetworkHandlerRM.clientChannel.SendPacket(new PCCompanionCommands
                {
                    inputEnumCommand = inputEnumCommandIn
                });
            }
        }

        #endregion RMFamiliar Main Networking

        #region Cancelled Spell Casting Networking
        //
        // Summary:
        //      Sends a packet from the client telling the server to stop the player's active casting session.
        // Logic:
        //      - Returns immediately unless the current world is running on the client side.
        //      - Builds a PCSpellCastCancelled packet containing the entity id so the server can resolve
        //        the correct player and cancel their active spell cast.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      player - The player whose spell cast should be cancelled; only their entity id is used.
        //
        // Returns:
        //      Nothing
        public static void SendPacketSpellCastCancelled(IWorldAccessor world, EntityPlayer player)
        {
            // Both world and player must be non-null, since world.Side and player.EntityId are
            // read directly.
            if (world.Side != EnumAppSide.Client)
                return;

            // Only the entity id is sent, so nothing else about the cast travels with the
            // cancellation.
            NetworkHandlerRM.clientChannel.SendPacket(new PCSpellCastCancelled()
            {
                inputLongEntityId = player.EntityId
            });
        }
        #endregion Cancelled Spell Casting Networking

        #region Particle Block Spawning Networking

        //
        // Summary:
        //      Sends a particle-spawning packet from the server to connected clients.
        // Logic:
        //      - Returns immediately unless the current world is running on the server side.
        //      - Delegates to SendPacketBlockParticleSpawning with the particle name, lifetime, and
        //        world position values.
        //      - Passes null for the excluded-player array, so the packet goes to every connected player.
        // Params:
        //      worldIn - The shared world accessor whose Side is used to guard this call to server-only execution.
        //      xIn - World X position where the particle should spawn.
        //      yIn - World Y position where the particle should spawn.
        //      zIn - World Z position where the particle should spawn.
        //      particlenamesIn - Name of the particle asset/class the client should instantiate.
        //      particlelifeIn - Lifetime value forwarded to the client-side particle renderer.
        //
        // Returns:
        //      Nothing
        public static void RunBlockParticleSpawning(
            IWorldAccessor worldIn, 
            double xIn, double yIn, double zIn,
            string particlenamesIn, float particlelifeIn)
        {
            // The same side check runs again inside SendPacketBlockParticleSpawning, so both
            // layers must pass for the packet to go out.
            if (worldIn.Side.IsServer())
            {
                // Picks the six-argument overload, the one that also fills the particle name and
                // lifetime fields, not just the position.
                SendPacketBlockParticleSpawning(
                    worldIn,
                    xIn, yIn, zIn,
                    null,
                    particlenamesIn,
                    particlelifeIn);
            }
        }

        //
        // Summary:
        //      Convenience overload that broadcasts a block-particle packet for a specific player's entity.
        // Logic:
        //      - Skips execution if the supplied EntityPlayer is null or the world isn't on the server side.
        //      - Resolves the IServerPlayer that corresponds to the source entity.
        //      - Builds a list containing every server player, removes the originator, then delegates to
        //        SendPacketBlockParticleSpawning, which excludes the players in that list from the broadcast.
        // Params:
        //      playerIn - The player whose entity is being used as the particle source.
        //      x - World X position where the particle should spawn.
        //      y - World Y position where the particle should spawn.
        //      z - World Z position where the particle should spawn.
        //
        // Returns:
        //      Nothing
        public static void RunBlockParticleSpawning(EntityPlayer playerIn, double x, double y, double z)
        {
            // The null test comes first and && stops evaluation, so a null playerIn never reaches
            // the playerIn.World.Side read.
            if (playerIn != null && playerIn.World.Side.IsServer())
            {
                // Finds the player object that matches the entity's uid. It is the value removed
                // from the copied list below.
                IServerPlayer sourceSender = playerIn.World?.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
                // Server.Players is reached through the entity's Api cast to ICoreServerAPI,
                // because that member exists only on the server API.
                ICoreServerAPI sapi = playerIn.Api as ICoreServerAPI;

                // ToList makes a fresh list, so the removals below edit this copy and leave the
                // server's own player collection untouched.
                var tempconnectedplayer = sapi.Server.Players.ToList();
                foreach (IServerPlayer players in playerIn.Api.World.AllOnlinePlayers)
                {
                    // Remove deletes only the first equal entry. Once the source is gone, Contains
                    // returns false, so the source is removed at most once however many passes
                    // run.
                    if (tempconnectedplayer.Contains(sourceSender))
                    {
                        tempconnectedplayer.Remove(sourceSender);
                    }
                }

                // ToArray turns the remaining list into the array type the next call takes. With
                // online players A, B and C and source B, the array holds A and C.
                IServerPlayer[] newtempplayerset = tempconnectedplayer.ToArray();

                // Calls the position-only overload, so the particle name and lifetime fields of
                // this packet are not assigned.
                SendPacketBlockParticleSpawning(
                    playerIn.World,
                    x, y, z,
                    newtempplayerset);
           }
        }

        //
        // Summary:
        //      Sends a particle-spawning packet (with explicit particle name and lifetime) to connected
        //      clients.
        // Logic:
        //      - Returns immediately unless the current world is running on the server side.
        //      - Builds a PCBlockParticleSpawning packet containing the particle name, lifetime, and
        //        world position values.
        //      - Broadcasts the packet to every connected player except those in tempconnectedplayerIn.
        // Params:
        //      worldIn - The shared world accessor whose Side is used to guard this call to server-only execution.
        //      xIn - World X position where the particle should spawn.
        //      yIn - World Y position where the particle should spawn.
        //      zIn - World Z position where the particle should spawn.
        //      tempconnectedplayerIn - Optional list of server players to exclude;
        //                              pass null to broadcast to everyone.
        //      particlenameIn - Name of the particle asset/class the client should instantiate.
        //      particlelifeIn - Lifetime value forwarded to the client-side particle renderer.
        //
        // Returns:
        //      Nothing
        public static void SendPacketBlockParticleSpawning(
            IWorldAccessor worldIn, 
            double xIn, double yIn, double zIn,
            IServerPlayer[] tempconnectedplayerIn, 
            string particlenameIn, float particlelifeIn)
        {
            // Server-only, so calls from the client have no effect. The skip array is handed
            // straight to BroadcastPacket.
            if (worldIn.Side.IsServer())
            {
                // Every field, including the position, is copied from the arguments. No dimension
                // or distance filter applies here, unlike the shader-effect senders, so the skip
                // array is the only way to narrow who receives the packet.
                NetworkHandlerRM.serverChannel.BroadcastPacket(
                new PCBlockParticleSpawning()
                {
                    inputStringParticleName = particlenameIn,
                    inputFloatParticleLife = particlelifeIn,
                    inputDoublePosX = xIn,
                    inputDoublePosY = yIn,
                    inputDoublePosZ = zIn
                }, tempconnectedplayerIn);
            }
        }

        //
        // Summary:
        //     Sends a particle-spawning packet (without explicit particle metadata) to connected
        //     clients.
        // Logic:
        //      - Returns immediately unless the current world is running on the server side.
        //      - Builds a PCBlockParticleSpawning packet containing only the world position values.
        //      - Broadcasts the packet to every connected player except those in tempconnectedplayerIn.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to server-only execution.
        //      x - World X position where the particle should spawn.
        //      y - World Y position where the particle should spawn.
        //      z - World Z position where the particle should spawn.
        //      tempconnectedplayerIn - Optional list of server players to exclude;
        //                              pass null to broadcast to everyone.
        //
        // Returns:
        //      Nothing
        public static void SendPacketBlockParticleSpawning(
            IWorldAccessor world, 
            double x, double y, double z,
            IServerPlayer[] tempconnectedplayerIn)
        {
            // The side check mirrors the named overload, so client calls are ignored here too.
            if (world.Side.IsServer())
            {
                // Only the three coordinates are set. The particle name and life fields stay at
                // the packet type's initial values.
                NetworkHandlerRM.serverChannel.BroadcastPacket(
                    new PCBlockParticleSpawning()
                    {
                        inputDoublePosX = x,
                        inputDoublePosY = y,
                        inputDoublePosZ = z,
                    }, tempconnectedplayerIn);
            }
        }
        #endregion Particle Block Spawning Networking

        #region Custom Magic Renderer Networking
        //
        // Summary:
        //      Server-side convenience wrapper that broadcasts a "custom magic renderer" command so
        //      clients start or stop a particular effect/animation on a target entity.
        // Logic:
        //      - Returns immediately unless the world is running on the server side.
        //      - Delegates to SendPacketCustomMagicRenderers passing null for the excluded-player array,
        //        which means the packet is broadcast to every connected client.
        // Params:
        //      worldIn - The shared world accessor whose Side is used to guard this call to server-only execution.
        //      entityidIn - Entity id the client effect should be attached to.
        //      starteffectIn - True if the effect should START on the target entity, false to STOP it.
        //      durationIn - Duration, in seconds, the client should keep the effect running before
        //                   clearing/completing it (relevant when starting an effect).
        //      effectcodeIn - Code/identifier string of the client-side effect to run (e.g. attack feed).
        //      spellidIn - The id of the spell this custom renderer is associated with.
        //
        // Returns:
        //      Nothing
        public static void TryRunCustomMagicRenderers(
            IWorldAccessor worldIn, 
            long entityidIn, 
            bool starteffectIn, 
            float durationIn, 
            string effectcodeIn,
            string spellidIn)
        {
            // Gate and forward only. Every argument reaches the packet unchanged, with no checks
            // on the duration or strings.
            if (worldIn.Side.IsServer())
            {
                // Effect code and spell id sit next to each other and are both strings. Swapping
                // them at a call site would still compile, but each would land in the other's
                // packet field.
                SendPacketCustomMagicRenderers(
                    worldIn,
                    entityidIn,
                    starteffectIn,
                    durationIn,
                    effectcodeIn, spellidIn,
                    null);
            }
        }

        //
        // Summary:
        //      Sends a custom-magic-renderer packet from the server to connected clients.
        // Logic:
        //      - Returns immediately unless the world is running on the server side.
        //      - Builds a PCCustomMagicRenderers packet recording which entity the effect should be
        //        applied to, whether to start or stop the effect, the effect's duration, its code,
        //        and which spell it belongs to.
        //      - Broadcasts the packet to every connected player except those in tempconnectedplayerIn.
        // Params:
        //      worldIn - The shared world accessor whose Side is used to guard this call to server-only execution.
        //      entityidIn - Entity id of the target entity to attach the effect to.
        //      starteffectIn - True = start the effect on the target, false = stop it.
        //      durationIn - Duration, in seconds, the client should keep the effect running before clearing/completing it.
        //      effectcodeIn - Code/identifier string of the client-side effect to trigger (e.g. attack feed).
        //      spellIdIn - The id of the spell the effect is associated with.
        //      tempconnectedplayerIn - Optional list of server players to exclude;
        //                              pass null to broadcast to everyone.
        //
        // Returns:
        //      Nothing
        public static void SendPacketCustomMagicRenderers(
            IWorldAccessor worldIn, 
            long entityidIn, 
            bool starteffectIn, 
            float durationIn, 
            string effectcodeIn,
            string spellIdIn,
            IServerPlayer[] tempconnectedplayerIn)
        {
            // Server-only, like the wrapper above, so a direct call from the client also does
            // nothing.
            if (worldIn.Side.IsServer())
            {
                // The packet names a target entity id, not a position, so no range or dimension
                // filter applies and every client not in the skip array receives it. The duration
                // is sent even when starteffectIn is false.
                NetworkHandlerRM.serverChannel.BroadcastPacket(
                new PCCustomMagicRenderers()
                {
                    inputLongEntityId = entityidIn,
                    inputBoolStartEffect = starteffectIn,
                    inputFloatDuration = durationIn,
                    inputStringEffectCode = effectcodeIn,
                    inputStringSpellId = spellIdIn,
                }, tempconnectedplayerIn);
            }
        }
        #endregion Custom Magic Renderer Networking

        #region Sound Networking

        //
        // Summary:
        //      Sends a send-sound-at-location packet from the client to the server.
        // Logic:
        //      - Builds a PCPlaySoundAtLocation packet containing everything the server needs to tell
        //        other clients to play a positional sound.
        //      - Only runs when world.Side is the client.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      soundIn - Sound asset/path to play.
        //      posxIn - World X coordinate where the sound should originate.
        //      posyIn - World Y coordinate where the sound should originate.
        //      poszIn - World Z coordinate where the sound should originate.
        //      pitchIn - Playback speed/pitch multiplier (1.0 = normal).
        //      rangeIn - Maximum audible range, in blocks, around the sound's origin.
        //      volumeIn - Playback volume (0.0 - 1.0).
        //
        // Returns:
        //      Nothing
        public static void SendPacketPlaySoundAtLocation(
            IWorldAccessor world, 
            string soundIn, 
            double posxIn, double posyIn, double poszIn,
        float pitchIn, float rangeIn, float volumeIn)
        {
            // world must be non-null here, as Side is read directly. On the server side the call
            // sends nothing.
            if (world.Side.IsClient())
            {
                // Pitch, range and volume are copied as given. Nothing here clamps volume to 0–1
                // or keeps range positive, so any value reaches the server exactly as passed.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlaySoundAtLocation()
                {
                    inputStringSound = soundIn,
                    inputDoublePosX = posxIn,
                    inputDoublePosY = posyIn,
                    inputDoublePosZ = poszIn,
                    inputFloatPitch = pitchIn,
                    inputFloatRange = rangeIn,
                    inputFloatVolume = volumeIn
                });
            }
        }
        #endregion Sound Networking

        #region Message Networking

        //
        // Summary:
        //      Sends a plain text-chat message packet from the client to the server, which will then
        //      forward/display the message to the appropriate recipients.
        // Logic:
        //      - Builds a PCSendMessageToPlayer packet containing the raw message string.
        //      - Only runs when world.Side is the client.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      messageIn - The message string to send to the server/other players.
        //
        // Returns:
        //      Nothing
        public static void SendPacketPlayerMessage(IWorldAccessor world, string messageIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (world.Side.IsClient())
            {
                // The raw string is sent as-is, including null or empty text. The packet names no
                // recipient.
                NetworkHandlerRM.clientChannel.SendPacket(new PCSendMessageToPlayer()
                {
                    inputMessage = messageIn
                });
            }
        }

        //
        // Summary:
        //      Sends a text-chat message packet that has a single "variable" token (e.g. an id or name)
        //      substituted into it when it's ultimately displayed/handled.
        // Logic:
        //      - Builds a PCSendMessageToPlayerWithVariable packet containing both the message template
        //        and the variable string that should replace its placeholder.
        //      - Only runs when world.Side is the client.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      messageIn - The message template string (with a placeholder for the variable).
        //      variableIn - The variable value that will be substituted into the message.
        //
        // Returns:
        //      Nothing
        public static void SendPacketPlayerMessageWithVariable(IWorldAccessor world, string messageIn, string variableIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (world.Side.IsClient())
            {
                // Template and variable travel as two separate strings. No substitution happens on
                // this side, so the placeholder is still inside inputStringMessage when the packet
                // leaves.
                NetworkHandlerRM.clientChannel.SendPacket(new PCSendMessageToPlayerWithVariable()
                {
                    inputStringMessage = messageIn,
                    inputStringVariable = variableIn
                });
            }
        }
        #endregion Message Networking

        #region Item/Block Change Networking

        //
        // Summary:
        //      Sends a client packet instructing the server to convert a block at the given world position
        //      into a different block type (e.g. consuming/transforming a block an item was used on).
        // Logic:
        //      - Builds a PCItemUseBlockChangeAndItemstackSpawn packet containing the block mod id, block
        //        name, and the world position to change.
        //      - Only runs when world.Side is the client.
        // Params:
        //      worldIn - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      modidIn - The mod id the target block belongs to.
        //      blockitemIn - The block name/code whose block state the position should be changed INTO.
        //      xIn - World X position of the block to change.
        //      yIn - World Y position of the block to change.
        //      zIn - World Z position of the block to change.
        //
        // Returns:
        //      Nothing
        public static void SendPacketItemUseBlockChangeAndItemstackSpawn(
            IWorldAccessor worldIn,
            string modidIn,
            string blockitemIn, 
            int xIn, int yIn, int zIn)
        {
            // Client-only. Called on the server, the request is dropped without notice.
            if (worldIn.Side.IsClient())
            {
                // Mod id and block name go as separate strings, and the position as whole-block
                // ints. A fractional world position must be turned into block coordinates before
                // this call.
                NetworkHandlerRM.clientChannel.SendPacket(new PCItemUseBlockChangeAndItemstackSpawn()
                {
                    inputStringModID = modidIn,
                    inputStringBlockItem = blockitemIn,
                    inputIntPosX = xIn,
                    inputIntPosY = yIn,
                    inputIntPosZ = zIn
                });
            }
        }

        //
        // Summary:
        //      Sends a client packet instructing the server to replace the player's currently held item
        //      with a specific block's item stack in the active hand slot.
        // Logic:
        //      - Builds a PCActiveHandItemSlotItemStackOverwrite packet containing the block mod id and
        //        block name of the item that should overwrite the held slot.
        //      - Only runs when world.Side is the client.
        // Params:
        //      worldIn - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      modidIn - The mod id the target block belongs to.
        //      blockitemIn - The block name/code whose item stack should replace the held item.
        //
        // Returns:
        //      Nothing
        public static void SendPacketActiveHandItemSlotItemStackOverwrite(
            IWorldAccessor worldIn,
            string modidIn,
            string blockitemIn)
        {
            // Client-only. No position or slot index travels, so this call does not choose which
            // hand slot is overwritten.
            if (worldIn.Side.IsClient())
            {
                // Carries only the mod id and block name of the replacement item.
                NetworkHandlerRM.clientChannel.SendPacket(new PCActiveHandItemSlotItemStackOverwrite()
                    {
                        inputStringModID = modidIn,
                        inputStringBlockItem = blockitemIn
                    }
                );
            }
        }

        //
        // Summary:
        //      Sends a client packet asking the server to swap an item inside a ground-storage block
        //      entity with a given block's item in the player's hand.
        // Logic:
        //      - Builds a PCSwapInventoryInGroundStorageBlockEntity packet containing the block mod id,
        //        block name, target inventory slot, and the block's world position.
        //      - Only runs when world.Side is the client.
        // Params:
        //      worldIn - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      modidIn - The mod id the target block belongs to.
        //      blockitemIn - The block name/code whose item should be put into the ground storage slot.
        //      inventorySlotIn - The inventory slot index within the ground-storage block entity to target.
        //      xIn - World X position of the ground-storage block.
        //      yIn - World Y position of the ground-storage block.
        //      zIn - World Z position of the ground-storage block.
        //
        // Returns:
        //      Nothing
        public static void SendPacketSwapInventoryInGroundStorageBlockEntity(
            IWorldAccessor worldIn,
            string modidIn,
            string blockitemIn,
            int inventorySlotIn,
            int xIn, int yIn, int zIn)
        {
            // Client-only. The slot index is not range-checked here, so a negative or oversized
            // value is sent as given.
            if (worldIn.Side.IsClient())
            {
                // Same field layout as the other block-change packets, plus inputIntInventorySlot
                // for the slot inside the ground-storage block entity.
                NetworkHandlerRM.clientChannel.SendPacket(new PCSwapInventoryInGroundStorageBlockEntity()
                {
                    inputStringModID = modidIn,
                    inputStringBlockItem = blockitemIn,
                    inputIntInventorySlot = inventorySlotIn,
                    inputIntPosX = xIn,
                    inputIntPosY = yIn,
                    inputIntPosZ = zIn
                });
            }
        }

        //
        // Summary:
        //      Sends a client packet instructing the server to transmute (change) a block at the given
        //      world position into another block, as the result of a spellcast.
        // Logic:
        //      - Builds a PCSpellTransmutationBlockChange packet containing the block mod id, block name,
        //        and world position to change.
        //      - Only runs when world.Side is the client.
        // Params:
        //      worldIn - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      modidIn - The mod id the target block belongs to.
        //      blockitemIn - The block name/code whose block state the position should be transmuted INTO.
        //      xIn - World X position of the block to transmute.
        //      yIn - World Y position of the block to transmute.
        //      zIn - World Z position of the block to transmute.
        //
        // Returns:
        //      Nothing
        public static void SendPacketSpellTransmutationBlockChange(
            IWorldAccessor worldIn,
            string modidIn,
            string blockitemIn,
            int xIn, int yIn, int zIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (worldIn.Side.IsClient())
            {
                // Same five fields as the item-use block-change packet but a different packet
                // type, so the two requests reach separate receive handlers.
                NetworkHandlerRM.clientChannel.SendPacket(new PCSpellTransmutationBlockChange()
                    {
                        inputStringModID = modidIn,
                        inputStringBlockItem = blockitemIn,
                        inputIntPosX = xIn,
                        inputIntPosY = yIn,
                        inputIntPosZ = zIn
                    }
                );
            }
        }
        #endregion Item/Block Change Networking

        #region Spell Effect Networking
        //
        // Summary:
        //      Deprecated: marked [Obsolete] and intentionally left as an empty no-op.
        // Logic:
        //      - Does nothing.
        // Params:
        //      world - Unused.
        //      blockposIn - Unused.
        //      timetoliveIn - Unused.
        //      watchedattributeIn - Unused.
        //
        // Returns:
        //      Nothing
        [System.Obsolete]
        public static void SendPacketSpellEffectBlockPos(
            IWorldAccessor world, 
            BlockPos blockposIn,
            float timetoliveIn,
            string watchedattributeIn)
        {

        }

        //
        // Summary:
        //      Deprecated: marked [Obsolete] and intentionally left as an empty no-op.
        // Logic:
        //      - Does nothing.
        // Params:
        //      world - Unused.
        //      posIn - Unused.
        //      timetoliveIn - Unused.
        //      watchedattributeIn - Unused.
        //
        // Returns:
        //      Nothing
        [System.Obsolete]
        public static void SendPacketSpellEffectVec3f(
            IWorldAccessor world, 
            Vec3f posIn,
            float timetoliveIn,
            string watchedattributeIn)
        {

        }

        //
        // Summary:
        //      Deprecated: marked [Obsolete] and intentionally left as an empty no-op.
        // Logic:
        //      - Does nothing.
        // Params:
        //      world - Unused.
        //      entityposIn - Unused.
        //      entityIdIn - Unused.
        //      timetoliveIn - Unused.
        //      watchedattributeIn - Unused.
        //      entityplayertoattachtoIn - Unused.
        //
        // Returns:
        //      Nothing
        [System.Obsolete]
        public static void SendPacketSpellEffectEntityPos(
            IWorldAccessor world, 
            EntityPos entityposIn,
            long entityIdIn,
            float timetoliveIn,
            string watchedattributeIn,
            string entityplayertoattachtoIn)
        {

        }
        #endregion Spell Effect Networking

        #region Mana Networking

        //
        // Summary:
        //      Sends a client packet telling the server to consume an amount of mana from the player and
        //      award an amount of gained experience, as the result of a spellcast.
        // Logic:
        //      - Builds a PCPlayerManaConsumed packet containing the amount of mana to consume and the
        //        amount of experience the spell cast earned.
        //      - Only runs when world.Side is the client.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      consumeamountIn - Amount of mana to deduct from the player's mana bar.
        //      expearnedIn - Amount of experience awarded for the spell cast.
        //
        // Returns:
        //      Nothing
        public static void SendPacketPlayerManaConsumed(IWorldAccessor world, int consumeamountIn, int expearnedIn = 0)
        {
            // Client-only. Neither amount is checked for sign or range here, so negative values
            // are sent as given.
            if (world.Side.IsClient())
            {
                // Mana cost and experience travel in one packet, so both values arrive together in
                // a single message, not two separate sends.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerManaConsumed()
                {
                    inputIntManaToConsume = consumeamountIn,
                    inputIntExpEarned = expearnedIn
                });
            }
        }

        //
        // Summary:
        //      Sends a client packet telling the server to replenish (restore) an amount of mana to the
        //      player.
        // Logic:
        //      - Builds a PCPlayerManaReplenished packet containing the amount of mana to restore.
        //      - Only runs when world.Side is the client.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      consumeamountIn - Amount of mana to restore to the player's mana bar.
        //
        // Returns:
        //      Nothing
        public static void SendPacketPlayerManaReplenished(IWorldAccessor world, int consumeamountIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (world.Side.IsClient())
            {
                // The parameter named consumeamountIn carries the amount to restore and is placed
                // in inputIntManaToReplenished.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerManaReplenished()
                {
                    inputIntManaToReplenished = consumeamountIn
                });
            }
        }
        #endregion Mana Networking

        #region Main Achievement Networking

        //
        // Summary:
        //      Sends a packet to the server telling it to unlock a specific spell for the player.
        // Logic:
        //      - Returns immediately unless the current world is running on the client side.
        //      - Builds a PCPlayerUnlockSpecificSpells packet using the target spell id and sends it over
        //        the client channel.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      spellIn - The spell id to unlock for the player on the server.
        //
        // Returns:
        //      Nothing
        public static void SendPacketPlayerUnlockSpecificSpells(IWorldAccessor world, string spellIn)
        {
            // Client-only gate. The spell id is not checked, so null or empty ids are sent as
            // given.
            if (world.Side.IsClient())
            {
                // Only the spell id travels; the player is not named inside the packet.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerUnlockSpecificSpells()
                {
                    inputStringSpellToUnlock = spellIn
                });
            }
        }
        #endregion Main Achievement Networking

        #region Item Spawn Networking

        //
        // Summary:
        //      Sends a packet asking the server to spawn an item stack (block or item) at some world
        //      position, and optionally remove the item from the player's hand.
        // Logic:
        //      - Returns immediately unless the current world is running on the client side.
        //      - Builds a PCSpawnItemStackAndRemoveItemInHand packet containing whether the spawned
        //        thing is a block, its mod id and resource (block or item) name, whether to remove the
        //        item currently in the player's hand, which hand slot (right/left/both) to clear, and the
        //        spawn position.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      isblockIn - True if the spawned item stack should be a block, false if it should be an item.
        //      modidIn - The mod id of the item/block being spawned.
        //      blockitemIn - The block or item name/code being spawned.
        //      removeiteminhandIn - Whether the item currently in the player's hand should be removed.
        //      rightleftbothIn - Which hand slot(s) to clear when removing (e.g. right, left, or both).
        //      posxIn - World X coordinate where the item stack should spawn.
        //      posyIn - World Y coordinate where the item stack should spawn.
        //      poszIn - World Z coordinate where the item stack should spawn.
        //
        // Returns:
        //      Nothing
        public static void SendPacketPlayerSpawnItemStackAndRemoveItemInHand(
            IWorldAccessor world,
            bool isblockIn,
            string modidIn,
            string blockitemIn,
            bool removeiteminhandIn,
            int rightleftbothIn,
            double posxIn, double posyIn, double poszIn)
        {
            // Client-only gate. rightleftbothIn is a plain int with no range check here.
            if (world.Side.IsClient())
            {
                // The spawn position uses doubles, unlike the int block positions of the
                // block-change packets, so placement inside a block is kept. For example, 10.5,
                // 64.0, -3.25 is sent as is.
                NetworkHandlerRM.clientChannel.SendPacket(new PCSpawnItemStackAndRemoveItemInHand()
                {
                    inputBoolIsBlock = isblockIn,
                    inputStringModID = modidIn,
                    inputStringBlockItem = blockitemIn,
                    inputBoolRemoveItemInHand = removeiteminhandIn,
                    inputIntRightLeftBoth = rightleftbothIn,
                    inputDoublePosX = posxIn,
                    inputDoublePosY = posyIn,
                    inputDoublePosZ = poszIn
                });
            }
        }
        #endregion Item Spawn Networking

        #region Meditation Networking

        //
        // Summary:
        //      Sends a packet telling the server to mark the player's meditation behavior as active or
        //      inactive.
        // Logic:
        //      - Returns immediately unless the current world is running on the client side.
        //      - Builds a PCEntityBehaviorMeditationActive packet containing the new meditation state and
        //        sends it over the client channel.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      spellIn - True to start the meditation behavior, false to stop it.
        //
        // Returns:
        //      Nothing
        public static void SendPacketPlayerMeditationActive(IWorldAccessor world, bool spellIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (world.Side.IsClient())
            {
                // The parameter named spellIn carries the meditation state, true or false, and
                // becomes inputBoolMeditationActive.
                NetworkHandlerRM.clientChannel.SendPacket(new PCEntityBehaviorMeditationActive()
                {
                    inputBoolMeditationActive = spellIn
                });
            }
        }
        #endregion Meditation Networking

        #region Player Stats Networking
        //
        // Summary:
        //      Sends a packet telling the server to drain an amount of temporal stability (TS) from the
        //      player.
        // Logic:
        //      - Returns immediately unless the current world is running on the client side.
        //      - Builds a PCPlayerTemporalStabilityDrain packet containing the amount of temporal
        //        stability to drain and sends it over the client channel.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      consumeamountIn - Amount of temporal stability to drain from the player.
        //
        // Returns:
        //      Nothing
        public static void SendPacketPlayerTemporalStabilityDrained(IWorldAccessor world, double consumeamountIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (world.Side.IsClient())
            {
                // The amount is a double, unlike the int mana amounts, so a fractional drain such
                // as 0.25 is sent without rounding.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerTemporalStabilityDrain()
                {
                    inputDoubleTSToDrain = consumeamountIn
                });
            }
        }
        #endregion Player Stats Networking

        #region Sanctum Block Entity/Ground Storage Networking
        //
        // Summary:
        //      Sends a packet asking the server to soulbind the player's identity to a sanctum block
        //      entity at the given position.
        // Logic:
        //      - Returns immediately unless the current world is running on the client side.
        //      - Builds a PCBlockSanctumSoulbindPlayerID packet containing the sanctum block entity's
        //        world position and sends it over the client channel.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      blockposIn - The world position of the sanctum block entity to soulbind.
        //      issoulboundIn - Accepted but not transmitted; the packet only carries the position.
        //
        // Returns:
        //      Nothing
        public static void SendPacketSanctumSoulbindPlayerID(IWorldAccessor world, BlockPos blockposIn, bool issoulboundIn)
        {
            // blockposIn must be non-null, since its X, Y and Z are read while the packet is
            // built.
            if (world.Side.IsClient())
            {
                // The coordinates are copied out of the BlockPos into three ints, so later changes
                // to blockposIn do not alter the packet being sent.
                NetworkHandlerRM.clientChannel.SendPacket(new PCBlockSanctumSoulbindPlayerID()
                    {
                        inputIntPosX = blockposIn.X,
                        inputIntPosY = blockposIn.Y,
                        inputIntPosZ = blockposIn.Z
                    }
                );
            }
        }

        //
        // Summary:
        //      Sends a packet asking the server to release (clear) the soulbound player identity on a
        //      sanctum block entity at the given position.
        // Logic:
        //      - Returns immediately unless the current world is running on the client side.
        //      - Builds a PCBlockSanctumReleasePlayerID packet containing the sanctum block entity's
        //        world position and sends it over the client channel.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      blockposIn - The world position of the sanctum block entity to release.
        //      issoulboundIn - Accepted but not transmitted; the packet only carries the position.
        //
        // Returns:
        //      Nothing
        public static void SendPacketSanctumReleasePlayerID(IWorldAccessor world, BlockPos blockposIn, bool issoulboundIn)
        {
            // blockposIn must be non-null, since its X, Y and Z are read while the packet is
            // built.
            if (world.Side.IsClient())
            {
                // Same position-only layout as the soulbind packet but a separate packet type, so
                // soulbind and release reach different handlers.
                NetworkHandlerRM.clientChannel.SendPacket(new PCBlockSanctumReleasePlayerID()
                    {
                        inputIntPosX = blockposIn.X,
                        inputIntPosY = blockposIn.Y,
                        inputIntPosZ = blockposIn.Z
                    }
                );
            }
        }

        //
        // Summary:
        //      Sends a packet asking the server to memorize (save) a grimoire spell into a specific
        //      sanctum soulbound item grimoire slot, with all of the spell's tuning stats.
        // Logic:
        //      - Returns immediately unless the current world is running on the client side.
        //      - Builds a PCPlayerSanctumSoulboundItemGrimoireSpellMemorize packet containing the target
        //        grimoire slot, the grimoire path/name, the mana cost, cast time, duration, damage,
        //        stats, effect, and range values, and sends it over the client channel.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      slotIn - The sanctum soulbound item grimoire slot index to memorize the spell into.
        //      pathnameIn - The grimoire path/name the spell belongs to.
        //      manacostIn - Mana cost of the memorized spell.
        //      casttimeIn - Cast time of the memorized spell, in seconds.
        //      durationIn - Duration of the memorized spell's effect, in seconds.
        //      damageIn - Damage value of the memorized spell.
        //      statsIn - Stats value of the memorized spell.
        //      effectIn - Effect magnitude of the memorized spell.
        //      rangeIn - Range of the memorized spell.
        //
        // Returns:
        //      Nothing
        public static void SendPacketPlayerSanctumSoulboundItemGrimoireSpellMemorize(
        IWorldAccessor world,
        int slotIn,
        string pathnameIn,
        int manacostIn,
        float casttimeIn,
        float durationIn,
        float damageIn,
        float statsIn,
        float effectIn,
        float rangeIn)
        {
            // Client-only gate. None of the spell stats are range-checked here.
            if (world.Side.IsClient())
            {
                // Mana cost is an int while the other stats are floats. A cast time such as 1.5 is
                // sent exactly, but a fractional mana cost has to be rounded by the caller before
                // it can be passed.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerSanctumSoulboundItemGrimoireSpellMemorize()
                {
                    inputIntSpellSlot = slotIn,
                    inputStringGrimoirePathName = pathnameIn,
                    inputIntManaCost = manacostIn,
                    inputFloatCastTime = casttimeIn,
                    inputFloatDuration = durationIn,
                    inputFloatDamage = damageIn,
                    inputFloatStats = statsIn,
                    inputFloatEffect = effectIn,
                    inputFloatRange = rangeIn,
                });
            }
        }

        //
        // Summary:
        //      Sends a packet asking the server to empty (delete) a grimoire spell slot on a sanctum
        //      block entity.
        // Logic:
        //      - Returns immediately unless the current world is running on the client side.
        //      - Builds a PCBlockSanctumGrimoireSlotEmptyDeleteSpellInfo packet containing the grimoire
        //        path name, a target slot index, and a world position (used to resolve which sanctum
        //        block entity to operate on), and sends it over the client channel.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      grimoirespellIn - The grimoire path/name the slot belongs to.
        //      inputIntSlotIn - The grimoire slot index to empty/delete.
        //      inputIntPosXIn - World X position of the sanctum block entity hosting the grimoire.
        //      inputIntPosYIn - World Y position of the sanctum block entity hosting the grimoire.
        //      inputIntPosZIn - World Z position of the sanctum block entity hosting the grimoire.
        //
        // Returns:
        //      Nothing
        public static void SendPacketBlockSanctumGrimoireSlotEmptyDeleteSpellInfo(
        IWorldAccessor world,
        string grimoirespellIn,
        int inputIntSlotIn,
        int inputIntPosXIn,
        int inputIntPosYIn,
        int inputIntPosZIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (world.Side.IsClient())
            {
                // The position comes in already split into three ints, unlike the soulbind and
                // release methods, which take a BlockPos.
                NetworkHandlerRM.clientChannel.SendPacket(new PCBlockSanctumGrimoireSlotEmptyDeleteSpellInfo()
                {
                    inputStringGrimoireSpellName = grimoirespellIn,
                    inputIntSlot = inputIntSlotIn,
                    inputIntPosX = inputIntPosXIn,
                    inputIntPosY = inputIntPosYIn,
                    inputIntPosZ = inputIntPosZIn
                });
            }
        }

        //
        // Summary:
        //      Sends a packet asking the server to create/overwrite the "cipher end" string on an Oculus
        //      pedestal block entity at a given position.
        // Logic:
        //      - Returns immediately unless the current world is running on the client side.
        //      - Builds a PCBlockEntityOculusPedestalCreateCipher packet containing the new cipher end
        //        string and the pedestal block entity's world position, and sends it over the client channel.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      blockposIn - The world position of the Oculus pedestal block entity to update.
        //      cipherendIn - The new cipher end string to assign to that pedestal.
        //
        // Returns:
        //      Nothing
        public static void SendPacketBlockEntityOculusPedestalCreateCipher(
        IWorldAccessor world,
        BlockPos blockposIn,
        string cipherendIn)
        {
            // blockposIn must be non-null, as its coordinates are read. On the server side nothing
            // is sent.
            if (world.Side.IsClient())
            {
                // The cipher string is sent unchanged, including null or empty values, next to the
                // three copied coordinates.
                NetworkHandlerRM.clientChannel.SendPacket(new PCBlockEntityOculusPedestalCreateCipher()
                {
                    inputStringCipherEnd = cipherendIn,
                    inputIntPosX = blockposIn.X,
                    inputIntPosY = blockposIn.Y,
                    inputIntPosZ = blockposIn.Z
                });
            }
        }
        #endregion Sanctum Block Entity/Ground Storage Networking

        #region Spell Summon Networking

        //
        // Summary:
        //      Sends a client packet from the player to the server to change a block into another, part
        //      of a summoning effect
        // Logic:
        //      - Ensures the world is a client
        //      - Sends the packet with the ids of the block domain and block name, as well as the block position
        //      - Server will take all of this and combine it to create the block mod:blockname that represents the
        //        finished block state
        // Params:
        //      world - this is the world where all content exists
        //      modidIn - the mod id of the base block involved in the field
        //      blockitemIn - the namepath of the final block that the field represents
        //      x, y, z - world positions of this field block
        //
        // Returns:
        //      Nothing 
        public static void SendPacketSpellSummonPortalBlockChange(
            IWorldAccessor worldIn,
            string modidIn,
            string blockitemIn,
            int xIn, int yIn, int zIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (worldIn.Side.IsClient())
            {
                // Same five fields as the other block-change requests, in its own packet type. Mod
                // id and block name stay separate strings in the packet.
                NetworkHandlerRM.clientChannel.SendPacket(new PCSpellSummonPortalBlockChange()
                    {
                        inputStringModID = modidIn,
                        inputStringBlockItem = blockitemIn,
                        inputIntPosX = xIn,
                        inputIntPosY = yIn,
                        inputIntPosZ = zIn
                    }
                );
            }
        }
        #endregion Spell Summon Networking

        #region Rename Familiar Networking

        //
        // Summary:
        //      Sends a packet to the server to rename the player's familiar.
        // Logic:
        //      - Returns immediately unless the world is running on the client side.
        //      - Builds a PCPlayerRenameFamiliar packet containing the new name.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      nameIn - The new name for the player's familiar.
        //
        // Returns:
        //      Nothing
        public static void SendPacketPlayerRenameFamiliar(IWorldAccessor world, string nameIn)
        {
            // Client-only gate. The name is not checked, unlike SendPacketCompanionRename, which
            // refuses blank names.
            if (world.Side.IsClient())
            {
                // Only the new name travels; no familiar entity id is included.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerRenameFamiliar() { inputStringName = nameIn});
            }
        }

        //
        // Summary:
        //      Sends a packet to the server to summon a familiar of a given type for the player.
        // Logic:
        //      - Returns immediately unless the world is running on the client side.
        //      - Builds a PCPlayerSummonFamiliar packet containing the familiar type and the player's id.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      typeIn - The type of familiar to summon.
        //      playerID - The id of the player summoning the familiar.
        //
        // Returns:
        //      Nothing
        public static void SendPacketPlayerSummonFamiliar(IWorldAccessor world, string typeIn, string playerID)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (world.Side.IsClient())
            {
                // The player id comes from the caller and is not read from the world, so the
                // caller decides which id the packet names.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerSummonFamiliar() { inputStringFamiliarType = typeIn, inputStringPlayerID = playerID});
            }
        }

        //
        // Summary:
        //      Sends a packet to the server to dismiss a specific familiar given its entity id and type.
        // Logic:
        //      - Returns immediately unless the world is running on the client side.
        //      - Builds a PCPlayerDismissFamiliar packet containing the familiar's entity id and type.
        // Params:
        //      world - The shared world accessor whose Side is used to guard this call to client-only execution.
        //      entityidIn - The entity id of the familiar to dismiss.
        //      typeIn - The type of the familiar being dismissed.
        //
        // Returns:
        //      Nothing
        public static void SendPacketPlayerDismissFamiliar(IWorldAccessor world, long entityidIn, string typeIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (world.Side.IsClient())
            {
                // The familiar's entity id is placed in inputLongPetID, together with its type
                // string.
                NetworkHandlerRM.clientChannel.SendPacket(new PCPlayerDismissFamiliar() { inputLongPetID = entityidIn, inputStringFamiliarType = typeIn});
            }
        }
        #endregion Rename Familiar Networking

        #region Main Tool Networking

        //
        // Summary:
        //      Sends a packet from the player to the server to sync a Keystone item (tool) to its various
        //      passcode and owner binding properties.
        // Logic:
        //      - Ensure the world is a client
        //      - Sends the packet with all of the properties to be synced
        // Params:
        //      world - this is the world where all content exists
        //      nameIn - The new name for the Keystone item
        //      ispasswordlockedIn - Whether the Keystone item is password locked or not
        //      passworddigit1, passworddigit2, passworddigit3, passworddigit4 - Each digit of the 4 digit passcode
        //      islockedtoplayeruidIn - Whether the Keystone item is locked to a specific player's UID or not
        //      playerUIDIn - The player's UID that the Keystone item is locked to (if islockedtoplayeruidIn is true)
        //      creatorplayerUIDIn -  The player's UID that created the Keystone item (if islockedtoplayeruidIn is true)
        //      creatorplayernameIn - The player's name that created the Keystone item (if islockedtoplayeruidIn is true)
        // Returns:
        //      Nothing
        public static void SendPacketItemToolKeystoneSync
        (
            IWorldAccessor world,
            string nameIn,
            bool ispasswordlockedIn,
            int passworddigit1, int passworddigit2, int passworddigit3, int passworddigit4,
            bool islockedtoplayeruidIn,
            string playerUIDIn,
            string creatorplayerUIDIn, string creatorplayernameIn
        )
        {
            // Client-only gate. Each passcode digit is a separate int, with no 0–9 check here.
            if (world.Side.IsClient())
            {
                // Example: passcode 4-0-7-1 fills the four digit fields with 4, 0, 7 and 1 in that
                // order. The UID and creator fields are sent whether or not islockedtoplayeruidIn
                // is true.
                NetworkHandlerRM.clientChannel.SendPacket(new PCItemToolKeystoneSync()
                {
                    inputStringName = nameIn,
                    inputBoolIsPasswordLocked = ispasswordlockedIn,
                    inputIntPasswordDigit1 = passworddigit1,
                    inputIntPasswordDigit2 = passworddigit2,
                    inputIntPasswordDigit3 = passworddigit3,
                    inputIntPasswordDigit4 = passworddigit4,
                    inputBoolIsLockedToPlayerUID = islockedtoplayeruidIn,
                    inputStringPlayerUID = playerUIDIn,
                    inputStringCreatorsPlayerUID = creatorplayerUIDIn,
                    inputStringCreatorsPlayerName = creatorplayernameIn,
                });
            }
        }
        #endregion Main Tool Networking
        #region Main Block Networking

        //
        // Summary:
        //      Sends a packet to the server to change an unstable rift block into a regular version of
        //      that block, preserving the old block information.
        // Logic:
        //      - Ensure the world is a client
        //      - Sends the packet with the block information, position, and information about the old block
        // Params:
        //      worldIn - The world where all content exists
        //      modidIn - The new mod id the block will be change into
        //      blockitemIn - The new coded block item name that the unstable block will be changed into
        //      xIn, yIn, zIn - The position of the block
        //      oldblockdomainIn - The domain of the unstable block
        //      oldblockpathIn - The block code name of the unstable block
        //
        // Returns:
        //      Nothing
        public static void SendPacketRiftBlockChangeToUnstableBlock(
            IWorldAccessor worldIn,
            string modidIn,
            string blockitemIn,
            int xIn, int yIn, int zIn,
            string oldblockdomainIn, string oldblockpathIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (worldIn.Side.IsClient())
            {
                // The old domain and path travel next to the new mod id and block name, so one
                // packet carries both the block being replaced and its replacement.
                NetworkHandlerRM.clientChannel.SendPacket(new PCRiftBlockChangeToUnstableBlock()
                    {
                        inputStringModID = modidIn,
                        inputStringBlockItem = blockitemIn,
                        inputIntPosX = xIn,
                        inputIntPosY = yIn,
                        inputIntPosZ = zIn,
                        inputStringOldBlockDomain = oldblockdomainIn,
                        inputStringOldBlockPath = oldblockpathIn
                    }
                );
            }
        }

        //
        // Summary:
        //      Sends a packet to the server to change a block into a flower version of that block, as
        //      part of the rift system
        // Logic:
        //      - Ensure the world is a client
        //      - Sends the packet with the block information and position
        // Params:
        //      worldIn - The world where all content exists
        //      modidIn - The mod id the block will be changed into
        //      blockitemIn - The coded block item name that the block will be changed into
        //      xIn, yIn, zIn - The position of the block
        //
        // Returns:
        //      Nothing
        public static void SendPacketRiftBlockChangeToFlower(
        IWorldAccessor worldIn,
        string modidIn,
        string blockitemIn,
        int xIn, int yIn, int zIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (worldIn.Side.IsClient())
            {
                // The usual five block-change fields in the flower-specific packet type.
                NetworkHandlerRM.clientChannel.SendPacket(new PCRiftBlockChangeToFlower()
                {
                    inputStringModID = modidIn,
                    inputStringBlockItem = blockitemIn,
                    inputIntPosX = xIn,
                    inputIntPosY = yIn,
                    inputIntPosZ = zIn
                });
            }
        }

        //
        // Summary:
        //      Sends a packet to the server to change a block into a riftbloom version of that block, as
        //      part of the rift system
        // Logic:
        //      - Ensure the world is a client
        //      - Sends the packet with the block information and position
        // Params:
        //      worldIn - The world where all content exists
        //      modidIn - The mod id the block will be changed into
        //      blockitemIn - The coded block item name that the block will be changed into
        //      xIn, yIn, zIn - The position of the block
        //
        // Returns:
        //      Nothing
        public static void SendPacketRiftbloomBlockChange(
        IWorldAccessor worldIn,
        string modidIn,
        string blockitemIn,
        int xIn, int yIn, int zIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (worldIn.Side.IsClient())
            {
                // The usual five block-change fields in the riftbloom-specific packet type, so it
                // reaches its own handler, separate from the flower change.
                NetworkHandlerRM.clientChannel.SendPacket(new PCRiftbloomBlockChange()
                {
                    inputStringModID = modidIn,
                    inputStringBlockItem = blockitemIn,
                    inputIntPosX = xIn,
                    inputIntPosY = yIn,
                    inputIntPosZ = zIn
                });
            }
        }

        //
        // Summary:
        //      Sends a packet to the server to change a block into another block, as part of a Magic Ward
        //      block interaction.
        // Logic:
        //      - Ensure the world is a client
        //      - Sends the packet with the block information and position
        // Params:
        //      worldIn - The world where all content exists
        //      modidIn - The mod id the block will be changed into
        //      blockitemIn - The coded block item name that the block will be changed into
        //      xIn, yIn, zIn - The position of the block
        //
        // Returns:
        //      Nothing
        public static void SendPacketMagicWardBlockExchange(
        IWorldAccessor worldIn,
        string modidIn,
        string blockitemIn,
        int xIn, int yIn, int zIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (worldIn.Side.IsClient())
            {
                // The usual five block-change fields in the ward-exchange packet type.
                NetworkHandlerRM.clientChannel.SendPacket(new PCMagicWardBlockExchange()
                {
                    inputStringModID = modidIn,
                    inputStringBlockItem = blockitemIn,
                    inputIntPosX = xIn,
                    inputIntPosY = yIn,
                    inputIntPosZ = zIn
                });
            }
        }

        //
        // Summary:
        //      Sends a packet to the server to change a block to a transient before changing it to another block, as
        //      part of a click interaction system.
        // Logic:
        //      - Ensure the world is a client
        //      - Sends the packet with the block information and position, as well as the transition time to wait until changing the
        //        transient block to the final block version.
        // Params:
        //      worldIn - The world where all content exists
        //      modidwithcolonIn - The mod id the block will be changed into
        //      blockitemIn - The coded block item name that the block will be changed into
        //      xIn, yIn, zIn - The position of the block
        //      transitiontime - Time for the transition to occur
        // Returns:
        //      Nothing
        public static void SendPacketRefreshblockTransientState(
            IWorldAccessor worldIn,
            string modidwithcolonIn,
            string blockitemIn,
            int xIn, int yIn, int zIn,
            double transitiontime)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (worldIn.Side.IsClient())
            {
                // modidwithcolonIn fills the same inputStringModID field that the other
                // block-change packets fill from modidIn. The string is sent unchanged, so the
                // caller decides whether a colon is included. transitiontime is copied into
                // inputDoubleTime as given.
                NetworkHandlerRM.clientChannel.SendPacket(new PCRefreshblockTransientState()
                {
                    inputStringModID = modidwithcolonIn,
                    inputStringBlockItem = blockitemIn,
                    inputIntPosX = xIn,
                    inputIntPosY = yIn,
                    inputIntPosZ = zIn,
                    inputDoubleTime = transitiontime
                });
            }
        }

        //
        // Summary:
        //      Sends a packet to the server to close an existing Rift
        // Logic:
        //      - Ensure the world is a client
        //      - Sends the packet with the id of the rift, its size, and its position
        // Params:
        //      worldIn - The world
        //      riftidIn - The rift id that will identify what rift is being closed
        //      sizeIn - The size of the rift
        //      xIn, yIn, zIn - The position of the rift
        // Returns:
        //      Nothing
        public static void SendPacketRiftClose(IWorldAccessor worldIn, int riftidIn,
        float sizeIn,
        double xIn, double yIn, double zIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (worldIn.Side.IsClient())
            {
                // The rift position is doubles, so its centre can lie between blocks. The id is an
                // int and the size a float, both sent unchecked.
                NetworkHandlerRM.clientChannel.SendPacket(new PCRiftClose()
                {
                    inputIntRiftID = riftidIn,
                    inputFloatSize = sizeIn,
                    inputDoublePosX = xIn,
                    inputDoublePosY = yIn,
                    inputDoublePosZ = zIn
                });
            }
        }
        #endregion Main Block Networking

        #region Player Achievement System Networking

        //
        // Summary:
        //      Sends a packet to the server to unlock a magical achievement for the player.
        // Logic:
        //      - Ensure the world is a client
        //      - Sends the packet with the achievement code and whether sound / particles should play on unlock
        // Params:
        //      world - The world
        //      achievementIn - The achievement id to unlock
        //      soundandparticlesIn - Whether to play a sound and do particles when achievement unlocks
        // Returns:
        //      Nothing
        public static void SendPacketPlayerMagicalAchievementUnlock(IWorldAccessor world, string achievementIn, bool soundandparticlesIn = true)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (world.Side.IsClient())
            {
                // The achievement code and the sound-and-particle flag travel together, so each
                // unlock request decides its own feedback.
                NetworkHandlerRM.clientChannel.SendPacket(
                    new PCPlayerMagicalAchievementUnlock()
                    {
                        inputStringAchievement = achievementIn,
                        inputBoolSoundAndParticles = soundandparticlesIn
                    }
                );
            }
        }
        #endregion Player Achievement System Networking

        #region Mana Vault Networking

        //
        // Summary:
        //      Sends a packet to the server to siphon mana from the player into a Mana Lacrima held by a
        //      Mana Vault block at a given position.
        // Logic:
        //      - Ensure the world is a client
        //      - Sends the packet with the Mana Vault's position (to resolve it server-side) and the amount
        //        of mana to siphon per tick
        // Params:
        //      worldIn - The world where all content exists
        //      xIn, yIn, zIn - The world position of the Mana Vault block
        //      amountPerTickIn - The amount of mana to siphon from the player per tick
        // Returns:
        //      Nothing
        public static void SendPacketBlockManaVaultSiphonManaFromPlayerToManaLacrima(
            IWorldAccessor worldIn,
            int xIn, int yIn, int zIn,
            int amountPerTickIn)
        {
            // Client-only gate; world must be non-null because Side is read directly.
            if (worldIn.Side.IsClient())
            {
                // Only the per-tick amount is sent, with no total or duration, and the vault is
                // identified solely by its three int coordinates.
                NetworkHandlerRM.clientChannel.SendPacket(new PCBlockManaVaultSiphonManaFromPlayerToManaLacrima()
                    {
                        inputIntPosX = xIn,
                        inputIntPosY = yIn,
                        inputIntPosZ = zIn,
                        inputIntAmountPerTick = amountPerTickIn
                    }
                );
            }
        }
        #endregion Mana Vault Networking
    }
}
