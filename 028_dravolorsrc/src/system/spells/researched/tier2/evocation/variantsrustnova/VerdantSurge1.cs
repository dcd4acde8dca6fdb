/*
 * Defines a nature-element tier 2 evocation spell with light essence that fires a rust-nova
 * projectile when casting stops. The start and step hooks are empty, so everything runs in
 * OnCastStop and only for player casters. There the caster's modified damage is computed and
 * sounds play, one local and one on the server only. A projectile entity looked up by element is
 * configured, placed beside the caster and spawned. Then the throw animation starts and mana is
 * charged.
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
    public class VerdantSurge1 : SpellBase
    {
        /// <summary>
        /// The base receives "verdantsurge1", the enum member's name.
        /// </summary>
        public VerdantSurge1() : base(ESpellNames.verdantsurge1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.nature.ToString();
            // The four numeric stats come from the VERDANTSURGE1 entries in the spell config when
            // the spell is constructed.
            ManaCost = DravoLor.configSpell.VERDANTSURGE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.VERDANTSURGE1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.VERDANTSURGE1_BASE_DAMAGE;
            Range = DravoLor.configSpell.VERDANTSURGE1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattacknature.ToString();
            // Relies on School being set earlier in the constructor; with evocation the file is
            // castcomplete-evocation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// No start effect; nothing happens until OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            
        }

        /// <summary>
        /// Every tick returns false and changes nothing.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // The pattern match limits the effect to player casters; any other entity is ignored
            // and pays no mana.
            if (byEntity is EntityPlayer entityplayer)
            {
                // Damage is computed from the caster and this spell's Id and later stored on the
                // projectile.
                float damage = GetModifiedDamage(entityplayer, this.Id);

                IPlayer byPlayer = entityplayer.World.PlayerByUid(entityplayer.PlayerUID);
                // The bounce sound uses range 8 and volume 1, with the caster as the dual-call
                // player so the server does not send them a duplicate.
                entityplayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entityplayer, byPlayer, false, 8, 1);

                if (entityplayer.World.Side.IsServer())
                {
                    // Guarded to the server side so it is sent once, to listeners within 16 blocks
                    // at volume 0.5.
                    entityplayer.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1.0f, 16, 0.5f);
                }

                // With the nature element this looks up
                // "dravolor:spellprojectilerustnova-tier1-nature". That entity code must
                // exist and map to EntityProjectileSpellRustNovaRM.
                EntityProjectileSpellRustNovaRM entityprojectilespell = entityplayer.World.ClassRegistry.CreateEntity(entityplayer.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustnova-tier1-" + this.Element.ToLower()))) as EntityProjectileSpellRustNovaRM;
                entityprojectilespell.FiredBy = entityplayer;
                entityprojectilespell.Damage = damage;
                // The casting slot's item stack is attached to the projectile.
                entityprojectilespell.ProjectileStack = slot.Itemstack;
                entityprojectilespell.Element = this.Element;
                // Offset is 0.21 back along the caster's facing and 0.25 up; a caster at Y 80
                // gives a spawn Y of 80.25.
                entityprojectilespell.ServerPos.SetPos(
                    entityplayer.Pos.BehindCopy(0.21)
                    .XYZ.Add(0, 0.25, 0)
                );
                // Copying ServerPos into Pos after the SetPos keeps both positions at the offset
                // point.
                entityprojectilespell.Pos.SetFrom(entityprojectilespell.ServerPos);
                entityprojectilespell.World = entityplayer.World;
                // Spawning needs World to be set first, which the line above does.
                entityplayer.World.SpawnEntity(entityprojectilespell);
                entityplayer.StartAnimation("throw");
                // Mana is charged after the projectile is in the world, passing isspellscrollIn to
                // the base.
                ConsumeManaForSpell(entityplayer, this.Id, isspellscrollIn);
            }
        }
        /// <summary>
        /// Any cancel reason is accepted, since no projectile, sound or cost exists before
        /// OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
