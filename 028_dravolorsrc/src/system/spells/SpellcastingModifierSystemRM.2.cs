/*
 * Turns a player's blended stat modifiers into modified values for a spell's mana cost, cast time,
 * duration, damage and stats, and renders those values as font-coloured text for display. Each
 * Calculate method reads the spell's base value from DravoLor.FullSpellDictionary. It sums the
 * generic modifier with any school and essence modifiers that match the spell, and subtracts one
 * per matched extra modifier. It then multiplies the base by that factor and clamps the result to
 * a floor. Each Get method calls its Calculate counterpart, compares the result with the base
 * value to pick a colour, and formats it. The class keeps no fields, so results depend only on the
 * arguments, the spell table and the player's stats.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics.Arm;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;


namespace dravolor.src.system.spells
{
    using dravolor.src.system.enums.spells;
    using dravolor.src.system.interfaces;
    using Vintagestory.API.Common;
    using Vintagestory.API.Datastructures;
    using Vintagestory.API.Server;
    using Vintagestory.GameContent;

    /// <summary>
    /// Spellcasting modifier system for dravolor.
    /// This class handles the logic for modifying spell attributes based on the player's stat modifiers.
    /// </summary>
    public class SpellcastingModifierSystemRM
    {


        /// <summary>
        /// Nothing is set up here because the class holds no state of its own.
        /// </summary>
        public SpellcastingModifierSystemRM()
        {
            


        }
        /// <summary>
        /// Builds the mana cost label. The modified cost is compared with the unscaled base cost to
        /// choose the colour. Only afterwards is it multiplied by multiplierIn and formatted with
        /// decimalpointsIn, used as a numeric format string, between the prefix and suffix. For
        /// example, a modified cost of 39 against a base of 46, with multiplier 1 and format "0",
        /// takes the green colour and shows "39".
        /// </summary>
        public string GetModifiedManaCost(EntityPlayer playerIn, string spellnameIn, float multiplierIn, string prefixsymbolIn, string suffixsymbolIn, string decimalpointsIn)
        {
            // The Calculate method returns an int, so this cost has already been truncated and
            // floored at 1 before the comparison below.
            float vi1_manacost = this.CalculateModifiedSpellAttributeManaCost(playerIn, spellnameIn);
            // The base value is looked up by spellnameIn directly, not through the nospell
            // fallback the Calculate methods use. If the entry is null the base stays 0, so any
            // modified cost compares as higher.
            SpellBase spellcheck = DravoLor.FullSpellDictionary[spellnameIn];
            float spellmanacost = 0f;
            if (spellcheck != null)
            {
                spellmanacost = DravoLor.FullSpellDictionary[spellnameIn].ManaCost;
            }
            // Neutral colour for an unchanged cost. At most one of the two checks below can be
            // true and replace it.
            string finalstr = "<font color=\"#e4d9ca\">";
            // Lower is better for mana cost, so a reduced cost is green and an increased cost
            // takes the other colour.
            if (vi1_manacost < spellmanacost)
            {
                 finalstr = "<font color=\"#00ff9b\">"; //good, green       
            }
            if (vi1_manacost > spellmanacost)
            {
                 finalstr = "<font color=\"#ff6a00\">";       
            }
            // The multiplier scales only the displayed number; the colour was already decided on
            // the unscaled value.
            float vi1_finalmanacost = (vi1_manacost * multiplierIn);
            return finalstr + prefixsymbolIn + vi1_finalmanacost.ToString(decimalpointsIn) + suffixsymbolIn + "</font>";
        }

        /// <summary>
        /// Renders the modified cast time as a compact h/m/s string. It is green when shorter than
        /// the base cast time and takes the other colour when longer.
        /// </summary>
        public string GetModifiedCastTime(EntityPlayer playerIn, string spellnameIn)
        {
            float vi1_casttime = this.CalculateModifiedSpellAttributeCastTime(playerIn, spellnameIn);
            // Base cast time for the colour comparison, read straight from the table by name; it
            // stays 0 for a null entry.
            SpellBase spellcheck = DravoLor.FullSpellDictionary[spellnameIn];
            float spellcasttime = 0f;
            if (spellcheck != null)
            {
                spellcasttime = DravoLor.FullSpellDictionary[spellnameIn].CastTime;
            }
            string finalstr = "<font color=\"#e4d9ca\">";
            if (vi1_casttime < spellcasttime)
            {
                finalstr = "<font color=\"#00ff9b\">"; //good, green       
            }
            if (vi1_casttime > spellcasttime)
            {
                finalstr = "<font color=\"#ff6a00\">";
            }
            // Cast times are in seconds. For example, 75.4 becomes 75400 ms, which TimeSpan splits
            // into 1 minute and 15 seconds and prints as "1m 15s"; fractions of a second are
            // dropped.
            float castseconds = vi1_casttime * 1000; //convert to milliseconds
            // Zero or negative times print as "0s" without building a TimeSpan. The Calculate
            // method already clamps modified negatives to 0.
            if (castseconds <= 0)
            {
                return finalstr + "0s</font>"; //no cast time, return 0s
            }

            var vi1_timespan = System.TimeSpan.FromMilliseconds(castseconds);
            // Hours is the TimeSpan's hour component. Above 9 it prints with two digits, for
            // example "10h 05m 03s"; otherwise with one, for example "2h 05m 03s". Minutes and
            // seconds are always zero-padded in the hour forms.
            if (vi1_timespan.Hours > 9)  // more than 9 hours hh:mm:ss
            {
                return finalstr + $"{vi1_timespan.Hours:D2}h {vi1_timespan.Minutes:D2}m {vi1_timespan.Seconds:D2}s</font>";
            }
            else if (vi1_timespan.Hours > 0)  // less than 9 hours h:mm:ss
            {
                return finalstr + $"{vi1_timespan.Hours:D1}h {vi1_timespan.Minutes:D2}m {vi1_timespan.Seconds:D2}s</font>";
            }
            // Both minute branches print the same way, since D1 still shows both digits of 10 or
            // more. A whole number of minutes drops the seconds: 120 s gives "2m" and 75 s gives
            // "1m 15s".
            if (vi1_timespan.Minutes > 9)  // more than 9 minutes mm:ss
            {
                if (vi1_timespan.Seconds > 0)
                {
                    return finalstr + $"{vi1_timespan.Minutes:D1}m {vi1_timespan.Seconds:D2}s</font>";
                }
                else
                {
                    return finalstr + $"{vi1_timespan.Minutes:D1}m</font>";
                }
            }
            else if (vi1_timespan.Minutes > 0)  // less than 9 minutes m:ss
            {
                if (vi1_timespan.Seconds > 0)
                {
                    return finalstr + $"{vi1_timespan.Minutes:D1}m {vi1_timespan.Seconds:D2}s</font>";
                }
                else
                {
                    return finalstr + $"{vi1_timespan.Minutes:D1}m</font>";
                }
            }
            else if (vi1_timespan.Seconds > 9) // more than 9 seconds ss
            {
                return finalstr + $"{vi1_timespan.Seconds:D2}s</font>";
            }
            else // less than 9 seconds s
            {
                return finalstr + $"{vi1_timespan.Seconds:D1}s</font>";
            }
        }
            
        /// <summary>
        /// Uses the same colour choice and time formatting as GetModifiedCastTime, but the colour
        /// test is reversed. A duration longer than the base is green and a shorter one takes the
        /// other colour.
        /// </summary>
        public string GetModifiedDuration(EntityPlayer playerIn, string spellnameIn)
        {
            float vi1_duration = this.CalculateModifiedSpellAttributeDuration(playerIn, spellnameIn);
            // Base duration for the comparison, read directly by name; it stays 0 when the entry
            // is null.
            SpellBase spellcheck = DravoLor.FullSpellDictionary[spellnameIn];

            float spellduration = 0f;
            if (spellcheck != null)
            {
                spellduration = DravoLor.FullSpellDictionary[spellnameIn].Duration;
            }
            string finalstr = "<font color=\"#e4d9ca\">";
            if (vi1_duration > spellduration)
            {
                finalstr = "<font color=\"#00ff9b\">"; //good, green       
            }
            if (vi1_duration < spellduration)
            {
                finalstr = "<font color=\"#ff6a00\">";
            }

            // Durations are in seconds as well. A zero result comes from a base duration of 0, a
            // name missing from the table, or a spell that skips modifiers, because a modified
            // duration is floored at 1.
            float durationseconds = vi1_duration * 1000; //convert to milliseconds
            if (durationseconds <= 0)
            {
                return finalstr + "0s</font>"; //no duration, return 0s
            }

            // The branches below match the cast time formatting: 3725 s gives "1h 02m 05s", 600 s
            // gives "10m", and 9 s gives "9s".
            var vi1_timespan = System.TimeSpan.FromMilliseconds(durationseconds);
            if (vi1_timespan.Hours > 9)  // more than 9 hours hh:mm:ss
            {
                return finalstr + $"{vi1_timespan.Hours:D2}h {vi1_timespan.Minutes:D2}m {vi1_timespan.Seconds:D2}s</font>";
            }
            else if (vi1_timespan.Hours > 0)  // less than 9 hours h:mm:ss
            {
                return finalstr + $"{vi1_timespan.Hours:D1}h {vi1_timespan.Minutes:D2}m {vi1_timespan.Seconds:D2}s</font>";
            }
            if (vi1_timespan.Minutes > 9)  // more than 9 minutes mm:ss
            {
                if (vi1_timespan.Seconds > 0)
                {
                    return finalstr + $"{vi1_timespan.Minutes:D1}m {vi1_timespan.Seconds:D2}s</font>";
                }
                else
                {
                    return finalstr + $"{vi1_timespan.Minutes:D1}m</font>";
                }
            }
            else if (vi1_timespan.Minutes > 0)  // less than 9 minutes m:ss
            {
                if (vi1_timespan.Seconds > 0)
                {
                    return finalstr + $"{vi1_timespan.Minutes:D1}m {vi1_timespan.Seconds:D2}s</font>";
                }
                else
                {
                    return finalstr + $"{vi1_timespan.Minutes:D1}m</font>";
                }

            }
            else if (vi1_timespan.Seconds > 9) // more than 9 seconds ss
            {
                return finalstr + $"{vi1_timespan.Seconds:D2}s</font>";
            }
            else // less than 9 seconds s
            {
                return finalstr + $"{vi1_timespan.Seconds:D1}s</font>";
            }

        }
        /// <summary>
        /// Shows the modified damage, green when above the base damage and in the other colour when
        /// below; equal damage keeps the neutral colour.
        /// </summary>
        public string GetModifiedDamage(EntityPlayer playerIn, string spellnameIn)
        {
            float vi1_damage = this.CalculateModifiedSpellAttributeDamage(playerIn, spellnameIn);
            // Base damage for the comparison, read directly by name; it stays 0 when the entry is
            // null.
            SpellBase spellcheck = DravoLor.FullSpellDictionary[spellnameIn];

            float spelldamage = 0f;
            if (spellcheck != null)
            {
                spelldamage = DravoLor.FullSpellDictionary[spellnameIn].Damage;
            }
            string finalstr = "<font color=\"#e4d9ca\">";
            if (vi1_damage > spelldamage)
            {
                finalstr = "<font color=\"#00ff9b\">"; //good, green       
            }
            if (vi1_damage < spelldamage)
            {
                finalstr = "<font color=\"#ff6a00\">";
            }
            // "0.#" keeps at most one decimal, so 0 prints as "0" and 0.5 as "0.5".
            return finalstr + vi1_damage.ToString("0.#") + "</font>";
        }
            /// <summary>
            /// Returns the modified spell stats as text, coloured by whether they are higher or lower than the spell's base stats.
            /// </summary>
        public string GetModifiedStats(EntityPlayer playerIn, string spellnameIn, float multiplierIn, string prefixsymbolIn, string suffixsymbolIn, string decimalpointsIn)
        {
            // Works like GetModifiedManaCost, but higher is better, so stats above the base are
            // green. The multiplier and format affect only the display: a stats value of 1.2 with
            // multiplier 100, format "0" and suffix "%" shows "120%".
            float vi1_stats = this.CalculateModifiedSpellAttributeStats(playerIn, spellnameIn);
            // Base stats for the comparison, read directly by name; it stays 0 when the entry is
            // null.
            SpellBase spellcheck = DravoLor.FullSpellDictionary[spellnameIn];
            float spellstats = 0f;
            if (spellcheck != null) 
            { 
                spellstats = DravoLor.FullSpellDictionary[spellnameIn].Stats; 
            }
            string finalstr = "<font color=\"#e4d9ca\">";
            if (vi1_stats > spellstats)
            {    
                finalstr = "<font color=\"#00ff9b\">"; //good, green       
            }
            if (vi1_stats < spellstats)
            {      
                finalstr = "<font color=\"#ff6a00\">";       
            }      
            float vi1_finalstats = (vi1_stats * multiplierIn);
            return finalstr + prefixsymbolIn + vi1_finalstats.ToString(decimalpointsIn) + suffixsymbolIn + "</font>";
        }

        /// <summary>
        /// Returns the mana cost as an int after applying the generic mana-cost modifier and the
        /// one for the spell's school. A name missing from the table keeps the working cost at 1
        /// and returns 1. A spell that cannot use modifiers, or whose base cost is exactly 1,
        /// returns its base cost unchanged.
        /// </summary>
        public int CalculateModifiedSpellAttributeManaCost(EntityPlayer playerIn, string spellnameIn)
        {
            // The nospell entry is only a placeholder. For an unknown name the cost stays 1 and
            // the method returns before the placeholder's school is read.
            SpellBase spellcheck = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()];
            float manacostspell = 1;
            if (DravoLor.FullSpellDictionary.ContainsKey(spellnameIn) == true)
            {
                spellcheck = DravoLor.FullSpellDictionary[spellnameIn];
                manacostspell = spellcheck.ManaCost;
                if (spellcheck.CanUseAttributeModifiers == false || spellcheck.ManaCost == 1) // cannot be 0 mana cost since it would be free which isn't allowed. No spell can be free to cast in this mod.
                {
                    return spellcheck.ManaCost;
                }
            }
            if (manacostspell == 1)
            {
                return (int)manacostspell;
            }
            // The generic modifier is always included. Each matching school block adds its own
            // blended value and adds one to the denominator.
            float vsm1_blendedmanacost = playerIn.Stats.GetBlended("genericmodifiermanacost");
            int vsm1_manacostdenominatior = 0; //to remove 1 since it is the base penalty/modifier for the stats which every player starts out as. If not done this way then can't get above 1.0f

            //School Modifiers
            if (spellcheck.School.Equals(ESpellSchool.evocation.ToString()))
            {
                // School strings are compared exactly against the enum names, so at most one of
                // these four blocks runs. A school such as none adds nothing, and the factor is
                // then the generic value alone.
                float vsm1_blendedmanacostevocation = playerIn.Stats.GetBlended("evocationmodifiermanacost");
                vsm1_blendedmanacost += vsm1_blendedmanacostevocation;
                vsm1_manacostdenominatior++;
            }
            if (spellcheck.School.Equals(ESpellSchool.alteration.ToString()))
            {
                float vsm1_blendedmanacostalteration = playerIn.Stats.GetBlended("alterationmodifiermanacost");
                vsm1_blendedmanacost += vsm1_blendedmanacostalteration;
                vsm1_manacostdenominatior++;
            }
            if (spellcheck.School.Equals(ESpellSchool.incantation.ToString()))
            {
                float vsm1_blendedmanacostincantation = playerIn.Stats.GetBlended("incantationmodifiermanacost");
                vsm1_blendedmanacost += vsm1_blendedmanacostincantation;
                vsm1_manacostdenominatior++;
            }
            if (spellcheck.School.Equals(ESpellSchool.conjuration.ToString()))
            {
                float vsm1_blendedmanacostconjuration = playerIn.Stats.GetBlended("conjurationmodifiermanacost");
                vsm1_blendedmanacost += vsm1_blendedmanacostconjuration;
                vsm1_manacostdenominatior++;
            }

            // Worked example: base cost 46, generic 0.9 and evocation 0.95 give 46 × (1.85 − 1) =
            // 39.1, which later becomes 39. With both modifiers at 1 the factor is exactly 1 and
            // the cost is unchanged.
            manacostspell *= vsm1_blendedmanacost - vsm1_manacostdenominatior;
            if (manacostspell < 1)
            {
                return 1; // cannot be 0 mana cost since it would be free which isn't allowed. No spell can be free to cast in this mod.
            }
            // The cast drops the fraction, so 39.9 becomes 39.
            return (int)manacostspell;
        }
        /// <summary>
        /// NOTE: stats.blended("whatever") returns a value + 1, 0 results being 1 in output, so we have to subtract the total number of modifiers used from the total time, in addition to subtracting multiplier which starts at 1. 
        /// </summary>
        public float CalculateModifiedSpellAttributeCastTime(EntityPlayer playerIn, string spellnameIn)
        {
            // The fallback mirrors the mana cost method: an unknown name keeps castspell at 1 and
            // returns 1. So the direct lookups by spellnameIn further down only run for names that
            // exist in the table.
            SpellBase spellcheck = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()];
            float castspell = 1;
            if (DravoLor.FullSpellDictionary.ContainsKey(spellnameIn) == true)
            {
                spellcheck = DravoLor.FullSpellDictionary[spellnameIn];
                castspell = spellcheck.CastTime;
                // A base cast time of exactly 1 is returned unmodified, as is the base of any
                // spell with CanUseAttributeModifiers false.
                if (spellcheck.CanUseAttributeModifiers == false || spellcheck.CastTime == 1)
                {
                    return spellcheck.CastTime;
                }
            }
            if (castspell == 1)
            {
                return castspell;
            }
            float vsm1_blendedcasttime = playerIn.Stats.GetBlended("genericmodifiercasttime");
            int vsm1_castdenominatior = 0; //to remove 1 since it is the base penalty/modifier for the stats which every player starts out as. If not done this way then can't get above 1.0f
            //School Modifiers
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.evocation.ToString()))
            {
                // Only school modifiers apply to cast time; essence type is not consulted here,
                // unlike duration, damage and stats.
                float vsm1_blendedcasttimeevocation = playerIn.Stats.GetBlended("evocationmodifiercasttime");
                vsm1_blendedcasttime += vsm1_blendedcasttimeevocation;
                vsm1_castdenominatior++;
            }
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.alteration.ToString()))
            {
                float vsm1_blendedcasttimealteration = playerIn.Stats.GetBlended("alterationmodifiercasttime");
                vsm1_blendedcasttime += vsm1_blendedcasttimealteration;
                vsm1_castdenominatior++;
            }
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.incantation.ToString()))
            {
                float vsm1_blendedcasttimeincantation = playerIn.Stats.GetBlended("incantationmodifiercasttime");
                vsm1_blendedcasttime += vsm1_blendedcasttimeincantation;
                vsm1_castdenominatior++;
            }
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.conjuration.ToString()))
            {
                float vsm1_blendedcasttimeconjuration = playerIn.Stats.GetBlended("conjurationmodifiercasttime");
                vsm1_blendedcasttime += vsm1_blendedcasttimeconjuration;
                vsm1_castdenominatior++;
            }
            // Example: cast time 10, generic 0.8 and alteration 0.9 give 10 × (1.7 − 1) = 7
            // seconds.
            castspell *= vsm1_blendedcasttime - vsm1_castdenominatior;
            // Unlike the other attributes the floor is 0, so a large enough reduction makes a cast
            // instant, which GetModifiedCastTime then shows as "0s".
            if (castspell < 0)
            {
                return 0;
            }
            return castspell;
        }
        /// <summary>
        /// Same as CalculateModifiedSpellAttributeCastTime except from just the casttimeIn/spell base. Used for spell placedown which acts differently from normal spells.
        /// </summary>
        public float CalculateModifiedSpellAttributeCastTime(EntityPlayer playerIn, float casttimeIn)
        {
            SpellBase spellcheck = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()];
            float castspell = casttimeIn;
            
            // A cast time of exactly 1 is returned unchanged, matching the string overload.
            if (castspell == 1)
            {
                return castspell;
            }
            // Only the generic cast-time modifier applies here. No school block adds to the
            // denominator, so it stays 0 and the factor is the blended value itself: 4 × 0.75 = 3.
            float vsm1_blendedcasttime = playerIn.Stats.GetBlended("genericmodifiercasttime");
            int vsm1_castdenominatior = 0; //to remove 1 since it is the base penalty/modifier for the stats which every player starts out as. If not done this way then can't get above 1.0f

            castspell *= vsm1_blendedcasttime - vsm1_castdenominatior;
            if (castspell < 0)
            {
                return 0;
            }
            return castspell;
        }
        /// <summary>
        /// Duration combines an essence-type modifier (light, neutral or dark) with a school
        /// modifier, each adding one to the denominator. Unknown names return 0. Spells with a base
        /// duration of 0, or without modifier support, return their base duration.
        /// </summary>
        public float CalculateModifiedSpellAttributeDuration(EntityPlayer playerIn, string spellnameIn)
        {
            SpellBase spellcheck = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()];
            float durationspell = 0;
            if (DravoLor.FullSpellDictionary.ContainsKey(spellnameIn) == true)
            {
                spellcheck = DravoLor.FullSpellDictionary[spellnameIn];
                durationspell = spellcheck.Duration;
                    
                    
                if (spellcheck.CanUseAttributeModifiers == false || spellcheck.Duration == 0)
                {
                    return spellcheck.Duration;
                }
            }
            if (durationspell == 0)
            {
                return durationspell;
            }
            float vsm1_blendedduration = playerIn.Stats.GetBlended("genericmodifierduration");
            int vsm1_durationdenominatior = 0; //to remove 1 since it is the base penalty/modifier for the stats which every player starts out as. If not done this way then can't get above 1.0f
            // EssenceType and School each equal at most one enum name, so at most one essence
            // block and one school block match and the denominator ends between 0 and 2.
            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.light.ToString()))
            {
                 float vsm1_blendedmodifierdurationlight = playerIn.Stats.GetBlended("lightbuffdurationmodifier");
                 vsm1_blendedduration += vsm1_blendedmodifierdurationlight;
                 vsm1_durationdenominatior++;
                    
            }
            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
            {
                 float vsm1_blendedmodifierdurationneutral = playerIn.Stats.GetBlended("neutralbuffdurationmodifier");
                 vsm1_blendedduration += vsm1_blendedmodifierdurationneutral;
                 vsm1_durationdenominatior++;
                    
            }
            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
            {
                 float vsm1_blendedmodifierdurationdark = playerIn.Stats.GetBlended("darkbuffdurationmodifier");
                 vsm1_blendedduration += vsm1_blendedmodifierdurationdark;
                 vsm1_durationdenominatior++;
                    
            }
            //School Modifiers
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.evocation.ToString()))
            {
                float vsm1_blendedcasttimeevocation = playerIn.Stats.GetBlended("evocationmodifierduration");
                vsm1_blendedduration += vsm1_blendedcasttimeevocation;
                vsm1_durationdenominatior++;
            }
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.alteration.ToString()))
            {
                float vsm1_blendedcasttimealteration = playerIn.Stats.GetBlended("alterationmodifierduration");
                vsm1_blendedduration += vsm1_blendedcasttimealteration;
                vsm1_durationdenominatior++;
            }
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.incantation.ToString()))
            {
                float vsm1_blendedcasttimeincantation = playerIn.Stats.GetBlended("incantationmodifierduration");
                vsm1_blendedduration += vsm1_blendedcasttimeincantation;
                vsm1_durationdenominatior++;
                
            }
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.conjuration.ToString()))
            {
                float vsm1_blendedcasttimeconjuration = playerIn.Stats.GetBlended("conjurationmodifierduration");
                vsm1_blendedduration += vsm1_blendedcasttimeconjuration;
                vsm1_durationdenominatior++;
                    
            }
            // Example: duration 120, generic 1.1, dark 1.0 and conjuration 1.2 give 120 × (3.3 −
            // 2) = 156 seconds.
            durationspell *= vsm1_blendedduration - vsm1_durationdenominatior;
            // A modified duration never drops below 1 second, however low the blended modifiers
            // are.
            if (durationspell < 1)
            {
                return 1;
            }
            return durationspell;
        }

        /// <summary>
        /// Follows the same steps as the duration method, using the essence attack-damage modifiers
        /// and the school damage modifiers. A result below 1 is raised to 1; unknown names and
        /// zero-damage spells return 0.
        /// </summary>
        public float CalculateModifiedSpellAttributeDamage(EntityPlayer playerIn, string spellnameIn)
        {
            SpellBase spellcheck = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()];
            float damagespell = 0;
            if (DravoLor.FullSpellDictionary.ContainsKey(spellnameIn) == true)
            {
                spellcheck = DravoLor.FullSpellDictionary[spellnameIn];
                damagespell = spellcheck.Damage;

                if (spellcheck.CanUseAttributeModifiers == false || spellcheck.Damage == 0)
                {
                    return spellcheck.Damage;
                }
            }
            if (damagespell == 0)
            {
                return damagespell;
            }
            float vsm1_blendeddamage = playerIn.Stats.GetBlended("genericmodifierdamage");
            int vsm1_damagedenominatior = 0; //to remove 1 since it is the base penalty/modifier for the stats which every player starts out as. If not done this way then can't get above 1.0f
            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.light.ToString()))
            {
                float vsm1_blendedelementdamagelight = playerIn.Stats.GetBlended("lightattackdamagemodifier");
                vsm1_blendeddamage += vsm1_blendedelementdamagelight;
                vsm1_damagedenominatior++;

            }
            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
            {
                float vsm1_blendedelementdamageneutral = playerIn.Stats.GetBlended("neutralattackdamagemodifier");
                vsm1_blendeddamage += vsm1_blendedelementdamageneutral;
                vsm1_damagedenominatior++;

            }
            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
            {
                float vsm1_blendedelementdamagedark = playerIn.Stats.GetBlended("darkattackdamagemodifier");
                vsm1_blendeddamage += vsm1_blendedelementdamagedark;
                vsm1_damagedenominatior++;

            }
            //School Modifiers
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.evocation.ToString()))
            {
                float vsm1_blendedschooldamageevocation = playerIn.Stats.GetBlended("evocationmodifierdamage");
                vsm1_blendeddamage += vsm1_blendedschooldamageevocation;
                vsm1_damagedenominatior++;
            }
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.alteration.ToString()))
            {
                float vsm1_blendedschooldamagealteration = playerIn.Stats.GetBlended("alterationmodifierdamage");
                vsm1_blendeddamage += vsm1_blendedschooldamagealteration;
                vsm1_damagedenominatior++;
            }
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.incantation.ToString()))
            {
                float vsm1_blendedschooldamageincantation = playerIn.Stats.GetBlended("incantationmodifierdamage");
                vsm1_blendeddamage += vsm1_blendedschooldamageincantation;
                vsm1_damagedenominatior++;

            }
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.conjuration.ToString()))
            {
                float vsm1_blendedschooldamageconjuration = playerIn.Stats.GetBlended("conjurationmodifierdamage");
                vsm1_blendeddamage += vsm1_blendedschooldamageconjuration;
                vsm1_damagedenominatior++;

            }
            // Example: damage 8, generic 1.0, light 1.25 and evocation 1.0 give 8 × (3.25 − 2) =
            // 10.
            damagespell *= vsm1_blendeddamage - vsm1_damagedenominatior;
            // Any spell with non-zero base damage that uses modifiers keeps at least 1 damage.
            if (damagespell < 1)
            {
                return 1;
            }
            return damagespell;
        }
        /// <summary>
        /// Follows the same steps with the essence buff-stats and school stats modifiers. The floor
        /// is 0.01 instead of 1, so values below 1 are kept down to 0.01.
        /// </summary>
        public float CalculateModifiedSpellAttributeStats(EntityPlayer playerIn, string spellnameIn)
        {
            SpellBase spellcheck = DravoLor.FullSpellDictionary[ESpellNames.nospell.ToString()];
            float statsspell = 0;
            if (DravoLor.FullSpellDictionary.ContainsKey(spellnameIn) == true)
            {
                spellcheck = DravoLor.FullSpellDictionary[spellnameIn];
                statsspell = spellcheck.Stats;


                if (spellcheck.CanUseAttributeModifiers == false || spellcheck.Stats == 0)
                {
                    return spellcheck.Stats;
                }
            }
            if (statsspell == 0)
            {
                return statsspell;
            }
            float vsm1_blendedstats = playerIn.Stats.GetBlended("genericmodifierstats");
            int vsm1_statsdenominatior = 0; //to remove 1 since it is the base penalty/modifier for the stats which every player starts out as. If not done this way then can't get above 1.0f

            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.light.ToString()))
            {
                float vsm1_blendedmodifierstatslight = playerIn.Stats.GetBlended("lightbuffstatsmodifier");
                vsm1_blendedstats += vsm1_blendedmodifierstatslight;
                vsm1_statsdenominatior++;

            }
            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
            {
                float vsm1_blendedmodifierstatsneutral = playerIn.Stats.GetBlended("neutralbuffstatsmodifier");
                vsm1_blendedstats += vsm1_blendedmodifierstatsneutral;
                vsm1_statsdenominatior++;

            }
            if (DravoLor.FullSpellDictionary[spellnameIn].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
            {
                float vsm1_blendedmodifierstatsdark = playerIn.Stats.GetBlended("darkbuffstatsmodifier");
                vsm1_blendedstats += vsm1_blendedmodifierstatsdark;
                vsm1_statsdenominatior++;

            }
            //School Modifiers
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.evocation.ToString()))
            {
                float vsm1_blendedschoolstatsevocation = playerIn.Stats.GetBlended("evocationmodifierstats");
                vsm1_blendedstats += vsm1_blendedschoolstatsevocation;
                vsm1_statsdenominatior++;
            }
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.alteration.ToString()))
            {
                float vsm1_blendedschoolstatsalteration = playerIn.Stats.GetBlended("alterationmodifierstats");
                vsm1_blendedstats += vsm1_blendedschoolstatsalteration;
                vsm1_statsdenominatior++;
            }
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.incantation.ToString()))
            {
                float vsm1_blendedschoolstatsincantation = playerIn.Stats.GetBlended("incantationmodifierstats");
                vsm1_blendedstats += vsm1_blendedschoolstatsincantation;
                vsm1_statsdenominatior++;

            }
            if (DravoLor.FullSpellDictionary[spellnameIn].School.Equals(ESpellSchool.conjuration.ToString()))
            {
                float vsm1_blendedschoolstatsconjuration = playerIn.Stats.GetBlended("conjurationmodifierstats");
                vsm1_blendedstats += vsm1_blendedschoolstatsconjuration;
                vsm1_statsdenominatior++;

            }
            // Example: stats 1.5, generic 1.0 and neutral 1.2 give 1.5 × (2.2 − 1) = 1.8.
            statsspell *= vsm1_blendedstats - vsm1_statsdenominatior;
            if (statsspell < 0.01f)
            {
                return 0.01f; // cannot be 0 speed stat
            }
            return statsspell;
        }

        /// <summary>
        /// Returns the experience amount unchanged, converted to a float.
        /// </summary>
        public float CalculateExpSpellTierAmount(IWorldAccessor world, int expamount)
        {
            float addativeexpgain = expamount;
            return addativeexpgain;
        }

    }
}
