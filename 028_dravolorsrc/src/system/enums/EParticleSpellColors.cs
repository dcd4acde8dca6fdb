/*
 * Lists the particle colour names as an enum counted from zero, with none at 0 and unknown as the
 * last member at 91. Most colours come as a triple of base, semitransparent and transparent. Up to
 * darkrainbow, the base of colour k (counting red as 0) is 3k + 1. Adding 1 or 2 to a base value
 * reaches its semitransparent or transparent form only inside these triples.
 */
namespace dravolor.src.system.enums
{
    public enum EParticleSpellColors
    {
        none,
        /// <summary>
        /// red is 1, redsemitransparent is 2 and redtransparent is 3. darkred then starts the next
        /// triple at 4, and darkrainbowtransparent closes the regular run at 60.
        /// </summary>
        red,
        redsemitransparent,
        redtransparent,
        darkred,
        darkredsemitransparent,
        darkredtransparent,
        orange,
        orangesemitransparent,
        orangetransparent,
        darkorange,
        darkorangesemitransparent,
        darkorangetransparent,
        yellow,
        yellowsemitransparent,
        yellowtransparent,
        green,
        greensemitransparent,
        greentransparent,
        darkgreen,
        darkgreensemitransparent,
        darkgreentransparent,
        blue,
        bluesemitransparent,
        bluetransparent,
        purple,
        purplesemitransparent,
        purpletransparent,
        darkpurple,
        darkpurplesemitransparent,
        darkpurpletransparent,
        cyan,
        cyansemitransparent,
        cyantransparent,
        teal,
        tealsemitransparent,
        tealtransparent,
        brown,
        brownsemitransparent,
        browntransparent,
        darkbrown,
        darkbrownsemitransparent,
        darkbrowntransparent,
        lightgray,
        lightgraysemitransparent,
        lightgraytransparent,
        white,
        whitesemitransparent,
        whitetransparent,
        black,
        blacksemitransparent,
        blacktransparent,
        water,
        watersemitransparent,
        watertransparent,
        rainbow,
        rainbowsemitransparent,
        rainbowtransparent,
        darkrainbow,
        darkrainbowsemitransparent,
        darkrainbowtransparent,
        /// <summary>
        /// conjuration1, at 61, breaks the triple pattern. So do rust at 65 and darkrust at 66,
        /// which have no transparency forms.
        /// </summary>
        conjuration1,
        purplerainbow,
        purplerainbowsemitransparent,
        purplerainbowtransparent,
        rust,
        darkrust,
        /// <summary>
        /// The aura colours pair a light triple with a dark triple per tier. auratier1 is 67 and
        /// darkauratier1 is 70, and each tier adds 6, so auratier4 is 85 and
        /// darkauratier4transparent is 90.
        /// </summary>
        auratier1,
        auratier1semitransparent,
        auratier1transparent,
        darkauratier1,
        darkauratier1semitransparent,
        darkauratier1transparent,
        auratier2,
        auratier2semitransparent,
        auratier2transparent,
        darkauratier2,
        darkauratier2semitransparent,
        darkauratier2transparent,
        auratier3,
        auratier3semitransparent,
        auratier3transparent,
        darkauratier3,
        darkauratier3semitransparent,
        darkauratier3transparent,
        auratier4,
        auratier4semitransparent,
        auratier4transparent,
        darkauratier4,
        darkauratier4semitransparent,
        darkauratier4transparent,
        unknown,
    } // Close enum EParticleSpellColors
} // Close namespace dravolor.src.system.enums
