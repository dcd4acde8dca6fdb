/*
 * Keeps three integer counters for an entity in its watched attributes so they sync to clients,
 * reports them in the entity's info text, and counts the timers down about once per second of game
 * ticks. Each property reads with a default of 0 and, on write, marks its attribute path dirty.
 * GetInfoText only reads the values. OnGameTick is the one place shown that lowers the timers, and
 * it clears the crowd-control counter when that timer runs out.
 */
using System.Text;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.entitybehavior;

public class EntityBehaviorSpecialStatusEffectRM : EntityBehavior
{
    public static string NAME { get; } = "EntityBehaviorSpecialStatusEffectRM";
    public int SpecialStatusSpellDuplicateTimer
    {
        get
        {
            // A missing attribute reads as 0, so an entity that never had the timer set shows no
            // timer line.
            return this.entity.WatchedAttributes.GetInt(SpecialStatusSpellDuplicateTimerTextOnly, 0);
        }
        set
        {
            this.entity.WatchedAttributes.SetInt(SpecialStatusSpellDuplicateTimerTextOnly, value);
            // Marking the path dirty flags the changed value for syncing, so clients showing the
            // info text see the new number.
            this.entity.WatchedAttributes.MarkPathDirty(SpecialStatusSpellDuplicateTimerTextOnly);
        }
    }
    public int SpecialStatusCrowdControlCounter
    {
        get
        {
            return this.entity.WatchedAttributes.GetInt(SpecialStatusCrowdControlCounterTextOnly, 0);
        }
        set
        {
            this.entity.WatchedAttributes.SetInt(SpecialStatusCrowdControlCounterTextOnly, value);
            this.entity.WatchedAttributes.MarkPathDirty(SpecialStatusCrowdControlCounterTextOnly);
        }
    }
    public int SpecialStatusCrowdControlTimer
    {
        get
        {
            return this.entity.WatchedAttributes.GetInt(SpecialStatusCrowdControlTimerTextOnly, 0);
        }
        set
        {
            this.entity.WatchedAttributes.SetInt(SpecialStatusCrowdControlTimerTextOnly, value);
            this.entity.WatchedAttributes.MarkPathDirty(SpecialStatusCrowdControlTimerTextOnly);
        }
    }
    /// <summary>
    /// These are the attribute keys behind the three properties. Renaming one stops old saved
    /// values from being found under the new key.
    /// </summary>
    protected string SpecialStatusSpellDuplicateTimerTextOnly { get; } = "entity-watchedattribute-specialstatus-spellduplicate-timer_rm";
    protected string SpecialStatusCrowdControlCounterTextOnly { get; } = "entity-watchedattribute-specialstatus-crowdcontrol-counter_rm";
    protected string SpecialStatusCrowdControlTimerTextOnly { get; } = "entity-watchedattribute-specialstatus-crowdcontrol-timer_rm";
    public EntityBehaviorSpecialStatusEffectRM(Entity entity) : base(entity)
    {
    }

    public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
    {
        base.Initialize(properties, typeAttributes);
    }

    public override void GetInfoText(StringBuilder infotext)
    {
        // This flag is read directly by key, with false when it is absent, rather than through a
        // property.
        if (this.entity.WatchedAttributes.GetBool("entity-watchedattribute-spellduplicate-isaduplicate_rm", false))
        {
            infotext.AppendLine(Lang.Get("dravolor:entityinfo-specialstatus-thisisaduplicatedentity"));
            infotext.AppendLine(" ");
        }
        if (SpecialStatusSpellDuplicateTimer > 0)
        {
            infotext.AppendLine(Lang.Get("dravolor:entityinfo-specialstatus-spellduplicatetimer-1"));
            infotext.AppendLine(Lang.Get("dravolor:entityinfo-specialstatus-timer-1", SpecialStatusSpellDuplicateTimer));
            infotext.AppendLine(" ");
        }
        if (SpecialStatusCrowdControlTimer > 0)
        {
            // A counter of 4 or more switches the text from diminishing returns to immunity. For
            // example, a counter of 3 shows diminishing returns and a counter of 4 shows immunity.
            // Both show the remaining seconds.
            if (SpecialStatusCrowdControlCounter >= 4)
            {
                infotext.AppendLine(Lang.Get("dravolor:entityinfo-specialstatus-yourtargetisimmune"));
                infotext.AppendLine(Lang.Get("dravolor:entityinfo-specialstatus-timer-1", SpecialStatusCrowdControlTimer));
                infotext.AppendLine(" ");
            }
            else
            {
                infotext.AppendLine(Lang.Get("dravolor:entityinfo-specialstatus-crowdcontrol-diminishingreturns-1"));
                infotext.AppendLine(Lang.Get("dravolor:entityinfo-specialstatus-timer-1", SpecialStatusCrowdControlTimer));
                infotext.AppendLine(" ");
            }
        }
        base.GetInfoText(infotext);
    }

    public override string PropertyName()
    {
        return NAME;
    }

    /// <summary>
    /// Seconds gathered since the last countdown step. The value is kept per instance and is not
    /// synced.
    /// </summary>
    float oneSecAccum = 0;
    public override void OnGameTick(float deltaTime)
    {
        base.OnGameTick(deltaTime);
        oneSecAccum += deltaTime;
        if (oneSecAccum > 1f)
        {
            // Resetting to 0 drops the overshoot, so steps come slightly more than a second apart.
            // For example, ticks of 0.6 and 0.6 reach 1.2, the step fires, and the extra 0.2 is
            // lost.
            oneSecAccum = 0;
            // Timers
            if (SpecialStatusSpellDuplicateTimer > 0)
            {
                // Each decrement goes through the setter, so every second with an active timer
                // marks the attribute dirty again.
                SpecialStatusSpellDuplicateTimer--;
            }
            if (SpecialStatusCrowdControlTimer > 0)
            {
                SpecialStatusCrowdControlTimer--;
                // reset the counter when timer is zero
                if (!(SpecialStatusCrowdControlTimer > 0))
                {
                    // The counter is cleared only on the tick where the timer drops from 1 to 0.
                    // Once the timer is already 0, the outer check skips this block.
                    SpecialStatusCrowdControlCounter = 0;
                }
            }
        }
    }
}
