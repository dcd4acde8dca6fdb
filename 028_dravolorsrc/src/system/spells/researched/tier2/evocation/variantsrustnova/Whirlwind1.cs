/*
 * Defines a wind-element tier 2 evocation spell with dark essence that releases a rust-nova
 * projectile at the end of casting. Starting and stepping do nothing. OnCastStop runs only for a
 * player caster: it computes modified damage, plays a bounce sound and a server-only completion
 * sound, then builds the projectile for this element. The projectile gets its owner, damage, stack
 * and position before it is spawned. The throw animation and mana consumption follow.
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
    public class Whirlwind1 : SpellBase
    {
        /// <summary>
        /// The base gets the string "whirlwind1" from the enum member.
        /// </summary>
        public Whirlwind1() : base(ESpellNames.whirlwind1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.wind.ToString();
            // Mana cost, cast time, damage and range are read from the WHIRLWIND1 config values at
            // construction.
            ManaCost = DravoLor.configSpell.WHIRLWIND1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.WHIRLWIND1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.WHIRLWIND1_BASE_DAMAGE;
            Range = DravoLor.configSpell.WHIRLWIND1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkattackwind.ToString();
            // School is assigned above, so this builds the evocation completion sound path.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Empty start hook; the spell has no effect when the cast begins.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            
        }

        /// <summary>
        /// Returns false each tick with no other effect.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only EntityPlayer casters get sound, projectile and mana cost; others get nothing.
            if (byEntity is EntityPlayer entityplayer)
            {
                // Damage is fixed at release time from the caster and this spell's Id.
                float damage = GetModifiedDamage(entityplayer, this.Id);

                IPlayer byPlayer = entityplayer.World.PlayerByUid(entityplayer.PlayerUID);
                // Range 8, volume 1, no pitch randomization; the caster's player is passed as the
                // dual-call player so the server skips resending it to them.
                entityplayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entityplayer, byPlayer, false, 8, 1);

                if (entityplayer.World.Side.IsServer())
                {
                    // Server-only, so nearby players within 16 blocks hear it once at volume 0.5.
                    entityplayer.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1.0f, 16, 0.5f);
                }

                // The wind element yields "dravolor:spellprojectilerustnova-tier1-wind". The
                // entity code and the projectile class both have to match for this to work.
                EntityProjectileSpellRustNovaRM entityprojectilespell = entityplayer.World.ClassRegistry.CreateEntity(entityplayer.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustnova-tier1-" + this.Element.ToLower()))) as EntityProjectileSpellRustNovaRM;
                entityprojectilespell.FiredBy = entityplayer;
                entityprojectilespell.Damage = damage;
                // The projectile holds the item stack from the casting slot.
                entityprojectilespell.ProjectileStack = slot.Itemstack;
                entityprojectilespell.Element = this.Element;
                // Pos is placed 0.21 back along the caster's facing and 0.25 up, so a caster at Y
                // 90 gives Y 90.25.
                entityprojectilespell.Pos.SetPos(
                    entityplayer.Pos.BehindCopy(0.21)
                    .XYZ.Add(0, 0.25, 0)
                );
                entityprojectilespell.Pos.SetFrom(entityprojectilespell.Pos);
                // World is assigned before SpawnEntity on the next line.
                entityprojectilespell.World = entityplayer.World;
                entityplayer.World.SpawnEntity(entityprojectilespell);
                entityplayer.StartAnimation("throw");
                // Mana is charged last, after spawn and animation, with isspellscrollIn passed
                // through.
                ConsumeManaForSpell(entityplayer, this.Id, isspellscrollIn);
            }
        }
        /// <summary>
        /// Returns true for every cancel reason; nothing has been spawned or charged yet.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
