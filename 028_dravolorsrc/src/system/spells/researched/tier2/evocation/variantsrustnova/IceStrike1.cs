/*
 * Defines a frost attack spell that spawns a nova projectile beside the caster when its cast
 * completes. The constructor copies tier, dark essence, frost element and the configured cost,
 * cast time, damage and range into the SpellBase fields. The start, step and cancel hooks are
 * inert, so OnCastStop does everything, and only for a player caster. There it scales the damage
 * and plays the cast and completion sounds. It then creates, places and spawns the projectile,
 * starts the throw animation and spends mana last.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.evocation.variantsrustnova
{
    public class IceStrike1 : SpellBase
    {
        public IceStrike1() : base(ESpellNames.icestrike1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.frost.ToString();
            // The ICESTRIKE1 config values are read once, when the instance is constructed.
            ManaCost = DravoLor.configSpell.ICESTRIKE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ICESTRIKE1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.ICESTRIKE1_BASE_DAMAGE;
            Range = DravoLor.configSpell.ICESTRIKE1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkattackfrost.ToString();
            // School is assigned above; "evocation" makes this
            // dravolor:sounds/effects/castcomplete-evocation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Every step returns false; nothing runs per tick.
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
                    // Runs only on the server: completion sound at the caster's coordinates, pitch
                    // 1, range 16, volume 0.5, no dual-call player.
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

                // Element "frost" gives dravolor:spellprojectilerustnova-tier1-frost. That
                // entity type must use the EntityProjectileSpellRustNovaRM class, or the as cast
                // returns null and the assignments that follow have no entity.
                EntityProperties entityType = player.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustnova-tier1-" + Element.ToLower()));
                EntityProjectileSpellRustNovaRM entity = player.World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustNovaRM;

                // Basic attributes
                entity.FiredBy = player; // The shooter
                entity.Damage = modifiedDamage; // How much health to substract when it hits an unarmored entity
                entity.ProjectileStack = slot.Itemstack; // used for calculating armor penetration      
                entity.Element = Element;      

                // The projectile is placed 0.21 behind the caster along its facing and 0.25 above
                // its position. No motion is set here.
                entity.Pos.SetPos(player.Pos.BehindCopy(0.21).XYZ.Add(0, 0.25, 0));       
                entity.ServerPos.SetFrom(entity.Pos);

                entity.World = player.World;
                // The entity is spawned only after its damage, element, position and world are
                // filled in.
                player.World.SpawnEntity(entity);

                // The throw animation follows the spawn, and mana is deducted after both.
                player.StartAnimation("throw");

                //handles mana drain of casting when it has completed.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Every cancel request returns true, regardless of cancelReason.
            return true;
        }
    }
}
