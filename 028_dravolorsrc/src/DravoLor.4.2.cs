/*
 * Builds the mod's spell table by name. SpellList empties FullSpellDictionary, then for each spell
 * sets an ESpellNames member, turns it into its name string, and passes that key with a new
 * instance of the spell class to AddSpellToDictionary. Entries are added in a fixed sequence,
 * grouped by the section comments, and CreateSubSpellLists runs once after the last one. The using
 * directives bring most spell namespaces into scope, so most classes are named bare; classes from
 * namespaces not in that list are written with their path from system onward.
 */
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using dravolor.src.system.spells.@global;
using dravolor.src.system.spells.innate;
using dravolor.src.system.spells.researched.tier0;
using dravolor.src.system.spells.researched.tier1.general;
using dravolor.src.system.spells.researched.tier1.general.variantstemporaltouch;
using dravolor.src.system.spells.researched.tier2.alteration;
using dravolor.src.system.spells.researched.tier2.conjuration;
using dravolor.src.system.spells.researched.tier2.evocation;
using dravolor.src.system.spells.researched.tier2.evocation.variantsrustnova;
using dravolor.src.system.spells.researched.tier2.evocation.variantsrustorb;
using dravolor.src.system.spells.researched.tier2.general;
using dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch;
using dravolor.src.system.spells.researched.tier2.incantation;
using dravolor.src.system.spells.researched.tier2.incantation.variantsresistelements;
using dravolor.src.system.spells.researched.tier3.alteration;
using dravolor.src.system.spells.researched.tier3.conjuration;
using dravolor.src.system.spells.researched.tier3.evocation;
using dravolor.src.system.spells.researched.tier3.evocation.variantvoidpulse;
using dravolor.src.system.spells.researched.tier3.general;
using dravolor.src.system.spells.researched.tier3.incantation;
using dravolor.src.system.spells.researched.wipdisabled;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src;

public partial class DravoLor : ModSystem
{
    // void method for basically registering the spells cast by the items.
    public void SpellList()
    {
        // Clearing runs before any entry is added, so each call of SpellList starts from an empty
        // FullSpellDictionary. The collection ends up holding only what this call registers, not
        // entries left over from an earlier call.
        FullSpellDictionary.Clear();
        // One enum variable is reused for every entry. Each pair of lines assigns it and reads it
        // straight away, so the key passed to AddSpellToDictionary is always the member set on the
        // line just before. When adding or copying a spell, change both lines of the pair
        // together, or the new class will be stored under the key of whichever member was assigned
        // last.
        ESpellNames currentType;

        // Enum ToString returns the member's name, so ESpellNames.nospell becomes the key
        // "nospell". Every key in this method is made the same way, which means stored keys are
        // exactly the enum member names: renaming a member changes the string its spell is stored
        // under, while renaming a spell class does not.
        currentType = ESpellNames.nospell;
        // The first entry pairs the nospell key with a DummySpell instance, so that name exists in
        // the collection like any real spell and is added before all others.
        AddSpellToDictionary(currentType.ToString(), new DummySpell());

        //Global Spells
        currentType = ESpellNames.riftbloomtea1;
        // Global section: ESpellNames.riftbloomtea1 gives the key "riftbloomtea1", paired with a
        // freshly constructed RiftbloomTea1. Each key gets its own new object; no instance is
        // shared between two entries in this method.
        AddSpellToDictionary(currentType.ToString(), new RiftbloomTea1());

        currentType = ESpellNames.riftbloomtea2;
        // The second and third riftbloomtea ranks are separate classes under separate keys. The
        // trailing digit is part of the key string, so "riftbloomtea2" and "riftbloomtea3" are
        // distinct lookups rather than levels of one entry.
        AddSpellToDictionary(currentType.ToString(), new RiftbloomTea2());

        currentType = ESpellNames.riftbloomtea3;
        AddSpellToDictionary(currentType.ToString(), new RiftbloomTea3());

        currentType = ESpellNames.enchantedriftbloomtea1;
        // The enchanted teas form a parallel set of three. For example, "enchantedriftbloomtea1"
        // maps to EnchantedRiftbloomTea1, a different class and key from "riftbloomtea1", so each
        // variant can be looked up on its own.
        AddSpellToDictionary(currentType.ToString(), new EnchantedRiftbloomTea1());

        currentType = ESpellNames.enchantedriftbloomtea2;
        AddSpellToDictionary(currentType.ToString(), new EnchantedRiftbloomTea2());

        currentType = ESpellNames.enchantedriftbloomtea3;
        AddSpellToDictionary(currentType.ToString(), new EnchantedRiftbloomTea3());

        // Innate Spells

        currentType = ESpellNames.transmutation1;
        // Innate section: transmutation is registered at three ranks, keys "transmutation1" to
        // "transmutation3", each with its own class.
        AddSpellToDictionary(currentType.ToString(), new Transmutation1());

        currentType = ESpellNames.transmutation2;
        AddSpellToDictionary(currentType.ToString(), new Transmutation2());

        currentType = ESpellNames.transmutation3;
        AddSpellToDictionary(currentType.ToString(), new Transmutation3());

        currentType = ESpellNames.serenity1;
        // Serenity has two ranks and entropy one, so the number of ranks per family is set entry
        // by entry here, not by any shared rule in this method.
        AddSpellToDictionary(currentType.ToString(), new Serenity1());

        currentType = ESpellNames.serenity2;
        AddSpellToDictionary(currentType.ToString(), new Serenity2());

        currentType = ESpellNames.entropy1;
        AddSpellToDictionary(currentType.ToString(), new Entropy1());

        // Tier Zero Spells

        currentType = ESpellNames.magiciansbrick0;
        // Tier zero holds a single spell. Its key "magiciansbrick0" ends in 0 while the class
        // MagiciansBrick carries no digit, which shows that key and class name are tied only by
        // sitting on neighbouring lines, not by any naming match the code checks.
        AddSpellToDictionary(currentType.ToString(), new MagiciansBrick());

        // Tier One Spells

        currentType = ESpellNames.befriendanimal1;
        // Tier one section. Every class here resolves through the using directives, so only bare
        // names appear. The digit 1 marks the first rank of each family, for example
        // "befriendanimal1", which reappears later as "befriendanimal2" and "befriendanimal3".
        AddSpellToDictionary(currentType.ToString(), new BefriendAnimal1());

        currentType = ESpellNames.dig1;
        AddSpellToDictionary(currentType.ToString(), new Dig1());

        currentType = ESpellNames.fertilize1;
        AddSpellToDictionary(currentType.ToString(), new Fertilize1());

        currentType = ESpellNames.growth1;
        AddSpellToDictionary(currentType.ToString(), new Growth1());

        currentType = ESpellNames.hydration1;
        // "hydration1" is registered only at this rank. No hydration2 or hydration3 key is added
        // anywhere in this method.
        AddSpellToDictionary(currentType.ToString(), new Hydration1());

        currentType = ESpellNames.ignite1;
        AddSpellToDictionary(currentType.ToString(), new Ignite1());

        currentType = ESpellNames.reap1;
        AddSpellToDictionary(currentType.ToString(), new Reap1());

        currentType = ESpellNames.telekinesis1;
        AddSpellToDictionary(currentType.ToString(), new Telekinesis1());

        currentType = ESpellNames.temporaltouch1;
        // "temporaltouch1" is followed by eight elemental touch keys in the order fire, water,
        // wind, earth, lightning, frost, nature, arcane. The same eight-element order recurs for
        // the touch, nova, orb, void pulse, resist and summoned-weapon groups further down.
        AddSpellToDictionary(currentType.ToString(), new TemporalTouch1());

        currentType = ESpellNames.firetouch1;
        AddSpellToDictionary(currentType.ToString(), new FireTouch1());

        currentType = ESpellNames.watertouch1;
        AddSpellToDictionary(currentType.ToString(), new WaterTouch1());

        currentType = ESpellNames.windtouch1;
        AddSpellToDictionary(currentType.ToString(), new WindTouch1());

        currentType = ESpellNames.earthtouch1;
        AddSpellToDictionary(currentType.ToString(), new EarthTouch1());

        currentType = ESpellNames.lightningtouch1;
        AddSpellToDictionary(currentType.ToString(), new LightningTouch1());

        currentType = ESpellNames.frosttouch1;
        AddSpellToDictionary(currentType.ToString(), new FrostTouch1());

        currentType = ESpellNames.naturetouch1;
        AddSpellToDictionary(currentType.ToString(), new NatureTouch1());

        currentType = ESpellNames.arcanetouch1;
        AddSpellToDictionary(currentType.ToString(), new ArcaneTouch1());

        currentType = ESpellNames.truenorth1;
        // "truenorth1" closes tier one. Like hydration1, it has no higher rank registered below.
        AddSpellToDictionary(currentType.ToString(), new TrueNorth1());

        // Tier 2 Spells

        currentType = ESpellNames.befriendanimal2;
        // Tier 2 section. The key digit counts rank within a family, not the tier:
        // "befriendanimal2" is rank two, while "mendobject1" and "prise1" a few lines down are
        // rank one because their families first appear in this tier.
        AddSpellToDictionary(currentType.ToString(), new BefriendAnimal2());

        currentType = ESpellNames.dig2;
        AddSpellToDictionary(currentType.ToString(), new Dig2());

        currentType = ESpellNames.fertilize2;
        AddSpellToDictionary(currentType.ToString(), new Fertilize2());

        currentType = ESpellNames.growth2;
        AddSpellToDictionary(currentType.ToString(), new Growth2());

        currentType = ESpellNames.ignite2;
        AddSpellToDictionary(currentType.ToString(), new Ignite2());

        currentType = ESpellNames.mendobject1;
        AddSpellToDictionary(currentType.ToString(), new MendObject1());

        currentType = ESpellNames.prise1;
        AddSpellToDictionary(currentType.ToString(), new Prise1());

        currentType = ESpellNames.reap2;
        AddSpellToDictionary(currentType.ToString(), new Reap2());

        currentType = ESpellNames.telekinesis2;
        AddSpellToDictionary(currentType.ToString(), new Telekinesis2());

        currentType = ESpellNames.temporaltouch2;
        // "temporaltouch2" and its eight elemental variants at this rank use bare class names such
        // as FireTouch2, because their namespaces are reachable through the using list. The
        // rank-three versions further down are not, and have to be qualified.
        AddSpellToDictionary(currentType.ToString(), new TemporalTouch2());

        currentType = ESpellNames.firetouch2;
        AddSpellToDictionary(currentType.ToString(), new FireTouch2());

        currentType = ESpellNames.watertouch2;
        AddSpellToDictionary(currentType.ToString(), new WaterTouch2());

        currentType = ESpellNames.windtouch2;
        AddSpellToDictionary(currentType.ToString(), new WindTouch2());

        currentType = ESpellNames.earthtouch2;
        AddSpellToDictionary(currentType.ToString(), new EarthTouch2());

        currentType = ESpellNames.lightningtouch2;
        AddSpellToDictionary(currentType.ToString(), new LightningTouch2());

        currentType = ESpellNames.frosttouch2;
        AddSpellToDictionary(currentType.ToString(), new FrostTouch2());

        currentType = ESpellNames.naturetouch2;
        AddSpellToDictionary(currentType.ToString(), new NatureTouch2());

        currentType = ESpellNames.arcanetouch2;
        AddSpellToDictionary(currentType.ToString(), new ArcaneTouch2());

        // Tier 3 Spells

        currentType = ESpellNames.befriendanimal3;
        // Tier 3 section. Older families reach rank three here ("befriendanimal3", "dig3"), while
        // "bindaffinity1", "blink1" and "preservation1" start new families at rank one.
        AddSpellToDictionary(currentType.ToString(), new BefriendAnimal3());

        currentType = ESpellNames.bindaffinity1;
        AddSpellToDictionary(currentType.ToString(), new BindAffinity1());

        currentType = ESpellNames.blink1;
        AddSpellToDictionary(currentType.ToString(), new Blink1());

        currentType = ESpellNames.dig3;
        AddSpellToDictionary(currentType.ToString(), new Dig3());

        currentType = ESpellNames.fertilize3;
        AddSpellToDictionary(currentType.ToString(), new Fertilize3());

        currentType = ESpellNames.growth3;
        AddSpellToDictionary(currentType.ToString(), new Growth3());

        currentType = ESpellNames.ignite3;
        AddSpellToDictionary(currentType.ToString(), new Ignite3());

        currentType = ESpellNames.preservation1;
        AddSpellToDictionary(currentType.ToString(), new Preservation1());

        currentType = ESpellNames.reap3;
        AddSpellToDictionary(currentType.ToString(), new Reap3());

        currentType = ESpellNames.telekinesis3;
        AddSpellToDictionary(currentType.ToString(), new Telekinesis3());

        currentType = ESpellNames.temporaltouch3;
        AddSpellToDictionary(currentType.ToString(), new TemporalTouch3());

        currentType = ESpellNames.firetouch3;
        // Inside namespace dravolor.src, a path starting with system resolves to
        // dravolor.src.system. This line therefore constructs
        // dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch.FireTouch3.
        // That namespace is not among the using directives at the top, which is why the path is
        // written out.
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.general.variantstemporaltouch.FireTouch3());

        currentType = ESpellNames.watertouch3;
        // The same written-out namespace is repeated for each of the eight rank-three touch
        // variants, water through arcane. Another class added to that namespace would need the
        // same qualification, or a using directive for it.
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.general.variantstemporaltouch.WaterTouch3());

        currentType = ESpellNames.windtouch3;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.general.variantstemporaltouch.WindTouch3());

        currentType = ESpellNames.earthtouch3;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.general.variantstemporaltouch.EarthTouch3());

        currentType = ESpellNames.lightningtouch3;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.general.variantstemporaltouch.LightningTouch3());

        currentType = ESpellNames.frosttouch3;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.general.variantstemporaltouch.FrostTouch3());

        currentType = ESpellNames.naturetouch3;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.general.variantstemporaltouch.NatureTouch3());

        currentType = ESpellNames.arcanetouch3;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.general.variantstemporaltouch.ArcaneTouch3());

        // Evocation Spells

        // Tier Two

        currentType = ESpellNames.corpseexplosion1;
        // Evocation, tier two. These names resolve through the imported tier2.evocation
        // namespaces, so the classes are named bare. Keys follow the usual pattern; for example,
        // ESpellNames.corpseexplosion1 gives "corpseexplosion1".
        AddSpellToDictionary(currentType.ToString(), new CorpseExplosion1());

        currentType = ESpellNames.daze1;
        AddSpellToDictionary(currentType.ToString(), new Daze1());

        currentType = ESpellNames.fear1;
        AddSpellToDictionary(currentType.ToString(), new Fear1());

        currentType = ESpellNames.root1;
        AddSpellToDictionary(currentType.ToString(), new Root1());

        currentType = ESpellNames.rustnova1;
        // "rustnova1" comes first. The eight keys after it, "incinerate1" through
        // "arcaneexplosion1", follow the fire-to-arcane element order, and their classes resolve
        // through the imported tier2.evocation.variantsrustnova namespace.
        AddSpellToDictionary(currentType.ToString(), new RustNova1());

        currentType = ESpellNames.incinerate1;
        AddSpellToDictionary(currentType.ToString(), new Incinerate1());

        currentType = ESpellNames.tidalwave1;
        AddSpellToDictionary(currentType.ToString(), new Tidalwave1());

        currentType = ESpellNames.whirlwind1;
        AddSpellToDictionary(currentType.ToString(), new Whirlwind1());

        currentType = ESpellNames.rockslide1;
        AddSpellToDictionary(currentType.ToString(), new Rockslide1());

        currentType = ESpellNames.electrocute1;
        AddSpellToDictionary(currentType.ToString(), new Electrocute1());

        currentType = ESpellNames.icestrike1;
        AddSpellToDictionary(currentType.ToString(), new IceStrike1());

        currentType = ESpellNames.verdantsurge1;
        AddSpellToDictionary(currentType.ToString(), new VerdantSurge1());

        currentType = ESpellNames.arcaneexplosion1;
        AddSpellToDictionary(currentType.ToString(), new ArcaneExplosion1());

        currentType = ESpellNames.rustorb1;
        // "rustorb1" leads a second element group of eight, from "fireball1" to "shadowbolt1", in
        // the same fire-to-arcane order, with "shadowbolt1" filling the arcane slot.
        AddSpellToDictionary(currentType.ToString(), new RustOrb1());

        currentType = ESpellNames.fireball1;
        AddSpellToDictionary(currentType.ToString(), new Fireball1());

        currentType = ESpellNames.aquaburst1;
        AddSpellToDictionary(currentType.ToString(), new Aquaburst1());

        currentType = ESpellNames.aeroblast1;
        AddSpellToDictionary(currentType.ToString(), new Aeroblast1());

        currentType = ESpellNames.stonefist1;
        AddSpellToDictionary(currentType.ToString(), new Stonefist1());

        currentType = ESpellNames.thunderbolt1;
        AddSpellToDictionary(currentType.ToString(), new Thunderbolt1());

        currentType = ESpellNames.coldsnap1;
        AddSpellToDictionary(currentType.ToString(), new Coldsnap1());

        currentType = ESpellNames.wealdburst1;
        AddSpellToDictionary(currentType.ToString(), new Wealdburst1());

        currentType = ESpellNames.shadowbolt1;
        AddSpellToDictionary(currentType.ToString(), new Shadowbolt1());

        currentType = ESpellNames.shockwave1;
        // "shockwave1" and "spikeshield1" close the tier-two evocation group. "spikeshield"
        // returns at rank two in the next section, and "shockwave" does not.
        AddSpellToDictionary(currentType.ToString(), new Shockwave1());

        currentType = ESpellNames.spikeshield1;
        AddSpellToDictionary(currentType.ToString(), new SpikeShield1());

        // Tier Three

        currentType = ESpellNames.cataclysm1;
        // Evocation, tier three. Families from tier two reach rank two here ("corpseexplosion2",
        // "rustnova2"), and new families such as "cataclysm1" and "delirium1" start at rank one.
        AddSpellToDictionary(currentType.ToString(), new Cataclysm1());

        currentType = ESpellNames.corpseexplosion2;
        AddSpellToDictionary(currentType.ToString(), new CorpseExplosion2());

        currentType = ESpellNames.delirium1;
        AddSpellToDictionary(currentType.ToString(), new Delirium1());

        currentType = ESpellNames.immobilize1;
        AddSpellToDictionary(currentType.ToString(), new Immobilize1());

        currentType = ESpellNames.rustnova2;
        AddSpellToDictionary(currentType.ToString(), new RustNova2());

        currentType = ESpellNames.incinerate2;
        // Incinerate2 lives in tier3.evocation.variantsrustnova. The using list imports
        // tier2.evocation.variantsrustnova and tier3.evocation.variantvoidpulse, but not this
        // namespace, so the path is spelled out from system. The key is still plain "incinerate2".
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustnova.Incinerate2());

        currentType = ESpellNames.tidalwave2;
        // The remaining rank-two nova variants, water through arcane, repeat the same written-out
        // tier3.evocation.variantsrustnova path, one line each, in the usual element order.
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustnova.Tidalwave2());

        currentType = ESpellNames.whirlwind2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustnova.Whirlwind2());

        currentType = ESpellNames.rockslide2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustnova.Rockslide2());

        currentType = ESpellNames.electrocute2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustnova.Electrocute2());

        currentType = ESpellNames.icestrike2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustnova.IceStrike2());

        currentType = ESpellNames.verdantsurge2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustnova.VerdantSurge2());

        currentType = ESpellNames.arcaneexplosion2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustnova.ArcaneExplosion2());

        currentType = ESpellNames.rustorb2;
        // RustOrb2 itself is named bare. The eight orb variants that follow come from
        // tier3.evocation.variantsrustorb, which is not imported, so each is qualified from system
        // onward.
        AddSpellToDictionary(currentType.ToString(), new RustOrb2());

        currentType = ESpellNames.fireball2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustorb.Fireball2());

        currentType = ESpellNames.aquaburst2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustorb.Aquaburst2());

        currentType = ESpellNames.aeroblast2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustorb.Aeroblast2());

        currentType = ESpellNames.stonefist2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustorb.Stonefist2());

        currentType = ESpellNames.thunderbolt2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustorb.Thunderbolt2());

        currentType = ESpellNames.coldsnap2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustorb.Coldsnap2());

        currentType = ESpellNames.wealdburst2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustorb.Wealdburst2());

        currentType = ESpellNames.shadowbolt2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.evocation.variantsrustorb.Shadowbolt2());

        currentType = ESpellNames.spikeshield2;
        // "spikeshield2" and "terror1" sit between the orb variants and the void pulse group and
        // use bare class names.
        AddSpellToDictionary(currentType.ToString(), new SpikeShield2());

        currentType = ESpellNames.terror1;
        AddSpellToDictionary(currentType.ToString(), new Terror1());

        currentType = ESpellNames.voidpulse1;
        // "voidpulse1" leads an eight-element group, from "inferno1" (fire) to "arcanesurge1"
        // (arcane). Their classes resolve bare through the imported
        // tier3.evocation.variantvoidpulse namespace, so no qualification is needed here.
        AddSpellToDictionary(currentType.ToString(), new VoidPulse1());

        currentType = ESpellNames.inferno1;
        AddSpellToDictionary(currentType.ToString(), new Inferno1());

        currentType = ESpellNames.torrent1;
        AddSpellToDictionary(currentType.ToString(), new Torrent1());

        currentType = ESpellNames.cyclone1;
        AddSpellToDictionary(currentType.ToString(), new Cyclone1());

        currentType = ESpellNames.earthquake1;
        AddSpellToDictionary(currentType.ToString(), new Earthquake1());

        currentType = ESpellNames.staticshock1;
        AddSpellToDictionary(currentType.ToString(), new StaticShock1());

        currentType = ESpellNames.frostbite1;
        AddSpellToDictionary(currentType.ToString(), new Frostbite1());

        currentType = ESpellNames.sylvanwrath1;
        AddSpellToDictionary(currentType.ToString(), new SylvanWrath1());

        currentType = ESpellNames.arcanesurge1;
        AddSpellToDictionary(currentType.ToString(), new ArcaneSurge1());

        // Tier 2 Alteration

        currentType = ESpellNames.agility1;
        // Tier 2 alteration: fifteen entries, all rank one and listed alphabetically by key from
        // "agility1" to "tinkerer1". The listing order here is also the order of the
        // AddSpellToDictionary calls.
        AddSpellToDictionary(currentType.ToString(), new Agility1());

        currentType = ESpellNames.butcher1;
        AddSpellToDictionary(currentType.ToString(), new Butcher1());

        currentType = ESpellNames.equilibrium1;
        AddSpellToDictionary(currentType.ToString(), new Equilibrium1());

        currentType = ESpellNames.excavation1;
        AddSpellToDictionary(currentType.ToString(), new Excavation1());

        currentType = ESpellNames.flashheal1;
        AddSpellToDictionary(currentType.ToString(), new FlashHeal1());

        currentType = ESpellNames.intellect1;
        AddSpellToDictionary(currentType.ToString(), new Intellect1());

        currentType = ESpellNames.judgement1;
        AddSpellToDictionary(currentType.ToString(), new Judgement1());

        currentType = ESpellNames.nourishingaura1;
        AddSpellToDictionary(currentType.ToString(), new NourishingAura1());

        currentType = ESpellNames.plunder1;
        AddSpellToDictionary(currentType.ToString(), new Plunder1());

        currentType = ESpellNames.rapidshot1;
        AddSpellToDictionary(currentType.ToString(), new Rapidshot1());

        currentType = ESpellNames.regeneration1;
        AddSpellToDictionary(currentType.ToString(), new Regeneration1());

        currentType = ESpellNames.silentsteps1;
        AddSpellToDictionary(currentType.ToString(), new SilentSteps1());

        currentType = ESpellNames.strengthen1;
        AddSpellToDictionary(currentType.ToString(), new Strengthen1());

        currentType = ESpellNames.swiftness1;
        AddSpellToDictionary(currentType.ToString(), new Swiftness1());

        currentType = ESpellNames.tinkerer1;
        AddSpellToDictionary(currentType.ToString(), new Tinkerer1());

        // Tier 3 Alteration

        currentType = ESpellNames.agility2;
        // Tier 3 alteration, again alphabetical. Most entries are rank two of the families above,
        // while "healingsurge1", "prosperity1", "revive1", "soaringleap1" and "temperance1" are
        // new families starting at rank one.
        AddSpellToDictionary(currentType.ToString(), new Agility2());

        currentType = ESpellNames.butcher2;
        AddSpellToDictionary(currentType.ToString(), new Butcher2());

        currentType = ESpellNames.equilibrium2;
        AddSpellToDictionary(currentType.ToString(), new Equilibrium2());

        currentType = ESpellNames.excavation2;
        AddSpellToDictionary(currentType.ToString(), new Excavation2());

        currentType = ESpellNames.flashheal2;
        AddSpellToDictionary(currentType.ToString(), new FlashHeal2());

        currentType = ESpellNames.healingsurge1;
        AddSpellToDictionary(currentType.ToString(), new HealingSurge1());

        currentType = ESpellNames.intellect2;
        AddSpellToDictionary(currentType.ToString(), new Intellect2());

        currentType = ESpellNames.judgement2;
        AddSpellToDictionary(currentType.ToString(), new Judgement2());

        currentType = ESpellNames.nourishingaura2;
        AddSpellToDictionary(currentType.ToString(), new NourishingAura2());

        currentType = ESpellNames.plunder2;
        AddSpellToDictionary(currentType.ToString(), new Plunder2());

        currentType = ESpellNames.prosperity1;
        AddSpellToDictionary(currentType.ToString(), new Prosperity1());

        currentType = ESpellNames.rapidshot2;
        AddSpellToDictionary(currentType.ToString(), new Rapidshot2());

        currentType = ESpellNames.regeneration2;
        AddSpellToDictionary(currentType.ToString(), new Regeneration2());

        currentType = ESpellNames.revive1;
        AddSpellToDictionary(currentType.ToString(), new Revive1());

        currentType = ESpellNames.silentsteps2;
        AddSpellToDictionary(currentType.ToString(), new SilentSteps2());

        currentType = ESpellNames.soaringleap1;
        AddSpellToDictionary(currentType.ToString(), new SoaringLeap1());

        currentType = ESpellNames.strengthen2;
        AddSpellToDictionary(currentType.ToString(), new Strengthen2());

        currentType = ESpellNames.swiftness2;
        AddSpellToDictionary(currentType.ToString(), new Swiftness2());

        currentType = ESpellNames.temperance1;
        AddSpellToDictionary(currentType.ToString(), new Temperance1());

        currentType = ESpellNames.tinkerer2;
        AddSpellToDictionary(currentType.ToString(), new Tinkerer2());

        // Tier 2 Incantation

        currentType = ESpellNames.dispel1;
        // Tier 2 incantation. Names resolve through the imported tier2.incantation namespaces,
        // including its variantsresistelements sub-namespace, so every class is bare.
        AddSpellToDictionary(currentType.ToString(), new Dispel1());

        currentType = ESpellNames.endlessbreath1;
        AddSpellToDictionary(currentType.ToString(), new EndlessBreath1());

        currentType = ESpellNames.featherfall1;
        AddSpellToDictionary(currentType.ToString(), new FeatherFall1());

        currentType = ESpellNames.giftofthemage1;
        AddSpellToDictionary(currentType.ToString(), new GiftOfTheMage1());

        currentType = ESpellNames.markofthezephyr1;
        AddSpellToDictionary(currentType.ToString(), new MarkOfTheZephyr1());

        currentType = ESpellNames.resistelements1;
        // "resistelements1" is followed by eight single-element resist keys, "resistfire1" to
        // "resistarcane1", in the fire-to-arcane order. Each key is its own entry with its own
        // class.
        AddSpellToDictionary(currentType.ToString(), new ResistElements1());

        currentType = ESpellNames.resistfire1;
        AddSpellToDictionary(currentType.ToString(), new ResistFire1());

        currentType = ESpellNames.resistwater1;
        AddSpellToDictionary(currentType.ToString(), new ResistWater1());

        currentType = ESpellNames.resistwind1;
        AddSpellToDictionary(currentType.ToString(), new ResistWind1());

        currentType = ESpellNames.resistearth1;
        AddSpellToDictionary(currentType.ToString(), new ResistEarth1());

        currentType = ESpellNames.resistlightning1;
        AddSpellToDictionary(currentType.ToString(), new ResistLightning1());

        currentType = ESpellNames.resistfrost1;
        AddSpellToDictionary(currentType.ToString(), new ResistFrost1());

        currentType = ESpellNames.resistnature1;
        AddSpellToDictionary(currentType.ToString(), new ResistNature1());

        currentType = ESpellNames.resistarcane1;
        AddSpellToDictionary(currentType.ToString(), new ResistArcane1());

        currentType = ESpellNames.shadowstep1;
        AddSpellToDictionary(currentType.ToString(), new ShadowStep1());

        currentType = ESpellNames.siphon1;
        AddSpellToDictionary(currentType.ToString(), new Siphon1());

        currentType = ESpellNames.surfaceascent1;
        AddSpellToDictionary(currentType.ToString(), new SurfaceAscent1());

        currentType = ESpellNames.temporalfunnel1;
        // "temporalfunnel1" is the last tier-two incantation entry, and it returns as
        // "temporalfunnel2" in the next section.
        AddSpellToDictionary(currentType.ToString(), new TemporalFunnel1());

        // Tier 3 Incantation

        currentType = ESpellNames.dispel2;
        // Tier 3 incantation. "fly1" begins a new family at rank one between "dispel2" and
        // "giftofthemage2".
        AddSpellToDictionary(currentType.ToString(), new Dispel2());

        currentType = ESpellNames.fly1;
        AddSpellToDictionary(currentType.ToString(), new Fly1());

        currentType = ESpellNames.giftofthemage2;
        AddSpellToDictionary(currentType.ToString(), new GiftOfTheMage2());

        currentType = ESpellNames.resistelements2;
        AddSpellToDictionary(currentType.ToString(), new ResistElements2());

        currentType = ESpellNames.resistfire2;
        // The rank-two resist variants come from tier3.incantation.variantsresistelements, which
        // is not in the using list, so each of the eight classes is written with its full path
        // from system. The keys stay plain, for example "resistfire2".
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.incantation.variantsresistelements.ResistFire2());

        currentType = ESpellNames.resistwater2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.incantation.variantsresistelements.ResistWater2());

        currentType = ESpellNames.resistwind2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.incantation.variantsresistelements.ResistWind2());

        currentType = ESpellNames.resistearth2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.incantation.variantsresistelements.ResistEarth2());

        currentType = ESpellNames.resistlightning2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.incantation.variantsresistelements.ResistLightning2());

        currentType = ESpellNames.resistfrost2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.incantation.variantsresistelements.ResistFrost2());

        currentType = ESpellNames.resistnature2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.incantation.variantsresistelements.ResistNature2());

        currentType = ESpellNames.resistarcane2;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.incantation.variantsresistelements.ResistArcane2());

        currentType = ESpellNames.riftwalker1;
        // After the resist group, entries return to bare names and alphabetical order, from
        // "riftwalker1" to "wraithwalk1".
        AddSpellToDictionary(currentType.ToString(), new Riftwalker1());

        currentType = ESpellNames.sacrifice1;
        AddSpellToDictionary(currentType.ToString(), new Sacrifice1());

        currentType = ESpellNames.siphon2;
        AddSpellToDictionary(currentType.ToString(), new Siphon2());

        currentType = ESpellNames.surfaceascent2;
        AddSpellToDictionary(currentType.ToString(), new SurfaceAscent2());

        currentType = ESpellNames.temporalfunnel2;
        AddSpellToDictionary(currentType.ToString(), new TemporalFunnel2());

        currentType = ESpellNames.tiderunner1;
        AddSpellToDictionary(currentType.ToString(), new Tiderunner1());

        currentType = ESpellNames.whisperingvoid1;
        AddSpellToDictionary(currentType.ToString(), new WhisperingVoid1());

        currentType = ESpellNames.wraithwalk1;
        AddSpellToDictionary(currentType.ToString(), new WraithWalk1());

        // Tier 2 Conjuration

        currentType = ESpellNames.barrier1;
        // Tier 2 conjuration. Most summonobject keys name one object each (axe, bag, food, hoe,
        // knife, pickaxe, saw, shovel, weapon), and every one is a separate entry with its own
        // class.
        AddSpellToDictionary(currentType.ToString(), new Barrier1());

        currentType = ESpellNames.corpseswap1;
        AddSpellToDictionary(currentType.ToString(), new CorpseSwap1());

        currentType = ESpellNames.runeofexplosion1;
        AddSpellToDictionary(currentType.ToString(), new RuneOfExplosion1());

        currentType = ESpellNames.summoncorpse1;
        AddSpellToDictionary(currentType.ToString(), new SummonCorpse1());

        currentType = ESpellNames.summonerssoul1;
        AddSpellToDictionary(currentType.ToString(), new SummonersSoul1());

        currentType = ESpellNames.summonlight1;
        AddSpellToDictionary(currentType.ToString(), new SummonLight1());

        currentType = ESpellNames.summonobjectaxe1;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectAxe1());

        currentType = ESpellNames.summonobjectbag1;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectBag1());

        currentType = ESpellNames.summonobjectfood1;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectFood1());

        currentType = ESpellNames.summonobjecthoe1;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectHoe1());

        currentType = ESpellNames.summonobjectknife1;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectKnife1());

        currentType = ESpellNames.summonobjectpickaxe1;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectPickaxe1());

        currentType = ESpellNames.summonobjectsaw1;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectSaw1());

        currentType = ESpellNames.summonobjectshovel1;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectShovel1());

        currentType = ESpellNames.summonobjectweapon1;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectWeapon1());

        currentType = ESpellNames.summonobjectweaponfire1;
        // The elemental weapon variants come from tier2.conjuration.variantssummonobjectweapon,
        // which is not imported, so each of the eight is qualified from system.
        // ESpellNames.summonobjectweaponfire1 gives the key "summonobjectweaponfire1".
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier2.conjuration.variantssummonobjectweapon.SummonObjectWeaponFire1());

        currentType = ESpellNames.summonobjectweaponwater1;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier2.conjuration.variantssummonobjectweapon.SummonObjectWeaponWater1());

        currentType = ESpellNames.summonobjectweaponwind1;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier2.conjuration.variantssummonobjectweapon.SummonObjectWeaponWind1());

        currentType = ESpellNames.summonobjectweaponearth1;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier2.conjuration.variantssummonobjectweapon.SummonObjectWeaponEarth1());

        currentType = ESpellNames.summonobjectweaponlightning1;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier2.conjuration.variantssummonobjectweapon.SummonObjectWeaponLightning1());

        currentType = ESpellNames.summonobjectweaponfrost1;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier2.conjuration.variantssummonobjectweapon.SummonObjectWeaponFrost1());

        currentType = ESpellNames.summonobjectweaponnature1;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier2.conjuration.variantssummonobjectweapon.SummonObjectWeaponNature1());

        currentType = ESpellNames.summonobjectweaponarcane1;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier2.conjuration.variantssummonobjectweapon.SummonObjectWeaponArcane1());

        currentType = ESpellNames.animateobject1;
        // "animateobject1" closes tier-two conjuration and reappears as "animateobject2" at the
        // end of the next section.
        AddSpellToDictionary(currentType.ToString(), new AnimateObject1());

        // Tier 3 Conjuration

        currentType = ESpellNames.barrier2;
        // Tier 3 conjuration. Summon families from tier two reach rank two here, and "duplicate1",
        // "summonportal1" and "summonvoidvault1" start at rank one.
        AddSpellToDictionary(currentType.ToString(), new Barrier2());

        currentType = ESpellNames.duplicate1;
        AddSpellToDictionary(currentType.ToString(), new Duplicate1());

        currentType = ESpellNames.runeofexplosion2;
        AddSpellToDictionary(currentType.ToString(), new RuneOfExplosion2());

        currentType = ESpellNames.summonerssoul2;
        AddSpellToDictionary(currentType.ToString(), new SummonersSoul2());

        currentType = ESpellNames.summonlight2;
        AddSpellToDictionary(currentType.ToString(), new SummonLight2());

        currentType = ESpellNames.summonobjectaxe2;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectAxe2());

        currentType = ESpellNames.summonobjectfood2;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectFood2());

        currentType = ESpellNames.summonobjecthoe2;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectHoe2());

        currentType = ESpellNames.summonobjectknife2;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectKnife2());

        currentType = ESpellNames.summonobjectpickaxe2;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectPickaxe2());

        currentType = ESpellNames.summonobjectsaw2;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectSaw2());

        currentType = ESpellNames.summonobjectshovel2;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectShovel2());

        currentType = ESpellNames.summonobjectweapon2;
        AddSpellToDictionary(currentType.ToString(), new SummonObjectWeapon2());

        currentType = ESpellNames.summonobjectultimateweaponfire1;
        // The ultimate weapon variants are keyed as new families at rank one, for example
        // "summonobjectultimateweaponfire1". Their classes come from
        // tier3.conjuration.variantssummonobjectweapon, which is not imported, so each of the
        // eight is qualified from system.
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.conjuration.variantssummonobjectweapon.SummonObjectUltimateWeaponFire1());

        currentType = ESpellNames.summonobjectultimateweaponwater1;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.conjuration.variantssummonobjectweapon.SummonObjectUltimateWeaponWater1());

        currentType = ESpellNames.summonobjectultimateweaponwind1;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.conjuration.variantssummonobjectweapon.SummonObjectUltimateWeaponWind1());

        currentType = ESpellNames.summonobjectultimateweaponearth1;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.conjuration.variantssummonobjectweapon.SummonObjectUltimateWeaponEarth1());

        currentType = ESpellNames.summonobjectultimateweaponlightning1;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.conjuration.variantssummonobjectweapon.SummonObjectUltimateWeaponLightning1());

        currentType = ESpellNames.summonobjectultimateweaponfrost1;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.conjuration.variantssummonobjectweapon.SummonObjectUltimateWeaponFrost1());

        currentType = ESpellNames.summonobjectultimateweaponnature1;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.conjuration.variantssummonobjectweapon.SummonObjectUltimateWeaponNature1());

        currentType = ESpellNames.summonobjectultimateweaponarcane1;
        AddSpellToDictionary(currentType.ToString(), new system.spells.researched.tier3.conjuration.variantssummonobjectweapon.SummonObjectUltimateWeaponArcane1());

        currentType = ESpellNames.summonportal1;
        // "summonportal1" and "summonvoidvault1" use bare class names through the imported
        // tier3.conjuration namespace.
        AddSpellToDictionary(currentType.ToString(), new SummonPortal1());

        currentType = ESpellNames.summonvoidvault1;
        AddSpellToDictionary(currentType.ToString(), new SummonVoidVault1());

        currentType = ESpellNames.animateobject2;
        AddSpellToDictionary(currentType.ToString(), new AnimateObject2());

        // WIP / Disabled

        currentType = ESpellNames.magicmissiles1;
        // The class comes from the imported wipdisabled namespace and passes through the same
        // AddSpellToDictionary call as every other entry. So "magicmissiles1" is added like any
        // other key; nothing in this method skips or marks it.
        AddSpellToDictionary(currentType.ToString(), new MagicMissiles1());

        // This call runs once, after the final registration. Whatever it builds is produced only
        // when every entry above is already in the collection, so any spell added below this line
        // would be registered after it has run.
        CreateSubSpellLists();
    }
}
