/*
 * Defines a fire attack spell that spawns a nova projectile behind the caster once the cast
 * completes. The constructor sets tier, light essence, fire element and the configured cost, cast
 * time, damage and range on SpellBase. The start, step and cancel hooks hold no logic, so
 * OnCastStop does the work, and only for an EntityPlayer caster. In order, it scales the damage,
 * plays the sounds, builds and positions the element's nova entity, spawns it, plays the throw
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
    public class Incinerate1 : SpellBase
    {
        public Incinerate1() : base(ESpellNames.incinerate1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.fire.ToString();
            // Cost, cast time, damage and range are pulled from the INCINERATE1 config entries at
            // construction.
            ManaCost = DravoLor.configSpell.INCINERATE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.INCINERATE1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.INCINERATE1_BASE_DAMAGE;
            Range = DravoLor.configSpell.INCINERATE1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattackfire.ToString();
            // Depends on School being set first; "evocation" gives
            // dravolor:sounds/effects/castcomplete-evocation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Nothing happens per step; the result is always false.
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
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byEntity, byPlayer, false, 8f, 1f);

                //plays the successful cast sound
                if (player.World.Side.IsServer())
                {
                    // The server alone plays the completion sound at the caster's coordinates:
                    // pitch 1, range 16, volume 0.5.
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

                // Element "fire" gives dravolor:spellprojectilerustnova-tier1-fire. It must
                // be registered with the EntityProjectileSpellRustNovaRM class, or the as cast
                // yields null and the setup below has no entity to fill.
                EntityProperties entityType = player.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustnova-tier1-" + Element.ToLower()));
                EntityProjectileSpellRustNovaRM entity = player.World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustNovaRM;

                // Basic attributes
                entity.FiredBy = player; // The shooter
                entity.Damage = modifiedDamage; // How much health to substract when it hits an unarmored entity
                entity.ProjectileStack = slot.Itemstack; // used for calculating armor penetration      
                entity.Element = Element;      

                // Placed 0.21 behind the caster and 0.25 above its position; only the position is
                // set, not a motion.
                entity.Pos.SetPos(player.Pos.BehindCopy(0.21).XYZ.Add(0, 0.25, 0));       
                entity.ServerPos.SetFrom(entity.Pos);

                entity.World = player.World;
                // The spawn happens after damage, element, stack, position and world are set on
                // the entity.
                player.World.SpawnEntity(entity);

                // Mana is spent after the spawn and the animation, as the last step.
                player.StartAnimation("throw");

                //handles mana drain of casting when it has completed.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for every cancelReason.
            return true;
        }
    }
}
