/*
 * Builds a per-spell table of on/off settings by copying flags from the configSpell settings
 * object into DravoLor's DisabledSpellStatusDictionary, keyed by spell name.
 * InitializeDisabledSpellStatusToDictionary empties the table and then makes one
 * AddDisabledSpellStatusToDictionary call per spell. Each call pairs the name of an ESpellNames
 * member with the matching *_ENABLED flag from configSpell. The table reflects configSpell as it
 * stands when the method runs, so the configuration has to be loaded first. Running the method
 * again rebuilds the table from scratch.
 */
using HarmonyLib;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;


namespace dravolor.src;

public partial class DravoLor : ModSystem
{
    /// <summary>
    /// Rebuilds DisabledSpellStatusDictionary from configSpell. Each call passes two things: a key,
    /// which is ESpellNames.X.ToString(), and a flag. For a defined enum member, ToString() gives
    /// the member's own name, so the key for ESpellNames.dig1 is the string "dig1". Any lookup by
    /// spell name string must therefore use the exact spelling of the enum member. Renaming an enum
    /// member silently changes its key. Each call pairs an enum member with its flag by hand.
    /// Adding a spell means adding both the enum member and a line here, or that spell gets no
    /// entry.
    /// </summary>
    public void InitializeDisabledSpellStatusToDictionary()
    {
        // Clearing first means entries from an earlier run, or for spells no longer listed below,
        // do not survive a rebuild. If configSpell cannot be read partway through, the Clear has
        // already run. The table is then left holding only the spells added before that point.
        DisabledSpellStatusDictionary.Clear();


        // This is the only key here with a 0 suffix. Its flag, MAGICIANSBRICK_ENABLED, has no
        // number at all. So the numeric suffix on a key does not always appear in the flag name.
        AddDisabledSpellStatusToDictionary(ESpellNames.magiciansbrick0.ToString(),
            configSpell.MAGICIANSBRICK_ENABLED);

        // This block covers suffix-1 entries for befriendanimal, dig, fertilize, growth,
        // hydration, ignite, reap, telekinesis and temporaltouch. Each key is built from the enum
        // member name and paired with the flag whose name is the upper-cased spell name plus
        // _ENABLED. For example, befriendanimal1 is paired with BEFRIENDANIMAL1_ENABLED.
        AddDisabledSpellStatusToDictionary(ESpellNames.befriendanimal1.ToString(),
            configSpell.BEFRIENDANIMAL1_ENABLED);
        // The parentheses around the flag do not change the value passed. They appear on each of
        // the dig flags.
        AddDisabledSpellStatusToDictionary(ESpellNames.dig1.ToString(), (configSpell.DIG1_ENABLED));
        AddDisabledSpellStatusToDictionary(
            ESpellNames.fertilize1.ToString(), configSpell.FERTILIZE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.growth1.ToString(),
            configSpell.GROWTH1_ENABLED);
        // hydration appears only with suffix 1 in this method. No hydration2 or hydration3 line
        // follows.
        AddDisabledSpellStatusToDictionary(ESpellNames.hydration1.ToString(),
            configSpell.HYDRATION1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.ignite1.ToString(),
            configSpell.IGNITE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.reap1.ToString(),
            configSpell.REAP1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.telekinesis1.ToString(),
            configSpell.TELEKINESIS1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.temporaltouch1.ToString(),
            configSpell.TEMPORALTOUCH1_ENABLED);


        // This run of elemental touch entries repeats the same set of elements for suffixes 1, 2
        // and 3 (here, and again at the suffix-2 and suffix-3 runs below): fire, water, wind,
        // earth, lightning, frost, nature and arcane. Keeping the element order identical across
        // the runs makes a missing element easy to spot when comparing them.
        AddDisabledSpellStatusToDictionary(ESpellNames.firetouch1.ToString(),
            configSpell.FIRETOUCH1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.watertouch1.ToString(),
            configSpell.WATERTOUCH1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.windtouch1.ToString(),
            configSpell.WINDTOUCH1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.earthtouch1.ToString(),
            configSpell.EARTHTOUCH1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.lightningtouch1.ToString(),
            configSpell.LIGHTNINGTOUCH1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.frosttouch1.ToString(),
            configSpell.FROSTTOUCH1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.naturetouch1.ToString(),
            configSpell.NATURETOUCH1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.arcanetouch1.ToString(),
            configSpell.ARCANETOUCH1_ENABLED);
        // truenorth1 sits at the end of the suffix-1 touch run but has no suffix-2 or suffix-3
        // line in this method.
        AddDisabledSpellStatusToDictionary(ESpellNames.truenorth1.ToString(),
            configSpell.TRUENORTH1_ENABLED);


        // Suffix-2 entries for the spells listed at the start of the suffix-1 block. hydration is
        // absent here, while mendobject1 and prise1 are added below.
        AddDisabledSpellStatusToDictionary(ESpellNames.befriendanimal2.ToString(),
            configSpell.BEFRIENDANIMAL2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.dig2.ToString(),
            (configSpell.DIG2_ENABLED));
        AddDisabledSpellStatusToDictionary(ESpellNames.fertilize2.ToString(),
            configSpell.FERTILIZE2_ENABLED);
        // Each of these one-line calls has the same shape as the wrapped ones. The line break
        // placement does not affect the key or the flag passed.
        AddDisabledSpellStatusToDictionary(ESpellNames.growth2.ToString(), configSpell.GROWTH2_ENABLED);

        AddDisabledSpellStatusToDictionary(ESpellNames.ignite2.ToString(), configSpell.IGNITE2_ENABLED);
        // mendobject1 and prise1 carry suffix 1 but are placed inside the suffix-2 block. Position
        // in this method does not follow the number in the name. The key still comes only from the
        // enum member name.
        AddDisabledSpellStatusToDictionary(ESpellNames.mendobject1.ToString(),
            configSpell.MENDOBJECT1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.prise1.ToString(), configSpell.PRISE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.reap2.ToString(), configSpell.REAP2_ENABLED);
        // telekinesis2 and temporaltouch2 are paired with TELEKINESIS2_ENABLED and
        // TEMPORALTOUCH2_ENABLED. The suffix in the key and in the flag match here, as they do for
        // the other lines in this block.
        AddDisabledSpellStatusToDictionary(ESpellNames.telekinesis2.ToString(), configSpell.TELEKINESIS2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.temporaltouch2.ToString(), configSpell.TEMPORALTOUCH2_ENABLED);


        // Suffix-2 elemental touch run. It lists the same eight elements, in the same order, as
        // the suffix-1 run, and has no truenorth entry.
        AddDisabledSpellStatusToDictionary(ESpellNames.firetouch2.ToString(),
            configSpell.FIRETOUCH2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.watertouch2.ToString(),
            configSpell.WATERTOUCH2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.windtouch2.ToString(),
            configSpell.WINDTOUCH2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.earthtouch2.ToString(),
            configSpell.EARTHTOUCH2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.lightningtouch2.ToString(),
            configSpell.LIGHTNINGTOUCH2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.frosttouch2.ToString(),
            configSpell.FROSTTOUCH2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.naturetouch2.ToString(),
            configSpell.NATURETOUCH2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.arcanetouch2.ToString(),
            configSpell.ARCANETOUCH2_ENABLED);


        // Suffix-3 entries for befriendanimal, dig, fertilize, growth, ignite, reap, telekinesis
        // and temporaltouch. Mixed in are suffix-1 spells that appear only here: bindaffinity1,
        // blink1 and preservation1.
        AddDisabledSpellStatusToDictionary(ESpellNames.befriendanimal3.ToString(),
            configSpell.BEFRIENDANIMAL3_ENABLED);
        // bindaffinity1 and blink1 each appear once in the whole method. Disabling them only needs
        // their own flags, BINDAFFINITY1_ENABLED and BLINK1_ENABLED.
        AddDisabledSpellStatusToDictionary(ESpellNames.bindaffinity1.ToString(),
            configSpell.BINDAFFINITY1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.blink1.ToString(), configSpell.BLINK1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.dig3.ToString(),
            (configSpell.DIG3_ENABLED));
        AddDisabledSpellStatusToDictionary(ESpellNames.fertilize3.ToString(),
            configSpell.FERTILIZE3_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.growth3.ToString(), configSpell.GROWTH3_ENABLED);

        AddDisabledSpellStatusToDictionary(ESpellNames.ignite3.ToString(), configSpell.IGNITE3_ENABLED);

        // preservation1 is the only preservation key in the method, so it has a single flag,
        // PRESERVATION1_ENABLED.
        AddDisabledSpellStatusToDictionary(ESpellNames.preservation1.ToString(),
            configSpell.PRESERVATION1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.reap3.ToString(), configSpell.REAP3_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.telekinesis3.ToString(), configSpell.TELEKINESIS3_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.temporaltouch3.ToString(), configSpell.TEMPORALTOUCH3_ENABLED);

        // Suffix-3 elemental touch run. It repeats the eight elements in the same order as the
        // suffix-1 and suffix-2 runs.
        AddDisabledSpellStatusToDictionary(ESpellNames.firetouch3.ToString(),
            configSpell.FIRETOUCH3_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.watertouch3.ToString(),
            configSpell.WATERTOUCH3_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.windtouch3.ToString(),
            configSpell.WINDTOUCH3_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.earthtouch3.ToString(),
            configSpell.EARTHTOUCH3_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.lightningtouch3.ToString(),
            configSpell.LIGHTNINGTOUCH3_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.frosttouch3.ToString(),
            configSpell.FROSTTOUCH3_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.naturetouch3.ToString(),
            configSpell.NATURETOUCH3_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.arcanetouch3.ToString(),
            configSpell.ARCANETOUCH3_ENABLED);


        // A block of suffix-1 entries from corpseexplosion1 through cataclysm1. Each key is paired
        // with the flag of the same upper-cased name. For example, rustnova1 goes with
        // RUSTNOVA1_ENABLED and fireball1 with FIREBALL1_ENABLED.
        AddDisabledSpellStatusToDictionary(ESpellNames.corpseexplosion1.ToString(),
            configSpell.CORPSEEXPLOSION1_ENABLED);
        // daze1, fear1 and root1 have no suffix-2 lines. The suffix-2 block instead lists
        // delirium1 and immobilize1 near the same spot.
        AddDisabledSpellStatusToDictionary(ESpellNames.daze1.ToString(), configSpell.DAZE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.fear1.ToString(), configSpell.FEAR1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.root1.ToString(), configSpell.ROOT1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.rustnova1.ToString(),
            configSpell.RUSTNOVA1_ENABLED);
        // The elemental order seen in the touch runs (fire, water, wind, earth, lightning, frost,
        // nature, arcane) is kept here. It runs through incinerate, tidalwave, whirlwind,
        // rockslide, electrocute, icestrike, verdantsurge and arcaneexplosion.
        AddDisabledSpellStatusToDictionary(ESpellNames.incinerate1.ToString(),
            configSpell.INCINERATE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.tidalwave1.ToString(),
            configSpell.TIDALWAVE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.whirlwind1.ToString(),
            configSpell.WHIRLWIND1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.rockslide1.ToString(),
            configSpell.ROCKSLIDE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.electrocute1.ToString(),
            configSpell.ELECTROCUTE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.icestrike1.ToString(),
            configSpell.ICESTRIKE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.verdantsurge1.ToString(),
            configSpell.VERDANTSURGE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.arcaneexplosion1.ToString(),
            configSpell.ARCANEEXPLOSION1_ENABLED);
        // rustorb and the next eight entries follow the same element order a second time: rustorb,
        // fireball, aquaburst, aeroblast, stonefist, thunderbolt, coldsnap, wealdburst,
        // shadowbolt.
        AddDisabledSpellStatusToDictionary(ESpellNames.rustorb1.ToString(),
            configSpell.RUSTORB1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.fireball1.ToString(),
            configSpell.FIREBALL1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.aquaburst1.ToString(),
            configSpell.AQUABURST1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.aeroblast1.ToString(),
            configSpell.AEROBLAST1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.stonefist1.ToString(),
            configSpell.STONEFIST1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.thunderbolt1.ToString(),
            configSpell.THUNDERBOLT1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.coldsnap1.ToString(),
            configSpell.COLDSNAP1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.wealdburst1.ToString(),
            configSpell.WEALDBURST1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.shadowbolt1.ToString(),
            configSpell.SHADOWBOLT1_ENABLED);
        // shockwave1 has no suffix-2 counterpart in the next block, unlike spikeshield1, which
        // does.
        AddDisabledSpellStatusToDictionary(ESpellNames.shockwave1.ToString(),
            configSpell.SHOCKWAVE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.spikeshield1.ToString(),
            configSpell.SPIKESHIELD1_ENABLED);
        // cataclysm1 is the last entry of its block and appears nowhere else in the method.
        AddDisabledSpellStatusToDictionary(ESpellNames.cataclysm1.ToString(),
            configSpell.CATACLYSM1_ENABLED);


        // This suffix-2 block mirrors the block above. It swaps daze1, fear1 and root1 for
        // delirium1 and immobilize1, and drops shockwave and cataclysm.
        AddDisabledSpellStatusToDictionary(ESpellNames.corpseexplosion2.ToString(),
            configSpell.CORPSEEXPLOSION2_ENABLED);
        // delirium1 and immobilize1 carry suffix 1 even though they sit in the suffix-2 block.
        // Their flags keep the 1 as well.
        AddDisabledSpellStatusToDictionary(ESpellNames.delirium1.ToString(), configSpell.DELIRIUM1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.immobilize1.ToString(),
            configSpell.IMMOBILIZE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.rustnova2.ToString(),
            configSpell.RUSTNOVA2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.incinerate2.ToString(),
            configSpell.INCINERATE2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.tidalwave2.ToString(),
            configSpell.TIDALWAVE2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.whirlwind2.ToString(),
            configSpell.WHIRLWIND2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.rockslide2.ToString(),
            configSpell.ROCKSLIDE2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.electrocute2.ToString(),
            configSpell.ELECTROCUTE2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.icestrike2.ToString(),
            configSpell.ICESTRIKE2_ENABLED);
        // verdantsurge2 and arcaneexplosion2 keep the element order used for the suffix-1
        // versions, so each line here lines up with its suffix-1 counterpart.
        AddDisabledSpellStatusToDictionary(ESpellNames.verdantsurge2.ToString(),
            configSpell.VERDANTSURGE2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.arcaneexplosion2.ToString(),
            configSpell.ARCANEEXPLOSION2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.rustorb2.ToString(),
            configSpell.RUSTORB2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.fireball2.ToString(),
            configSpell.FIREBALL2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.aquaburst2.ToString(),
            configSpell.AQUABURST2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.aeroblast2.ToString(),
            configSpell.AEROBLAST2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.stonefist2.ToString(),
            configSpell.STONEFIST2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.thunderbolt2.ToString(),
            configSpell.THUNDERBOLT2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.coldsnap2.ToString(),
            configSpell.COLDSNAP2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.wealdburst2.ToString(),
            configSpell.WEALDBURST2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.shadowbolt2.ToString(),
            configSpell.SHADOWBOLT2_ENABLED);
        // spikeshield2 ends this block. No shockwave2 or cataclysm2 line exists in the method.
        AddDisabledSpellStatusToDictionary(ESpellNames.spikeshield2.ToString(),
            configSpell.SPIKESHIELD2_ENABLED);


        // A short block with one suffix-1 entry per element after terror1 and voidpulse1: inferno,
        // torrent, cyclone, earthquake, staticshock, frostbite, sylvanwrath and arcanesurge, in
        // the same element order as the earlier runs.
        AddDisabledSpellStatusToDictionary(ESpellNames.terror1.ToString(), configSpell.TERROR1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.voidpulse1.ToString(),
            configSpell.VOIDPULSE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.inferno1.ToString(),
            configSpell.INFERNO1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.torrent1.ToString(),
            configSpell.TORRENT1_ENABLED);
        // The key expression is on its own line here. The call still passes the cyclone1 member
        // name and CYCLONE1_ENABLED, like every other call.
        AddDisabledSpellStatusToDictionary(
            ESpellNames.cyclone1.ToString(), configSpell.CYCLONE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.earthquake1.ToString(),
            configSpell.EARTHQUAKE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.staticshock1.ToString(),
            configSpell.STATICSHOCK1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.frostbite1.ToString(),
            configSpell.FROSTBITE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.sylvanwrath1.ToString(),
            configSpell.SYLVANWRATH1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.arcanesurge1.ToString(),
            configSpell.ARCANESURGE1_ENABLED);


        // Suffix-1 block from agility1 to tinkerer1, listed in alphabetical order. The suffix-2
        // block below follows the same alphabetical order.
        AddDisabledSpellStatusToDictionary(ESpellNames.agility1.ToString(), configSpell.AGILITY1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.butcher1.ToString(),
            configSpell.BUTCHER1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.equilibrium1.ToString(),
            configSpell.EQUILIBRIUM1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.excavation1.ToString(),
            configSpell.EXCAVATION1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.flashheal1.ToString(),
            configSpell.FLASHHEAL1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.intellect1.ToString(),
            configSpell.INTELLECT1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.judgement1.ToString(),
            configSpell.JUDGEMENT1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.nourishingaura1.ToString(),
            configSpell.NOURISHINGAURA1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.plunder1.ToString(),
            configSpell.PLUNDER1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.rapidshot1.ToString(),
            configSpell.RAPIDSHOT1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.regeneration1.ToString(),
            configSpell.REGENERATION1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.silentsteps1.ToString(),
            configSpell.SILENTSTEPS1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.strengthen1.ToString(),
            configSpell.STRENGTHEN1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.swiftness1.ToString(),
            configSpell.SWIFTNESS1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.tinkerer1.ToString(),
            configSpell.TINKERER1_ENABLED);


        // Suffix-2 block that extends the alphabetical list above. It adds suffix-1 entries that
        // have no earlier line: healingsurge1, prosperity1, revive1, soaringleap1 and temperance1.
        AddDisabledSpellStatusToDictionary(ESpellNames.agility2.ToString(), configSpell.AGILITY2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.butcher2.ToString(),
            configSpell.BUTCHER2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.equilibrium2.ToString(),
            configSpell.EQUILIBRIUM2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.excavation2.ToString(),
            configSpell.EXCAVATION2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.flashheal2.ToString(),
            configSpell.FLASHHEAL2_ENABLED);
        // healingsurge1 is placed alphabetically among the suffix-2 entries rather than with the
        // suffix-1 block above, so its position says nothing about its suffix.
        AddDisabledSpellStatusToDictionary(ESpellNames.healingsurge1.ToString(),
            configSpell.HEALINGSURGE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.intellect2.ToString(),
            configSpell.INTELLECT2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.judgement2.ToString(),
            configSpell.JUDGEMENT2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.nourishingaura2.ToString(),
            configSpell.NOURISHINGAURA2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.plunder2.ToString(),
            configSpell.PLUNDER2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.prosperity1.ToString(),
            configSpell.PROSPERITY1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.rapidshot2.ToString(),
            configSpell.RAPIDSHOT2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.regeneration2.ToString(),
            configSpell.REGENERATION2_ENABLED);
        // revive1 and soaringleap1 are inserted in alphabetical order between suffix-2 lines. Each
        // appears only once in the method.
        AddDisabledSpellStatusToDictionary(ESpellNames.revive1.ToString(),
            configSpell.REVIVE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.silentsteps2.ToString(),
            configSpell.SILENTSTEPS2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.soaringleap1.ToString(),
            configSpell.SOARINGLEAP1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.strengthen2.ToString(),
            configSpell.STRENGTHEN2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.swiftness2.ToString(),
            configSpell.SWIFTNESS2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.temperance1.ToString(),
            configSpell.TEMPERANCE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.tinkerer2.ToString(),
            configSpell.TINKERER2_ENABLED);

        // Start of a block of suffix-1 entries: dispel1, endlessbreath1, featherfall1,
        // giftofthemage1 and markofthezephyr1. Only dispel and giftofthemage get suffix-2 lines
        // further down.
        AddDisabledSpellStatusToDictionary(ESpellNames.dispel1.ToString(), configSpell.DISPEL1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.endlessbreath1.ToString(),
            configSpell.ENDLESSBREATH1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.featherfall1.ToString(),
            configSpell.FEATHERFALL1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.giftofthemage1.ToString(),
            configSpell.GIFTOFTHEMAGE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.markofthezephyr1.ToString(),
            configSpell.MARKOFTHEZEPHYR1_ENABLED);

        // Suffix-1 resist entries. resistelements1 comes first, followed by one key per element in
        // the same fire-to-arcane order used for the touch runs.
        AddDisabledSpellStatusToDictionary(ESpellNames.resistelements1.ToString(),
            configSpell.RESISTELEMENTS1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistfire1.ToString(),
            configSpell.RESISTFIRE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistwater1.ToString(),
            configSpell.RESISTWATER1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistwind1.ToString(),
            configSpell.RESISTWIND1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistearth1.ToString(),
            configSpell.RESISTEARTH1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistlightning1.ToString(),
            configSpell.RESISTLIGHTNING1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistfrost1.ToString(),
            configSpell.RESISTFROST1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistnature1.ToString(),
            configSpell.RESISTNATURE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistarcane1.ToString(),
            configSpell.RESISTARCANE1_ENABLED);

        AddDisabledSpellStatusToDictionary(ESpellNames.shadowstep1.ToString(),
            configSpell.SHADOWSTEP1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.siphon1.ToString(), configSpell.SIPHON1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.surfaceascent1.ToString(),
            configSpell.SURFACEASCENT1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.temporalfunnel1.ToString(),
            configSpell.TEMPORALFUNNEL1_ENABLED);

        // Suffix-2 entries for dispel and giftofthemage, with fly1 listed between them. fly1
        // appears once in the method.
        AddDisabledSpellStatusToDictionary(ESpellNames.dispel2.ToString(), configSpell.DISPEL2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.fly1.ToString(), configSpell.FLY1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.giftofthemage2.ToString(),
            configSpell.GIFTOFTHEMAGE2_ENABLED);

        // Suffix-2 resist entries. They match the suffix-1 resist run line for line, starting with
        // resistelements2.
        AddDisabledSpellStatusToDictionary(ESpellNames.resistelements2.ToString(),
            configSpell.RESISTELEMENTS2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistfire2.ToString(),
            configSpell.RESISTFIRE2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistwater2.ToString(),
            configSpell.RESISTWATER2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistwind2.ToString(),
            configSpell.RESISTWIND2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistearth2.ToString(),
            configSpell.RESISTEARTH2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistlightning2.ToString(),
            configSpell.RESISTLIGHTNING2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistfrost2.ToString(),
            configSpell.RESISTFROST2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistnature2.ToString(),
            configSpell.RESISTNATURE2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.resistarcane2.ToString(),
            configSpell.RESISTARCANE2_ENABLED);

        // riftwalker1 and sacrifice1 are suffix-1 entries placed among the suffix-2 siphon,
        // surfaceascent and temporalfunnel lines.
        AddDisabledSpellStatusToDictionary(ESpellNames.riftwalker1.ToString(),
            configSpell.RIFTWALKER1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.sacrifice1.ToString(), configSpell.SACRIFICE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.siphon2.ToString(), configSpell.SIPHON2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.surfaceascent2.ToString(),
            configSpell.SURFACEASCENT2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.temporalfunnel2.ToString(),
            configSpell.TEMPORALFUNNEL2_ENABLED);

        // tiderunner1, whisperingvoid1 and wraithwalk1 each appear once. They close this group
        // before the barrier and summon entries begin.
        AddDisabledSpellStatusToDictionary(ESpellNames.tiderunner1.ToString(),
            configSpell.TIDERUNNER1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.whisperingvoid1.ToString(),
            configSpell.WHISPERINGVOID1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.wraithwalk1.ToString(),
            configSpell.WRAITHWALK1_ENABLED);


        // Start of the barrier, corpse, rune and summon entries. barrier1 and runeofexplosion1
        // have suffix-2 lines at 444 and 448; corpseswap1 and summoncorpse1 do not.
        AddDisabledSpellStatusToDictionary(ESpellNames.barrier1.ToString(), configSpell.BARRIER1_ENABLED);

        AddDisabledSpellStatusToDictionary(ESpellNames.corpseswap1.ToString(),
            configSpell.CORPSESWAP1_ENABLED);

        AddDisabledSpellStatusToDictionary(ESpellNames.runeofexplosion1.ToString(),
            configSpell.RUNEOFEXPLOSION1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summoncorpse1.ToString(),
            configSpell.SUMMONCORPSE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonerssoul1.ToString(),
            configSpell.SUMMONERSSOUL1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonlight1.ToString(),
            configSpell.SUMMONLIGHT1_ENABLED);
        // Suffix-1 summon-object entries for tools and items, from axe to weapon. Each key is
        // paired with the flag of the same name, for example summonobjectpickaxe1 with
        // SUMMONOBJECTPICKAXE1_ENABLED.
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectaxe1.ToString(),
            configSpell.SUMMONOBJECTAXE1_ENABLED);
        // summonobjectbag1 has no suffix-2 line; the suffix-2 summon-object run goes from axe
        // straight to food.
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectbag1.ToString(),
            configSpell.SUMMONOBJECTBAG1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectfood1.ToString(),
            configSpell.SUMMONOBJECTFOOD1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjecthoe1.ToString(),
            configSpell.SUMMONOBJECTHOE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectknife1.ToString(),
            configSpell.SUMMONOBJECTKNIFE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectpickaxe1.ToString(),
            configSpell.SUMMONOBJECTPICKAXE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectsaw1.ToString(),
            configSpell.SUMMONOBJECTSAW1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectshovel1.ToString(),
            configSpell.SUMMONOBJECTSHOVEL1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectweapon1.ToString(),
            configSpell.SUMMONOBJECTWEAPON1_ENABLED);
        // From here to summonobjectweaponarcane1, the key puts the element after "weapon" while
        // the flag puts it before "WEAPON". So summonobjectweaponfire1 is paired with
        // SUMMONOBJECTFIREWEAPON1_ENABLED, and searching for one spelling will not find the other.
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectweaponfire1.ToString(),
            configSpell.SUMMONOBJECTFIREWEAPON1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectweaponwater1.ToString(),
            configSpell.SUMMONOBJECTWATERWEAPON1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectweaponwind1.ToString(),
            configSpell.SUMMONOBJECTWINDWEAPON1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectweaponearth1.ToString(),
            configSpell.SUMMONOBJECTEARTHWEAPON1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectweaponlightning1.ToString(),
            configSpell.SUMMONOBJECTLIGHTNINGWEAPON1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectweaponfrost1.ToString(),
            configSpell.SUMMONOBJECTFROSTWEAPON1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectweaponnature1.ToString(),
            configSpell.SUMMONOBJECTNATUREWEAPON1_ENABLED);
        // The elemental weapon run uses the same eight elements, in the same order, as the touch
        // and resist runs.
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectweaponarcane1.ToString(),
            configSpell.SUMMONOBJECTARCANEWEAPON1_ENABLED);
        // Suffix-2 barrier entry. duplicate1, placed next, is a suffix-1 spell with only this one
        // line.
        AddDisabledSpellStatusToDictionary(ESpellNames.barrier2.ToString(), configSpell.BARRIER2_ENABLED);

        AddDisabledSpellStatusToDictionary(ESpellNames.duplicate1.ToString(), configSpell.DUPLICATE1_ENABLED);

        // Suffix-2 rune and summon entries. They follow the order of the suffix-1 summon run but
        // leave out summoncorpse, summonobjectbag and the elemental weapon keys.
        AddDisabledSpellStatusToDictionary(ESpellNames.runeofexplosion2.ToString(),
            configSpell.RUNEOFEXPLOSION2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonerssoul2.ToString(),
            configSpell.SUMMONERSSOUL2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonlight2.ToString(),
            configSpell.SUMMONLIGHT2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectaxe2.ToString(),
            configSpell.SUMMONOBJECTAXE2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectfood2.ToString(),
            configSpell.SUMMONOBJECTFOOD2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjecthoe2.ToString(),
            configSpell.SUMMONOBJECTHOE2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectknife2.ToString(),
            configSpell.SUMMONOBJECTKNIFE2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectpickaxe2.ToString(),
            configSpell.SUMMONOBJECTPICKAXE2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectsaw2.ToString(),
            configSpell.SUMMONOBJECTSAW2_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectshovel2.ToString(),
            configSpell.SUMMONOBJECTSHOVEL2_ENABLED);
        // summonobjectweapon2 is the last suffix-2 summon-object entry. No suffix-2 elemental
        // weapon keys exist in the method.
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectweapon2.ToString(),
            configSpell.SUMMONOBJECTWEAPON2_ENABLED);


        // Ultimate weapon entries. Unlike the elemental weapon lines above, the key and the flag
        // both put the element after "weapon". For example, summonobjectultimateweaponfire1 is
        // paired with SUMMONOBJECTULTIMATEWEAPONFIRE1_ENABLED.
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectultimateweaponfire1.ToString(),
            configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectultimateweaponwater1.ToString(),
            configSpell.SUMMONOBJECTULTIMATEWEAPONWATER1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectultimateweaponwind1.ToString(),
            configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectultimateweaponearth1.ToString(),
            configSpell.SUMMONOBJECTULTIMATEWEAPONEARTH1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectultimateweaponlightning1.ToString(),
            configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectultimateweaponfrost1.ToString(),
            configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_ENABLED);
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectultimateweaponnature1.ToString(),
            configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_ENABLED);
        // The arcane ultimate weapon completes the same eight-element sequence used throughout the
        // method.
        AddDisabledSpellStatusToDictionary(ESpellNames.summonobjectultimateweaponarcane1.ToString(),
            configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_ENABLED);
        // summonportal1 and summonvoidvault1 each appear once.
        AddDisabledSpellStatusToDictionary(ESpellNames.summonportal1.ToString(),
            configSpell.SUMMONPORTAL1_ENABLED);

        // summonvoidvault1 is the last call. The method returns once it has finished.
        AddDisabledSpellStatusToDictionary(ESpellNames.summonvoidvault1.ToString(),
            configSpell.SUMMONVOIDVAULT1_ENABLED);
    }
}
