/*
 * Abstract spell forge recipe that turns one input item or block id into one output id, with a
 * processing time and an unlock tier.
 */
using dravolor.src.system.interfaces.wipdisabled;

namespace dravolor.src.system.abstracts.wipdisabled
{
    public abstract class SpellForgeRecipes: ISpellForgeRecipes
    {
        public string Id { get; }
        public string Name { get; set; }
        public int MaxProcessingTime { get; set; }
        public int UnlockTier { get; set; }
        public string InputItemBlockId { get; set; }
        public string OutputItemBlockId { get; set; }



        protected SpellForgeRecipes(string id)
        {
            Id = id;
            // The unlock tier defaults to 1, but the other settable properties stay null or 0
            // until assigned.
            UnlockTier = 1;
        }
    }
}
