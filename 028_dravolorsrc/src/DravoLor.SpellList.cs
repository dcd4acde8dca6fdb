/*
 * Rebuilds the mod's shared spell table from scratch each time SpellList runs. It empties
 * FullSpellDictionary, then makes one pass of paired steps: it sets the local name to an
 * ESpellNames member and hands that member's ToString() text, together with a newly constructed
 * spell object, to AddSpellToDictionary. The order matters at both ends. Clearing has to come
 * before any registration, and CreateSubSpellLists has to come after the last one, so the derived
 * lists are built from the finished table. FullSpellDictionary, AddSpellToDictionary and
 * CreateSubSpellLists are declared in other parts of the partial DravoLor class, so this
 * method works entirely through that shared state.
 */
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using dravolor.src.system.spells.innate;
using dravolor.src.system.spells.researched.tier0;
using dravolor.src.system.spells.researched.tier1.general;
using dravolor.src.system.spells.researched.tier1.general.variantstemporaltouch;
using dravolor.src.system.spells.researched.tier2.alteration;
using dravolor.src.system.spells.researched.tier2.conjuration;
using dravolor.src.system.spells.researched.tier2.conjuration.variantssummonobjectweapon;
using dravolor.src.system.spells.researched.tier2.evocation;
using dravolor.src.system.spells.researched.tier2.evocation.variantsrustnova;
using dravolor.src.system.spells.researched.tier2.evocation.variantsrustorb;
using dravolor.src.system.spells.researched.tier2.general;
using dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch;
using dravolor.src.system.spells.researched.tier2.incantation;
using dravolor.src.system.spells.researched.tier2.incantation.variantsresistelements;
using dravolor.src.system.spells.researched.tier3.alteration;
using dravolor.src.system.spells.researched.tier3.conjuration;
using dravolor.src.system.spells.researched.tier3.conjuration.variantssummonobjectweapon;
using dravolor.src.system.spells.researched.tier3.evocation;
using dravolor.src.system.spells.researched.tier3.evocation.variantsrustnova;
using dravolor.src.system.spells.researched.tier3.evocation.variantsrustorb;
using dravolor.src.system.spells.researched.tier3.evocation.variantvoidpulse;
using dravolor.src.system.spells.researched.tier3.general;
using dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch;
using dravolor.src.system.spells.researched.tier3.incantation;
using dravolor.src.system.spells.researched.tier3.incantation.variantsresistelements;

using dravolor.src.system.spells.researched.wipdisabled;
using dravolor.src.system.spells.special.summons;
using Vintagestory.API.Common;

namespace dravolor.src {
    public partial class DravoLor : ModSystem {
        /// <summary>
        /// Takes no arguments and returns nothing; its whole effect lands on FullSpellDictionary
        /// and on whatever CreateSubSpellLists fills. Every entry is built with new, so running the
        /// method again gives the same set of keys but a fresh object for each one. A reference
        /// kept from an earlier run is therefore a different object from the one passed in on the
        /// later run.
        /// </summary>
        public void SpellList() {
            // Emptying first means that after this method the table holds only what the lines
            // below register. Without the clear, a second run would present every key a second
            // time, and what happens to a repeated key depends on AddSpellToDictionary, which is
            // not decided here.
            FullSpellDictionary.Clear();

            // One local is reused for every entry. For a named enum member, ToString() returns the
            // identifier, so ESpellNames.nospell gives the key "nospell". Renaming an enum member
            // therefore renames its key, and any saved or typed text that used the old name stops
            // matching.
            ESpellNames name = ESpellNames.nospell;
            // The placeholder DummySpell goes in under the nospell key. A lookup with that key
            // finds this object just like any other entry in the table.
            AddSpellToDictionary(name.ToString(), new DummySpell());

            // The buff entries through stabilize name the global.buff namespace in full because no
            // using directive above imports it. The global:: prefix starts name lookup at the root
            // namespace, so the path cannot be captured by a nearer namespace or type that happens
            // to be called dravolor.
            name = ESpellNames.riftbloomtea1;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.buff.RiftbloomTea1());

            // Each numbered variant is a separate class with a separate key. Nothing here ties
            // riftbloomtea2 to riftbloomtea1, so adding a fourth level needs a new enum member and
            // a new pair of lines.
            name = ESpellNames.riftbloomtea2;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.buff.RiftbloomTea2());

            // If an enum member were repeated in two pairs, both calls would pass the same key.
            // Whether the second call replaces the first, is ignored or throws depends entirely on
            // AddSpellToDictionary, so each member should appear exactly once.
            name = ESpellNames.riftbloomtea3;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.buff.RiftbloomTea3());

            // The enchanted series copies the plain series one to one: the same three suffixes,
            // again spelled out in full from global.buff, each with its own key such as
            // "enchantedriftbloomtea1".
            name = ESpellNames.enchantedriftbloomtea1;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.buff.EnchantedRiftbloomTea1());

            name = ESpellNames.enchantedriftbloomtea2;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.buff.EnchantedRiftbloomTea2());

            name = ESpellNames.enchantedriftbloomtea3;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.buff.EnchantedRiftbloomTea3());

            // Stabilize is the last entry taken from global.buff; the next line switches to a
            // different namespace.
            name = ESpellNames.stabilize;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.buff.Stabilize());

            // The five entries from globalcooldown through spellscrollexhaustion come from
            // global.debuff.generic, which sits under the namespace used by the next block.
            // Because every line gives the full path, a class in one of these namespaces can share
            // a simple name with a class in the other without any clash.
            name = ESpellNames.globalcooldown;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.generic.GlobalCooldown());

            // Keys are matched as whole strings. "globalcooldownforpetspawning" is a separate key
            // from "globalcooldown" even though it begins with the same text; the table never
            // relates one key to another by prefix.
            name = ESpellNames.globalcooldownforpetspawning;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.generic.GlobalCooldownForPetSpawning());

            // Like the two lines above, this cooldown entry is constructed here once per run. Any
            // timing values live in the class itself, not in this registration.
            name = ESpellNames.globalcooldownforgatewayteleport;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.generic.GlobalCooldownForGatewayTeleport());

            // essenceexhaustion and spellscrollexhaustion close the generic group. The key text is
            // still exactly the enum identifier, all lower case.
            name = ESpellNames.essenceexhaustion;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.generic.EssenceExhaustion());

            name = ESpellNames.spellscrollexhaustion;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.generic.SpellScrollExhaustion());

            // Twenty-one entries from global.debuff follow, from blind to souldivision. They run
            // alphabetically by key except for souldivision, which comes after wither. Lookups go
            // by key, so where a line sits in this list has no effect on what a lookup for its key
            // returns.
            name = ESpellNames.blind;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Blind());

            name = ESpellNames.confusion;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Confusion());

            name = ESpellNames.disarm;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Disarm());

            name = ESpellNames.drift;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Drift());

            name = ESpellNames.fatigue;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Fatigue());

            name = ESpellNames.flickerfire;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.FlickerFire());

            // The enum member and the class on the next line are paired only by being written
            // together. The compiler accepts any spell object under any key, so a copied pair that
            // keeps the old enum member would register the new class under the wrong name.
            name = ESpellNames.frozen;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Frozen());

            name = ESpellNames.lucentagony;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.LucentAgony());

            name = ESpellNames.manaburn;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Manaburn());

            name = ESpellNames.overgrowth;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Overgrowth());

            name = ESpellNames.paralysis;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Paralysis());

            name = ESpellNames.recoil;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Recoil());

            name = ESpellNames.rustsickness;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.RustSickness());

            name = ESpellNames.silence;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Silence());

            name = ESpellNames.soulrot;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.SoulRot());

            name = ESpellNames.stasis;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Stasis());

            name = ESpellNames.umbralagony;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.UmbralAgony());

            name = ESpellNames.weakness;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Weakness());

            name = ESpellNames.weighted;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Weighted());

            name = ESpellNames.wither;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.Wither());

            // souldivision is the last of the fully qualified debuff lines.
            name = ESpellNames.souldivision;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.global.debuff.SoulDivision());

            // transmutation1 comes from system.spells.innate, while transmutation2 and
            // transmutation3 are built from system.spells. The full path on each line decides
            // which class is constructed; a shared key stem does not mean a shared namespace.
            name = ESpellNames.transmutation1;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.innate.Transmutation1());

            name = ESpellNames.transmutation2;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.Transmutation2());

            name = ESpellNames.transmutation3;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.Transmutation3());

            // serenity1, serenity2 and entropy1 are qualified with system.spells.innate even
            // though that namespace is also imported. The full form picks out exactly one type
            // whatever the other imported namespaces contain.
            name = ESpellNames.serenity1;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.innate.Serenity1());

            name = ESpellNames.serenity2;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.innate.Serenity2());

            name = ESpellNames.entropy1;
            AddSpellToDictionary(name.ToString(), new global::dravolor.src.system.spells.innate.Entropy1());

            // The key "magiciansbrick0" ends in 0, but the class MagiciansBrick has no number. The
            // key comes only from the enum member, so a class name never has to match its key.
            name = ESpellNames.magiciansbrick0;
            AddSpellToDictionary(name.ToString(), new MagiciansBrick());

            // From here on most entries use simple names, which resolve through the using
            // directives at the top. If two imported namespaces ever both hold a class with one of
            // these names, compilation fails with an ambiguous reference until that line is
            // qualified.
            name = ESpellNames.befriendanimal1;
            AddSpellToDictionary(name.ToString(), new BefriendAnimal1());

            // Entries with suffix 1 continue alphabetically. For example, Dig1 is stored under
            // "dig1", Dig2 under "dig2" and Dig3 under "dig3", three separate entries with nothing
            // in the table linking them.
            name = ESpellNames.dig1;
            AddSpellToDictionary(name.ToString(), new Dig1());

            name = ESpellNames.fertilize1;
            AddSpellToDictionary(name.ToString(), new Fertilize1());

            name = ESpellNames.growth1;
            AddSpellToDictionary(name.ToString(), new Growth1());

            name = ESpellNames.hydration1;
            AddSpellToDictionary(name.ToString(), new Hydration1());

            name = ESpellNames.ignite1;
            AddSpellToDictionary(name.ToString(), new Ignite1());

            name = ESpellNames.reap1;
            AddSpellToDictionary(name.ToString(), new Reap1());

            name = ESpellNames.telekinesis1;
            AddSpellToDictionary(name.ToString(), new Telekinesis1());

            // TemporalTouch1 is followed by eight suffix-1 touch entries in the fixed word order
            // fire, water, wind, earth, lightning, frost, nature, arcane. The same eight words in
            // the same order come back for the suffix-2 and suffix-3 touches, the summoned weapons
            // and the resist entries below.
            name = ESpellNames.temporaltouch1;
            AddSpellToDictionary(name.ToString(), new TemporalTouch1());

            // The suffix-1 touch entries use simple names. The suffix-2 and suffix-3 touch entries
            // further down spell out their namespaces.
            name = ESpellNames.firetouch1;
            AddSpellToDictionary(name.ToString(), new FireTouch1());

            name = ESpellNames.watertouch1;
            AddSpellToDictionary(name.ToString(), new WaterTouch1());

            name = ESpellNames.windtouch1;
            AddSpellToDictionary(name.ToString(), new WindTouch1());

            name = ESpellNames.earthtouch1;
            AddSpellToDictionary(name.ToString(), new EarthTouch1());

            name = ESpellNames.lightningtouch1;
            AddSpellToDictionary(name.ToString(), new LightningTouch1());

            name = ESpellNames.frosttouch1;
            AddSpellToDictionary(name.ToString(), new FrostTouch1());

            name = ESpellNames.naturetouch1;
            AddSpellToDictionary(name.ToString(), new NatureTouch1());

            // arcanetouch1 ends the suffix-1 touch block. Each of the eight entries is its own
            // key, so looking up "firetouch1" never returns the TemporalTouch1 instance.
            name = ESpellNames.arcanetouch1;
            AddSpellToDictionary(name.ToString(), new ArcaneTouch1());

            // truenorth1 is the last entry before the suffix-2 run of the same families.
            name = ESpellNames.truenorth1;
            AddSpellToDictionary(name.ToString(), new TrueNorth1());

            // The run of suffix-2 entries starts here, with befriendanimal2 as a key of its own.
            // Entries with suffix 1 such as mendobject1 and prise1 are mixed into this run; the
            // number is part of the enum identifier and does not depend on where the line appears.
            name = ESpellNames.befriendanimal2;
            AddSpellToDictionary(name.ToString(), new BefriendAnimal2());

            name = ESpellNames.dig2;
            AddSpellToDictionary(name.ToString(), new Dig2());

            name = ESpellNames.fertilize2;
            AddSpellToDictionary(name.ToString(), new Fertilize2());

            name = ESpellNames.growth2;
            AddSpellToDictionary(name.ToString(), new Growth2());

            name = ESpellNames.ignite2;
            AddSpellToDictionary(name.ToString(), new Ignite2());

            name = ESpellNames.mendobject1;
            AddSpellToDictionary(name.ToString(), new MendObject1());

            name = ESpellNames.prise1;
            AddSpellToDictionary(name.ToString(), new Prise1());

            name = ESpellNames.reap2;
            AddSpellToDictionary(name.ToString(), new Reap2());

            name = ESpellNames.telekinesis2;
            AddSpellToDictionary(name.ToString(), new Telekinesis2());

            // TemporalTouch2 resolves through the imports, but its eight variants below are
            // written with the full path of tier2.general.variantstemporaltouch.
            name = ESpellNames.temporaltouch2;
            AddSpellToDictionary(name.ToString(), new TemporalTouch2());

            // The full path holds even though this namespace and its tier3 counterpart are both
            // imported. It fixes which FireTouch2 through ArcaneTouch2 are built, whatever classes
            // the other imports add later.
            name = ESpellNames.firetouch2;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch.FireTouch2());

            name = ESpellNames.watertouch2;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch.WaterTouch2());

            name = ESpellNames.windtouch2;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch.WindTouch2());

            name = ESpellNames.earthtouch2;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch.EarthTouch2());

            name = ESpellNames.lightningtouch2;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch.LightningTouch2());

            name = ESpellNames.frosttouch2;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch.FrostTouch2());

            name = ESpellNames.naturetouch2;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch.NatureTouch2());

            // arcanetouch2 ends the suffix-2 touch variants, which follow the same eight-word
            // order as the suffix-1 block.
            name = ESpellNames.arcanetouch2;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch.ArcaneTouch2());

            // detectrift1 stands alone between the suffix-2 and suffix-3 runs.
            name = ESpellNames.detectrift1;
            AddSpellToDictionary(name.ToString(), new DetectRift1());

            // The suffix-3 run begins with befriendanimal3, and bindaffinity1, blink1 and
            // preservation1 sit inside it in alphabetical position.
            name = ESpellNames.befriendanimal3;
            AddSpellToDictionary(name.ToString(), new BefriendAnimal3());

            name = ESpellNames.bindaffinity1;
            AddSpellToDictionary(name.ToString(), new BindAffinity1());

            name = ESpellNames.blink1;
            AddSpellToDictionary(name.ToString(), new Blink1());

            name = ESpellNames.dig3;
            AddSpellToDictionary(name.ToString(), new Dig3());

            name = ESpellNames.fertilize3;
            AddSpellToDictionary(name.ToString(), new Fertilize3());

            name = ESpellNames.growth3;
            AddSpellToDictionary(name.ToString(), new Growth3());

            name = ESpellNames.ignite3;
            AddSpellToDictionary(name.ToString(), new Ignite3());

            name = ESpellNames.preservation1;
            AddSpellToDictionary(name.ToString(), new Preservation1());

            name = ESpellNames.reap3;
            AddSpellToDictionary(name.ToString(), new Reap3());

            name = ESpellNames.telekinesis3;
            AddSpellToDictionary(name.ToString(), new Telekinesis3());

            // TemporalTouch3 is followed by eight variants qualified with
            // tier3.general.variantstemporaltouch, in the same word order as the two lower tiers.
            // That keeps, for example, "firetouch3" apart from the FireTouch2 class registered
            // under "firetouch2".
            name = ESpellNames.temporaltouch3;
            AddSpellToDictionary(name.ToString(), new TemporalTouch3());

            name = ESpellNames.firetouch3;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch.FireTouch3());

            name = ESpellNames.watertouch3;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch.WaterTouch3());

            name = ESpellNames.windtouch3;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch.WindTouch3());

            name = ESpellNames.earthtouch3;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch.EarthTouch3());

            name = ESpellNames.lightningtouch3;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch.LightningTouch3());

            name = ESpellNames.frosttouch3;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch.FrostTouch3());

            name = ESpellNames.naturetouch3;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch.NatureTouch3());

            // arcanetouch3 finishes the third and final touch block; the suffixes restart at 1 on
            // the next entry.
            name = ESpellNames.arcanetouch3;
            AddSpellToDictionary(name.ToString(), new dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch.ArcaneTouch3());

            // Suffixes restart at 1 here. The digit numbers the levels within a single key family,
            // so corpseexplosion1 and the corpseexplosion2 registered further down are the two
            // levels of that family.
            name = ESpellNames.corpseexplosion1;
            AddSpellToDictionary(name.ToString(), new CorpseExplosion1());

            name = ESpellNames.daze1;
            AddSpellToDictionary(name.ToString(), new Daze1());

            name = ESpellNames.fear1;
            AddSpellToDictionary(name.ToString(), new Fear1());

            name = ESpellNames.root1;
            AddSpellToDictionary(name.ToString(), new Root1());

            // rustnova1 is followed by eight entries, incinerate1 through arcaneexplosion1.
            // rustnova2 below is followed by the same eight stems with suffix 2, in the same
            // order.
            name = ESpellNames.rustnova1;
            AddSpellToDictionary(name.ToString(), new RustNova1());

            name = ESpellNames.incinerate1;
            AddSpellToDictionary(name.ToString(), new Incinerate1());

            name = ESpellNames.tidalwave1;
            AddSpellToDictionary(name.ToString(), new Tidalwave1());

            name = ESpellNames.whirlwind1;
            AddSpellToDictionary(name.ToString(), new Whirlwind1());

            name = ESpellNames.rockslide1;
            AddSpellToDictionary(name.ToString(), new Rockslide1());

            name = ESpellNames.electrocute1;
            AddSpellToDictionary(name.ToString(), new Electrocute1());

            name = ESpellNames.icestrike1;
            AddSpellToDictionary(name.ToString(), new IceStrike1());

            name = ESpellNames.verdantsurge1;
            AddSpellToDictionary(name.ToString(), new VerdantSurge1());

            name = ESpellNames.arcaneexplosion1;
            AddSpellToDictionary(name.ToString(), new ArcaneExplosion1());

            // rustorb1 is followed by its own eight entries, fireball1 through shadowbolt1.
            // rustorb2 has the matching suffix-2 block in the same order.
            name = ESpellNames.rustorb1;
            AddSpellToDictionary(name.ToString(), new RustOrb1());

            name = ESpellNames.fireball1;
            AddSpellToDictionary(name.ToString(), new Fireball1());

            name = ESpellNames.aquaburst1;
            AddSpellToDictionary(name.ToString(), new Aquaburst1());

            name = ESpellNames.aeroblast1;
            AddSpellToDictionary(name.ToString(), new Aeroblast1());

            name = ESpellNames.stonefist1;
            AddSpellToDictionary(name.ToString(), new Stonefist1());

            name = ESpellNames.thunderbolt1;
            AddSpellToDictionary(name.ToString(), new Thunderbolt1());

            name = ESpellNames.coldsnap1;
            AddSpellToDictionary(name.ToString(), new Coldsnap1());

            name = ESpellNames.wealdburst1;
            AddSpellToDictionary(name.ToString(), new Wealdburst1());

            // shadowbolt1 ends the rustorb1 block. The next four lines, shockwave1 through
            // cataclysm1, belong to none of the eight-entry sequences.
            name = ESpellNames.shadowbolt1;
            AddSpellToDictionary(name.ToString(), new Shadowbolt1());

            name = ESpellNames.shockwave1;
            AddSpellToDictionary(name.ToString(), new Shockwave1());

            name = ESpellNames.spikeshield1;
            AddSpellToDictionary(name.ToString(), new SpikeShield1());

            name = ESpellNames.slow1;
            AddSpellToDictionary(name.ToString(), new Slow1());

            name = ESpellNames.cataclysm1;
            AddSpellToDictionary(name.ToString(), new Cataclysm1());

            // The suffix-2 section starts here, with delirium1 and immobilize1 slotted in before
            // the rustnova2 block.
            name = ESpellNames.corpseexplosion2;
            AddSpellToDictionary(name.ToString(), new CorpseExplosion2());

            name = ESpellNames.delirium1;
            AddSpellToDictionary(name.ToString(), new Delirium1());

            name = ESpellNames.immobilize1;
            AddSpellToDictionary(name.ToString(), new Immobilize1());

            // rustnova2 leads the suffix-2 copies of the eight stems that followed rustnova1. Each
            // key is distinct from its suffix-1 partner, so both levels are stored side by side.
            name = ESpellNames.rustnova2;
            AddSpellToDictionary(name.ToString(), new RustNova2());

            name = ESpellNames.incinerate2;
            AddSpellToDictionary(name.ToString(), new Incinerate2());

            name = ESpellNames.tidalwave2;
            AddSpellToDictionary(name.ToString(), new Tidalwave2());

            name = ESpellNames.whirlwind2;
            AddSpellToDictionary(name.ToString(), new Whirlwind2());

            name = ESpellNames.rockslide2;
            AddSpellToDictionary(name.ToString(), new Rockslide2());

            name = ESpellNames.electrocute2;
            AddSpellToDictionary(name.ToString(), new Electrocute2());

            name = ESpellNames.icestrike2;
            AddSpellToDictionary(name.ToString(), new IceStrike2());

            name = ESpellNames.verdantsurge2;
            AddSpellToDictionary(name.ToString(), new VerdantSurge2());

            name = ESpellNames.arcaneexplosion2;
            AddSpellToDictionary(name.ToString(), new ArcaneExplosion2());

            // rustorb2 leads the suffix-2 copies of fireball1 through shadowbolt1, in the same
            // order as the suffix-1 block.
            name = ESpellNames.rustorb2;
            AddSpellToDictionary(name.ToString(), new RustOrb2());

            name = ESpellNames.fireball2;
            AddSpellToDictionary(name.ToString(), new Fireball2());

            name = ESpellNames.aquaburst2;
            AddSpellToDictionary(name.ToString(), new Aquaburst2());

            name = ESpellNames.aeroblast2;
            AddSpellToDictionary(name.ToString(), new Aeroblast2());

            name = ESpellNames.stonefist2;
            AddSpellToDictionary(name.ToString(), new Stonefist2());

            name = ESpellNames.thunderbolt2;
            AddSpellToDictionary(name.ToString(), new Thunderbolt2());

            name = ESpellNames.coldsnap2;
            AddSpellToDictionary(name.ToString(), new Coldsnap2());

            name = ESpellNames.wealdburst2;
            AddSpellToDictionary(name.ToString(), new Wealdburst2());

            name = ESpellNames.shadowbolt2;
            AddSpellToDictionary(name.ToString(), new Shadowbolt2());

            // spikeshield2 closes the suffix-2 combat run; the entries after it switch back to
            // suffix 1.
            name = ESpellNames.spikeshield2;
            AddSpellToDictionary(name.ToString(), new SpikeShield2());

            // terror1 and voidpulse1 come before the third eight-entry sequence, inferno1 through
            // arcanesurge1. gravitywell1 closes this group.
            name = ESpellNames.terror1;
            AddSpellToDictionary(name.ToString(), new Terror1());

            name = ESpellNames.voidpulse1;
            AddSpellToDictionary(name.ToString(), new VoidPulse1());

            name = ESpellNames.inferno1;
            AddSpellToDictionary(name.ToString(), new Inferno1());

            name = ESpellNames.torrent1;
            AddSpellToDictionary(name.ToString(), new Torrent1());

            name = ESpellNames.cyclone1;
            AddSpellToDictionary(name.ToString(), new Cyclone1());

            name = ESpellNames.earthquake1;
            AddSpellToDictionary(name.ToString(), new Earthquake1());

            name = ESpellNames.staticshock1;
            AddSpellToDictionary(name.ToString(), new StaticShock1());

            name = ESpellNames.frostbite1;
            AddSpellToDictionary(name.ToString(), new Frostbite1());

            name = ESpellNames.sylvanwrath1;
            AddSpellToDictionary(name.ToString(), new SylvanWrath1());

            name = ESpellNames.arcanesurge1;
            AddSpellToDictionary(name.ToString(), new ArcaneSurge1());

            name = ESpellNames.gravitywell1;
            AddSpellToDictionary(name.ToString(), new GravityWell1());

            // Eighteen suffix-1 entries follow, from agility1 to breed1. The first fifteen are
            // alphabetical; stoneskin1, nightvision1 and breed1 come after them.
            name = ESpellNames.agility1;
            AddSpellToDictionary(name.ToString(), new Agility1());

            name = ESpellNames.butcher1;
            AddSpellToDictionary(name.ToString(), new Butcher1());

            name = ESpellNames.equilibrium1;
            AddSpellToDictionary(name.ToString(), new Equilibrium1());

            name = ESpellNames.excavation1;
            AddSpellToDictionary(name.ToString(), new Excavation1());

            name = ESpellNames.flashheal1;
            AddSpellToDictionary(name.ToString(), new FlashHeal1());

            name = ESpellNames.intellect1;
            AddSpellToDictionary(name.ToString(), new Intellect1());

            name = ESpellNames.judgement1;
            AddSpellToDictionary(name.ToString(), new Judgement1());

            name = ESpellNames.nourishingaura1;
            AddSpellToDictionary(name.ToString(), new NourishingAura1());

            name = ESpellNames.plunder1;
            AddSpellToDictionary(name.ToString(), new Plunder1());

            name = ESpellNames.rapidshot1;
            AddSpellToDictionary(name.ToString(), new Rapidshot1());

            name = ESpellNames.regeneration1;
            AddSpellToDictionary(name.ToString(), new Regeneration1());

            name = ESpellNames.silentsteps1;
            AddSpellToDictionary(name.ToString(), new SilentSteps1());

            name = ESpellNames.strengthen1;
            AddSpellToDictionary(name.ToString(), new Strengthen1());

            name = ESpellNames.swiftness1;
            AddSpellToDictionary(name.ToString(), new Swiftness1());

            name = ESpellNames.tinkerer1;
            AddSpellToDictionary(name.ToString(), new Tinkerer1());

            name = ESpellNames.stoneskin1;
            AddSpellToDictionary(name.ToString(), new Stoneskin1());

            name = ESpellNames.nightvision1;
            AddSpellToDictionary(name.ToString(), new NightVision1());

            name = ESpellNames.breed1;
            AddSpellToDictionary(name.ToString(), new Breed1());

            // The suffix-2 counterparts follow in the same alphabetical order. healingsurge1,
            // prosperity1, revive1, soaringleap1 and temperance1 sit among them where their keys
            // fall in the alphabet.
            name = ESpellNames.agility2;
            AddSpellToDictionary(name.ToString(), new Agility2());

            name = ESpellNames.butcher2;
            AddSpellToDictionary(name.ToString(), new Butcher2());

            name = ESpellNames.equilibrium2;
            AddSpellToDictionary(name.ToString(), new Equilibrium2());

            name = ESpellNames.excavation2;
            AddSpellToDictionary(name.ToString(), new Excavation2());

            name = ESpellNames.flashheal2;
            AddSpellToDictionary(name.ToString(), new FlashHeal2());

            name = ESpellNames.healingsurge1;
            AddSpellToDictionary(name.ToString(), new HealingSurge1());

            name = ESpellNames.intellect2;
            AddSpellToDictionary(name.ToString(), new Intellect2());

            name = ESpellNames.judgement2;
            AddSpellToDictionary(name.ToString(), new Judgement2());

            name = ESpellNames.nourishingaura2;
            AddSpellToDictionary(name.ToString(), new NourishingAura2());

            name = ESpellNames.plunder2;
            AddSpellToDictionary(name.ToString(), new Plunder2());

            name = ESpellNames.prosperity1;
            AddSpellToDictionary(name.ToString(), new Prosperity1());

            name = ESpellNames.rapidshot2;
            AddSpellToDictionary(name.ToString(), new Rapidshot2());

            name = ESpellNames.regeneration2;
            AddSpellToDictionary(name.ToString(), new Regeneration2());

            name = ESpellNames.revive1;
            AddSpellToDictionary(name.ToString(), new Revive1());

            name = ESpellNames.silentsteps2;
            AddSpellToDictionary(name.ToString(), new SilentSteps2());

            name = ESpellNames.soaringleap1;
            AddSpellToDictionary(name.ToString(), new SoaringLeap1());

            name = ESpellNames.strengthen2;
            AddSpellToDictionary(name.ToString(), new Strengthen2());

            name = ESpellNames.swiftness2;
            AddSpellToDictionary(name.ToString(), new Swiftness2());

            name = ESpellNames.temperance1;
            AddSpellToDictionary(name.ToString(), new Temperance1());

            name = ESpellNames.tinkerer2;
            AddSpellToDictionary(name.ToString(), new Tinkerer2());

            name = ESpellNames.stoneskin2;
            AddSpellToDictionary(name.ToString(), new Stoneskin2());

            // arcanesight1 and polymorph1 follow the suffix-2 run as separate suffix-1 keys.
            name = ESpellNames.arcanesight1;
            AddSpellToDictionary(name.ToString(), new ArcaneSight1());

            name = ESpellNames.polymorph1;
            AddSpellToDictionary(name.ToString(), new Polymorph1());

            // This block runs alphabetically from dispel1 to waterwalking1. The resist entries
            // inside it follow the familiar eight-word pattern.
            name = ESpellNames.dispel1;
            AddSpellToDictionary(name.ToString(), new Dispel1());

            name = ESpellNames.endlessbreath1;
            AddSpellToDictionary(name.ToString(), new EndlessBreath1());

            name = ESpellNames.featherfall1;
            AddSpellToDictionary(name.ToString(), new FeatherFall1());

            name = ESpellNames.giftofthemage1;
            AddSpellToDictionary(name.ToString(), new GiftOfTheMage1());

            name = ESpellNames.lavawalking1;
            AddSpellToDictionary(name.ToString(), new LavaWalking1());

            name = ESpellNames.markofthezephyr1;
            AddSpellToDictionary(name.ToString(), new MarkOfTheZephyr1());

            // resistelements1 is followed by resistfire1 through resistarcane1. The elements
            // appear in the same fire, water, wind, earth, lightning, frost, nature, arcane order
            // used by the touch and weapon entries.
            name = ESpellNames.resistelements1;
            AddSpellToDictionary(name.ToString(), new ResistElements1());

            name = ESpellNames.resistfire1;
            AddSpellToDictionary(name.ToString(), new ResistFire1());

            name = ESpellNames.resistwater1;
            AddSpellToDictionary(name.ToString(), new ResistWater1());

            name = ESpellNames.resistwind1;
            AddSpellToDictionary(name.ToString(), new ResistWind1());

            name = ESpellNames.resistearth1;
            AddSpellToDictionary(name.ToString(), new ResistEarth1());

            name = ESpellNames.resistlightning1;
            AddSpellToDictionary(name.ToString(), new ResistLightning1());

            name = ESpellNames.resistfrost1;
            AddSpellToDictionary(name.ToString(), new ResistFrost1());

            name = ESpellNames.resistnature1;
            AddSpellToDictionary(name.ToString(), new ResistNature1());

            name = ESpellNames.resistarcane1;
            AddSpellToDictionary(name.ToString(), new ResistArcane1());

            // shadowstep1 through waterwalking1 continue the alphabetical order left off before
            // the resist block.
            name = ESpellNames.shadowstep1;
            AddSpellToDictionary(name.ToString(), new ShadowStep1());

            name = ESpellNames.siphon1;
            AddSpellToDictionary(name.ToString(), new Siphon1());

            name = ESpellNames.surfaceascent1;
            AddSpellToDictionary(name.ToString(), new SurfaceAscent1());

            name = ESpellNames.temporalfunnel1;
            AddSpellToDictionary(name.ToString(), new TemporalFunnel1());

            name = ESpellNames.waterwalking1;
            AddSpellToDictionary(name.ToString(), new WaterWalking1());

            // The suffix-2 counterparts begin with dispel2. fly1 appears among them as a separate
            // suffix-1 key.
            name = ESpellNames.dispel2;
            AddSpellToDictionary(name.ToString(), new Dispel2());

            name = ESpellNames.fly1;
            AddSpellToDictionary(name.ToString(), new Fly1());

            name = ESpellNames.giftofthemage2;
            AddSpellToDictionary(name.ToString(), new GiftOfTheMage2());

            // resistelements2 is followed by eight suffix-2 resist entries in the same order. Each
            // is a separate key from its suffix-1 partner above.
            name = ESpellNames.resistelements2;
            AddSpellToDictionary(name.ToString(), new ResistElements2());

            name = ESpellNames.resistfire2;
            AddSpellToDictionary(name.ToString(), new ResistFire2());

            name = ESpellNames.resistwater2;
            AddSpellToDictionary(name.ToString(), new ResistWater2());

            name = ESpellNames.resistwind2;
            AddSpellToDictionary(name.ToString(), new ResistWind2());

            name = ESpellNames.resistearth2;
            AddSpellToDictionary(name.ToString(), new ResistEarth2());

            name = ESpellNames.resistlightning2;
            AddSpellToDictionary(name.ToString(), new ResistLightning2());

            name = ESpellNames.resistfrost2;
            AddSpellToDictionary(name.ToString(), new ResistFrost2());

            name = ESpellNames.resistnature2;
            AddSpellToDictionary(name.ToString(), new ResistNature2());

            name = ESpellNames.resistarcane2;
            AddSpellToDictionary(name.ToString(), new ResistArcane2());

            // riftwalker1 through wallstrider1 end this section. Apart from wallstrider1, which
            // comes last, they are alphabetical.
            name = ESpellNames.riftwalker1;
            AddSpellToDictionary(name.ToString(), new Riftwalker1());

            name = ESpellNames.sacrifice1;
            AddSpellToDictionary(name.ToString(), new Sacrifice1());

            name = ESpellNames.siphon2;
            AddSpellToDictionary(name.ToString(), new Siphon2());

            name = ESpellNames.surfaceascent2;
            AddSpellToDictionary(name.ToString(), new SurfaceAscent2());

            name = ESpellNames.temporalfunnel2;
            AddSpellToDictionary(name.ToString(), new TemporalFunnel2());

            name = ESpellNames.tiderunner1;
            AddSpellToDictionary(name.ToString(), new Tiderunner1());

            name = ESpellNames.whisperingvoid1;
            AddSpellToDictionary(name.ToString(), new WhisperingVoid1());

            name = ESpellNames.wraithwalk1;
            AddSpellToDictionary(name.ToString(), new WraithWalk1());

            name = ESpellNames.wallstrider1;
            AddSpellToDictionary(name.ToString(), new Wallstrider1());

            // The summoning-related section begins with barrier1. It runs alphabetically up to the
            // tool entries, summonobjectaxe1 through summonobjectshovel1.
            name = ESpellNames.barrier1;
            AddSpellToDictionary(name.ToString(), new Barrier1());

            name = ESpellNames.corpseswap1;
            AddSpellToDictionary(name.ToString(), new CorpseSwap1());

            name = ESpellNames.runeofexplosion1;
            AddSpellToDictionary(name.ToString(), new RuneOfExplosion1());

            name = ESpellNames.summoncorpse1;
            AddSpellToDictionary(name.ToString(), new SummonCorpse1());

            name = ESpellNames.summonerssoul1;
            AddSpellToDictionary(name.ToString(), new SummonersSoul1());

            name = ESpellNames.summonlight1;
            AddSpellToDictionary(name.ToString(), new SummonLight1());

            name = ESpellNames.summonobjectaxe1;
            AddSpellToDictionary(name.ToString(), new SummonObjectAxe1());

            name = ESpellNames.summonobjectbag1;
            AddSpellToDictionary(name.ToString(), new SummonObjectBag1());

            name = ESpellNames.summonobjectfood1;
            AddSpellToDictionary(name.ToString(), new SummonObjectFood1());

            name = ESpellNames.summonobjecthoe1;
            AddSpellToDictionary(name.ToString(), new SummonObjectHoe1());

            name = ESpellNames.summonobjectknife1;
            AddSpellToDictionary(name.ToString(), new SummonObjectKnife1());

            name = ESpellNames.summonobjectpickaxe1;
            AddSpellToDictionary(name.ToString(), new SummonObjectPickaxe1());

            name = ESpellNames.summonobjectsaw1;
            AddSpellToDictionary(name.ToString(), new SummonObjectSaw1());

            name = ESpellNames.summonobjectshovel1;
            AddSpellToDictionary(name.ToString(), new SummonObjectShovel1());

            // summonobjectweapon1 is followed by eight weapon variants in the shared element word
            // order, all with suffix 1.
            name = ESpellNames.summonobjectweapon1;
            AddSpellToDictionary(name.ToString(), new SummonObjectWeapon1());

            name = ESpellNames.summonobjectweaponfire1;
            AddSpellToDictionary(name.ToString(), new SummonObjectWeaponFire1());

            name = ESpellNames.summonobjectweaponwater1;
            AddSpellToDictionary(name.ToString(), new SummonObjectWeaponWater1());

            name = ESpellNames.summonobjectweaponwind1;
            AddSpellToDictionary(name.ToString(), new SummonObjectWeaponWind1());

            name = ESpellNames.summonobjectweaponearth1;
            AddSpellToDictionary(name.ToString(), new SummonObjectWeaponEarth1());

            name = ESpellNames.summonobjectweaponlightning1;
            AddSpellToDictionary(name.ToString(), new SummonObjectWeaponLightning1());

            name = ESpellNames.summonobjectweaponfrost1;
            AddSpellToDictionary(name.ToString(), new SummonObjectWeaponFrost1());

            name = ESpellNames.summonobjectweaponnature1;
            AddSpellToDictionary(name.ToString(), new SummonObjectWeaponNature1());

            name = ESpellNames.summonobjectweaponarcane1;
            AddSpellToDictionary(name.ToString(), new SummonObjectWeaponArcane1());

            // animateobject1 and summonobjectarrow1 sit outside the alphabetical order and close
            // the suffix-1 part of this section.
            name = ESpellNames.animateobject1;
            AddSpellToDictionary(name.ToString(), new AnimateObject1());

            name = ESpellNames.summonobjectarrow1;
            AddSpellToDictionary(name.ToString(), new SummonObjectArrow1());

            // The suffix-2 summoning run starts at barrier2. duplicate1 appears inside it as a
            // suffix-1 key.
            name = ESpellNames.barrier2;
            AddSpellToDictionary(name.ToString(), new Barrier2());

            name = ESpellNames.duplicate1;
            AddSpellToDictionary(name.ToString(), new Duplicate1());

            name = ESpellNames.runeofexplosion2;
            AddSpellToDictionary(name.ToString(), new RuneOfExplosion2());

            name = ESpellNames.summonerssoul2;
            AddSpellToDictionary(name.ToString(), new SummonersSoul2());

            name = ESpellNames.summonlight2;
            AddSpellToDictionary(name.ToString(), new SummonLight2());

            name = ESpellNames.summonobjectaxe2;
            AddSpellToDictionary(name.ToString(), new SummonObjectAxe2());

            name = ESpellNames.summonobjectfood2;
            AddSpellToDictionary(name.ToString(), new SummonObjectFood2());

            name = ESpellNames.summonobjecthoe2;
            AddSpellToDictionary(name.ToString(), new SummonObjectHoe2());

            name = ESpellNames.summonobjectknife2;
            AddSpellToDictionary(name.ToString(), new SummonObjectKnife2());

            name = ESpellNames.summonobjectpickaxe2;
            AddSpellToDictionary(name.ToString(), new SummonObjectPickaxe2());

            name = ESpellNames.summonobjectsaw2;
            AddSpellToDictionary(name.ToString(), new SummonObjectSaw2());

            name = ESpellNames.summonobjectshovel2;
            AddSpellToDictionary(name.ToString(), new SummonObjectShovel2());

            // summonobjectweapon2 is followed by eight summonobjectultimateweapon entries that
            // carry suffix 1, not 2. The digit comes from the enum identifier, so these keys end
            // in 1 even though they follow a suffix-2 entry.
            name = ESpellNames.summonobjectweapon2;
            AddSpellToDictionary(name.ToString(), new SummonObjectWeapon2());

            name = ESpellNames.summonobjectultimateweaponfire1;
            AddSpellToDictionary(name.ToString(), new SummonObjectUltimateWeaponFire1());

            name = ESpellNames.summonobjectultimateweaponwater1;
            AddSpellToDictionary(name.ToString(), new SummonObjectUltimateWeaponWater1());

            name = ESpellNames.summonobjectultimateweaponwind1;
            AddSpellToDictionary(name.ToString(), new SummonObjectUltimateWeaponWind1());

            name = ESpellNames.summonobjectultimateweaponearth1;
            AddSpellToDictionary(name.ToString(), new SummonObjectUltimateWeaponEarth1());

            name = ESpellNames.summonobjectultimateweaponlightning1;
            AddSpellToDictionary(name.ToString(), new SummonObjectUltimateWeaponLightning1());

            name = ESpellNames.summonobjectultimateweaponfrost1;
            AddSpellToDictionary(name.ToString(), new SummonObjectUltimateWeaponFrost1());

            name = ESpellNames.summonobjectultimateweaponnature1;
            AddSpellToDictionary(name.ToString(), new SummonObjectUltimateWeaponNature1());

            name = ESpellNames.summonobjectultimateweaponarcane1;
            AddSpellToDictionary(name.ToString(), new SummonObjectUltimateWeaponArcane1());

            // summonportal1 and summonvoidvault1 come after the ultimate weapon block.
            // animateobject2 then pairs with animateobject1 registered above.
            name = ESpellNames.summonportal1;
            AddSpellToDictionary(name.ToString(), new SummonPortal1());

            name = ESpellNames.summonvoidvault1;
            AddSpellToDictionary(name.ToString(), new SummonVoidVault1());

            name = ESpellNames.animateobject2;
            AddSpellToDictionary(name.ToString(), new AnimateObject2());

            // The four companion entries, summoncompanion1, recallcompanion1, dismisscompanion1
            // and unbindcompanionvessel1, are each a separate class under a separate key. A lookup
            // for one of them never returns another.
            name = ESpellNames.summoncompanion1;
            AddSpellToDictionary(name.ToString(), new SummonCompanion1());

            name = ESpellNames.recallcompanion1;
            AddSpellToDictionary(name.ToString(), new RecallCompanion1());

            name = ESpellNames.dismisscompanion1;
            AddSpellToDictionary(name.ToString(), new DismissCompanion1());

            name = ESpellNames.unbindcompanionvessel1;
            AddSpellToDictionary(name.ToString(), new UnbindCompanionVessel1());

            // magicmissiles1 is the last registration. A new spell must be added with its own enum
            // member and pair of lines somewhere before the CreateSubSpellLists call below.
            name = ESpellNames.magicmissiles1;
            AddSpellToDictionary(name.ToString(), new MagicMissiles1());

            // This runs once, after every registration, so the derived lists are built from the
            // full table. A spell registered after this point, either below this line or by other
            // code after SpellList returns, is absent from the lists this call builds.
            CreateSubSpellLists();
        }
    }       
}
