/*
 * Copies the spell settings carried by a received sync packet into the client's shared spell
 * configuration. The one static method reads each value off the
 * PCSyncSpellConfigsAtLoginSettingsGeneral message and writes it unchanged into the matching field
 * of the static DravoLor.configSpell object. Any client code that reads configSpell
 * afterwards therefore works with the packet's numbers instead of its own. It moves 427 values for
 * 56 spell entries, and it never checks, clamps, converts or branches on any of them. Both the
 * packet and DravoLor.configSpell must be non-null before the call, because the very first
 * assignment dereferences both.
 */
using dravolor.src.system;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {
        //Client receives server config | Receptionne la configuration du serveur
        public static void ClientPacketSyncSpellConfigsAtLoginSettingsGeneral(PCSyncSpellConfigsAtLoginSettingsGeneral networkMessage)
        {
            // If either networkMessage or DravoLor.configSpell is null, this first
            // assignment throws a NullReferenceException before any field has been written. Every
            // line in the method reads only from networkMessage and writes only to configSpell,
            // and no line reads a field that another line writes, so the lines do not depend on
            // one another. The BEFRIENDANIMAL1 entry has eight values: the seven common ones
            // (ENABLED, MANACOST, CASTTIME, DURATION, DAMAGE, STATS, RANGE) plus MAXGENERATION.
            DravoLor.configSpell.BEFRIENDANIMAL1_ENABLED = networkMessage.BEFRIENDANIMAL1_ENABLED;
            // The incoming value replaces the client's value outright rather than being added to
            // it or scaled. For example, a client holding 10 that receives 25 ends up holding 25.
            DravoLor.configSpell.BEFRIENDANIMAL1_BASE_MANACOST = networkMessage.BEFRIENDANIMAL1_BASE_MANACOST;
            DravoLor.configSpell.BEFRIENDANIMAL1_BASE_CASTTIME = networkMessage.BEFRIENDANIMAL1_BASE_CASTTIME;
            DravoLor.configSpell.BEFRIENDANIMAL1_BASE_DURATION = networkMessage.BEFRIENDANIMAL1_BASE_DURATION;
            DravoLor.configSpell.BEFRIENDANIMAL1_BASE_DAMAGE = networkMessage.BEFRIENDANIMAL1_BASE_DAMAGE;
            DravoLor.configSpell.BEFRIENDANIMAL1_BASE_STATS = networkMessage.BEFRIENDANIMAL1_BASE_STATS;
            DravoLor.configSpell.BEFRIENDANIMAL1_BASE_RANGE = networkMessage.BEFRIENDANIMAL1_BASE_RANGE;
            // MAXGENERATION is copied only for the three BEFRIENDANIMAL tiers in this method. No
            // other spell entry reads or writes a field by that name here.
            DravoLor.configSpell.BEFRIENDANIMAL1_BASE_MAXGENERATION = networkMessage.BEFRIENDANIMAL1_BASE_MAXGENERATION;
            // DIG1 uses the plain seven-value layout. Its remaining values are still copied when
            // DIG1_ENABLED arrives as false, because nothing in the method skips a group based on
            // its ENABLED flag.
            DravoLor.configSpell.DIG1_ENABLED = networkMessage.DIG1_ENABLED;
            DravoLor.configSpell.DIG1_BASE_MANACOST = networkMessage.DIG1_BASE_MANACOST;
            DravoLor.configSpell.DIG1_BASE_CASTTIME = networkMessage.DIG1_BASE_CASTTIME;
            DravoLor.configSpell.DIG1_BASE_DURATION = networkMessage.DIG1_BASE_DURATION;
            DravoLor.configSpell.DIG1_BASE_DAMAGE = networkMessage.DIG1_BASE_DAMAGE;
            DravoLor.configSpell.DIG1_BASE_STATS = networkMessage.DIG1_BASE_STATS;
            DravoLor.configSpell.DIG1_BASE_RANGE = networkMessage.DIG1_BASE_RANGE;
            // FERTILIZE1 uses the seven-value layout. Sending the same packet twice leaves exactly
            // the same configuration as sending it once, since every line is a plain overwrite
            // with no accumulation.
            DravoLor.configSpell.FERTILIZE1_ENABLED = networkMessage.FERTILIZE1_ENABLED;
            DravoLor.configSpell.FERTILIZE1_BASE_MANACOST = networkMessage.FERTILIZE1_BASE_MANACOST;
            DravoLor.configSpell.FERTILIZE1_BASE_CASTTIME = networkMessage.FERTILIZE1_BASE_CASTTIME;
            DravoLor.configSpell.FERTILIZE1_BASE_DURATION = networkMessage.FERTILIZE1_BASE_DURATION;
            DravoLor.configSpell.FERTILIZE1_BASE_DAMAGE = networkMessage.FERTILIZE1_BASE_DAMAGE;
            DravoLor.configSpell.FERTILIZE1_BASE_STATS = networkMessage.FERTILIZE1_BASE_STATS;
            DravoLor.configSpell.FERTILIZE1_BASE_RANGE = networkMessage.FERTILIZE1_BASE_RANGE;
            // GROWTH1 uses the seven-value layout. Any configSpell field that has no line in this
            // method keeps whatever value the client already held after the sync. A setting the
            // server should control therefore needs both a packet field and a copy line here.
            DravoLor.configSpell.GROWTH1_ENABLED = networkMessage.GROWTH1_ENABLED;
            DravoLor.configSpell.GROWTH1_BASE_MANACOST = networkMessage.GROWTH1_BASE_MANACOST;
            DravoLor.configSpell.GROWTH1_BASE_CASTTIME = networkMessage.GROWTH1_BASE_CASTTIME;
            DravoLor.configSpell.GROWTH1_BASE_DURATION = networkMessage.GROWTH1_BASE_DURATION;
            DravoLor.configSpell.GROWTH1_BASE_DAMAGE = networkMessage.GROWTH1_BASE_DAMAGE;
            DravoLor.configSpell.GROWTH1_BASE_STATS = networkMessage.GROWTH1_BASE_STATS;
            DravoLor.configSpell.GROWTH1_BASE_RANGE = networkMessage.GROWTH1_BASE_RANGE;
            // HYDRATION appears in this method only as tier 1, with the seven-value layout. Its
            // values land in HYDRATION1_* fields that no other line touches.
            DravoLor.configSpell.HYDRATION1_ENABLED = networkMessage.HYDRATION1_ENABLED;
            DravoLor.configSpell.HYDRATION1_BASE_MANACOST = networkMessage.HYDRATION1_BASE_MANACOST;
            DravoLor.configSpell.HYDRATION1_BASE_CASTTIME = networkMessage.HYDRATION1_BASE_CASTTIME;
            DravoLor.configSpell.HYDRATION1_BASE_DURATION = networkMessage.HYDRATION1_BASE_DURATION;
            DravoLor.configSpell.HYDRATION1_BASE_DAMAGE = networkMessage.HYDRATION1_BASE_DAMAGE;
            DravoLor.configSpell.HYDRATION1_BASE_STATS = networkMessage.HYDRATION1_BASE_STATS;
            DravoLor.configSpell.HYDRATION1_BASE_RANGE = networkMessage.HYDRATION1_BASE_RANGE;
            // IGNITE1 uses the seven-value layout. IGNITE2 and IGNITE3 are copied further down
            // into their own separately named fields, so the tiers never overwrite one another in
            // this method.
            DravoLor.configSpell.IGNITE1_ENABLED = networkMessage.IGNITE1_ENABLED;
            DravoLor.configSpell.IGNITE1_BASE_MANACOST = networkMessage.IGNITE1_BASE_MANACOST;
            DravoLor.configSpell.IGNITE1_BASE_CASTTIME = networkMessage.IGNITE1_BASE_CASTTIME;
            DravoLor.configSpell.IGNITE1_BASE_DURATION = networkMessage.IGNITE1_BASE_DURATION;
            DravoLor.configSpell.IGNITE1_BASE_DAMAGE = networkMessage.IGNITE1_BASE_DAMAGE;
            DravoLor.configSpell.IGNITE1_BASE_STATS = networkMessage.IGNITE1_BASE_STATS;
            DravoLor.configSpell.IGNITE1_BASE_RANGE = networkMessage.IGNITE1_BASE_RANGE;
            // REAP1 uses the seven-value layout. REAP2 and REAP3 follow later, each with the same
            // seven field suffixes and its own tier number.
            DravoLor.configSpell.REAP1_ENABLED = networkMessage.REAP1_ENABLED;
            DravoLor.configSpell.REAP1_BASE_MANACOST = networkMessage.REAP1_BASE_MANACOST;
            DravoLor.configSpell.REAP1_BASE_CASTTIME = networkMessage.REAP1_BASE_CASTTIME;
            DravoLor.configSpell.REAP1_BASE_DURATION = networkMessage.REAP1_BASE_DURATION;
            DravoLor.configSpell.REAP1_BASE_DAMAGE = networkMessage.REAP1_BASE_DAMAGE;
            DravoLor.configSpell.REAP1_BASE_STATS = networkMessage.REAP1_BASE_STATS;
            DravoLor.configSpell.REAP1_BASE_RANGE = networkMessage.REAP1_BASE_RANGE;
            // TELEKINESIS1 is one of the nine-value entries. It carries the common seven plus
            // MAXENTITIES and MAXREACH, which come straight after RANGE.
            DravoLor.configSpell.TELEKINESIS1_ENABLED = networkMessage.TELEKINESIS1_ENABLED;
            DravoLor.configSpell.TELEKINESIS1_BASE_MANACOST = networkMessage.TELEKINESIS1_BASE_MANACOST;
            DravoLor.configSpell.TELEKINESIS1_BASE_CASTTIME = networkMessage.TELEKINESIS1_BASE_CASTTIME;
            DravoLor.configSpell.TELEKINESIS1_BASE_DURATION = networkMessage.TELEKINESIS1_BASE_DURATION;
            DravoLor.configSpell.TELEKINESIS1_BASE_DAMAGE = networkMessage.TELEKINESIS1_BASE_DAMAGE;
            DravoLor.configSpell.TELEKINESIS1_BASE_STATS = networkMessage.TELEKINESIS1_BASE_STATS;
            DravoLor.configSpell.TELEKINESIS1_BASE_RANGE = networkMessage.TELEKINESIS1_BASE_RANGE;
            // MAXENTITIES and MAXREACH exist only on the TELEKINESIS tiers in this method. Like
            // every other value here, each is copied without any bound check, so a zero or
            // negative value from the packet reaches configSpell unchanged.
            DravoLor.configSpell.TELEKINESIS1_BASE_MAXENTITIES = networkMessage.TELEKINESIS1_BASE_MAXENTITIES;
            DravoLor.configSpell.TELEKINESIS1_BASE_MAXREACH = networkMessage.TELEKINESIS1_BASE_MAXREACH;
            // TEMPORALTOUCH1 opens the touch family, which also covers FIRE, WATER, WIND, EARTH,
            // LIGHTNING, FROST, NATURE and ARCANE. In all three tiers, each touch entry uses an
            // eight-value layout: the common seven plus MAXTARGETS.
            DravoLor.configSpell.TEMPORALTOUCH1_ENABLED = networkMessage.TEMPORALTOUCH1_ENABLED;
            DravoLor.configSpell.TEMPORALTOUCH1_BASE_MANACOST = networkMessage.TEMPORALTOUCH1_BASE_MANACOST;
            DravoLor.configSpell.TEMPORALTOUCH1_BASE_CASTTIME = networkMessage.TEMPORALTOUCH1_BASE_CASTTIME;
            DravoLor.configSpell.TEMPORALTOUCH1_BASE_DURATION = networkMessage.TEMPORALTOUCH1_BASE_DURATION;
            DravoLor.configSpell.TEMPORALTOUCH1_BASE_DAMAGE = networkMessage.TEMPORALTOUCH1_BASE_DAMAGE;
            DravoLor.configSpell.TEMPORALTOUCH1_BASE_STATS = networkMessage.TEMPORALTOUCH1_BASE_STATS;
            DravoLor.configSpell.TEMPORALTOUCH1_BASE_RANGE = networkMessage.TEMPORALTOUCH1_BASE_RANGE;
            // MAXTARGETS is the extra field shared by every touch entry. It is copied last in each
            // touch group, after RANGE.
            DravoLor.configSpell.TEMPORALTOUCH1_BASE_MAXTARGETS = networkMessage.TEMPORALTOUCH1_BASE_MAXTARGETS;
            // FIRETOUCH1 uses the eight-value touch layout. Its fields are named separately from
            // IGNITE1, so the two entries never share or overwrite a value here.
            DravoLor.configSpell.FIRETOUCH1_ENABLED = networkMessage.FIRETOUCH1_ENABLED;
            DravoLor.configSpell.FIRETOUCH1_BASE_MANACOST = networkMessage.FIRETOUCH1_BASE_MANACOST;
            DravoLor.configSpell.FIRETOUCH1_BASE_CASTTIME = networkMessage.FIRETOUCH1_BASE_CASTTIME;
            DravoLor.configSpell.FIRETOUCH1_BASE_DURATION = networkMessage.FIRETOUCH1_BASE_DURATION;
            DravoLor.configSpell.FIRETOUCH1_BASE_DAMAGE = networkMessage.FIRETOUCH1_BASE_DAMAGE;
            DravoLor.configSpell.FIRETOUCH1_BASE_STATS = networkMessage.FIRETOUCH1_BASE_STATS;
            DravoLor.configSpell.FIRETOUCH1_BASE_RANGE = networkMessage.FIRETOUCH1_BASE_RANGE;
            DravoLor.configSpell.FIRETOUCH1_BASE_MAXTARGETS = networkMessage.FIRETOUCH1_BASE_MAXTARGETS;
            // WATERTOUCH1 uses the eight-value touch layout. It is copied independently of
            // HYDRATION1, which has its own seven-value entry above.
            DravoLor.configSpell.WATERTOUCH1_ENABLED = networkMessage.WATERTOUCH1_ENABLED;
            DravoLor.configSpell.WATERTOUCH1_BASE_MANACOST = networkMessage.WATERTOUCH1_BASE_MANACOST;
            DravoLor.configSpell.WATERTOUCH1_BASE_CASTTIME = networkMessage.WATERTOUCH1_BASE_CASTTIME;
            DravoLor.configSpell.WATERTOUCH1_BASE_DURATION = networkMessage.WATERTOUCH1_BASE_DURATION;
            DravoLor.configSpell.WATERTOUCH1_BASE_DAMAGE = networkMessage.WATERTOUCH1_BASE_DAMAGE;
            DravoLor.configSpell.WATERTOUCH1_BASE_STATS = networkMessage.WATERTOUCH1_BASE_STATS;
            DravoLor.configSpell.WATERTOUCH1_BASE_RANGE = networkMessage.WATERTOUCH1_BASE_RANGE;
            DravoLor.configSpell.WATERTOUCH1_BASE_MAXTARGETS = networkMessage.WATERTOUCH1_BASE_MAXTARGETS;
            // WINDTOUCH1 uses the eight-value touch layout, with MAXTARGETS closing the group as
            // in every touch entry.
            DravoLor.configSpell.WINDTOUCH1_ENABLED = networkMessage.WINDTOUCH1_ENABLED;
            DravoLor.configSpell.WINDTOUCH1_BASE_MANACOST = networkMessage.WINDTOUCH1_BASE_MANACOST;
            DravoLor.configSpell.WINDTOUCH1_BASE_CASTTIME = networkMessage.WINDTOUCH1_BASE_CASTTIME;
            DravoLor.configSpell.WINDTOUCH1_BASE_DURATION = networkMessage.WINDTOUCH1_BASE_DURATION;
            DravoLor.configSpell.WINDTOUCH1_BASE_DAMAGE = networkMessage.WINDTOUCH1_BASE_DAMAGE;
            DravoLor.configSpell.WINDTOUCH1_BASE_STATS = networkMessage.WINDTOUCH1_BASE_STATS;
            DravoLor.configSpell.WINDTOUCH1_BASE_RANGE = networkMessage.WINDTOUCH1_BASE_RANGE;
            DravoLor.configSpell.WINDTOUCH1_BASE_MAXTARGETS = networkMessage.WINDTOUCH1_BASE_MAXTARGETS;
            // EARTHTOUCH1 uses the eight-value touch layout. Its fields are separate from the DIG
            // tiers, so copying one does not change the other.
            DravoLor.configSpell.EARTHTOUCH1_ENABLED = networkMessage.EARTHTOUCH1_ENABLED;
            DravoLor.configSpell.EARTHTOUCH1_BASE_MANACOST = networkMessage.EARTHTOUCH1_BASE_MANACOST;
            DravoLor.configSpell.EARTHTOUCH1_BASE_CASTTIME = networkMessage.EARTHTOUCH1_BASE_CASTTIME;
            DravoLor.configSpell.EARTHTOUCH1_BASE_DURATION = networkMessage.EARTHTOUCH1_BASE_DURATION;
            DravoLor.configSpell.EARTHTOUCH1_BASE_DAMAGE = networkMessage.EARTHTOUCH1_BASE_DAMAGE;
            DravoLor.configSpell.EARTHTOUCH1_BASE_STATS = networkMessage.EARTHTOUCH1_BASE_STATS;
            DravoLor.configSpell.EARTHTOUCH1_BASE_RANGE = networkMessage.EARTHTOUCH1_BASE_RANGE;
            DravoLor.configSpell.EARTHTOUCH1_BASE_MAXTARGETS = networkMessage.EARTHTOUCH1_BASE_MAXTARGETS;
            // LIGHTNINGTOUCH1 uses the eight-value touch layout. As with every group, its DAMAGE
            // value is copied even when its ENABLED value is false.
            DravoLor.configSpell.LIGHTNINGTOUCH1_ENABLED = networkMessage.LIGHTNINGTOUCH1_ENABLED;
            DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_MANACOST = networkMessage.LIGHTNINGTOUCH1_BASE_MANACOST;
            DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_CASTTIME = networkMessage.LIGHTNINGTOUCH1_BASE_CASTTIME;
            DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_DURATION = networkMessage.LIGHTNINGTOUCH1_BASE_DURATION;
            DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_DAMAGE = networkMessage.LIGHTNINGTOUCH1_BASE_DAMAGE;
            DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_STATS = networkMessage.LIGHTNINGTOUCH1_BASE_STATS;
            DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_RANGE = networkMessage.LIGHTNINGTOUCH1_BASE_RANGE;
            DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_MAXTARGETS = networkMessage.LIGHTNINGTOUCH1_BASE_MAXTARGETS;
            // FROSTTOUCH1 uses the eight-value touch layout and follows exactly the same field
            // order as the other touch entries.
            DravoLor.configSpell.FROSTTOUCH1_ENABLED = networkMessage.FROSTTOUCH1_ENABLED;
            DravoLor.configSpell.FROSTTOUCH1_BASE_MANACOST = networkMessage.FROSTTOUCH1_BASE_MANACOST;
            DravoLor.configSpell.FROSTTOUCH1_BASE_CASTTIME = networkMessage.FROSTTOUCH1_BASE_CASTTIME;
            DravoLor.configSpell.FROSTTOUCH1_BASE_DURATION = networkMessage.FROSTTOUCH1_BASE_DURATION;
            DravoLor.configSpell.FROSTTOUCH1_BASE_DAMAGE = networkMessage.FROSTTOUCH1_BASE_DAMAGE;
            DravoLor.configSpell.FROSTTOUCH1_BASE_STATS = networkMessage.FROSTTOUCH1_BASE_STATS;
            DravoLor.configSpell.FROSTTOUCH1_BASE_RANGE = networkMessage.FROSTTOUCH1_BASE_RANGE;
            DravoLor.configSpell.FROSTTOUCH1_BASE_MAXTARGETS = networkMessage.FROSTTOUCH1_BASE_MAXTARGETS;
            // NATURETOUCH1 uses the eight-value touch layout. It is copied separately from the
            // GROWTH, FERTILIZE and REAP entries, whose fields carry different names.
            DravoLor.configSpell.NATURETOUCH1_ENABLED = networkMessage.NATURETOUCH1_ENABLED;
            DravoLor.configSpell.NATURETOUCH1_BASE_MANACOST = networkMessage.NATURETOUCH1_BASE_MANACOST;
            DravoLor.configSpell.NATURETOUCH1_BASE_CASTTIME = networkMessage.NATURETOUCH1_BASE_CASTTIME;
            DravoLor.configSpell.NATURETOUCH1_BASE_DURATION = networkMessage.NATURETOUCH1_BASE_DURATION;
            DravoLor.configSpell.NATURETOUCH1_BASE_DAMAGE = networkMessage.NATURETOUCH1_BASE_DAMAGE;
            DravoLor.configSpell.NATURETOUCH1_BASE_STATS = networkMessage.NATURETOUCH1_BASE_STATS;
            DravoLor.configSpell.NATURETOUCH1_BASE_RANGE = networkMessage.NATURETOUCH1_BASE_RANGE;
            DravoLor.configSpell.NATURETOUCH1_BASE_MAXTARGETS = networkMessage.NATURETOUCH1_BASE_MAXTARGETS;
            // ARCANETOUCH1 is the last touch entry of tier 1. Once its MAXTARGETS line has run,
            // every tier-1 touch value on the client matches the packet.
            DravoLor.configSpell.ARCANETOUCH1_ENABLED = networkMessage.ARCANETOUCH1_ENABLED;
            DravoLor.configSpell.ARCANETOUCH1_BASE_MANACOST = networkMessage.ARCANETOUCH1_BASE_MANACOST;
            DravoLor.configSpell.ARCANETOUCH1_BASE_CASTTIME = networkMessage.ARCANETOUCH1_BASE_CASTTIME;
            DravoLor.configSpell.ARCANETOUCH1_BASE_DURATION = networkMessage.ARCANETOUCH1_BASE_DURATION;
            DravoLor.configSpell.ARCANETOUCH1_BASE_DAMAGE = networkMessage.ARCANETOUCH1_BASE_DAMAGE;
            DravoLor.configSpell.ARCANETOUCH1_BASE_STATS = networkMessage.ARCANETOUCH1_BASE_STATS;
            DravoLor.configSpell.ARCANETOUCH1_BASE_RANGE = networkMessage.ARCANETOUCH1_BASE_RANGE;
            DravoLor.configSpell.ARCANETOUCH1_BASE_MAXTARGETS = networkMessage.ARCANETOUCH1_BASE_MAXTARGETS;
            // TRUENORTH1 is the only TRUENORTH tier in this method. Its RANGE line stands last in
            // the method.
            DravoLor.configSpell.TRUENORTH1_ENABLED = networkMessage.TRUENORTH1_ENABLED;
            DravoLor.configSpell.TRUENORTH1_BASE_MANACOST = networkMessage.TRUENORTH1_BASE_MANACOST;
            DravoLor.configSpell.TRUENORTH1_BASE_CASTTIME = networkMessage.TRUENORTH1_BASE_CASTTIME;
            DravoLor.configSpell.TRUENORTH1_BASE_DURATION = networkMessage.TRUENORTH1_BASE_DURATION;
            DravoLor.configSpell.TRUENORTH1_BASE_DAMAGE = networkMessage.TRUENORTH1_BASE_DAMAGE;
            // TRUENORTH1 ends on STATS rather than on RANGE or a target limit, so this is the last
            // TRUENORTH value the method copies.
            DravoLor.configSpell.TRUENORTH1_BASE_STATS = networkMessage.TRUENORTH1_BASE_STATS;
            // BEFRIENDANIMAL2 starts the tier-2 block with the same eight-value layout as
            // BEFRIENDANIMAL1, MAXGENERATION included. It writes only BEFRIENDANIMAL2_* fields, so
            // tier 1 keeps the values it was just given.
            DravoLor.configSpell.BEFRIENDANIMAL2_ENABLED = networkMessage.BEFRIENDANIMAL2_ENABLED;
            DravoLor.configSpell.BEFRIENDANIMAL2_BASE_MANACOST = networkMessage.BEFRIENDANIMAL2_BASE_MANACOST;
            DravoLor.configSpell.BEFRIENDANIMAL2_BASE_CASTTIME = networkMessage.BEFRIENDANIMAL2_BASE_CASTTIME;
            DravoLor.configSpell.BEFRIENDANIMAL2_BASE_DURATION = networkMessage.BEFRIENDANIMAL2_BASE_DURATION;
            DravoLor.configSpell.BEFRIENDANIMAL2_BASE_DAMAGE = networkMessage.BEFRIENDANIMAL2_BASE_DAMAGE;
            DravoLor.configSpell.BEFRIENDANIMAL2_BASE_STATS = networkMessage.BEFRIENDANIMAL2_BASE_STATS;
            DravoLor.configSpell.BEFRIENDANIMAL2_BASE_RANGE = networkMessage.BEFRIENDANIMAL2_BASE_RANGE;
            // MAXGENERATION for tier 2 is copied as sent, with no comparison to the tier-1 or
            // tier-3 value. Nothing in this method requires the tiers to be ordered by size.
            DravoLor.configSpell.BEFRIENDANIMAL2_BASE_MAXGENERATION = networkMessage.BEFRIENDANIMAL2_BASE_MAXGENERATION;
            // DETECTRIFT1 appears only as tier 1 and uses the seven-value layout. It sits among
            // tier-2 entries but writes only its own DETECTRIFT1_* fields.
            DravoLor.configSpell.DETECTRIFT1_ENABLED = networkMessage.DETECTRIFT1_ENABLED;
            DravoLor.configSpell.DETECTRIFT1_BASE_MANACOST = networkMessage.DETECTRIFT1_BASE_MANACOST;
            DravoLor.configSpell.DETECTRIFT1_BASE_CASTTIME = networkMessage.DETECTRIFT1_BASE_CASTTIME;
            DravoLor.configSpell.DETECTRIFT1_BASE_DURATION = networkMessage.DETECTRIFT1_BASE_DURATION;
            DravoLor.configSpell.DETECTRIFT1_BASE_DAMAGE = networkMessage.DETECTRIFT1_BASE_DAMAGE;
            DravoLor.configSpell.DETECTRIFT1_BASE_STATS = networkMessage.DETECTRIFT1_BASE_STATS;
            DravoLor.configSpell.DETECTRIFT1_BASE_RANGE = networkMessage.DETECTRIFT1_BASE_RANGE;
            // DIG2 uses the seven-value layout. For example, a packet carrying 15 for
            // DIG1_BASE_MANACOST and 30 for DIG2_BASE_MANACOST leaves those same two numbers in
            // the two separate fields.
            DravoLor.configSpell.DIG2_ENABLED = networkMessage.DIG2_ENABLED;
            DravoLor.configSpell.DIG2_BASE_MANACOST = networkMessage.DIG2_BASE_MANACOST;
            DravoLor.configSpell.DIG2_BASE_CASTTIME = networkMessage.DIG2_BASE_CASTTIME;
            DravoLor.configSpell.DIG2_BASE_DURATION = networkMessage.DIG2_BASE_DURATION;
            DravoLor.configSpell.DIG2_BASE_DAMAGE = networkMessage.DIG2_BASE_DAMAGE;
            DravoLor.configSpell.DIG2_BASE_STATS = networkMessage.DIG2_BASE_STATS;
            DravoLor.configSpell.DIG2_BASE_RANGE = networkMessage.DIG2_BASE_RANGE;
            // FERTILIZE2 uses the seven-value layout, with fields named in parallel to FERTILIZE1
            // and FERTILIZE3.
            DravoLor.configSpell.FERTILIZE2_ENABLED = networkMessage.FERTILIZE2_ENABLED;
            DravoLor.configSpell.FERTILIZE2_BASE_MANACOST = networkMessage.FERTILIZE2_BASE_MANACOST;
            DravoLor.configSpell.FERTILIZE2_BASE_CASTTIME = networkMessage.FERTILIZE2_BASE_CASTTIME;
            DravoLor.configSpell.FERTILIZE2_BASE_DURATION = networkMessage.FERTILIZE2_BASE_DURATION;
            DravoLor.configSpell.FERTILIZE2_BASE_DAMAGE = networkMessage.FERTILIZE2_BASE_DAMAGE;
            DravoLor.configSpell.FERTILIZE2_BASE_STATS = networkMessage.FERTILIZE2_BASE_STATS;
            DravoLor.configSpell.FERTILIZE2_BASE_RANGE = networkMessage.FERTILIZE2_BASE_RANGE;
            // GROWTH2 uses the seven-value layout. Like every value here, its CASTTIME and
            // DURATION arrive unchecked, so a zero from the packet is stored as zero.
            DravoLor.configSpell.GROWTH2_ENABLED = networkMessage.GROWTH2_ENABLED;
            DravoLor.configSpell.GROWTH2_BASE_MANACOST = networkMessage.GROWTH2_BASE_MANACOST;
            DravoLor.configSpell.GROWTH2_BASE_CASTTIME = networkMessage.GROWTH2_BASE_CASTTIME;
            DravoLor.configSpell.GROWTH2_BASE_DURATION = networkMessage.GROWTH2_BASE_DURATION;
            DravoLor.configSpell.GROWTH2_BASE_DAMAGE = networkMessage.GROWTH2_BASE_DAMAGE;
            DravoLor.configSpell.GROWTH2_BASE_STATS = networkMessage.GROWTH2_BASE_STATS;
            DravoLor.configSpell.GROWTH2_BASE_RANGE = networkMessage.GROWTH2_BASE_RANGE;
            // IGNITE2 uses the seven-value layout and writes only IGNITE2_* fields.
            DravoLor.configSpell.IGNITE2_ENABLED = networkMessage.IGNITE2_ENABLED;
            DravoLor.configSpell.IGNITE2_BASE_MANACOST = networkMessage.IGNITE2_BASE_MANACOST;
            DravoLor.configSpell.IGNITE2_BASE_CASTTIME = networkMessage.IGNITE2_BASE_CASTTIME;
            DravoLor.configSpell.IGNITE2_BASE_DURATION = networkMessage.IGNITE2_BASE_DURATION;
            DravoLor.configSpell.IGNITE2_BASE_DAMAGE = networkMessage.IGNITE2_BASE_DAMAGE;
            DravoLor.configSpell.IGNITE2_BASE_STATS = networkMessage.IGNITE2_BASE_STATS;
            DravoLor.configSpell.IGNITE2_BASE_RANGE = networkMessage.IGNITE2_BASE_RANGE;
            // MENDOBJECT1 appears only as tier 1 in this method and uses the seven-value layout.
            DravoLor.configSpell.MENDOBJECT1_ENABLED = networkMessage.MENDOBJECT1_ENABLED;
            DravoLor.configSpell.MENDOBJECT1_BASE_MANACOST = networkMessage.MENDOBJECT1_BASE_MANACOST;
            DravoLor.configSpell.MENDOBJECT1_BASE_CASTTIME = networkMessage.MENDOBJECT1_BASE_CASTTIME;
            DravoLor.configSpell.MENDOBJECT1_BASE_DURATION = networkMessage.MENDOBJECT1_BASE_DURATION;
            DravoLor.configSpell.MENDOBJECT1_BASE_DAMAGE = networkMessage.MENDOBJECT1_BASE_DAMAGE;
            DravoLor.configSpell.MENDOBJECT1_BASE_STATS = networkMessage.MENDOBJECT1_BASE_STATS;
            DravoLor.configSpell.MENDOBJECT1_BASE_RANGE = networkMessage.MENDOBJECT1_BASE_RANGE;
            // PRISE1 appears only as tier 1 in this method and uses the seven-value layout. Its
            // fields are copied by name, like every other entry.
            DravoLor.configSpell.PRISE1_ENABLED = networkMessage.PRISE1_ENABLED;
            DravoLor.configSpell.PRISE1_BASE_MANACOST = networkMessage.PRISE1_BASE_MANACOST;
            DravoLor.configSpell.PRISE1_BASE_CASTTIME = networkMessage.PRISE1_BASE_CASTTIME;
            DravoLor.configSpell.PRISE1_BASE_DURATION = networkMessage.PRISE1_BASE_DURATION;
            DravoLor.configSpell.PRISE1_BASE_DAMAGE = networkMessage.PRISE1_BASE_DAMAGE;
            DravoLor.configSpell.PRISE1_BASE_STATS = networkMessage.PRISE1_BASE_STATS;
            DravoLor.configSpell.PRISE1_BASE_RANGE = networkMessage.PRISE1_BASE_RANGE;
            // REAP2 uses the seven-value layout and writes only REAP2_* fields.
            DravoLor.configSpell.REAP2_ENABLED = networkMessage.REAP2_ENABLED;
            DravoLor.configSpell.REAP2_BASE_MANACOST = networkMessage.REAP2_BASE_MANACOST;
            DravoLor.configSpell.REAP2_BASE_CASTTIME = networkMessage.REAP2_BASE_CASTTIME;
            DravoLor.configSpell.REAP2_BASE_DURATION = networkMessage.REAP2_BASE_DURATION;
            DravoLor.configSpell.REAP2_BASE_DAMAGE = networkMessage.REAP2_BASE_DAMAGE;
            DravoLor.configSpell.REAP2_BASE_STATS = networkMessage.REAP2_BASE_STATS;
            DravoLor.configSpell.REAP2_BASE_RANGE = networkMessage.REAP2_BASE_RANGE;
            // TELEKINESIS2 uses the nine-value layout, with MAXENTITIES and MAXREACH after RANGE,
            // the same as tiers 1 and 3.
            DravoLor.configSpell.TELEKINESIS2_ENABLED = networkMessage.TELEKINESIS2_ENABLED;
            DravoLor.configSpell.TELEKINESIS2_BASE_MANACOST = networkMessage.TELEKINESIS2_BASE_MANACOST;
            DravoLor.configSpell.TELEKINESIS2_BASE_CASTTIME = networkMessage.TELEKINESIS2_BASE_CASTTIME;
            DravoLor.configSpell.TELEKINESIS2_BASE_DURATION = networkMessage.TELEKINESIS2_BASE_DURATION;
            DravoLor.configSpell.TELEKINESIS2_BASE_DAMAGE = networkMessage.TELEKINESIS2_BASE_DAMAGE;
            DravoLor.configSpell.TELEKINESIS2_BASE_STATS = networkMessage.TELEKINESIS2_BASE_STATS;
            DravoLor.configSpell.TELEKINESIS2_BASE_RANGE = networkMessage.TELEKINESIS2_BASE_RANGE;
            // The tier-2 MAXENTITIES is stored without being compared to the tier-1 value, so a
            // packet may give a higher tier a smaller limit and this method accepts it.
            DravoLor.configSpell.TELEKINESIS2_BASE_MAXENTITIES = networkMessage.TELEKINESIS2_BASE_MAXENTITIES;
            DravoLor.configSpell.TELEKINESIS2_BASE_MAXREACH = networkMessage.TELEKINESIS2_BASE_MAXREACH;
            // TEMPORALTOUCH2 opens the tier-2 touch entries, each using the same eight-value touch
            // layout and field order as tier 1.
            DravoLor.configSpell.TEMPORALTOUCH2_ENABLED = networkMessage.TEMPORALTOUCH2_ENABLED;
            DravoLor.configSpell.TEMPORALTOUCH2_BASE_MANACOST = networkMessage.TEMPORALTOUCH2_BASE_MANACOST;
            DravoLor.configSpell.TEMPORALTOUCH2_BASE_CASTTIME = networkMessage.TEMPORALTOUCH2_BASE_CASTTIME;
            DravoLor.configSpell.TEMPORALTOUCH2_BASE_DURATION = networkMessage.TEMPORALTOUCH2_BASE_DURATION;
            DravoLor.configSpell.TEMPORALTOUCH2_BASE_DAMAGE = networkMessage.TEMPORALTOUCH2_BASE_DAMAGE;
            DravoLor.configSpell.TEMPORALTOUCH2_BASE_STATS = networkMessage.TEMPORALTOUCH2_BASE_STATS;
            DravoLor.configSpell.TEMPORALTOUCH2_BASE_RANGE = networkMessage.TEMPORALTOUCH2_BASE_RANGE;
            DravoLor.configSpell.TEMPORALTOUCH2_BASE_MAXTARGETS = networkMessage.TEMPORALTOUCH2_BASE_MAXTARGETS;
            // FIRETOUCH2 uses the eight-value touch layout and writes only FIRETOUCH2_* fields.
            DravoLor.configSpell.FIRETOUCH2_ENABLED = networkMessage.FIRETOUCH2_ENABLED;
            DravoLor.configSpell.FIRETOUCH2_BASE_MANACOST = networkMessage.FIRETOUCH2_BASE_MANACOST;
            DravoLor.configSpell.FIRETOUCH2_BASE_CASTTIME = networkMessage.FIRETOUCH2_BASE_CASTTIME;
            DravoLor.configSpell.FIRETOUCH2_BASE_DURATION = networkMessage.FIRETOUCH2_BASE_DURATION;
            DravoLor.configSpell.FIRETOUCH2_BASE_DAMAGE = networkMessage.FIRETOUCH2_BASE_DAMAGE;
            DravoLor.configSpell.FIRETOUCH2_BASE_STATS = networkMessage.FIRETOUCH2_BASE_STATS;
            DravoLor.configSpell.FIRETOUCH2_BASE_RANGE = networkMessage.FIRETOUCH2_BASE_RANGE;
            DravoLor.configSpell.FIRETOUCH2_BASE_MAXTARGETS = networkMessage.FIRETOUCH2_BASE_MAXTARGETS;
            // WATERTOUCH2 uses the eight-value touch layout. Its MAXTARGETS goes into its own
            // field, separate from the tier-1 and tier-3 limits.
            DravoLor.configSpell.WATERTOUCH2_ENABLED = networkMessage.WATERTOUCH2_ENABLED;
            DravoLor.configSpell.WATERTOUCH2_BASE_MANACOST = networkMessage.WATERTOUCH2_BASE_MANACOST;
            DravoLor.configSpell.WATERTOUCH2_BASE_CASTTIME = networkMessage.WATERTOUCH2_BASE_CASTTIME;
            DravoLor.configSpell.WATERTOUCH2_BASE_DURATION = networkMessage.WATERTOUCH2_BASE_DURATION;
            DravoLor.configSpell.WATERTOUCH2_BASE_DAMAGE = networkMessage.WATERTOUCH2_BASE_DAMAGE;
            DravoLor.configSpell.WATERTOUCH2_BASE_STATS = networkMessage.WATERTOUCH2_BASE_STATS;
            DravoLor.configSpell.WATERTOUCH2_BASE_RANGE = networkMessage.WATERTOUCH2_BASE_RANGE;
            DravoLor.configSpell.WATERTOUCH2_BASE_MAXTARGETS = networkMessage.WATERTOUCH2_BASE_MAXTARGETS;
            // WINDTOUCH2 uses the eight-value touch layout.
            DravoLor.configSpell.WINDTOUCH2_ENABLED = networkMessage.WINDTOUCH2_ENABLED;
            DravoLor.configSpell.WINDTOUCH2_BASE_MANACOST = networkMessage.WINDTOUCH2_BASE_MANACOST;
            DravoLor.configSpell.WINDTOUCH2_BASE_CASTTIME = networkMessage.WINDTOUCH2_BASE_CASTTIME;
            DravoLor.configSpell.WINDTOUCH2_BASE_DURATION = networkMessage.WINDTOUCH2_BASE_DURATION;
            DravoLor.configSpell.WINDTOUCH2_BASE_DAMAGE = networkMessage.WINDTOUCH2_BASE_DAMAGE;
            DravoLor.configSpell.WINDTOUCH2_BASE_STATS = networkMessage.WINDTOUCH2_BASE_STATS;
            DravoLor.configSpell.WINDTOUCH2_BASE_RANGE = networkMessage.WINDTOUCH2_BASE_RANGE;
            DravoLor.configSpell.WINDTOUCH2_BASE_MAXTARGETS = networkMessage.WINDTOUCH2_BASE_MAXTARGETS;
            // EARTHTOUCH2 uses the eight-value touch layout. After its last line, EARTHTOUCH1 and
            // EARTHTOUCH2 both hold packet values, each in its own fields.
            DravoLor.configSpell.EARTHTOUCH2_ENABLED = networkMessage.EARTHTOUCH2_ENABLED;
            DravoLor.configSpell.EARTHTOUCH2_BASE_MANACOST = networkMessage.EARTHTOUCH2_BASE_MANACOST;
            DravoLor.configSpell.EARTHTOUCH2_BASE_CASTTIME = networkMessage.EARTHTOUCH2_BASE_CASTTIME;
            DravoLor.configSpell.EARTHTOUCH2_BASE_DURATION = networkMessage.EARTHTOUCH2_BASE_DURATION;
            DravoLor.configSpell.EARTHTOUCH2_BASE_DAMAGE = networkMessage.EARTHTOUCH2_BASE_DAMAGE;
            DravoLor.configSpell.EARTHTOUCH2_BASE_STATS = networkMessage.EARTHTOUCH2_BASE_STATS;
            DravoLor.configSpell.EARTHTOUCH2_BASE_RANGE = networkMessage.EARTHTOUCH2_BASE_RANGE;
            DravoLor.configSpell.EARTHTOUCH2_BASE_MAXTARGETS = networkMessage.EARTHTOUCH2_BASE_MAXTARGETS;
            // LIGHTNINGTOUCH2 uses the eight-value touch layout.
            DravoLor.configSpell.LIGHTNINGTOUCH2_ENABLED = networkMessage.LIGHTNINGTOUCH2_ENABLED;
            DravoLor.configSpell.LIGHTNINGTOUCH2_BASE_MANACOST = networkMessage.LIGHTNINGTOUCH2_BASE_MANACOST;
            DravoLor.configSpell.LIGHTNINGTOUCH2_BASE_CASTTIME = networkMessage.LIGHTNINGTOUCH2_BASE_CASTTIME;
            DravoLor.configSpell.LIGHTNINGTOUCH2_BASE_DURATION = networkMessage.LIGHTNINGTOUCH2_BASE_DURATION;
            DravoLor.configSpell.LIGHTNINGTOUCH2_BASE_DAMAGE = networkMessage.LIGHTNINGTOUCH2_BASE_DAMAGE;
            DravoLor.configSpell.LIGHTNINGTOUCH2_BASE_STATS = networkMessage.LIGHTNINGTOUCH2_BASE_STATS;
            DravoLor.configSpell.LIGHTNINGTOUCH2_BASE_RANGE = networkMessage.LIGHTNINGTOUCH2_BASE_RANGE;
            DravoLor.configSpell.LIGHTNINGTOUCH2_BASE_MAXTARGETS = networkMessage.LIGHTNINGTOUCH2_BASE_MAXTARGETS;
            // FROSTTOUCH2 uses the eight-value touch layout, with DAMAGE and MAXTARGETS copied
            // unscaled.
            DravoLor.configSpell.FROSTTOUCH2_ENABLED = networkMessage.FROSTTOUCH2_ENABLED;
            DravoLor.configSpell.FROSTTOUCH2_BASE_MANACOST = networkMessage.FROSTTOUCH2_BASE_MANACOST;
            DravoLor.configSpell.FROSTTOUCH2_BASE_CASTTIME = networkMessage.FROSTTOUCH2_BASE_CASTTIME;
            DravoLor.configSpell.FROSTTOUCH2_BASE_DURATION = networkMessage.FROSTTOUCH2_BASE_DURATION;
            DravoLor.configSpell.FROSTTOUCH2_BASE_DAMAGE = networkMessage.FROSTTOUCH2_BASE_DAMAGE;
            DravoLor.configSpell.FROSTTOUCH2_BASE_STATS = networkMessage.FROSTTOUCH2_BASE_STATS;
            DravoLor.configSpell.FROSTTOUCH2_BASE_RANGE = networkMessage.FROSTTOUCH2_BASE_RANGE;
            DravoLor.configSpell.FROSTTOUCH2_BASE_MAXTARGETS = networkMessage.FROSTTOUCH2_BASE_MAXTARGETS;
            // NATURETOUCH2 uses the eight-value touch layout.
            DravoLor.configSpell.NATURETOUCH2_ENABLED = networkMessage.NATURETOUCH2_ENABLED;
            DravoLor.configSpell.NATURETOUCH2_BASE_MANACOST = networkMessage.NATURETOUCH2_BASE_MANACOST;
            DravoLor.configSpell.NATURETOUCH2_BASE_CASTTIME = networkMessage.NATURETOUCH2_BASE_CASTTIME;
            DravoLor.configSpell.NATURETOUCH2_BASE_DURATION = networkMessage.NATURETOUCH2_BASE_DURATION;
            DravoLor.configSpell.NATURETOUCH2_BASE_DAMAGE = networkMessage.NATURETOUCH2_BASE_DAMAGE;
            DravoLor.configSpell.NATURETOUCH2_BASE_STATS = networkMessage.NATURETOUCH2_BASE_STATS;
            DravoLor.configSpell.NATURETOUCH2_BASE_RANGE = networkMessage.NATURETOUCH2_BASE_RANGE;
            DravoLor.configSpell.NATURETOUCH2_BASE_MAXTARGETS = networkMessage.NATURETOUCH2_BASE_MAXTARGETS;
            // ARCANETOUCH2 closes the tier-2 touch entries. From this point on, the values copied
            // are tier-3 entries and the single-tier entries that appear among them.
            DravoLor.configSpell.ARCANETOUCH2_ENABLED = networkMessage.ARCANETOUCH2_ENABLED;
            DravoLor.configSpell.ARCANETOUCH2_BASE_MANACOST = networkMessage.ARCANETOUCH2_BASE_MANACOST;
            DravoLor.configSpell.ARCANETOUCH2_BASE_CASTTIME = networkMessage.ARCANETOUCH2_BASE_CASTTIME;
            DravoLor.configSpell.ARCANETOUCH2_BASE_DURATION = networkMessage.ARCANETOUCH2_BASE_DURATION;
            DravoLor.configSpell.ARCANETOUCH2_BASE_DAMAGE = networkMessage.ARCANETOUCH2_BASE_DAMAGE;
            DravoLor.configSpell.ARCANETOUCH2_BASE_STATS = networkMessage.ARCANETOUCH2_BASE_STATS;
            DravoLor.configSpell.ARCANETOUCH2_BASE_RANGE = networkMessage.ARCANETOUCH2_BASE_RANGE;
            DravoLor.configSpell.ARCANETOUCH2_BASE_MAXTARGETS = networkMessage.ARCANETOUCH2_BASE_MAXTARGETS;
            // BEFRIENDANIMAL3 is the third and last BEFRIENDANIMAL tier, with the same eight-value
            // layout including MAXGENERATION.
            DravoLor.configSpell.BEFRIENDANIMAL3_ENABLED = networkMessage.BEFRIENDANIMAL3_ENABLED;
            DravoLor.configSpell.BEFRIENDANIMAL3_BASE_MANACOST = networkMessage.BEFRIENDANIMAL3_BASE_MANACOST;
            DravoLor.configSpell.BEFRIENDANIMAL3_BASE_CASTTIME = networkMessage.BEFRIENDANIMAL3_BASE_CASTTIME;
            DravoLor.configSpell.BEFRIENDANIMAL3_BASE_DURATION = networkMessage.BEFRIENDANIMAL3_BASE_DURATION;
            DravoLor.configSpell.BEFRIENDANIMAL3_BASE_DAMAGE = networkMessage.BEFRIENDANIMAL3_BASE_DAMAGE;
            DravoLor.configSpell.BEFRIENDANIMAL3_BASE_STATS = networkMessage.BEFRIENDANIMAL3_BASE_STATS;
            DravoLor.configSpell.BEFRIENDANIMAL3_BASE_RANGE = networkMessage.BEFRIENDANIMAL3_BASE_RANGE;
            // This is the last MAXGENERATION line. Each of the three tiers ends up holding exactly
            // the number the packet carried for it.
            DravoLor.configSpell.BEFRIENDANIMAL3_BASE_MAXGENERATION = networkMessage.BEFRIENDANIMAL3_BASE_MAXGENERATION;
            // BINDAFFINITY1 appears only as tier 1 in this method and uses the seven-value layout.
            DravoLor.configSpell.BINDAFFINITY1_ENABLED = networkMessage.BINDAFFINITY1_ENABLED;
            DravoLor.configSpell.BINDAFFINITY1_BASE_MANACOST = networkMessage.BINDAFFINITY1_BASE_MANACOST;
            DravoLor.configSpell.BINDAFFINITY1_BASE_CASTTIME = networkMessage.BINDAFFINITY1_BASE_CASTTIME;
            DravoLor.configSpell.BINDAFFINITY1_BASE_DURATION = networkMessage.BINDAFFINITY1_BASE_DURATION;
            DravoLor.configSpell.BINDAFFINITY1_BASE_DAMAGE = networkMessage.BINDAFFINITY1_BASE_DAMAGE;
            DravoLor.configSpell.BINDAFFINITY1_BASE_STATS = networkMessage.BINDAFFINITY1_BASE_STATS;
            DravoLor.configSpell.BINDAFFINITY1_BASE_RANGE = networkMessage.BINDAFFINITY1_BASE_RANGE;
            // BLINK1 appears only as tier 1 in this method and uses the seven-value layout. Its
            // RANGE is copied unchecked like every other RANGE.
            DravoLor.configSpell.BLINK1_ENABLED = networkMessage.BLINK1_ENABLED;
            DravoLor.configSpell.BLINK1_BASE_MANACOST = networkMessage.BLINK1_BASE_MANACOST;
            DravoLor.configSpell.BLINK1_BASE_CASTTIME = networkMessage.BLINK1_BASE_CASTTIME;
            DravoLor.configSpell.BLINK1_BASE_DURATION = networkMessage.BLINK1_BASE_DURATION;
            DravoLor.configSpell.BLINK1_BASE_DAMAGE = networkMessage.BLINK1_BASE_DAMAGE;
            DravoLor.configSpell.BLINK1_BASE_STATS = networkMessage.BLINK1_BASE_STATS;
            DravoLor.configSpell.BLINK1_BASE_RANGE = networkMessage.BLINK1_BASE_RANGE;
            // DIG3 uses the seven-value layout and is the last DIG tier copied here.
            DravoLor.configSpell.DIG3_ENABLED = networkMessage.DIG3_ENABLED;
            DravoLor.configSpell.DIG3_BASE_MANACOST = networkMessage.DIG3_BASE_MANACOST;
            DravoLor.configSpell.DIG3_BASE_CASTTIME = networkMessage.DIG3_BASE_CASTTIME;
            DravoLor.configSpell.DIG3_BASE_DURATION = networkMessage.DIG3_BASE_DURATION;
            DravoLor.configSpell.DIG3_BASE_DAMAGE = networkMessage.DIG3_BASE_DAMAGE;
            DravoLor.configSpell.DIG3_BASE_STATS = networkMessage.DIG3_BASE_STATS;
            DravoLor.configSpell.DIG3_BASE_RANGE = networkMessage.DIG3_BASE_RANGE;
            // FERTILIZE3 uses the seven-value layout and is the last FERTILIZE tier copied here.
            DravoLor.configSpell.FERTILIZE3_ENABLED = networkMessage.FERTILIZE3_ENABLED;
            DravoLor.configSpell.FERTILIZE3_BASE_MANACOST = networkMessage.FERTILIZE3_BASE_MANACOST;
            DravoLor.configSpell.FERTILIZE3_BASE_CASTTIME = networkMessage.FERTILIZE3_BASE_CASTTIME;
            DravoLor.configSpell.FERTILIZE3_BASE_DURATION = networkMessage.FERTILIZE3_BASE_DURATION;
            DravoLor.configSpell.FERTILIZE3_BASE_DAMAGE = networkMessage.FERTILIZE3_BASE_DAMAGE;
            DravoLor.configSpell.FERTILIZE3_BASE_STATS = networkMessage.FERTILIZE3_BASE_STATS;
            DravoLor.configSpell.FERTILIZE3_BASE_RANGE = networkMessage.FERTILIZE3_BASE_RANGE;
            // GROWTH3 uses the seven-value layout and is the last GROWTH tier copied here.
            DravoLor.configSpell.GROWTH3_ENABLED = networkMessage.GROWTH3_ENABLED;
            DravoLor.configSpell.GROWTH3_BASE_MANACOST = networkMessage.GROWTH3_BASE_MANACOST;
            DravoLor.configSpell.GROWTH3_BASE_CASTTIME = networkMessage.GROWTH3_BASE_CASTTIME;
            DravoLor.configSpell.GROWTH3_BASE_DURATION = networkMessage.GROWTH3_BASE_DURATION;
            DravoLor.configSpell.GROWTH3_BASE_DAMAGE = networkMessage.GROWTH3_BASE_DAMAGE;
            DravoLor.configSpell.GROWTH3_BASE_STATS = networkMessage.GROWTH3_BASE_STATS;
            DravoLor.configSpell.GROWTH3_BASE_RANGE = networkMessage.GROWTH3_BASE_RANGE;
            // IGNITE3 uses the seven-value layout and is the last IGNITE tier copied here.
            DravoLor.configSpell.IGNITE3_ENABLED = networkMessage.IGNITE3_ENABLED;
            DravoLor.configSpell.IGNITE3_BASE_MANACOST = networkMessage.IGNITE3_BASE_MANACOST;
            DravoLor.configSpell.IGNITE3_BASE_CASTTIME = networkMessage.IGNITE3_BASE_CASTTIME;
            DravoLor.configSpell.IGNITE3_BASE_DURATION = networkMessage.IGNITE3_BASE_DURATION;
            DravoLor.configSpell.IGNITE3_BASE_DAMAGE = networkMessage.IGNITE3_BASE_DAMAGE;
            DravoLor.configSpell.IGNITE3_BASE_STATS = networkMessage.IGNITE3_BASE_STATS;
            DravoLor.configSpell.IGNITE3_BASE_RANGE = networkMessage.IGNITE3_BASE_RANGE;
            // PRESERVATION1 appears only as tier 1 in this method and uses the seven-value layout.
            DravoLor.configSpell.PRESERVATION1_ENABLED = networkMessage.PRESERVATION1_ENABLED;
            DravoLor.configSpell.PRESERVATION1_BASE_MANACOST = networkMessage.PRESERVATION1_BASE_MANACOST;
            DravoLor.configSpell.PRESERVATION1_BASE_CASTTIME = networkMessage.PRESERVATION1_BASE_CASTTIME;
            DravoLor.configSpell.PRESERVATION1_BASE_DURATION = networkMessage.PRESERVATION1_BASE_DURATION;
            DravoLor.configSpell.PRESERVATION1_BASE_DAMAGE = networkMessage.PRESERVATION1_BASE_DAMAGE;
            DravoLor.configSpell.PRESERVATION1_BASE_STATS = networkMessage.PRESERVATION1_BASE_STATS;
            DravoLor.configSpell.PRESERVATION1_BASE_RANGE = networkMessage.PRESERVATION1_BASE_RANGE;
            // REAP3 uses the seven-value layout and is the last REAP tier copied here.
            DravoLor.configSpell.REAP3_ENABLED = networkMessage.REAP3_ENABLED;
            DravoLor.configSpell.REAP3_BASE_MANACOST = networkMessage.REAP3_BASE_MANACOST;
            DravoLor.configSpell.REAP3_BASE_CASTTIME = networkMessage.REAP3_BASE_CASTTIME;
            DravoLor.configSpell.REAP3_BASE_DURATION = networkMessage.REAP3_BASE_DURATION;
            DravoLor.configSpell.REAP3_BASE_DAMAGE = networkMessage.REAP3_BASE_DAMAGE;
            DravoLor.configSpell.REAP3_BASE_STATS = networkMessage.REAP3_BASE_STATS;
            DravoLor.configSpell.REAP3_BASE_RANGE = networkMessage.REAP3_BASE_RANGE;
            // TELEKINESIS3 uses the nine-value layout and is the last TELEKINESIS tier.
            // MAXENTITIES and MAXREACH again follow RANGE.
            DravoLor.configSpell.TELEKINESIS3_ENABLED = networkMessage.TELEKINESIS3_ENABLED;
            DravoLor.configSpell.TELEKINESIS3_BASE_MANACOST = networkMessage.TELEKINESIS3_BASE_MANACOST;
            DravoLor.configSpell.TELEKINESIS3_BASE_CASTTIME = networkMessage.TELEKINESIS3_BASE_CASTTIME;
            DravoLor.configSpell.TELEKINESIS3_BASE_DURATION = networkMessage.TELEKINESIS3_BASE_DURATION;
            DravoLor.configSpell.TELEKINESIS3_BASE_DAMAGE = networkMessage.TELEKINESIS3_BASE_DAMAGE;
            DravoLor.configSpell.TELEKINESIS3_BASE_STATS = networkMessage.TELEKINESIS3_BASE_STATS;
            DravoLor.configSpell.TELEKINESIS3_BASE_RANGE = networkMessage.TELEKINESIS3_BASE_RANGE;
            DravoLor.configSpell.TELEKINESIS3_BASE_MAXENTITIES = networkMessage.TELEKINESIS3_BASE_MAXENTITIES;
            // This is the last MAXREACH line. All three TELEKINESIS tiers now hold their packet
            // values for both extra limits.
            DravoLor.configSpell.TELEKINESIS3_BASE_MAXREACH = networkMessage.TELEKINESIS3_BASE_MAXREACH;
            // TEMPORALTOUCH3 opens the tier-3 touch entries. The nine touch spells are copied in
            // the same order as in tiers 1 and 2.
            DravoLor.configSpell.TEMPORALTOUCH3_ENABLED = networkMessage.TEMPORALTOUCH3_ENABLED;
            DravoLor.configSpell.TEMPORALTOUCH3_BASE_MANACOST = networkMessage.TEMPORALTOUCH3_BASE_MANACOST;
            DravoLor.configSpell.TEMPORALTOUCH3_BASE_CASTTIME = networkMessage.TEMPORALTOUCH3_BASE_CASTTIME;
            DravoLor.configSpell.TEMPORALTOUCH3_BASE_DURATION = networkMessage.TEMPORALTOUCH3_BASE_DURATION;
            DravoLor.configSpell.TEMPORALTOUCH3_BASE_DAMAGE = networkMessage.TEMPORALTOUCH3_BASE_DAMAGE;
            DravoLor.configSpell.TEMPORALTOUCH3_BASE_STATS = networkMessage.TEMPORALTOUCH3_BASE_STATS;
            DravoLor.configSpell.TEMPORALTOUCH3_BASE_RANGE = networkMessage.TEMPORALTOUCH3_BASE_RANGE;
            DravoLor.configSpell.TEMPORALTOUCH3_BASE_MAXTARGETS = networkMessage.TEMPORALTOUCH3_BASE_MAXTARGETS;
            // FIRETOUCH3 uses the eight-value touch layout.
            DravoLor.configSpell.FIRETOUCH3_ENABLED = networkMessage.FIRETOUCH3_ENABLED;
            DravoLor.configSpell.FIRETOUCH3_BASE_MANACOST = networkMessage.FIRETOUCH3_BASE_MANACOST;
            DravoLor.configSpell.FIRETOUCH3_BASE_CASTTIME = networkMessage.FIRETOUCH3_BASE_CASTTIME;
            DravoLor.configSpell.FIRETOUCH3_BASE_DURATION = networkMessage.FIRETOUCH3_BASE_DURATION;
            DravoLor.configSpell.FIRETOUCH3_BASE_DAMAGE = networkMessage.FIRETOUCH3_BASE_DAMAGE;
            DravoLor.configSpell.FIRETOUCH3_BASE_STATS = networkMessage.FIRETOUCH3_BASE_STATS;
            DravoLor.configSpell.FIRETOUCH3_BASE_RANGE = networkMessage.FIRETOUCH3_BASE_RANGE;
            DravoLor.configSpell.FIRETOUCH3_BASE_MAXTARGETS = networkMessage.FIRETOUCH3_BASE_MAXTARGETS;
            // WATERTOUCH3 uses the eight-value touch layout.
            DravoLor.configSpell.WATERTOUCH3_ENABLED = networkMessage.WATERTOUCH3_ENABLED;
            DravoLor.configSpell.WATERTOUCH3_BASE_MANACOST = networkMessage.WATERTOUCH3_BASE_MANACOST;
            DravoLor.configSpell.WATERTOUCH3_BASE_CASTTIME = networkMessage.WATERTOUCH3_BASE_CASTTIME;
            DravoLor.configSpell.WATERTOUCH3_BASE_DURATION = networkMessage.WATERTOUCH3_BASE_DURATION;
            DravoLor.configSpell.WATERTOUCH3_BASE_DAMAGE = networkMessage.WATERTOUCH3_BASE_DAMAGE;
            DravoLor.configSpell.WATERTOUCH3_BASE_STATS = networkMessage.WATERTOUCH3_BASE_STATS;
            DravoLor.configSpell.WATERTOUCH3_BASE_RANGE = networkMessage.WATERTOUCH3_BASE_RANGE;
            DravoLor.configSpell.WATERTOUCH3_BASE_MAXTARGETS = networkMessage.WATERTOUCH3_BASE_MAXTARGETS;
            // WINDTOUCH3 uses the eight-value touch layout.
            DravoLor.configSpell.WINDTOUCH3_ENABLED = networkMessage.WINDTOUCH3_ENABLED;
            DravoLor.configSpell.WINDTOUCH3_BASE_MANACOST = networkMessage.WINDTOUCH3_BASE_MANACOST;
            DravoLor.configSpell.WINDTOUCH3_BASE_CASTTIME = networkMessage.WINDTOUCH3_BASE_CASTTIME;
            DravoLor.configSpell.WINDTOUCH3_BASE_DURATION = networkMessage.WINDTOUCH3_BASE_DURATION;
            DravoLor.configSpell.WINDTOUCH3_BASE_DAMAGE = networkMessage.WINDTOUCH3_BASE_DAMAGE;
            DravoLor.configSpell.WINDTOUCH3_BASE_STATS = networkMessage.WINDTOUCH3_BASE_STATS;
            DravoLor.configSpell.WINDTOUCH3_BASE_RANGE = networkMessage.WINDTOUCH3_BASE_RANGE;
            DravoLor.configSpell.WINDTOUCH3_BASE_MAXTARGETS = networkMessage.WINDTOUCH3_BASE_MAXTARGETS;
            // EARTHTOUCH3 uses the eight-value touch layout.
            DravoLor.configSpell.EARTHTOUCH3_ENABLED = networkMessage.EARTHTOUCH3_ENABLED;
            DravoLor.configSpell.EARTHTOUCH3_BASE_MANACOST = networkMessage.EARTHTOUCH3_BASE_MANACOST;
            DravoLor.configSpell.EARTHTOUCH3_BASE_CASTTIME = networkMessage.EARTHTOUCH3_BASE_CASTTIME;
            DravoLor.configSpell.EARTHTOUCH3_BASE_DURATION = networkMessage.EARTHTOUCH3_BASE_DURATION;
            DravoLor.configSpell.EARTHTOUCH3_BASE_DAMAGE = networkMessage.EARTHTOUCH3_BASE_DAMAGE;
            DravoLor.configSpell.EARTHTOUCH3_BASE_STATS = networkMessage.EARTHTOUCH3_BASE_STATS;
            DravoLor.configSpell.EARTHTOUCH3_BASE_RANGE = networkMessage.EARTHTOUCH3_BASE_RANGE;
            DravoLor.configSpell.EARTHTOUCH3_BASE_MAXTARGETS = networkMessage.EARTHTOUCH3_BASE_MAXTARGETS;
            // LIGHTNINGTOUCH3 uses the eight-value touch layout.
            DravoLor.configSpell.LIGHTNINGTOUCH3_ENABLED = networkMessage.LIGHTNINGTOUCH3_ENABLED;
            DravoLor.configSpell.LIGHTNINGTOUCH3_BASE_MANACOST = networkMessage.LIGHTNINGTOUCH3_BASE_MANACOST;
            DravoLor.configSpell.LIGHTNINGTOUCH3_BASE_CASTTIME = networkMessage.LIGHTNINGTOUCH3_BASE_CASTTIME;
            DravoLor.configSpell.LIGHTNINGTOUCH3_BASE_DURATION = networkMessage.LIGHTNINGTOUCH3_BASE_DURATION;
            DravoLor.configSpell.LIGHTNINGTOUCH3_BASE_DAMAGE = networkMessage.LIGHTNINGTOUCH3_BASE_DAMAGE;
            DravoLor.configSpell.LIGHTNINGTOUCH3_BASE_STATS = networkMessage.LIGHTNINGTOUCH3_BASE_STATS;
            DravoLor.configSpell.LIGHTNINGTOUCH3_BASE_RANGE = networkMessage.LIGHTNINGTOUCH3_BASE_RANGE;
            DravoLor.configSpell.LIGHTNINGTOUCH3_BASE_MAXTARGETS = networkMessage.LIGHTNINGTOUCH3_BASE_MAXTARGETS;
            // FROSTTOUCH3 uses the eight-value touch layout.
            DravoLor.configSpell.FROSTTOUCH3_ENABLED = networkMessage.FROSTTOUCH3_ENABLED;
            DravoLor.configSpell.FROSTTOUCH3_BASE_MANACOST = networkMessage.FROSTTOUCH3_BASE_MANACOST;
            DravoLor.configSpell.FROSTTOUCH3_BASE_CASTTIME = networkMessage.FROSTTOUCH3_BASE_CASTTIME;
            DravoLor.configSpell.FROSTTOUCH3_BASE_DURATION = networkMessage.FROSTTOUCH3_BASE_DURATION;
            DravoLor.configSpell.FROSTTOUCH3_BASE_DAMAGE = networkMessage.FROSTTOUCH3_BASE_DAMAGE;
            DravoLor.configSpell.FROSTTOUCH3_BASE_STATS = networkMessage.FROSTTOUCH3_BASE_STATS;
            DravoLor.configSpell.FROSTTOUCH3_BASE_RANGE = networkMessage.FROSTTOUCH3_BASE_RANGE;
            DravoLor.configSpell.FROSTTOUCH3_BASE_MAXTARGETS = networkMessage.FROSTTOUCH3_BASE_MAXTARGETS;
            // NATURETOUCH3 uses the eight-value touch layout.
            DravoLor.configSpell.NATURETOUCH3_ENABLED = networkMessage.NATURETOUCH3_ENABLED;
            DravoLor.configSpell.NATURETOUCH3_BASE_MANACOST = networkMessage.NATURETOUCH3_BASE_MANACOST;
            DravoLor.configSpell.NATURETOUCH3_BASE_CASTTIME = networkMessage.NATURETOUCH3_BASE_CASTTIME;
            DravoLor.configSpell.NATURETOUCH3_BASE_DURATION = networkMessage.NATURETOUCH3_BASE_DURATION;
            DravoLor.configSpell.NATURETOUCH3_BASE_DAMAGE = networkMessage.NATURETOUCH3_BASE_DAMAGE;
            DravoLor.configSpell.NATURETOUCH3_BASE_STATS = networkMessage.NATURETOUCH3_BASE_STATS;
            DravoLor.configSpell.NATURETOUCH3_BASE_RANGE = networkMessage.NATURETOUCH3_BASE_RANGE;
            DravoLor.configSpell.NATURETOUCH3_BASE_MAXTARGETS = networkMessage.NATURETOUCH3_BASE_MAXTARGETS;
            // ARCANETOUCH3 is the final entry the method copies, in the eight-value touch layout.
            DravoLor.configSpell.ARCANETOUCH3_ENABLED = networkMessage.ARCANETOUCH3_ENABLED;
            DravoLor.configSpell.ARCANETOUCH3_BASE_MANACOST = networkMessage.ARCANETOUCH3_BASE_MANACOST;
            DravoLor.configSpell.ARCANETOUCH3_BASE_CASTTIME = networkMessage.ARCANETOUCH3_BASE_CASTTIME;
            DravoLor.configSpell.ARCANETOUCH3_BASE_DURATION = networkMessage.ARCANETOUCH3_BASE_DURATION;
            DravoLor.configSpell.ARCANETOUCH3_BASE_DAMAGE = networkMessage.ARCANETOUCH3_BASE_DAMAGE;
            DravoLor.configSpell.ARCANETOUCH3_BASE_STATS = networkMessage.ARCANETOUCH3_BASE_STATS;
            DravoLor.configSpell.ARCANETOUCH3_BASE_RANGE = networkMessage.ARCANETOUCH3_BASE_RANGE;
            // After this last MAXTARGETS line, all 427 listed fields hold the packet's values. A
            // later call with another packet overwrites them all again, with nothing carried over
            // from this one.
            DravoLor.configSpell.ARCANETOUCH3_BASE_MAXTARGETS = networkMessage.ARCANETOUCH3_BASE_MAXTARGETS;
            DravoLor.configSpell.TRUENORTH1_BASE_RANGE = networkMessage.TRUENORTH1_BASE_RANGE;
        }
    }
}
