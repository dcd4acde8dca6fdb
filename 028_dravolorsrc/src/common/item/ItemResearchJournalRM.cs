/*
 * Research journals: holding use for ReadSeconds reads the journal. On the server every
 * understanding that the school's research table names grows by the journal's
 * "understandingProgress" attribute (default 10), and one journal is used up. Each school has its
 * own class, registered by name.
 */
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums.magicsystem;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;

namespace dravolor.src.common.item
{
    /// <summary>
    /// Reading runs through three engine callbacks in order: the start handler claims the hold for
    /// players, the step handler keeps it going until ReadSeconds have passed, and the stop handler
    /// grants progress only when the hold lasted that long. Understandings is rebuilt from the
    /// school's research table on each read, not stored, and each subclass only chooses the school.
    /// </summary>
    public abstract class ItemResearchJournalRM : Item
    {
        /// <summary>
        /// Shared by the step and stop handlers, so changing it moves both the end of the hold and
        /// the threshold for a full read.
        /// </summary>
        public const float ReadSeconds = 2f;

        /// <summary>
        /// The school whose research the journal teaches.
        /// </summary>
        public abstract ESpellSchool School { get; }

        /// <summary>
        /// The understandings the school's research table names.
        /// </summary>
        public IEnumerable<EMagicalUnderstanding> Understandings
        {
            get
            {
                // The default arm sends Conjuration and any other school value to the conjuration
                // table.
                Dictionary<ESpellNames, SpellResearchDefinition> table = School switch
                {
                    ESpellSchool.Evocation => DravoLor.EvocationResearchDefinitions,
                    ESpellSchool.Alteration => DravoLor.AlterationResearchDefinitions,
                    ESpellSchool.Incantation => DravoLor.IncantationResearchDefinitions,
                    _ => DravoLor.ConjurationResearchDefinitions
                };
                // Distinct makes an understanding listed under several spells count once per read,
                // so two spells naming it still add the amount a single time.
                return table.Values.SelectMany(d => d.Understandings).Distinct();
            }
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // Only players read; other entities fall through to the base item behaviour.
            if (byEntity is EntityPlayer)
            {
                handling = EnumHandHandling.PreventDefault;
                return;
            }
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
        }

        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // Returning false once 2 s have passed ends the hold, which then reaches the stop
            // handler.
            return secondsUsed < ReadSeconds;
        }

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // An early release or an empty slot grants nothing, and the client returns here so
            // progress and consumption happen only on the server.
            if (secondsUsed < ReadSeconds || slot.Empty || byEntity.World.Side != EnumAppSide.Server) return;
            if (byEntity is not EntityPlayer player) return;
            EntityBehaviorMagicalUnderstandingsRM understandings = player.GetBehavior<EntityBehaviorMagicalUnderstandingsRM>();
            if (understandings == null) return;
            // A missing Attributes object or a missing key both give 10; an attribute of 25 adds
            // 25 to each understanding.
            float amount = Attributes?["understandingProgress"].AsFloat(10f) ?? 10f;
            foreach (EMagicalUnderstanding understanding in Understandings)
            {
                understandings.AddUnderstandingProgress(player, understanding, amount);
            }
            // The journal is removed only after all progress has been added; MarkDirty flags the
            // changed slot.
            slot.TakeOut(1);
            slot.MarkDirty();
        }
    }

    public class ItemResearchJournalEvocationRM : ItemResearchJournalRM
    {
        public static string NAME { get; } = "ItemResearchJournalEvocationRM";
        public override ESpellSchool School => ESpellSchool.Evocation;
    }

    public class ItemResearchJournalAlterationRM : ItemResearchJournalRM
    {
        public static string NAME { get; } = "ItemResearchJournalAlterationRM";
        public override ESpellSchool School => ESpellSchool.Alteration;
    }

    public class ItemResearchJournalIncantationRM : ItemResearchJournalRM
    {
        public static string NAME { get; } = "ItemResearchJournalIncantationRM";
        public override ESpellSchool School => ESpellSchool.Incantation;
    }

    public class ItemResearchJournalConjurationRM : ItemResearchJournalRM
    {
        public static string NAME { get; } = "ItemResearchJournalConjurationRM";
        public override ESpellSchool School => ESpellSchool.Conjuration;
    }
}
