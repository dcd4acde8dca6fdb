/*
 * Defines an earth-element tier 2 evocation spell whose whole effect happens when casting ends.
 * The start and step hooks do no work. On stop, a player caster hears a bounce sound and the
 * server plays the school's completion sound. A rust-nova projectile entity is then built, given
 * the caster's modified damage and item stack, placed just behind and above the caster, and
 * spawned. After that the caster starts the throw animation and mana is charged through the base
 * class.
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
    public class Rockslide1 : SpellBase
    {
        /// <summary>
        /// The base constructor gets the enum member's name as a string, so ESpellNames.rockslide1
        /// is passed as "rockslide1".
        /// </summary>
        public Rockslide1() : base(ESpellNames.rockslide1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.earth.ToString();
            // Mana cost, cast time, damage and range are copied from the spell config when the
            // object is built; the other settings are fixed values.
            ManaCost = DravoLor.configSpell.ROCKSLIDE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ROCKSLIDE1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.ROCKSLIDE1_BASE_DAMAGE;
            Range = DravoLor.configSpell.ROCKSLIDE1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingneutralattackearth.ToString();
            // With School set to evocation, this resolves to
            // "dravolor:sounds/effects/castcomplete-evocation.ogg". School must be assigned
            // before this line.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Nothing is created or charged here; all work waits for OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            
        }

        /// <summary>
        /// Returns false on every tick, whatever secondsUsed is, and does nothing else.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only an EntityPlayer caster gets any effect; for other entities the method ends with
            // no sound, projectile or mana cost.
            if (byEntity is EntityPlayer entityplayer)
            {
                // Damage is worked out from the caster and this spell's Id before the projectile
                // exists, then handed to it below.
                float damage = GetModifiedDamage(entityplayer, this.Id);

                IPlayer byPlayer = entityplayer.World.PlayerByUid(entityplayer.PlayerUID);
                // Plays at the caster with range 8, volume 1 and no pitch randomization; passing
                // the caster's own player as the dual-call player keeps the server from sending
                // them a second copy.
                entityplayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entityplayer, byPlayer, false, 8, 1);

                if (entityplayer.World.Side.IsServer())
                {
                    // Sent only from the server, with no excluded player, so everyone within 16
                    // blocks hears it at pitch 1.0 and volume 0.5.
                    entityplayer.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1.0f, 16, 0.5f);
                }

                // For the earth element this builds
                // "dravolor:spellprojectilerustnova-tier1-earth". An entity type must be
                // registered under that exact code, and it must be an
                // EntityProjectileSpellRustNovaRM.
                EntityProjectileSpellRustNovaRM entityprojectilespell = entityplayer.World.ClassRegistry.CreateEntity(entityplayer.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustnova-tier1-" + this.Element.ToLower()))) as EntityProjectileSpellRustNovaRM;
                entityprojectilespell.FiredBy = entityplayer;
                entityprojectilespell.Damage = damage;
                entityprojectilespell.ProjectileStack = slot.Itemstack;
                entityprojectilespell.Element = this.Element;
                // The spawn point is the caster's position moved 0.21 back along their facing and
                // raised 0.25, so a caster standing at Y 64 gives a projectile at Y 64.25.
                entityprojectilespell.Pos.SetPos(
                    entityplayer.Pos.BehindCopy(0.21)
                    .XYZ.Add(0, 0.25, 0)
                );
                // ServerPos is copied from Pos after the offset is set, so both start at the same
                // point; swapping these lines would copy the unshifted position.
                entityprojectilespell.ServerPos.SetFrom(entityprojectilespell.Pos);
                entityprojectilespell.World = entityplayer.World;
                entityplayer.World.SpawnEntity(entityprojectilespell);
                entityplayer.StartAnimation("throw");
                // Mana is taken only after the projectile has spawned, with isspellscrollIn passed
                // through to the base class.
                ConsumeManaForSpell(entityplayer, this.Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Accepts every cancel reason; since nothing is spawned or charged before OnCastStop,
        /// there is nothing to undo.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
