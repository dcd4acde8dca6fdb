// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The host's character classes; a player's class code is kept in its entity's watched attribute "characterClass".</summary>
    public class CharacterSystem : ModSystem
    {
        public List<CharacterClass> characterClasses = new List<CharacterClass>();

        /// <summary>Whether the player's character class (its entity's "characterClass") has the trait.</summary>
        public bool HasTrait(Vintagestory.API.Common.IPlayer player, string trait)
        {
            string classCode = player?.Entity?.WatchedAttributes.GetString("characterClass");
            return characterClasses.Find(c => c.Code == classCode)?.Traits.Contains(trait) == true;
        }
    }
}
