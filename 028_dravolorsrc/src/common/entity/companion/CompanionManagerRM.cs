/*
 * Keeps a player's one companion in step with keys stored on the player's WatchedAttributes. An
 * "active" pair links to the live body by entity ID and companion UID. A "saved" group holds the
 * Animus identity (UID, name, calling, tier, soul stability) and its body (entity code, form,
 * variant, health, mana, gear, effects). Binding creates or rebinds the identity, and summoning
 * builds a body from a vessel. Logout saves and despawns the body; login and dismissal restores
 * rebuild it from the record. Soul stability is kept equal on record and entity, and at zero it
 * clears the calling and blocks summoning until rebinding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dravolor.src.common.entitybehavior.companion;
using dravolor.src.common.item.resource;
using dravolor.src.system;
using dravolor.src.system.abstracts;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.companions;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.companion
{
    /// <summary>
    /// Holds no per-player fields. Everything about a player's companion is read from and written
    /// to that player's WatchedAttributes, so no method needs setup and consecutive calls see each
    /// other's writes. The only shared instances are the material tables and the status-effect
    /// helper.
    /// </summary>
    public static class CompanionManagerRM
    {
        /// <summary>
        /// This class only reads and removes the two active keys. GetActiveCompanion needs both
        /// present and matching the entity, and ClearActiveCompanionLink always removes them
        /// together.
        /// </summary>
        private const string ActiveCompanionEntityIDKey = "activecompanionentityid_rm";
        private const string ActiveCompanionUIDKey = "activecompanionuid_rm";
        /// <summary>
        /// The saved keys form two groups. The body group is the active flag, dismissed flag,
        /// entity code, form, variant, stance, order, health, mana, inventory, accessories and
        /// effects, and ClearSavedCompanionBody wipes it. UID, name, calling, soul stability and
        /// tier are the Animus identity, which survives losing a body and is removed only by
        /// ClearSavedCompanion.
        /// </summary>
        private const string SavedCompanionActiveKey = "savedcompanionactive_rm";
        private const string SavedCompanionIsDismissedKey = "savedcompaniondismissed_rm";
        private const string SavedCompanionUidKey = "savedcompanionuid_rm";
        private const string SavedCompanionNameKey = "savedcompanionname_rm";
        private const string SavedCompanionEntityCodeKey = "savedcompanionentitycode_rm";
        private const string SavedCompanionFormKey = "savedcompanionform_rm";
        private const string SavedCompanionCallingKey = "savedcompanioncalling_rm";
        private const string SavedCompanionVariantKey = "savedcompanionvariant_rm";
        private const string SavedCompanionCombatStanceKey = "savedcompanioncombatstance_rm";
        private const string SavedCompanionMovementOrderKey = "savedcompanionmovementorder_rm";
        private const string SavedCompanionCurrentHealthKey = "savedcompanioncurrenthealth_rm";
        private const string SavedCompanionCurrentManaKey = "savedcompanioncurrentmana_rm";
        private const string SavedCompanionInventoryKey = "savedcompanioninventory_rm";
        private const string SavedCompanionRideableAccessoriesKey = "savedcompanionrideableaccessories_rm";
        private const string SavedCompanionStatusEffectsKey = "savedcompanionstatuseffects_rm";
        /// <summary>
        /// Soul stability is kept both here and on the companion entity. The methods that change it
        /// write the record and call SyncSoulStability in the same call, so the two stay equal.
        /// </summary>
        private const string SavedCompanionSoulStabilityCurrentKey = "savedcompanionsoulstabilitycurrent_rm";
        private const string SavedCompanionSoulStabilityMaximumKey = "savedcompanionsoulstabilitymaximum_rm";
        private const string SavedCompanionTierKey = "savedcompaniontier_rm";
        /// <summary>
        /// Calling items are recognised by this prefix on the code path alone, with the domain
        /// ignored. The remainder of the path is parsed as an ECompanionCallingRM name.
        /// </summary>
        private const string CompanionCallingItemCodePrefix = "companioncalling-";

        /// <summary>
        /// One shared helper, used to query, remove and re-apply status effects both on companions
        /// when saving and on the owner for Soul Division.
        /// </summary>
        private static readonly StatusEffectsRM StatusEffects = new();

        /// <summary>
        /// Each variant table maps a full item code, domain included, to a variant. Keys are
        /// matched against Collectible.Code.ToString(), so "game:charcoal" matches but a bare path
        /// would not. A form's default variant has no entry, so no material ever selects it.
        /// </summary>
        private static readonly Dictionary<string, ECompanionSkeletonVariantRM> CompanionSkeletonVariantItems = new()
        {
            { "dravolor:bloodstone", ECompanionSkeletonVariantRM.Crimson },
            { "game:charcoal", ECompanionSkeletonVariantRM.Blackened },
            { "game:ingot-gold", ECompanionSkeletonVariantRM.Golden }
        };

        private static readonly Dictionary<string, ECompanionTreantVariantRM> CompanionTreantVariantItems = new()
        {
            { "game:log-placed-birch-ud", ECompanionTreantVariantRM.Birch },
            { "game:log-placed-oak-ud", ECompanionTreantVariantRM.Oak },
            { "game:log-placed-maple-ud", ECompanionTreantVariantRM.Maple },
            { "game:log-placed-pine-ud", ECompanionTreantVariantRM.Pine },
            { "game:log-placed-acacia-ud", ECompanionTreantVariantRM.Acacia },
            { "game:log-placed-kapok-ud", ECompanionTreantVariantRM.Kapok },
            { "game:log-placed-baldcypress-ud", ECompanionTreantVariantRM.BaldCypress },
            { "game:log-placed-larch-ud", ECompanionTreantVariantRM.Larch },
            { "game:log-placed-redwood-ud", ECompanionTreantVariantRM.Redwood },
            { "game:log-placed-ebony-ud", ECompanionTreantVariantRM.Ebony },
            { "game:log-placed-walnut-ud", ECompanionTreantVariantRM.Walnut },
            { "game:log-placed-purpleheart-ud", ECompanionTreantVariantRM.Purpleheart }
        };

        private static readonly Dictionary<string, ECompanionRockGolemVariantRM> CompanionRockGolemVariantItems = new()
        {
            { "dravolor:astralith-rock", ECompanionRockGolemVariantRM.Astralith },
            { "dravolor:xegonite-rock", ECompanionRockGolemVariantRM.Xegonite },
            { "dravolor:netherite-rock", ECompanionRockGolemVariantRM.Netherite },
            { "game:ingot-eldrathium", ECompanionRockGolemVariantRM.Eldrathium },
            { "dravolor:abysium-rock", ECompanionRockGolemVariantRM.Abysium },
            { "dravolor:runestone-bloodstone", ECompanionRockGolemVariantRM.Bloodstone },
            { "dravolor:runestone-moonstone", ECompanionRockGolemVariantRM.Moonstone }
        };

        /// <summary>
        /// Has three outcomes, decided by the saved UID and current soul stability. No UID creates
        /// a fresh identity at tier 1 and returns true. A UID with stability above zero is refused.
        /// A UID at zero stability, a fractured Animus, is refilled to the maximum for its saved
        /// tier and returns true.
        /// </summary>
        public static bool TryBindAnimus(IServerPlayer player)
        {
            // Client-side calls and players without an entity return false before anything is read
            // or written.
            if (player?.Entity == null || player.Entity.Api.Side != EnumAppSide.Server)
                return false;

            string savedCompanionUID = player.Entity.WatchedAttributes.GetString(
                SavedCompanionUidKey,
                string.Empty
            );

            // An empty or whitespace UID counts as no Animus. Leftover body data and the link are
            // wiped first, so the new identity cannot inherit an old body.
            if (string.IsNullOrWhiteSpace(savedCompanionUID))
            {
                // Create a brand-new Animus identity.
                ClearSavedCompanionBody(player);
                ClearActiveCompanionLink(player);

                // Tier 1 gives a maximum of 3 (3 + (1 - 1)), and current stability starts full at
                // 3.
                int newAnimusTier = 1;
                int newAnimusMaximumSoulStability = GetMaximumSoulStability(newAnimusTier);

                // Format "N" gives 32 hex digits without hyphens. Every later body is matched
                // against this UID.
                player.Entity.WatchedAttributes.SetString(
                    SavedCompanionUidKey,
                    Guid.NewGuid().ToString("N")
                );

                player.Entity.WatchedAttributes.SetString(
                    SavedCompanionNameKey,
                    string.Empty
                );

                player.Entity.WatchedAttributes.SetInt(
                    SavedCompanionSoulStabilityCurrentKey,
                    newAnimusMaximumSoulStability
                );

                player.Entity.WatchedAttributes.SetInt(
                    SavedCompanionSoulStabilityMaximumKey,
                    newAnimusMaximumSoulStability
                );

                player.Entity.WatchedAttributes.SetInt(
                    SavedCompanionTierKey,
                    newAnimusTier
                );

                // No calling is chosen at binding. SaveCompanion later writes the calling of
                // whatever body gets built.
                player.Entity.WatchedAttributes.SetInt(
                    SavedCompanionCallingKey,
                    (int)ECompanionCallingRM.None
                );

                // Each changed key is marked dirty so the new values are sent to clients along
                // with the player entity.
                player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionUidKey);
                player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionNameKey);
                player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionSoulStabilityCurrentKey);
                player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionSoulStabilityMaximumKey);
                player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionTierKey);
                player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionCallingKey);

                player.SendMessage(
                    GlobalConstants.GeneralChatGroup,
                    "A new Animus has bound itself to your soul.",
                    EnumChatType.Notification
                );

                return true;
            }

            // Existing Animus identity.
            // If it is already bound, do not restore it.
            int currentSoulStability = player.Entity.WatchedAttributes.GetInt(
                SavedCompanionSoulStabilityCurrentKey,
                0
            );

            // A missing stability key reads as 0 here, so an identity without a stored value is
            // treated as fractured and gets rebound instead of refused.
            if (currentSoulStability > 0)
            {
                player.SendMessage(
                    GlobalConstants.GeneralChatGroup,
                    "Your Animus is already bound to your soul.",
                    EnumChatType.Notification
                );

                return false;
            }

            // Existing but fractured Animus.
            // Do not clear its calling. Just restore its Soul Stability.
            int animusTier = player.Entity.WatchedAttributes.GetInt(
                SavedCompanionTierKey,
                1
            );

            // The tier is clamped so a missing or out-of-range value still maps to a valid
            // maximum. For example, a stored tier 2 restores to 4 of 4.
            animusTier = GameMath.Clamp(animusTier, 1, 3);

            int restoredMaximumSoulStability = GetMaximumSoulStability(animusTier);

            player.Entity.WatchedAttributes.SetInt(
                SavedCompanionSoulStabilityCurrentKey,
                restoredMaximumSoulStability
            );

            player.Entity.WatchedAttributes.SetInt(
                SavedCompanionSoulStabilityMaximumKey,
                restoredMaximumSoulStability
            );

            player.Entity.WatchedAttributes.MarkPathDirty(
                SavedCompanionSoulStabilityCurrentKey
            );

            player.Entity.WatchedAttributes.MarkPathDirty(
                SavedCompanionSoulStabilityMaximumKey
            );

            player.SendMessage(
                GlobalConstants.GeneralChatGroup,
                "Your fractured Animus has been rebound to your soul.",
                EnumChatType.Notification
            );

            return true;
        }

        /// <summary>
        /// Returns true when the player is free to receive a new body. It returns false only when
        /// the linked entity is still loaded as this player's companion with the same UID. A stale
        /// link, whether a UID without an ID or an ID whose entity is gone or no longer matches, is
        /// cleared and the call succeeds.
        /// </summary>
        public static bool TryPrepareSummon(
            EntityPlayer player,
            IServerPlayer serverPlayer
        )
        {
            if (player == null || serverPlayer == null)
                return false;

            long activeEntityID = player.WatchedAttributes.GetLong(ActiveCompanionEntityIDKey, 0);
            string activeUID = player.WatchedAttributes.GetString(ActiveCompanionUIDKey, string.Empty);

            // No entity ID means nothing is linked. A leftover UID alone is removed so the two
            // link keys stay consistent.
            if (activeEntityID <= 0)
            {
                if (!string.IsNullOrWhiteSpace(activeUID))
                {
                    ClearActiveCompanionLink(serverPlayer);
                }

                return true;
            }

            Entity existingEntity = player.World.GetEntityById(activeEntityID);

            // The entity must be a companion whose UID matches the link and whose owner is this
            // player. A loaded entity failing any of these counts as stale.
            if (existingEntity is EntityCompanionRM existingCompanion &&
                existingCompanion.CompanionUID == activeUID &&
                existingCompanion.OwnerPlayerUID == serverPlayer.PlayerUID)
            {
                serverPlayer.SendMessage(
                    GlobalConstants.GeneralChatGroup,
                    "You already have an active companion.",
                    EnumChatType.Notification
                );

                return false;
            }

            // The player saved state says another companion is active,
            // but the tracked entity is gone. Clear stale tracking only.
            ClearActiveCompanionLink(serverPlayer);
            return true;
        }

        /// <summary>
        /// Builds a body for the bound Animus from a dropped vessel. It validates the request,
        /// clears any stale link, builds the entity code and checks that the created type has the
        /// requested form, calling and variant. Then it spawns and links the body and verifies the
        /// link. Only after that succeeds does it consume one vessel, show the summon effect, warn
        /// about low stability and apply Soul Division.
        /// </summary>
        public static bool TryCreateCompanionFromVessel(
            IServerPlayer player,
            EntityItem vesselEntity,
            ECompanionFormRM companionForm,
            ECompanionCallingRM companionCalling,
            string companionVariant
        )
        {
            // The calling is not validated here; whatever value is passed becomes part of the
            // entity code.
            if (player?.Entity == null ||
                vesselEntity?.Itemstack == null ||
                companionForm == ECompanionFormRM.None ||
                string.IsNullOrWhiteSpace(companionVariant))
            {
                return false;
            }

            if (player.Entity.Api.Side != EnumAppSide.Server)
                return false;

            // Runs before the saved-body check, so a stale link is cleared even when the summon is
            // then refused.
            if (!TryPrepareSummon(player.Entity, player))
                return false;

            bool savedCompanionActive = player.Entity.WatchedAttributes.GetBool(
                SavedCompanionActiveKey,
                false
            );

            // Any saved body, dismissed or not, blocks a new vessel. The existing body has to be
            // restored, unbound or reset first.
            if (savedCompanionActive)
            {
                player.SendMessage(
                    GlobalConstants.GeneralChatGroup,
                    "Your Companion already possesses a body.",
                    EnumChatType.Notification
                );

                return false;
            }

            // Example: Servitor, Treant and "oak" give
            // "dravolor:companion-servitor-treant-oak". The code is empty only when the form
            // is None or the variant is blank.
            string entityCode = GetCompanionEntityCode(
                companionCalling,
                companionForm,
                companionVariant
            );

            if (string.IsNullOrWhiteSpace(entityCode))
            {
                RMReferences.Logger(
                    "No companion entity code is registered for Form: " +
                    companionForm +
                    " | Calling: " +
                    companionCalling +
                    " | Variant: " +
                    companionVariant
                );

                return false;
            }

            EntityProperties entityType = player.Entity.World.GetEntityType(
                new AssetLocation(entityCode)
            );

            // The remaining checks log and return false without spawning anything, so a bad
            // combination never consumes the vessel.
            if (entityType == null)
            {
                RMReferences.Logger("Could not find companion entity type: " + entityCode);
                return false;
            }

            Entity createdEntity = player.Entity.World.ClassRegistry.CreateEntity(entityType);
            EntityCompanionRM companion = createdEntity as EntityCompanionRM;

            if (companion == null)
            {
                RMReferences.Logger("Created vessel entity is not an EntityCompanionRM: " + entityCode);
                return false;
            }

            // The form and calling come from the created entity's own definition. Comparing them
            // with the request rejects any registered code whose definition declares something
            // different.
            if (companion.CompanionForm != companionForm)
            {
                RMReferences.Logger(
                    "Created companion form mismatch. Requested form: " +
                    companionForm +
                    " | Entity form: " +
                    companion.CompanionForm
                );

                return false;
            }

            if (companion.CompanionCalling != companionCalling)
            {
                RMReferences.Logger(
                    "Created companion calling mismatch. Requested calling: " +
                    companionCalling +
                    " | Entity calling: " +
                    companion.CompanionCalling
                );

                return false;
            }

            // The variant is assigned and then read back. If the read-back value differs, compared
            // ignoring case, the summon aborts before spawning.
            companion.CompanionVariant = companionVariant;

            if (!string.Equals(companion.CompanionVariant, companionVariant, StringComparison.OrdinalIgnoreCase))
            {
                RMReferences.Logger(
                    "Created companion variant mismatch. Requested variant: " +
                    companionVariant +
                    " | Entity variant: " +
                    companion.CompanionVariant
                );

                return false;
            }

            // The body spawns at the dropped vessel, raised 0.05 blocks, and faces the player's
            // yaw.
            Vec3d spawnPosition = vesselEntity.Pos.XYZ.Clone();

            companion.Pos.SetPos(
                spawnPosition.X,
                spawnPosition.Y + 0.05,
                spawnPosition.Z
            );

            companion.Pos.SetFrom(companion.Pos);
            companion.Pos.Yaw = player.Entity.Pos.Yaw;

            // Spawning comes first, so the entity is in the world before it is initialised and
            // linked. The verification that follows looks the body up through the world.
            player.Entity.World.SpawnEntity(companion);

            companion.InitializeCompanion(player);
            companion.EnsureLinkedToOwner(player);

            // Verification uses the same lookup every other method relies on. The owner must be
            // set, and the player's active link must resolve to this exact entity ID and UID. Any
            // failure despawns the body and returns false before the vessel is consumed.
            EntityCompanionRM activeCompanion = GetActiveCompanion(player);

            if (!companion.HasOwner ||
                activeCompanion == null ||
                activeCompanion.EntityId != companion.EntityId ||
                activeCompanion.CompanionUID != companion.CompanionUID)
            {
                RMReferences.Logger(
                    "New companion vessel failed to link to player. | " +
                    "EntityId: " + companion.EntityId +
                    " | CompanionUID: " + companion.CompanionUID +
                    " | OwnerUID: " + companion.OwnerPlayerUID
                );

                EntityDespawnData data = new EntityDespawnData
                {
                    Reason = EnumDespawnReason.Removed
                };

                (companion.World as IServerWorldAccessor)?.DespawnEntity(companion, data);

                return false;
            }

            // A second link check runs 250 ms later. If the body is still alive and not despawning
            // but the active link no longer resolves to it, the body is linked again.
            player.Entity.World.RegisterCallback(
                delay =>
                {
                    if (companion == null || !companion.Alive || companion.ShouldDespawn)
                        return;

                    EntityCompanionRM linkedCompanion = GetActiveCompanion(player);

                    if (linkedCompanion == null || linkedCompanion.EntityId != companion.EntityId)
                    {
                        companion.EnsureLinkedToOwner(player);
                    }
                },
                250
            );

            // Exactly one vessel is taken from the dropped stack. An emptied stack entity is
            // removed; otherwise its attributes are marked dirty so clients see the smaller count.
            vesselEntity.Itemstack.StackSize--;

            if (vesselEntity.Itemstack.StackSize <= 0)
            {
                vesselEntity.Die(EnumDespawnReason.Removed);
            }
            else
            {
                vesselEntity.WatchedAttributes.MarkAllDirty();
            }

            // The dismissed restore sends the same summon effect with the same parameters. Here it
            // is sent only once the vessel has been spent.
            RMHelpers.SendPacketShaderWorldEffect(
                companion.World,
                companion.Pos.XYZ,
                companion.Pos.Dimension,
                EShaderWorldEffectType.SummonCompanion,
                new Vec4f(0.23f, 0.13f, 0.04f, 1.0f),
                new Vec4f(0.72f, 0.20f, 0.90f, 1.0f),
                2000f,
                1.5f,
                64f
            );

            // The warning reads the new entity's own stability, and Soul Division is applied last.
            // All three spawn paths end with these same steps.
            SendLowSoulStabilityWarning(player, companion);

            ApplySoulDivision(player);

            return true;
        }

        /// <summary>
        /// Respawns a body that was saved with the dismissed flag, at a position chosen by the
        /// caller. The active and dismissed flags must both be true. Unlike the login path, any
        /// failure returns false without clearing the saved record, so the same dismissed body can
        /// be tried again later.
        /// </summary>
        public static bool TryRestoreDismissedCompanion(
            IServerPlayer player,
            Vec3d spawnPosition
        )
        {
            if (player?.Entity == null || spawnPosition == null)
                return false;

            if (player.Entity.Api.Side != EnumAppSide.Server)
                return false;

            bool savedCompanionActive = player.Entity.WatchedAttributes.GetBool(
                SavedCompanionActiveKey,
                false
            );

            bool savedCompanionIsDismissed = player.Entity.WatchedAttributes.GetBool(
                SavedCompanionIsDismissedKey,
                false
            );

            if (!savedCompanionActive || !savedCompanionIsDismissed)
                return false;

            string companionUID = player.Entity.WatchedAttributes.GetString(
                SavedCompanionUidKey,
                string.Empty
            );

            string entityCode = player.Entity.WatchedAttributes.GetString(
                SavedCompanionEntityCodeKey,
                string.Empty
            );

            ECompanionFormRM companionForm = (ECompanionFormRM)player.Entity.WatchedAttributes.GetInt(
                SavedCompanionFormKey,
                (int)ECompanionFormRM.None
            );

            ECompanionCallingRM companionCalling = (ECompanionCallingRM)player.Entity.WatchedAttributes.GetInt(
                SavedCompanionCallingKey,
                (int)ECompanionCallingRM.None
            );

            string companionVariant = player.Entity.WatchedAttributes.GetString(
                SavedCompanionVariantKey,
                string.Empty
            );

            // All four identity parts must be present. A blank value means there is no complete
            // body to rebuild, and the call returns false.
            if (string.IsNullOrWhiteSpace(companionUID) ||
                string.IsNullOrWhiteSpace(entityCode) ||
                companionForm == ECompanionFormRM.None ||
                string.IsNullOrWhiteSpace(companionVariant))
            {
                return false;
            }

            EntityProperties entityType = player.Entity.World.GetEntityType(
                new AssetLocation(entityCode)
            );

            if (entityType == null)
            {
                RMReferences.Logger("Could not restore dismissed companion entity type: " + entityCode);
                return false;
            }

            Entity createdEntity = player.Entity.World.ClassRegistry.CreateEntity(entityType);
            EntityCompanionRM companion = createdEntity as EntityCompanionRM;

            if (companion == null)
            {
                RMReferences.Logger("Restored dismissed entity is not an EntityCompanionRM: " + entityCode);
                return false;
            }

            // Only form and calling are checked against the created type; the saved variant is
            // handed on to RestoreCompanion.
            if (companion.CompanionForm != companionForm ||
                companion.CompanionCalling != companionCalling)
            {
                RMReferences.Logger(
                    "Dismissed companion identity mismatch. Saved Form: " +
                    companionForm +
                    " | Calling: " +
                    companionCalling
                );

                return false;
            }

            // The saved stance and movement order keys are not read here. Every restored body
            // starts Defensive and following.
            ECompanionCombatStance restoredCombatStance = ECompanionCombatStance.Defensive;
            ECompanionMovementOrder restoredMovementOrder = ECompanionMovementOrder.Follow;

            // -1 is the value passed on when no health or mana was saved.
            float savedHealth = player.Entity.WatchedAttributes.GetFloat(
                SavedCompanionCurrentHealthKey,
                -1f
            );

            float savedMana = player.Entity.WatchedAttributes.GetFloat(
                SavedCompanionCurrentManaKey,
                -1f
            );

            // The trees are read before spawning. An entry that is missing or not a TreeAttribute
            // becomes null, and that part of the restore is skipped.
            TreeAttribute savedInventoryTree = player.Entity.WatchedAttributes[SavedCompanionInventoryKey] as TreeAttribute;
            TreeAttribute savedEffectsTree = player.Entity.WatchedAttributes[SavedCompanionStatusEffectsKey] as TreeAttribute;
            TreeAttribute savedAccessoriesTree = player.Entity.WatchedAttributes[SavedCompanionRideableAccessoriesKey] as TreeAttribute;

            Vec3d safeSpawnPosition = spawnPosition.Clone();

            companion.Pos.SetPos(
                safeSpawnPosition.X,
                safeSpawnPosition.Y + 0.05,
                safeSpawnPosition.Z
            );

            // PositionBeforeFalling is also set to the spawn point, a step the login restore does
            // not take.
            companion.Pos.SetFrom(companion.Pos);
            companion.PositionBeforeFalling.Set(companion.Pos);
            companion.Pos.Yaw = player.Entity.Pos.Yaw;

            player.Entity.World.SpawnEntity(companion);

            string savedName = player.Entity.WatchedAttributes.GetString(
                SavedCompanionNameKey,
                string.Empty
            );

            // RestoreCompanion receives the identity and resources. If it refuses, the spawned
            // body is despawned and the saved record is left as it was.
            if (!companion.RestoreCompanion(
                    player,
                    companionUID,
                    savedName,
                    companionForm,
                    companionCalling,
                    companionVariant,
                    restoredCombatStance,
                    restoredMovementOrder,
                    savedHealth,
                    savedMana
            ))
            {
                EntityDespawnData data = new EntityDespawnData
                {
                    Reason = EnumDespawnReason.Removed
                };

                (companion.World as IServerWorldAccessor)?.DespawnEntity(companion, data);
                return false;
            }

            RMHelpers.SendPacketShaderWorldEffect(
                companion.World,
                companion.Pos.XYZ,
                companion.Pos.Dimension,
                EShaderWorldEffectType.SummonCompanion,
                new Vec4f(0.23f, 0.13f, 0.04f, 1.0f),
                new Vec4f(0.72f, 0.20f, 0.90f, 1.0f),
                2000f,
                1.5f,
                64f
            );

            // Gear is restored only after RestoreCompanion succeeds. RestoreCurrentResources then
            // runs again with the same saved values, so health and mana are applied once inventory
            // and accessories are in place.
            EntityBehaviorCompanionInventoryRM inventoryBehavior =
                companion.GetBehavior<EntityBehaviorCompanionInventoryRM>();

            if (inventoryBehavior != null && savedInventoryTree != null)
            {
                inventoryBehavior.RestoreInventoryFromTree(savedInventoryTree);
            }

            RestoreSavedCompanionRideableAccessories(
                companion,
                savedAccessoriesTree
            );

            companion.RestoreCurrentResources(savedHealth, savedMana);

            // Effects are recast 250 ms later, and only if the body is still alive and not
            // despawning. They come from the tree read before spawning.
            player.Entity.World.RegisterCallback(
                delay =>
                {
                    if (companion == null || !companion.Alive || companion.ShouldDespawn)
                        return;

                    RestoreSavedCompanionEffects(player, companion, savedEffectsTree);
                },
                250
            );

            // Only the dismissed flag is cleared. The active flag stays true, so the record now
            // describes a body that is out in the world.
            player.Entity.WatchedAttributes.SetBool(
                SavedCompanionIsDismissedKey,
                false
            );

            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionIsDismissedKey);

            SendLowSoulStabilityWarning(player, companion);

            ApplySoulDivision(player);

            return true;
        }

        /// <summary>
        /// Finds the linked companion and passes the move to RecallToOwner, returning its result.
        /// The dimension defaults to the player's own when none is given. A missing companion is
        /// reported to the player and returns false.
        /// </summary>
        public static bool TryRecallCompanion(
            IServerPlayer player,
            Vec3d requestedPosition,
            int? requestedDimension = null
        )
        {
            if (player?.Entity == null)
                return false;

            EntityCompanionRM companion = GetActiveCompanion(player);

            if (companion == null)
            {
                player.SendMessage(
                    GlobalConstants.GeneralChatGroup,
                    "Your companion could not be found.",
                    EnumChatType.Notification
                );

                return false;
            }

            int recallDimension = requestedDimension ?? player.Entity.Pos.Dimension;

            return companion.RecallToOwner(player, requestedPosition, recallDimension);
        }

        /// <summary>
        /// The selected entity must be the player's linked active companion, matched by entity ID,
        /// and must report ownership by this player. Only then is Dismiss called and its result
        /// returned.
        /// </summary>
        public static bool TryDismissCompanion(
            IServerPlayer player,
            Entity selectedEntity
        )
        {
            if (player?.Entity == null ||
                selectedEntity is not EntityCompanionRM companion)
            {
                return false;
            }

            EntityCompanionRM activeCompanion = GetActiveCompanion(player);

            if (activeCompanion == null ||
                activeCompanion.EntityId != companion.EntityId ||
                !companion.IsOwnedBy(player))
            {
                return false;
            }

            return companion.Dismiss(player);
        }

        /// <summary>
        /// Uses the same three checks as TryDismissCompanion, then returns the result of
        /// UnbindVessel.
        /// </summary>
        public static bool TryUnbindCompanionVessel(
            IServerPlayer player,
            Entity selectedEntity
        )
        {
            if (player?.Entity == null ||
                selectedEntity is not EntityCompanionRM companion)
            {
                return false;
            }

            EntityCompanionRM activeCompanion = GetActiveCompanion(player);

            if (activeCompanion == null ||
                activeCompanion.EntityId != companion.EntityId ||
                !companion.IsOwnedBy(player))
            {
                return false;
            }

            return companion.UnbindVessel(player);
        }

        /// <summary>
        /// Gate for summoning. It requires a saved Animus UID and soul stability above zero, and
        /// tells the player which requirement failed. Bodies and links are not checked here;
        /// TryPrepareSummon and the saved-body check cover those.
        /// </summary>
        public static bool CanSummonCompanion(
            IServerPlayer player
        )
        {
            if (player?.Entity == null)
                return false;

            // Must have a bound Animus identity.
            string animusUID = player.Entity.WatchedAttributes.GetString(
                SavedCompanionUidKey,
                string.Empty
            );

            if (string.IsNullOrWhiteSpace(animusUID))
            {
                player.SendMessage(
                    GlobalConstants.GeneralChatGroup,
                    "You do not have a bound Animus.",
                    EnumChatType.Notification
                );

                return false;
            }

            // Must not be fractured.
            int currentSoulStability = player.Entity.WatchedAttributes.GetInt(
                SavedCompanionSoulStabilityCurrentKey,
                0
            );

            // A missing stability key reads as 0, so summoning is blocked until the Animus has
            // been rebound.
            if (currentSoulStability <= 0)
            {
                player.SendMessage(
                    GlobalConstants.GeneralChatGroup,
                    "<font color=\"#ff8484\">Your Animus is fractured. You must rebind it with the 'Ritual of Binding' before it can inhabit a new vessel.</font>",
                    EnumChatType.Notification
                );

                return false;
            }

            return true;
        }

        /// <summary>
        /// Falls back to the form's default variant when the item is absent or is not a material
        /// for that form, so the result is empty only for a form without a default. Example:
        /// Skeleton with game:ingot-gold gives "golden"; Skeleton with an unlisted item gives
        /// "plain".
        /// </summary>
        public static string GetCompanionVariantFromItem(
            ECompanionFormRM companionForm,
            ItemStack itemStack
        )
        {
            if (TryGetCompanionVariantFromItem(companionForm, itemStack, out string companionVariant))
            {
                return companionVariant;
            }

            return GetDefaultCompanionVariant(companionForm);
        }

        /// <summary>
        /// Looks up the item's full code in the given form's table only, so a log offered to a
        /// Skeleton does not match. On success the variant is the enum name in lower case; for
        /// example, Treant and game:log-placed-baldcypress-ud give "baldcypress".
        /// </summary>
        private static bool TryGetCompanionVariantFromItem(
            ECompanionFormRM companionForm,
            ItemStack itemStack,
            out string companionVariant
        )
        {
            companionVariant = string.Empty;

            // With no item code or with form None, the result is false and the out value stays
            // empty.
            if (itemStack?.Collectible?.Code == null || companionForm == ECompanionFormRM.None)
                return false;

            string itemCode = itemStack.Collectible.Code.ToString();

            if (companionForm == ECompanionFormRM.Skeleton)
            {
                if (CompanionSkeletonVariantItems.TryGetValue(itemCode, out ECompanionSkeletonVariantRM variant))
                {
                    companionVariant = variant.ToString().ToLowerInvariant();
                    return true;
                }

                return false;
            }

            if (companionForm == ECompanionFormRM.Treant)
            {
                if (CompanionTreantVariantItems.TryGetValue(itemCode, out ECompanionTreantVariantRM variant))
                {
                    companionVariant = variant.ToString().ToLowerInvariant();
                    return true;
                }

                return false;
            }

            if (companionForm == ECompanionFormRM.RockGolem)
            {
                if (CompanionRockGolemVariantItems.TryGetValue(itemCode, out ECompanionRockGolemVariantRM variant))
                {
                    companionVariant = variant.ToString().ToLowerInvariant();
                    return true;
                }

                return false;
            }
            return false;
        }

        /// <summary>
        /// Collects every live, non-despawning item entity within 1.5 blocks horizontally and
        /// vertically of the target whose item is a material for this form. The filter does the
        /// matching; the loop only narrows the type to EntityItem.
        /// </summary>
        public static EntityItem[] GetCompanionVariantEntities(
            EntityPlayer player,
            Vec3d targetPosition,
            ECompanionFormRM companionForm
        )
        {
            if (player == null || targetPosition == null || companionForm == ECompanionFormRM.None)
            {
                return Array.Empty<EntityItem>();
            }

            Entity[] entities = player.World.GetEntitiesAround(
                targetPosition,
                1.5f,
                1.5f,
                entity =>
                {
                    if (entity is not EntityItem entityItem ||
                        !entityItem.Alive ||
                        entityItem.ShouldDespawn ||
                        entityItem.Itemstack == null)
                    {
                        return false;
                    }

                    return TryGetCompanionVariantFromItem(
                        companionForm,
                        entityItem.Itemstack,
                        out _
                    );
                }
            );

            // With no player, position or form, or no match, the result is an empty array, never
            // null.
            if (entities == null || entities.Length == 0)
            {
                return Array.Empty<EntityItem>();
            }

            List<EntityItem> variantEntities = new List<EntityItem>();

            for (int i = 0; i < entities.Length; i++)
            {
                if (entities[i] is EntityItem entityItem)
                {
                    variantEntities.Add(entityItem);
                }
            }

            return variantEntities.ToArray();
        }

        /// <summary>
        /// Returns the single dropped vessel near the target. It returns null when there is none or
        /// more than one, so a caller never has to pick between vessels.
        /// </summary>
        public static EntityItem GetCompanionVesselEntity(
            EntityPlayer player,
            Vec3d targetPosition
        )
        {
            if (player == null || targetPosition == null)
                return null;

            Entity[] entities = player.World.GetEntitiesAround(
                targetPosition,
                1.5f,
                1.5f,
                entity =>
                {
                    // A stack that is not a companion vessel item fails the filter, as do dead or
                    // despawning item entities.
                    if (entity is not EntityItem entityItem ||
                        !entityItem.Alive ||
                        entityItem.ShouldDespawn ||
                        entityItem.Itemstack?.Item is not ItemCompanionVesselRM)
                    {
                        return false;
                    }

                    return true;
                }
            );

            if (entities == null || entities.Length == 0)
                return null;

            if (entities.Length > 1)
            {
                // Ambiguous.
                return null;
            }

            return entities[0] as EntityItem;
        }

        /// <summary>
        /// Runs the same search as GetCompanionVesselEntity but returns every match, for callers
        /// that handle several vessels.
        /// </summary>
        public static EntityItem[] GetCompanionVesselEntities(
            EntityPlayer player,
            Vec3d targetPosition
        )
        {
            if (player == null || targetPosition == null)
                return Array.Empty<EntityItem>();

            Entity[] entities = player.World.GetEntitiesAround(
                targetPosition,
                1.5f,
                1.5f,
                entity =>
                {
                    if (entity is not EntityItem entityItem ||
                        !entityItem.Alive ||
                        entityItem.ShouldDespawn ||
                        entityItem.Itemstack?.Item is not ItemCompanionVesselRM)
                    {
                        return false;
                    }

                    return true;
                }
            );

            if (entities == null || entities.Length == 0)
                return Array.Empty<EntityItem>();

            List<EntityItem> vesselEntities = new List<EntityItem>();

            for (int i = 0; i < entities.Length; i++)
            {
                if (entities[i] is EntityItem entityItem)
                {
                    vesselEntities.Add(entityItem);
                }
            }

            return vesselEntities.ToArray();
        }

        /// <summary>
        /// Finds dropped calling items by code prefix only. Whether the rest of the path names a
        /// valid calling is left to GetCompanionCallingFromItem.
        /// </summary>
        public static EntityItem[] GetCompanionCallingEntities(
            EntityPlayer player,
            Vec3d targetPosition
        )
        {
            if (player == null || targetPosition == null)
                return Array.Empty<EntityItem>();

            Entity[] entities = player.World.GetEntitiesAround(
                targetPosition,
                1.5f,
                1.5f,
                entity =>
                {
                    if (entity is not EntityItem entityItem ||
                        !entityItem.Alive ||
                        entityItem.ShouldDespawn ||
                        entityItem.Itemstack?.Collectible?.Code == null ||
                        !entityItem.Itemstack.Collectible.Code.Path.StartsWith(
                            CompanionCallingItemCodePrefix
                        ))
                    {
                        return false;
                    }

                    return true;
                }
            );

            if (entities == null || entities.Length == 0)
                return Array.Empty<EntityItem>();

            List<EntityItem> callingEntities = new List<EntityItem>();

            for (int i = 0; i < entities.Length; i++)
            {
                if (entities[i] is EntityItem entityItem)
                {
                    callingEntities.Add(entityItem);
                }
            }

            return callingEntities.ToArray();
        }

        /// <summary>
        /// Reads the form from the item's code path, ignoring case: "companionvessel-treant" gives
        /// Treant. Anything without the prefix, or with a suffix that does not parse, gives None,
        /// which callers treat as no vessel.
        /// </summary>
        public static ECompanionFormRM GetCompanionFormFromVessel(
            ItemStack vesselStack
        )
        {
            if (vesselStack?.Collectible?.Code == null)
                return ECompanionFormRM.None;

            string codePath = vesselStack.Collectible.Code.Path;

            if (!codePath.StartsWith("companionvessel-"))
                return ECompanionFormRM.None;

            string formKey = codePath.Substring("companionvessel-".Length);

            if (!Enum.TryParse(formKey, true, out ECompanionFormRM companionForm))
                return ECompanionFormRM.None;

            return companionForm;
        }

        /// <summary>
        /// Unlike the form lookup, a missing or unrecognised item falls back to Servitor instead of
        /// None, so a summon always has a calling. For example, the path
        /// "companioncalling-servitor" gives Servitor.
        /// </summary>
        public static ECompanionCallingRM GetCompanionCallingFromItem(
            ItemStack callingStack
        )
        {
            if (callingStack?.Collectible?.Code == null)
                return ECompanionCallingRM.Servitor;

            string codePath = callingStack.Collectible.Code.Path;

            if (!codePath.StartsWith(CompanionCallingItemCodePrefix))
                return ECompanionCallingRM.Servitor;

            string callingKey = codePath.Substring(CompanionCallingItemCodePrefix.Length);

            if (!Enum.TryParse(callingKey, true, out ECompanionCallingRM companionCalling))
                return ECompanionCallingRM.Servitor;

            return companionCalling;
        }

        /// <summary>
        /// Builds the code from lowercased enum names and the lowercased variant. For example,
        /// Servitor, RockGolem and "Moonstone" give
        /// "dravolor:companion-servitor-rockgolem-moonstone". The calling is used as given,
        /// whatever its value.
        /// </summary>
        public static string GetCompanionEntityCode(
            ECompanionCallingRM companionCalling,
            ECompanionFormRM companionForm,
            string companionVariant
        )
        {
            if (companionForm == ECompanionFormRM.None ||
                string.IsNullOrWhiteSpace(companionVariant))
            {
                return string.Empty;
            }

            return
                "dravolor:companion-" +
                companionCalling.ToString().ToLowerInvariant() +
                "-" +
                companionForm.ToString().ToLowerInvariant() +
                "-" +
                companionVariant.ToLowerInvariant();
        }

        /// <summary>
        /// Returns each form's default variant in lower case: "plain", "aged" or "enchantedstone".
        /// Any other form gives an empty string.
        /// </summary>
        public static string GetDefaultCompanionVariant(
            ECompanionFormRM companionForm
        )
        {
            if (companionForm == ECompanionFormRM.Skeleton)
            {
                return ECompanionSkeletonVariantRM.Plain.ToString().ToLowerInvariant();
            }

            if (companionForm == ECompanionFormRM.Treant)
            {
                return ECompanionTreantVariantRM.Aged.ToString().ToLowerInvariant();
            }

            if (companionForm == ECompanionFormRM.RockGolem)
            {
                return ECompanionRockGolemVariantRM.EnchantedStone.ToString().ToLowerInvariant();
            }

            return string.Empty;
        }

        /// <summary>
        /// On logout the live body is saved with the dismissed flag false and then despawned, so
        /// RestoreSavedCompanion rebuilds it at the next login. Saving must come first, while the
        /// body still holds its health, gear and effects. Without a live companion only the stale
        /// link is cleared, and the saved record is kept.
        /// </summary>
        public static void HandlePlayerDisconnect(IServerPlayer player)
        {
            if (player?.Entity == null)
                return;

            EntityCompanionRM companion = GetActiveCompanion(player);

            if (companion == null)
            {
                ClearActiveCompanionLink(player);
                return;
            }

            SaveCompanion(player, companion);

            companion.DespawnForOwnerLogout();
        }

        /// <summary>
        /// Login path. It skips when a linked body already exists, does nothing for a missing or
        /// dismissed body, and repairs an incomplete record. Otherwise it reuses a matching
        /// companion already loaded within 128 blocks, or spawns a fresh one at the player and
        /// restores resources, gear and, after 2 s, effects. Unlike the dismissed path, most spawn
        /// failures discard the saved body.
        /// </summary>
        public static void RestoreSavedCompanion(IServerPlayer player)
        {
            if (player?.Entity == null || player.Entity.Api.Side != EnumAppSide.Server)
                return;

            EntityCompanionRM existingCompanion = GetActiveCompanion(player);

            if (existingCompanion != null)
            {
                RMReferences.Logger(
                    "Companion restore skipped. An active companion already exists. EntityID: " +
                    existingCompanion.EntityId
                );

                // Even if a companion exists, Soul Division still needs a safety pass.
                ApplySoulDivision(player);
                return;
            }

            bool savedCompanionActive = player.Entity.WatchedAttributes.GetBool(
                SavedCompanionActiveKey,
                false
            );

            // No saved body means nothing to spawn, so only a leftover link is removed.
            if (!savedCompanionActive)
            {
                ClearActiveCompanionLink(player);
                return;
            }

            bool savedCompanionIsDismissed = player.Entity.WatchedAttributes.GetBool(
                SavedCompanionIsDismissedKey,
                false
            );

            if (savedCompanionIsDismissed)
            {
                // Dismissed companions are restored manually by the player.
                ClearActiveCompanionLink(player);
                return;
            }

            string companionUID = player.Entity.WatchedAttributes.GetString(
                SavedCompanionUidKey,
                string.Empty
            );

            string entityCode = player.Entity.WatchedAttributes.GetString(
                SavedCompanionEntityCodeKey,
                string.Empty
            );

            ECompanionFormRM companionForm = (ECompanionFormRM)player.Entity.WatchedAttributes.GetInt(
                SavedCompanionFormKey,
                (int)ECompanionFormRM.None
            );

            ECompanionCallingRM companionCalling = (ECompanionCallingRM)player.Entity.WatchedAttributes.GetInt(
                SavedCompanionCallingKey,
                (int)ECompanionCallingRM.None
            );

            string companionVariant = player.Entity.WatchedAttributes.GetString(
                SavedCompanionVariantKey,
                string.Empty
            );

            // A body without an identity cannot be rebound, so the whole record is cleared,
            // including tier and stability.
            if (string.IsNullOrWhiteSpace(companionUID))
            {
                ClearSavedCompanion(player);
                return;
            }

            // The identity is kept but an incomplete body is dropped, so a new one can be built
            // from a vessel.
            if (string.IsNullOrWhiteSpace(entityCode) ||
                companionForm == ECompanionFormRM.None ||
                string.IsNullOrWhiteSpace(companionVariant))
            {
                ClearSavedCompanionBody(player);
                return;
            }

            // Do not spawn a duplicate if the companion is already loaded nearby.
            EntityCompanionRM loadedCompanion = FindExistingCompanion(player, companionUID);

            // A loaded companion with this UID is linked again instead of duplicated. If its form,
            // calling or variant disagrees with the record, the mismatch is only logged: nothing
            // is linked, spawned or cleared, and the method returns.
            if (loadedCompanion != null)
            {
                if (loadedCompanion.CompanionForm != companionForm ||
                    loadedCompanion.CompanionCalling != companionCalling ||
                    !string.Equals(
                        loadedCompanion.CompanionVariant,
                        companionVariant,
                        StringComparison.OrdinalIgnoreCase
                    ))
                {
                    RMReferences.Logger(
                        "Existing companion identity does not match saved companion identity."
                    );
                }
                else
                {
                    loadedCompanion.EnsureLinkedToOwner(player);
                    SendLowSoulStabilityWarning(player, loadedCompanion);
                }

                return;
            }

            // Any old link is dropped before a fresh body is created.
            ClearActiveCompanionLink(player);

            EntityProperties entityType = player.Entity.World.GetEntityType(
                new AssetLocation(entityCode)
            );

            // An unknown type, a non-companion entity or a form or calling mismatch discards the
            // saved body, so the next login does not try it again.
            if (entityType == null)
            {
                RMReferences.Logger("Could not restore companion entity type: " + entityCode);
                ClearSavedCompanionBody(player);
                return;
            }

            Entity createdEntity = player.Entity.World.ClassRegistry.CreateEntity(entityType);
            EntityCompanionRM companion = createdEntity as EntityCompanionRM;

            if (companion == null)
            {
                RMReferences.Logger("Restored entity is not an EntityCompanionRM: " + entityCode);
                ClearSavedCompanionBody(player);
                return;
            }

            if (companion.CompanionForm != companionForm ||
                companion.CompanionCalling != companionCalling)
            {
                RMReferences.Logger(
                    "Login companion identity mismatch. Saved Form: " +
                    companionForm +
                    " | Calling: " +
                    companionCalling
                );

                ClearSavedCompanionBody(player);
                return;
            }

            // As in the dismissed path, the saved stance and order are not read; the body starts
            // Defensive and following.
            ECompanionCombatStance restoredCombatStance = ECompanionCombatStance.Defensive;
            ECompanionMovementOrder restoredMovementOrder = ECompanionMovementOrder.Follow;

            float savedHealth = player.Entity.WatchedAttributes.GetFloat(
                SavedCompanionCurrentHealthKey,
                -1f
            );

            float savedMana = player.Entity.WatchedAttributes.GetFloat(
                SavedCompanionCurrentManaKey,
                -1f
            );

            TreeAttribute savedInventoryTree = player.Entity.WatchedAttributes[SavedCompanionInventoryKey] as TreeAttribute;
            TreeAttribute savedEffectsTree = player.Entity.WatchedAttributes[SavedCompanionStatusEffectsKey] as TreeAttribute;
            TreeAttribute savedAccessoriesTree = player.Entity.WatchedAttributes[SavedCompanionRideableAccessoriesKey] as TreeAttribute;

            // The body spawns on the player, raised 0.1 blocks, and faces the player's yaw.
            Vec3d spawnPosition = player.Entity.Pos.XYZ.Clone();

            companion.Pos.SetPos(
                spawnPosition.X,
                spawnPosition.Y + 0.1,
                spawnPosition.Z
            );

            companion.Pos.SetFrom(companion.Pos);
            companion.Pos.Yaw = player.Entity.Pos.Yaw;

            player.Entity.World.SpawnEntity(companion);

            string savedName = player.Entity.WatchedAttributes.GetString(
                SavedCompanionNameKey,
                string.Empty
            );

            // If RestoreCompanion refuses, the body is despawned and only the link is cleared. The
            // saved body remains for the next attempt.
            if (!companion.RestoreCompanion(
                    player,
                    companionUID,
                    savedName,
                    companionForm,
                    companionCalling,
                    companionVariant,
                    restoredCombatStance,
                    restoredMovementOrder,
                    savedHealth,
                    savedMana
            ))
            {
                EntityDespawnData data = new EntityDespawnData
                {
                    Reason = EnumDespawnReason.Removed
                };

                (companion.World as IServerWorldAccessor)?.DespawnEntity(companion, data);

                ClearActiveCompanionLink(player);
                return;
            }

            // Gear is restored before resources are applied a second time, the same order as the
            // dismissed path.
            EntityBehaviorCompanionInventoryRM inventoryBehavior =
                companion.GetBehavior<EntityBehaviorCompanionInventoryRM>();

            if (inventoryBehavior != null && savedInventoryTree != null)
            {
                inventoryBehavior.RestoreInventoryFromTree(savedInventoryTree);
            }

            RestoreSavedCompanionRideableAccessories(
                companion,
                savedAccessoriesTree
            );

            companion.RestoreCurrentResources(savedHealth, savedMana);

            // Effects are recast after 2000 ms here, compared with 250 ms for dismissed restores.
            // They are skipped if the body has died or is despawning by then.
            player.Entity.World.RegisterCallback(
                delay =>
                {
                    if (companion == null || !companion.Alive || companion.ShouldDespawn)
                        return;

                    RestoreSavedCompanionEffects(player, companion, savedEffectsTree);
                },
                2000
            );

            // No summon effect is sent on login; the path ends with only the warning and Soul
            // Division.
            SendLowSoulStabilityWarning(player, companion);

            ApplySoulDivision(player);
        }

        /// <summary>
        /// Resolves the player's link to a live body. Both keys must be set, and the entity must be
        /// a loaded EntityCompanionRM that is alive and not despawning, with matching owner and
        /// companion UIDs. Any failure returns null without touching the stored link; callers that
        /// want a stale link removed call ClearActiveCompanionLink themselves.
        /// </summary>
        public static EntityCompanionRM GetActiveCompanion(
            IServerPlayer player
        )
        {
            if (player?.Entity == null)
                return null;

            long entityID = player.Entity.WatchedAttributes.GetLong(ActiveCompanionEntityIDKey, 0);
            string companionUID = player.Entity.WatchedAttributes.GetString(ActiveCompanionUIDKey, string.Empty);

            if (entityID <= 0 || string.IsNullOrWhiteSpace(companionUID))
                return null;

            Entity entity = player.Entity.World.GetEntityById(entityID);

            if (entity is not EntityCompanionRM companion)
                return null;

            if (!companion.Alive || companion.ShouldDespawn)
                return null;

            if (companion.OwnerPlayerUID != player.PlayerUID ||
                companion.CompanionUID != companionUID)
            {
                return null;
            }

            return companion;
        }

        /// <summary>
        /// Searches loaded entities within 128 blocks horizontally and vertically of the player. It
        /// returns the first live, non-despawning companion owned by this player with the given
        /// UID, or null.
        /// </summary>
        private static EntityCompanionRM FindExistingCompanion(
            IServerPlayer player,
            string companionUID
        )
        {
            if (player?.Entity == null || string.IsNullOrWhiteSpace(companionUID))
                return null;

            Entity[] entities = player.Entity.World.GetEntitiesAround(
                player.Entity.Pos.XYZ,
                128,
                128,
                entity =>
                {
                    if (entity is not EntityCompanionRM companion)
                        return false;

                    if (!companion.Alive || companion.ShouldDespawn)
                        return false;

                    if (companion.OwnerPlayerUID != player.PlayerUID)
                        return false;

                    if (companion.CompanionUID != companionUID)
                        return false;

                    return true;
                }
            );

            if (entities == null)
                return null;

            for (int i = 0; i < entities.Length; i++)
            {
                if (entities[i] is EntityCompanionRM companion &&
                    companion.Alive &&
                    !companion.ShouldDespawn)
                    return companion;
            }

            return null;
        }

        /// <summary>
        /// Copies the live body into the saved record and sets the active flag. A missing health
        /// behaviour saves 0 health, and a missing inventory behaviour saves an empty tree. Passing
        /// dismissed true keeps the body for a manual restore instead of the automatic one at
        /// login.
        /// </summary>
        public static void SaveCompanion(IServerPlayer player, EntityCompanionRM companion, bool dismissed = false)
        {
            if (player?.Entity == null || companion == null)
                return;

            EntityBehaviorHealth healthBehavior = companion.GetBehavior<EntityBehaviorHealth>();

            float savedHealth = 0f;
            float savedMana = companion.CurrentMana;

            if (healthBehavior != null)
            {
                savedHealth = healthBehavior.Health;
            }

            EntityBehaviorCompanionInventoryRM inventoryBehavior =
                companion.GetBehavior<EntityBehaviorCompanionInventoryRM>();

            TreeAttribute savedInventoryTree = new TreeAttribute();

            if (inventoryBehavior != null)
            {
                savedInventoryTree = inventoryBehavior.SaveInventoryToTree();
            }

            // Only buffs that are still running, or are infinite, go into the effects tree. The
            // accessory tree is empty when the companion has no accessory inventory.
            TreeAttribute savedEffectsTree = CreateSavedCompanionEffectsTree(companion);
            TreeAttribute savedAccessoriesTree = CreateSavedCompanionRideableAccessoriesTree(companion);

            // Every key is written and then marked dirty. The entity code is the full registered
            // code, which both restore paths look up directly.
            player.Entity.WatchedAttributes.SetBool(SavedCompanionActiveKey, true);
            player.Entity.WatchedAttributes.SetBool(SavedCompanionIsDismissedKey, dismissed);
            player.Entity.WatchedAttributes.SetString(SavedCompanionUidKey, companion.CompanionUID);
            player.Entity.WatchedAttributes.SetString(SavedCompanionNameKey, companion.CompanionName);
            player.Entity.WatchedAttributes.SetString(SavedCompanionEntityCodeKey, companion.Code.ToString());
            player.Entity.WatchedAttributes.SetInt(SavedCompanionFormKey, (int)companion.CompanionForm);
            player.Entity.WatchedAttributes.SetInt(SavedCompanionCallingKey, (int)companion.CompanionCalling);
            player.Entity.WatchedAttributes.SetString(SavedCompanionVariantKey, companion.CompanionVariant);
            // Stance and movement order are stored here, but both restore paths in this class
            // start the body as Defensive and following.
            player.Entity.WatchedAttributes.SetInt(SavedCompanionCombatStanceKey, (int)companion.CombatStance);
            player.Entity.WatchedAttributes.SetInt(SavedCompanionMovementOrderKey, (int)companion.MovementOrder);
            player.Entity.WatchedAttributes.SetFloat(SavedCompanionCurrentHealthKey, savedHealth);
            player.Entity.WatchedAttributes.SetFloat(SavedCompanionCurrentManaKey, savedMana);
            player.Entity.WatchedAttributes[SavedCompanionInventoryKey] = savedInventoryTree;
            player.Entity.WatchedAttributes[SavedCompanionRideableAccessoriesKey] = savedAccessoriesTree;
            player.Entity.WatchedAttributes[SavedCompanionStatusEffectsKey] = savedEffectsTree;
            // The stability and tier written here come from the entity, replacing whatever the
            // record held.
            player.Entity.WatchedAttributes.SetInt(SavedCompanionSoulStabilityCurrentKey, companion.SoulStabilityCurrent);
            player.Entity.WatchedAttributes.SetInt(SavedCompanionSoulStabilityMaximumKey, companion.SoulStabilityMaximum);
            player.Entity.WatchedAttributes.SetInt(SavedCompanionTierKey, companion.CompanionTier);

            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionActiveKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionIsDismissedKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionUidKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionNameKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionEntityCodeKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionFormKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionCallingKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionVariantKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionCombatStanceKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionMovementOrderKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionCurrentHealthKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionCurrentManaKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionInventoryKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionRideableAccessoriesKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionStatusEffectsKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionSoulStabilityCurrentKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionSoulStabilityMaximumKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionTierKey);
        }

        /// <summary>
        /// Updates only the saved name, for renames made while the body is live. Client calls do
        /// nothing.
        /// </summary>
        public static void SaveCompanionName(
            IServerPlayer player,
            EntityCompanionRM companion
        )
        {
            if (player?.Entity == null ||
                companion == null ||
                player.Entity.Api.Side != EnumAppSide.Server)
            {
                return;
            }

            player.Entity.WatchedAttributes.SetString(
                SavedCompanionNameKey,
                companion.CompanionName
            );

            player.Entity.WatchedAttributes.MarkPathDirty(
                SavedCompanionNameKey
            );
        }

        /// <summary>
        /// Writes only the inventory tree. Without an inventory behaviour nothing is written, and
        /// the previous saved tree stays.
        /// </summary>
        public static void SaveCompanionInventory(
            IServerPlayer player,
            EntityCompanionRM companion
        )
        {
            if (player?.Entity == null ||
                companion == null ||
                player.Entity.Api.Side != EnumAppSide.Server)
            {
                return;
            }

            EntityBehaviorCompanionInventoryRM inventoryBehavior =
                companion.GetBehavior<EntityBehaviorCompanionInventoryRM>();

            if (inventoryBehavior == null)
                return;

            TreeAttribute savedInventoryTree = inventoryBehavior.SaveInventoryToTree();

            player.Entity.WatchedAttributes[SavedCompanionInventoryKey] =
                savedInventoryTree;

            player.Entity.WatchedAttributes.MarkPathDirty(
                SavedCompanionInventoryKey
            );
        }

        /// <summary>
        /// Saves just the accessory inventory, the same data SaveCompanion stores. With no
        /// accessory inventory, the saved tree is left as it was.
        /// </summary>
        public static void SaveCompanionRideableAccessories(
            IServerPlayer player,
            EntityCompanionRM companion
        )
        {
            if (player?.Entity == null ||
                companion == null ||
                player.Entity.Api.Side != EnumAppSide.Server)
            {
                return;
            }

            EntityBehaviorRideableAccessories accessoriesBehavior =
                companion.GetBehavior<EntityBehaviorRideableAccessories>();

            if (accessoriesBehavior?.Inventory == null)
                return;

            TreeAttribute savedAccessoriesTree = new TreeAttribute();

            accessoriesBehavior.Inventory.ToTreeAttributes(savedAccessoriesTree);

            player.Entity.WatchedAttributes[SavedCompanionRideableAccessoriesKey] =
                savedAccessoriesTree;

            player.Entity.WatchedAttributes.MarkPathDirty(
                SavedCompanionRideableAccessoriesKey
            );
        }

        /// <summary>
        /// Saves every buff spell that is active on the companion as "effect-0", "effect-1", and so
        /// on, plus a "count" entry. The index advances only when an entry is written, so entries
        /// stay contiguous for the restore loop. Example: one infinite effect and one with 4500 ms
        /// left give count 2, with -1 and 4500.
        /// </summary>
        private static TreeAttribute CreateSavedCompanionEffectsTree(
            EntityCompanionRM companion
        )
        {
            TreeAttribute savedEffectsTree = new TreeAttribute();

            if (companion == null)
            {
                return savedEffectsTree;
            }

            int savedEffectCount = 0;

            foreach (var spellEntry in DravoLor.FullSpellDictionary)
            {
                string spellId = spellEntry.Key;
                SpellBase spell = spellEntry.Value;

                // Spells with no buff type are never saved, and the restore skips them too.
                if (spell == null || spell.BuffType == EnumBuffType.none)
                    continue;

                if (!StatusEffects.IsEffectActive(companion, spellId))
                    continue;

                bool isInfinite = StatusEffects.IsEffectInfinite(
                    companion,
                    spellId
                );

                // Infinite effects store -1 ms, so the restore can tell them apart without reading
                // a remaining time.
                long remainingMilliseconds = isInfinite
                    ? -1
                    : StatusEffects.GetEffectRemainingMilliseconds(
                        companion,
                        spellId
                    );

                // Do not save expired timed effects.
                if (!isInfinite && remainingMilliseconds <= 0)
                    continue;

                TreeAttribute effectTree = new TreeAttribute();

                effectTree.SetString("effectID", spellId);
                effectTree.SetBool("isInfinite", isInfinite);
                effectTree.SetLong("remainingMilliseconds", remainingMilliseconds);

                savedEffectsTree["effect-" + savedEffectCount] = effectTree;
                savedEffectCount++;
            }

            savedEffectsTree.SetInt("count", savedEffectCount);

            return savedEffectsTree;
        }

        /// <summary>
        /// Serialises the accessory inventory into a new tree. The tree is empty when there is no
        /// companion or no accessory inventory.
        /// </summary>
        private static TreeAttribute CreateSavedCompanionRideableAccessoriesTree(
            EntityCompanionRM companion
        )
        {
            TreeAttribute savedAccessoriesTree = new TreeAttribute();

            if (companion == null)
            {
                return savedAccessoriesTree;
            }

            EntityBehaviorRideableAccessories accessoriesBehavior =
                companion.GetBehavior<EntityBehaviorRideableAccessories>();

            if (accessoriesBehavior?.Inventory == null)
            {
                return savedAccessoriesTree;
            }

            accessoriesBehavior.Inventory.ToTreeAttributes(savedAccessoriesTree);

            return savedAccessoriesTree;
        }

        /// <summary>
        /// Clamps the tier to 1..3, then adds 3. Tier 1 gives 3, tier 2 gives 4 and tier 3 gives 5;
        /// tier 0 is treated as 1 and tier 7 as 3.
        /// </summary>
        public static int GetMaximumSoulStability(int companionTier)
        {
            companionTier = GameMath.Clamp(companionTier, 1, 3);

            return 3 + (companionTier - 1);
        }

        /// <summary>
        /// Raises the saved tier by one, up to 3, and grows both maximum and current by the
        /// difference, with current clamped to the new maximum. Example: tier 1 with current 2
        /// becomes tier 2, maximum 4, current 3. At tier 3 or without a UID it returns false.
        /// </summary>
        public static bool TryIncreaseCompanionTier(
            IServerPlayer player
        )
        {
            if (player?.Entity == null || player.Entity.Api.Side != EnumAppSide.Server)
                return false;

            string savedCompanionUID = player.Entity.WatchedAttributes.GetString(
                SavedCompanionUidKey,
                string.Empty
            );

            if (string.IsNullOrWhiteSpace(savedCompanionUID))
                return false;

            int currentTier = player.Entity.WatchedAttributes.GetInt(
                SavedCompanionTierKey,
                1
            );

            currentTier = GameMath.Clamp(currentTier, 1, 3);

            if (currentTier >= 3)
                return false;

            int oldMaximumSoulStability = GetMaximumSoulStability(currentTier);
            int newTier = currentTier + 1;
            int newMaximumSoulStability = GetMaximumSoulStability(newTier);

            // If current stability was never stored, it is taken as full at the old maximum.
            int currentSoulStability = player.Entity.WatchedAttributes.GetInt(
                SavedCompanionSoulStabilityCurrentKey,
                oldMaximumSoulStability
            );

            int soulStabilityGain = newMaximumSoulStability - oldMaximumSoulStability;

            int restoredCurrentSoulStability = GameMath.Clamp(
                currentSoulStability + soulStabilityGain,
                0,
                newMaximumSoulStability
            );

            player.Entity.WatchedAttributes.SetInt(SavedCompanionTierKey, newTier);
            player.Entity.WatchedAttributes.SetInt(
                SavedCompanionSoulStabilityMaximumKey,
                newMaximumSoulStability
            );
            player.Entity.WatchedAttributes.SetInt(
                SavedCompanionSoulStabilityCurrentKey,
                restoredCurrentSoulStability
            );

            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionTierKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionSoulStabilityMaximumKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionSoulStabilityCurrentKey);

            // A live body receives the new values through SyncSoulStability. Without one, the
            // saved record alone carries them until a body is built.
            EntityCompanionRM activeCompanion = GetActiveCompanion(player);

            if (activeCompanion != null)
            {
                activeCompanion.SyncSoulStability(
                    restoredCurrentSoulStability,
                    newMaximumSoulStability
                );
            }

            return true;
        }

        /// <summary>
        /// Drops the saved body while the player has no live companion, keeping the Animus
        /// identity, tier and stability. Returns false when there is no body to drop or when a live
        /// body exists.
        /// </summary>
        public static bool TryResetCompanionBody(
            IServerPlayer player
        )
        {
            if (player?.Entity == null || player.Entity.Api.Side != EnumAppSide.Server)
                return false;

            bool savedCompanionActive = player.Entity.WatchedAttributes.GetBool(
                SavedCompanionActiveKey,
                false
            );

            string savedCompanionEntityCode = player.Entity.WatchedAttributes.GetString(
                SavedCompanionEntityCodeKey,
                string.Empty
            );

            ECompanionFormRM savedCompanionForm = (ECompanionFormRM)player.Entity.WatchedAttributes.GetInt(
                SavedCompanionFormKey,
                (int)ECompanionFormRM.None
            );

            // A body counts as existing if the active flag, entity code or form is set, so a
            // partly cleared record can still be reset.
            bool vesselExists =
                savedCompanionActive ||
                !string.IsNullOrWhiteSpace(savedCompanionEntityCode) ||
                savedCompanionForm != ECompanionFormRM.None;

            if (!vesselExists)
                return false;

            EntityCompanionRM activeCompanion = GetActiveCompanion(player);

            // While a live owned body exists the reset refuses; that body has to be targeted and
            // unbound instead.
            if (activeCompanion != null &&
                activeCompanion.Alive &&
                !activeCompanion.ShouldDespawn &&
                activeCompanion.IsOwnedBy(player))
            {
                player.SendMessage(
                    GlobalConstants.GeneralChatGroup,
                    "Your companion must be targeted to unbind its current body.",
                    EnumChatType.Notification
                );

                return false;
            }

            ClearSavedCompanionBody(player);

            return true;
        }

        /// <summary>
        /// Removes both link keys and marks them dirty. The companion entity itself is not touched.
        /// </summary>
        public static void ClearActiveCompanionLink(IServerPlayer player)
        {
            if (player?.Entity == null)
                return;

            player.Entity.WatchedAttributes.RemoveAttribute(ActiveCompanionEntityIDKey);
            player.Entity.WatchedAttributes.RemoveAttribute(ActiveCompanionUIDKey);

            player.Entity.WatchedAttributes.MarkPathDirty(ActiveCompanionEntityIDKey);
            player.Entity.WatchedAttributes.MarkPathDirty(ActiveCompanionUIDKey);
        }

        /// <summary>
        /// Resets the body part of the record: no form, empty code and variant, zero health and
        /// mana, Defensive and following, and no gear or effect trees. The identity keys stay, so
        /// the Animus remains bound. The link is cleared as well.
        /// </summary>
        public static void ClearSavedCompanionBody(IServerPlayer player)
        {
            if (player?.Entity == null)
                return;

            player.Entity.WatchedAttributes.SetBool(SavedCompanionActiveKey, false);
            player.Entity.WatchedAttributes.SetBool(SavedCompanionIsDismissedKey, false);

            player.Entity.WatchedAttributes.SetInt(SavedCompanionFormKey, (int)ECompanionFormRM.None);
            player.Entity.WatchedAttributes.SetString(SavedCompanionVariantKey, string.Empty);
            player.Entity.WatchedAttributes.SetString(SavedCompanionEntityCodeKey, string.Empty);

            player.Entity.WatchedAttributes.SetFloat(SavedCompanionCurrentHealthKey, 0f);
            player.Entity.WatchedAttributes.SetFloat(SavedCompanionCurrentManaKey, 0f);

            player.Entity.WatchedAttributes.SetInt(SavedCompanionCombatStanceKey, (int)ECompanionCombatStance.Defensive);
            player.Entity.WatchedAttributes.SetInt(SavedCompanionMovementOrderKey, (int)ECompanionMovementOrder.Follow);

            player.Entity.WatchedAttributes.RemoveAttribute(SavedCompanionInventoryKey);
            player.Entity.WatchedAttributes.RemoveAttribute(SavedCompanionRideableAccessoriesKey);
            player.Entity.WatchedAttributes.RemoveAttribute(SavedCompanionStatusEffectsKey);

            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionActiveKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionIsDismissedKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionFormKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionVariantKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionEntityCodeKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionCurrentHealthKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionCurrentManaKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionCombatStanceKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionMovementOrderKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionInventoryKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionRideableAccessoriesKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionStatusEffectsKey);

            ClearActiveCompanionLink(player);
        }

        /// <summary>
        /// Full reset: body, link and then every identity key, leaving no Animus bound. After this,
        /// TryBindAnimus creates a new identity.
        /// </summary>
        public static void ClearSavedCompanion(IServerPlayer player)
        {
            if (player?.Entity == null)
                return;

            ClearSavedCompanionBody(player);

            player.Entity.WatchedAttributes.RemoveAttribute(SavedCompanionUidKey);
            player.Entity.WatchedAttributes.RemoveAttribute(SavedCompanionNameKey);
            player.Entity.WatchedAttributes.RemoveAttribute(SavedCompanionCallingKey);
            player.Entity.WatchedAttributes.RemoveAttribute(SavedCompanionSoulStabilityCurrentKey);
            player.Entity.WatchedAttributes.RemoveAttribute(SavedCompanionSoulStabilityMaximumKey);
            player.Entity.WatchedAttributes.RemoveAttribute(SavedCompanionTierKey);

            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionUidKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionNameKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionCallingKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionSoulStabilityCurrentKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionSoulStabilityMaximumKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionTierKey);
        }

        /// <summary>
        /// Sets the saved calling to None and changes nothing else. DamageSoulStability uses it
        /// when the Animus fractures.
        /// </summary>
        public static void ClearSavedCompanionCalling(IServerPlayer player)
        {
            if (player?.Entity == null)
                return;

            player.Entity.WatchedAttributes.SetInt(
                SavedCompanionCallingKey,
                (int)ECompanionCallingRM.None
            );

            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionCallingKey);
        }

        /// <summary>
        /// When the owner is hurt by a non-player entity, the linked companion is asked to target
        /// the attacker. Damage from players, or with no cause entity, is ignored, and
        /// TrySetDefensiveTarget decides whether to act.
        /// </summary>
        public static void HandleOwnerDamaged(IServerPlayer player, DamageSource damageSource, float damage)
        {
            if (player == null || damageSource == null)
                return;

            Entity attacker = damageSource.GetCauseEntity();

            if (attacker == null || attacker is EntityPlayer)
                return;

            EntityCompanionRM companion = GetActiveCompanion(player);

            if (companion == null)
                return;

            companion.TrySetDefensiveTarget(attacker);
        }

        /// <summary>
        /// Mirrors HandleOwnerDamaged: when the owner strikes a non-player, the companion is asked
        /// to target the same entity.
        /// </summary>
        public static void HandleOwnerAttackedEntity(
            IServerPlayer player,
            Entity target,
            float damage
        )
        {
            if (player == null || target == null)
                return;

            if (target is EntityPlayer)
                return;

            EntityCompanionRM companion = GetActiveCompanion(player);

            if (companion == null)
                return;

            companion.TrySetDefensiveTarget(target);
        }

        /// <summary>
        /// Reads the tree written by CreateSavedCompanionEffectsTree and recasts each valid buff
        /// onto the companion through the spell's OnCastStop, with the player as caster. Missing,
        /// unnamed, unknown, non-buff or expired entries are skipped one at a time, so one bad
        /// entry does not stop the rest. Runs only on the server.
        /// </summary>
        private static void RestoreSavedCompanionEffects(
            IServerPlayer player,
            EntityCompanionRM companion,
            TreeAttribute savedEffectsTree
        )
        {
            if (player?.Entity == null ||
                companion == null ||
                savedEffectsTree == null ||
                companion.World == null ||
                companion.World.Side != EnumAppSide.Server)
            {
                return;
            }

            // A missing count reads as 0, so an empty or foreign tree restores nothing.
            int effectCount = savedEffectsTree.GetInt("count", 0);

            for (int i = 0; i < effectCount; i++)
            {
                if (savedEffectsTree["effect-" + i] is not TreeAttribute effectTree)
                    continue;

                string spellId = effectTree.GetString("effectID", string.Empty);
                bool isInfinite = effectTree.GetBool("isInfinite", false);
                long remainingMilliseconds = effectTree.GetLong("remainingMilliseconds", 0);

                if (string.IsNullOrWhiteSpace(spellId))
                    continue;

                if (!DravoLor.FullSpellDictionary.TryGetValue(
                        spellId,
                        out SpellBase spell
                    ) ||
                    spell == null ||
                    spell.BuffType == EnumBuffType.none)
                {
                    continue;
                }

                if (!isInfinite && remainingMilliseconds <= 0)
                    continue;

                // Saved milliseconds become seconds, so 4500 ms gives 4.5. Infinite effects pass
                // -1 together with the infinite flag.
                float duration = isInfinite
                    ? -1f
                    : remainingMilliseconds / 1000f;

                // The companion is the cast target; the other OnCastStop arguments are the same
                // fixed values for every restored effect.
                EntitySelection restoredTarget = new EntitySelection
                {
                    Entity = companion
                };

                spell.OnCastStop(
                    0f,
                    null,
                    player.Entity,
                    null,
                    restoredTarget,
                    true,
                    false,
                    false,
                    duration,
                    isInfinite
                );
            }
        }

        /// <summary>
        /// Loads the saved accessories into the companion's accessory inventory and mirrors them
        /// into its own watched attribute. Does nothing off the server, or without a tree or
        /// accessory inventory.
        /// </summary>
        private static void RestoreSavedCompanionRideableAccessories(
            EntityCompanionRM companion,
            TreeAttribute savedAccessoriesTree
        )
        {
            if (companion == null ||
                savedAccessoriesTree == null ||
                companion.World == null ||
                companion.World.Side != EnumAppSide.Server)
            {
                return;
            }

            EntityBehaviorRideableAccessories accessoriesBehavior =
                companion.GetBehavior<EntityBehaviorRideableAccessories>();

            if (accessoriesBehavior?.Inventory == null)
                return;

            accessoriesBehavior.Inventory.FromTreeAttributes(savedAccessoriesTree);

            // Every slot is marked dirty after loading, so the loaded contents are flagged as
            // changed.
            for (int i = 0; i < accessoriesBehavior.Inventory.Count; i++)
            {
                accessoriesBehavior.Inventory[i].MarkDirty();
            }

            // The inventory is copied into the companion's "wearablesinventory_rm" attribute, and
            // the shape is flagged as modified so the worn gear shows on the model.
            TreeAttribute companionAccessoriesTree = new TreeAttribute();

            accessoriesBehavior.Inventory.ToTreeAttributes(companionAccessoriesTree);

            companion.WatchedAttributes["wearablesinventory_rm"] =
                companionAccessoriesTree;

            companion.WatchedAttributes.MarkPathDirty(
                "wearablesinventory_rm"
            );

            companion.MarkShapeModified();
        }

        /// <summary>
        /// Lowers the companion's soul stability by amount, not below 0, recomputing the maximum
        /// from the companion's tier. Both values are written to the entity and the saved record.
        /// Returns true only when the result is 0, clearing the calling; exactly 1 sends a warning
        /// and returns false. Example: tier 2, current 2, amount 1 leaves 1 of 4.
        /// </summary>
        public static bool DamageSoulStability(
            IServerPlayer player,
            EntityCompanionRM companion,
            int amount
        )
        {
            if (player?.Entity == null ||
                player.Entity.Api.Side != EnumAppSide.Server ||
                companion == null ||
                amount <= 0)
            {
                return false;
            }

            string savedCompanionUID = player.Entity.WatchedAttributes.GetString(
                SavedCompanionUidKey,
                string.Empty
            );

            if (string.IsNullOrWhiteSpace(savedCompanionUID))
                return false;

            // The maximum comes from the companion's tier, not the saved maximum, and the starting
            // value is the entity's current stability.
            int maximumSoulStability = GetMaximumSoulStability(companion.CompanionTier);
            int oldSoulStability = companion.SoulStabilityCurrent;
            int newSoulStability = Math.Max(0, oldSoulStability - amount);

            companion.SyncSoulStability(newSoulStability, maximumSoulStability);

            player.Entity.WatchedAttributes.SetInt(SavedCompanionSoulStabilityCurrentKey, newSoulStability);
            player.Entity.WatchedAttributes.SetInt(SavedCompanionSoulStabilityMaximumKey, maximumSoulStability);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionSoulStabilityCurrentKey);
            player.Entity.WatchedAttributes.MarkPathDirty(SavedCompanionSoulStabilityMaximumKey);

            // At zero the body keeps its saved record, but the calling is cleared and
            // CanSummonCompanion blocks new vessels until TryBindAnimus rebinds it.
            if (newSoulStability <= 0)
            {
                ClearSavedCompanionCalling(player);

                player.SendMessage(
                    GlobalConstants.GeneralChatGroup,
                    "<font color=\"#ff8484\">Your Animus has fractured. Its bond and calling have been lost. It must be rebound before it can inhabit another vessel.</font>",
                    EnumChatType.Notification
                );

                return true;
            }

            if (newSoulStability == 1)
            {
                player.SendMessage(
                    GlobalConstants.GeneralChatGroup,
                    "<font color=\"#ff8484\">Your Animus is dangerously unstable. Another death will fracture its soul.</font>",
                    EnumChatType.Notification
                );
            }

            return false;
        }

        /// <summary>
        /// Reads the entity's value, not the saved one. It sends a message only at 0 or 1 and stays
        /// silent above.
        /// </summary>
        private static void SendLowSoulStabilityWarning(
            IServerPlayer player,
            EntityCompanionRM companion
        )
        {
            if (player?.Entity == null || companion == null)
                return;

            int soulStability = companion.SoulStabilityCurrent;

            if (soulStability <= 0)
            {
                player.SendMessage(
                    GlobalConstants.GeneralChatGroup,
                    "<font color=\"#ff8484\">Your Animus is fractured. Its bond must be restored.</font>",
                    EnumChatType.Notification
                );

                return;
            }

            if (soulStability == 1)
            {
                player.SendMessage(
                    GlobalConstants.GeneralChatGroup,
                    "<font color=\"#ff8484\">Your Animus is dangerously unstable. Another death will fracture its soul. Use a 'charged animus soul' to stabilize your Animus.</font>",
                    EnumChatType.Notification
                );
            }
        }

        /// <summary>
        /// Refills the targeted companion to its maximum; it must be the player's active, owned
        /// companion. Current and maximum come from the saved record, falling back to the entity's
        /// values when the keys are absent. A fully stable Animus is refused. Both record and
        /// entity end at the maximum.
        /// </summary>
        public static bool TryRestoreSoulStability(
            IServerPlayer player,
            Entity selectedEntity
        )
        {
            if (player?.Entity == null || selectedEntity is not EntityCompanionRM companion)
                return false;

            if (player.Entity.Api.Side != EnumAppSide.Server)
                return false;

            EntityCompanionRM activeCompanion = GetActiveCompanion(player);

            if (activeCompanion == null ||
                activeCompanion.EntityId != companion.EntityId ||
                !companion.IsOwnedBy(player))
            {
                return false;
            }

            int currentSoulStability = player.Entity.WatchedAttributes.GetInt(
                SavedCompanionSoulStabilityCurrentKey,
                companion.SoulStabilityCurrent
            );

            int maximumSoulStability = player.Entity.WatchedAttributes.GetInt(
                SavedCompanionSoulStabilityMaximumKey,
                companion.SoulStabilityMaximum
            );

            if (currentSoulStability >= maximumSoulStability)
            {
                player.SendMessage(
                    GlobalConstants.GeneralChatGroup,
                    "Your Animus is already fully stable.",
                    EnumChatType.Notification
                );

                return false;
            }

            Vec3d restorationEffectsPosition = activeCompanion.Pos.XYZ.Clone();

            // The effect is raised a quarter of the body's collision height; a box 2 blocks tall
            // places it 0.5 above the feet.
            restorationEffectsPosition.Y +=
                activeCompanion.CollisionBox.YSize / 4.0;

            RMHelpers.SendPacketShaderWorldEffect(
                activeCompanion.World,
                restorationEffectsPosition,
                activeCompanion.Pos.Dimension,
                EShaderWorldEffectType.AnimusSoulStabilityRestore,
                new Vec4f(0.23f, 0.13f, 0.04f, 1.0f),
                new Vec4f(0.72f, 0.20f, 0.90f, 1.0f),
                1000f,
                0.25f,
                64f
            );

            player.Entity.WatchedAttributes.SetInt(
                SavedCompanionSoulStabilityCurrentKey,
                maximumSoulStability
            );

            player.Entity.WatchedAttributes.MarkPathDirty(
                SavedCompanionSoulStabilityCurrentKey
            );

            companion.SyncSoulStability(
                maximumSoulStability,
                maximumSoulStability
            );

            player.SendMessage(
                GlobalConstants.GeneralChatGroup,
                "The Animus Core restores your companion's Soul Stability.",
                EnumChatType.Notification
            );

            return true;
        }

        /// <summary>
        /// Keeps the Soul Division effect on the owner. If it is already active, its infinite
        /// effect stats are re-applied instead of casting it a second time; otherwise the spell is
        /// self-cast with the infinite flag. If the spell is missing from the dictionary, nothing
        /// is applied. Runs only on the server.
        /// </summary>
        public static void ApplySoulDivision(
            IServerPlayer player
        )
        {
            if (player?.Entity == null || player.Entity.Api.Side != EnumAppSide.Server)
                return;

            string spellID = ESpellNames.souldivision.ToString();

            if (StatusEffects.IsEffectActive(player.Entity, spellID))
            {
                StatusEffects.RestoreActiveInfiniteEffectStats(player.Entity, spellID);
                return;
            }

            if (!DravoLor.FullSpellDictionary.TryGetValue(spellID, out SpellBase spell) ||
                spell == null)
            {
                return;
            }

            // Self cast Soul Division.
            spell.OnCastStop(
                0f,
                null,
                player.Entity,
                null,
                null,
                false,
                false,
                false,
                0f,
                true
            );
        }

        /// <summary>
        /// Removes Soul Division from the owner if it is active; otherwise does nothing. Runs only
        /// on the server.
        /// </summary>
        public static void RemoveSoulDivision(
            IServerPlayer player
        )
        {
            if (player?.Entity == null || player.Entity.Api.Side != EnumAppSide.Server)
                return;

            string spellID = ESpellNames.souldivision.ToString();

            if (!StatusEffects.IsEffectActive(player.Entity, spellID))
            {
                return;
            }

            StatusEffects.RemoveEffect(player.Entity, spellID);
        }

        /// <summary>
        /// Reverse lookup from a variant name, parsed ignoring case, to the material item code for
        /// that form. Default variants such as "plain" parse but have no table entry, so they
        /// return empty, as do unknown names. Example: Treant and "oak" give
        /// "game:log-placed-oak-ud".
        /// </summary>
        public static string GetCompanionVariantItemCode(
            ECompanionFormRM companionForm,
            string companionVariant
        )
        {
            if (string.IsNullOrWhiteSpace(companionVariant))
                return string.Empty;

            if (companionForm == ECompanionFormRM.Skeleton &&
                Enum.TryParse(companionVariant, true, out ECompanionSkeletonVariantRM skeletonVariant))
            {
                // Returns the first table entry with this variant, in the dictionary's enumeration
                // order.
                foreach (KeyValuePair<string, ECompanionSkeletonVariantRM> item in CompanionSkeletonVariantItems)
                {
                    if (item.Value == skeletonVariant)
                        return item.Key;
                }
            }

            if (companionForm == ECompanionFormRM.Treant &&
                Enum.TryParse(companionVariant, true, out ECompanionTreantVariantRM treantVariant))
            {
                foreach (KeyValuePair<string, ECompanionTreantVariantRM> item in CompanionTreantVariantItems)
                {
                    if (item.Value == treantVariant)
                        return item.Key;
                }
            }

            if (companionForm == ECompanionFormRM.RockGolem &&
                Enum.TryParse(companionVariant, true, out ECompanionRockGolemVariantRM rockGolemVariant))
            {
                foreach (KeyValuePair<string, ECompanionRockGolemVariantRM> item in CompanionRockGolemVariantItems)
                {
                    if (item.Value == rockGolemVariant)
                        return item.Key;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Copies the form's table as item code to lowercased variant name, for example
        /// "game:charcoal" to "blackened". A new dictionary is built on each call, empty for forms
        /// without a table, so callers may change it freely.
        /// </summary>
        public static Dictionary<string, string> GetCompanionVariantItems(
            ECompanionFormRM companionForm
        )
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            if (companionForm == ECompanionFormRM.Skeleton)
            {
                foreach (KeyValuePair<string, ECompanionSkeletonVariantRM> item in CompanionSkeletonVariantItems)
                {
                    result.Add(item.Key, item.Value.ToString().ToLowerInvariant());
                }

                return result;
            }

            if (companionForm == ECompanionFormRM.Treant)
            {
                foreach (KeyValuePair<string, ECompanionTreantVariantRM> item in CompanionTreantVariantItems)
                {
                    result.Add(item.Key, item.Value.ToString().ToLowerInvariant());
                }

                return result;
            }

            if (companionForm == ECompanionFormRM.RockGolem)
            {
                foreach (KeyValuePair<string, ECompanionRockGolemVariantRM> item in CompanionRockGolemVariantItems)
                {
                    result.Add(item.Key, item.Value.ToString().ToLowerInvariant());
                }

                return result;
            }

            return result;
        }
    }
}
