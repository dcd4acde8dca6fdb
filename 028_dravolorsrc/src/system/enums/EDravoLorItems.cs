/*
 * Item code stems of the mod's assets, as the recipes build codes from them ("dravolor:essenceashtier1-neutral").
 */
namespace dravolor.src.system.enums
{
    public enum EDravoLorItems
    {
        arcanus,
        crystallizedmemories,
        elementalcrystals,
        essenceash,
        etherium,
        grimoire,
        grimoireblank,
        riftcharge,
        runicscroll,
        rusticcompound,
        toolmanalacrima
    }
}
