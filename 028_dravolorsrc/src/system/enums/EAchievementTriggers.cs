/*
 * Achievement triggers as an enum. none is 0, the default for any unset field of this type, so an
 * unset field means no trigger. The remaining members take consecutive values in declaration
 * order, so each numbered comment gives that member's value: achievementharvestriftbloom is 1 and
 * achievementrunicscroll3 is 29. Inserting or reordering members shifts every later value, which
 * matters wherever the number rather than the name is stored or compared.
 */
namespace dravolor.src.system.enums
{
    public enum EAchievementTriggers
    {
        none = 0,

        // 1. Faceted Focus
        achievementharvestriftbloom,

        // 2. Facet Ritual
        achievementunlockmagic,

        // 3. First Wand
        achievementcreatebasicwand,

        // 4. Inlay and Infuse
        achievementmanainfusioncraftwand,

        // 5. Thaumic Foundry
        achievementcraftthaumicfoundry,

        // 6. Lightspire Hearth
        achievementcraftarclightfurnace,

        // 7. Blackwood Forge
        achievementcraftthaumicworkbench,

        // 8. Abstract Fabrication
        achievementcraftarcanus,

        // 9. Magic Circles
        achievementbasicrituals,

        // 10. Essence and Ley lines
        achievementessenceandleylines,

        // 11. Celestial Prism
        achievementcelestialprism,

        // 12. The Devouring Void
        achievementdevouringvoid,

        // 13. Runestone Rituals
        achievementcreaterunestone,

        // 14. Creating spells
        achievementspellforge,

        // 15. Bound Socket
        achievementoculusandgrimoire,

        // 16. Sanctum of the Facet
        achievementsanctum,

        // 17. Adept Arcanum
        achievementmagearmor,

        // 18. Lucid Dreaming
        achievementlunarmagic,

        // 19. Necromantic Archetype
        achievementsoulmagic,

        // 20. Atomic Echoing
        achievementspellduplication,

        // 21. Pondering the Resonance
        achievementmeditationinsightfirstresearch,

        // 22. Unveiling Hidden Sigils
        achievementmeditationinsightmagicalblockscomplete,

        // 23. Attunement to Antiquity
        achievementmeditationinsightancientartifactscomplete,

        // 24. Utility Block
        achievementutilityblock,

        // 25. Crystal Resonance
        achievementelementalcrystal,

        // 26. Elemental Attunement
        achievementelementalattunement,

        // 27. Embedded Knowledge 1
        achievementrunicscroll1,
        // 28. Embedded Knowledge 2
        achievementrunicscroll2,
        // 29. Embedded Knowledge 3
        achievementrunicscroll3,
        /// <summary>
        /// The numbering continues without comments: achievementastralith is 30, and each member
        /// after it adds one.
        /// </summary>
        achievementastralith,
        achievementxegonite,
        achievementnetherite,
        achievementunlockplayermagictier2,
        achievementunlockplayermagictier3,
        achievementcraftgatewaycore,
        /// <summary>
        /// This member is 36. New members added after it start at 37, which leaves every earlier
        /// value unchanged.
        /// </summary>
        achievementanimuscompanion,
    }
}
