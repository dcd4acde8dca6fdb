/*
 * Catalogues every spell identifier along with status effects and the watched attribute tickers
 * used as cooldown and exhaustion markers. Each member can carry a DescriptionAttribute label that
 * reflection can read back. Members take implicit integer values in declaration order starting at
 * zero, so a member's number depends on everything declared above it. Its ToString form is the
 * identifier exactly as written. Comment headers group the entries by school and tier, and related
 * entries share a base name that differs only in a trailing number.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using static System.Formats.Asn1.AsnWriter;

namespace dravolor.src.system.enums.spells
{
    /// <summary>
    /// No member has an explicit value, so nospell is 0, stabilize 1, riftbloomtea1 2 and so on
    /// down the list. Inserting or removing a member anywhere above velocity1 shifts the number of
    /// every member below it. That changes what any value stored or sent as an integer, rather than
    /// by name, refers to.
    /// </summary>
    public enum ESpellNames
    {
        /// <summary>
        /// As the zero value, nospell is what default(ESpellNames), an unassigned field and the out
        /// result of a failed Enum.TryParse all produce. It is the only member without a
        /// Description attribute, so a reflection lookup for that attribute on it returns null
        /// instead of an attribute.
        /// </summary>
        nospell,
        /// <summary>
        /// Each Description attribute applies to the member declared directly below it. The enum
        /// value itself carries no text, so reading it means fetching the field by name through
        /// reflection and asking it for its DescriptionAttribute.
        /// </summary>
        [Description("")]
        stabilize,
        /// <summary>
        /// riftbloomtea1 to riftbloomtea3 are three unrelated members with consecutive values 2, 3
        /// and 4. Nothing in the enum links them, so any grouping by base name has to be done by
        /// code that reads the names.
        /// </summary>
        [Description("")]
        riftbloomtea1,
        [Description("")]
        riftbloomtea2,
        [Description("")]
        riftbloomtea3,
        [Description("")]
        enchantedriftbloomtea1,
        [Description("")]
        enchantedriftbloomtea2,
        [Description("")]
        enchantedriftbloomtea3,
        /// <summary>
        /// globalcooldown has value 8. The bracketed note on the following attribute belongs to
        /// globalcooldownforpetspawning. The note is therefore carried by the four members from
        /// globalcooldownforpetspawning through spellscrollexhaustion, not by globalcooldown.
        /// </summary>
        [Description("")]
        globalcooldown,
        [Description("[Not a real spell, just a watched attribute ticker.]")]
        globalcooldownforpetspawning,
        [Description("[Not a real spell, just a watched attribute ticker.]")]
        globalcooldownforgatewayteleport,
        /// <summary>
        /// These ticker members sit at values 9 to 12 among real spells. The enum gives them no
        /// flag or reserved range, so only their names or the note text set them apart.
        /// </summary>
        [Description("[Not a real spell, just a watched attribute ticker.]")]
        essenceexhaustion,
        [Description("[Not a real spell, just a watched attribute ticker.]")]
        spellscrollexhaustion,
        //debuffs
        [Description("")]
        blind,
        /// <summary>
        /// The debuff block runs from blind at 13 to souldivision at 33 without gaps. No enum
        /// feature marks its bounds, so adding a member inside it renumbers every later spell.
        /// </summary>
        [Description("")]
        confusion,
        [Description("")]
        disarm,
        [Description("")]
        drift,
        [Description("")]
        fatigue,
        [Description("")]
        flickerfire,
        [Description("")]
        frozen,
        [Description("")]
        lucentagony,
        [Description("")]
        manaburn,
        [Description("")]
        overgrowth,
        [Description("")]
        paralysis,
        [Description("")]
        recoil,
        [Description("")]
        rustsickness,
        [Description("")]
        silence,
        [Description("")]
        soulrot,
        [Description("")]
        stasis,
        [Description("")]
        umbralagony,
        [Description("")]
        weakness,
        [Description("")]
        weighted,
        [Description("")]
        wither,
        [Description("")]
        souldivision,
        //Transmutation
        [Description("Converts items/blocks into something new. Used in rituals.")]
        transmutation1,
        /// <summary>
        /// transmutation1 to transmutation3 share identical description text, so a description
        /// lookup cannot tell them apart; only the name or numeric value can.
        /// </summary>
        [Description("Converts items/blocks into something new. Used in rituals.")]
        transmutation2,
        [Description("Converts items/blocks into something new. Used in rituals.")]
        transmutation3,
        //Serenity
        [Description("closes rifts.")]
        serenity1,
        [Description("closes rifts.")]
        serenity2,
        
        //Entropy
        [Description("Converts corpses into ")]
        entropy1,
        /// <summary>
        /// lifetap, value 40, has text in its description. Unlike its neighbours it has no trailing
        /// number, so its string form is exactly lifetap.
        /// </summary>
        [Description("Converts health into mana. Can die if overused.")]
        lifetap,
        //General
        [Description("")]
        magiciansbrick0,//intro step
        /// <summary>
        /// magiciansbrick0 is 41 and befriendanimal1 is 42. ToString returns the identifier
        /// unchanged, so befriendanimal1 prints as befriendanimal1, and a case-sensitive Enum.Parse
        /// accepts only that exact lowercase spelling.
        /// </summary>
        [Description("")]
        befriendanimal1,
        [Description("")]
        dig1,
        [Description("")]
        fertilize1,
        [Description("")]
        growth1,
        [Description("")]
        hydration1,
        [Description("")]
        ignite1,
        [Description("")]
        reap1,
        [Description("")]
        telekinesis1,
        [Description("")]
        temporaltouch1,
        /// <summary>
        /// The eight touch members from firetouch1 to arcanetouch1 follow the order fire, water,
        /// wind, earth, lightning, frost, nature, arcane, which is the order EnumMagicElement uses
        /// after rust. The touch series of the next two tiers and the resist and summonobjectweapon
        /// series repeat it.
        /// </summary>
        [Description("")]
        firetouch1,
        [Description("")]
        watertouch1,
        [Description("")]
        windtouch1,
        [Description("")]
        earthtouch1,
        [Description("")]
        lightningtouch1,
        [Description("")]
        frosttouch1,
        [Description("")]
        naturetouch1,
        [Description("")]
        arcanetouch1,
        [Description("")]
        truenorth1,
        //Adept Tier
        [Description("")]
        befriendanimal2,
        /// <summary>
        /// Later tier blocks reuse a base name with the next number, e.g. dig1 in the General
        /// block, dig2 here and dig3 in the Expert block. Each is an independent value many
        /// positions away from the others.
        /// </summary>
        [Description("")]
        detectrift1,
        [Description("")]
        dig2,
        [Description("")]
        fertilize2,
        [Description("")]
        growth2,
        [Description("")]
        ignite2,
        [Description("")]
        mendobject1, //repair item
        [Description("")]
        prise1,
        [Description("")]
        reap2,
        [Description("")]
        telekinesis2,
        [Description("")]
        temporaltouch2,
        [Description("")]
        firetouch2,
        [Description("")]
        watertouch2,
        [Description("")]
        windtouch2,
        [Description("")]
        earthtouch2,
        [Description("")]
        lightningtouch2,
        [Description("")]
        frosttouch2,
        [Description("")]
        naturetouch2,
        [Description("")]
        arcanetouch2,
        //Expert Tier
        [Description("")]
        befriendanimal3,
        [Description("")]
        bindaffinity1,//reclaim as companion
        [Description("")]
        blink1,
        [Description("")]
        dig3,
        [Description("")]
        fertilize3,
        [Description("")]
        growth3,
        [Description("")]
        ignite3,
        [Description("")]
        preservation1, //preserver items in inventory
        [Description("")]
        reap3,
        [Description("")]
        telekinesis3,
        [Description("")]
        temporaltouch3,
        [Description("")]
        firetouch3,
        [Description("")]
        watertouch3,
        [Description("")]
        windtouch3,
        [Description("")]
        earthtouch3,
        [Description("")]
        lightningtouch3,
        [Description("")]
        frosttouch3,
        [Description("")]
        naturetouch3,
        [Description("")]
        arcanetouch3,
        //Alteration
        [Description("")]
        corpseexplosion1,
        /// <summary>
        /// corpseexplosion1 above and corpseexplosion2 in a later block, like rustnova1 and
        /// rustnova2, are far apart in the numbering. A numeric range therefore cannot gather all
        /// numbered forms of one name.
        /// </summary>
        [Description("")]
        daze1,
        [Description("")]
        fear1,
        [Description("")]
        root1, //unable to move - immobilize
        //Adept Tier
        [Description("")]
        rustnova1,
        [Description("")]
        incinerate1,
        [Description("")]
        tidalwave1,
        [Description("")]
        whirlwind1,
        [Description("")]
        rockslide1,
        [Description("")]
        electrocute1,
        [Description("")]
        icestrike1,
        [Description("")]
        verdantsurge1,
        [Description("")]
        arcaneexplosion1,
        //Inclantation
        //Novice Tier
        [Description("")]
        rustorb1,
        [Description("")]
        fireball1,
        [Description("")]
        aquaburst1,
        [Description("")]
        aeroblast1,
        [Description("")]
        stonefist1,
        [Description("")]
        thunderbolt1,
        [Description("")]
        coldsnap1,
        [Description("")]
        wealdburst1,
        [Description("")]
        shadowbolt1,
        [Description("")]
        shockwave1,//not self target, directional
        [Description("")]
        slow1,
        [Description("")]
        spikeshield1,//damage to attackers within range
        [Description("")]
        cataclysm1,
        //Adept Tier
        [Description("")]
        corpseexplosion2,
        [Description("")]
        delirium1,
        [Description("")]
        gravitywell1,//pull mobs into direction you are looking
        [Description("")]
        immobilize1,
        [Description("")]
        rustnova2,
        [Description("")]
        incinerate2,
        [Description("")]
        tidalwave2,
        [Description("")]
        whirlwind2,
        [Description("")]
        rockslide2,
        [Description("")]
        electrocute2,
        [Description("")]
        icestrike2,
        [Description("")]
        verdantsurge2,
        [Description("")]
        arcaneexplosion2,
        //Expert Tier
        [Description("")]
        rustorb2, //multi target piercing green orb projection
        [Description("")]
        fireball2,
        [Description("")]
        aquaburst2,
        [Description("")]
        aeroblast2,
        [Description("")]
        stonefist2,
        [Description("")]
        thunderbolt2,
        [Description("")]
        coldsnap2,
        [Description("")]
        wealdburst2,
        [Description("")]
        shadowbolt2,
        [Description("")]
        spikeshield2,//damage to attackers within range
        //Revert Tier
        [Description("")]
        terror1,//mobs flee
        [Description("")]
        voidpulse1, //pulse of void damage of entire surrounding area
        [Description("")]
        inferno1,
        [Description("")]
        torrent1,
        [Description("")]
        cyclone1,
        [Description("")]
        earthquake1,
        [Description("")]
        staticshock1,
        [Description("")]
        frostbite1,
        [Description("")]
        sylvanwrath1,
        [Description("")]
        arcanesurge1,
        //Conjuration
        // -novice
        [Description("")]
        agility1,
        [Description("")]
        breed1,
        [Description("")]
        butcher1,
        [Description("")]
        equilibrium1,
        [Description("")]
        excavation1,
        [Description("")]
        flashheal1,
        [Description("")]
        intellect1,
        [Description("")]
        judgement1,
        [Description("")]
        nightvision1,
        [Description("")]
        nourishingaura1,
        [Description("")]
        plunder1,
        [Description("")]
        rapidshot1,
        [Description("")]
        regeneration1,
        [Description("")]
        silentsteps1,
        [Description("")]
        stoneskin1,
        [Description("")]
        strengthen1,
        [Description("")]
        swiftness1,
        [Description("")]
        tinkerer1,
        //Adept Teir
        [Description("")]
        agility2,
        [Description("")]
        arcanesight1,//see entities through solid blocks non sentient
        [Description("")]
        butcher2,
        [Description("")]
        equilibrium2,
        [Description("")]
        excavation2,
        [Description("")]
        flashheal2,
        [Description("")]
        healingsurge1,//permanent heal over time
        [Description("")]
        intellect2,
        [Description("")]
        judgement2,
        [Description("")]
        nourishingaura2,
        [Description("")]
        plunder2,
        [Description("")]
        polymorph1,
        [Description("")]
        prosperity1,//double item drops
        [Description("")]
        rapidshot2,
        [Description("")]
        regeneration2,
        [Description("")]
        revive1,
        [Description("")]
        silentsteps2,
        [Description("")]
        soaringleap1,
        [Description("")]
        stoneskin2,
        [Description("")]
        strengthen2,
        [Description("")]
        swiftness2,
        [Description("")]
        temperance1,
        [Description("")]
        tinkerer2,
        //Expert Tier
        [Description("")]
        dispel1,
        [Description("")]
        endlessbreath1,
        [Description("")]
        featherfall1,
        [Description("")]
        giftofthemage1,
        [Description("")]
        lavawalking1,
        [Description("")]
        markofthezephyr1,
        /// <summary>
        /// resistelements1 is declared apart from the eight single-element resist members below it,
        /// and the enum records no relation between it and them. The same holds for resistelements2
        /// in the Revert block.
        /// </summary>
        [Description("")]
        resistelements1,
        [Description("")]
        resistfire1,
        [Description("")]
        resistwater1,
        [Description("")]
        resistwind1,
        [Description("")]
        resistearth1,
        [Description("")]
        resistlightning1,
        [Description("")]
        resistfrost1,
        [Description("")]
        resistnature1,
        [Description("")]
        resistarcane1,
        [Description("")]
        siphon1,
        [Description("")]
        shadowstep1,
        [Description("")]
        surfaceascent1,
        [Description("")]
        temporalfunnel1,
        [Description("")]
        waterwalking1,
        //Revert Tier
        [Description("")]
        dispel2,
        [Description("")]
        fly1,
        [Description("")]
        giftofthemage2,
        [Description("")]
        resistelements2,
        [Description("")]
        resistfire2,
        [Description("")]
        resistwater2,
        [Description("")]
        resistwind2,
        [Description("")]
        resistearth2,
        [Description("")]
        resistlightning2,
        [Description("")]
        resistfrost2,
        [Description("")]
        resistnature2,
        [Description("")]
        resistarcane2,
        [Description("")]
        riftwalker1,//place gateway
        [Description("")]
        sacrifice1,
        [Description("")]
        siphon2,
        [Description("")]
        surfaceascent2,
        [Description("")]
        temporalfunnel2,
        [Description("")]
        tiderunner1,
        [Description("")]
        wallstrider1,
        [Description("")]
        whisperingvoid1,//invisible
        [Description("")]
        wraithwalk1,

        //Incantation
        //Novice
        [Description("")]
        barrier1,
        [Description("")]
        corpseswap1,
        [Description("")]
        runeofexplosion1,
        [Description("")]
        summoncorpse1,
        [Description("")]
        summonlight1,
        [Description("")]
        summonobjectaxe1,
        [Description("")]
        summonobjectbag1,
        [Description("")]
        summonobjectfood1,
        [Description("")]
        summonobjecthoe1,
        [Description("")]
        summonobjectknife1,
        [Description("")]
        summonobjectpickaxe1,
        [Description("")]
        summonobjectsaw1,
        [Description("")]
        summonobjectshovel1,
        [Description("")]
        summonobjectweapon1,
        /// <summary>
        /// summonobjectweapon1 above and the eight element versions from here on are separate
        /// members. ISpell exposes HasElementalVariants, but the enum itself only lists each
        /// variant as its own value.
        /// </summary>
        [Description("")]
        summonobjectweaponfire1,
        [Description("")]
        summonobjectweaponwater1,
        [Description("")]
        summonobjectweaponwind1,
        [Description("")]
        summonobjectweaponearth1,
        [Description("")]
        summonobjectweaponlightning1,
        [Description("")]
        summonobjectweaponfrost1,
        [Description("")]
        summonobjectweaponnature1,
        [Description("")]
        summonobjectweaponarcane1,
        //Adept Tier
        [Description("")]
        summonerssoul1,
        [Description("")]
        animateobject1,
        [Description("")]
        summonobjectarrow1,
        [Description("")]
        barrier2,
        [Description("")]
        duplicate1,
        [Description("")]
        runeofexplosion2,
        [Description("")]
        summonlight2,
        [Description("")]
        summonobjectaxe2,
        [Description("")]
        summonobjectfood2,
        [Description("")]
        summonobjecthoe2,
        [Description("")]
        summonobjectknife2,
        [Description("")]
        summonobjectpickaxe2,
        [Description("")]
        summonobjectsaw2,
        [Description("")]
        summonobjectshovel2,
        [Description("")]
        summonobjectweapon2,
        //Revert Tier
        [Description("")]
        summonobjectultimateweaponfire1,
        [Description("")]
        summonobjectultimateweaponwater1,
        [Description("")]
        summonobjectultimateweaponwind1,
        [Description("")]
        summonobjectultimateweaponearth1,
        [Description("")]
        summonobjectultimateweaponlightning1,
        [Description("")]
        summonobjectultimateweaponfrost1,
        [Description("")]
        summonobjectultimateweaponnature1,
        [Description("")]
        summonobjectultimateweaponarcane1,
        [Description("")]
        summonportal1,
        [Description("")]
        projectedreturn1,//return to position on load
        [Description("")]
        summonvoidvault1,//temporary
        //Master Tier
        [Description("")]
        summonerssoul2,
        [Description("")]
        animateobject2,//deactivate all animated object
        [Description("")]
        summoncompanion1,
        [Description("")]
        recallcompanion1,
        [Description("")]
        dismisscompanion1,
        [Description("")]
        unbindcompanionvessel1,
        [Description("")]
        summonskeleton1,
        /// <summary>
        /// magicmissiles1 and velocity1 are among the few members whose description attribute holds
        /// text.
        /// </summary>
        [Description("Shoots a dense orb of rust energy, dealing damage upon impact.")]
        magicmissiles1,
        /// <summary>
        /// velocity1 is the last member, so new members appended after it leave every existing
        /// value unchanged.
        /// </summary>
        [Description("Grants greatly increased runspeed.")]
        velocity1,
    }
}
