// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The host's character classes; a player's class code is kept in its entity's watched attribute "characterClass".</summary>
    public class CharacterSystem : ModSystem
    {
        public List<CharacterClass> characterClasses = new List<CharacterClass>();
        ICoreClientAPI capi;
        /// <summary>Whether the local player has made the character selection.</summary>
        bool didSelect;
        /// <summary>Whether the host's character creation was shown to the joining local player (the stand-in has no such dialog).</summary>
        public bool CreateCharacterShown;

        public override void Start(ICoreAPI api)
        {
            api.Event.MatchesGridRecipe += Event_MatchesGridRecipe;
        }

        /// <summary>A recipe that requires a trait is only for players whose class has it.</summary>
        bool Event_MatchesGridRecipe(IPlayer player, GridRecipe recipe, ItemSlot[] ingredients, int gridWidth)
            => recipe.RequiresTrait == null || HasTrait(player, recipe.RequiresTrait);

        public override void StartClientSide(ICoreClientAPI api)
        {
            capi = api;
            api.Event.PlayerJoin += Event_PlayerJoin;
        }

        /// <summary>The local player joined: a player who has not chosen yet gets the character creation.</summary>
        void Event_PlayerJoin(IClientPlayer byPlayer)
        {
            if (byPlayer?.PlayerUID != capi.World.Player?.PlayerUID || didSelect) return;
            CreateCharacterShown = true;
        }

        /// <summary>The traits tab of the character dialog: the class trait text.</summary>
        void composeTraitsTab(GuiComposer compo)
        {
            compo.AddRichtext(getClassTraitText(), CairoFont.WhiteDetailText(), ElementBounds.Fixed(0, 25, 385, 200), "traitText");
        }

        /// <summary>Whether the player's character class (its entity's "characterClass") has the trait.</summary>
        public bool HasTrait(Vintagestory.API.Common.IPlayer player, string trait)
        {
            string classCode = player?.Entity?.WatchedAttributes.GetString("characterClass");
            return characterClasses.Find(c => c.Code == classCode)?.Traits.Contains(trait) == true;
        }

        /// <summary>Gives the player the class: its entity's watched "characterClass" (the stand-in has no class gear to hand out).</summary>
        public void setCharacterClass(EntityPlayer eplayer, string classCode, bool initializeGear = true)
        {
            eplayer.WatchedAttributes.SetString("characterClass", classCode);
            eplayer.WatchedAttributes.MarkPathDirty("characterClass");
        }

        /// <summary>The text of the character dialog's traits tab: the local player's class traits, one a line.</summary>
        string getClassTraitText()
        {
            string classCode = capi?.World?.Player?.Entity?.WatchedAttributes.GetString("characterClass");
            var traits = characterClasses.Find(c => c.Code == classCode)?.Traits ?? new List<string>();
            return string.Join("\n", traits);
        }
    }
}
