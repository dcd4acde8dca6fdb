/*
 * Plain pairing of an element name with a float amount, both set by the constructor and changeable
 * afterward.
 */
namespace dravolor.src.system.interfaces
{
    public class ElementalModifierBase
    {
        public string Element { get; set; }    // e.g. "fire", "water"
        public float Amount { get; set; }

        public ElementalModifierBase(string elementIn, float amountIn)
        {
            Element = elementIn;
            Amount = amountIn;
        }
    }
}
