/*
 * Copies a spell settings message into the static DravoLor.configSpell object, one field at
 * a time, and replaces whatever values the client held before. One static method does all the
 * work, with no branches, loops or early returns, so control runs straight through every
 * assignment. It reads only from its argument and writes only to configSpell. configSpell is
 * reached through a static member, so the new values are visible to any code that reads that
 * member later. Thirty-nine spell blocks are copied: each has six fields from the enabled flag
 * through stats, and eleven add a range field, giving 28 × 6 + 11 × 7 = 245 assignments.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {
        /// <summary>
        /// The handler is static, so it needs no NetworkMessageRM instance and keeps no state of
        /// its own. It reads the argument and never changes it. Nothing checks the argument or
        /// configSpell before the first access. The writes are separate statements rather than one
        /// grouped step, so code that reads configSpell while this runs could see some spells
        /// updated and others not.
        /// </summary>
        public static void ClientPacketSyncSpellConfigsAtLoginSettingsIncantation(PCSyncSpellConfigsAtLoginSettingsIncantation networkMessage)
        {
            // Every block keeps the same field order: enabled flag, mana cost, cast time,
            // duration, damage, stats, then range where the spell has one. Each right-hand side
            // reads only the message, so no line depends on an earlier one, and reordering blocks
            // does not change the end state.
            DravoLor.configSpell.DISPEL1_ENABLED = networkMessage.DISPEL1_ENABLED;
            // Values are stored exactly as received, with no clamping and no merge with the old
            // value. For example, if configSpell held a DISPEL1_BASE_MANACOST of 10 and the
            // message carries 25, the client holds 25 after this line. A message carrying 0 or a
            // negative number is kept the same way.
            DravoLor.configSpell.DISPEL1_BASE_MANACOST = networkMessage.DISPEL1_BASE_MANACOST;
            DravoLor.configSpell.DISPEL1_BASE_CASTTIME = networkMessage.DISPEL1_BASE_CASTTIME;
            DravoLor.configSpell.DISPEL1_BASE_DURATION = networkMessage.DISPEL1_BASE_DURATION;
            DravoLor.configSpell.DISPEL1_BASE_DAMAGE = networkMessage.DISPEL1_BASE_DAMAGE;
            DravoLor.configSpell.DISPEL1_BASE_STATS = networkMessage.DISPEL1_BASE_STATS;
            // DISPEL1 is the first of the eleven blocks with a range field. The others are
            // GIFTOFTHEMAGE1, SIPHON1, SHADOWSTEP1, TEMPORALFUNNEL1, DISPEL2, GIFTOFTHEMAGE2,
            // RIFTWALKER1, SACRIFICE1, SIPHON2 and TEMPORALFUNNEL2. To give another spell a range,
            // the field must exist on both the message and configSpell before a matching line here
            // will compile.
            DravoLor.configSpell.DISPEL1_BASE_RANGE = networkMessage.DISPEL1_BASE_RANGE;
            // ENDLESSBREATH1 starts the first six-field block. No range is copied for it, so this
            // handler leaves any other configSpell member for this spell as it was.
            DravoLor.configSpell.ENDLESSBREATH1_ENABLED = networkMessage.ENDLESSBREATH1_ENABLED;
            DravoLor.configSpell.ENDLESSBREATH1_BASE_MANACOST = networkMessage.ENDLESSBREATH1_BASE_MANACOST;
            DravoLor.configSpell.ENDLESSBREATH1_BASE_CASTTIME = networkMessage.ENDLESSBREATH1_BASE_CASTTIME;
            DravoLor.configSpell.ENDLESSBREATH1_BASE_DURATION = networkMessage.ENDLESSBREATH1_BASE_DURATION;
            DravoLor.configSpell.ENDLESSBREATH1_BASE_DAMAGE = networkMessage.ENDLESSBREATH1_BASE_DAMAGE;
            DravoLor.configSpell.ENDLESSBREATH1_BASE_STATS = networkMessage.ENDLESSBREATH1_BASE_STATS;
            // FEATHERFALL1_ENABLED is written unconditionally, so the incoming flag replaces the
            // client's whether it turns the spell on or off. No earlier local value survives this
            // line.
            DravoLor.configSpell.FEATHERFALL1_ENABLED = networkMessage.FEATHERFALL1_ENABLED;
            DravoLor.configSpell.FEATHERFALL1_BASE_MANACOST = networkMessage.FEATHERFALL1_BASE_MANACOST;
            DravoLor.configSpell.FEATHERFALL1_BASE_CASTTIME = networkMessage.FEATHERFALL1_BASE_CASTTIME;
            DravoLor.configSpell.FEATHERFALL1_BASE_DURATION = networkMessage.FEATHERFALL1_BASE_DURATION;
            DravoLor.configSpell.FEATHERFALL1_BASE_DAMAGE = networkMessage.FEATHERFALL1_BASE_DAMAGE;
            DravoLor.configSpell.FEATHERFALL1_BASE_STATS = networkMessage.FEATHERFALL1_BASE_STATS;
            // GIFTOFTHEMAGE1 uses the seven-field layout, so its range is synced along with the
            // other six values.
            DravoLor.configSpell.GIFTOFTHEMAGE1_ENABLED = networkMessage.GIFTOFTHEMAGE1_ENABLED;
            DravoLor.configSpell.GIFTOFTHEMAGE1_BASE_MANACOST = networkMessage.GIFTOFTHEMAGE1_BASE_MANACOST;
            DravoLor.configSpell.GIFTOFTHEMAGE1_BASE_CASTTIME = networkMessage.GIFTOFTHEMAGE1_BASE_CASTTIME;
            DravoLor.configSpell.GIFTOFTHEMAGE1_BASE_DURATION = networkMessage.GIFTOFTHEMAGE1_BASE_DURATION;
            DravoLor.configSpell.GIFTOFTHEMAGE1_BASE_DAMAGE = networkMessage.GIFTOFTHEMAGE1_BASE_DAMAGE;
            DravoLor.configSpell.GIFTOFTHEMAGE1_BASE_STATS = networkMessage.GIFTOFTHEMAGE1_BASE_STATS;
            DravoLor.configSpell.GIFTOFTHEMAGE1_BASE_RANGE = networkMessage.GIFTOFTHEMAGE1_BASE_RANGE;
            // LAVAWALKING1 uses the six-field layout without range. A field that exists on the
            // message but has no line here is received and then ignored on the client. A new
            // setting therefore needs both a message field and an assignment in this method.
            DravoLor.configSpell.LAVAWALKING1_ENABLED = networkMessage.LAVAWALKING1_ENABLED;
            DravoLor.configSpell.LAVAWALKING1_BASE_MANACOST = networkMessage.LAVAWALKING1_BASE_MANACOST;
            DravoLor.configSpell.LAVAWALKING1_BASE_CASTTIME = networkMessage.LAVAWALKING1_BASE_CASTTIME;
            DravoLor.configSpell.LAVAWALKING1_BASE_DURATION = networkMessage.LAVAWALKING1_BASE_DURATION;
            DravoLor.configSpell.LAVAWALKING1_BASE_DAMAGE = networkMessage.LAVAWALKING1_BASE_DAMAGE;
            DravoLor.configSpell.LAVAWALKING1_BASE_STATS = networkMessage.LAVAWALKING1_BASE_STATS;
            // MARKOFTHEZEPHYR1_ENABLED starts another six-field block. As everywhere here, the
            // flag is copied before the numeric values, but the lines are independent, so that
            // order has no effect at runtime.
            DravoLor.configSpell.MARKOFTHEZEPHYR1_ENABLED = networkMessage.MARKOFTHEZEPHYR1_ENABLED;
            DravoLor.configSpell.MARKOFTHEZEPHYR1_BASE_MANACOST = networkMessage.MARKOFTHEZEPHYR1_BASE_MANACOST;
            DravoLor.configSpell.MARKOFTHEZEPHYR1_BASE_CASTTIME = networkMessage.MARKOFTHEZEPHYR1_BASE_CASTTIME;
            DravoLor.configSpell.MARKOFTHEZEPHYR1_BASE_DURATION = networkMessage.MARKOFTHEZEPHYR1_BASE_DURATION;
            DravoLor.configSpell.MARKOFTHEZEPHYR1_BASE_DAMAGE = networkMessage.MARKOFTHEZEPHYR1_BASE_DAMAGE;
            DravoLor.configSpell.MARKOFTHEZEPHYR1_BASE_STATS = networkMessage.MARKOFTHEZEPHYR1_BASE_STATS;
            // The next nine blocks, RESISTELEMENTS1 through RESISTARCANE1, share the six-field
            // layout with no range, which makes 9 × 6 = 54 assignments. Each element has its own
            // fields, and nothing here derives one resistance from another, so RESISTELEMENTS1
            // values do not feed into RESISTFIRE1 or the rest.
            DravoLor.configSpell.RESISTELEMENTS1_ENABLED = networkMessage.RESISTELEMENTS1_ENABLED;
            DravoLor.configSpell.RESISTELEMENTS1_BASE_MANACOST = networkMessage.RESISTELEMENTS1_BASE_MANACOST;
            DravoLor.configSpell.RESISTELEMENTS1_BASE_CASTTIME = networkMessage.RESISTELEMENTS1_BASE_CASTTIME;
            DravoLor.configSpell.RESISTELEMENTS1_BASE_DURATION = networkMessage.RESISTELEMENTS1_BASE_DURATION;
            DravoLor.configSpell.RESISTELEMENTS1_BASE_DAMAGE = networkMessage.RESISTELEMENTS1_BASE_DAMAGE;
            DravoLor.configSpell.RESISTELEMENTS1_BASE_STATS = networkMessage.RESISTELEMENTS1_BASE_STATS;
            DravoLor.configSpell.RESISTFIRE1_ENABLED = networkMessage.RESISTFIRE1_ENABLED;
            DravoLor.configSpell.RESISTFIRE1_BASE_MANACOST = networkMessage.RESISTFIRE1_BASE_MANACOST;
            DravoLor.configSpell.RESISTFIRE1_BASE_CASTTIME = networkMessage.RESISTFIRE1_BASE_CASTTIME;
            DravoLor.configSpell.RESISTFIRE1_BASE_DURATION = networkMessage.RESISTFIRE1_BASE_DURATION;
            DravoLor.configSpell.RESISTFIRE1_BASE_DAMAGE = networkMessage.RESISTFIRE1_BASE_DAMAGE;
            DravoLor.configSpell.RESISTFIRE1_BASE_STATS = networkMessage.RESISTFIRE1_BASE_STATS;
            // RESISTWATER1 copies its six values straight across. None of the resist blocks has a
            // range member in this message.
            DravoLor.configSpell.RESISTWATER1_ENABLED = networkMessage.RESISTWATER1_ENABLED;
            DravoLor.configSpell.RESISTWATER1_BASE_MANACOST = networkMessage.RESISTWATER1_BASE_MANACOST;
            DravoLor.configSpell.RESISTWATER1_BASE_CASTTIME = networkMessage.RESISTWATER1_BASE_CASTTIME;
            DravoLor.configSpell.RESISTWATER1_BASE_DURATION = networkMessage.RESISTWATER1_BASE_DURATION;
            DravoLor.configSpell.RESISTWATER1_BASE_DAMAGE = networkMessage.RESISTWATER1_BASE_DAMAGE;
            DravoLor.configSpell.RESISTWATER1_BASE_STATS = networkMessage.RESISTWATER1_BASE_STATS;
            DravoLor.configSpell.RESISTWIND1_ENABLED = networkMessage.RESISTWIND1_ENABLED;
            DravoLor.configSpell.RESISTWIND1_BASE_MANACOST = networkMessage.RESISTWIND1_BASE_MANACOST;
            DravoLor.configSpell.RESISTWIND1_BASE_CASTTIME = networkMessage.RESISTWIND1_BASE_CASTTIME;
            DravoLor.configSpell.RESISTWIND1_BASE_DURATION = networkMessage.RESISTWIND1_BASE_DURATION;
            DravoLor.configSpell.RESISTWIND1_BASE_DAMAGE = networkMessage.RESISTWIND1_BASE_DAMAGE;
            DravoLor.configSpell.RESISTWIND1_BASE_STATS = networkMessage.RESISTWIND1_BASE_STATS;
            // RESISTEARTH1 is copied like its neighbours. Both resist groups use the same element
            // order: elements, fire, water, wind, earth, lightning, frost, nature, arcane.
            // Comparing the two groups side by side makes a missed line easy to spot.
            DravoLor.configSpell.RESISTEARTH1_ENABLED = networkMessage.RESISTEARTH1_ENABLED;
            DravoLor.configSpell.RESISTEARTH1_BASE_MANACOST = networkMessage.RESISTEARTH1_BASE_MANACOST;
            DravoLor.configSpell.RESISTEARTH1_BASE_CASTTIME = networkMessage.RESISTEARTH1_BASE_CASTTIME;
            DravoLor.configSpell.RESISTEARTH1_BASE_DURATION = networkMessage.RESISTEARTH1_BASE_DURATION;
            DravoLor.configSpell.RESISTEARTH1_BASE_DAMAGE = networkMessage.RESISTEARTH1_BASE_DAMAGE;
            DravoLor.configSpell.RESISTEARTH1_BASE_STATS = networkMessage.RESISTEARTH1_BASE_STATS;
            DravoLor.configSpell.RESISTLIGHTNING1_ENABLED = networkMessage.RESISTLIGHTNING1_ENABLED;
            DravoLor.configSpell.RESISTLIGHTNING1_BASE_MANACOST = networkMessage.RESISTLIGHTNING1_BASE_MANACOST;
            DravoLor.configSpell.RESISTLIGHTNING1_BASE_CASTTIME = networkMessage.RESISTLIGHTNING1_BASE_CASTTIME;
            DravoLor.configSpell.RESISTLIGHTNING1_BASE_DURATION = networkMessage.RESISTLIGHTNING1_BASE_DURATION;
            DravoLor.configSpell.RESISTLIGHTNING1_BASE_DAMAGE = networkMessage.RESISTLIGHTNING1_BASE_DAMAGE;
            DravoLor.configSpell.RESISTLIGHTNING1_BASE_STATS = networkMessage.RESISTLIGHTNING1_BASE_STATS;
            DravoLor.configSpell.RESISTFROST1_ENABLED = networkMessage.RESISTFROST1_ENABLED;
            DravoLor.configSpell.RESISTFROST1_BASE_MANACOST = networkMessage.RESISTFROST1_BASE_MANACOST;
            DravoLor.configSpell.RESISTFROST1_BASE_CASTTIME = networkMessage.RESISTFROST1_BASE_CASTTIME;
            DravoLor.configSpell.RESISTFROST1_BASE_DURATION = networkMessage.RESISTFROST1_BASE_DURATION;
            DravoLor.configSpell.RESISTFROST1_BASE_DAMAGE = networkMessage.RESISTFROST1_BASE_DAMAGE;
            DravoLor.configSpell.RESISTFROST1_BASE_STATS = networkMessage.RESISTFROST1_BASE_STATS;
            DravoLor.configSpell.RESISTNATURE1_ENABLED = networkMessage.RESISTNATURE1_ENABLED;
            DravoLor.configSpell.RESISTNATURE1_BASE_MANACOST = networkMessage.RESISTNATURE1_BASE_MANACOST;
            DravoLor.configSpell.RESISTNATURE1_BASE_CASTTIME = networkMessage.RESISTNATURE1_BASE_CASTTIME;
            DravoLor.configSpell.RESISTNATURE1_BASE_DURATION = networkMessage.RESISTNATURE1_BASE_DURATION;
            DravoLor.configSpell.RESISTNATURE1_BASE_DAMAGE = networkMessage.RESISTNATURE1_BASE_DAMAGE;
            DravoLor.configSpell.RESISTNATURE1_BASE_STATS = networkMessage.RESISTNATURE1_BASE_STATS;
            // RESISTARCANE1 ends the first resist group. The same nine elements return later with
            // a 2 suffix and separate fields, so editing one group's values here never changes the
            // other's.
            DravoLor.configSpell.RESISTARCANE1_ENABLED = networkMessage.RESISTARCANE1_ENABLED;
            DravoLor.configSpell.RESISTARCANE1_BASE_MANACOST = networkMessage.RESISTARCANE1_BASE_MANACOST;
            DravoLor.configSpell.RESISTARCANE1_BASE_CASTTIME = networkMessage.RESISTARCANE1_BASE_CASTTIME;
            DravoLor.configSpell.RESISTARCANE1_BASE_DURATION = networkMessage.RESISTARCANE1_BASE_DURATION;
            DravoLor.configSpell.RESISTARCANE1_BASE_DAMAGE = networkMessage.RESISTARCANE1_BASE_DAMAGE;
            DravoLor.configSpell.RESISTARCANE1_BASE_STATS = networkMessage.RESISTARCANE1_BASE_STATS;
            // SIPHON1 returns to the seven-field layout. Its range line comes last in the block,
            // after stats, the same order used by every spell that has a range.
            DravoLor.configSpell.SIPHON1_ENABLED = networkMessage.SIPHON1_ENABLED;
            DravoLor.configSpell.SIPHON1_BASE_MANACOST = networkMessage.SIPHON1_BASE_MANACOST;
            DravoLor.configSpell.SIPHON1_BASE_CASTTIME = networkMessage.SIPHON1_BASE_CASTTIME;
            DravoLor.configSpell.SIPHON1_BASE_DURATION = networkMessage.SIPHON1_BASE_DURATION;
            DravoLor.configSpell.SIPHON1_BASE_DAMAGE = networkMessage.SIPHON1_BASE_DAMAGE;
            DravoLor.configSpell.SIPHON1_BASE_STATS = networkMessage.SIPHON1_BASE_STATS;
            DravoLor.configSpell.SIPHON1_BASE_RANGE = networkMessage.SIPHON1_BASE_RANGE;
            // SHADOWSTEP1 follows SIPHON1 with the same seven fields, so two range-carrying blocks
            // run back to back here. Counting seven assignments in each is a quick way to confirm
            // none was dropped.
            DravoLor.configSpell.SHADOWSTEP1_ENABLED = networkMessage.SHADOWSTEP1_ENABLED;
            DravoLor.configSpell.SHADOWSTEP1_BASE_MANACOST = networkMessage.SHADOWSTEP1_BASE_MANACOST;
            DravoLor.configSpell.SHADOWSTEP1_BASE_CASTTIME = networkMessage.SHADOWSTEP1_BASE_CASTTIME;
            DravoLor.configSpell.SHADOWSTEP1_BASE_DURATION = networkMessage.SHADOWSTEP1_BASE_DURATION;
            DravoLor.configSpell.SHADOWSTEP1_BASE_DAMAGE = networkMessage.SHADOWSTEP1_BASE_DAMAGE;
            DravoLor.configSpell.SHADOWSTEP1_BASE_STATS = networkMessage.SHADOWSTEP1_BASE_STATS;
            DravoLor.configSpell.SHADOWSTEP1_BASE_RANGE = networkMessage.SHADOWSTEP1_BASE_RANGE;
            // SURFACEASCENT1 has six fields. Like the other spells without a range, its block ends
            // at stats.
            DravoLor.configSpell.SURFACEASCENT1_ENABLED = networkMessage.SURFACEASCENT1_ENABLED;
            DravoLor.configSpell.SURFACEASCENT1_BASE_MANACOST = networkMessage.SURFACEASCENT1_BASE_MANACOST;
            DravoLor.configSpell.SURFACEASCENT1_BASE_CASTTIME = networkMessage.SURFACEASCENT1_BASE_CASTTIME;
            DravoLor.configSpell.SURFACEASCENT1_BASE_DURATION = networkMessage.SURFACEASCENT1_BASE_DURATION;
            DravoLor.configSpell.SURFACEASCENT1_BASE_DAMAGE = networkMessage.SURFACEASCENT1_BASE_DAMAGE;
            DravoLor.configSpell.SURFACEASCENT1_BASE_STATS = networkMessage.SURFACEASCENT1_BASE_STATS;
            // TEMPORALFUNNEL1 ends with a range line, as TEMPORALFUNNEL2 does later. The two are
            // separate fields, and neither value is derived from the other.
            DravoLor.configSpell.TEMPORALFUNNEL1_ENABLED = networkMessage.TEMPORALFUNNEL1_ENABLED;
            DravoLor.configSpell.TEMPORALFUNNEL1_BASE_MANACOST = networkMessage.TEMPORALFUNNEL1_BASE_MANACOST;
            DravoLor.configSpell.TEMPORALFUNNEL1_BASE_CASTTIME = networkMessage.TEMPORALFUNNEL1_BASE_CASTTIME;
            DravoLor.configSpell.TEMPORALFUNNEL1_BASE_DURATION = networkMessage.TEMPORALFUNNEL1_BASE_DURATION;
            DravoLor.configSpell.TEMPORALFUNNEL1_BASE_DAMAGE = networkMessage.TEMPORALFUNNEL1_BASE_DAMAGE;
            DravoLor.configSpell.TEMPORALFUNNEL1_BASE_STATS = networkMessage.TEMPORALFUNNEL1_BASE_STATS;
            DravoLor.configSpell.TEMPORALFUNNEL1_BASE_RANGE = networkMessage.TEMPORALFUNNEL1_BASE_RANGE;
            // DISPEL2 is copied into its own fields, independent of DISPEL1. A message that
            // disables one and enables the other leaves exactly that split in configSpell.
            DravoLor.configSpell.DISPEL2_ENABLED = networkMessage.DISPEL2_ENABLED;
            DravoLor.configSpell.DISPEL2_BASE_MANACOST = networkMessage.DISPEL2_BASE_MANACOST;
            DravoLor.configSpell.DISPEL2_BASE_CASTTIME = networkMessage.DISPEL2_BASE_CASTTIME;
            DravoLor.configSpell.DISPEL2_BASE_DURATION = networkMessage.DISPEL2_BASE_DURATION;
            DravoLor.configSpell.DISPEL2_BASE_DAMAGE = networkMessage.DISPEL2_BASE_DAMAGE;
            DravoLor.configSpell.DISPEL2_BASE_STATS = networkMessage.DISPEL2_BASE_STATS;
            DravoLor.configSpell.DISPEL2_BASE_RANGE = networkMessage.DISPEL2_BASE_RANGE;
            // FLY1 gets six fields and no range.
            DravoLor.configSpell.FLY1_ENABLED = networkMessage.FLY1_ENABLED;
            DravoLor.configSpell.FLY1_BASE_MANACOST = networkMessage.FLY1_BASE_MANACOST;
            DravoLor.configSpell.FLY1_BASE_CASTTIME = networkMessage.FLY1_BASE_CASTTIME;
            DravoLor.configSpell.FLY1_BASE_DURATION = networkMessage.FLY1_BASE_DURATION;
            DravoLor.configSpell.FLY1_BASE_DAMAGE = networkMessage.FLY1_BASE_DAMAGE;
            DravoLor.configSpell.FLY1_BASE_STATS = networkMessage.FLY1_BASE_STATS;
            // GIFTOFTHEMAGE2 has the same seven-field layout as GIFTOFTHEMAGE1, range included,
            // but writes to separate members.
            DravoLor.configSpell.GIFTOFTHEMAGE2_ENABLED = networkMessage.GIFTOFTHEMAGE2_ENABLED;
            DravoLor.configSpell.GIFTOFTHEMAGE2_BASE_MANACOST = networkMessage.GIFTOFTHEMAGE2_BASE_MANACOST;
            DravoLor.configSpell.GIFTOFTHEMAGE2_BASE_CASTTIME = networkMessage.GIFTOFTHEMAGE2_BASE_CASTTIME;
            DravoLor.configSpell.GIFTOFTHEMAGE2_BASE_DURATION = networkMessage.GIFTOFTHEMAGE2_BASE_DURATION;
            DravoLor.configSpell.GIFTOFTHEMAGE2_BASE_DAMAGE = networkMessage.GIFTOFTHEMAGE2_BASE_DAMAGE;
            DravoLor.configSpell.GIFTOFTHEMAGE2_BASE_STATS = networkMessage.GIFTOFTHEMAGE2_BASE_STATS;
            DravoLor.configSpell.GIFTOFTHEMAGE2_BASE_RANGE = networkMessage.GIFTOFTHEMAGE2_BASE_RANGE;
            // The second resist group, RESISTELEMENTS2 through RESISTARCANE2, repeats the first
            // group's element order and six-field layout. That adds another 54 assignments, so the
            // two groups together make up 108 of the 245 assignments in this method.
            DravoLor.configSpell.RESISTELEMENTS2_ENABLED = networkMessage.RESISTELEMENTS2_ENABLED;
            DravoLor.configSpell.RESISTELEMENTS2_BASE_MANACOST = networkMessage.RESISTELEMENTS2_BASE_MANACOST;
            DravoLor.configSpell.RESISTELEMENTS2_BASE_CASTTIME = networkMessage.RESISTELEMENTS2_BASE_CASTTIME;
            DravoLor.configSpell.RESISTELEMENTS2_BASE_DURATION = networkMessage.RESISTELEMENTS2_BASE_DURATION;
            DravoLor.configSpell.RESISTELEMENTS2_BASE_DAMAGE = networkMessage.RESISTELEMENTS2_BASE_DAMAGE;
            DravoLor.configSpell.RESISTELEMENTS2_BASE_STATS = networkMessage.RESISTELEMENTS2_BASE_STATS;
            DravoLor.configSpell.RESISTFIRE2_ENABLED = networkMessage.RESISTFIRE2_ENABLED;
            DravoLor.configSpell.RESISTFIRE2_BASE_MANACOST = networkMessage.RESISTFIRE2_BASE_MANACOST;
            DravoLor.configSpell.RESISTFIRE2_BASE_CASTTIME = networkMessage.RESISTFIRE2_BASE_CASTTIME;
            DravoLor.configSpell.RESISTFIRE2_BASE_DURATION = networkMessage.RESISTFIRE2_BASE_DURATION;
            DravoLor.configSpell.RESISTFIRE2_BASE_DAMAGE = networkMessage.RESISTFIRE2_BASE_DAMAGE;
            DravoLor.configSpell.RESISTFIRE2_BASE_STATS = networkMessage.RESISTFIRE2_BASE_STATS;
            DravoLor.configSpell.RESISTWATER2_ENABLED = networkMessage.RESISTWATER2_ENABLED;
            DravoLor.configSpell.RESISTWATER2_BASE_MANACOST = networkMessage.RESISTWATER2_BASE_MANACOST;
            DravoLor.configSpell.RESISTWATER2_BASE_CASTTIME = networkMessage.RESISTWATER2_BASE_CASTTIME;
            DravoLor.configSpell.RESISTWATER2_BASE_DURATION = networkMessage.RESISTWATER2_BASE_DURATION;
            DravoLor.configSpell.RESISTWATER2_BASE_DAMAGE = networkMessage.RESISTWATER2_BASE_DAMAGE;
            DravoLor.configSpell.RESISTWATER2_BASE_STATS = networkMessage.RESISTWATER2_BASE_STATS;
            DravoLor.configSpell.RESISTWIND2_ENABLED = networkMessage.RESISTWIND2_ENABLED;
            DravoLor.configSpell.RESISTWIND2_BASE_MANACOST = networkMessage.RESISTWIND2_BASE_MANACOST;
            DravoLor.configSpell.RESISTWIND2_BASE_CASTTIME = networkMessage.RESISTWIND2_BASE_CASTTIME;
            DravoLor.configSpell.RESISTWIND2_BASE_DURATION = networkMessage.RESISTWIND2_BASE_DURATION;
            DravoLor.configSpell.RESISTWIND2_BASE_DAMAGE = networkMessage.RESISTWIND2_BASE_DAMAGE;
            DravoLor.configSpell.RESISTWIND2_BASE_STATS = networkMessage.RESISTWIND2_BASE_STATS;
            DravoLor.configSpell.RESISTEARTH2_ENABLED = networkMessage.RESISTEARTH2_ENABLED;
            DravoLor.configSpell.RESISTEARTH2_BASE_MANACOST = networkMessage.RESISTEARTH2_BASE_MANACOST;
            DravoLor.configSpell.RESISTEARTH2_BASE_CASTTIME = networkMessage.RESISTEARTH2_BASE_CASTTIME;
            DravoLor.configSpell.RESISTEARTH2_BASE_DURATION = networkMessage.RESISTEARTH2_BASE_DURATION;
            DravoLor.configSpell.RESISTEARTH2_BASE_DAMAGE = networkMessage.RESISTEARTH2_BASE_DAMAGE;
            DravoLor.configSpell.RESISTEARTH2_BASE_STATS = networkMessage.RESISTEARTH2_BASE_STATS;
            DravoLor.configSpell.RESISTLIGHTNING2_ENABLED = networkMessage.RESISTLIGHTNING2_ENABLED;
            DravoLor.configSpell.RESISTLIGHTNING2_BASE_MANACOST = networkMessage.RESISTLIGHTNING2_BASE_MANACOST;
            DravoLor.configSpell.RESISTLIGHTNING2_BASE_CASTTIME = networkMessage.RESISTLIGHTNING2_BASE_CASTTIME;
            DravoLor.configSpell.RESISTLIGHTNING2_BASE_DURATION = networkMessage.RESISTLIGHTNING2_BASE_DURATION;
            DravoLor.configSpell.RESISTLIGHTNING2_BASE_DAMAGE = networkMessage.RESISTLIGHTNING2_BASE_DAMAGE;
            DravoLor.configSpell.RESISTLIGHTNING2_BASE_STATS = networkMessage.RESISTLIGHTNING2_BASE_STATS;
            // RESISTFROST2 is laid out exactly like RESISTFROST1, field for field, but targets the
            // members ending in 2.
            DravoLor.configSpell.RESISTFROST2_ENABLED = networkMessage.RESISTFROST2_ENABLED;
            DravoLor.configSpell.RESISTFROST2_BASE_MANACOST = networkMessage.RESISTFROST2_BASE_MANACOST;
            DravoLor.configSpell.RESISTFROST2_BASE_CASTTIME = networkMessage.RESISTFROST2_BASE_CASTTIME;
            DravoLor.configSpell.RESISTFROST2_BASE_DURATION = networkMessage.RESISTFROST2_BASE_DURATION;
            DravoLor.configSpell.RESISTFROST2_BASE_DAMAGE = networkMessage.RESISTFROST2_BASE_DAMAGE;
            DravoLor.configSpell.RESISTFROST2_BASE_STATS = networkMessage.RESISTFROST2_BASE_STATS;
            DravoLor.configSpell.RESISTNATURE2_ENABLED = networkMessage.RESISTNATURE2_ENABLED;
            DravoLor.configSpell.RESISTNATURE2_BASE_MANACOST = networkMessage.RESISTNATURE2_BASE_MANACOST;
            DravoLor.configSpell.RESISTNATURE2_BASE_CASTTIME = networkMessage.RESISTNATURE2_BASE_CASTTIME;
            DravoLor.configSpell.RESISTNATURE2_BASE_DURATION = networkMessage.RESISTNATURE2_BASE_DURATION;
            DravoLor.configSpell.RESISTNATURE2_BASE_DAMAGE = networkMessage.RESISTNATURE2_BASE_DAMAGE;
            DravoLor.configSpell.RESISTNATURE2_BASE_STATS = networkMessage.RESISTNATURE2_BASE_STATS;
            // RESISTARCANE2 closes the resist groups. From here on, the remaining blocks mix the
            // six- and seven-field layouts again.
            DravoLor.configSpell.RESISTARCANE2_ENABLED = networkMessage.RESISTARCANE2_ENABLED;
            DravoLor.configSpell.RESISTARCANE2_BASE_MANACOST = networkMessage.RESISTARCANE2_BASE_MANACOST;
            DravoLor.configSpell.RESISTARCANE2_BASE_CASTTIME = networkMessage.RESISTARCANE2_BASE_CASTTIME;
            DravoLor.configSpell.RESISTARCANE2_BASE_DURATION = networkMessage.RESISTARCANE2_BASE_DURATION;
            DravoLor.configSpell.RESISTARCANE2_BASE_DAMAGE = networkMessage.RESISTARCANE2_BASE_DAMAGE;
            DravoLor.configSpell.RESISTARCANE2_BASE_STATS = networkMessage.RESISTARCANE2_BASE_STATS;
            // RIFTWALKER1 carries a range, so it takes seven assignments.
            DravoLor.configSpell.RIFTWALKER1_ENABLED = networkMessage.RIFTWALKER1_ENABLED;
            DravoLor.configSpell.RIFTWALKER1_BASE_MANACOST = networkMessage.RIFTWALKER1_BASE_MANACOST;
            DravoLor.configSpell.RIFTWALKER1_BASE_CASTTIME = networkMessage.RIFTWALKER1_BASE_CASTTIME;
            DravoLor.configSpell.RIFTWALKER1_BASE_DURATION = networkMessage.RIFTWALKER1_BASE_DURATION;
            DravoLor.configSpell.RIFTWALKER1_BASE_DAMAGE = networkMessage.RIFTWALKER1_BASE_DAMAGE;
            DravoLor.configSpell.RIFTWALKER1_BASE_STATS = networkMessage.RIFTWALKER1_BASE_STATS;
            DravoLor.configSpell.RIFTWALKER1_BASE_RANGE = networkMessage.RIFTWALKER1_BASE_RANGE;
            // SACRIFICE1 writes all seven fields, including range. As with every block, the
            // handler accepts whatever numbers arrive, so the values obey only the limits the
            // sender applied when building the message.
            DravoLor.configSpell.SACRIFICE1_ENABLED = networkMessage.SACRIFICE1_ENABLED;
            DravoLor.configSpell.SACRIFICE1_BASE_MANACOST = networkMessage.SACRIFICE1_BASE_MANACOST;
            DravoLor.configSpell.SACRIFICE1_BASE_CASTTIME = networkMessage.SACRIFICE1_BASE_CASTTIME;
            DravoLor.configSpell.SACRIFICE1_BASE_DURATION = networkMessage.SACRIFICE1_BASE_DURATION;
            DravoLor.configSpell.SACRIFICE1_BASE_DAMAGE = networkMessage.SACRIFICE1_BASE_DAMAGE;
            DravoLor.configSpell.SACRIFICE1_BASE_STATS = networkMessage.SACRIFICE1_BASE_STATS;
            DravoLor.configSpell.SACRIFICE1_BASE_RANGE = networkMessage.SACRIFICE1_BASE_RANGE;
            // SIPHON2 has the same seven-field shape as SIPHON1 but its own members.
            DravoLor.configSpell.SIPHON2_ENABLED = networkMessage.SIPHON2_ENABLED;
            DravoLor.configSpell.SIPHON2_BASE_MANACOST = networkMessage.SIPHON2_BASE_MANACOST;
            DravoLor.configSpell.SIPHON2_BASE_CASTTIME = networkMessage.SIPHON2_BASE_CASTTIME;
            DravoLor.configSpell.SIPHON2_BASE_DURATION = networkMessage.SIPHON2_BASE_DURATION;
            DravoLor.configSpell.SIPHON2_BASE_DAMAGE = networkMessage.SIPHON2_BASE_DAMAGE;
            DravoLor.configSpell.SIPHON2_BASE_STATS = networkMessage.SIPHON2_BASE_STATS;
            DravoLor.configSpell.SIPHON2_BASE_RANGE = networkMessage.SIPHON2_BASE_RANGE;
            // SURFACEASCENT2 has the same six-field shape as SURFACEASCENT1.
            DravoLor.configSpell.SURFACEASCENT2_ENABLED = networkMessage.SURFACEASCENT2_ENABLED;
            DravoLor.configSpell.SURFACEASCENT2_BASE_MANACOST = networkMessage.SURFACEASCENT2_BASE_MANACOST;
            DravoLor.configSpell.SURFACEASCENT2_BASE_CASTTIME = networkMessage.SURFACEASCENT2_BASE_CASTTIME;
            DravoLor.configSpell.SURFACEASCENT2_BASE_DURATION = networkMessage.SURFACEASCENT2_BASE_DURATION;
            DravoLor.configSpell.SURFACEASCENT2_BASE_DAMAGE = networkMessage.SURFACEASCENT2_BASE_DAMAGE;
            DravoLor.configSpell.SURFACEASCENT2_BASE_STATS = networkMessage.SURFACEASCENT2_BASE_STATS;
            // TEMPORALFUNNEL2 is the last block with a range. The three blocks that follow all
            // stop at stats.
            DravoLor.configSpell.TEMPORALFUNNEL2_ENABLED = networkMessage.TEMPORALFUNNEL2_ENABLED;
            DravoLor.configSpell.TEMPORALFUNNEL2_BASE_MANACOST = networkMessage.TEMPORALFUNNEL2_BASE_MANACOST;
            DravoLor.configSpell.TEMPORALFUNNEL2_BASE_CASTTIME = networkMessage.TEMPORALFUNNEL2_BASE_CASTTIME;
            DravoLor.configSpell.TEMPORALFUNNEL2_BASE_DURATION = networkMessage.TEMPORALFUNNEL2_BASE_DURATION;
            DravoLor.configSpell.TEMPORALFUNNEL2_BASE_DAMAGE = networkMessage.TEMPORALFUNNEL2_BASE_DAMAGE;
            DravoLor.configSpell.TEMPORALFUNNEL2_BASE_STATS = networkMessage.TEMPORALFUNNEL2_BASE_STATS;
            DravoLor.configSpell.TEMPORALFUNNEL2_BASE_RANGE = networkMessage.TEMPORALFUNNEL2_BASE_RANGE;
            // TIDERUNNER1, WHISPERINGVOID1 and WRAITHWALK1 close the method with six fields each,
            // 18 assignments in all.
            DravoLor.configSpell.TIDERUNNER1_ENABLED = networkMessage.TIDERUNNER1_ENABLED;
            DravoLor.configSpell.TIDERUNNER1_BASE_MANACOST = networkMessage.TIDERUNNER1_BASE_MANACOST;
            DravoLor.configSpell.TIDERUNNER1_BASE_CASTTIME = networkMessage.TIDERUNNER1_BASE_CASTTIME;
            DravoLor.configSpell.TIDERUNNER1_BASE_DURATION = networkMessage.TIDERUNNER1_BASE_DURATION;
            DravoLor.configSpell.TIDERUNNER1_BASE_DAMAGE = networkMessage.TIDERUNNER1_BASE_DAMAGE;
            DravoLor.configSpell.TIDERUNNER1_BASE_STATS = networkMessage.TIDERUNNER1_BASE_STATS;
            // WHISPERINGVOID1 copies six fields with no range, the same shape as TIDERUNNER1 just
            // above.
            DravoLor.configSpell.WHISPERINGVOID1_ENABLED = networkMessage.WHISPERINGVOID1_ENABLED;
            DravoLor.configSpell.WHISPERINGVOID1_BASE_MANACOST = networkMessage.WHISPERINGVOID1_BASE_MANACOST;
            DravoLor.configSpell.WHISPERINGVOID1_BASE_CASTTIME = networkMessage.WHISPERINGVOID1_BASE_CASTTIME;
            DravoLor.configSpell.WHISPERINGVOID1_BASE_DURATION = networkMessage.WHISPERINGVOID1_BASE_DURATION;
            DravoLor.configSpell.WHISPERINGVOID1_BASE_DAMAGE = networkMessage.WHISPERINGVOID1_BASE_DAMAGE;
            DravoLor.configSpell.WHISPERINGVOID1_BASE_STATS = networkMessage.WHISPERINGVOID1_BASE_STATS;
            // WRAITHWALK1 is the final block. After its last write the method simply returns.
            // Nothing here raises an event, refreshes a display or recomputes derived values, so
            // code that depends on these settings picks them up only when it next reads
            // configSpell.
            DravoLor.configSpell.WRAITHWALK1_ENABLED = networkMessage.WRAITHWALK1_ENABLED;
            DravoLor.configSpell.WRAITHWALK1_BASE_MANACOST = networkMessage.WRAITHWALK1_BASE_MANACOST;
            DravoLor.configSpell.WRAITHWALK1_BASE_CASTTIME = networkMessage.WRAITHWALK1_BASE_CASTTIME;
            DravoLor.configSpell.WRAITHWALK1_BASE_DURATION = networkMessage.WRAITHWALK1_BASE_DURATION;
            DravoLor.configSpell.WRAITHWALK1_BASE_DAMAGE = networkMessage.WRAITHWALK1_BASE_DAMAGE;
            DravoLor.configSpell.WRAITHWALK1_BASE_STATS = networkMessage.WRAITHWALK1_BASE_STATS;
            DravoLor.configSpell.ENDLESSBREATH1_BASE_RANGE = networkMessage.ENDLESSBREATH1_BASE_RANGE;
            DravoLor.configSpell.FEATHERFALL1_BASE_RANGE = networkMessage.FEATHERFALL1_BASE_RANGE;
            DravoLor.configSpell.LAVAWALKING1_BASE_RANGE = networkMessage.LAVAWALKING1_BASE_RANGE;
            DravoLor.configSpell.MARKOFTHEZEPHYR1_BASE_RANGE = networkMessage.MARKOFTHEZEPHYR1_BASE_RANGE;
            DravoLor.configSpell.RESISTELEMENTS1_BASE_RANGE = networkMessage.RESISTELEMENTS1_BASE_RANGE;
            DravoLor.configSpell.RESISTFIRE1_BASE_RANGE = networkMessage.RESISTFIRE1_BASE_RANGE;
            DravoLor.configSpell.RESISTWATER1_BASE_RANGE = networkMessage.RESISTWATER1_BASE_RANGE;
            DravoLor.configSpell.RESISTWIND1_BASE_RANGE = networkMessage.RESISTWIND1_BASE_RANGE;
            DravoLor.configSpell.RESISTEARTH1_BASE_RANGE = networkMessage.RESISTEARTH1_BASE_RANGE;
            DravoLor.configSpell.RESISTLIGHTNING1_BASE_RANGE = networkMessage.RESISTLIGHTNING1_BASE_RANGE;
            DravoLor.configSpell.RESISTFROST1_BASE_RANGE = networkMessage.RESISTFROST1_BASE_RANGE;
            DravoLor.configSpell.RESISTNATURE1_BASE_RANGE = networkMessage.RESISTNATURE1_BASE_RANGE;
            DravoLor.configSpell.RESISTARCANE1_BASE_RANGE = networkMessage.RESISTARCANE1_BASE_RANGE;
            DravoLor.configSpell.SURFACEASCENT1_BASE_RANGE = networkMessage.SURFACEASCENT1_BASE_RANGE;
            DravoLor.configSpell.WATERWALKING1_ENABLED = networkMessage.WATERWALKING1_ENABLED;
            DravoLor.configSpell.WATERWALKING1_BASE_MANACOST = networkMessage.WATERWALKING1_BASE_MANACOST;
            DravoLor.configSpell.WATERWALKING1_BASE_CASTTIME = networkMessage.WATERWALKING1_BASE_CASTTIME;
            DravoLor.configSpell.WATERWALKING1_BASE_DURATION = networkMessage.WATERWALKING1_BASE_DURATION;
            DravoLor.configSpell.WATERWALKING1_BASE_DAMAGE = networkMessage.WATERWALKING1_BASE_DAMAGE;
            DravoLor.configSpell.WATERWALKING1_BASE_STATS = networkMessage.WATERWALKING1_BASE_STATS;
            DravoLor.configSpell.WATERWALKING1_BASE_RANGE = networkMessage.WATERWALKING1_BASE_RANGE;
            DravoLor.configSpell.FLY1_BASE_RANGE = networkMessage.FLY1_BASE_RANGE;
            DravoLor.configSpell.RESISTELEMENTS2_BASE_RANGE = networkMessage.RESISTELEMENTS2_BASE_RANGE;
            DravoLor.configSpell.RESISTFIRE2_BASE_RANGE = networkMessage.RESISTFIRE2_BASE_RANGE;
            DravoLor.configSpell.RESISTWATER2_BASE_RANGE = networkMessage.RESISTWATER2_BASE_RANGE;
            DravoLor.configSpell.RESISTWIND2_BASE_RANGE = networkMessage.RESISTWIND2_BASE_RANGE;
            DravoLor.configSpell.RESISTEARTH2_BASE_RANGE = networkMessage.RESISTEARTH2_BASE_RANGE;
            DravoLor.configSpell.RESISTLIGHTNING2_BASE_RANGE = networkMessage.RESISTLIGHTNING2_BASE_RANGE;
            DravoLor.configSpell.RESISTFROST2_BASE_RANGE = networkMessage.RESISTFROST2_BASE_RANGE;
            DravoLor.configSpell.RESISTNATURE2_BASE_RANGE = networkMessage.RESISTNATURE2_BASE_RANGE;
            DravoLor.configSpell.RESISTARCANE2_BASE_RANGE = networkMessage.RESISTARCANE2_BASE_RANGE;
            DravoLor.configSpell.SURFACEASCENT2_BASE_RANGE = networkMessage.SURFACEASCENT2_BASE_RANGE;
            DravoLor.configSpell.TIDERUNNER1_BASE_RANGE = networkMessage.TIDERUNNER1_BASE_RANGE;
            DravoLor.configSpell.WALLSTRIDER1_ENABLED = networkMessage.WALLSTRIDER1_ENABLED;
            DravoLor.configSpell.WALLSTRIDER1_BASE_MANACOST = networkMessage.WALLSTRIDER1_BASE_MANACOST;
            DravoLor.configSpell.WALLSTRIDER1_BASE_CASTTIME = networkMessage.WALLSTRIDER1_BASE_CASTTIME;
            DravoLor.configSpell.WALLSTRIDER1_BASE_DURATION = networkMessage.WALLSTRIDER1_BASE_DURATION;
            DravoLor.configSpell.WALLSTRIDER1_BASE_DAMAGE = networkMessage.WALLSTRIDER1_BASE_DAMAGE;
            DravoLor.configSpell.WALLSTRIDER1_BASE_STATS = networkMessage.WALLSTRIDER1_BASE_STATS;
            DravoLor.configSpell.WALLSTRIDER1_BASE_RANGE = networkMessage.WALLSTRIDER1_BASE_RANGE;
            DravoLor.configSpell.WHISPERINGVOID1_BASE_RANGE = networkMessage.WHISPERINGVOID1_BASE_RANGE;
            DravoLor.configSpell.WRAITHWALK1_BASE_RANGE = networkMessage.WRAITHWALK1_BASE_RANGE;
        }
    }
}
