/*
 * Turns a spell's base mana cost, cast time, duration, damage and stat effect into values scaled
 * by the caster's blended stats, and renders them as font-tagged tooltip strings. Each Get method
 * calls its matching Calculate method, looks up the base value in
 * DravoLor.FullSpellDictionary, and picks a colour by comparing the two, so a change in a
 * Calculate method also changes the text. Every Calculate method follows one scheme: start from
 * the generic modifier stat, add each school modifier (and, for duration, damage and stats, each
 * essence modifier) that matches the spell, subtract one per match, multiply the base by the
 * result, and clamp to a floor. The class keeps no state of its own. Its results come from the
 * shared dictionary, which is expected to hold a nospell entry, and from the player's Stats.
 */
using System;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

//  _____          _____ _______ _____ _   _  _____ _______          _   _  __  __           _____ _____ ______  _____  ______ _____  _______      _________  _____ _______ ______ __  __ 
// / ____|   /\   / ____|__   __|_   _| \ | |/ ____|__   __|   /\   | \ | |/ ____| /\      |  __ \_   _|  ____|/ ____|/ ____|_   _|/ ____\ \    / / ____|/ ____|/ ____|__   __|  ____|  \/  |
//| |       /  \ | (___    | |    | | |  \| | |  __   | |     /  \  |  \| | |     /  \     | |  | || | | |__  | (___ | (___   | | | (___  \ \  / / (___ | |  __| (___    | |  | |__  | \  / |
//| |      / /\ \ \___ \   | |    | | | . ` | | |_ |  | |    / /\ \ | . ` | |    / /\ \    | |  | || | |  __|  \___ \ \___ \  | |  \___ \  \ \/ / \___ \| | |_ |\___ \   | |  |  __| | |\/| |
//| |____ / ____ \____) |  | |   _| |_| |\  | |__| |  | |   / ____ \| |\  | |___/ ____ \   | |__| || |_| |____ ____) |____) |_| |_ ____) |  \  /  ____) | |__| |____) |  | |  | |____| |  | |
// \_____/_/    \_\_____/   |_|  |_____|_| \_|\_____|  |_|  /_/    \_\_| \_|\_____/_/    \_\  |_____/_____|______|_____/|_____|_____/    \/  |_____/ \_____|_____/   |_|  |______|_|  |_|

/// <summary>
/// System that apply modifiers from the player's attributes values to modify spell attributes such as mana cost, cast time, durations, etc.
/// </summary>
namespace dravolor.src.system.spells
{
    public class SpellcastingModifierSystemRM
    {
        public SpellcastingModifierSystemRM()
        {
        }

        // ======== HELPER METHODS ======== //

        public string GetModifiedManaCost(EntityPlayer playerIn, string spellnameIn, float multiplierIn, string prefixsymbolIn, string suffixsymbolIn, string decimalpointsIn)
        {
            // The cost is computed once and used both for the colour choice and, after scaling by
            // multiplierIn, for the printed number; the colour always compares the unscaled cost
            // against the base.
            float modifiedManaCost = CalculateModifiedSpellAttributeManaCost(playerIn, spellnameIn);
            // An unknown spell name leaves the base at 0 while the calculation returns 1 for it,
            // so such a name always prints in the #ff6a00 colour.
            SpellBase spellbase = DravoLor.FullSpellDictionary.ContainsKey(spellnameIn) ? DravoLor.FullSpellDictionary[spellnameIn] : null;
            float baseManaCost = 0.0f;

            if (spellbase != null)
            {
                baseManaCost = DravoLor.FullSpellDictionary[spellnameIn].ManaCost;
            }

            // The #e4d9ca tag is kept when the modified cost equals the base, for example when the
            // spell opts out of attribute modifiers.
            string colorcode = "<font color=\"#e4d9ca\">"; 

            // For mana cost a lower value counts as the improvement and gets #00ff9b, a higher one
            // #ff6a00; both checks cannot hold at once, so their order does not matter.
            if (modifiedManaCost < baseManaCost)
            {
                colorcode = "<font color=\"#00ff9b\">";
            }
            if (modifiedManaCost > baseManaCost)
            {
                colorcode = "<font color=\"#ff6a00\">";
            }

            // multiplierIn only changes the displayed figure: a modified cost of 36 with a
            // multiplier of 1 and a format of "0" prints the prefix, "36" and the suffix.
            float number = modifiedManaCost * multiplierIn;

            // decimalpointsIn is handed straight to float.ToString as a .NET numeric format
            // string, and the closing font tag is appended on every path.
            return colorcode + prefixsymbolIn + number.ToString(decimalpointsIn) + suffixsymbolIn + "</font>";
        }

        public string GetModifiedCastTime(EntityPlayer playerIn, string spellnameIn)
        {
            // Cast time is in seconds; for an unknown name the calculation gives 1 against a base
            // of 0, so it prints "1s" in #ff6a00.
            float modifiedCasttime = CalculateModifiedSpellAttributeCastTime(playerIn, spellnameIn);
            SpellBase spellbase = DravoLor.FullSpellDictionary.ContainsKey(spellnameIn) ? DravoLor.FullSpellDictionary[spellnameIn] : null;
            float baseCasttime = 0.0f;

            if (spellbase != null)
            {
                baseCasttime = DravoLor.FullSpellDictionary[spellnameIn].CastTime;
            }

            string colorcode = "<font color=\"#e4d9ca\">";

            // As with mana cost, a shorter cast gets #00ff9b and a longer one #ff6a00.
            if (modifiedCasttime < baseCasttime)
            {
                colorcode = "<font color=\"#00ff9b\">";
            }
            if (modifiedCasttime > baseCasttime)
            {
                colorcode = "<font color=\"#ff6a00\">";
            }

            // Seconds become milliseconds so TimeSpan can split them into hours, minutes and
            // seconds; the Seconds component drops any fraction, so 2.4 s prints as "2s".
            float inMilliseconds = modifiedCasttime * 1000f;

            // Zero or a negative value prints as "0s" without building a TimeSpan.
            if (inMilliseconds <= 0) return colorcode + "0s" + "</font>";

            TimeSpan ts = TimeSpan.FromMilliseconds(inMilliseconds);

            // Branches run from the largest unit down: two-digit hours pad every field, as in 12h
            // 05m 00s, while one-digit hours print as 1h 05m 00s.
            if (ts.Hours > 9) return colorcode + $"{ts.Hours:D2}h {ts.Minutes:D2}m {ts.Seconds:D2}s" + "</font>";
            if (ts.Hours > 0) return colorcode + $"{ts.Hours:D1}h {ts.Minutes:D2}m {ts.Seconds:D2}s" + "</font>";
            // Without hours, a zero seconds part is left out, so 600 s prints as "10m" and 75 s as
            // "1m 15s".
            if (ts.Minutes > 9) return ts.Seconds > 0 ? colorcode + $"{ts.Minutes:D1}m {ts.Seconds:D2}s" + "</font>" : colorcode + $"{ts.Minutes:D1}m" + "</font>";
            if (ts.Minutes > 0) return ts.Seconds > 0 ? colorcode + $"{ts.Minutes:D1}m {ts.Seconds:D2}s" + "</font>" : colorcode + $"{ts.Minutes:D1}m" + "</font>";
            // Under a minute the seconds print alone; 0.5 s has a Seconds part of 0 and still
            // prints as "0s".
            if (ts.Seconds > 9) return colorcode + $"{ts.Seconds:D2}s" + "</font>";
            return colorcode + $"{ts.Seconds:D1}s" + "</font>";
        }

        public string GetModifiedDuration(EntityPlayer playerIn, string spellnameIn)
        {
            // Duration uses the same time formatting as cast time, but here a longer result counts
            // as the improvement.
            float modifiedDuration = CalculateModifiedSpellAttributeDuration(playerIn, spellnameIn);
            SpellBase spellbase = DravoLor.FullSpellDictionary.ContainsKey(spellnameIn) ? DravoLor.FullSpellDictionary[spellnameIn] : null;
            float baseDuration = 0.0f;

            if (spellbase != null)
            {
                baseDuration = DravoLor.FullSpellDictionary[spellnameIn].Duration;
            }

            string colorcode = "<font color=\"#e4d9ca\">";

            // The colour rule is reversed from mana cost and cast time: a duration above base gets
            // #00ff9b, one below base #ff6a00.
            if (modifiedDuration > baseDuration)
            {
                colorcode = "<font color=\"#00ff9b\">";
            }
            if (modifiedDuration < baseDuration)
            {
                colorcode = "<font color=\"#ff6a00\">";
            }

            float inMilliseconds = modifiedDuration * 1000f;

            // An unknown name, or a spell with no duration, yields 0 from the calculation and
            // prints "0s"; a duration that passes through the modifiers is floored at 1 second.
            if (inMilliseconds <= 0) return colorcode + "0s" + "</font>";

            TimeSpan ts = TimeSpan.FromMilliseconds(inMilliseconds);

            if (ts.Hours > 9) return colorcode + $"{ts.Hours:D2}h {ts.Minutes:D2}m {ts.Seconds:D2}s" + "</font>";
            if (ts.Hours > 0) return colorcode + $"{ts.Hours:D1}h {ts.Minutes:D2}m {ts.Seconds:D2}s" + "</font>";
            if (ts.Minutes > 9) return ts.Seconds > 0 ? colorcode + $"{ts.Minutes:D1}m {ts.Seconds:D2}s" + "</font>" : colorcode + $"{ts.Minutes:D1}m" + "</font>";
            if (ts.Minutes > 0) return ts.Seconds > 0 ? colorcode + $"{ts.Minutes:D1}m {ts.Seconds:D2}s" + "</font>" : colorcode + $"{ts.Minutes:D1}m" + "</font>";
            if (ts.Seconds > 9) return colorcode + $"{ts.Seconds:D2}s" + "</font>";
            return colorcode + $"{ts.Seconds:D1}s" + "</font>";
        }

        public string GetModifiedDamage(EntityPlayer playerIn, string spellnameIn)
        {
            // With modifiers applied, damage is never below 1, but a spell that opts out or has
            // zero base damage returns its base as is.
            float modifiedDamage = CalculateModifiedSpellAttributeDamage(playerIn, spellnameIn);
            SpellBase spellbase = DravoLor.FullSpellDictionary.ContainsKey(spellnameIn) ? DravoLor.FullSpellDictionary[spellnameIn] : null;
            float baseDamage = 0.0f;

            if (spellbase != null)
            {
                baseDamage = DravoLor.FullSpellDictionary[spellnameIn].Damage;
            }

            string colorcode = "<font color=\"#e4d9ca\">";

            // Higher damage than base counts as the improvement and gets #00ff9b.
            if (modifiedDamage > baseDamage)
            {
                colorcode = "<font color=\"#00ff9b\">";
            }
            if (modifiedDamage < baseDamage)
            {
                colorcode = "<font color=\"#ff6a00\">";
            }

            float number = modifiedDamage;

            // The custom "0.#" format keeps at most one decimal and no trailing zero, so 12.34
            // prints as "12.3" and 12 as "12".
            return colorcode + number.ToString("0.#") + "</font>";
        }

        public string GetModifiedStats(EntityPlayer playerIn, string spellnameIn, float multiplierIn, string prefixsymbolIn, string suffixsymbolIn, string decimalpointsIn)
        {
            // Stats follows the mana-cost layout with prefix, suffix, multiplier and format
            // arguments, but like damage treats a higher value as better.
            float modifiedStats = CalculateModifiedSpellAttributeStats(playerIn, spellnameIn);
            SpellBase spellbase = DravoLor.FullSpellDictionary.ContainsKey(spellnameIn) ? DravoLor.FullSpellDictionary[spellnameIn] : null;
            float baseStats = 0.0f;

            if (spellbase != null)
            {
                baseStats = DravoLor.FullSpellDictionary[spellnameIn].Stats;
            }

            string colorcode = "<font color=\"#e4d9ca\">";

            if (modifiedStats > baseStats)
            {
                colorcode = "<font color=\"#00ff9b\">";
            }
            if (modifiedStats < baseStats)
            {
                colorcode = "<font color=\"#ff6a00\">";
            }

            // As with mana cost, the colour compares unscaled values and multiplierIn only changes
            // the printed number.
            float number = modifiedStats * multiplierIn;

            return colorcode + prefixsymbolIn + number.ToString(decimalpointsIn) + suffixsymbolIn + "</font>";
        }


        // ======== SPELL ATTRIBUTE MODIFIERS METHODS ======== //

        public int CalculateModifiedSpellAttributeManaCost(EntityPlayer playerIn, string spellnameIn)
        {
            // The nospell entry is read first on every call, so the dictionary has to contain it
            // even when spellnameIn is known.
            SpellBase spellbase = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()];
            // An unknown name keeps this placeholder of 1, which the check below returns at once,
            // so the player's stats are only read for a known spell.
            float baseManacost = 1;

            if (DravoLor.FullSpellDictionary.ContainsKey(spellnameIn))
            {
                spellbase = DravoLor.FullSpellDictionary[spellnameIn];
                baseManacost = spellbase.ManaCost;

                // A spell that opts out of attribute modifiers, or costs exactly 1, gets its base
                // cost back untouched.
                if (!spellbase.CanUseAttributeModifiers || spellbase.ManaCost == 1) return spellbase.ManaCost;
            }

            // ========

            if (baseManacost == 1) return (int)baseManacost;

            // The generic modifier acts as a direct multiplier; each matching school modifier adds
            // its difference from 1, because the divider counts the matches. With generic 1.0 and
            // an evocation modifier of 0.9 the factor is 1.9 - 1 = 0.9, so a base cost of 40
            // becomes 36.
            float modifiersAmount = playerIn.Stats.GetBlended("genericmodifiermanacost");
            int divider = 0;

            // Schools are compared as strings against the enum names; a spell whose School matches
            // none of the four, such as none or world, is scaled by the generic modifier alone.
            if (spellbase.School.Equals(ESpellSchool.evocation.ToString()))
            {
                float evocationmodifier = playerIn.Stats.GetBlended("evocationmodifiermanacost");
                modifiersAmount += evocationmodifier;
                divider++;
            }

            if (spellbase.School.Equals(ESpellSchool.alteration.ToString()))
            {
                float alterationmodifier = playerIn.Stats.GetBlended("alterationmodifiermanacost");
                modifiersAmount += alterationmodifier;
                divider++;
            }

            if (spellbase.School.Equals(ESpellSchool.incantation.ToString()))
            {
                float incantationmodifier = playerIn.Stats.GetBlended("incantationmodifiermanacost");
                modifiersAmount += incantationmodifier;
                divider++;
            }

            if (spellbase.School.Equals(ESpellSchool.conjuration.ToString()))
            {
                float conjurationmodifier = playerIn.Stats.GetBlended("conjurationmodifiermanacost");
                modifiersAmount += conjurationmodifier;
                divider++;
            }

            // If the modifiers add up to zero or less, the product is zero or negative, and the
            // floor below turns it into 1.
            baseManacost *= (modifiersAmount - divider);

            if (baseManacost < 1) return 1;
            // The cast to int truncates, so a result of 36.9 becomes 36.
            return (int)baseManacost;
        }
        public float CalculateModifiedSpellAttributeCastTime(EntityPlayer playerIn, string spellnameIn)
        {
            // This calculation mirrors mana cost, except that the result stays a float and is
            // floored at 0 rather than 1.
            SpellBase spellbase = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()];
            float baseCastTime = 1f;

            if (DravoLor.FullSpellDictionary.ContainsKey(spellnameIn))
            {
                spellbase = DravoLor.FullSpellDictionary[spellnameIn];
                baseCastTime = spellbase.CastTime;

                // A cast time of exactly 1 second is returned unscaled, just like the placeholder
                // used for an unknown name.
                if (!spellbase.CanUseAttributeModifiers || spellbase.CastTime == 1f) return spellbase.CastTime;
            }

            // ========

            if (baseCastTime == 1f) return baseCastTime;

            float modifiersAmount = playerIn.Stats.GetBlended("genericmodifiercasttime");
            int divider = 0;

            // These lookups index the dictionary with spellnameIn directly; they are reached only
            // for a known name, since an unknown one has already returned 1.
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.evocation.ToString()))
            {
                float evocationmodifier = playerIn.Stats.GetBlended("evocationmodifiercasttime");
                modifiersAmount += evocationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.alteration.ToString()))
            {
                float alterationmodifier = playerIn.Stats.GetBlended("alterationmodifiercasttime");
                modifiersAmount += alterationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.incantation.ToString()))
            {
                float incantationmodifier = playerIn.Stats.GetBlended("incantationmodifiercasttime");
                modifiersAmount += incantationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.conjuration.ToString()))
            {
                float conjurationmodifier = playerIn.Stats.GetBlended("conjurationmodifiercasttime");
                modifiersAmount += conjurationmodifier;
                divider++;
            }

            // Example: a base of 3 s with generic 1.0 and an evocation modifier of 0.8 gives a
            // factor of 0.8, so the cast takes 2.4 s.
            baseCastTime *= (modifiersAmount - divider);

            // A negative product is clamped to 0, which the display shows as "0s".
            if (baseCastTime < 0f) return 0f;
            return baseCastTime;
        }
        /// <summary>
        /// Scales a cast time passed in directly, with no spell lookup: only the generic modifier
        /// applies and the divider stays 0, so 4 s with a generic modifier of 0.75 gives 3 s, while
        /// an input of exactly 1 comes back unchanged.
        /// </summary>
        public float CalculateModifiedSpellAttributeCastTime(EntityPlayer playerIn, float casttimeIn)
        {
            // This overload also indexes the nospell entry, so it depends on the dictionary
            // holding it too.
            SpellBase spellbase = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()];
            float baseCastTime = casttimeIn;
            
            // ========

            if (baseCastTime == 1f) return baseCastTime;

            float modifiersAmount = playerIn.Stats.GetBlended("genericmodifiercasttime");
            int divider = 0;

            
            baseCastTime *= (modifiersAmount - divider);

            if (baseCastTime < 0f) return 0f;
            return baseCastTime;

        }

        /// <summary>
        /// Duration adds essence-type modifiers to the school ones, so one spell can match two
        /// entries and get a divider of 2.
        /// </summary>
        public float CalculateModifiedSpellAttributeDuration(EntityPlayer playerIn, string spellnameIn)
        {
            SpellBase spellbase = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()];
            // An unknown name keeps a base of 0 and returns it below without reading any stat.
            float baseDuration = 0f;

            if (DravoLor.FullSpellDictionary.ContainsKey(spellnameIn))
            {
                spellbase = DravoLor.FullSpellDictionary[spellnameIn];
                baseDuration = spellbase.Duration;

                if (!spellbase.CanUseAttributeModifiers || spellbase.Duration == 0f) return spellbase.Duration;
            }

            // ========

            if (baseDuration == 0f) return baseDuration;

            float modifiersAmount = playerIn.Stats.GetBlended("genericmodifierduration");
            int divider = 0;

            // EssenceType is compared as a string against the light, neutral and dark names; at
            // most one of them can match.
            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.light.ToString()))
            {
                float lightbuffdurationmodifier = playerIn.Stats.GetBlended("lightbuffdurationmodifier");
                modifiersAmount += lightbuffdurationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
            {
                float neutralbuffdurationmodifier = playerIn.Stats.GetBlended("neutralbuffdurationmodifier");
                modifiersAmount += neutralbuffdurationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
            {
                float darkbuffdurationmodifier = playerIn.Stats.GetBlended("darkbuffdurationmodifier");
                modifiersAmount += darkbuffdurationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.evocation.ToString()))
            {
                float evocationmodifier = playerIn.Stats.GetBlended("evocationmodifierduration");
                modifiersAmount += evocationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.alteration.ToString()))
            {
                float alterationmodifier = playerIn.Stats.GetBlended("alterationmodifierduration");
                modifiersAmount += alterationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.incantation.ToString()))
            {
                float incantationmodifier = playerIn.Stats.GetBlended("incantationmodifierduration");
                modifiersAmount += incantationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.conjuration.ToString()))
            {
                float conjurationmodifier = playerIn.Stats.GetBlended("conjurationmodifierduration");
                modifiersAmount += conjurationmodifier;
                divider++;
            }

            // Example: a light evocation spell with a base of 120 s, generic 1.0, light 1.2 and
            // evocation 1.1 gives 3.3 - 2 = 1.3, so 156 s.
            baseDuration *= (modifiersAmount - divider);

            // Any result under 1 second, including a zero or negative product, is raised to 1.
            if (baseDuration < 1f) return 1f;
            return baseDuration;
        }

        /// <summary>
        /// Damage uses the same essence-plus-school scheme as duration, with the attack-damage
        /// stats in place of the buff-duration ones.
        /// </summary>
        public float CalculateModifiedSpellAttributeDamage(EntityPlayer playerIn, string spellnameIn)
        {
            SpellBase spellbase = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()];
            float baseDamage = 0f;

            if (DravoLor.FullSpellDictionary.ContainsKey(spellnameIn))
            {
                spellbase = DravoLor.FullSpellDictionary[spellnameIn];
                baseDamage = spellbase.Damage;

                // A damage of 0 is returned before any stat is read, so it is never lifted to the
                // floor of 1.
                if (!spellbase.CanUseAttributeModifiers || spellbase.Damage == 0f) return spellbase.Damage;
            }

            // ========

            if (baseDamage == 0) return baseDamage;

            float modifiersAmount = playerIn.Stats.GetBlended("genericmodifierdamage");
            int divider = 0;

            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.light.ToString()))
            {
                float lightattackdamagemodifier = playerIn.Stats.GetBlended("lightattackdamagemodifier");
                modifiersAmount += lightattackdamagemodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
            {
                float neutralattackdamagemodifier = playerIn.Stats.GetBlended("neutralattackdamagemodifier");
                modifiersAmount += neutralattackdamagemodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
            {
                float darkattackdamagemodifier = playerIn.Stats.GetBlended("darkattackdamagemodifier");
                modifiersAmount += darkattackdamagemodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.evocation.ToString()))
            {
                float evocationmodifier = playerIn.Stats.GetBlended("evocationmodifierdamage");
                modifiersAmount += evocationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.alteration.ToString()))
            {
                float alterationmodifier = playerIn.Stats.GetBlended("alterationmodifierdamage");
                modifiersAmount += alterationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.incantation.ToString()))
            {
                float incantationmodifier = playerIn.Stats.GetBlended("incantationmodifierdamage");
                modifiersAmount += incantationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.conjuration.ToString()))
            {
                float conjurationmodifier = playerIn.Stats.GetBlended("conjurationmodifierdamage");
                modifiersAmount += conjurationmodifier;
                divider++;
            }

            // Example: a base of 10 with generic 1.0, dark 1.3 and no matching school gives 2.3 -
            // 1 = 1.3, so 13.
            baseDamage *= (modifiersAmount - divider);

            if (baseDamage < 1f) return 1f;
            return baseDamage;
        }
        /// <summary>
        /// Stats uses the buff-stats modifiers in the same scheme and floors any scaled result at
        /// 0.01, so it never reaches zero.
        /// </summary>
        public float CalculateModifiedSpellAttributeStats(EntityPlayer playerIn, string spellnameIn)
        {
            SpellBase spellbase = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()];
            float basestats = 0f;

            if (DravoLor.FullSpellDictionary.ContainsKey(spellnameIn))
            {
                spellbase = DravoLor.FullSpellDictionary[spellnameIn];
                basestats = spellbase.Stats;

                // A zero base, or a spell that opts out of modifiers, returns its base unchanged.
                if (!spellbase.CanUseAttributeModifiers || spellbase.Stats == 0f) return spellbase.Stats;
            }

            // ========

            if (basestats == 0f) return basestats;

            float modifiersAmount = playerIn.Stats.GetBlended("genericmodifierstats");
            int divider = 0;

            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.light.ToString()))
            {
                float lightbuffstatsmodifier = playerIn.Stats.GetBlended("lightbuffstatsmodifier");
                modifiersAmount += lightbuffstatsmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
            {
                float neutralbuffstatsmodifier = playerIn.Stats.GetBlended("neutralbuffstatsmodifier");
                modifiersAmount += neutralbuffstatsmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
            {
                float darkbuffstatsmodifier = playerIn.Stats.GetBlended("darkbuffstatsmodifier");
                modifiersAmount += darkbuffstatsmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.evocation.ToString()))
            {
                float evocationmodifier = playerIn.Stats.GetBlended("evocationmodifierstats");
                modifiersAmount += evocationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.alteration.ToString()))
            {
                float alterationmodifier = playerIn.Stats.GetBlended("alterationmodifierstats");
                modifiersAmount += alterationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.incantation.ToString()))
            {
                float incantationmodifier = playerIn.Stats.GetBlended("incantationmodifierstats");
                modifiersAmount += incantationmodifier;
                divider++;
            }

            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.conjuration.ToString()))
            {
                float conjurationmodifier = playerIn.Stats.GetBlended("conjurationmodifierstats");
                modifiersAmount += conjurationmodifier;
                divider++;
            }

            // Example: a base of 0.2 with generic 1.0, neutral 0.9 and alteration 1.2 gives 3.1 -
            // 2 = 1.1, so 0.22.
            basestats *= (modifiersAmount - divider);

            if (basestats < 0.01f) return 0.01f;
            return basestats;
        }

        /// <summary>
        /// Calculates how much 'research points' a spell will gain based on its casting count.
        /// </summary>
        /// <param name="world">The world accessor. (The world.)</param>
        /// <param name="expamount">The current cast count of the spell.</param>
        public float CalculateExpSpellTierAmount(IWorldAccessor world, int expamount)
        {
            // The cast count becomes the research amount one to one, so 12 casts grant 12.0.
            float grantedresearch = expamount;

            return grantedresearch;
        }
    }
}
