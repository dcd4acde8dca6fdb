/*
 * Lists the particle effect names as an enum counted from zero, with none at 0 and unknown last at
 * 68. The light, neutral and dark groups each hold eleven members in the same shape. Each has a
 * casting entry and its plain form, then buff casting, buff and buff effect, then three attack
 * castings and three buff castings for that group's elements.
 */
namespace dravolor.src.system.enums
{
    public enum EParticleSpellEffects
    {
        none,
        castingtransmutation1,
        castingtransmutation2,
        castingtransmutation3,
        transmutation,
        castingfamiliar,
        familiar,
        meditationinsight,
        /// <summary>
        /// castinglight is 8, castingneutral is 19 and castingdark is 30. The matching member in
        /// the next group therefore sits 11 values later; for example, lightbuff is 11 and
        /// neutralbuff is 22.
        /// </summary>
        castinglight,
        light,
        castinglightbuff,
        lightbuff,
        lightbuffeffect,
        castinglightattackfire,
        castinglightattacklightning,
        castinglightattacknature,
        castinglightbufffire,
        castinglightbufflightning,
        castinglightbuffnature,
        castingneutral,
        neutral,
        castingneutralbuff,
        neutralbuff,
        neutralbuffeffect,
        castingneutralattackrust,
        castingneutralattackwater,
        castingneutralattackearth,
        castingneutralbuffrust,
        castingneutralbuffwater,
        castingneutralbuffearth,
        castingdark,
        dark,
        castingdarkbuff,
        darkbuff,
        darkbuffeffect,
        castingdarkattackwind,
        castingdarkattackfrost,
        castingdarkattackarcane,
        castingdarkbuffwind,
        castingdarkbufffrost,
        castingdarkbuffarcane,
        worldmagicblockeffectmagicrune,
        worldmagicblockeffectmanatorch,
        worldmagicblockeffectcenter,
        world1,
        world2,
        toolresonatorconnect,
        toolresonatordisconnect,
        toolresonatorviewer,
        oculuscompletion,
        devouringvoidentitydamage,
        spelltransmutation1,
        spelltransmutation2,
        spelltransmutation3,
        /// <summary>
        /// The nine impact entries run from spellrustimpact at 54 to spellarcaneimpact at 62. They
        /// follow the same element order as EProjectileShaderType, but offset by 54 instead of
        /// starting at 0.
        /// </summary>
        spellrustimpact,
        spellfireimpact,
        spellwaterimpact,
        spellwindimpact,
        spellearthimpact,
        spelllightningimpact,
        spellfrostimpact,
        spellnatureimpact,
        spellarcaneimpact,
        spellreap,
        spellsummonportal,
        spelltransmutationexchangeblock,
        /// <summary>
        /// rust here is 66. It is a separate member from the rust in EParticleSpellColors, which is
        /// 65.
        /// </summary>
        rust,
        rustyglow,
        unknown,
    } // Close enum EParticleSpellEffects
} // Close namespace dravolor.src.system.enums
