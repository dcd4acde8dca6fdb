// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The host's character classes; a player's class code is kept in its entity's watched attribute "characterClass".</summary>
    public class CharacterSystem : ModSystem
    {
        public List<CharacterClass> characterClasses = new List<CharacterClass>();
    }
}
