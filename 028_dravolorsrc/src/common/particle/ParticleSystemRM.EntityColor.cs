/*
 * Gives a spell particle a randomised colour from a colour name, as one private method on the
 * partial ParticleSystemRM class. The caller passes an entity, the particle to change and a colour
 * name. The name is tested against the names of the EParticleSpellColors members, and the one
 * branch that matches writes the particle's red, green, blue and alpha properties. The only other
 * state it touches is the random source of the entity's world, which every draw shares. Nothing is
 * returned: the particle is changed in place, and the caller reads its colour properties
 * afterwards.
 */
using Newtonsoft.Json;
using dravolor.src.client.particle;
using dravolor.src.client.particle.spelleffect;
using dravolor.src.client.particle.spelleffect.buff;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// Picks a slightly randomised red, green, blue and alpha for a spell particle from a
        /// colour name. colorIn is compared against the enum member names produced by ToString(),
        /// so it must match a member name exactly: string.Equals here is ordinal and
        /// case-sensitive, so "Red" or " red" matches nothing. A null colorIn throws at the first
        /// Equals call, before any channel is written. A name that matches no branch leaves all
        /// four channels on particleIn exactly as they were, so callers get the particle's previous
        /// or default colour rather than an error. The branches are independent ifs with no else,
        /// so every comparison runs on every call; because the names are distinct, at most one
        /// branch assigns.
        /// </summary>
        private void SetColor_ParticleSpellEffectCustom(Entity entityIn, ParticleSpellEffectBase particleIn, string colorIn)
        {
            // Random.Next(n) returns a value from 0 to n - 1. So a base of 230 with Next(25) gives
            // 230 to 254, and a bare Next(25) gives 0 to 24. Each channel draws separately from
            // the world's shared Rand, so the channels vary independently of one another.
            if (colorIn.Equals(EParticleSpellColors.red.ToString()))
            {
                // entityIn and particleIn are only dereferenced inside a matched branch. A null
                // entity, or one whose World is null, throws here only when the name matches; with
                // an unmatched name the method returns without touching either object. For
                // example, a draw of 12 gives red 242, and green and blue each land between 0 and
                // 24.
                particleIn.RedColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                // The opaque alpha band is 220 to 254, the semitransparent band is 110 to 144, and
                // the transparent band is 20 to 54. Each band is 35 wide, and the bands do not
                // overlap, so the three forms of a colour are always visibly distinct in
                // transparency.
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            // Each colour comes as a triple: the plain name, then "semitransparent", then
            // "transparent". Within a triple the red, green and blue rules are identical and only
            // the alpha base changes, from 220 to 110 to 20. When you change one form's RGB,
            // change all three to keep the triple consistent.
            if (colorIn.Equals(EParticleSpellColors.redsemitransparent.ToString()))
            {
                // Same red rule as plain red, so only the alpha differs. A draw of 20 for alpha
                // gives 130, which is inside the semitransparent band of 110 to 144.
                particleIn.RedColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            // Transparent red keeps the full red hue but has the lowest alpha band. A draw of 0
            // gives alpha 20 and a draw of 34 gives 54, the two ends of the band.
            if (colorIn.Equals(EParticleSpellColors.redtransparent.ToString()))
            {
                particleIn.RedColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // The dark variants lower the dominant channel's base while keeping the same jitter.
            // For example, red drops from 230–254 to 70–94.
            if (colorIn.Equals(EParticleSpellColors.darkred.ToString()))
            {
                // Dark red puts red between 70 and 94, while green and blue stay between 0 and 24.
                // Red therefore still leads by at least 46 over the other channels, so the tint
                // reads as red rather than grey.
                particleIn.RedColor = 70 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            // Same RGB as dark red, with the middle alpha band of 110 to 144.
            if (colorIn.Equals(EParticleSpellColors.darkredsemitransparent.ToString()))
            {
                particleIn.RedColor = 70 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            // Same RGB as dark red, with the lowest alpha band of 20 to 54.
            if (colorIn.Equals(EParticleSpellColors.darkredtransparent.ToString()))
            {
                particleIn.RedColor = 70 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // Orange pairs high red with a green of 165 to 189. Blue stays at 0 to 24.
            if (colorIn.Equals(EParticleSpellColors.orange.ToString()))
            {
                // Orange takes red 230 to 254 and green 165 to 189. With draws of 5 and 10, red is
                // 235 and green is 175, so red stays at least 41 above green and the hue leans
                // toward red rather than yellow.
                particleIn.RedColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 165 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.orangesemitransparent.ToString()))
            {
                // Same orange RGB rule. Only the alpha base of 110 separates this name from plain
                // orange.
                particleIn.RedColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 165 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.orangetransparent.ToString()))
            {
                // Transparent orange draws the same way. Its alpha of 20 to 54 leaves mostly the
                // colour behind it visible through the particle.
                particleIn.RedColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 165 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // The dark orange red base of 100 sits above its green base of 70, which keeps the hue
            // leaning toward red.
            if (colorIn.Equals(EParticleSpellColors.darkorange.ToString()))
            {
                // Red is 100 to 124 and green is 70 to 94, so their gap ranges from 6 to 54
                // depending on the draws. Blue stays near zero, between 0 and 24.
                particleIn.RedColor = 100 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 70 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.darkorangesemitransparent.ToString()))
            {
                // Same dark orange RGB, with the semitransparent alpha band.
                particleIn.RedColor = 100 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 70 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.darkorangetransparent.ToString()))
            {
                // Same dark orange RGB, with the transparent alpha band.
                particleIn.RedColor = 100 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 70 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // For the purple rainbow, blue uses a wider random span of 135 than red and green,
            // which use 55. Because of that, blue varies the most from particle to particle and
            // tints the mix toward purple.
            if (colorIn.Equals(EParticleSpellColors.purplerainbow.ToString()))
            {
                // Red and green fall between 120 and 174, and blue falls between 120 and 254. With
                // draws of 10, 40 and 120, the colour is 130, 160, 240, a pale blue-violet; with
                // low blue draws it can come out close to grey.
                particleIn.RedColor = 120 + entityIn.World.Rand.Next(55);
                particleIn.GreenColor = 120 + entityIn.World.Rand.Next(55);
                particleIn.BlueColor = 120 + entityIn.World.Rand.Next(135);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.purplerainbowsemitransparent.ToString()))
            {
                // Same purple rainbow spans as the opaque form: 55 for red and green and 135 for
                // blue, with the middle alpha band.
                particleIn.RedColor = 120 + entityIn.World.Rand.Next(55);
                particleIn.GreenColor = 120 + entityIn.World.Rand.Next(55);
                particleIn.BlueColor = 120 + entityIn.World.Rand.Next(135);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.purplerainbowtransparent.ToString()))
            {
                // Same purple rainbow spans, with alpha between 20 and 54.
                particleIn.RedColor = 120 + entityIn.World.Rand.Next(55);
                particleIn.GreenColor = 120 + entityIn.World.Rand.Next(55);
                particleIn.BlueColor = 120 + entityIn.World.Rand.Next(135);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // Yellow has both red and green at 230 to 254, with blue near zero.
            if (colorIn.Equals(EParticleSpellColors.yellow.ToString()))
            {
                // With draws of 3 and 18, red is 233 and green is 248. The two channels are drawn
                // separately, so the exact balance between red and green varies slightly from
                // particle to particle.
                particleIn.RedColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.yellowsemitransparent.ToString()))
            {
                // Same yellow RGB rule as above; the alpha base is 110.
                particleIn.RedColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.yellowtransparent.ToString()))
            {
                // Same yellow RGB rule; the alpha base is 20.
                particleIn.RedColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // Green has the same shape as red with the roles of the red and green channels
            // swapped: green is 230 to 254, and red and blue are 0 to 24.
            if (colorIn.Equals(EParticleSpellColors.green.ToString()))
            {
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.greensemitransparent.ToString()))
            {
                // Same green RGB rule, with alpha between 110 and 144.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.greentransparent.ToString()))
            {
                // Same green RGB rule, with alpha between 20 and 54.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // Dark green lowers the green base to 70, the same dark base that dark red uses. This
            // gives green 70 to 94 against red and blue of 0 to 24.
            if (colorIn.Equals(EParticleSpellColors.darkgreen.ToString()))
            {
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 70 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.darkgreensemitransparent.ToString()))
            {
                // Same dark green RGB rule, in the semitransparent alpha band.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 70 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.darkgreentransparent.ToString()))
            {
                // Same dark green RGB rule, in the transparent alpha band.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 70 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // Blue keeps red and green at 0 to 24 and puts blue at 230 to 254.
            if (colorIn.Equals(EParticleSpellColors.blue.ToString()))
            {
                // With draws of 4, 9 and 21, the colour is 4, 9, 251. Alpha then takes the opaque
                // band of 220 to 254.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.bluesemitransparent.ToString()))
            {
                // Same blue RGB rule, with the middle alpha band.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.bluetransparent.ToString()))
            {
                // Same blue RGB rule, with the lowest alpha band.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // Purple uses bases of 128 for red and blue, which gives 128 to 152 for each, with
            // green at 0 to 24.
            if (colorIn.Equals(EParticleSpellColors.purple.ToString()))
            {
                // Red and blue share a base of 128 but are drawn separately. Draws of 0 and 24
                // give 128 and 152, so the balance between the two channels can tip by up to 24
                // either way.
                particleIn.RedColor = 128 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 128 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.purplesemitransparent.ToString()))
            {
                // Same purple RGB rule, with alpha between 110 and 144.
                particleIn.RedColor = 128 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 128 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.purpletransparent.ToString()))
            {
                // Same purple RGB rule, with alpha between 20 and 54.
                particleIn.RedColor = 128 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 128 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // Dark purple holds red to a narrow 50 to 54 with Next(5), while blue spans 75 to 99.
            // This keeps the blue-leaning tint from drifting.
            if (colorIn.Equals(EParticleSpellColors.darkpurple.ToString()))
            {
                // Red ranges only from 50 to 54 while blue ranges from 75 to 99, so blue always
                // exceeds red by at least 21. Green, at 0 to 24, stays below both channels or at
                // most level with red.
                particleIn.RedColor = 50 + entityIn.World.Rand.Next(5);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 75 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.darkpurplesemitransparent.ToString()))
            {
                // Same dark purple RGB rule, semitransparent.
                particleIn.RedColor = 50 + entityIn.World.Rand.Next(5);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 75 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.darkpurpletransparent.ToString()))
            {
                // Same dark purple RGB rule, transparent.
                particleIn.RedColor = 50 + entityIn.World.Rand.Next(5);
                particleIn.GreenColor = entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 75 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // Cyan raises both green and blue to 230 to 254, with red near zero.
            if (colorIn.Equals(EParticleSpellColors.cyan.ToString()))
            {
                // Cyan has the same shape as yellow, but the two raised channels are green and
                // blue instead of red and green.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.cyansemitransparent.ToString()))
            {
                // Same cyan RGB rule, with alpha base 110.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.cyantransparent.ToString()))
            {
                // Same cyan RGB rule, with alpha base 20.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // Teal is cyan with both green and blue lowered to 170 to 194.
            if (colorIn.Equals(EParticleSpellColors.teal.ToString()))
            {
                // Teal's green and blue of 170 to 194 sit 60 below cyan's 230 to 254. Red stays at
                // 0 to 24, so the hue matches cyan's and only the brightness drops.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 170 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 170 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.tealsemitransparent.ToString()))
            {
                // Same teal RGB rule, with the middle alpha band.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 170 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 170 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.tealtransparent.ToString()))
            {
                // Same teal RGB rule, with the lowest alpha band.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 170 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 170 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // BROWN
            if (colorIn.Equals(EParticleSpellColors.brown.ToString()))
            {
                // Brown is red 165 to 189, green 105 to 129 and blue 40 to 64. Each channel is at
                // least 36 above the next one down, so the order red, then green, then blue always
                // holds.
                particleIn.RedColor = 165 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 105 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 40 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.brownsemitransparent.ToString()))
            {
                // Same brown RGB rule, semitransparent.
                particleIn.RedColor = 165 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 105 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 40 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.browntransparent.ToString()))
            {
                // Same brown RGB rule, transparent.
                particleIn.RedColor = 165 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 105 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 40 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // Dark brown shifts each brown base down while keeping the same 25 jitter. Red goes to
            // 105, green to 55 and blue to 20.
            if (colorIn.Equals(EParticleSpellColors.darkbrown.ToString()))
            {
                // Red is 105 to 129, green is 55 to 79 and blue is 20 to 44. With draws of 10, 10
                // and 10, the colour is 115, 65, 30. The order red, then green, then blue holds
                // for every draw, as it does for brown.
                particleIn.RedColor = 105 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 55 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 20 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.darkbrownsemitransparent.ToString()))
            {
                // Same dark brown RGB rule, with alpha between 110 and 144.
                particleIn.RedColor = 105 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 55 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 20 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.darkbrowntransparent.ToString()))
            {
                // Same dark brown RGB rule, with alpha between 20 and 54.
                particleIn.RedColor = 105 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 55 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 20 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // LIGHT GRAY
            if (colorIn.Equals(EParticleSpellColors.lightgray.ToString()))
            {
                // All three channels share the base of 200 but are drawn separately, so a particle
                // can carry a tint of up to 24 in any channel. For example, draws of 0, 24 and 12
                // give 200, 224, 212.
                particleIn.RedColor = 200 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 200 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 200 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.lightgraysemitransparent.ToString()))
            {
                // Same light gray RGB rule, semitransparent.
                particleIn.RedColor = 200 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 200 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 200 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.lightgraytransparent.ToString()))
            {
                // Same light gray RGB rule, transparent.
                particleIn.RedColor = 200 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 200 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 200 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // WHITE
            if (colorIn.Equals(EParticleSpellColors.white.ToString()))
            {
                // White's 230 to 254 starts 6 above light gray's highest value of 224, so the two
                // names never produce the same channel value.
                particleIn.RedColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.whitesemitransparent.ToString()))
            {
                // Same white RGB rule, with the middle alpha band.
                particleIn.RedColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.whitetransparent.ToString()))
            {
                // Same white RGB rule, with the lowest alpha band.
                particleIn.RedColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 230 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // BLACK
            if (colorIn.Equals(EParticleSpellColors.black.ToString()))
            {
                // Next(5) keeps each channel between 0 and 4, so black particles differ by at most
                // 4 per channel. That is far tighter than the 25 jitter of the coloured names.
                particleIn.RedColor = entityIn.World.Rand.Next(5);
                particleIn.GreenColor = entityIn.World.Rand.Next(5);
                particleIn.BlueColor = entityIn.World.Rand.Next(5);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.blacksemitransparent.ToString()))
            {
                // Same black RGB rule, with alpha between 110 and 144.
                particleIn.RedColor = entityIn.World.Rand.Next(5);
                particleIn.GreenColor = entityIn.World.Rand.Next(5);
                particleIn.BlueColor = entityIn.World.Rand.Next(5);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.blacktransparent.ToString()))
            {
                // Same black RGB rule, with alpha between 20 and 54.
                particleIn.RedColor = entityIn.World.Rand.Next(5);
                particleIn.GreenColor = entityIn.World.Rand.Next(5);
                particleIn.BlueColor = entityIn.World.Rand.Next(5);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // WATER
            if (colorIn.Equals(EParticleSpellColors.water.ToString()))
            {
                // Water is red 0 to 24, green 110 to 134 and blue 168 to 192. Blue exceeds green
                // by at least 34, so the hue stays a blue that leans toward green.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 110 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 168 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.watersemitransparent.ToString()))
            {
                // Same water RGB rule, semitransparent.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 110 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 168 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.watertransparent.ToString()))
            {
                // Same water RGB rule, transparent.
                particleIn.RedColor = entityIn.World.Rand.Next(25);
                particleIn.GreenColor = 110 + entityIn.World.Rand.Next(25);
                particleIn.BlueColor = 168 + entityIn.World.Rand.Next(25);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // COJURATION COLOR 1
            if (colorIn.Equals(EParticleSpellColors.conjuration1.ToString()))
            {
                // Conjuration1 is handled only in this opaque form. Red is 150 to 249, green is 50
                // to 249 and blue is 50 to 149. Green's span of 200 is the widest in the method,
                // so consecutive particles can swing from reddish to yellowish to pale tones.
                particleIn.RedColor = 150 + entityIn.World.Rand.Next(100);
                particleIn.GreenColor = 50 + entityIn.World.Rand.Next(200);
                particleIn.BlueColor = 50 + entityIn.World.Rand.Next(100);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            // RAINBOW
            if (colorIn.Equals(EParticleSpellColors.rainbow.ToString()))
            {
                // Each channel is 100 to 204 and drawn separately, so any hue is possible at mid
                // brightness. For example, draws of 104, 0 and 50 give 204, 100, 150, a pink.
                particleIn.RedColor = 100 + entityIn.World.Rand.Next(105);
                particleIn.GreenColor = 100 + entityIn.World.Rand.Next(105);
                particleIn.BlueColor = 100 + entityIn.World.Rand.Next(105);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.rainbowsemitransparent.ToString()))
            {
                // Same rainbow RGB rule, with the semitransparent alpha band.
                particleIn.RedColor = 100 + entityIn.World.Rand.Next(105);
                particleIn.GreenColor = 100 + entityIn.World.Rand.Next(105);
                particleIn.BlueColor = 100 + entityIn.World.Rand.Next(105);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.rainbowtransparent.ToString()))
            {
                // Same rainbow RGB rule, with the transparent alpha band.
                particleIn.RedColor = 100 + entityIn.World.Rand.Next(105);
                particleIn.GreenColor = 100 + entityIn.World.Rand.Next(105);
                particleIn.BlueColor = 100 + entityIn.World.Rand.Next(105);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // Dark rainbow keeps the rainbow span of 105 but lowers every base to 50, which gives
            // 50 to 154 per channel.
            if (colorIn.Equals(EParticleSpellColors.darkrainbow.ToString()))
            {
                // The 50 to 154 range overlaps rainbow's 100 to 204 between 100 and 154, so a
                // single particle from either name can have the same colour. The difference
                // between the two shows only across many particles.
                particleIn.RedColor = 50 + entityIn.World.Rand.Next(105);
                particleIn.GreenColor = 50 + entityIn.World.Rand.Next(105);
                particleIn.BlueColor = 50 + entityIn.World.Rand.Next(105);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.darkrainbowsemitransparent.ToString()))
            {
                // Same dark rainbow RGB rule, with alpha base 110.
                particleIn.RedColor = 50 + entityIn.World.Rand.Next(105);
                particleIn.GreenColor = 50 + entityIn.World.Rand.Next(105);
                particleIn.BlueColor = 50 + entityIn.World.Rand.Next(105);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.darkrainbowtransparent.ToString()))
            {
                // Same dark rainbow RGB rule, with alpha base 20.
                particleIn.RedColor = 50 + entityIn.World.Rand.Next(105);
                particleIn.GreenColor = 50 + entityIn.World.Rand.Next(105);
                particleIn.BlueColor = 50 + entityIn.World.Rand.Next(105);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }


            // AURATIER 1
            if (colorIn.Equals(EParticleSpellColors.auratier1.ToString()))
            {
                // Each channel is 130 to 254 and drawn separately. The result is a bright,
                // washed-out colour that can lean toward any hue, and the highest channel value
                // stays at 254.
                particleIn.RedColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.GreenColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.BlueColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.auratier1semitransparent.ToString()))
            {
                // Same auratier1 RGB rule, semitransparent.
                particleIn.RedColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.GreenColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.BlueColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.auratier1transparent.ToString()))
            {
                // Same auratier1 RGB rule, transparent.
                particleIn.RedColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.GreenColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.BlueColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }


            // AURATIER 2
            if (colorIn.Equals(EParticleSpellColors.auratier2.ToString()))
            {
                // Next(10) keeps red and blue between 0 and 9, while green spans 130 to 254. The
                // colour is therefore always a pure green whose brightness varies widely.
                particleIn.RedColor = entityIn.World.Rand.Next(10);
                particleIn.GreenColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.BlueColor = entityIn.World.Rand.Next(10);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.auratier2semitransparent.ToString()))
            {
                // Same auratier2 RGB rule, with alpha between 110 and 144.
                particleIn.RedColor = entityIn.World.Rand.Next(10);
                particleIn.GreenColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.BlueColor = entityIn.World.Rand.Next(10);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.auratier2transparent.ToString()))
            {
                // Same auratier2 RGB rule, with alpha between 20 and 54.
                particleIn.RedColor = entityIn.World.Rand.Next(10);
                particleIn.GreenColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.BlueColor = entityIn.World.Rand.Next(10);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }


            // AURATIER 3
            if (colorIn.Equals(EParticleSpellColors.auratier3.ToString()))
            {
                // Red here has no base, so it spans 0 to 124. Green and blue start at 130, so both
                // always stay above red, and the hue remains in the cyan family while its
                // saturation varies.
                particleIn.RedColor = entityIn.World.Rand.Next(125);
                particleIn.GreenColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.BlueColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.auratier3semitransparent.ToString()))
            {
                // Same auratier3 RGB rule, semitransparent.
                particleIn.RedColor = entityIn.World.Rand.Next(125);
                particleIn.GreenColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.BlueColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.auratier3transparent.ToString()))
            {
                // Same auratier3 RGB rule, transparent.
                particleIn.RedColor = entityIn.World.Rand.Next(125);
                particleIn.GreenColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.BlueColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }


            // AURATIER 4

            if (colorIn.Equals(EParticleSpellColors.auratier4.ToString()))
            {
                // Random.Next(0) returns 0, so green is exactly 100 on every call while still
                // using up a draw. Red and blue span 130 to 254, so both always exceed green,
                // which keeps the hue magenta to pink.
                particleIn.RedColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.GreenColor = 100 + entityIn.World.Rand.Next(0);
                particleIn.BlueColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.AlphaColor = 220 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.auratier4semitransparent.ToString()))
            {
                // Same auratier4 RGB rule with green fixed at 100, in the semitransparent alpha
                // band.
                particleIn.RedColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.GreenColor = 100 + entityIn.World.Rand.Next(0);
                particleIn.BlueColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.AlphaColor = 110 + entityIn.World.Rand.Next(35);
            }

            if (colorIn.Equals(EParticleSpellColors.auratier4transparent.ToString()))
            {
                // Same auratier4 RGB rule with green fixed at 100, in the transparent alpha band.
                particleIn.RedColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.GreenColor = 100 + entityIn.World.Rand.Next(0);
                particleIn.BlueColor = 130 + entityIn.World.Rand.Next(125);
                particleIn.AlphaColor = 20 + entityIn.World.Rand.Next(35);
            }

            // RUST
            if (colorIn.Equals(EParticleSpellColors.rust.ToString()))
            {
                // Rust keeps every channel to a jitter of 5, which keeps its shade steady. Red is
                // 58 to 62, green is 35 to 39 and blue is 10 to 14.
                particleIn.RedColor = 58 + entityIn.World.Rand.Next(5);
                // Each rust channel varies by at most 4, so successive rust particles look nearly
                // identical in colour.
                particleIn.GreenColor = 35 + entityIn.World.Rand.Next(5);
                particleIn.BlueColor = 10 + entityIn.World.Rand.Next(5);
                // Rust alpha is 128 to 152, with a jitter of 25 rather than 35. It shares 128 to
                // 144 with the semitransparent band and reaches 8 above it, and this single rust
                // name has no separate transparent forms.
                particleIn.AlphaColor = 128 + entityIn.World.Rand.Next(25);
            }


            // Dark rust roughly halves each rust base while keeping the same jitter of 5. Red is
            // 27 to 31, green is 17 to 21 and blue is 5 to 9.
            if (colorIn.Equals(EParticleSpellColors.darkrust.ToString()))
            {
                // Dark rust uses the same shape as rust: each channel varies by at most 4, and red
                // is above green, which is above blue.
                particleIn.RedColor = 27 + entityIn.World.Rand.Next(5);
                particleIn.GreenColor = 17 + entityIn.World.Rand.Next(5);
                particleIn.BlueColor = 5 + entityIn.World.Rand.Next(5);
                // Dark rust alpha is 128 to 152, the same band as rust, so only the RGB bases tell
                // the two names apart.
                particleIn.AlphaColor = 128 + entityIn.World.Rand.Next(25);
            }
        }
    }
}
