/*
 * Declares what every spell type must provide: read-only identity text, settable tuning values
 * (tier, mana cost, timing, damage, range and flags), particle and sound references, and four
 * casting callbacks. The callbacks take the same arguments as the game's held-item interaction
 * hooks, plus three prism flags on each.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace dravolor.src.system.interfaces;
public interface ISpell
{
    /// <summary>
    /// Id, Name and Description have only getters, so code using this interface can retune a
    /// spell's numbers but cannot rename it.
    /// </summary>
    string Id { get; }
    string Name { get; }
    string Description { get; }
    int Tier { get; set; }
    string Acquired { get; set; }
    string Element { get; set; }
    string EssenceType { get; set; }
    string School { get; set; }
    int ManaCost { get; set; }
    float CastTime { get; set; }
    float Duration { get; set; }
    float Damage { get; set; }
    float Stats { get; set; }
    float Effect { get; set; }
    float Range { get; set; }
    bool EffectsOtherClosePlayers { get; set; }
    bool MoveWhileCasting { get; set; }
    bool CanUseAttributeModifiers { get; set; }
    bool HasElementalVariants { get; set; }
    string RunParticlesCasting { get; set; }
    string RunParticlesComplete { get; set; }
    string RunParticlesEffect { get; set; }
    AssetLocation SoundAssetLocationSpellCastingSuccessful { get; set; }
    bool ResearchableBySpellforge { get; set; }

    /// <summary>
    /// handling is passed by ref so the implementation can write back to the caller how the
    /// interaction was handled.
    /// </summary>
    void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, 
            bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn);
    bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, 
            bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn);
    /// <summary>
    /// Only this callback takes durationleftafterlogoutIn on top of the arguments shared with the
    /// others.
    /// </summary>
    void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
            bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn);
    bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
            EnumItemUseCancelReason cancelReason, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn);

}
