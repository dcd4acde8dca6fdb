/*
 * Pairs an element name with a float amount, both taken from the constructor and settable
 * afterwards.
 */
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using Cairo;

namespace dravolor.src.system.interfaces
{
    public class ElementalModifierBase
    {
        public string Element { get; set; }
        public float Amount { get; set; }

        public ElementalModifierBase(string elementIn, float amountIn)
        {
            Element = elementIn;
            Amount = amountIn;

        }
    }
}
