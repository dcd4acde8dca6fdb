/*
 * Defines a tier 2 rust evocation spell that releases a nova projectile just behind the caster
 * when the cast completes. Nothing happens at cast start or during the cast. For a player caster,
 * OnCastStop plays the sounds and creates the rust nova projectile entity from its type code. It
 * gives the projectile the scaled damage, the held stack and the element, places it, spawns it,
 * plays the throw animation and then charges mana.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using System.Xml.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier2.evocation
{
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
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return;
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Non-player casters fall through with no projectile and no mana cost.
            if (byEntity is EntityPlayer entityPlayer)
            {
                // Damage is scaled for this caster and spell before the projectile is created and
                // is copied onto it as a plain float.
                float modifiedDamage = GetModifiedDamage(entityPlayer, Id);
                IPlayer byPlayer = entityPlayer.World.PlayerByUid(entityPlayer.PlayerUID);
                // The bounce sound plays on every player cast; the success sound below is limited
                // to the server.
                entityPlayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entityPlayer, byPlayer, false, 8, 1.0f);
                if (entityPlayer.World.Side.IsServer())
                {
                    entityPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1f, 16, 0.5f);
                }
                // The entity code is assembled from the lowercased element, so rust gives
                // dravolor:spellprojectilerustnova-tier1-rust.
                var itemEntityProjectileType = entityPlayer.World.GetEntityType(new AssetLocation("dravolor:" + "spellprojectilerustnova-" + "tier1" + "-" + Element.ToLower()));
                var itemEntityProjectile = entityPlayer.World.ClassRegistry.CreateEntity(itemEntityProjectileType) as EntityProjectileSpellRustNovaRM;
                itemEntityProjectile.FiredBy = entityPlayer;
                itemEntityProjectile.Damage = modifiedDamage;
                itemEntityProjectile.ProjectileStack = slot.Itemstack;
                itemEntityProjectile.Element = Element;
                // No motion is given here, so the nova is placed 0.21 behind the player and 0.25
                // above the player's position without any launch velocity.
                itemEntityProjectile.Pos.SetPos(entityPlayer.Pos.BehindCopy(0.21).XYZ.Add(0.0, 0.25, 0.0));
                itemEntityProjectile.Pos.SetFrom(itemEntityProjectile.Pos);
                itemEntityProjectile.World = entityPlayer.World;
                entityPlayer.World.SpawnEntity(itemEntityProjectile);
                entityPlayer.StartAnimation("throw");
                // Mana is charged only after the projectile has been spawned.
                ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for every cancel reason.
            return true;
        }
    }
}
