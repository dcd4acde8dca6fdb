/*
 * Builds shared lookup tables on the mod system and keeps one of them synchronized across sides.
 * InitMeditationInsight and InitNamesForUnlockedPets fill string-keyed dictionaries through small
 * add helpers. Those helpers do nothing when the target dictionary is null and keep the first
 * value stored for a key. SyncFullGatewayInfoToDictionary works differently: it replaces the entry
 * for a block position and then triggers a sync. On the client that is a call that receives only
 * the world, while on the server every stored gateway inventory is serialized into one byte
 * payload and handed to the packet helper.
 */
using HarmonyLib;
using dravolor.src.client;
using dravolor.src.client.renderer;
using dravolor.src.system;
using dravolor.src.system.enums;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        /// <summary>
        /// Rebuilds MeditationInsightResearch from scratch, mapping each research trait name to an
        /// integer amount. Because the dictionary is cleared first, calling this again replaces
        /// every entry rather than being blocked by the first-value-wins rule in
        /// AddMeditationInsightToDictionary. The final contents are exactly the pairs listed below.
        /// </summary>
        public void InitMeditationInsight()
        {
            // Clear is called directly on the field before any null check, so the dictionary must
            // already exist when this runs. The null guard inside the add helper does not protect
            // this line.
            MeditationInsightResearch.Clear();
            // Keys are the enum member names produced by ToString, for example the string
            // "researchancientmonolith1" mapped to 3. Any lookup must therefore use the same
            // ToString form rather than the enum value itself.
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith1.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith2.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith3.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith4.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith5.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith6.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith7.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith8.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith9.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith10.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith11.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith12.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith13.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith14.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith15.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith16.ToString(), 3);
            // The spire, marker and pylon groups each repeat the monolith pattern: sixteen
            // numbered members, all mapped to 3.
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire1.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire2.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire3.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire4.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire5.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire6.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire7.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire8.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire9.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire10.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire11.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire12.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire13.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire14.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire15.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire16.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker1.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker2.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker3.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker4.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker5.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker6.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker7.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker8.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker9.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker10.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker11.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker12.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker13.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker14.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker15.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker16.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon1.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon2.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon3.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon4.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon5.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon6.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon7.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon8.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon9.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon10.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon11.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon12.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon13.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon14.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon15.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon16.ToString(), 3);
            // From here the amounts vary per entry. The values used range from 1 to 6, and several
            // small entries are set to 1.
            AddMeditationInsightToDictionary(EMagicalTraits.researchriftbloom.ToString(), 1);
            AddMeditationInsightToDictionary(EMagicalTraits.researchthaumicfoundry.ToString(), 1);
            AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystalfire.ToString(), 1);
            AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystalwater.ToString(), 1);
            AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystalwind.ToString(), 1);
            AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystalearth.ToString(), 1);
            AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystallightning.ToString(), 1);
            AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystalfrost.ToString(), 1);
            AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystalnature.ToString(), 1);
            AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystalarcane.ToString(), 1);
            AddMeditationInsightToDictionary(EMagicalTraits.researchobelisk.ToString(), 2);
            AddMeditationInsightToDictionary(EMagicalTraits.researcharclightfurnace.ToString(), 2);
            AddMeditationInsightToDictionary(EMagicalTraits.researchenchantedstone.ToString(), 1);
            AddMeditationInsightToDictionary(EMagicalTraits.researchcelestialprism.ToString(), 2);
            AddMeditationInsightToDictionary(EMagicalTraits.researchdevouringvoid.ToString(), 2);
            AddMeditationInsightToDictionary(EMagicalTraits.researchbasicrunestone.ToString(), 2);
            AddMeditationInsightToDictionary(EMagicalTraits.researchutilityblock.ToString(), 2);
            AddMeditationInsightToDictionary(EMagicalTraits.researchmanavault.ToString(), 1);
            AddMeditationInsightToDictionary(EMagicalTraits.researchmanadistillery.ToString(), 1);
            AddMeditationInsightToDictionary(EMagicalTraits.researchessencenexus.ToString(), 1);
            AddMeditationInsightToDictionary(EMagicalTraits.researchxegonite.ToString(), 2);
            AddMeditationInsightToDictionary(EMagicalTraits.researchastralith.ToString(), 2);
            AddMeditationInsightToDictionary(EMagicalTraits.researchnetherite.ToString(), 2);
            AddMeditationInsightToDictionary(EMagicalTraits.researchadvancedrunestone.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchmagitrix.ToString(), 2);
            // researchmastercraftrunestone is the only entry set to 4. It sits between the
            // advanced runestone at 3 and the two highest entries below.
            AddMeditationInsightToDictionary(EMagicalTraits.researchmastercraftrunestone.ToString(), 4);
            AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystalfire.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystalwater.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystalwind.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystalearth.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystallightning.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystalfrost.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystalnature.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystalarcane.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researcheldrathium.ToString(), 3);
            AddMeditationInsightToDictionary(EMagicalTraits.researchabysium.ToString(), 3);
            // Moonstone and bloodstone carry the largest amount in the table, 6.
            AddMeditationInsightToDictionary(EMagicalTraits.researchmoonstone.ToString(), 6);
            // If the same trait name were listed twice, the first amount would be kept. This is
            // because the helper skips keys that are already present, and the Clear above does not
            // run between the two calls.
            AddMeditationInsightToDictionary(EMagicalTraits.researchbloodstone.ToString(), 6);
        }

        /// <summary>
        /// Adds one name/amount pair to MeditationInsightResearch without ever throwing for
        /// duplicates, so InitMeditationInsight can list entries freely. The amount is stored
        /// exactly as passed, and no range check is applied.
        /// </summary>
        public void AddMeditationInsightToDictionary(string nameIn, int manaamountIn) 
        {
            // When the dictionary is null the pair is silently dropped, and the caller gets no
            // signal that nothing was stored.
            if(MeditationInsightResearch != null)
            {
                // First value wins. For example, adding "researchobelisk" with 5 after it was
                // stored with 2 leaves 2. It also avoids the ArgumentException that Dictionary.Add
                // throws on an existing key.
                if(!MeditationInsightResearch.ContainsKey(nameIn))
                {
                    MeditationInsightResearch.Add(nameIn, manaamountIn);
                }
            }
        }


        /// <summary>
        /// Fills NamesForUnlockedPets with familiar codes mapped to localized display names. Unlike
        /// InitMeditationInsight it does not clear the dictionary first. Each Lang.Get runs once at
        /// insertion, so a later call after a language change keeps the strings stored the first
        /// time.
        /// </summary>
        public void InitNamesForUnlockedPets()
        {
            // The first argument must match the code used when looking up companions, and the
            // second is the language key under the dravolor domain. If a language key is
            // missing, the stored name is whatever Lang.Get returns for an unknown key.
            AddPetNameToDictionary("bear-1", Lang.Get("dravolor:item-creature-entityfamiliar-bear-1"));
            AddPetNameToDictionary("bear-2", Lang.Get("dravolor:item-creature-entityfamiliar-bear-2"));
            AddPetNameToDictionary("bear-3", Lang.Get("dravolor:item-creature-entityfamiliar-bear-3"));
            AddPetNameToDictionary("bear-4", Lang.Get("dravolor:item-creature-entityfamiliar-bear-4"));
            AddPetNameToDictionary("wolf-1", Lang.Get("dravolor:item-creature-entityfamiliar-wolf-1"));
            AddPetNameToDictionary("wolf-2", Lang.Get("dravolor:item-creature-entityfamiliar-wolf-2"));
            AddPetNameToDictionary("wolf-3", Lang.Get("dravolor:item-creature-entityfamiliar-wolf-3"));
            AddPetNameToDictionary("wolf-4", Lang.Get("dravolor:item-creature-entityfamiliar-wolf-4"));
            AddPetNameToDictionary("hare-1", Lang.Get("dravolor:item-creature-entityfamiliar-hare-1"));
            AddPetNameToDictionary("hare-2", Lang.Get("dravolor:item-creature-entityfamiliar-hare-2"));
            AddPetNameToDictionary("hare-3", Lang.Get("dravolor:item-creature-entityfamiliar-hare-3"));
            AddPetNameToDictionary("hare-4", Lang.Get("dravolor:item-creature-entityfamiliar-hare-4"));
            AddPetNameToDictionary("pig-1", Lang.Get("dravolor:item-creature-entityfamiliar-pig-1"));
            AddPetNameToDictionary("pig-2", Lang.Get("dravolor:item-creature-entityfamiliar-pig-2"));
            AddPetNameToDictionary("pig-3", Lang.Get("dravolor:item-creature-entityfamiliar-pig-3"));
            AddPetNameToDictionary("pig-4", Lang.Get("dravolor:item-creature-entityfamiliar-pig-4"));
            AddPetNameToDictionary("fox-1", Lang.Get("dravolor:item-creature-entityfamiliar-fox-1"));
            AddPetNameToDictionary("fox-2", Lang.Get("dravolor:item-creature-entityfamiliar-fox-2"));
            AddPetNameToDictionary("fox-3", Lang.Get("dravolor:item-creature-entityfamiliar-fox-3"));
            AddPetNameToDictionary("fox-4", Lang.Get("dravolor:item-creature-entityfamiliar-fox-4"));
            AddPetNameToDictionary("chicken-1", Lang.Get("dravolor:item-creature-entityfamiliar-chicken-1"));
            AddPetNameToDictionary("chicken-2", Lang.Get("dravolor:item-creature-entityfamiliar-chicken-2"));
            AddPetNameToDictionary("chicken-3", Lang.Get("dravolor:item-creature-entityfamiliar-chicken-3"));
            AddPetNameToDictionary("chicken-4", Lang.Get("dravolor:item-creature-entityfamiliar-chicken-4"));
            AddPetNameToDictionary("rooster-1", Lang.Get("dravolor:item-creature-entityfamiliar-rooster-1"));
            AddPetNameToDictionary("rooster-2", Lang.Get("dravolor:item-creature-entityfamiliar-rooster-2"));
            AddPetNameToDictionary("rooster-3", Lang.Get("dravolor:item-creature-entityfamiliar-rooster-3"));
            AddPetNameToDictionary("rooster-4", Lang.Get("dravolor:item-creature-entityfamiliar-rooster-4"));
            AddPetNameToDictionary("raccoon-1", Lang.Get("dravolor:item-creature-entityfamiliar-raccoon-1"));
            AddPetNameToDictionary("raccoon-2", Lang.Get("dravolor:item-creature-entityfamiliar-raccoon-2"));
            AddPetNameToDictionary("raccoon-3", Lang.Get("dravolor:item-creature-entityfamiliar-raccoon-3"));
            AddPetNameToDictionary("raccoon-4", Lang.Get("dravolor:item-creature-entityfamiliar-raccoon-4"));
            AddPetNameToDictionary("ram-1", Lang.Get("dravolor:item-creature-entityfamiliar-ram-1"));
            AddPetNameToDictionary("ram-2", Lang.Get("dravolor:item-creature-entityfamiliar-ram-2"));
            AddPetNameToDictionary("ram-3", Lang.Get("dravolor:item-creature-entityfamiliar-ram-3"));
            AddPetNameToDictionary("ram-4", Lang.Get("dravolor:item-creature-entityfamiliar-ram-4"));
            AddPetNameToDictionary("ewe-1", Lang.Get("dravolor:item-creature-entityfamiliar-ewe-1"));
            AddPetNameToDictionary("ewe-2", Lang.Get("dravolor:item-creature-entityfamiliar-ewe-2"));
            AddPetNameToDictionary("ewe-3", Lang.Get("dravolor:item-creature-entityfamiliar-ewe-3"));
            AddPetNameToDictionary("ewe-4", Lang.Get("dravolor:item-creature-entityfamiliar-ewe-4"));
            AddPetNameToDictionary("drifter-1", Lang.Get("dravolor:item-creature-entityfamiliar-drifter-1"));
            AddPetNameToDictionary("drifter-2", Lang.Get("dravolor:item-creature-entityfamiliar-drifter-2"));
            AddPetNameToDictionary("drifter-3", Lang.Get("dravolor:item-creature-entityfamiliar-drifter-3"));
            AddPetNameToDictionary("drifter-4", Lang.Get("dravolor:item-creature-entityfamiliar-drifter-4"));
            AddPetNameToDictionary("locust-1", Lang.Get("dravolor:item-creature-entityfamiliar-locust-1"));
            AddPetNameToDictionary("locust-2", Lang.Get("dravolor:item-creature-entityfamiliar-locust-2"));
            AddPetNameToDictionary("locust-3", Lang.Get("dravolor:item-creature-entityfamiliar-locust-3"));
            AddPetNameToDictionary("locust-4", Lang.Get("dravolor:item-creature-entityfamiliar-locust-4"));
            AddPetNameToDictionary("drone1-1", Lang.Get("dravolor:item-creature-entityfamiliar-drone1-1"));
            AddPetNameToDictionary("drone1-2", Lang.Get("dravolor:item-creature-entityfamiliar-drone1-2"));
            AddPetNameToDictionary("drone1-3", Lang.Get("dravolor:item-creature-entityfamiliar-drone1-3"));
            AddPetNameToDictionary("drone1-4", Lang.Get("dravolor:item-creature-entityfamiliar-drone1-4"));
            AddPetNameToDictionary("drone2-1", Lang.Get("dravolor:item-creature-entityfamiliar-drone2-1"));
            AddPetNameToDictionary("drone2-2", Lang.Get("dravolor:item-creature-entityfamiliar-drone2-2"));
            AddPetNameToDictionary("drone2-3", Lang.Get("dravolor:item-creature-entityfamiliar-drone2-3"));
            AddPetNameToDictionary("drone2-4", Lang.Get("dravolor:item-creature-entityfamiliar-drone2-4"));
            AddPetNameToDictionary("sentry1-1", Lang.Get("dravolor:item-creature-entityfamiliar-sentry1-1"));
            AddPetNameToDictionary("sentry1-2", Lang.Get("dravolor:item-creature-entityfamiliar-sentry1-2"));
            AddPetNameToDictionary("sentry1-3", Lang.Get("dravolor:item-creature-entityfamiliar-sentry1-3"));
            AddPetNameToDictionary("sentry1-4", Lang.Get("dravolor:item-creature-entityfamiliar-sentry1-4"));
            AddPetNameToDictionary("sentry2-1", Lang.Get("dravolor:item-creature-entityfamiliar-sentry2-1"));
            AddPetNameToDictionary("sentry2-2", Lang.Get("dravolor:item-creature-entityfamiliar-sentry2-2"));
            AddPetNameToDictionary("sentry2-3", Lang.Get("dravolor:item-creature-entityfamiliar-sentry2-3"));
            AddPetNameToDictionary("sentry2-4", Lang.Get("dravolor:item-creature-entityfamiliar-sentry2-4"));
            // ravager has only a "-1" entry, while the other families have "-1" through "-4". A
            // lookup for "ravager-2" and above finds no entry here.
            AddPetNameToDictionary("ravager-1", Lang.Get("dravolor:item-creature-entityfamiliar-ravager-1"));
            // The wisp family returns to the four-variant pattern. Each code suffix has a matching
            // suffix on its language key.
            AddPetNameToDictionary("wisp-1", Lang.Get("dravolor:item-creature-entityfamiliar-wisp-1"));
            AddPetNameToDictionary("wisp-2", Lang.Get("dravolor:item-creature-entityfamiliar-wisp-2"));
            AddPetNameToDictionary("wisp-3", Lang.Get("dravolor:item-creature-entityfamiliar-wisp-3"));
            AddPetNameToDictionary("wisp-4", Lang.Get("dravolor:item-creature-entityfamiliar-wisp-4"));
        }


        /// <summary>
        /// Same guard pattern as AddMeditationInsightToDictionary: a null dictionary drops the
        /// pair, and an existing code keeps its old name. valueIn is stored as given, even if it is
        /// null or an untranslated key.
        /// </summary>
        public void AddPetNameToDictionary(string codeIn, string valueIn)
        {
            if(NamesForUnlockedPets != null)
            {
                // Because codes already present are skipped, duplicate lines in
                // InitNamesForUnlockedPets cannot throw, and the earlier name stays in place.
                if(!NamesForUnlockedPets.ContainsKey(codeIn))
                {
                    NamesForUnlockedPets.Add(codeIn, valueIn);
                }
            }
        }
        /// <summary>
        /// Stores the gateway inventory at the given position and syncs the gateway list.
        /// On the server the inventories are converted to byte arrays before sending.
        /// </summary>
        public static void SyncFullGatewayInfoToDictionary(BlockPos posIn, InventoryGeneric inventoryIn, ICoreAPI apiIn)
        {
            // With a null FullGatewayDictionary, nothing is stored and neither sync branch runs.
            if(FullGatewayDictionary != null)
            {
                // Unlike the other two add helpers, this one overwrites: the latest inventory for
                // a position replaces the older one. Key matching relies on BlockPos equality and
                // hashing, so a stored position should not be changed afterwards or it may no
                // longer be found.
                if(FullGatewayDictionary.ContainsKey(posIn)) 
                {
                    // Removing and then adding stores posIn itself as the key, not the previously
                    // stored BlockPos instance. The value ends up the same as an indexer
                    // assignment would give.
                    FullGatewayDictionary.Remove(posIn);
                    FullGatewayDictionary.Add(posIn, inventoryIn);
                } else {
                    FullGatewayDictionary.Add(posIn, inventoryIn);
                }
#region CLIENT SERVER TOGGLER
                // On the client, only the world is passed along. Neither posIn nor inventoryIn
                // from this call is handed to the helper.
                if(apiIn.World.Side.IsClient())
                {
                    RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(apiIn.World);
                }
#endregion 
#region SERVER SIDE
                // On the server the whole dictionary is packed for sending, not just the entry
                // that changed.
                if(apiIn.World.Side.IsServer())
                {
                    // A fresh byte dictionary is built on every call, so it always mirrors the
                    // current contents of FullGatewayDictionary.
                    Dictionary<BlockPos, byte[]> dictionaryOfFullGateways = new Dictionary<BlockPos, byte[]>();
                    // Cost grows with the number of stored gateways. With ten gateways, each call
                    // serializes ten inventories even if only one was updated.
                    foreach(var vari in FullGatewayDictionary)
                    {
                        TreeAttribute treeAttribute = new TreeAttribute();
                        // The inventory writes its contents into the empty tree, and that tree is
                        // then turned into bytes. Each value in the outgoing dictionary is
                        // therefore one inventory's tree in byte form.
                        vari.Value.ToTreeAttributes(treeAttribute);
                        // Add cannot hit a duplicate key here, because the keys come from
                        // FullGatewayDictionary, which already holds each position once.
                        dictionaryOfFullGateways.Add(vari.Key, treeAttribute.ToBytes());
                    }
                    // Serialize the gateway dictionary using SerializerUtil
                    byte[] data = SerializerUtil.Serialize(dictionaryOfFullGateways);
                    IServerPlayer[] playersToSyncInfoTo = new IServerPlayer[0];
                    // The single payload built above, holding every gateway's bytes keyed by
                    // position, is what goes out with this call. It is sent together with the
                    // zero-length player array created on the previous line.
                    RMHelpers.SendPacketPlayerGatewayListSyncAtLogin(apiIn.World, playersToSyncInfoTo, data);
                }
#endregion 
            }
        }
    }
}
