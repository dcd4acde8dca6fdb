/*
 * Research journals: holding use for ReadSeconds reads the journal. On the server the reader's
 * understanding of the journal's school grows by the journal's "understandingProgress" attribute
 * (default 10) and one journal is used up. Each school has its own class, registered by name.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums.magicsystem;

namespace dravolor.src.common.item
{
    public abstract class ItemResearchJournalRM : Item
    {
        public const float ReadSeconds = 2f;

        /// <summary>
        /// The school whose understanding the journal teaches.
        /// </summary>
        public abstract EMagicalUnderstanding School { get; }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            if (byEntity is EntityPlayer)
            {
                handling = EnumHandHandling.PreventDefault;
                return;
            }
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
        }

        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            return secondsUsed < ReadSeconds;
        }

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (secondsUsed < ReadSeconds || slot.Empty || byEntity.World.Side != EnumAppSide.Server) return;
            if (byEntity is not EntityPlayer player) return;
            EntityBehaviorMagicalUnderstandingsRM understandings = player.GetBehavior<EntityBehaviorMagicalUnderstandingsRM>();
            if (understandings == null) return;
            understandings.AddUnderstandingProgress(player, School, Attributes?["understandingProgress"].AsFloat(10f) ?? 10f);
            slot.TakeOut(1);
            slot.MarkDirty();
        }
    }

    public class ItemResearchJournalEvocationRM : ItemResearchJournalRM
    {
        public static string NAME { get; } = "ItemResearchJournalEvocationRM";
        public override EMagicalUnderstanding School => EMagicalUnderstanding.Evocation;
    }

    public class ItemResearchJournalAlterationRM : ItemResearchJournalRM
    {
        public static string NAME { get; } = "ItemResearchJournalAlterationRM";
        public override EMagicalUnderstanding School => EMagicalUnderstanding.Alteration;
    }

    public class ItemResearchJournalIncantationRM : ItemResearchJournalRM
    {
        public static string NAME { get; } = "ItemResearchJournalIncantationRM";
        public override EMagicalUnderstanding School => EMagicalUnderstanding.Incantation;
    }

    public class ItemResearchJournalConjurationRM : ItemResearchJournalRM
    {
        public static string NAME { get; } = "ItemResearchJournalConjurationRM";
        public override EMagicalUnderstanding School => EMagicalUnderstanding.Conjuration;
    }
}
