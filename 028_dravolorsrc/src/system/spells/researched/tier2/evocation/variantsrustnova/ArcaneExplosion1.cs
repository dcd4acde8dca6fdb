/*
 * Defines an arcane attack spell that spawns a nova projectile at the caster when its cast
 * finishes. The constructor fills the SpellBase fields from tier, essence, element and the
 * configured cost, cast time, damage and range. The start, step and cancel hooks do nothing, so
 * OnCastStop carries the whole effect, and only for player casters. In order, that hook scales the
 * damage, plays two sounds, spawns the projectile with no motion assigned, starts the throw
 * animation and spends mana.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.evocation.variantsrustnova
{
    public class ArcaneExplosion1 : SpellBase
    {
        public ArcaneExplosion1() : base(ESpellNames.arcaneexplosion1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.arcane.ToString();
            // These four values come from the spell config at construction, so each instance holds
            // what the config had then.
            ManaCost = DravoLor.configSpell.ARCANEEXPLOSION1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ARCANEEXPLOSION1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.ARCANEEXPLOSION1_BASE_DAMAGE;
            Range = DravoLor.configSpell.ARCANEEXPLOSION1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkattackarcane.ToString();
            // This needs School set first; with "evocation" it becomes
            // dravolor:sounds/effects/castcomplete-evocation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // No per-tick work; every step returns false.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            //runs on completion of OnCastStart, OnCastStep
            if (byEntity is EntityPlayer player)
            {
                //uses the difficulty config values to modify damage.
                float modifiedDamage = GetModifiedDamage(player, Id);

                //plays the cast sound
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
                // Played at the caster with range 8 and volume 1, pitch not randomized; byPlayer
                // is looked up from the caster's own UID.
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byEntity, byPlayer, false, 8f, 1f);

                //plays the successful cast sound
                if (player.World.Side.IsServer())
                {
                    // Server side only: the completion sound plays at the caster's coordinates
                    // with pitch 1, range 16 and volume 0.5.
                    player.World.PlaySoundAt(
                        SoundAssetLocationSpellCastingSuccessful,
                        player.Pos.X,
                        player.Pos.Y,
                        player.Pos.Z,
                        null,
                        1f,
                        16f,
                        0.5f
                        );
                }

                // Element "arcane" gives dravolor:spellprojectilerustnova-tier1-arcane. That
                // type must be registered with the EntityProjectileSpellRustNovaRM class, or the
                // as cast yields null and the assignments below need a real entity.
                EntityProperties entityType = player.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustnova-tier1-" + Element.ToLower()));
                EntityProjectileSpellRustNovaRM entity = player.World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustNovaRM;

                // Basic attributes
                entity.FiredBy = player; // The shooter
                entity.Damage = modifiedDamage; // How much health to substract when it hits an unarmored entity
                entity.ProjectileStack = slot.Itemstack; // used for calculating armor penetration   
                entity.Element = Element;         

                // The nova is placed 0.21 behind the caster and 0.25 above its position. Unlike
                // the Wealdburst1 orb, no motion is set here, so no aim or velocity comes from the
                // caster's look direction.
                entity.Pos.SetPos(player.Pos.BehindCopy(0.21).XYZ.Add(0, 0.25, 0));       
                entity.ServerPos.SetFrom(entity.Pos);

                entity.World = player.World;
                player.World.SpawnEntity(entity);

                // The animation starts after the spawn; mana is taken only once both are done.
                player.StartAnimation("throw");

                //handles mana drain of casting when it has completed.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Every cancellation gets true, whatever cancelReason is.
            return true;
        }
    }
}
