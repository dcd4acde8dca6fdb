/*
 * The types that the transmutation and dig pulses of SpellBase (SpellBase.Pulses.cs) name: the block
 * codes they place (EBlocks, resolved in the dravolor domain), the block class that stops a
 * transmutation pulse, and the mod system that hands out a spell by its name from the spell table.
 */
using Vintagestory.API.Common;

namespace dravolor.src.system.abstracts
{
    /// <summary>Codes of dravolor blocks that spells place; each name is the block code.</summary>
    public enum EBlocks
    {
        chargedtransmutationoremarker
    }

    public static class EBlocksExtensionsRM
    {
        /// <summary>The dravolor block whose code is the member's name, or null when none is loaded.</summary>
        public static Block GetBlock(this EBlocks blockIn, IWorldAccessor worldIn) => worldIn.GetBlock(new AssetLocation("dravolor", blockIn.ToString()));
    }

    /// <summary>A block with a plain interaction of its own; a transmutation pulse leaves the box alone once it meets one.</summary>
    public class BlockBasicInteraction : Block
    {
    }

    /// <summary>Hands out the registered spell of a name (DravoLor.FullSpellDictionary) on either side.</summary>
    public class ModSystemSpellEffectsRM : ModSystem
    {
        public SpellBase GetSpell(string spellnameIn) => spellnameIn != null && DravoLor.FullSpellDictionary.TryGetValue(spellnameIn, out SpellBase spell) ? spell : null;
    }
}
