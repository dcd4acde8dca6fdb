/*
 * Moves the rust watcher encounter between server and client, and defines the protobuf message
 * types the add-on sends. Each watcher packet has a server handler and a client handler. On the
 * client, the handler rebuilds a BlockPos from the packet and asks the static
 * DravoLor.RustWatcherRenderer to start a distant, peripheral, vanishing, approaching or
 * close watcher, or stops it when the active flag is false. The server acts on only three messages
 * (a dismissal, an approaching-watcher advance and a close-watcher finish), each routed to the
 * sending player's EntityBehaviorRustWatcherRM. The remaining classes are plain contracts whose
 * wire layout comes from explicit ProtoMember tags or from protobuf-net's implicit numbering of
 * public members.
 */
using ProtoBuf;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums;
using dravolor.src.system.enums.companions;
using dravolor.src.system.enums.watchers;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {
        /// <summary>
        /// Runs on the server when a client reports that a watcher was dismissed. It stops the
        /// encounter only when the sender's behavior exists, has an interaction running, and that
        /// interaction matches the encounter type named in the packet. Every other dismissal is
        /// dropped with no reply.
        /// </summary>
        public static void ServerPacketRustWatcherDismissed(
            IPlayer fromPlayer,
            PCRustWatcherDismissed networkMessage
        )
        {
            EntityBehaviorRustWatcherRM behavior = fromPlayer.Entity.GetBehavior<EntityBehaviorRustWatcherRM>();
            // The type match keeps a dismissal for one encounter from ending another. For example,
            // if the behavior is running an approaching watcher and the packet names a distant
            // one, the comparison fails and nothing stops.
            if (behavior == null || !behavior.RustInteractionActive ||
                behavior.CurrentRustInteraction != networkMessage.inputEncounterType) return;
            // Stopping is left entirely to the behavior; this handler changes no other state and
            // sends nothing back.
            behavior.StopRustInteraction();
        }

        /// <summary>
        /// Empty, so a dismissal packet has no effect on the client; only the server handler above
        /// acts on it.
        /// </summary>
        public static void ClientPacketRustWatcherDismissed(
            PCRustWatcherDismissed networkMessage
        )
        {
        }

        /// <summary>
        /// Empty, so only the client handler below acts on a distant watcher packet.
        /// </summary>
        public static void ServerPacketRustWatcherDistantWatcher(
            IPlayer fromPlayer,
            PCRustWatcherDistantWatcher networkMessage
        )
        {
        }

        /// <summary>
        /// Starts or stops the distant watcher on this client from a server packet. The active flag
        /// is checked before the coordinates are read, so a stop packet needs no meaningful
        /// position; only a start uses X, Y, Z and the dimension.
        /// </summary>
        public static void ClientPacketRustWatcherDistantWatcher(
            PCRustWatcherDistantWatcher networkMessage
        )
        {
            // The renderer is a static that can be null on this client. When it is, the packet is
            // dropped rather than stored, so nothing is replayed once a renderer exists.
            if (DravoLor.RustWatcherRenderer == null) return;

            if (!networkMessage.inputBoolActive)
            {
                // The stop call carries no watcher kind, so all five client watcher handlers stop
                // the renderer the same way, whichever packet type delivered the false flag.
                DravoLor.RustWatcherRenderer.StopWatcher(false);
                return;
            }

            // The dimension goes into the BlockPos with X, Y and Z, so the renderer gets the
            // position together with the dimension it belongs to.
            BlockPos spawnPosition = new BlockPos(
                networkMessage.inputIntX,
                networkMessage.inputIntY,
                networkMessage.inputIntZ,
                networkMessage.inputIntDimension
            );

            DravoLor.RustWatcherRenderer.StartDistantWatcher(spawnPosition);
        }

        public static void ServerPacketRustWatcherPeripheralWatcher(
            IPlayer fromPlayer,
            PCRustWatcherPeripheralWatcher networkMessage
        )
        {
        }

        /// <summary>
        /// Same steps as the distant handler; only the renderer method differs. A change to the
        /// null check, the stop path or the position building must be repeated in all five watcher
        /// handlers to keep them consistent.
        /// </summary>
        public static void ClientPacketRustWatcherPeripheralWatcher(
            PCRustWatcherPeripheralWatcher networkMessage
        )
        {
            if (DravoLor.RustWatcherRenderer == null) return;

            if (!networkMessage.inputBoolActive)
            {
                DravoLor.RustWatcherRenderer.StopWatcher(false);
                return;
            }

            BlockPos spawnPosition = new BlockPos(
                networkMessage.inputIntX,
                networkMessage.inputIntY,
                networkMessage.inputIntZ,
                networkMessage.inputIntDimension
            );

            DravoLor.RustWatcherRenderer.StartPeripheralWatcher(spawnPosition);
        }

        public static void ServerPacketRustWatcherVanishingWatcher(
            IPlayer fromPlayer,
            PCRustWatcherVanishingWatcher networkMessage
        )
        {
        }

        /// <summary>
        /// Follows the distant-watcher steps and ends in StartVanishingWatcher with the rebuilt
        /// position.
        /// </summary>
        public static void ClientPacketRustWatcherVanishingWatcher(
            PCRustWatcherVanishingWatcher networkMessage
        )
        {
            if (DravoLor.RustWatcherRenderer == null) return;

            if (!networkMessage.inputBoolActive)
            {
                DravoLor.RustWatcherRenderer.StopWatcher(false);
                return;
            }

            BlockPos spawnPosition = new BlockPos(
                networkMessage.inputIntX,
                networkMessage.inputIntY,
                networkMessage.inputIntZ,
                networkMessage.inputIntDimension
            );

            DravoLor.RustWatcherRenderer.StartVanishingWatcher(spawnPosition);
        }

        public static void ServerPacketRustWatcherApproachingWatcher(
            IPlayer fromPlayer,
            PCRustWatcherApproachingWatcher networkMessage
        )
        {
        }

        /// <summary>
        /// Like the other client watcher handlers, except that the start call also takes the step
        /// number from the packet.
        /// </summary>
        public static void ClientPacketRustWatcherApproachingWatcher(
            PCRustWatcherApproachingWatcher networkMessage
        )
        {
            if (DravoLor.RustWatcherRenderer == null) return;

            if (!networkMessage.inputBoolActive)
            {
                DravoLor.RustWatcherRenderer.StopWatcher(false);
                return;
            }

            BlockPos spawnPosition = new BlockPos(
                networkMessage.inputIntX,
                networkMessage.inputIntY,
                networkMessage.inputIntZ,
                networkMessage.inputIntDimension
            );

            // inputIntStep is passed to the renderer unchanged. Because no range check is made
            // here, zero, negative or large values reach StartApproachingWatcher exactly as the
            // server wrote them.
            DravoLor.RustWatcherRenderer.StartApproachingWatcher(spawnPosition, networkMessage.inputIntStep);
        }

        /// <summary>
        /// Runs on the server when the client asks for the approaching watcher to move on. It
        /// resolves the sender's entity and behavior, then hands the entity to
        /// AdvanceApproachingWatcher. Unlike the dismissal handler, it checks neither
        /// RustInteractionActive nor an encounter type, so whether the advance applies is decided
        /// inside the behavior.
        /// </summary>
        public static void ServerPacketRustWatcherApproachingWatcherAdvance(
            IPlayer fromPlayer,
            PCRustWatcherApproachingWatcherAdvance networkMessage
        )
        {
            // The null-conditional covers both a null player and a player with no entity; either
            // way the method returns before the behavior lookup.
            EntityPlayer entityPlayer = fromPlayer?.Entity;
            if (entityPlayer == null) return;

            EntityBehaviorRustWatcherRM behavior = entityPlayer.GetBehavior<EntityBehaviorRustWatcherRM>();
            if (behavior == null) return;

            behavior.AdvanceApproachingWatcher(entityPlayer);
        }

        /// <summary>
        /// Empty, so advance requests are acted on only by the server handler.
        /// </summary>
        public static void ClientPacketRustWatcherApproachingWatcherAdvance(
            PCRustWatcherApproachingWatcherAdvance networkMessage
        )
        {
        }

        public static void ServerPacketRustWatcherCloseWatcher(
            IPlayer fromPlayer,
            PCRustWatcherCloseWatcher networkMessage
        )
        {
        }

        /// <summary>
        /// Starts or stops the close watcher using the same null, stop and position steps as the
        /// other client watcher handlers.
        /// </summary>
        public static void ClientPacketRustWatcherCloseWatcher(
            PCRustWatcherCloseWatcher networkMessage
        )
        {
            if (DravoLor.RustWatcherRenderer == null) return;

            if (!networkMessage.inputBoolActive)
            {
                DravoLor.RustWatcherRenderer.StopWatcher(false);
                return;
            }

            BlockPos spawnPosition = new BlockPos(
                networkMessage.inputIntX,
                networkMessage.inputIntY,
                networkMessage.inputIntZ,
                networkMessage.inputIntDimension
            );

            DravoLor.RustWatcherRenderer.StartCloseWatcher(spawnPosition);
        }

        /// <summary>
        /// Runs on the server when the client reports that the close watcher finished, and forwards
        /// this to FinishCloseWatcher after the same null checks as the advance handler. The packet
        /// carries no data, so it cannot name which encounter finished; the behavior's own state
        /// decides what finishing means.
        /// </summary>
        public static void ServerPacketRustWatcherCloseWatcherFinished(
            IPlayer fromPlayer,
            PCRustWatcherCloseWatcherFinished networkMessage
        )
        {
            EntityPlayer entityPlayer = fromPlayer?.Entity;
            if (entityPlayer == null) return;

            EntityBehaviorRustWatcherRM behavior = entityPlayer.GetBehavior<EntityBehaviorRustWatcherRM>();
            if (behavior == null) return;

            behavior.FinishCloseWatcher();
        }

        public static void ClientPacketRustWatcherCloseWatcherFinished(
            PCRustWatcherCloseWatcherFinished networkMessage
        )
        {
        }
    }

    // ==================== RUST WATCHER ====================

    [ProtoContract]
    public class PCRustWatcherDismissed
    {
        /// <summary>
        /// The enum travels as its integer value. Reordering or renumbering
        /// ERustWatcherEncounterType members changes what a peer built with the old order means,
        /// and can make the match in the dismissal handler miss or hit the wrong encounter.
        /// </summary>
        [ProtoMember(1)] public ERustWatcherEncounterType inputEncounterType;
    }

    [ProtoContract]
    public class PCRustWatcherDistantWatcher
    {
        /// <summary>
        /// Tags 1 to 5 are the wire identity of these properties, so renaming is harmless but
        /// changing a number is not. Default values such as false and 0 are not written, so an
        /// inactive packet at the origin can have an empty body and still read back as false and
        /// zeros.
        /// </summary>
        [ProtoMember(1)] public bool inputBoolActive { get; set; }
        [ProtoMember(2)] public int inputIntX { get; set; }
        [ProtoMember(3)] public int inputIntY { get; set; }
        [ProtoMember(4)] public int inputIntZ { get; set; }
        [ProtoMember(5)] public int inputIntDimension { get; set; }
    }

    [ProtoContract]
    public class PCRustWatcherPeripheralWatcher
    {
        [ProtoMember(1)] public bool inputBoolActive { get; set; }
        [ProtoMember(2)] public int inputIntX { get; set; }
        [ProtoMember(3)] public int inputIntY { get; set; }
        [ProtoMember(4)] public int inputIntZ { get; set; }
        [ProtoMember(5)] public int inputIntDimension { get; set; }
    }

    [ProtoContract]
    public class PCRustWatcherVanishingWatcher
    {
        [ProtoMember(1)] public bool inputBoolActive { get; set; }
        [ProtoMember(2)] public int inputIntX { get; set; }
        [ProtoMember(3)] public int inputIntY { get; set; }
        [ProtoMember(4)] public int inputIntZ { get; set; }
        [ProtoMember(5)] public int inputIntDimension { get; set; }
    }

    [ProtoContract]
    public class PCRustWatcherApproachingWatcher
    {
        [ProtoMember(1)] public bool inputBoolActive { get; set; }
        [ProtoMember(2)] public int inputIntX { get; set; }
        [ProtoMember(3)] public int inputIntY { get; set; }
        [ProtoMember(4)] public int inputIntZ { get; set; }
        [ProtoMember(5)] public int inputIntDimension { get; set; }
        /// <summary>
        /// The step is tag 6, placed after the five fields shared with the other watcher start
        /// packets, so tags 1 to 5 mean the same thing in every watcher packet.
        /// </summary>
        [ProtoMember(6)] public int inputIntStep { get; set; }
    }

    /// <summary>
    /// Has no members and serializes to an empty body; its arrival alone triggers the server's
    /// advance.
    /// </summary>
    [ProtoContract]
    public class PCRustWatcherApproachingWatcherAdvance
    {
    }

    [ProtoContract]
    public class PCRustWatcherCloseWatcher
    {
        [ProtoMember(1)] public bool inputBoolActive { get; set; }
        [ProtoMember(2)] public int inputIntX { get; set; }
        [ProtoMember(3)] public int inputIntY { get; set; }
        [ProtoMember(4)] public int inputIntZ { get; set; }
        [ProtoMember(5)] public int inputIntDimension { get; set; }
    }

    /// <summary>
    /// Also memberless, so its arrival is the whole message.
    /// </summary>
    [ProtoContract]
    public class PCRustWatcherCloseWatcherFinished
    {
    }

    [ProtoContract]
    public class PCCompanionRenameRM
    {
        /// <summary>
        /// Names the companion by both entity ID and UID string, with the new name as tag 3.
        /// </summary>
        [ProtoMember(1)] public long inputLongCompanionEntityID;
        [ProtoMember(2)] public string inputStringCompanionUID;
        [ProtoMember(3)] public string inputStringCompanionName;
    }

    // ==================== SHADER SYSTEM ====================

    [ProtoContract]
    public class PCShaderWorldEffectRM
    {
        /// <summary>
        /// Position is sent as doubles with a separate dimension. Each colour channel has its own
        /// float tag: primary in tags 8 to 11 and secondary in 12 to 15.
        /// </summary>
        [ProtoMember(1)] public double inputDoublePosX { get; set; }
        [ProtoMember(2)] public double inputDoublePosY { get; set; }
        [ProtoMember(3)] public double inputDoublePosZ { get; set; }
        [ProtoMember(4)] public int inputIntDimension { get; set; }
        [ProtoMember(5)] public EShaderWorldEffectType inputEnumEffectType { get; set; }
        [ProtoMember(6)] public float inputFloatDurationMilliseconds { get; set; }
        [ProtoMember(7)] public float inputFloatScale { get; set; }
        [ProtoMember(8)] public float inputFloatPrimaryRed { get; set; }
        [ProtoMember(9)] public float inputFloatPrimaryGreen { get; set; }
        [ProtoMember(10)] public float inputFloatPrimaryBlue { get; set; }
        [ProtoMember(11)] public float inputFloatPrimaryAlpha { get; set; }
        [ProtoMember(12)] public float inputFloatSecondaryRed { get; set; }
        [ProtoMember(13)] public float inputFloatSecondaryGreen { get; set; }
        [ProtoMember(14)] public float inputFloatSecondaryBlue { get; set; }
        [ProtoMember(15)] public float inputFloatSecondaryAlpha { get; set; }
        /// <summary>
        /// Yaw is tag 16, after the colours rather than next to the position. Tags, not declaration
        /// order, fix the wire layout, so moving this line would change nothing on the wire.
        /// </summary>
        [ProtoMember(16)] public float inputFloatPosYaw { get; set; }
    }

    // ==================== BUFF SYSTEM ====================

    [ProtoContract]
    public class PCCompanionBuffAddOrRefresh
    {
        /// <summary>
        /// These fields drop the input prefix used elsewhere. With explicit tags, names do not
        /// affect the wire format, so only tags 1 to 4 must stay fixed.
        /// </summary>
        [ProtoMember(1)] public long CompanionEntityId;
        [ProtoMember(2)] public string CompanionUID;
        [ProtoMember(3)] public string EffectId;
        [ProtoMember(4)] public float Duration;
    }

    [ProtoContract]
    public class PCCompanionCommands
    {
        /// <summary>
        /// Like the encounter type, the command enum is sent as its integer value, so member
        /// numbering must match on both ends.
        /// </summary>
        [ProtoMember(1)] public ECompanionCommand inputEnumCommand;
    }

    [ProtoContract]
    public class PCCompanionBuffRemove
    {
        [ProtoMember(1)] public long inputLongCompanionEntityID;
        [ProtoMember(2)] public string inputStringCompanionUID;
        [ProtoMember(3)] public string inputStringEffectID;
    }

    [ProtoContract]
    public class PCSpellCastCancelled
    {
        /// <summary>
        /// Only the entity ID travels; nothing else about the cancelled cast is sent.
        /// </summary>
        [ProtoMember(1)] public long inputLongEntityId;
    }

    /// <summary>
    /// With ImplicitFields.AllPublic and no tags, protobuf-net numbers public members from 1 in
    /// alphabetical order of name, not declaration order. Here inputDoublePosX is 1, Y 2, Z 3,
    /// inputFloatParticleLife 4, inputFloatPitch 5, inputFloatRange 6, inputFloatVolume 7,
    /// inputStringParticleName 8 and inputStringSound 9. Adding or renaming a public field can
    /// therefore renumber the others.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCBlockParticleSpawning
    {
        public string inputStringParticleName;
        public float inputFloatParticleLife;
        public string inputStringSound;
        public double inputDoublePosX;
        public double inputDoublePosY;
        public double inputDoublePosZ;
        public float inputFloatPitch;
        public float inputFloatRange;
        public float inputFloatVolume;
    }

    [ProtoContract]
    public class PCCustomMagicRenderers
    {
        /// <summary>
        /// One message type carries both values of inputBoolStartEffect, and the target entity is
        /// identified by ID only.
        /// </summary>
        [ProtoMember(1)] public long inputLongEntityId { get; set; }
        [ProtoMember(2)] public bool inputBoolStartEffect { get; set; }
        [ProtoMember(3)] public float inputFloatDuration { get; set; }
        [ProtoMember(4)] public string inputStringEffectCode { get; set; }
        [ProtoMember(5)] public string inputStringSpellId { get; set; }
    }

    /// <summary>
    /// Implicit numbering gives inputDoublePosX 1, Y 2, Z 3, inputFloatPitch 4, inputFloatRange 5,
    /// inputFloatVolume 6 and inputStringSound 7. The numbers differ from the particle packet's
    /// even though the sound fields share names, because inputFloatParticleLife and
    /// inputStringParticleName shift the order there.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlaySoundAtLocation
    {
        public string inputStringSound;
        public double inputDoublePosX;
        public double inputDoublePosY;
        public double inputDoublePosZ;
        public float inputFloatPitch;
        public float inputFloatRange;
        public float inputFloatVolume;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSendMessageToPlayer
    {
        /// <summary>
        /// As the only public member, this field gets tag 1, and renaming it leaves the wire layout
        /// unchanged.
        /// </summary>
        public string inputMessage;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSendMessageToPlayerWithVariable
    {
        /// <summary>
        /// Sorted by name, inputStringMessage is tag 1 and inputStringVariable is tag 2.
        /// </summary>
        public string inputStringMessage;
        public string inputStringVariable;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCItemSoulboundTagInfo
    {
        /// <summary>
        /// inputIsSoulbound sorts before inputSoulboundPlayerUUID ('I' before 'S'), so they are
        /// tags 1 and 2.
        /// </summary>
        public bool inputIsSoulbound;
        public string inputSoulboundPlayerUUID;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlayerCurrentlySelectedSpellSlotNumber
    {
        /// <summary>
        /// Sorted names give inputFloatCastTime 1, inputFloatDamage 2, inputFloatDuration 3,
        /// inputFloatEffect 4, inputFloatRange 5, inputFloatStats 6, inputIntManaCost 7,
        /// inputIntSanctumSlot 8 and inputStringName 9.
        /// </summary>
        public string inputStringName;
        public int inputIntSanctumSlot;
        public int inputIntManaCost;
        public float inputFloatCastTime;
        public float inputFloatDuration;
        public float inputFloatDamage;
        public float inputFloatStats;
        public float inputFloatEffect;
        public float inputFloatRange;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCActiveHandItemSlotItemStackOverwrite
    {
        public string inputStringModID;
        public string inputStringBlockItem;
    }

    /// <summary>
    /// This class and the unsuffixed, tier 2 and tier 3 slot classes have identical members, and
    /// therefore identical implicit tags and wire bytes. Only the message type tells them apart, so
    /// a field change made to one leaves the others out of step.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlayerCurrentlySelectedWandTier1SpellSlotNumber
    {
        public string inputStringName;
        public int inputIntSanctumSlot;
        public int inputIntManaCost;
        public float inputFloatCastTime;
        public float inputFloatDuration;
        public float inputFloatDamage;
        public float inputFloatStats;
        public float inputFloatEffect;
        public float inputFloatRange;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlayerCurrentlySelectedWandTier2SpellSlotNumber
    {
        public string inputStringName;
        public int inputIntSanctumSlot;
        public int inputIntManaCost;
        public float inputFloatCastTime;
        public float inputFloatDuration;
        public float inputFloatDamage;
        public float inputFloatStats;
        public float inputFloatEffect;
        public float inputFloatRange;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlayerCurrentlySelectedWandTier3SpellSlotNumber
    {
        public string inputStringName;
        public int inputIntSanctumSlot;
        public int inputIntManaCost;
        public float inputFloatCastTime;
        public float inputFloatDuration;
        public float inputFloatDamage;
        public float inputFloatStats;
        public float inputFloatEffect;
        public float inputFloatRange;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCAdminToolPlayerUnlockAllSpells
    {
        /// <summary>
        /// inputStringWA sorts after inputStringSecondary because 'W' comes after 'S'. Secondary is
        /// therefore tag 1 and WA tag 2, despite the declaration order.
        /// </summary>
        public string inputStringWA;
        public string inputStringSecondary;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCAdminToolPlayerForgetAllSpells
    {
        public string inputStringWA;
        public string inputStringSecondary;
    }

    /// <summary>
    /// Both admin mana classes have no members, so each is an empty body whose type alone is the
    /// request.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCAdminToolPlayerManaReplenishToMax
    {
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCAdminToolPlayerMaxManaIncrease
    {
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCItemUseBlockChangeAndItemstackSpawn
    {
        /// <summary>
        /// Block-change packets pair a mod ID and a block or item string with integer block
        /// coordinates. Implicit numbering puts the ints first (X 1, Y 2, Z 3), then
        /// inputStringBlockItem 4 and inputStringModID 5.
        /// </summary>
        public string inputStringModID;
        public string inputStringBlockItem;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSpellTransmutationBlockChange
    {
        public string inputStringModID;
        public string inputStringBlockItem;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSpellTransmutationDropItemStack
    {
        public string inputStringModID;
        public string inputStringBlockItem;
        /// <summary>
        /// inputIntStackAmount sorts after the position ints ('P' before 'S'), so X, Y, Z are 1 to
        /// 3, StackAmount is 4, BlockItem 5 and ModID 6.
        /// </summary>
        public int inputIntStackAmount;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSwapInventoryInGroundStorageBlockEntity
    {
        public string inputStringModID;
        public string inputStringBlockItem;
        /// <summary>
        /// inputIntInventorySlot sorts before the position ints, so it is tag 1, X, Y and Z are 2
        /// to 4, and the two strings are 5 and 6.
        /// </summary>
        public int inputIntInventorySlot;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlayerManaConsumed
    {
        /// <summary>
        /// inputIntExpEarned is tag 1 and inputIntManaToConsume is tag 2. Zero is a valid value and
        /// is simply not written.
        /// </summary>
        public int inputIntManaToConsume;
        public int inputIntExpEarned;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlayerManaReplenished
    {
        public int inputIntManaToReplenished;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlayerUnlockSpecificSpells
    {
        public string inputStringSpellToUnlock;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSpellGrowthUpdateBlockEntityTreeAttribute
    {
        public string inputStringModID;
        public string inputStringBlockItem;
        /// <summary>
        /// The float sorts first, so inputFloatStrength is tag 1, ahead of the position ints and
        /// the strings.
        /// </summary>
        public float inputFloatStrength;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSpellFertilizeUpdateBlockEntityTreeAttribute
    {
        public string inputStringModID;
        public string inputStringBlockItem;
        public float inputFloatStrength;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSpellHydrateCropsUpdateBlockEntityTreeAttribute
    {
        public string inputStringModID;
        public string inputStringBlockItem;
        /// <summary>
        /// The float is named Modifier here rather than Strength, but it still sorts first and
        /// keeps tag 1, so the layout matches the growth and fertilize packets.
        /// </summary>
        public float inputFloatModifier;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSpawnItemStackAndRemoveItemInHand
    {
        /// <summary>
        /// Bools sort first: inputBoolIsBlock 1 and inputBoolRemoveItemInHand 2. Then come the
        /// double positions X 3, Y 4 and Z 5, inputIntRightLeftBoth 6, inputStringBlockItem 7 and
        /// inputStringModID 8. Position here is a double, not a block int.
        /// </summary>
        public bool inputBoolIsBlock;
        public string inputStringModID;
        public string inputStringBlockItem;
        public bool inputBoolRemoveItemInHand;
        public int inputIntRightLeftBoth;
        public double inputDoublePosX;
        public double inputDoublePosY;
        public double inputDoublePosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCEntityBehaviorMeditationActive
    {
        public bool inputBoolMeditationActive;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlayerTemporalStabilityDrain
    {
        /// <summary>
        /// The drain amount is a double, unlike the int mana amounts in the mana packets.
        /// </summary>
        public double inputDoubleTSToDrain;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCBlockSanctumSoulbindPlayerID
    {
        /// <summary>
        /// The soulbind and release packets carry only a block position; no player ID field is
        /// sent.
        /// </summary>
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCBlockSanctumReleasePlayerID
    {
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCPlayerSanctumSoulboundItemGrimoireSpellMemorize
    {
        /// <summary>
        /// Implicit order puts the six floats first (CastTime 1, Damage 2, Duration 3, Effect 4,
        /// Range 5, Stats 6), then inputIntManaCost 7, inputIntSpellSlot 8 and
        /// inputStringGrimoirePathName 9.
        /// </summary>
        public int inputIntSpellSlot;
        public string inputStringGrimoirePathName;
        public int inputIntManaCost;
        public float inputFloatCastTime;
        public float inputFloatDuration;
        public float inputFloatDamage;
        public float inputFloatStats;
        public float inputFloatEffect;
        public float inputFloatRange;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCBlockSanctumGrimoireSlotEmptyDeleteSpellInfo
    {
        /// <summary>
        /// inputIntPosX, Y and Z sort before inputIntSlot, giving tags 1 to 3 and 4, and the spell
        /// name string is 5.
        /// </summary>
        public string inputStringGrimoireSpellName;
        public int inputIntSlot;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCBlockEntityOculusPedestalCreateCipher
    {
        public string inputStringCipherEnd;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCBlockEntitySpellForgePoweredOn
    {
        /// <summary>
        /// inputBoolPoweredOn sorts first as tag 1, X, Y and Z follow as 2 to 4, and the spell
        /// string is 5.
        /// </summary>
        public bool inputBoolPoweredOn;
        public string inputStringSpellToCreate;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCBlockManaVaultSiphonManaFromPlayerToManaLacrima
    {
        public string inputStringModID;
        public string inputStringBlockItem;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
        /// <summary>
        /// inputIntAmountPerTick sorts ahead of the position ints ('A' before 'P'), so it is tag 1
        /// even though it is declared last.
        /// </summary>
        public int inputIntAmountPerTick;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class NetworkMessageItemNameChange
    {
        /// <summary>
        /// Has the same single inputMessage field as PCSendMessageToPlayer and PCItemTransmogStone,
        /// so all three produce the same bytes and differ only by type.
        /// </summary>
        public string inputMessage;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCRiftBlockChangeToUnstableBlock
    {
        public string inputStringModID;
        public string inputStringBlockItem;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
        /// <summary>
        /// Besides the new block, the packet names the replaced block by domain and path in two
        /// strings. Sorted, the tags run X 1, Y 2, Z 3, inputStringBlockItem 4, inputStringModID 5,
        /// inputStringOldBlockDomain 6 and inputStringOldBlockPath 7.
        /// </summary>
        public string inputStringOldBlockDomain;
        public string inputStringOldBlockPath;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCRiftBlockChangeToFlower
    {
        public string inputStringModID;
        public string inputStringBlockItem;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCRiftbloomBlockChange
    {
        public string inputStringModID;
        public string inputStringBlockItem;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCMagicWardBlockExchange
    {
        public string inputStringModID;
        public string inputStringBlockItem;
        public int inputIntPosX;
        public int inputIntPosY;
        public int inputIntPosZ;
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCItemTransmogStone
    {
        /// <summary>
        /// A single string as tag 1, matching the layout of the other one-message classes.
        /// </summary>
        public string inputMessage;
    }
}
