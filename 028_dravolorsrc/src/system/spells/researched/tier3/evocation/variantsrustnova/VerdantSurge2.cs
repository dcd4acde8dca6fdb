using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier3.evocation.variantsrustnova
{
    public class VerdantSurge2 : SpellBase
    {
        public VerdantSurge2()
            : base(ESpellNames.verdantsurge2.ToString())
        {
            Tier = 3;
            // Light essence here, with the matching castinglightattacknature particle effect
            // below.
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.nature.ToString();
            ManaCost = DravoLor.configSpell.VERDANTSURGE2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.VERDANTSURGE2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.VERDANTSURGE2_BASE_DAMAGE;
            Range = DravoLor.configSpell.VERDANTSURGE2_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattacknature.ToString();
            // For School "evocation", this gives
            // "dravolor:sounds/effects/castcomplete-evocation.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // A false result on every step leaves all the spell's behaviour to OnCastStop.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only an EntityPlayer gets the effect; other casters trigger nothing and pay no mana.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;
                float damage = GetModifiedDamage(entityplayer, Id);

                IPlayer byPlayer = entityplayer.World.PlayerByUid(entityplayer.PlayerUID);
                entityplayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entityplayer, byPlayer, false, 8f, 1f);

                // The cast-complete sound is emitted only from the server side, at the caster's
                // coordinates.
                if (entityplayer.World.Side.IsServer())
                {
                    entityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1f, 16f, 0.5f);
                }

                // With Element "nature", the looked-up code is
                // "dravolor:spellprojectilerustnova-tier2-nature".
                var entityType = entityplayer.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustnova-tier2-" + Element.ToLower()));
                // The as-cast returns null unless the entity type's class is
                // EntityProjectileSpellRustNovaRM, and the next lines assume it is not null.
                EntityProjectileSpellRustNovaRM entity = entityplayer.World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustNovaRM;
                entity.FiredBy = entityplayer;
                entity.Damage = damage;
                entity.ProjectileStack = slot.Itemstack;
                entity.Element = Element;
                // Spawn point is a BehindCopy of the caster's position at offset 0.21, lifted 0.25
                // on Y.
                entity.Pos.SetPos(entityplayer.Pos.BehindCopy(0.21).XYZ.Add(0.0, 0.25, 0.0));
                // Copies the position into the server position after SetPos, making both fields
                // hold the same spawn point.
                entity.ServerPos.SetFrom(entity.Pos);
                entity.World = entityplayer.World;
                // Spawned only after FiredBy, Damage, ProjectileStack, Element, both positions and
                // World are set.
                entityplayer.World.SpawnEntity(entity);
                entityplayer.StartAnimation("throw");
                // Mana is deducted after the spawn and animation, with the scroll flag passed
                // through, and nothing here checks the caster's balance beforehand.
                ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling is always permitted.
            return true;
        }
    }
}
