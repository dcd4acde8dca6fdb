/*
 * A damage source that also records which magic element dealt the damage.
 */
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;

namespace dravolor.src.system.effects;


public class ElementalDamageSource : DamageSource
{
    public EnumMagicElement ElementalType;

    public ElementalDamageSource()
    {
    }

        
}
