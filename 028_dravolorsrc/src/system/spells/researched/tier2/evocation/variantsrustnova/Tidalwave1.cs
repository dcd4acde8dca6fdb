/*
 * Defines a water-element tier 2 evocation spell that does all its work when the cast is released.
 * OnCastStart and OnCastStep do nothing. For a player caster, OnCastStop computes damage and plays
 * a local bounce sound plus a server-side completion sound. It then creates a rust-nova
 * projectile, sets its owner, damage, stack and element, and positions it behind and above the
 * caster before spawning it. The throw animation and the mana charge come last.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.evocation.variantsrustnova
{
    public class Tidalwave1 : SpellBase
    {
        /// <summary>
        /// The name handed to the base is the enum member's text, here "tidalwave1".
        /// </summary>
        public Tidalwave1() : base(ESpellNames.tidalwave1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.water.ToString();
            // Cost, cast time, damage and range come from the TIDALWAVE1 config entries at
            // construction.
            ManaCost = DravoLor.configSpell.TIDALWAVE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TIDALWAVE1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.TIDALWAVE1_BASE_DAMAGE;
            Range = DravoLor.configSpell.TIDALWAVE1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingneutralattackwater.ToString();
            // School is set a few lines above, so this already reads "evocation" and gives
            // "dravolor:sounds/effects/castcomplete-evocation.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Intentionally empty: the spell has no start effect.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            
        }

        /// <summary>
        /// Always false, with no work per tick.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Non-player casters fall through with no effect and no mana cost.
            if (byEntity is EntityPlayer entityplayer)
            {
                float damage = GetModifiedDamage(entityplayer, this.Id);

                IPlayer byPlayer = entityplayer.World.PlayerByUid(entityplayer.PlayerUID);
                // Bounce sound at the caster, range 8 and volume 1; the caster's player is the
                // dual-call player, so the server does not resend it to them.
                entityplayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entityplayer, byPlayer, false, 8, 1);

                if (entityplayer.World.Side.IsServer())
                {
                    // Only the server plays the completion sound, at the caster's coordinates
                    // within 16 blocks, at volume 0.5.
                    entityplayer.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1.0f, 16, 0.5f);
                }

                // Here the code resolves to "dravolor:spellprojectilerustnova-tier1-water".
                // Renaming the element or the entity JSON code breaks this lookup.
                EntityProjectileSpellRustNovaRM entityprojectilespell = entityplayer.World.ClassRegistry.CreateEntity(entityplayer.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustnova-tier1-" + this.Element.ToLower()))) as EntityProjectileSpellRustNovaRM;
                entityprojectilespell.FiredBy = entityplayer;
                entityprojectilespell.Damage = damage;
                // The projectile keeps the item stack that was in the casting slot.
                entityprojectilespell.ProjectileStack = slot.Itemstack;
                entityprojectilespell.Element = this.Element;
                // ServerPos gets the offset first: 0.21 back along the caster's facing and 0.25
                // up, so a caster at Y 70 gives Y 70.25.
                entityprojectilespell.ServerPos.SetPos(
                    entityplayer.Pos.BehindCopy(0.21)
                    .XYZ.Add(0, 0.25, 0)
                );
                // Pos is then copied from ServerPos, so this copy must follow the SetPos above or
                // it would take the default position.
                entityprojectilespell.Pos.SetFrom(entityprojectilespell.ServerPos);
                entityprojectilespell.World = entityplayer.World;
                // The world reference is assigned on the line above, before spawning.
                entityplayer.World.SpawnEntity(entityprojectilespell);
                entityplayer.StartAnimation("throw");
                // Mana is consumed last, after the spawn and the animation start.
                ConsumeManaForSpell(entityplayer, this.Id, isspellscrollIn);
            }
        }
        /// <summary>
        /// Returns true for any cancel reason; no state exists yet to roll back.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
