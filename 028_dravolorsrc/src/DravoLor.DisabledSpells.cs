/*
 * Rebuilds the per-spell on/off lookup from the spell settings held in configSpell. The single
 * method first empties DisabledSpellStatusDictionary. It then hands
 * AddDisabledSpellStatusToDictionary one pair per spell: the ESpellNames member rendered as its
 * name string, and that spell's *_ENABLED setting as read at that moment. Attack, enhancement and
 * ultimate spells, split into tiers, all go through the same call, so the grouping only decides
 * where a pair sits in the source. Because the lookup is emptied first, the method can be run
 * again after the settings change, and every entry is then rebuilt from the current values.
 */
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.recipes;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        /// <summary>
        /// Builds the whole lookup in one straight pass with no branching, so the result depends
        /// only on which pairs are listed and on the configSpell values when each call runs. Each
        /// key is paired with its setting by hand, not computed from the enum. A spell added to
        /// ESpellNames therefore gets no entry until a call is written for it, and that call must
        /// name both the enum member and its own setting.
        /// </summary>
        public void InitializeDisabledSpellStatusToDictionary()
        {
            // Emptying first makes every call start from nothing. Without it, entries from an
            // earlier run would stay in the lookup. A spell whose call was later taken out of this
            // method would then keep its old status instead of disappearing.
            DisabledSpellStatusDictionary.Clear();

            // TIER 1
            ESpellNames spell = ESpellNames.magiciansbrick0;
            // Keys come from Enum.ToString, which returns the identifier of a defined member, so
            // this key is the exact text magiciansbrick0, digit included. Its setting name has no
            // digit at all, which shows that key and setting are matched by hand here rather than
            // derived from each other. Renaming either side means editing this pair.
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.MAGICIANSBRICK_ENABLED
            );

            // The local spell only carries a value to ToString. It is overwritten before each call
            // and read once, so what it holds between calls has no effect. Here the key becomes
            // befriendanimal1. This spell reappears as befriendanimal2 and befriendanimal3 in the
            // next two tiers, each paired with its own setting.
            spell = ESpellNames.befriendanimal1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.BEFRIENDANIMAL1_ENABLED
            );

            // The one-line and wrapped calls in this method are the same call laid out
            // differently; the wrapping carries no meaning. dig1 is rank 1 of a series that
            // continues with dig2 in tier 2 and dig3 in tier 3.
            spell = ESpellNames.dig1;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.DIG1_ENABLED);

            // fertilize1 and growth1 follow the same three-rank pattern as dig. Their rank 2 and
            // rank 3 entries appear under tiers 2 and 3, each reading its own numbered setting, so
            // the value written for rank 1 has no bearing on the entries for the higher ranks.
            spell = ESpellNames.fertilize1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.FERTILIZE1_ENABLED
            );

            spell = ESpellNames.growth1;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.GROWTH1_ENABLED);

            // hydration1 has no rank 2 or rank 3 call anywhere below, unlike the neighbouring dig,
            // fertilize and growth series. It is the only hydration key this method writes.
            spell = ESpellNames.hydration1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.HYDRATION1_ENABLED
            );

            // ignite1 and reap1 continue as ignite2 and reap2 in tier 2, then ignite3 and reap3 in
            // tier 3, each with a separately named setting.
            spell = ESpellNames.ignite1;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.IGNITE1_ENABLED);

            spell = ESpellNames.reap1;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.REAP1_ENABLED);

            // telekinesis1 and temporaltouch1 also have rank 2 and rank 3 entries in the following
            // tiers. temporaltouch shares the touch ending but sits before the run of touch spells
            // that starts with firetouch1, not inside it.
            spell = ESpellNames.telekinesis1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.TELEKINESIS1_ENABLED
            );

            spell = ESpellNames.temporaltouch1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.TEMPORALTOUCH1_ENABLED
            );

            // firetouch1 opens a run of eight touch spells in a fixed order: fire, water, wind,
            // earth, lightning, frost, nature, arcane. The same eight appear in the same order at
            // rank 2 under tier 2 and at rank 3 under tier 3. That makes twenty-four entries, each
            // tied to its own setting.
            spell = ESpellNames.firetouch1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.FIRETOUCH1_ENABLED
            );

            spell = ESpellNames.watertouch1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.WATERTOUCH1_ENABLED
            );

            spell = ESpellNames.windtouch1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.WINDTOUCH1_ENABLED
            );

            spell = ESpellNames.earthtouch1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.EARTHTOUCH1_ENABLED
            );

            // The setting for lightningtouch1 follows the usual naming pattern: the enum name
            // upper-cased with _ENABLED appended. Most pairs in this method follow that pattern.
            // Exceptions include magiciansbrick0 above and the elemental summoned-weapon spells in
            // enhancement tier 5.
            spell = ESpellNames.lightningtouch1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.LIGHTNINGTOUCH1_ENABLED
            );

            spell = ESpellNames.frosttouch1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.FROSTTOUCH1_ENABLED
            );

            spell = ESpellNames.naturetouch1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.NATURETOUCH1_ENABLED
            );

            // arcanetouch1 closes the rank-1 touch run. The lookup receives one key per touch
            // element per rank and no shared key for the whole family, so each element can be set
            // independently.
            spell = ESpellNames.arcanetouch1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.ARCANETOUCH1_ENABLED
            );

            // truenorth1 is the last tier 1 entry and has no higher rank anywhere in the method.
            spell = ESpellNames.truenorth1;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.TRUENORTH1_ENABLED);

            // TIER 2
            spell = ESpellNames.befriendanimal2;
            // Tier 2 starts here. The trailing digit of a key is the spell's own rank, not the
            // tier heading it sits under. befriendanimal2 is rank 2 of a spell whose rank 1 is in
            // tier 1, while detectrift1, listed next, is a rank 1 placed in tier 2.
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.BEFRIENDANIMAL2_ENABLED
            );

            // detectrift1 is the only detectrift key written, so it has no rank 2 counterpart, and
            // DETECTRIFT1_ENABLED alone decides its entry.
            spell = ESpellNames.detectrift1;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.DETECTRIFT1_ENABLED);

            // dig2 through reap2 in this tier are the middle ranks of series started in tier 1.
            // Each reads its own *2_ENABLED setting, so changing one rank's setting leaves the
            // inputs for the neighbouring ranks untouched.
            spell = ESpellNames.dig2;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.DIG2_ENABLED);

            spell = ESpellNames.fertilize2;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.FERTILIZE2_ENABLED
            );

            spell = ESpellNames.growth2;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.GROWTH2_ENABLED);

            spell = ESpellNames.ignite2;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.IGNITE2_ENABLED);

            // mendobject1 and prise1 are further rank-1 spells that first appear in tier 2.
            // Neither has a higher rank later in the method.
            spell = ESpellNames.mendobject1;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.MENDOBJECT1_ENABLED);

            spell = ESpellNames.prise1;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.PRISE1_ENABLED);

            spell = ESpellNames.reap2;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.REAP2_ENABLED);

            // telekinesis2 and temporaltouch2 are the middle ranks of their three-rank series;
            // their rank 3 entries follow under tier 3.
            spell = ESpellNames.telekinesis2;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.TELEKINESIS2_ENABLED
            );

            spell = ESpellNames.temporaltouch2;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.TEMPORALTOUCH2_ENABLED
            );

            // This is the second pass of the eight touch spells, now at rank 2. It keeps the same
            // fire-to-arcane order as the rank-1 run in tier 1, and each spell reads its own
            // *2_ENABLED setting.
            spell = ESpellNames.firetouch2;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.FIRETOUCH2_ENABLED
            );

            spell = ESpellNames.watertouch2;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.WATERTOUCH2_ENABLED
            );

            spell = ESpellNames.windtouch2;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.WINDTOUCH2_ENABLED
            );

            spell = ESpellNames.earthtouch2;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.EARTHTOUCH2_ENABLED
            );

            spell = ESpellNames.lightningtouch2;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.LIGHTNINGTOUCH2_ENABLED
            );

            spell = ESpellNames.frosttouch2;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.FROSTTOUCH2_ENABLED
            );

            spell = ESpellNames.naturetouch2;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.NATURETOUCH2_ENABLED
            );

            // arcanetouch2 is the last tier 2 entry. Like tier 1, this tier ends with the touch
            // run, except that tier 1 adds truenorth1 after it.
            spell = ESpellNames.arcanetouch2;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.ARCANETOUCH2_ENABLED
            );

            // TIER 3
            spell = ESpellNames.befriendanimal3;
            // Tier 3 begins with the last rank of the befriendanimal series. After this entry all
            // three ranks are in the lookup under separate keys.
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.BEFRIENDANIMAL3_ENABLED
            );

            // bindaffinity1 and blink1 are rank-1 spells introduced in tier 3 and have no higher
            // ranks below.
            spell = ESpellNames.bindaffinity1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.BINDAFFINITY1_ENABLED
            );

            spell = ESpellNames.blink1;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.BLINK1_ENABLED);

            // dig3, fertilize3, growth3, ignite3 and reap3 complete the three-rank series begun in
            // tier 1.
            spell = ESpellNames.dig3;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.DIG3_ENABLED);

            spell = ESpellNames.fertilize3;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.FERTILIZE3_ENABLED
            );

            spell = ESpellNames.growth3;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.GROWTH3_ENABLED);

            spell = ESpellNames.ignite3;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.IGNITE3_ENABLED);

            // preservation1 is another tier 3 newcomer with a single rank in this method.
            spell = ESpellNames.preservation1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.PRESERVATION1_ENABLED
            );

            spell = ESpellNames.reap3;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.REAP3_ENABLED);

            spell = ESpellNames.telekinesis3;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.TELEKINESIS3_ENABLED
            );

            spell = ESpellNames.temporaltouch3;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.TEMPORALTOUCH3_ENABLED
            );

            // This is the third and last pass of the touch run, at rank 3. After arcanetouch3,
            // every touch element has three entries, one in each of tiers 1 to 3.
            spell = ESpellNames.firetouch3;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.FIRETOUCH3_ENABLED
            );

            spell = ESpellNames.watertouch3;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.WATERTOUCH3_ENABLED
            );

            spell = ESpellNames.windtouch3;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.WINDTOUCH3_ENABLED
            );

            spell = ESpellNames.earthtouch3;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.EARTHTOUCH3_ENABLED
            );

            spell = ESpellNames.lightningtouch3;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.LIGHTNINGTOUCH3_ENABLED
            );

            spell = ESpellNames.frosttouch3;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.FROSTTOUCH3_ENABLED
            );

            spell = ESpellNames.naturetouch3;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.NATURETOUCH3_ENABLED
            );

            spell = ESpellNames.arcanetouch3;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.ARCANETOUCH3_ENABLED
            );

            // TIER 4
            spell = ESpellNames.corpseexplosion1;
            // Tier 4 begins. corpseexplosion1 continues as corpseexplosion2 at the top of tier 5,
            // the same way befriendanimal carried over between the earlier tiers.
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.CORPSEEXPLOSION1_ENABLED
            );

            // daze1, fear1 and root1 appear only at rank 1; tier 5 has no daze2, fear2 or root2
            // entry.
            spell = ESpellNames.daze1;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.DAZE1_ENABLED);

            spell = ESpellNames.fear1;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.FEAR1_ENABLED);

            spell = ESpellNames.root1;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.ROOT1_ENABLED);

            // rustnova1 pairs with rustnova2 in tier 5.
            spell = ESpellNames.rustnova1;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.RUSTNOVA1_ENABLED);

            // After this entry the style changes: the rest of tier 4 passes ESpellNames members
            // through ToString inline. That yields the same key as routing through spell, which
            // keeps the value incinerate1 until tier 5 reassigns it.
            spell = ESpellNames.incinerate1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.INCINERATE1_ENABLED
            );

            // tidalwave1 continues a run of eight spells that starts with incinerate1 and ends
            // with arcaneexplosion1. The same eight recur at rank 2 in tier 5 in the same order,
            // incinerate2 through arcaneexplosion2, so each member gets exactly two keys.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.tidalwave1.ToString(),
                configSpell.TIDALWAVE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.whirlwind1.ToString(),
                configSpell.WHIRLWIND1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.rockslide1.ToString(),
                configSpell.ROCKSLIDE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.electrocute1.ToString(),
                configSpell.ELECTROCUTE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.icestrike1.ToString(),
                configSpell.ICESTRIKE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.verdantsurge1.ToString(),
                configSpell.VERDANTSURGE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.arcaneexplosion1.ToString(),
                configSpell.ARCANEEXPLOSION1_ENABLED
            );

            // rustorb1 starts a second group of eight: rustorb1, fireball1, aquaburst1,
            // aeroblast1, stonefist1, thunderbolt1, coldsnap1 and wealdburst1. All eight reappear
            // at rank 2 in tier 5, again in the same order, each with its own setting.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.rustorb1.ToString(),
                configSpell.RUSTORB1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.fireball1.ToString(),
                configSpell.FIREBALL1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.aquaburst1.ToString(),
                configSpell.AQUABURST1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.aeroblast1.ToString(),
                configSpell.AEROBLAST1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.stonefist1.ToString(),
                configSpell.STONEFIST1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.thunderbolt1.ToString(),
                configSpell.THUNDERBOLT1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.coldsnap1.ToString(),
                configSpell.COLDSNAP1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.wealdburst1.ToString(),
                configSpell.WEALDBURST1_ENABLED
            );

            // shadowbolt1 and spikeshield1 have rank-2 entries in tier 5. shockwave1, slow1 and
            // cataclysm1 appear only once.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.shadowbolt1.ToString(),
                configSpell.SHADOWBOLT1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.shockwave1.ToString(),
                configSpell.SHOCKWAVE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.slow1.ToString(),
                configSpell.SLOW1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.spikeshield1.ToString(),
                configSpell.SPIKESHIELD1_ENABLED
            );

            // Nothing between the tier 4 and tier 5 headings resets or reads the lookup. Tier 5
            // keeps adding to the same dictionary that was emptied once at the start.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.cataclysm1.ToString(),
                configSpell.CATACLYSM1_ENABLED
            );

            // TIER 5
            spell = ESpellNames.corpseexplosion2;
            // Tier 5 assigns through the local spell again for its first six entries,
            // corpseexplosion2 to incinerate2, then returns to inline keys. corpseexplosion2
            // completes the pair started in tier 4.
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.CORPSEEXPLOSION2_ENABLED
            );

            // delirium1, gravitywell1 and immobilize1 are rank-1 spells introduced in tier 5; none
            // of them has a higher rank in the method.
            spell = ESpellNames.delirium1;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.DELIRIUM1_ENABLED);

            spell = ESpellNames.gravitywell1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.GRAVITYWELL1_ENABLED
            );

            spell = ESpellNames.immobilize1;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.IMMOBILIZE1_ENABLED
            );

            spell = ESpellNames.rustnova2;
            AddDisabledSpellStatusToDictionary(spell.ToString(), configSpell.RUSTNOVA2_ENABLED);

            // incinerate2 is the last call routed through the local spell. From here to the end
            // every key is built inline, and spell, left holding incinerate2, is not read again.
            spell = ESpellNames.incinerate2;
            AddDisabledSpellStatusToDictionary(
                spell.ToString(),
                configSpell.INCINERATE2_ENABLED
            );

            // The rank-2 counterparts of the tier 4 groups follow in the same order as there.
            // First come tidalwave2 through arcaneexplosion2, then rustorb2 through wealdburst2,
            // then shadowbolt2 and spikeshield2. Comparing the two tiers line by line shows at
            // once whether an entry has its counterpart.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.tidalwave2.ToString(),
                configSpell.TIDALWAVE2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.whirlwind2.ToString(),
                configSpell.WHIRLWIND2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.rockslide2.ToString(),
                configSpell.ROCKSLIDE2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.electrocute2.ToString(),
                configSpell.ELECTROCUTE2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.icestrike2.ToString(),
                configSpell.ICESTRIKE2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.verdantsurge2.ToString(),
                configSpell.VERDANTSURGE2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.arcaneexplosion2.ToString(),
                configSpell.ARCANEEXPLOSION2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.rustorb2.ToString(),
                configSpell.RUSTORB2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.fireball2.ToString(),
                configSpell.FIREBALL2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.aquaburst2.ToString(),
                configSpell.AQUABURST2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.aeroblast2.ToString(),
                configSpell.AEROBLAST2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.stonefist2.ToString(),
                configSpell.STONEFIST2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.thunderbolt2.ToString(),
                configSpell.THUNDERBOLT2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.coldsnap2.ToString(),
                configSpell.COLDSNAP2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.wealdburst2.ToString(),
                configSpell.WEALDBURST2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.shadowbolt2.ToString(),
                configSpell.SHADOWBOLT2_ENABLED
            );

            // spikeshield2 is the last rank-2 counterpart; the entries after it are new spells at
            // rank 1.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.spikeshield2.ToString(),
                configSpell.SPIKESHIELD2_ENABLED
            );

            // terror1 and voidpulse1 are rank-1 spells with no higher rank anywhere in this
            // method.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.terror1.ToString(),
                configSpell.TERROR1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.voidpulse1.ToString(),
                configSpell.VOIDPULSE1_ENABLED
            );

            // inferno1 begins a final attack group of eight: inferno1, torrent1, cyclone1,
            // earthquake1, staticshock1, frostbite1, sylvanwrath1 and arcanesurge1. Unlike the
            // tier 4 groups, this one has no rank-2 entries anywhere below.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.inferno1.ToString(),
                configSpell.INFERNO1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.torrent1.ToString(),
                configSpell.TORRENT1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.cyclone1.ToString(),
                configSpell.CYCLONE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.earthquake1.ToString(),
                configSpell.EARTHQUAKE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.staticshock1.ToString(),
                configSpell.STATICSHOCK1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.frostbite1.ToString(),
                configSpell.FROSTBITE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.sylvanwrath1.ToString(),
                configSpell.SYLVANWRATH1_ENABLED
            );

            // arcanesurge1 is the last attack entry. The enhancement calls that follow write into
            // the same lookup with the same key format, so a key alone does not show which section
            // it came from.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.arcanesurge1.ToString(),
                configSpell.ARCANESURGE1_ENABLED
            );

            // ENHANCEMENT SPELLS

            // TIER 1
            AddDisabledSpellStatusToDictionary(
                ESpellNames.agility1.ToString(),
                configSpell.AGILITY1_ENABLED
            );

            // Enhancement tier 1 lists its spells in alphabetical order of the enum name, from
            // agility1 to tinkerer1, and tier 2 does the same. Placing a new entry by spelling
            // keeps that order. Every call in this section builds its key inline.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.breed1.ToString(),
                configSpell.BREED1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.butcher1.ToString(),
                configSpell.BUTCHER1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.equilibrium1.ToString(),
                configSpell.EQUILIBRIUM1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.excavation1.ToString(),
                configSpell.EXCAVATION1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.flashheal1.ToString(),
                configSpell.FLASHHEAL1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.intellect1.ToString(),
                configSpell.INTELLECT1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.judgement1.ToString(),
                configSpell.JUDGEMENT1_ENABLED
            );

            // nightvision1 and breed1 have no rank-2 entries in enhancement tier 2. Every other
            // tier 1 enhancement spell has one there.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.nightvision1.ToString(),
                configSpell.NIGHTVISION1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.nourishingaura1.ToString(),
                configSpell.NOURISHINGAURA1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.plunder1.ToString(),
                configSpell.PLUNDER1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.rapidshot1.ToString(),
                configSpell.RAPIDSHOT1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.regeneration1.ToString(),
                configSpell.REGENERATION1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.silentsteps1.ToString(),
                configSpell.SILENTSTEPS1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.stoneskin1.ToString(),
                configSpell.STONESKIN1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.strengthen1.ToString(),
                configSpell.STRENGTHEN1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.swiftness1.ToString(),
                configSpell.SWIFTNESS1_ENABLED
            );

            // tinkerer1 ends enhancement tier 1, and its rank 2, tinkerer2, likewise closes tier 2
            // because both tiers are sorted by name.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.tinkerer1.ToString(),
                configSpell.TINKERER1_ENABLED
            );

            // TIER 2
            AddDisabledSpellStatusToDictionary(
                ESpellNames.agility2.ToString(),
                configSpell.AGILITY2_ENABLED
            );

            // arcanesight1 is the first of the new rank-1 spells mixed alphabetically in among the
            // rank-2 entries of enhancement tier 2. The others are healingsurge1, polymorph1,
            // prosperity1, revive1, soaringleap1 and temperance1.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.arcanesight1.ToString(),
                configSpell.ARCANESIGHT1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.butcher2.ToString(),
                configSpell.BUTCHER2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.equilibrium2.ToString(),
                configSpell.EQUILIBRIUM2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.excavation2.ToString(),
                configSpell.EXCAVATION2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.flashheal2.ToString(),
                configSpell.FLASHHEAL2_ENABLED
            );

            // healingsurge1 falls between flashheal2 and intellect2 purely by spelling, and it has
            // no rank-2 entry.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.healingsurge1.ToString(),
                configSpell.HEALINGSURGE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.intellect2.ToString(),
                configSpell.INTELLECT2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.judgement2.ToString(),
                configSpell.JUDGEMENT2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.nourishingaura2.ToString(),
                configSpell.NOURISHINGAURA2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.plunder2.ToString(),
                configSpell.PLUNDER2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.polymorph1.ToString(),
                configSpell.POLYMORPH1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.prosperity1.ToString(),
                configSpell.PROSPERITY1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.rapidshot2.ToString(),
                configSpell.RAPIDSHOT2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.regeneration2.ToString(),
                configSpell.REGENERATION2_ENABLED
            );

            // revive1 is a rank-1 spell with no revive2 anywhere in the method.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.revive1.ToString(),
                configSpell.REVIVE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.silentsteps2.ToString(),
                configSpell.SILENTSTEPS2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.soaringleap1.ToString(),
                configSpell.SOARINGLEAP1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.stoneskin2.ToString(),
                configSpell.STONESKIN2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.strengthen2.ToString(),
                configSpell.STRENGTHEN2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.swiftness2.ToString(),
                configSpell.SWIFTNESS2_ENABLED
            );

            // temperance1, like the other rank-1 newcomers of this tier, appears only once.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.temperance1.ToString(),
                configSpell.TEMPERANCE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.tinkerer2.ToString(),
                configSpell.TINKERER2_ENABLED
            );

            // TIER 3
            AddDisabledSpellStatusToDictionary(
                ESpellNames.dispel1.ToString(),
                configSpell.DISPEL1_ENABLED
            );

            // Enhancement tier 3, which begins with dispel1, runs alphabetically until the resist
            // group, which is ordered by element instead. dispel1 gets its rank 2 as the first
            // entry of tier 4.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.endlessbreath1.ToString(),
                configSpell.ENDLESSBREATH1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.featherfall1.ToString(),
                configSpell.FEATHERFALL1_ENABLED
            );

            // giftofthemage1 has its rank 2 in tier 4, while endlessbreath1, featherfall1,
            // lavawalking1 and markofthezephyr1 do not.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.giftofthemage1.ToString(),
                configSpell.GIFTOFTHEMAGE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.lavawalking1.ToString(),
                configSpell.LAVAWALKING1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.markofthezephyr1.ToString(),
                configSpell.MARKOFTHEZEPHYR1_ENABLED
            );

            // resistelements1 heads a group of nine resist spells: the combined one first, then
            // one per element in the same fire-to-arcane order as the touch spells. All nine
            // repeat at rank 2 in tier 4, giving eighteen separate keys and settings.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistelements1.ToString(),
                configSpell.RESISTELEMENTS1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistfire1.ToString(),
                configSpell.RESISTFIRE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistwater1.ToString(),
                configSpell.RESISTWATER1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistwind1.ToString(),
                configSpell.RESISTWIND1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistearth1.ToString(),
                configSpell.RESISTEARTH1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistlightning1.ToString(),
                configSpell.RESISTLIGHTNING1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistfrost1.ToString(),
                configSpell.RESISTFROST1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistnature1.ToString(),
                configSpell.RESISTNATURE1_ENABLED
            );

            // resistarcane1 ends the element-ordered resist group; alphabetical order resumes with
            // shadowstep1.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistarcane1.ToString(),
                configSpell.RESISTARCANE1_ENABLED
            );

            // shadowstep1 and waterwalking1 appear only at rank 1. siphon1, surfaceascent1 and
            // temporalfunnel1 each have a rank 2 in tier 4.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.shadowstep1.ToString(),
                configSpell.SHADOWSTEP1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.siphon1.ToString(),
                configSpell.SIPHON1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.surfaceascent1.ToString(),
                configSpell.SURFACEASCENT1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.temporalfunnel1.ToString(),
                configSpell.TEMPORALFUNNEL1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.waterwalking1.ToString(),
                configSpell.WATERWALKING1_ENABLED
            );

            // TIER 4
            AddDisabledSpellStatusToDictionary(
                ESpellNames.dispel2.ToString(),
                configSpell.DISPEL2_ENABLED
            );

            // fly1 is a new rank-1 spell in enhancement tier 4, placed between dispel2 and
            // giftofthemage2 by spelling; it has no rank 2.
            AddDisabledSpellStatusToDictionary(ESpellNames.fly1.ToString(), configSpell.FLY1_ENABLED);

            AddDisabledSpellStatusToDictionary(
                ESpellNames.giftofthemage2.ToString(),
                configSpell.GIFTOFTHEMAGE2_ENABLED
            );

            // This is the rank-2 resist group, in the same order as the rank-1 group in tier 3,
            // with resistelements2 first and resistarcane2 last.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistelements2.ToString(),
                configSpell.RESISTELEMENTS2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistfire2.ToString(),
                configSpell.RESISTFIRE2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistwater2.ToString(),
                configSpell.RESISTWATER2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistwind2.ToString(),
                configSpell.RESISTWIND2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistearth2.ToString(),
                configSpell.RESISTEARTH2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistlightning2.ToString(),
                configSpell.RESISTLIGHTNING2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistfrost2.ToString(),
                configSpell.RESISTFROST2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistnature2.ToString(),
                configSpell.RESISTNATURE2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.resistarcane2.ToString(),
                configSpell.RESISTARCANE2_ENABLED
            );

            // riftwalker1 and sacrifice1 are rank-1 spells new to tier 4, placed alphabetically
            // among the rank-2 entries.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.riftwalker1.ToString(),
                configSpell.RIFTWALKER1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.sacrifice1.ToString(),
                configSpell.SACRIFICE1_ENABLED
            );

            // siphon2, surfaceascent2 and temporalfunnel2 are the second ranks of tier 3 spells,
            // each with its own *2_ENABLED setting.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.siphon2.ToString(),
                configSpell.SIPHON2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.surfaceascent2.ToString(),
                configSpell.SURFACEASCENT2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.temporalfunnel2.ToString(),
                configSpell.TEMPORALFUNNEL2_ENABLED
            );

            // tiderunner1, wallstrider1, whisperingvoid1 and wraithwalk1 are the remaining tier 4
            // newcomers; none of them has a higher rank later.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.tiderunner1.ToString(),
                configSpell.TIDERUNNER1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.wallstrider1.ToString(),
                configSpell.WALLSTRIDER1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.whisperingvoid1.ToString(),
                configSpell.WHISPERINGVOID1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.wraithwalk1.ToString(),
                configSpell.WRAITHWALK1_ENABLED
            );

            // TIER 5

            AddDisabledSpellStatusToDictionary(
                ESpellNames.barrier1.ToString(),
                configSpell.BARRIER1_ENABLED
            );

            // Enhancement tier 5 starts with barrier1. barrier1 gets its rank 2 in the ultimate
            // section, as do runeofexplosion1, summonerssoul1, summonlight1, animateobject1 and
            // most of the summoned-tool spells. corpseswap1 has no rank 2.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.corpseswap1.ToString(),
                configSpell.CORPSESWAP1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.runeofexplosion1.ToString(),
                configSpell.RUNEOFEXPLOSION1_ENABLED
            );

            // summoncorpse1 is written only at rank 1; the ultimate section has no summoncorpse2.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.summoncorpse1.ToString(),
                configSpell.SUMMONCORPSE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonerssoul1.ToString(),
                configSpell.SUMMONERSSOUL1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonlight1.ToString(),
                configSpell.SUMMONLIGHT1_ENABLED
            );

            // summonobjectaxe1 begins the summoned-object run: axe, bag, food, hoe, knife,
            // pickaxe, saw, shovel, then a generic weapon. All except bag reappear at rank 2 in
            // the ultimate section.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectaxe1.ToString(),
                configSpell.SUMMONOBJECTAXE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectbag1.ToString(),
                configSpell.SUMMONOBJECTBAG1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectfood1.ToString(),
                configSpell.SUMMONOBJECTFOOD1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjecthoe1.ToString(),
                configSpell.SUMMONOBJECTHOE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectknife1.ToString(),
                configSpell.SUMMONOBJECTKNIFE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectpickaxe1.ToString(),
                configSpell.SUMMONOBJECTPICKAXE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectsaw1.ToString(),
                configSpell.SUMMONOBJECTSAW1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectshovel1.ToString(),
                configSpell.SUMMONOBJECTSHOVEL1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectweapon1.ToString(),
                configSpell.SUMMONOBJECTWEAPON1_ENABLED
            );

            // The eight elemental weapon entries pair an enum name with a setting whose words come
            // in a different order: summonobjectweaponfire1 reads SUMMONOBJECTFIREWEAPON1_ENABLED.
            // The key is still the enum text, so any lookup of this spell must use the
            // summonobjectweaponfire1 spelling. A text search for one name will not find the
            // other.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectweaponfire1.ToString(),
                configSpell.SUMMONOBJECTFIREWEAPON1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectweaponwater1.ToString(),
                configSpell.SUMMONOBJECTWATERWEAPON1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectweaponwind1.ToString(),
                configSpell.SUMMONOBJECTWINDWEAPON1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectweaponearth1.ToString(),
                configSpell.SUMMONOBJECTEARTHWEAPON1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectweaponlightning1.ToString(),
                configSpell.SUMMONOBJECTLIGHTNINGWEAPON1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectweaponfrost1.ToString(),
                configSpell.SUMMONOBJECTFROSTWEAPON1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectweaponnature1.ToString(),
                configSpell.SUMMONOBJECTNATUREWEAPON1_ENABLED
            );

            // summonobjectweaponarcane1 ends the elemental weapon run, which keeps the
            // fire-to-arcane order of the touch and resist groups. None of the eight has a rank 2
            // under the same enum name.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectweaponarcane1.ToString(),
                configSpell.SUMMONOBJECTARCANEWEAPON1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.animateobject1.ToString(),
                configSpell.ANIMATEOBJECT1_ENABLED
            );

            // summonobjectarrow1 is the last enhancement entry and has no rank 2. The ultimate
            // section that follows feeds the same lookup.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectarrow1.ToString(),
                configSpell.SUMMONOBJECTARROW1_ENABLED
            );

            // ULTIMATE SPELLS

            // TIER 1

            AddDisabledSpellStatusToDictionary(
                ESpellNames.barrier2.ToString(),
                configSpell.BARRIER2_ENABLED
            );

            // Ultimate tier 1 opens with barrier2, the rank 2 of barrier1. duplicate1 is a spell
            // with no other rank anywhere in the method.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.duplicate1.ToString(),
                configSpell.DUPLICATE1_ENABLED
            );

            // runeofexplosion2, summonerssoul2 and summonlight2 complete two-rank series whose
            // rank 1 sits in enhancement tier 5.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.runeofexplosion2.ToString(),
                configSpell.RUNEOFEXPLOSION2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonerssoul2.ToString(),
                configSpell.SUMMONERSSOUL2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonlight2.ToString(),
                configSpell.SUMMONLIGHT2_ENABLED
            );

            // The rank-2 summoned tools follow the rank-1 order without a bag entry, ending with
            // summonobjectweapon2.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectaxe2.ToString(),
                configSpell.SUMMONOBJECTAXE2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectfood2.ToString(),
                configSpell.SUMMONOBJECTFOOD2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjecthoe2.ToString(),
                configSpell.SUMMONOBJECTHOE2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectknife2.ToString(),
                configSpell.SUMMONOBJECTKNIFE2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectpickaxe2.ToString(),
                configSpell.SUMMONOBJECTPICKAXE2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectsaw2.ToString(),
                configSpell.SUMMONOBJECTSAW2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectshovel2.ToString(),
                configSpell.SUMMONOBJECTSHOVEL2_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectweapon2.ToString(),
                configSpell.SUMMONOBJECTWEAPON2_ENABLED
            );

            // The ultimate weapon keys are separate rank-1 spells, not rank 2 of the elemental
            // weapons. Here the setting names keep the enum's word order, as in
            // SUMMONOBJECTULTIMATEWEAPONFIRE1_ENABLED for summonobjectultimateweaponfire1, unlike
            // the rank-1 elemental weapons earlier.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectultimateweaponfire1.ToString(),
                configSpell.SUMMONOBJECTULTIMATEWEAPONFIRE1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectultimateweaponwater1.ToString(),
                configSpell.SUMMONOBJECTULTIMATEWEAPONWATER1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectultimateweaponwind1.ToString(),
                configSpell.SUMMONOBJECTULTIMATEWEAPONWIND1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectultimateweaponearth1.ToString(),
                configSpell.SUMMONOBJECTULTIMATEWEAPONEARTH1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectultimateweaponlightning1.ToString(),
                configSpell.SUMMONOBJECTULTIMATEWEAPONLIGHTNING1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectultimateweaponfrost1.ToString(),
                configSpell.SUMMONOBJECTULTIMATEWEAPONFROST1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectultimateweaponnature1.ToString(),
                configSpell.SUMMONOBJECTULTIMATEWEAPONNATURE1_ENABLED
            );

            // summonobjectultimateweaponarcane1 ends this eight-element run in the usual
            // fire-to-arcane order.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonobjectultimateweaponarcane1.ToString(),
                configSpell.SUMMONOBJECTULTIMATEWEAPONARCANE1_ENABLED
            );

            // summonportal1 and summonvoidvault1 are ultimate spells with no second rank in this
            // method.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonportal1.ToString(),
                configSpell.SUMMONPORTAL1_ENABLED
            );

            AddDisabledSpellStatusToDictionary(
                ESpellNames.summonvoidvault1.ToString(),
                configSpell.SUMMONVOIDVAULT1_ENABLED
            );

            // animateobject2 is the final pair, and the method returns right after it with no
            // further checks. Since the lookup was emptied at the start, any ESpellNames member
            // without a call above is simply absent from it once this method has run.
            AddDisabledSpellStatusToDictionary(
                ESpellNames.animateobject2.ToString(),
                configSpell.ANIMATEOBJECT2_ENABLED
            );
        }
    }
}
