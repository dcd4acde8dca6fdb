/*
 * Static handlers for the mod's network packets, in paired ServerPacket and ClientPacket methods
 * for each message type; a side with no work keeps an empty stub. Server handlers act on the
 * sender's own state: renaming their companion, removing its buffs or their own, cancelling spell
 * casts, applying mana-vault debuffs, playing sounds, sending localized chat, granting
 * achievements and running admin mana tools. Client handlers update the local HUD buff lists and
 * start visual effects through client mod systems, and most first check that the message concerns
 * the local player. Player state is kept in entity WatchedAttributes, and each write is followed
 * by MarkPathDirty so the change is synced to clients. The companion handlers return silently at
 * the first failed check; they confirm the entity, that it is alive and owned, its UID and that it
 * is the active companion before changing anything.
 */
using dravolor.src.common;
using dravolor.src.common.entity.companion;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.modsystems;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

using dravolor.src.client;
using dravolor.src.common.blockentity;
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.spells;
using dravolor.src.system.traits;

using Vintagestory.API.Datastructures;
using Array = System.Array;
using Vec3f = Vintagestory.API.MathTools.Vec3f;
using System.Runtime.CompilerServices;
using System.Reflection.Emit;
using Vintagestory.API.Util;
using Vintagestory.API.Client.Tesselation;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {
        /// <summary>
        /// True when the block at x, y, z lies within the player's picking range, measured from the eyes to the
        /// nearest point of the block, as the server sees the player.
        /// </summary>
        private static bool IsWithinPickingRange(IPlayer fromPlayer, int x, int y, int z)
        {
            // ShortestDistanceFrom measures from the eye position to the nearest point of the unit
            // cube, and gives 0 when that position is inside it. For example, for the block at
            // (10, 64, 10) and eyes at (12.5, 65.6, 10.5), the nearest point is (11, 65, 10.5),
            // giving sqrt(1.5² + 0.6²) ≈ 1.62, which is then compared with PickingRange.
            return new Cuboidd(x, y, z, x + 1, y + 1, z + 1).ShortestDistanceFrom(fromPlayer.Entity.ServerPos.XYZ.Add(fromPlayer.Entity.LocalEyePos)) <= fromPlayer.WorldData.PickingRange;
        }

        /// <summary>
        /// Renames the sender's companion only after a chain of guards; a failed check ends the
        /// handler with no reply to the client.
        /// </summary>
        public static void ServerPacketCompanionRename(IPlayer fromPlayer, PCCompanionRenameRM networkMessage)
        {
            // Only a server-side player with a live entity can go on, because the world lookup
            // below goes through serverPlayer.Entity.World.
            if (fromPlayer is not IServerPlayer serverPlayer || serverPlayer.Entity == null)
            {
                return;
            }

            // Rejects messages with no positive entity ID, or with a UID or new name that is empty
            // or whitespace only, so TryRenameCompanion never receives a blank name.
            if (networkMessage == null || networkMessage.inputLongCompanionEntityID <= 0 || string.IsNullOrWhiteSpace(networkMessage.inputStringCompanionUID) || string.IsNullOrWhiteSpace(networkMessage.inputStringCompanionName))
            {
                return;
            }

            // The ID comes from the client, so the entity found may be of any type or may not
            // exist; the type test below handles both cases.
            Entity rawEntity = serverPlayer.Entity.World.GetEntityById(networkMessage.inputLongCompanionEntityID);

            if (rawEntity is not EntityCompanionRM targetCompanion)
            {
                return;
            }

            // Dead companions, companions about to despawn and companions owned by another player
            // are left unchanged.
            if (!targetCompanion.Alive || targetCompanion.ShouldDespawn || !targetCompanion.IsOwnedBy(serverPlayer))
            {
                return;
            }

            // The entity ID and the companion UID must both match (compared ordinally, so case
            // counts). A message with the right ID but a different UID is dropped.
            if (!string.Equals(targetCompanion.CompanionUID, networkMessage.inputStringCompanionUID, StringComparison.Ordinal))
            {
                return;
            }

            // Even a live, owned companion can be renamed only while it is the sender's active
            // companion, matched by both entity ID and UID.
            EntityCompanionRM activeCompanion = CompanionManagerRM.GetActiveCompanion(serverPlayer);
            if (activeCompanion == null ||
                activeCompanion.EntityId != targetCompanion.EntityId ||
                !string.Equals(activeCompanion.CompanionUID, targetCompanion.CompanionUID, StringComparison.Ordinal))
            {
                return;
            }

            // The rename and any further checks of the name are left to the companion; this
            // handler ignores the result.
            targetCompanion.TryRenameCompanion(serverPlayer, networkMessage.inputStringCompanionName);
        }

        public static void ClientPacketCompanionRename(PCCompanionRenameRM networkMessage)
        {
            //NULL: NO CLIENT CODE
        }

        public static void ServerPacketShaderWorldEffect(IPlayer fromPlayer, PCShaderWorldEffectRM networkMessage)
        {
            //NULL: NO SERVER CODE
        }

        /// <summary>
        /// Hands a world shader effect sent by the server to the client effects mod system, as long
        /// as the local player is in the effect's dimension.
        /// </summary>
        public static void ClientPacketShaderWorldEffect(PCShaderWorldEffectRM networkMessage)
        {
            if (networkMessage == null)
            {
                return;
            }

            // The null-conditional chain returns early when there is no client API, world or
            // player entity yet, for example before the world has loaded.
            EntityPlayer localPlayer = DravoLor.capi?.World?.Player?.Entity;
            // Effects aimed at another dimension are dropped, so a player elsewhere never renders
            // them.
            if (localPlayer == null || localPlayer.Pos.Dimension != networkMessage.inputIntDimension)
            {
                return;
            }

            ModSystemShaderWorldEffectsRM modSystem = DravoLor.capi.ModLoader.GetModSystem<ModSystemShaderWorldEffectsRM>(true);
            if (modSystem == null)
            {
                return;
            }

            // The message carries flat fields; here they are packed into a position vector and two
            // RGBA colours, with components in red, green, blue, alpha order.
            modSystem.AddEffect(
                new Vec3d(networkMessage.inputDoublePosX, networkMessage.inputDoublePosY, networkMessage.inputDoublePosZ),
                networkMessage.inputFloatPosYaw,
                networkMessage.inputEnumEffectType,
                networkMessage.inputFloatDurationMilliseconds,
                networkMessage.inputFloatScale,
                new Vec4f(networkMessage.inputFloatPrimaryRed, networkMessage.inputFloatPrimaryGreen, networkMessage.inputFloatPrimaryBlue, networkMessage.inputFloatPrimaryAlpha),
                new Vec4f(networkMessage.inputFloatSecondaryRed, networkMessage.inputFloatSecondaryGreen, networkMessage.inputFloatSecondaryBlue, networkMessage.inputFloatSecondaryAlpha));
        }

        public static void ServerPacketCompanionBuffAddOrRefresh(IPlayer fromPlayer, PCCompanionBuffAddOrRefresh networkMessage)
        {
            //NULL: NO SERVER CODE
        }

        /// <summary>
        /// Adds or refreshes a buff icon on the local companion buff HUD, but only for a companion
        /// that exists on this client and belongs to the local player.
        /// </summary>
        public static void ClientPacketCompanionBuffAddOrRefresh(PCCompanionBuffAddOrRefresh networkMessage)
        {
            if (networkMessage == null)
            {
                return;
            }

            EntityPlayer localPlayer = DravoLor.capi?.World?.Player?.Entity;
            if (localPlayer == null)
            {
                return;
            }

            Entity rawEntity = DravoLor.capi.World.GetEntityById(networkMessage.CompanionEntityId);

            // The companion entity may not have reached the client yet. The packet is then logged
            // and dropped, and this handler does not retry it.
            if (rawEntity is not EntityCompanionRM companion)
            {
                RMReferences.Logger("COMPANION BUFF PACKET WAITING | Companion entity not available yet | EntityId=" + networkMessage.CompanionEntityId);

                return;
            }

            // The UID check ties the message to the expected companion, and the owner check keeps
            // other players' companion buffs off this player's HUD.
            if (!string.Equals(companion.CompanionUID, networkMessage.CompanionUID, StringComparison.Ordinal) ||
                !string.Equals(companion.OwnerPlayerUID, localPlayer.PlayerUID, StringComparison.Ordinal))
            {
                return;
            }

            // If no companion buff HUD is open, Current is null and the update is skipped.
            HudCompanionBuffListRM.Current?.AddOrRefreshEffect(networkMessage.EffectId, networkMessage.Duration);
        }

        /// <summary>
        /// Passes a command to the sender's active companion. There is no entity ID in the message,
        /// so the command can only reach the sender's own active companion.
        /// </summary>
        public static void ServerPacketCompanionCommands(IPlayer fromPlayer, PCCompanionCommands networkMessage)
        {
            if (fromPlayer is not IServerPlayer serverPlayer)
            {
                return;
            }

            EntityCompanionRM companion = CompanionManagerRM.GetActiveCompanion(serverPlayer);
            if (companion == null)
            {
                return;
            }

            companion.ExecuteCommand(serverPlayer, networkMessage.inputEnumCommand);
        }

        public static void ClientPacketCompanionCommands(PCCompanionCommands networkMessage)
        {
            //NULL: NO CLIENT CODE
        }

        /// <summary>
        /// Removes a buff from the sender's active companion, using the same guard chain as the
        /// rename handler followed by checks on the effect itself.
        /// </summary>
        public static void ServerPacketCompanionBuffRemove(IPlayer fromPlayer, PCCompanionBuffRemove networkMessage)
        {
            if (fromPlayer is not IServerPlayer serverPlayer || serverPlayer.Entity == null)
            {
                return;
            }

            // The effect ID must be non-blank because it is the key into FullSpellDictionary and
            // the status-effect calls below.
            if (networkMessage == null || networkMessage.inputLongCompanionEntityID <= 0 || string.IsNullOrWhiteSpace(networkMessage.inputStringCompanionUID) || string.IsNullOrWhiteSpace(networkMessage.inputStringEffectID))
            {
                return;
            }

            Entity rawEntity = serverPlayer.Entity.World.GetEntityById(networkMessage.inputLongCompanionEntityID);

            if (rawEntity is not EntityCompanionRM targetCompanion)
            {
                return;
            }

            if (!targetCompanion.Alive || targetCompanion.ShouldDespawn || !targetCompanion.IsOwnedBy(serverPlayer))
            {
                return;
            }

            if (!string.Equals(targetCompanion.CompanionUID, networkMessage.inputStringCompanionUID, StringComparison.Ordinal))
            {
                return;
            }

            EntityCompanionRM activeCompanion = CompanionManagerRM.GetActiveCompanion(serverPlayer);
            if (activeCompanion == null || 
                activeCompanion.EntityId != targetCompanion.EntityId ||
                !string.Equals(activeCompanion.CompanionUID, targetCompanion.CompanionUID, StringComparison.Ordinal))
            {
                return;
            }

            // Only spells whose BuffType is buff can be removed this way; unknown IDs, null
            // entries and any other BuffType value are ignored.
            if (!DravoLor.FullSpellDictionary.TryGetValue(networkMessage.inputStringEffectID, out SpellBase spell) || 
                spell == null ||
                spell.BuffType != EnumBuffType.buff)
            {
                return;
            }

            StatusEffectsRM statusEffectsRM = new StatusEffectsRM();
            // Checking first means RemoveEffect and the save below run only when the effect is
            // really on the companion.
            if (!statusEffectsRM.IsEffectActive(targetCompanion, networkMessage.inputStringEffectID))
            {
                return;
            }

            statusEffectsRM.RemoveEffect(targetCompanion, networkMessage.inputStringEffectID);
            // After removal the companion is saved through CompanionManagerRM, so later loads see
            // it without the effect.
            CompanionManagerRM.SaveCompanion(serverPlayer, targetCompanion, false);
        }

        public static void ClientPacketCompanionBuffRemove(PCCompanionBuffRemove networkMessage)
        {
            //NULL: NO CLIENT CODE
        }

        /// <summary>
        /// Resets the sender's spell cast state: casting off, natural completion off, and both the
        /// cast timer and the duration set to 0.
        /// </summary>
        public static void ServerPacketSpellCastCancelled(IPlayer fromPlayer, PCSpellCastCancelled networkMessage)
        {
            EntityPlayer player = fromPlayer.Entity;

            if (player == null) { return; }

            // These four attributes describe the cast as a group, so all are written before any is
            // marked dirty.
            player.WatchedAttributes.SetBool("entitybehavior-iscastingspell_rm", false);
            player.WatchedAttributes.SetBool("castNaturallyCompleted", false);
            player.WatchedAttributes.SetFloat("entitybehavior-currentspellcasttimer_rm", 0);
            player.WatchedAttributes.SetFloat("entitybehavior-currentspellcastduration_rm", 0);

            //Syncs attributes up
            player.WatchedAttributes.MarkPathDirty("entitybehavior-iscastingspell_rm");
            player.WatchedAttributes.MarkPathDirty("castNaturallyCompleted");
            player.WatchedAttributes.MarkPathDirty("entitybehavior-currentspellcasttimer_rm");
            player.WatchedAttributes.MarkPathDirty("entitybehavior-currentspellcastduration_rm");
        }

        public static void ClientPacketSpellCastCancelled(PCSpellCastCancelled networkMessage)
        {
            //NULL: NO CLIENT CODE
        }

        //---------------------------------------------------

        public static void ServerPacketBlockParticleSpawning(IPlayer fromPlayer, PCBlockParticleSpawning networkMessage)
        {
            //NULL: NO SERVER CODE
        }

        /// <summary>
        /// Starts a block particle effect on the client at the given position, using the named
        /// particle type and the lifetime sent by the server.
        /// </summary>
        public static void ClientPacketBlockParticleSpawning(PCBlockParticleSpawning networkMessage)
        {
            // Returns when no client player entity exists, because the mod system is reached
            // through player.Api.
            EntityPlayer player = DravoLor.capi?.World?.Player?.Entity;
            if (player == null) { return; }

            // Get the mod system and start ongoing effect
            ModSystemBlockParticleEffectsRM blockParticleModSystem = player.Api.ModLoader.GetModSystem<ModSystemBlockParticleEffectsRM>(true);

            blockParticleModSystem.AddEffect(new Vec3d(networkMessage.inputDoublePosX, networkMessage.inputDoublePosY, networkMessage.inputDoublePosZ), networkMessage.inputFloatParticleLife, networkMessage.inputStringParticleName, 0.01f);
        }

        //---------------------------------------------------

        public static void ServerPacketCustomMagicRenderers(IPlayer fromPlayer, PCCustomMagicRenderers networkMessage)
        {
            //NULL: NO SERVER CODE
        }

        public static void ClientPacketCustomMagicRenderers(PCCustomMagicRenderers networkMessage)
        {
            // As in the other client handlers, this returns when there is no local player entity.
            EntityPlayer player = DravoLor.capi?.World?.Player?.Entity;
            if (player == null) { return; }

            ModSystemSpellCastingEffectsRM effectsMod = DravoLor.api.ModLoader.GetModSystem<ModSystemSpellCastingEffectsRM>(true);

            // The flag picks start or stop; a stop uses the entity, effect code and spell ID to
            // find the effect and ignores the duration.
            if (networkMessage.inputBoolStartEffect) { effectsMod.StartEffect(networkMessage.inputLongEntityId, networkMessage.inputStringEffectCode, networkMessage.inputFloatDuration, networkMessage.inputStringSpellId); }
            else { effectsMod.StopEffect(networkMessage.inputLongEntityId, networkMessage.inputStringEffectCode, networkMessage.inputStringSpellId); }
        }

        //---------------------------------------------------

        public static void ServerPacketToPlayerBuffListClearWholeList(IPlayer fromPlayer, PCSendMessageToPlayerBuffListClearWholeList networkMessage)
        {
            //NULL: NO SERVER CODE
        }

        /// <summary>
        /// Empties the whole local player buff HUD list without checking which player the entries
        /// belong to; does nothing if no HUD exists.
        /// </summary>
        public static void ClientPacketToPlayerBuffListClearWholeList(PCSendMessageToPlayerBuffListClearWholeList networkMessage)
        {
            HudPlayerBuffListRM hudPlayerBuffListRM = HudPlayerBuffListRM.Current;
            if (hudPlayerBuffListRM != null)
            {
                hudPlayerBuffListRM.BuffList.Clear();
            }
        }

        //---------------------------------------------------

        public static void ServerPacketToPlayerBuffListRemoveOnly(IPlayer fromPlayer, PCSendMessageToPlayerBuffListRemoveOnly networkMessage)
        {
            //NULL: NO SERVER CODE
        }

        public static void ClientPacketToPlayerBuffListRemoveOnly(PCSendMessageToPlayerBuffListRemoveOnly networkMessage)
        {
            HudPlayerBuffListRM hudPlayerBuffListRM = HudPlayerBuffListRM.Current;
            if (hudPlayerBuffListRM == null) { return; }

            // An entry is removed only when it exists and its EffectedPlayerID equals the
            // PlayerUID in the message, so an effect with the same ID recorded for another player
            // stays.
            if (hudPlayerBuffListRM.BuffList.ContainsKey(networkMessage.EffectId))
            {
                if (hudPlayerBuffListRM.BuffList[networkMessage.EffectId].EffectedPlayerID.Equals(networkMessage.PlayerUID))
                {
                    hudPlayerBuffListRM.BuffList.Remove(networkMessage.EffectId);
                }
            }
        }

        //---------------------------------------------------

        public static void ServerPacketToPlayerBuffListRemoveAndAdd(IPlayer fromPlayer, PCSendMessageToPlayerBuffListRemoveAndAdd networkMessage)
        {
            //NULL: NO SERVER CODE
        }

        /// <summary>
        /// Refreshes one buff on the local player's HUD by handing the effect ID and duration to
        /// StatusEffectsRM.SyncHudBuff.
        /// </summary>
        public static void ClientPacketToPlayerBuffListRemoveAndAdd(PCSendMessageToPlayerBuffListRemoveAndAdd networkMessage)
        {
            if (networkMessage == null)
            {
                return;
            }

            EntityPlayer localPlayer = DravoLor.capi?.World?.Player?.Entity;
            // Messages meant for another player are ignored; the ordinal comparison needs an
            // exact, case-sensitive UID match.
            if (localPlayer == null || !string.Equals(localPlayer.PlayerUID, networkMessage.PlayerUID, StringComparison.Ordinal))
            {
                return;
            }

            HudPlayerBuffListRM hudPlayerBuffListRM = HudPlayerBuffListRM.Current;
            // With no buff HUD open the sync is skipped, even though SyncHudBuff receives the
            // player rather than the HUD.
            if (hudPlayerBuffListRM == null)
            {
                return;
            }

            StatusEffectsRM statusEffectsRM = new StatusEffectsRM();
            statusEffectsRM.SyncHudBuff(localPlayer, networkMessage.EffectId, networkMessage.Duration);
        }

        //---------------------------------------------------

        public static void ServerPacketToPlayerBuffListRemoveFromEffectList(IPlayer fromPlayer, PCSendMessageToPlayerBuffListRemoveFromEffectList networkMessage)
        {
            // Removes a buff the sender chose to cancel from the sender's own entity.
            StatusEffectsRM statusEffectsMod = new StatusEffectsRM();

            // Removal happens only when the spell ID is known, non-null and of type buff, so this
            // message cannot remove debuffs.
            if (DravoLor.FullSpellDictionary.TryGetValue(networkMessage.inputStringSpellNameID, out SpellBase spell) && spell != null && spell.BuffType == EnumBuffType.buff) { statusEffectsMod.RemoveEffect(fromPlayer.Entity, networkMessage.inputStringSpellNameID); }
        }

        public static void ClientPacketToPlayerBuffListRemoveFromEffectList(PCSendMessageToPlayerBuffListRemoveFromEffectList networkMessage)
        {
            //NULL: NO CLIENT CODE
        }

        //---------------------------------------------------

        public static void ServerPacketPlayerApplyDebuffFromManaVault(IPlayer fromPlayer, PCPlayerApplyDebuffFromManaVault networkMessage)
        {
            // ToString on the enum gives the member names, so the debuffs are looked up as
            // fatigue, with value 5, and weakness, with value 30.
            RMHelpers.ApplySpecificDebuff(ESpellNames.fatigue.ToString(), 5, fromPlayer.Entity);
            RMHelpers.ApplySpecificDebuff(ESpellNames.weakness.ToString(), 30, fromPlayer.Entity);
        }

        public static void ClientPacketPlayerApplyDebuffFromManaVault(PCPlayerApplyDebuffFromManaVault networkMessage)
        {
            //NULL: NO CLIENT CODE
        }

        //---------------------------------------------------

        public static void ServerPacketPlaySoundAtLocation(IPlayer fromPlayer, PCPlaySoundAtLocation networkMessage)
        {
            // The sound is played only when this runs on the server, where PlaySoundAt reaches
            // nearby players.
            if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
            {
                // Play the sound at the requested location
                AssetLocation soundAsset;

                // The sound file is fixed; the message supplies only the position, pitch, range
                // and volume.
                soundAsset = new AssetLocation("game:sounds/tutorialstepsuccess.ogg");

                fromPlayer.Entity.World.PlaySoundAt(soundAsset,
                networkMessage.inputDoublePosX,
                networkMessage.inputDoublePosY,
                networkMessage.inputDoublePosZ,
                null,
                EnumSoundType.Sound,
                networkMessage.inputFloatPitch,
                networkMessage.inputFloatRange,
                networkMessage.inputFloatVolume);
            }
        }

        public static void ClientPacketPlaySoundAtLocation(PCPlaySoundAtLocation networkMessage)
        {
            //NULL: NO CLIENT CODE
        }

        //---------------------------------------------------

        public static void ServerPacketPlayerMessage(IPlayer fromPlayer, PCSendMessageToPlayer networkMessage)
        {
            // Sends the sender a localized notification in general chat. The key is the message
            // text with the dravolor: domain in front, so a message "x" is looked up as
            // dravolor:x.
            if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
            {
                // Get the actual player object from UID
                var serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;

                // Send the message people.
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup,
                Lang.Get("dravolor:" + networkMessage.inputMessage),
                EnumChatType.Notification);
            }
        }

        public static void ClientPacketPlayerMessage(PCSendMessageToPlayer networkMessage)
        {
            //NULL: NO CLIENT CODE
        }

        //---------------------------------------------------

        public static void ServerPacketPlayerMessageWithVariable(IPlayer fromPlayer, PCSendMessageToPlayerWithVariable networkMessage)
        {
            // Same as the plain message handler, except that inputStringVariable is passed to
            // Lang.Get as a format argument for the translated text.
            if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
            {
                // Get the actual player object from UID
                var serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;

                // Send the message people.
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup,
                Lang.Get("dravolor:" + networkMessage.inputStringMessage, networkMessage.inputStringVariable),
                EnumChatType.Notification);
            }
        }

        public static void ClientPacketPlayerMessageWithVariable(PCSendMessageToPlayerWithVariable networkMessage)
        {
            //NULL: NO CLIENT CODE
        }

        //---------------------------------------------------

        public static void ServerPacketPlayerMagicalAchievementUnlock(IPlayer fromPlayer, PCPlayerMagicalAchievementUnlock networkMessage)
        {
            // Grants the named achievement to the sender; the flag from the message decides
            // whether sound and particles come with it.
            AchievementSystemRM achievementSystemRM = new AchievementSystemRM();

            achievementSystemRM.AddAchievement(networkMessage.inputStringAchievement, fromPlayer.Entity, networkMessage.inputBoolSoundAndParticles);
        }

        public static void ClientPacketPlayerMagicalAchievementUnlock(PCPlayerMagicalAchievementUnlock networkMessage)
        {
            //NULL: NO CLIENT CODE
        }

        /// <summary>
        /// Unlocks magic and sets max mana and current mana to 200.
        /// </summary>
        public static void ServerPacketAdminToolUnlockAllSpells(IPlayer fromPlayer, PCAdminToolPlayerUnlockAllSpells networkMessage)
        {
            // Non-admin senders are ignored, so a client cannot unlock magic with this packet
            // without admin rights.
            if (!RMUtilities.IsAdmin(fromPlayer))
            {
                return;
            }

            EntityPlayer player = fromPlayer.Entity;

            // Unlocks magic and sets current and player max mana to 200, then resets progress
            // toward the next max-mana level.
            player.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", true);
            player.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", 200);
            player.WatchedAttributes.SetInt("entitybehavior-resource-playermaxmana_rm", 200);
            player.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0);
            // The threshold for the next level is max mana raised to 1.35 and cut to an integer,
            // read back from the value just written: 200^1.35 ≈ 1277.6, stored as 1277.
            player.WatchedAttributes.SetFloat("entitybehavior-resource-maxexptonextmaxmanalevel_rm", (int)Math.Pow(player.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0), 1.35));

            // Each changed path is marked dirty so the new values sync to the client.
            player.WatchedAttributes.MarkPathDirty("entitybehavior-player-ismagicunlocked_rm");
            player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
            player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-playermaxmana_rm");
            player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
            player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-maxexptonextmaxmanalevel_rm");
        }

        public static void ClientPacketAdminToolUnlockAllSpells(PCAdminToolPlayerUnlockAllSpells networkMessage)
        {
            //NULL: NO CLIENT CODE
        }

        /// <summary>
        /// Locks magic and sets max mana and current mana to 0.
        /// </summary>
        public static void ServerPacketAdminToolForgetAllSpells(IPlayer fromPlayer, PCAdminToolPlayerForgetAllSpells networkMessage)
        {
            // Only admins can lock magic and clear the mana values.
            if (!RMUtilities.IsAdmin(fromPlayer))
            {
                return;
            }

            EntityPlayer player = fromPlayer.Entity;

            player.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", false);
            player.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", 0);
            player.WatchedAttributes.SetInt("entitybehavior-resource-playermaxmana_rm", 0);
            player.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0);
            // The max mana read here has just been set to 0, and 0^1.35 is 0, so the next-level
            // threshold also becomes 0.
            player.WatchedAttributes.SetFloat("entitybehavior-resource-maxexptonextmaxmanalevel_rm", (int)Math.Pow(player.WatchedAttributes.GetFloat("entitybehavior-resource-playermaxmana_rm", 0), 1.35));

            player.WatchedAttributes.MarkPathDirty("entitybehavior-player-ismagicunlocked_rm");
            player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
            player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-playermaxmana_rm");
            player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
            player.WatchedAttributes.MarkPathDirty("entitybehavior-resource-maxexptonextmaxmanalevel_rm");
        }

        public static void ClientPacketAdminToolForgetAllSpells(PCAdminToolPlayerForgetAllSpells networkMessage)
        {
            //NULL: NO CLIENT CODE
        }

        /// <summary>
        /// Replenishes current mana to the total max mana.
        /// </summary>
        public static void ServerPacketAdminToolPlayerManaReplenishToMax(IPlayer fromPlayer, PCAdminToolPlayerManaReplenishToMax networkMessage)
        {
            // Only admins can refill mana with this tool.
            if (!RMUtilities.IsAdmin(fromPlayer))
            {
                return;
            }

            // Current mana is copied from totalmaxmana, not from the playermaxmana key used by the
            // other admin tools; if totalmaxmana is unset, the default of 0 empties current mana.
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0));

            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
        }

        public static void ClientPacketAdminToolPlayerManaReplenishToMax(PCAdminToolPlayerManaReplenishToMax networkMessage)
        {
            //NULL: NO CLIENT CODE
        }

        /// <summary>
        /// Adds +5 to max mana.
        /// </summary>
        public static void ServerPacketAdminToolPlayerMaxManaIncrease(IPlayer fromPlayer, PCAdminToolPlayerMaxManaIncrease networkMessage)
        {
            // Only admins can raise max mana with this tool.
            if (!RMUtilities.IsAdmin(fromPlayer))
            {
                return;
            }

            int currentMaxMana = fromPlayer.Entity.WatchedAttributes.GetInt("entitybehavior-resource-playermaxmana_rm", 0);
            // The new value is the stored player max mana plus 5, with no upper limit; for example
            // 120 becomes 125, and an unset value becomes 5.
            fromPlayer.Entity.WatchedAttributes.SetInt("entitybehavior-resource-playermaxmana_rm", currentMaxMana + 5);

            // Only the max mana path changes and is marked dirty; current mana and the level
            // thresholds stay as they were.
            fromPlayer.Entity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-playermaxmana_rm");
        }

        public static void ClientPacketAdminToolPlayerMaxManaIncrease(PCAdminToolPlayerMaxManaIncrease networkMessage)
        {
            //NULL: NO CLIENT CODE
        }
    }
}
