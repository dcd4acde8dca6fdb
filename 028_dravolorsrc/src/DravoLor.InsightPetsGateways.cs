/*
 * Keeps three static lookup tables shared across the mod: insight costs per research trait,
 * translated display names per companion code, and gateway inventories keyed by block position.
 * The two instance Init methods fill the first two tables through small add helpers. Those helpers
 * ignore duplicate keys and do nothing while a table is still null, so the tables must be assigned
 * before the Init methods run. The static gateway method stores one position's inventory in the
 * shared table and then, depending on which side it runs on, passes the change to a client or
 * server sync helper. On the server it re-serializes every stored inventory into one payload.
 */
using System.Collections.Generic;
using HarmonyLib;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using dravolor.src.system.modsystems;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace dravolor.src
{
  /// <summary>
  /// Every table here is static, so the values are shared by all code that reads them no matter
  /// which instance filled them. The instance Init methods write into these same shared objects
  /// rather than into per-instance copies.
  /// </summary>
  public partial class DravoLor : ModSystem
  {
    //meditationinsightresearch
    public void InitMeditationInsight()
    {
      // Clearing first lets a repeat call rebuild the table from scratch, so the costs below are
      // not skipped as duplicates by the add helper. Unlike the helper, this line has no null
      // check: the table must already exist or Clear throws a NullReferenceException. The four
      // numbered families of 16 entries each (monolith, spire, marker, pylon) all cost 3, giving
      // 64 entries at that cost before the single items, whose costs range from 1 to 6.
      MeditationInsightResearch.Clear();
      //magical item research for meditation insight




      ////Ancient Monolith 1
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith1.ToString(), 3);
      ////ancient monolith 2
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith2.ToString(), 3);
      //ancient monolith 3
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith3.ToString(), 3);
      //ancient monolith 4
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith4.ToString(), 3);
      //ancient monolith 5
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith5.ToString(), 3);
      //ancient monolith 6
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith6.ToString(), 3);
      //ancient monolith 7
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith7.ToString(), 3);
      //ancient monolith 8
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith8.ToString(), 3);
      //ancient monolith 9
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith9.ToString(), 3);
      //ancient monolith 10
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith10.ToString(), 3);
      //ancient monolith 11
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith11.ToString(), 3);
      //ancient monolith 12
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith12.ToString(), 3);
      //ancient monolith 13
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith13.ToString(), 3);
      //ancient monolith 14
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith14.ToString(), 3);
      //ancient monolith 15
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith15.ToString(), 3);
      //ancient monolith 16
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmonolith16.ToString(), 3);


      //ancient spire 1
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire1.ToString(), 3);
      //ancient spire 2
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire2.ToString(), 3);
      //ancient spire 3
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire3.ToString(), 3);
      //ancient spire 4
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire4.ToString(), 3);
      //ancient spire 5
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire5.ToString(), 3);
      //ancient spire 6
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire6.ToString(), 3);
      //ancient spire 7
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire7.ToString(), 3);
      //ancient spire 8
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire8.ToString(), 3);
      //ancient spire 9
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire9.ToString(), 3);
      //ancient spire 10
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire10.ToString(), 3);
      //ancient spire 11
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire11.ToString(), 3);
      //ancient spire 12
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire12.ToString(), 3);
      //ancient spire 13
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire13.ToString(), 3);
      //ancient spire 14
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire14.ToString(), 3);
      //ancient spire 15
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire15.ToString(), 3);
      //ancient spire 16
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientspire16.ToString(), 3);


      //ancient marker 1
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker1.ToString(), 3);
      //ancient marker 2
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker2.ToString(), 3);
      //ancient marker 3
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker3.ToString(), 3);
      //ancient marker 4
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker4.ToString(), 3);
      //ancient marker 5
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker5.ToString(), 3);
      //ancient marker 6
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker6.ToString(), 3);
      //ancient marker 7
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker7.ToString(), 3);
      //ancient marker 8
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker8.ToString(), 3);
      //ancient marker 9
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker9.ToString(), 3);
      //ancient marker 10
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker10.ToString(), 3);
      //ancient marker 11
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker11.ToString(), 3);
      //ancient marker 12
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker12.ToString(), 3);
      //ancient marker 13
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker13.ToString(), 3);
      //ancient marker 14
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker14.ToString(), 3);
      //ancient marker 15
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker15.ToString(), 3);
      //ancient marker 16
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientmarker16.ToString(), 3);


      //ancient pylon 1
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon1.ToString(), 3);
      //ancient pylon 2
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon2.ToString(), 3);
      //ancient pylon 3
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon3.ToString(), 3);
      //ancient pylon 4
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon4.ToString(), 3);
      //ancient pylon 5
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon5.ToString(), 3);
      //ancient pylon 6
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon6.ToString(), 3);
      //ancient pylon 7
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon7.ToString(), 3);
      //ancient pylon 8
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon8.ToString(), 3);
      //ancient pylon 9
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon9.ToString(), 3);
      //ancient pylon 10
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon10.ToString(), 3);
      //ancient pylon 11
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon11.ToString(), 3);
      //ancient pylon 12
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon12.ToString(), 3);
      //ancient pylon 13
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon13.ToString(), 3);
      //ancient pylon 14
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon14.ToString(), 3);
      //ancient pylon 15
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon15.ToString(), 3);
      //ancient pylon 16
      AddMeditationInsightToDictionary(EMagicalTraits.researchancientpylon16.ToString(), 3);





      //riftbloom
      AddMeditationInsightToDictionary(EMagicalTraits.researchriftbloom.ToString(), 1);
      //thaumic foundry
      AddMeditationInsightToDictionary(EMagicalTraits.researchthaumicfoundry.ToString(), 1);


      //small crystal fire
      AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystalfire.ToString(), 1);
      //small crystal water
      AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystalwater.ToString(), 1);
      //small crystal wind
      AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystalwind.ToString(), 1);
      //small crystal earth
      AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystalearth.ToString(), 1);
      //small crystal lightning
      AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystallightning.ToString(), 1);
      //small crystal frost
      AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystalfrost.ToString(), 1);
      //small crystal nature
      AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystalnature.ToString(), 1);
      //small crystal arcane
      AddMeditationInsightToDictionary(EMagicalTraits.researchsmallcrystalarcane.ToString(), 1);
      //obelisk
      AddMeditationInsightToDictionary(EMagicalTraits.researchobelisk.ToString(), 2);
      //arclight furnace
      AddMeditationInsightToDictionary(EMagicalTraits.researcharclightfurnace.ToString(), 2);
      //enchantedstone
      AddMeditationInsightToDictionary(EMagicalTraits.researchenchantedstone.ToString(), 1);
      //celestial prism
      AddMeditationInsightToDictionary(EMagicalTraits.researchcelestialprism.ToString(), 2);
      //devouring void
      AddMeditationInsightToDictionary(EMagicalTraits.researchdevouringvoid.ToString(), 2);
      //basic runestone
      AddMeditationInsightToDictionary(EMagicalTraits.researchbasicrunestone.ToString(), 2);
      //utilityblock
      AddMeditationInsightToDictionary(EMagicalTraits.researchutilityblock.ToString(), 2);
      //manavault
      AddMeditationInsightToDictionary(EMagicalTraits.researchmanavault.ToString(), 1);
      //manadistillery
      AddMeditationInsightToDictionary(EMagicalTraits.researchmanadistillery.ToString(), 1);
      //essencenexus
      AddMeditationInsightToDictionary(EMagicalTraits.researchessencenexus.ToString(), 1);
      //xegonite
      AddMeditationInsightToDictionary(EMagicalTraits.researchxegonite.ToString(), 2);
      //astralith
      AddMeditationInsightToDictionary(EMagicalTraits.researchastralith.ToString(), 2);
      //netherite
      AddMeditationInsightToDictionary(EMagicalTraits.researchnetherite.ToString(), 2);
      //advanced runestone
      AddMeditationInsightToDictionary(EMagicalTraits.researchadvancedrunestone.ToString(), 3);
      //magitrix
      AddMeditationInsightToDictionary(EMagicalTraits.researchmagitrix.ToString(), 2);
      //mastercraft runestone
      AddMeditationInsightToDictionary(EMagicalTraits.researchmastercraftrunestone.ToString(), 4);
      //large crystal fire
      AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystalfire.ToString(), 3);
      //large crystal water
      AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystalwater.ToString(), 3);
      //large crystal wind
      AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystalwind.ToString(), 3);
      //large crystal earth
      AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystalearth.ToString(), 3);
      //large crystal lightning
      AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystallightning.ToString(), 3);
      //large crystal frost
      AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystalfrost.ToString(), 3);
      //large crystal nature
      AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystalnature.ToString(), 3);
      //large crystal arcane
      AddMeditationInsightToDictionary(EMagicalTraits.researchlargecrystalarcane.ToString(), 3);
      //eldrathium
      AddMeditationInsightToDictionary(EMagicalTraits.researcheldrathium.ToString(), 3);
      //abysium
      AddMeditationInsightToDictionary(EMagicalTraits.researchabysium.ToString(), 3);
      //moonstone
      AddMeditationInsightToDictionary(EMagicalTraits.researchmoonstone.ToString(), 6);
      //bloodstone
      AddMeditationInsightToDictionary(EMagicalTraits.researchbloodstone.ToString(), 6);

    }

    /// <summary>
    /// Adds one trait cost unless the table is null or already holds the key; both cases return
    /// silently, so the first cost registered for a trait wins. Example: adding "researchobelisk"
    /// with 2 and then again with 5 leaves 2 stored. Because InitMeditationInsight clears first,
    /// this first-wins rule only decides between calls made during a single fill.
    /// </summary>
    public void AddMeditationInsightToDictionary(string nameIn, int manaamountIn)
    {
      // This guard lets callers use the helper before the table is assigned without an exception
      // being thrown; the entry is simply dropped in that case.
      if (MeditationInsightResearch != null)
      {
        // Checking ContainsKey before Add avoids the ArgumentException that a dictionary's Add
        // throws on a duplicate key.
        if (!MeditationInsightResearch.ContainsKey(nameIn))
        {
          // The cost is stored exactly as given; nothing checks that it is positive or within any
          // range.
          MeditationInsightResearch.Add(nameIn, manaamountIn);
        }
      }
    }

    //pet name from value in dictionary
    public void InitNamesForUnlockedPets()
    {
      // Each companion code is prefixed with "dravolor:item-creature-entityfamiliar-" to
      // form its language key, so "bear-1" is looked up under that prefix followed by "bear-1".
      // The interpolated strings have no placeholders, so each key is a fixed literal. No Clear
      // happens first: when the table already holds a code from an earlier call, the earlier
      // translated name is kept and the new lookup result is discarded.
      AddPetNameToDictionary("bear-1", Lang.Get($"dravolor:item-creature-entityfamiliar-bear-1"));
      AddPetNameToDictionary("bear-2", Lang.Get($"dravolor:item-creature-entityfamiliar-bear-2"));
      AddPetNameToDictionary("bear-3", Lang.Get($"dravolor:item-creature-entityfamiliar-bear-3"));
      AddPetNameToDictionary("bear-4", Lang.Get($"dravolor:item-creature-entityfamiliar-bear-4"));

      AddPetNameToDictionary("wolf-1", Lang.Get($"dravolor:item-creature-entityfamiliar-wolf-1"));
      AddPetNameToDictionary("wolf-2", Lang.Get($"dravolor:item-creature-entityfamiliar-wolf-2"));
      AddPetNameToDictionary("wolf-3", Lang.Get($"dravolor:item-creature-entityfamiliar-wolf-3"));
      AddPetNameToDictionary("wolf-4", Lang.Get($"dravolor:item-creature-entityfamiliar-wolf-4"));

      AddPetNameToDictionary("hare-1", Lang.Get($"dravolor:item-creature-entityfamiliar-hare-1"));
      AddPetNameToDictionary("hare-2", Lang.Get($"dravolor:item-creature-entityfamiliar-hare-2"));
      AddPetNameToDictionary("hare-3", Lang.Get($"dravolor:item-creature-entityfamiliar-hare-3"));
      AddPetNameToDictionary("hare-4", Lang.Get($"dravolor:item-creature-entityfamiliar-hare-4"));

      AddPetNameToDictionary("pig-1", Lang.Get($"dravolor:item-creature-entityfamiliar-pig-1"));
      AddPetNameToDictionary("pig-2", Lang.Get($"dravolor:item-creature-entityfamiliar-pig-2"));
      AddPetNameToDictionary("pig-3", Lang.Get($"dravolor:item-creature-entityfamiliar-pig-3"));
      AddPetNameToDictionary("pig-4", Lang.Get($"dravolor:item-creature-entityfamiliar-pig-4"));

      AddPetNameToDictionary("fox-1", Lang.Get($"dravolor:item-creature-entityfamiliar-fox-1"));
      AddPetNameToDictionary("fox-2", Lang.Get($"dravolor:item-creature-entityfamiliar-fox-2"));
      AddPetNameToDictionary("fox-3", Lang.Get($"dravolor:item-creature-entityfamiliar-fox-3"));
      AddPetNameToDictionary("fox-4", Lang.Get($"dravolor:item-creature-entityfamiliar-fox-4"));

      AddPetNameToDictionary("chicken-1", Lang.Get($"dravolor:item-creature-entityfamiliar-chicken-1"));
      AddPetNameToDictionary("chicken-2", Lang.Get($"dravolor:item-creature-entityfamiliar-chicken-2"));
      AddPetNameToDictionary("chicken-3", Lang.Get($"dravolor:item-creature-entityfamiliar-chicken-3"));
      AddPetNameToDictionary("chicken-4", Lang.Get($"dravolor:item-creature-entityfamiliar-chicken-4"));

      AddPetNameToDictionary("rooster-1", Lang.Get($"dravolor:item-creature-entityfamiliar-rooster-1"));
      AddPetNameToDictionary("rooster-2", Lang.Get($"dravolor:item-creature-entityfamiliar-rooster-2"));
      AddPetNameToDictionary("rooster-3", Lang.Get($"dravolor:item-creature-entityfamiliar-rooster-3"));
      AddPetNameToDictionary("rooster-4", Lang.Get($"dravolor:item-creature-entityfamiliar-rooster-4"));

      AddPetNameToDictionary("raccoon-1", Lang.Get($"dravolor:item-creature-entityfamiliar-raccoon-1"));
      AddPetNameToDictionary("raccoon-2", Lang.Get($"dravolor:item-creature-entityfamiliar-raccoon-2"));
      AddPetNameToDictionary("raccoon-3", Lang.Get($"dravolor:item-creature-entityfamiliar-raccoon-3"));
      AddPetNameToDictionary("raccoon-4", Lang.Get($"dravolor:item-creature-entityfamiliar-raccoon-4"));

      AddPetNameToDictionary("ram-1", Lang.Get($"dravolor:item-creature-entityfamiliar-ram-1"));
      AddPetNameToDictionary("ram-2", Lang.Get($"dravolor:item-creature-entityfamiliar-ram-2"));
      AddPetNameToDictionary("ram-3", Lang.Get($"dravolor:item-creature-entityfamiliar-ram-3"));
      AddPetNameToDictionary("ram-4", Lang.Get($"dravolor:item-creature-entityfamiliar-ram-4"));

      AddPetNameToDictionary("ewe-1", Lang.Get($"dravolor:item-creature-entityfamiliar-ewe-1"));
      AddPetNameToDictionary("ewe-2", Lang.Get($"dravolor:item-creature-entityfamiliar-ewe-2"));
      AddPetNameToDictionary("ewe-3", Lang.Get($"dravolor:item-creature-entityfamiliar-ewe-3"));
      AddPetNameToDictionary("ewe-4", Lang.Get($"dravolor:item-creature-entityfamiliar-ewe-4"));

      AddPetNameToDictionary("drifter-1", Lang.Get($"dravolor:item-creature-entityfamiliar-drifter-1"));
      AddPetNameToDictionary("drifter-2", Lang.Get($"dravolor:item-creature-entityfamiliar-drifter-2"));
      AddPetNameToDictionary("drifter-3", Lang.Get($"dravolor:item-creature-entityfamiliar-drifter-3"));
      AddPetNameToDictionary("drifter-4", Lang.Get($"dravolor:item-creature-entityfamiliar-drifter-4"));

      AddPetNameToDictionary("locust-1", Lang.Get($"dravolor:item-creature-entityfamiliar-locust-1"));
      AddPetNameToDictionary("locust-2", Lang.Get($"dravolor:item-creature-entityfamiliar-locust-2"));
      AddPetNameToDictionary("locust-3", Lang.Get($"dravolor:item-creature-entityfamiliar-locust-3"));
      AddPetNameToDictionary("locust-4", Lang.Get($"dravolor:item-creature-entityfamiliar-locust-4"));

      // Codes may include digits before the dash, as in "drone1-2" and "sentry2-4". The whole
      // string, digits included, is the key, so "drone1-2" and "drone2-2" are separate entries
      // with separate language keys.
      AddPetNameToDictionary("drone1-1", Lang.Get($"dravolor:item-creature-entityfamiliar-drone1-1"));
      AddPetNameToDictionary("drone1-2", Lang.Get($"dravolor:item-creature-entityfamiliar-drone1-2"));
      AddPetNameToDictionary("drone1-3", Lang.Get($"dravolor:item-creature-entityfamiliar-drone1-3"));
      AddPetNameToDictionary("drone1-4", Lang.Get($"dravolor:item-creature-entityfamiliar-drone1-4"));

      AddPetNameToDictionary("drone2-1", Lang.Get($"dravolor:item-creature-entityfamiliar-drone2-1"));
      AddPetNameToDictionary("drone2-2", Lang.Get($"dravolor:item-creature-entityfamiliar-drone2-2"));
      AddPetNameToDictionary("drone2-3", Lang.Get($"dravolor:item-creature-entityfamiliar-drone2-3"));
      AddPetNameToDictionary("drone2-4", Lang.Get($"dravolor:item-creature-entityfamiliar-drone2-4"));

      AddPetNameToDictionary("sentry1-1", Lang.Get($"dravolor:item-creature-entityfamiliar-sentry1-1"));
      AddPetNameToDictionary("sentry1-2", Lang.Get($"dravolor:item-creature-entityfamiliar-sentry1-2"));
      AddPetNameToDictionary("sentry1-3", Lang.Get($"dravolor:item-creature-entityfamiliar-sentry1-3"));
      AddPetNameToDictionary("sentry1-4", Lang.Get($"dravolor:item-creature-entityfamiliar-sentry1-4"));

      AddPetNameToDictionary("sentry2-1", Lang.Get($"dravolor:item-creature-entityfamiliar-sentry2-1"));
      AddPetNameToDictionary("sentry2-2", Lang.Get($"dravolor:item-creature-entityfamiliar-sentry2-2"));
      AddPetNameToDictionary("sentry2-3", Lang.Get($"dravolor:item-creature-entityfamiliar-sentry2-3"));
      AddPetNameToDictionary("sentry2-4", Lang.Get($"dravolor:item-creature-entityfamiliar-sentry2-4"));

      // Ravager is the one creature registered with only the "-1" code. Any lookup of "ravager-2"
      // through "ravager-4" in this table finds no entry.
      AddPetNameToDictionary("ravager-1", Lang.Get($"dravolor:item-creature-entityfamiliar-ravager-1"));

      AddPetNameToDictionary("wisp-1", Lang.Get($"dravolor:item-creature-entityfamiliar-wisp-1"));
      AddPetNameToDictionary("wisp-2", Lang.Get($"dravolor:item-creature-entityfamiliar-wisp-2"));
      AddPetNameToDictionary("wisp-3", Lang.Get($"dravolor:item-creature-entityfamiliar-wisp-3"));
      AddPetNameToDictionary("wisp-4", Lang.Get($"dravolor:item-creature-entityfamiliar-wisp-4"));

    }

    /// <summary>
    /// Follows the same rules as the trait helper: it does nothing while the table is null, and a
    /// code already present keeps its first name. Lang.Get is evaluated by the caller before this
    /// method runs, so the translation lookup still happens even when the entry is then discarded.
    /// </summary>
    public void AddPetNameToDictionary(string codeIn, string valueIn)
    {
      if (NamesForUnlockedPets != null)
      {
        if (!NamesForUnlockedPets.ContainsKey(codeIn))
        {
          NamesForUnlockedPets.Add(codeIn, valueIn);
        }
      }
    }

    /// <summary>
    /// Stores the given inventory under its position and then passes the change on. On a client it
    /// calls the client-side helper with the world. On a server it calls MarkGatewayDataDirty and
    /// then builds one payload holding every stored gateway, not just the one that changed, so the
    /// payload grows with the number of gateways. When the table is null nothing happens at all:
    /// nothing is stored and neither sync branch runs.
    /// </summary>
    public static void SyncFullGatewayInfoToDictionary(BlockPos posIn, InventoryGeneric inventoryIn, ICoreAPI apiIn)
    {
      if (FullGatewayDictionary != null)
      {
        if (FullGatewayDictionary.ContainsKey(posIn))
        {
          // Removing and then adding under an equal key ends the same way as assigning through the
          // indexer: one entry per position, holding the newest inventory. Example: a gateway at
          // (10, 64, 20) synced twice keeps only the inventory from the second call.
          FullGatewayDictionary.Remove(posIn);
          FullGatewayDictionary.Add(posIn, inventoryIn);
        }
        else
        {
          // New positions are added directly. The ContainsKey check above guarantees this Add
          // cannot hit a duplicate key.
          FullGatewayDictionary.Add(posIn, inventoryIn);
        }

        // The client branch only calls a helper with the world. It neither marks data dirty nor
        // serializes anything.
        if (apiIn.World.Side.IsClient())
        {
          RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(apiIn.World);
        }

        // Each server call redoes the full conversion. With N stored gateways it converts and
        // serializes N inventories, so syncing many gateways one after another repeats the whole
        // work for every call.
        if (apiIn.World.Side.IsServer())
        {
          // This call comes before the payload is built, so it has already run even if the
          // conversion or serialization below throws.
          ModSystemGatewaysRM.MarkGatewayDataDirty();
          // Inventories are not sent as objects. Each becomes a byte array keyed by its position,
          // so the whole map can be serialized in a single call.
          Dictionary<BlockPos, byte[]> tempDict = new Dictionary<BlockPos, byte[]>();
          foreach (var pair in FullGatewayDictionary)
          {
            // A fresh TreeAttribute for each gateway keeps one inventory's attributes out of the
            // next entry's bytes.
            TreeAttribute tree = new TreeAttribute();
            // ToTreeAttributes writes the inventory's state into the tree, and ToBytes then
            // flattens that tree into the bytes stored for this position.
            pair.Value.ToTreeAttributes(tree);
            // This Add cannot collide, because the keys come straight from FullGatewayDictionary,
            // which holds each key once. Example: three stored gateways yield exactly three byte
            // arrays here.
            tempDict.Add(pair.Key, tree.ToBytes());
          }
          // SerializerUtil.Serialize turns the position-to-bytes map into a single byte array.
          // That array is the data handed to the send helper below.
          var data = SerializerUtil.Serialize(tempDict);
          IServerPlayer[] players = new IServerPlayer[0];
          RMHelpers.SendPacketPlayerGatewayListSyncAtLogin(apiIn.World, players, data);
        }
      }
    }

  }
}
