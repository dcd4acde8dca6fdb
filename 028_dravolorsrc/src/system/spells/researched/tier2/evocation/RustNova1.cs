/*
 * Fires a rust nova projectile when the cast is released. The start and step handlers do nothing.
 * For player casters, OnCastStop computes the modified damage, plays a launch sound and the
 * school's completion sound, and creates the projectile entity chosen by the element. It then
 * fills in the projectile's caster, damage, element and item stack, spawns it, starts the throw
 * animation and charges mana.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.evocation;

/// <summary>
/// HasElementalVariants is set, and Element is also the suffix of the projectile entity code, so
/// the element decides which projectile type is spawned.
/// </summary>
public class RustNova1 : SpellBase
{
    public RustNova1() : base(ESpellNames.rustnova1.ToString())
    {
        Tier = 2;
        EssenceType = ESpellEssenceType.neutral.ToString();
        School = ESpellSchool.evocation.ToString();
        Element = EnumMagicElement.rust.ToString();
        ManaCost = DravoLor.configSpell.RUSTNOVA1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.RUSTNOVA1_BASE_CASTTIME;
        Damage = DravoLor.configSpell.RUSTNOVA1_BASE_DAMAGE;
        Range = DravoLor.configSpell.RUSTNOVA1_BASE_RANGE;
        MoveWhileCasting = true;
        HasElementalVariants = true;
        RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"{ModAPI.Domain}:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(
        ItemSlot itemslot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool firstEvent,
        ref EnumHandHandling handling,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn
    ) { }

    /// <summary>
    /// No preview is drawn while the cast is held.
    /// </summary>
    public override bool OnCastStep(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn
    )
    {
        return false;
    }

    public override void OnCastStop(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn,
        float durationleftafterlogoutIn,
        bool applyAsInfiniteIn = false
    )
    {

        // Non-player casters get no projectile and spend no mana.
        if (byEntity is EntityPlayer player)
        {
            //Get modified damage
            float calculateddamage = GetModifiedDamage(player, Id);


            // Damage is computed once, before the projectile exists. The caster is passed as the
            // dual-call player, so when this runs on both sides the server does not send the
            // launch sound to that player a second time.
            IPlayer dualCallPlayer = player?.World.PlayerByUid(player.PlayerUID);
            player?.World.PlaySoundAt(new AssetLocation($"{ModAPI.Domain}:sounds/energyball-bounce"),
                                            player,
                                            dualCallPlayer,
                                            false,
                                            8);

            // The completion sound is issued only by the server.
            if (player.World.Side.IsServer())
            {
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful,
                                                        player.Pos.X,
                                                        player.Pos.Y,
                                                        player.Pos.Z,
                                                        null,
                                                        1,
                                                        16,
                                                        0.5f);
            }


            // The entity code ends in the lowercased element; for the rust element this looks up
            // spellprojectilerustnova-tier1-rust. The tier1 belongs to the asset name and is
            // unrelated to this spell's Tier of 2.
            EntityProperties type = player.World.GetEntityType(new AssetLocation($"{ModAPI.Domain}:spellprojectilerustnova-tier1-{Element.ToLower()}"));
            // The result is cast with as, so the entity class registered for that type must be
            // EntityProjectileSpellRustNovaRM for the assignments below to work.
            EntityProjectileSpellRustNovaRM projectile = player.World.ClassRegistry.CreateEntity(type) as EntityProjectileSpellRustNovaRM;
            projectile.FiredBy = player;
            projectile.Damage = calculateddamage;
            projectile.ProjectileStack = slot.Itemstack;
            projectile.Element = Element;
            // The projectile starts 0.21 behind the caster and 0.25 above their position. No
            // motion is set here, whereas RustOrb1 gives its orb a velocity along the view.
            projectile.Pos.SetPos(player.Pos.BehindCopy(0.21).XYZ.Add(0.0, 0.25, 0.0));
            projectile.Pos.SetFrom(projectile.Pos);
            projectile.World = player.World;
            // The projectile is spawned only after every field is set, and mana is charged after
            // the spawn and the throw animation.
            player.World.SpawnEntity(projectile);
            player.StartAnimation("throw");
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }

    /// <summary>
    /// Always returns true; nothing was set up that needs undoing.
    /// </summary>
    public override bool OnCastCancel(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        EnumItemUseCancelReason cancelReason,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn
    )
    {
        return true;
    }
}
