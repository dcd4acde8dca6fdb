/*
 * Declares the anvil die item type and its identifier string.
 */
using Vintagestory.API.Common;

namespace Coinage.Items
{
    internal sealed class ItemAnvilDie : Item
    {
        public const string Identifier = "anvildie";
    }
}
