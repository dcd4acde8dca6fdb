/*
 * Lists the custom magic renderer names, with none at 0 and implicit values up to 40. The
 * transmutation, serenity and entropy rings come first. After them, the single-target and
 * area-of-effect rings share one fifteen-member layout: plain light, neutral and dark first, then
 * four school entries (evocation, alteration, incantation, conjuration) for each of light, neutral
 * and dark.
 */
namespace dravolor.src.system.enums
{
    public enum EnumCustomMagicRenderers
    {
        none,
        channelingringtransmutation1,
        channelingringtransmutation2,
        channelingringtransmutation3,
        channelingringserenity1,
        channelingringserenity2,
        channelingringentropy1,
        /// <summary>
        /// The single-target rings run 7 to 21 and the area-of-effect rings run 22 to 36. Any
        /// single-target ring plus 15 therefore gives the matching area ring; for example, light
        /// evocation 10 becomes 25.
        /// </summary>
        channelingringsingletargetlight1,
        channelingringsingletargetneutral1,
        channelingringsingletargetdark1,
        channelingringsingletargetlightevocation1,
        channelingringsingletargetlightalteration1,
        channelingringsingletargetlightincantation1,
        channelingringsingletargetlightconjuration1,
        channelingringsingletargetneutralevocation1,
        channelingringsingletargetneutralalteration1,
        channelingringsingletargetneutralincantation1,
        channelingringsingletargetneutralconjuration1,
        channelingringsingletargetdarkevocation1,
        channelingringsingletargetdarkalteration1,
        channelingringsingletargetdarkincantation1,
        channelingringsingletargetdarkconjuration1,
        channelingringareaofeffectlight1,
        channelingringareaofeffectneutral1,
        channelingringareaofeffectdark1,
        channelingringareaofeffectlightevocation1,
        channelingringareaofeffectlightalteration1,
        channelingringareaofeffectlightincantation1,
        channelingringareaofeffectlightconjuration1,
        channelingringareaofeffectneutralevocation1,
        channelingringareaofeffectneutralalteration1,
        channelingringareaofeffectneutralincantation1,
        channelingringareaofeffectneutralconjuration1,
        channelingringareaofeffectdarkevocation1,
        channelingringareaofeffectdarkalteration1,
        channelingringareaofeffectdarkincantation1,
        channelingringareaofeffectdarkconjuration1,
        /// <summary>
        /// The four companion rings take 37 to 40, ending with
        /// channelingringunbindcompanionvessel1.
        /// </summary>
        channelingringsummoncompanion1,
        channelingringrecallcompanion1,
        channelingringdismisscompanion1,
        channelingringunbindcompanionvessel1,
    } // Close enum EnumCustomMagicRenderers
} // Close namespace dravolor.src.system.enums
