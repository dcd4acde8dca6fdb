/*
 * A plain container of magic stat bonuses, with one public field per stat. Every field starts at
 * zero, so an untouched instance adds nothing. The fields are grouped by spell school (generic,
 * evocation, alteration, incantation, conjuration), each with mana cost, cast time, duration,
 * damage and stats modifiers. Then come the per-element buff duration and attack damage modifiers
 * (light, neutral, dark), followed by immunity, movement and protection entries. Nothing in this
 * class reads or combines the values; callers decide how they are applied.
 */
namespace dravolor.src.system.effects;

public class MagicStatModifiers
{
    
    /// <summary>
    /// The mana values are integers, unlike the float modifiers below.
    /// </summary>
    public int manaregen = 0;
    public int maxmana = 0;


    public float genericmodifiermanacost = 0.0f;
    public float genericmodifiercasttime = 0.0f;
    public float genericmodifierduration = 0.0f;
    public float genericmodifierdamage = 0.0f;
    public float genericmodifierstats = 0.0f;

    public float evocationmodifiermanacost = 0.0f;
    public float evocationmodifiercasttime = 0.0f;
    public float evocationmodifierduration = 0.0f;
    public float evocationmodifierdamage = 0.0f;
    public float evocationmodifierstats = 0.0f;

    public float alterationmodifiermanacost = 0.0f;
    public float alterationmodifiercasttime = 0.0f;
    public float alterationmodifierduration = 0.0f;
    public float alterationmodifierdamage = 0.0f;
    public float alterationmodifierstats = 0.0f;

    public float incantationmodifiermanacost = 0.0f;
    public float incantationmodifiercasttime = 0.0f;
    public float incantationmodifierduration = 0.0f;
    public float incantationmodifierdamage = 0.0f;
    public float incantationmodifierstats = 0.0f;

    /// <summary>
    /// Conjuration is the only school that has a time-to-live bonus on top of the five shared
    /// modifiers.
    /// </summary>
    public float conjurationbonustimetolive = 0.0f;
    public float conjurationmodifiermanacost = 0.0f;
    public float conjurationmodifiercasttime = 0.0f;
    public float conjurationmodifierduration = 0.0f;
    public float conjurationmodifierdamage = 0.0f;
    public float conjurationmodifierstats = 0.0f;

    public float genericbonusnospellmanacost = 0.0f;
    public float immunitytorustsickness = 0.0f;

    public float immunitytoessenceexhaustion = 0.0f;
    public float immunitytospellscrollexhaustion = 0.0f;
    public float immunitytopetspawningexhaustion = 0.0f;

    public float grantspassiveskillclairvoyance = 0.0f;
    public float meditationstabilitylossmodifier = 0.0f;

    public float walkspeedmodifier = 0.0f;

    public float lightbuffdurationmodifier = 0.0f;
    public float lightattackdamagemodifier = 0.0f;

    public float neutralbuffdurationmodifier = 0.0f;
    public float neutralattackdamagemodifier = 0.0f;

    public float darkbuffdurationmodifier = 0.0f;
    public float darkattackdamagemodifier = 0.0f;

    public float relativemagicprotectionmodifier = 0.0f;

}
