// Replaces the outside skills plug-in XSkills: its cooking skill, whose abilities speed cooking up or down and raise the food's quality.
using Vintagestory.API.Common;
using XLib.XLeveling;

namespace XSkills
{
    public class Cooking : Skill
    {
        /// <summary>Fast food and gourmet give a base, a gain per skill level and a cap; well done lengthens cooking by its fourth value.</summary>
        public Cooking() : base("cooking")
        {
            AddAbility(new Ability("fastfood", 3, 5, 1, 20, 10, 1, 30));
            AddAbility(new Ability("welldone", 4, 0, 0, 0, 10, 0, 0, 0, 20));
            AddAbility(new Ability("gourmet", 3, 5, 1, 15, 10, 2, 30));
        }

        /// <summary>Applies the player's cooking abilities to the cooked stack in the slot: gourmet sets its quality; the player gains a point of experience per item, raised by dynamicFval.</summary>
        public void ApplyAbilities(ItemSlot slot, IPlayer player, float dynamicFval)
        {
            var skill = XLeveling.Instance(player?.Entity?.Api)?.GetPlayerSkillSet(player)?[Id];
            if (skill == null || slot?.Itemstack == null) return;
            var gourmet = skill.FindAbility("gourmet");
            if (gourmet.Tier > 0) slot.Itemstack.Attributes.SetFloat("quality", 1f + gourmet.SkillDependentFValue());
            skill.AddExperience(slot.Itemstack.StackSize * (1f + dynamicFval), true);
        }
    }
}
