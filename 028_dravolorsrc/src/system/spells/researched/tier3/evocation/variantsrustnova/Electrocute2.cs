/*
 * Defines a tier 3 evocation spell with the lightning element and light essence, whose whole
 * effect is a projectile made when the cast ends. The constructor copies cost, cast time, damage
 * and range from the spell config and sets the casting particles and the completion sound.
 * OnCastStart is empty, and OnCastStep returns false. In OnCastStop a player caster gets
 * player-adjusted damage, a client/server sound pair, a rust-nova projectile spawned just behind
 * them and a throw animation, and mana is charged last. OnCastCancel always agrees to stop.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.evocation.variantsrustnova
{
    public class Electrocute2 : SpellBase
    {

        /// <summary>
        /// Base gets the spell name; all four numeric stats then come from the ELECTROCUTE2 entries
        /// of the spell config.
        /// </summary>
        public Electrocute2()
        : base(ESpellNames.electrocute2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.lightning.ToString();

            ManaCost = DravoLor.configSpell.ELECTROCUTE2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ELECTROCUTE2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.ELECTROCUTE2_BASE_DAMAGE;
            Range = DravoLor.configSpell.ELECTROCUTE2_BASE_RANGE;

            MoveWhileCasting = true;
         
            ResearchableBySpellforge = false;

            RunParticlesCasting = EParticleSpellEffects.castinglightattacklightning.ToString();
            // Reads School, so it has to follow that assignment; evocation makes the path end in
            // "castcomplete-evocation.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":sounds/effects/castcomplete-" + School.ToLower() + ".ogg");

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
            bool inprismofduplicationIn)
        { }

        /// <summary>
        /// Returns false whatever secondsUsed holds; no per-step work is done for this spell.
        /// </summary>
        public override bool OnCastStep(

            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,

            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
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
            float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            //if not a player => do nothing
            if (byEntity is not EntityPlayer) return;

            // Never null at this point, because non-players have already returned above.
            EntityPlayer byPlayer = byEntity as EntityPlayer;

            // Player-adjusted damage from the base for this Id; this value, not the configured
            // Damage, goes onto the projectile.
            float modifiedDamage = GetModifiedDamage(byPlayer, Id);

            //sounds
            IPlayer dualCallByPlayer = byEntity.World.PlayerByUid(byPlayer.PlayerUID);
            // Bounce sound at the caster: range 8, volume 1, no pitch randomization, with the
            // caster as the dual-call player.
            byEntity.World.PlaySoundAt(new AssetLocation(DravoLor.MODID + ":sounds/energyball-bounce"), byEntity, dualCallByPlayer, false, 8, 1);

            // Only the server plays the completion sound, at the caster's coordinates, with a null
            // dual-call player, pitch 1, range 16 and volume 0.5.
            if (EnumAppSideExtensions.IsServer(byEntity.World.Side))
            {
                byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1f, 16, 0.5f);
            }

            // Element lowercased picks the projectile type, here
            // "<MODID>:spellprojectilerustnova-tier2-lightning".
            EntityProperties entityType = byEntity.World.GetEntityType(new AssetLocation(DravoLor.MODID + ":spellprojectilerustnova-tier2-" + Element.ToLower()));
            // The as cast means the registered class for that code must be
            // EntityProjectileSpellRustNovaRM for the assignments below to work.
            EntityProjectileSpellRustNovaRM entity = byEntity.World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustNovaRM;

            //set firer
            entity.FiredBy = byPlayer;

            // Damage, item stack and element, like the firer above, are all written before
            // spawning, so the projectile holds them when it enters the world.
            entity.Damage = modifiedDamage;
            entity.ProjectileStack = slot.Itemstack;
            entity.Element = Element;

            //спавн в центре
            Vec3d spawnPos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, 0.25, 0);
            // The start point is the caster's position 0.21 behind along its facing and 0.25
            // higher; no motion is assigned here.
            entity.Pos.SetPos(spawnPos);

            // ServerPos follows Pos only after Pos is final, so both agree; World is set before
            // SpawnEntity.
            entity.ServerPos.SetFrom(entity.Pos);
            entity.World = byPlayer.World;
            byPlayer.World.SpawnEntity(entity);

            // The animation starts after the projectile exists.
            byPlayer.StartAnimation("throw");

            // Charging comes after the spawn, with isspellscrollIn handed to the base to shape the
            // cost.
            ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);

        }

        /// <summary>
        /// Any cancelReason is accepted; there is nothing to roll back, because only OnCastStop
        /// spawns or charges.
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
            bool inprismofduplicationIn)
        {
            return true; // yes, stop casting
        }

    }
}
