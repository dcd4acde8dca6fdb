/*
 * Removes teleport gateways from a shared dictionary keyed by block position, gives each player a
 * "voidvault" inventory, and records active spell effects at logout. Removing a gateway on the
 * server marks the gateway data dirty. It then rebuilds a byte map of every remaining gateway
 * inventory for a sync packet. At logout, all known spells are walked and the active endless and
 * timed effects are written into two semicolon-joined watched attributes, whose names and
 * durations share the same order. Dispose removes this mod's Harmony patches, and extendArraySize
 * swaps a static array field for a resized copy.
 */
global using Cairo; // Needed for magickspells for the particle texture load to get a SurfacePattern from the StandardContent.
global using Newtonsoft.Json.Linq; // Used for working with Json.
global using dravolor.src.system;
global using System;
global using System.Collections.Generic;
global using System.Text;
global using Vintagestory.API.Client;
global using Vintagestory.API.Common;
global using Vintagestory.API.Common.Entities;
global using Vintagestory.API.Config;
global using Vintagestory.API.Datastructures;
global using Vintagestory.API.MathTools;
global using Vintagestory.API.Server;
global using Vintagestory.API.Util;

using ProtoBuf;
using dravolor.src.system.abstracts;
using dravolor.src.system.craftingtables.thaumicworkbench.inventory;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.modsystems;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Vintagestory.Common;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        /// <summary>
        /// Nothing happens while the dictionary is null. A position that isn't in the dictionary
        /// still causes the resync below, so callers need not check first.
        /// </summary>
        public static void RemoveFullGatewayInfoToDictionary(BlockPos posIn, ICoreAPI apiIn)
        {
            if (FullGatewayDictionary != null)
            {
                if (FullGatewayDictionary.ContainsKey(posIn))
                {
                    FullGatewayDictionary.Remove(posIn);
                }

                if (apiIn.World.Side.IsClient())
                {
                    RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(apiIn.World);
                }

                if (apiIn.World.Side.IsServer())
                {
                    ModSystemGatewaysRM.MarkGatewayDataDirty();
                    var sendNewlyPopulatedFullGateways = new Dictionary<BlockPos, byte[]>();

                    // Each remaining gateway inventory is flattened into a tree attribute and then
                    // into bytes. The payload therefore maps position to serialized inventory, and
                    // the removed position is already absent.
                    foreach (KeyValuePair<BlockPos, InventoryGeneric> pair in FullGatewayDictionary)
                    {
                        var treeAttribute = new TreeAttribute();
                        pair.Value.ToTreeAttributes(treeAttribute);
                        sendNewlyPopulatedFullGateways.Add(pair.Key, treeAttribute.ToBytes());
                    }

                    var data = SerializerUtil.Serialize(sendNewlyPopulatedFullGateways);
                    var targetPlayerArray = new IServerPlayer[0];

                    RMHelpers.SendPacketPlayerGatewayListSyncAtLogin(apiIn.World, targetPlayerArray, data);
                }
            }
        }

        readonly StatusEffectsRM StatusEffects = new();
        //These two lists are the actual storage between logouts - needs this to store to SaveGame and to restore from GetSaveGame
        //You need a list object of the object you want to store, and [ProtoMember(n)] makes the list object get serialized for storage.
        //To note, the name of the list doesn't matter, the protomember attribute's number does.
        [ProtoMember(1)]
        public List<string> serializedBuffListName = new List<string>();
        [ProtoMember(2)]
        public List<string> serializedBuffListDuration = new List<string>();

        public void RunVoidVaultPlayerInventory(IPlayer player)
        {
            if (player == null)
                return;
            PlayerInventoryManager playerIndexManager = player.InventoryManager as PlayerInventoryManager;
            // Looking the inventory up by the ID "voidvault" makes repeated calls harmless: once
            // the vault exists, later calls find it and add nothing.
            InventoryPlayerVoidVaultRM voidVaultInventory = playerIndexManager.GetOwnInventory("voidvault") as InventoryPlayerVoidVaultRM;
            if (voidVaultInventory == null)
            {
                try
                {
                    voidVaultInventory = new InventoryPlayerVoidVaultRM("voidvault", player.PlayerUID, player.Entity.Api);
                    // The inventory is keyed by its own InventoryID, so later GetOwnInventory
                    // lookups with "voidvault" return this instance.
                    playerIndexManager.Inventories.Add(voidVaultInventory.InventoryID, voidVaultInventory);
                }
                catch (Exception e)
                {
                    Mod.Logger.Error("Failed to create void vault inventory for {0}: {1}", player.PlayerUID, e);
                }
            }
        }

        /// <summary>
        /// Runs on the server only. For example, spell A is endless, spell B is timed with 12.5 s
        /// left and spell C has expired. The result is names "A;B" and durations "-1;12.5".
        /// </summary>
        internal void SaveActiveBuffs(EntityPlayer player)
        {


            if (player == null || player.World == null || player.World.Side.IsClient())
                return;


            List<string> buffNames = new List<string>();
            List<string> buffDurations = new List<string>();

            foreach (KeyValuePair<string, SpellBase> pair in FullSpellDictionary)
            {
                string spellName = pair.Key;
                SpellBase spell = pair.Value;

                if (spell == null)
                    continue;

                if (!StatusEffects.IsEffectActive(player, spellName))
                    continue;

                // Infinite effects are checked before the duration type, so an endless effect is
                // kept even when its spell's BuffDurationType is not timed. The value "-1" marks
                // it as endless.
                if (StatusEffects.IsEffectInfinite(player, spellName))
                {
                    buffNames.Add(spellName);
                    buffDurations.Add("-1");
                    continue;
                }

                // Effects that are neither infinite nor timed are not recorded.
                if (spell.BuffDurationType != EnumBuffDurationType.timed)
                    continue;

                float remainingDuration = GetRemainingBuffDuration(player, spellName, StatusEffects);

                if (remainingDuration <= 0f)
                    continue;

                buffNames.Add(spellName);
                // InvariantCulture always writes a '.' decimal point, so the stored text is the
                // same whatever the server's locale.
                buffDurations.Add(remainingDuration.ToString(CultureInfo.InvariantCulture));
            }

            string nameString = string.Join(";", buffNames);
            player.WatchedAttributes.SetString("player-watchedattributes-bufflistname-fromlastlogout_rm", nameString);
            // MarkPathDirty flags the changed watched attribute, so the new value is synced rather
            // than left as a silent local edit.
            player.WatchedAttributes.MarkPathDirty("player-watchedattributes-bufflistname-fromlastlogout_rm");

            string durationString = string.Join(";", buffDurations);
            player.WatchedAttributes.SetString("player-watchedattributes-bufflistduration-fromlastlogout_rm", durationString);
            player.WatchedAttributes.MarkPathDirty("player-watchedattributes-bufflistduration-fromlastlogout_rm");
            RMReferences.Logger($"{player.World.Side} | Saved {buffNames.Count} active buffs for {player.PlayerUID}");
        }
        /// <summary>
        /// Returns the seconds left for a timed effect. It returns -1 for an infinite effect and 0
        /// for anything that can't be restored: null input, an inactive effect, an effect without a
        /// timestamp-based expiry, or one that has expired. For example, 12500 ms gives 12.5.
        /// </summary>
        private float GetRemainingBuffDuration(
        EntityPlayer player,
        string spellName,
        StatusEffectsRM statusEffects)
        {
            if (player == null || player.World == null || statusEffects == null || string.IsNullOrWhiteSpace(spellName))
                return 0f;

            if (!statusEffects.IsEffectActive(player, spellName))
                return 0f;

            if (statusEffects.IsEffectInfinite(player, spellName))
                return -1f;

            // Only effects that expire by timestamp have a remaining time to read.
            if (!statusEffects.UsesTimestampExpiration(player, spellName))
                return 0f;

            long endMs = statusEffects.GetEffectRemainingMilliseconds(player, spellName);

            if (endMs <= 0)
                return 0f;

            float remainingSeconds = endMs / 1000f;

            if (remainingSeconds <= 0f)
                return 0f;

            return remainingSeconds;
        }

        /// <summary>
        /// Unpatching by this mod's ID leaves other mods' Harmony patches in place. The "?." skips
        /// the call when harmony was never created.
        /// </summary>
        public override void Dispose()
        {
            //https://github.com/anegostudios/VintagestoryWiki/blob/master/Harmony-modsystem.md
            harmony?.UnpatchAll(Mod.Info.ModID); //you can also do harmony?.UnpatchAll() but there's a chance other mods are using that ID I should be nice
        }

        /// <summary>
        /// Reads a static field, hence GetValue(null), and builds a new array of the same element
        /// type with Min(old, new) elements copied over. The field then points at the new array.
        /// Growing from 4 to 6 copies 4 elements and leaves 2 default slots; shrinking truncates.
        /// Null or non-array fields are left unchanged.
        /// </summary>
        private void extendArraySize(FieldInfo field, int newLength)
        { //https://stackoverflow.com/a/12773423/11500120
            var originalArray = field.GetValue(null);

            if (originalArray != null && originalArray.GetType().IsArray)
            {
                Array orgArr = (Array)originalArray;
                Type elementType = originalArray.GetType().GetElementType();
                Array newArray = Array.CreateInstance(elementType, newLength);
                Array.Copy(orgArr, newArray, Math.Min(orgArr.Length, newLength));
                field.SetValue(null, newArray);
            }
        }
    }
}
