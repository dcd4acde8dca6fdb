/*
 * Tracks a spell duplicate timer, a crowd control timer and a crowd control counter in the
 * entity's watched attributes, so the values live on the entity itself. Each tick adds to an
 * accumulator, and once more than a second has gathered both timers count down by one. When the
 * crowd control timer runs out, the counter is cleared. The info text reads the same three values
 * to show the seconds left, diminishing returns, or immunity.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.entitybehavior;
public class EntityBehaviorSpecialStatusEffectRM(Entity entity) : EntityBehavior(entity) {

    /// <summary>
    /// Each setter writes the value and then marks its path dirty so the change is sent out.
    /// Reading a key that was never set returns 0, which counts as no active effect.
    /// </summary>
    public int SpecialStatusSpellDuplicateTimer {
        get { return entity.WatchedAttributes.GetInt(SpecialStatusSpellDuplicateTimerTextOnly); }
        set {
            entity.WatchedAttributes.SetInt(SpecialStatusSpellDuplicateTimerTextOnly, value);
            entity.WatchedAttributes.MarkPathDirty(SpecialStatusSpellDuplicateTimerTextOnly);
        }
    }
    /// <summary>
    /// While the crowd control timer runs, a count of 4 or more makes the info text report
    /// immunity.
    /// </summary>
    public int SpecialStatusCrowdControlCounter {
        get { return entity.WatchedAttributes.GetInt(SpecialStatusCrowdControlCounterTextOnly); }
        set {
            entity.WatchedAttributes.SetInt(SpecialStatusCrowdControlCounterTextOnly, value);
            entity.WatchedAttributes.MarkPathDirty(SpecialStatusCrowdControlCounterTextOnly);
        }
    }
    /// <summary>
    /// Seconds left on the crowd control window, counted down in OnGameTick.
    /// </summary>
    public int SpecialStatusCrowdControlTimer {
        get { return entity.WatchedAttributes.GetInt(SpecialStatusCrowdControlTimerTextOnly); }
        set {
            entity.WatchedAttributes.SetInt(SpecialStatusCrowdControlTimerTextOnly, value);
            entity.WatchedAttributes.MarkPathDirty(SpecialStatusCrowdControlTimerTextOnly);
        }
    }
    /// <summary>
    /// These strings are the attribute paths, so renaming one leaves values stored under the old
    /// path unread.
    /// </summary>
    protected string SpecialStatusSpellDuplicateTimerTextOnly { get; } =
        "entity-watchedattribute-specialstatus-spellduplicate-timer_rm";
    protected string SpecialStatusCrowdControlCounterTextOnly { get; } =
        "entity-watchedattribute-specialstatus-crowdcontrol-counter_rm";
    protected string SpecialStatusCrowdControlTimerTextOnly { get; } =
        "entity-watchedattribute-specialstatus-crowdcontrol-timer_rm";

    public static string NAME { get; } = nameof(EntityBehaviorSpecialStatusEffectRM);

    public override void Initialize(EntityProperties properties, JsonObject typeAttributes) {
        // i don't actually need this, but we'll keep it.
        base.Initialize(properties, typeAttributes);
    }

    public override void GetInfoText(StringBuilder infotext) {
        // custom description for duplicated entities.
        if (entity.WatchedAttributes.GetBool("entity-watchedattribute-spellduplicate-isaduplicate_rm")) {
            infotext.AppendLine(Lang.Get("dravolor:entityinfo-specialstatus-thisisaduplicatedentity"));
            infotext.AppendLine(" ");
        }

        // A timer at 0 or below adds no lines.
        if (SpecialStatusSpellDuplicateTimer > 0) {
            infotext.AppendLine(Lang.Get("dravolor:entityinfo-specialstatus-spellduplicatetimer-1"));
            infotext.AppendLine(Lang.Get("dravolor:entityinfo-specialstatus-timer-1",
                SpecialStatusSpellDuplicateTimer));
            infotext.AppendLine(" ");
        }

        // infinite diminishing returns means just barely enough to crowd control again when the effect ends.
        // it is on pause though, essentially barely a few extra seconds.
        if (SpecialStatusCrowdControlTimer > 0 && SpecialStatusCrowdControlCounter >= 4) {
            // Immunity needs a running timer and a counter of at least 4. For example, counter 4
            // with timer 7 shows the immune line with 7, while counter 3 with timer 7 falls to the
            // diminishing returns branch.
            infotext.AppendLine(Lang.Get("dravolor:entityinfo-specialstatus-yourtargetisimmune"));
            infotext.AppendLine(Lang.Get("dravolor:entityinfo-specialstatus-timer-1",
                SpecialStatusCrowdControlTimer));
            infotext.AppendLine(" ");
        } else if (SpecialStatusCrowdControlTimer > 0) {
            infotext.AppendLine(Lang.Get("dravolor:entityinfo-specialstatus-crowdcontrol-diminishingreturns-1"));
            infotext.AppendLine(Lang.Get("dravolor:entityinfo-specialstatus-timer-1",
                SpecialStatusCrowdControlTimer));
            infotext.AppendLine(" ");
        }

        // The base text is appended after the status lines.
        base.GetInfoText(infotext);
    }

    public override string PropertyName() {
        return NAME;
    }

    /// <summary>
    /// Seconds gathered from tick deltas since the last countdown.
    /// </summary>
    private float oneSecAccum;
    public override void OnGameTick(float deltaTime) {
        base.OnGameTick(deltaTime);
        // Let's accumulate 1 second before we try something might work... probably.
        oneSecAccum += deltaTime;
        // The test is strictly greater than one second, and the reset to 0 drops any remainder.
        // With ticks of 0.6 seconds, the countdown runs on every second tick, so once per 1.2
        // seconds.
        if (oneSecAccum > 1.0) {
            oneSecAccum = 0;

            if (SpecialStatusSpellDuplicateTimer > 0) {
                SpecialStatusSpellDuplicateTimer -= 1;
            }

            if (SpecialStatusCrowdControlTimer > 0) {
                SpecialStatusCrowdControlTimer -= 1;
                // The counter is only cleared on the tick where the timer drops from above zero to
                // zero, so the next crowd control starts its count fresh.
                if (SpecialStatusCrowdControlTimer <= 0) {
                    SpecialStatusCrowdControlCounter = 0;
                }
            }
        }
    }
}
