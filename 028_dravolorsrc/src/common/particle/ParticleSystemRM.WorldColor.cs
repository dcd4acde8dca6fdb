/*
 * Turns a colour preset name into random red, green, blue and alpha values on a spell particle,
 * drawing every channel from the world's shared random generator. The one method compares the
 * incoming string with the name of each EParticleSpellColors member in turn, and the branch whose
 * name matches writes all four channels. Most colour families reuse one RGB recipe across three
 * alpha bands: opaque (220 to 254), semi-transparent (110 to 144) and transparent (20 to 54). A
 * matching branch draws four values in red, green, blue, alpha order, so every call also moves the
 * world's random sequence forward.
 */
using dravolor.src.client.particle.spelleffect.buff;
using dravolor.src.system.enums;
using Vintagestory.API.Common;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// The preset arrives as a string, and string.Equals compares it ordinally and
        /// case-sensitively with the enum member name, so "Red" or "red " match nothing. A null
        /// colorIn throws on the first Equals call. A name that matches no member passes every
        /// branch and leaves the particle's colours unchanged. The ifs are not chained with else,
        /// but enum member names are unique, so at most one branch fires, and every remaining
        /// comparison still runs after it.
        /// </summary>
        private void SetColor_ParticleSpellEffectCustom(IWorldAccessor worldIn, ParticleSpellEffectBase particleIn, string colorIn)
        {
            // ----------------------------
            // red Colors
            if (colorIn.Equals(EParticleSpellColors.red.ToString()))
            {
                // Next(n) returns 0 to n-1, so 230 + Next(25) gives 230 to 254. A draw of 7, for
                // example, makes red 237.
                particleIn.RedColor = 230 + worldIn.Rand.Next(25);
                // Green and blue stay at 0 to 24, which keeps the result a strong red rather than
                // pink or orange.
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                // 220 + Next(35) spans 220 to 254, the opaque alpha band that every plain-named
                // preset below reuses.
                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            // Same RGB recipe as red, and only the alpha band differs, so changing the red hue
            // means editing all three red branches alike.
            if (colorIn.Equals(EParticleSpellColors.redsemitransparent.ToString()))
            {
                particleIn.RedColor = 230 + worldIn.Rand.Next(25);
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                // 110 + Next(35) gives 110 to 144, about half opacity, the band shared by every
                // semitransparent preset.
                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            // Third red variant: same channels, with the faintest alpha band.
            if (colorIn.Equals(EParticleSpellColors.redtransparent.ToString()))
            {
                particleIn.RedColor = 230 + worldIn.Rand.Next(25);
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                // 20 + Next(35) gives 20 to 54, the band shared by every transparent preset. A
                // draw of 0 leaves alpha at 20, so these particles never become fully invisible.
                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // The dark variants lower only the dominant channel's offset and keep the same 25-wide
            // spread.
            if (colorIn.Equals(EParticleSpellColors.darkred.ToString()))
            {
                // Red drops to 70 to 94 while green and blue keep 0 to 24, so the particle stays
                // clearly red at about a third of the brightness.
                particleIn.RedColor = 70 + worldIn.Rand.Next(25);
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            // Dark red at the semi-transparent alpha of 110 to 144.
            if (colorIn.Equals(EParticleSpellColors.darkredsemitransparent.ToString()))
            {
                particleIn.RedColor = 70 + worldIn.Rand.Next(25);
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            // Dark red at the faint alpha of 20 to 54.
            if (colorIn.Equals(EParticleSpellColors.darkredtransparent.ToString()))
            {
                particleIn.RedColor = 70 + worldIn.Rand.Next(25);
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // orange Colors
            if (colorIn.Equals(EParticleSpellColors.orange.ToString()))
            {
                // Red 230 to 254 plus green 165 to 189 gives orange. Draws of 10 and 4, for
                // example, give red 240 and green 169, with blue 0 to 24.
                particleIn.RedColor = 230 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 165 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            // Orange recipe with the semi-transparent alpha band.
            if (colorIn.Equals(EParticleSpellColors.orangesemitransparent.ToString()))
            {
                particleIn.RedColor = 230 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 165 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            // Orange recipe with the transparent alpha band.
            if (colorIn.Equals(EParticleSpellColors.orangetransparent.ToString()))
            {
                particleIn.RedColor = 230 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 165 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // Dark orange keeps the red-above-green order of orange at lower values.
            if (colorIn.Equals(EParticleSpellColors.darkorange.ToString()))
            {
                // Red 100 to 124 and green 70 to 94, so red always exceeds green by at least 6
                // (100 minus 94).
                particleIn.RedColor = 100 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 70 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            // Dark orange recipe at semi-transparent alpha.
            if (colorIn.Equals(EParticleSpellColors.darkorangesemitransparent.ToString()))
            {
                particleIn.RedColor = 100 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 70 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            // Dark orange recipe at transparent alpha.
            if (colorIn.Equals(EParticleSpellColors.darkorangetransparent.ToString()))
            {
                particleIn.RedColor = 100 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 70 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // purple. Colors
            if (colorIn.Equals(EParticleSpellColors.purplerainbow.ToString()))
            {
                // Red and green each draw from 120 to 174, a 55-wide band more than twice as wide
                // as most presets, so neighbouring particles differ visibly in tint.
                particleIn.RedColor = 120 + worldIn.Rand.Next(55);
                particleIn.GreenColor = 120 + worldIn.Rand.Next(55);
                particleIn.BlueColor = 120 + worldIn.Rand.Next(135);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            // Same purplerainbow channel draws, with alpha 110 to 144.
            if (colorIn.Equals(EParticleSpellColors.purplerainbowsemitransparent.ToString()))
            {
                particleIn.RedColor = 120 + worldIn.Rand.Next(55);
                particleIn.GreenColor = 120 + worldIn.Rand.Next(55);
                particleIn.BlueColor = 120 + worldIn.Rand.Next(135);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            // Same purplerainbow channel draws, with alpha 20 to 54.
            if (colorIn.Equals(EParticleSpellColors.purplerainbowtransparent.ToString()))
            {
                particleIn.RedColor = 120 + worldIn.Rand.Next(55);
                particleIn.GreenColor = 120 + worldIn.Rand.Next(55);
                particleIn.BlueColor = 120 + worldIn.Rand.Next(135);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // yellow. Colors
            if (colorIn.Equals(EParticleSpellColors.yellow.ToString()))
            {
                // Red and green both span 230 to 254 with blue near zero. The two draws are
                // independent, so a particle can lean slightly orange (red 254, green 230) or
                // slightly lime (red 230, green 254).
                particleIn.RedColor = 230 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 230 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            // Yellow at semi-transparent alpha.
            if (colorIn.Equals(EParticleSpellColors.yellowsemitransparent.ToString()))
            {
                particleIn.RedColor = 230 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 230 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            // Yellow at transparent alpha.
            if (colorIn.Equals(EParticleSpellColors.yellowtransparent.ToString()))
            {
                particleIn.RedColor = 230 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 230 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // green Colors
            if (colorIn.Equals(EParticleSpellColors.green.ToString()))
            {
                // Green is the only high channel here, at 230 to 254, with red and blue held at 0
                // to 24.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 230 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.greensemitransparent.ToString()))
            {
                // Green recipe with alpha 110 to 144.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 230 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.greentransparent.ToString()))
            {
                // Green recipe with alpha 20 to 54.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 230 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.darkgreen.ToString()))
            {
                // Dark green lowers only green, to 70 to 94, mirroring dark red.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 70 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.darkgreensemitransparent.ToString()))
            {
                // Dark green at semi-transparent alpha.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 70 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.darkgreentransparent.ToString()))
            {
                // Dark green at transparent alpha.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 70 + worldIn.Rand.Next(25);
                particleIn.BlueColor = worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // blue Colors
            if (colorIn.Equals(EParticleSpellColors.blue.ToString()))
            {
                // Blue 230 to 254 is the only high channel, and red and green stay at 0 to 24.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = 230 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.bluesemitransparent.ToString()))
            {
                // Blue with half-opaque alpha.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = 230 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.bluetransparent.ToString()))
            {
                // Blue with faint alpha.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = 230 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // purple. Colors
            if (colorIn.Equals(EParticleSpellColors.purple.ToString()))
            {
                // Red and blue each span 128 to 152 with green at 0 to 24. Because red and blue
                // are drawn separately, the tint drifts between magenta and violet from one
                // particle to the next.
                particleIn.RedColor = 128 + worldIn.Rand.Next(25);
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = 128 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.purplesemitransparent.ToString()))
            {
                // Purple recipe at semi-transparent alpha.
                particleIn.RedColor = 128 + worldIn.Rand.Next(25);
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = 128 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.purpletransparent.ToString()))
            {
                // Purple recipe at transparent alpha.
                particleIn.RedColor = 128 + worldIn.Rand.Next(25);
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = 128 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.darkpurple.ToString()))
            {
                // Red uses Next(5), so only 50 to 54, while blue spans 75 to 99, and blue always
                // exceeds red by at least 21 (75 minus 54), which keeps the tone blue-leaning.
                particleIn.RedColor = 50 + worldIn.Rand.Next(5);
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = 75 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.darkpurplesemitransparent.ToString()))
            {
                // Dark purple at alpha 110 to 144.
                particleIn.RedColor = 50 + worldIn.Rand.Next(5);
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = 75 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.darkpurpletransparent.ToString()))
            {
                // Dark purple at alpha 20 to 54.
                particleIn.RedColor = 50 + worldIn.Rand.Next(5);
                particleIn.GreenColor = worldIn.Rand.Next(25);
                particleIn.BlueColor = 75 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // cyan Colors
            if (colorIn.Equals(EParticleSpellColors.cyan.ToString()))
            {
                // Green and blue both span 230 to 254 with red near zero, which gives a bright
                // cyan.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 230 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 230 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.cyansemitransparent.ToString()))
            {
                // Cyan recipe with semi-transparent alpha.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 230 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 230 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.cyantransparent.ToString()))
            {
                // Cyan recipe with transparent alpha.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 230 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 230 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // teal Colors
            if (colorIn.Equals(EParticleSpellColors.teal.ToString()))
            {
                // Teal is cyan with green and blue lowered to 170 to 194, so its hue matches cyan
                // at a lower brightness.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 170 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 170 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.tealsemitransparent.ToString()))
            {
                // Teal at semi-transparent alpha.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 170 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 170 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.tealtransparent.ToString()))
            {
                // Teal at transparent alpha.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 170 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 170 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // brown Colors
            if (colorIn.Equals(EParticleSpellColors.brown.ToString()))
            {
                // Each channel has its own offset (165, 105 and 40) but the same 25-wide spread.
                // Draws of 0, 0 and 0, for example, give 165, 105 and 40, and the highest possible
                // draws give 189, 129 and 64.
                particleIn.RedColor = 165 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 105 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 40 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.brownsemitransparent.ToString()))
            {
                // Brown recipe at alpha 110 to 144.
                particleIn.RedColor = 165 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 105 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 40 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.browntransparent.ToString()))
            {
                // Brown recipe at alpha 20 to 54.
                particleIn.RedColor = 165 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 105 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 40 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.darkbrown.ToString()))
            {
                // Dark brown offsets (105, 55, 20) give channels of 105 to 129, 55 to 79 and 20 to
                // 44, darker than brown on every channel.
                particleIn.RedColor = 105 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 55 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 20 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.darkbrownsemitransparent.ToString()))
            {
                // Dark brown at semi-transparent alpha.
                particleIn.RedColor = 105 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 55 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 20 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.darkbrowntransparent.ToString()))
            {
                // Dark brown at transparent alpha.
                particleIn.RedColor = 105 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 55 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 20 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // lightgray Colors
            if (colorIn.Equals(EParticleSpellColors.lightgray.ToString()))
            {
                // Each channel draws separately from 200 to 224, so a particle can carry a faint
                // tint, for example 224, 200 and 212, instead of an exact grey.
                particleIn.RedColor = 200 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 200 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 200 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.lightgraysemitransparent.ToString()))
            {
                // Light grey at semi-transparent alpha.
                particleIn.RedColor = 200 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 200 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 200 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.lightgraytransparent.ToString()))
            {
                // Light grey at transparent alpha.
                particleIn.RedColor = 200 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 200 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 200 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // white Colors
            if (colorIn.Equals(EParticleSpellColors.white.ToString()))
            {
                // All three channels span 230 to 254, brighter than light grey's 200 to 224.
                particleIn.RedColor = 230 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 230 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 230 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.whitesemitransparent.ToString()))
            {
                // White at half-opaque alpha.
                particleIn.RedColor = 230 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 230 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 230 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.whitetransparent.ToString()))
            {
                // White at faint alpha.
                particleIn.RedColor = 230 + worldIn.Rand.Next(25);
                particleIn.GreenColor = 230 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 230 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // black Colors
            if (colorIn.Equals(EParticleSpellColors.black.ToString()))
            {
                // Next(5) keeps each channel at 0 to 4, a far tighter spread than the 25-wide
                // draws used elsewhere, so black particles stay almost exactly black.
                particleIn.RedColor = worldIn.Rand.Next(5);
                particleIn.GreenColor = worldIn.Rand.Next(5);
                particleIn.BlueColor = worldIn.Rand.Next(5);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.blacksemitransparent.ToString()))
            {
                // Black at alpha 110 to 144.
                particleIn.RedColor = worldIn.Rand.Next(5);
                particleIn.GreenColor = worldIn.Rand.Next(5);
                particleIn.BlueColor = worldIn.Rand.Next(5);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.blacktransparent.ToString()))
            {
                // Black at alpha 20 to 54.
                particleIn.RedColor = worldIn.Rand.Next(5);
                particleIn.GreenColor = worldIn.Rand.Next(5);
                particleIn.BlueColor = worldIn.Rand.Next(5);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // water Colors
            if (colorIn.Equals(EParticleSpellColors.water.ToString()))
            {
                // Red 0 to 24, green 110 to 134 and blue 168 to 192 give a blue with a green lean.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 110 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 168 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.watersemitransparent.ToString()))
            {
                // Water recipe with semi-transparent alpha.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 110 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 168 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.watertransparent.ToString()))
            {
                // Water recipe with transparent alpha.
                particleIn.RedColor = worldIn.Rand.Next(25);
                particleIn.GreenColor = 110 + worldIn.Rand.Next(25);
                particleIn.BlueColor = 168 + worldIn.Rand.Next(25);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // conjuration Colors
            if (colorIn.Equals(EParticleSpellColors.conjuration1.ToString()))
            {
                // Only an opaque conjuration1 branch exists, so the semitransparent or transparent
                // suffixes match nothing here. Red 150 to 249, green 50 to 249 and blue 50 to 149
                // make this the widest-ranging preset. Draws of 0, 199 and 0, for example, give
                // 150, 249 and 50.
                particleIn.RedColor = 150 + worldIn.Rand.Next(100);
                particleIn.GreenColor = 50 + worldIn.Rand.Next(200);
                particleIn.BlueColor = 50 + worldIn.Rand.Next(100);

                // Standard opaque alpha band, 220 to 254.
                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // rainbow Colors
            if (colorIn.Equals(EParticleSpellColors.rainbow.ToString()))
            {
                // Each channel is drawn on its own from 100 to 204, so every particle gets its own
                // mid-bright random colour, and the mix of particles produces the multicoloured
                // look.
                particleIn.RedColor = 100 + worldIn.Rand.Next(105);
                particleIn.GreenColor = 100 + worldIn.Rand.Next(105);
                particleIn.BlueColor = 100 + worldIn.Rand.Next(105);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.rainbowsemitransparent.ToString()))
            {
                // Rainbow channels at semi-transparent alpha.
                particleIn.RedColor = 100 + worldIn.Rand.Next(105);
                particleIn.GreenColor = 100 + worldIn.Rand.Next(105);
                particleIn.BlueColor = 100 + worldIn.Rand.Next(105);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.rainbowtransparent.ToString()))
            {
                // Rainbow channels at transparent alpha.
                particleIn.RedColor = 100 + worldIn.Rand.Next(105);
                particleIn.GreenColor = 100 + worldIn.Rand.Next(105);
                particleIn.BlueColor = 100 + worldIn.Rand.Next(105);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // darkrainbow Colors
            if (colorIn.Equals(EParticleSpellColors.darkrainbow.ToString()))
            {
                // Same 105-wide spread as rainbow shifted down by 50, so each channel spans 50 to
                // 154.
                particleIn.RedColor = 50 + worldIn.Rand.Next(105);
                particleIn.GreenColor = 50 + worldIn.Rand.Next(105);
                particleIn.BlueColor = 50 + worldIn.Rand.Next(105);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.darkrainbowsemitransparent.ToString()))
            {
                // Dark rainbow at alpha 110 to 144.
                particleIn.RedColor = 50 + worldIn.Rand.Next(105);
                particleIn.GreenColor = 50 + worldIn.Rand.Next(105);
                particleIn.BlueColor = 50 + worldIn.Rand.Next(105);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.darkrainbowtransparent.ToString()))
            {
                // Dark rainbow at alpha 20 to 54.
                particleIn.RedColor = 50 + worldIn.Rand.Next(105);
                particleIn.GreenColor = 50 + worldIn.Rand.Next(105);
                particleIn.BlueColor = 50 + worldIn.Rand.Next(105);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // auratier Colors
            if (colorIn.Equals(EParticleSpellColors.auratier1.ToString()))
            {
                // All three channels span 130 to 254 independently, giving pale, bright
                // multicoloured particles.
                particleIn.RedColor = 130 + worldIn.Rand.Next(125);
                particleIn.GreenColor = 130 + worldIn.Rand.Next(125);
                particleIn.BlueColor = 130 + worldIn.Rand.Next(125);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.auratier1semitransparent.ToString()))
            {
                // auratier1 channels with half-opaque alpha.
                particleIn.RedColor = 130 + worldIn.Rand.Next(125);
                particleIn.GreenColor = 130 + worldIn.Rand.Next(125);
                particleIn.BlueColor = 130 + worldIn.Rand.Next(125);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.auratier1transparent.ToString()))
            {
                // auratier1 channels with faint alpha.
                particleIn.RedColor = 130 + worldIn.Rand.Next(125);
                particleIn.GreenColor = 130 + worldIn.Rand.Next(125);
                particleIn.BlueColor = 130 + worldIn.Rand.Next(125);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.auratier2.ToString()))
            {
                // Red and blue use Next(10), so 0 to 9, while green spans 130 to 254, giving a
                // green whose brightness varies widely.
                particleIn.RedColor = worldIn.Rand.Next(10);
                particleIn.GreenColor = 130 + worldIn.Rand.Next(125);
                particleIn.BlueColor = worldIn.Rand.Next(10);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.auratier2semitransparent.ToString()))
            {
                // auratier2 channels with semi-transparent alpha.
                particleIn.RedColor = worldIn.Rand.Next(10);
                particleIn.GreenColor = 130 + worldIn.Rand.Next(125);
                particleIn.BlueColor = worldIn.Rand.Next(10);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.auratier2transparent.ToString()))
            {
                // auratier2 channels with transparent alpha.
                particleIn.RedColor = worldIn.Rand.Next(10);
                particleIn.GreenColor = 130 + worldIn.Rand.Next(125);
                particleIn.BlueColor = worldIn.Rand.Next(10);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.auratier3.ToString()))
            {
                // Red has no offset, so 0 to 124, while green and blue span 130 to 254. Blue-green
                // dominates, and red can still reach a visible level.
                particleIn.RedColor = worldIn.Rand.Next(125);
                particleIn.GreenColor = 130 + worldIn.Rand.Next(125);
                particleIn.BlueColor = 130 + worldIn.Rand.Next(125);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.auratier3semitransparent.ToString()))
            {
                // auratier3 channels at alpha 110 to 144.
                particleIn.RedColor = worldIn.Rand.Next(125);
                particleIn.GreenColor = 130 + worldIn.Rand.Next(125);
                particleIn.BlueColor = 130 + worldIn.Rand.Next(125);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.auratier3transparent.ToString()))
            {
                // auratier3 channels at alpha 20 to 54.
                particleIn.RedColor = worldIn.Rand.Next(125);
                particleIn.GreenColor = 130 + worldIn.Rand.Next(125);
                particleIn.BlueColor = 130 + worldIn.Rand.Next(125);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }
            // auratier4 gives red and blue the 130 to 254 range of auratier1, with a fixed green.
            if (colorIn.Equals(EParticleSpellColors.auratier4.ToString()))
            {
                particleIn.RedColor = 130 + worldIn.Rand.Next(125);
                // Random.Next(0) returns 0, so green is always exactly 100 and only red and blue
                // vary.
                particleIn.GreenColor = 100 + worldIn.Rand.Next(0);
                particleIn.BlueColor = 130 + worldIn.Rand.Next(125);

                particleIn.AlphaColor = 220 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.auratier4semitransparent.ToString()))
            {
                particleIn.RedColor = 130 + worldIn.Rand.Next(125);
                // auratier4 channels with semi-transparent alpha.
                particleIn.GreenColor = 100 + worldIn.Rand.Next(0);
                particleIn.BlueColor = 130 + worldIn.Rand.Next(125);

                particleIn.AlphaColor = 110 + worldIn.Rand.Next(35);

            }

            if (colorIn.Equals(EParticleSpellColors.auratier4transparent.ToString()))
            {
                particleIn.RedColor = 130 + worldIn.Rand.Next(125);
                // auratier4 channels with transparent alpha.
                particleIn.GreenColor = 100 + worldIn.Rand.Next(0);
                particleIn.BlueColor = 130 + worldIn.Rand.Next(125);

                particleIn.AlphaColor = 20 + worldIn.Rand.Next(35);

            }

            // ----------------------------
            // rust Colors
            if (colorIn.Equals(EParticleSpellColors.rust.ToString()))
            {
                // Rust has a single variant, and every channel uses Next(5), so red is 58 to 62,
                // green 35 to 39 and blue 10 to 14, which keeps these particles nearly uniform in
                // colour.
                particleIn.RedColor = 58 + worldIn.Rand.Next(5);
                particleIn.GreenColor = 35 + worldIn.Rand.Next(5);
                particleIn.BlueColor = 10 + worldIn.Rand.Next(5);

                // 128 + Next(25) gives 128 to 152, an alpha band between the semi-transparent and
                // opaque bands that only the rust presets use.
                particleIn.AlphaColor = 128 + worldIn.Rand.Next(25);

            }

            if (colorIn.Equals(EParticleSpellColors.darkrust.ToString()))
            {
                // Dark rust offsets (27, 17, 5) are roughly half of rust's (58, 35, 10), so the
                // hue is kept at about half the brightness, and alpha uses the same 128 to 152
                // band.
                particleIn.RedColor = 27 + worldIn.Rand.Next(5);
                particleIn.GreenColor = 17 + worldIn.Rand.Next(5);
                particleIn.BlueColor = 5 + worldIn.Rand.Next(5);

                particleIn.AlphaColor = 128 + worldIn.Rand.Next(25);

            }

        }

    }

}
