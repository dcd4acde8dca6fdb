/*
 * Defines a tier-3 light nature evocation spell that, on release, places an unstable attacking
 * object at the end of the casting player's view ray. OnCastStart does nothing. OnCastStep traces
 * the aim point on each step and draws a particle sphere there. OnCastStop traces again, plays
 * sounds, creates and spawns the object facing the player's heading, plays the throw animation and
 * charges mana. Only EntityPlayer casters get any effect, and the class holds no state between
 * calls.
 */
using dravolor.src.common.blockentity;
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;


namespace dravolor.src.system.spells.researched.tier3.evocation.variantvoidpulse
{
    public class SylvanWrath1 : SpellBase
    {
        public SylvanWrath1() : base(ESpellNames.sylvanwrath1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.nature.ToString();
            ManaCost = DravoLor.configSpell.SYLVANWRATH1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SYLVANWRATH1_BASE_CASTTIME;
            // The config supplies cost, cast time and damage once, when the spell is constructed.
            Damage = DravoLor.configSpell.SYLVANWRATH1_BASE_DAMAGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattacknature.ToString();
            // With School "evocation", this resolves to
            // dravolor:sounds/effects/castcomplete-evocation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { }

        /// <summary>
        /// Returns false for every step and every caster type.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                Vec3d rayTraceResult = RayTraceDestination(player, Range);
                if (rayTraceResult != null)
                {
                    // The sphere is redrawn at the freshly traced point on each step, following
                    // the player's aim.
                    TrySpawnParticlesEntitySelectionSphere(player, 2, true, 100, rayTraceResult, 0, 100, 0, 120, 30, 100, 30, 135, 0.15f);
                }
            }
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                // Traced again on release, so the object lands at the final aim rather than at a
                // point from an earlier step.
                Vec3d rayTraceResult = RayTraceDestination(player, Range);
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);

                // Sounds play at the player, range 16, without pitch randomization. The explosion
                // is quiet at 0.1 and the hit plays at volume 1.
                player.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), player, byPlayer, false, 16f, 0.1f);
                player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, byPlayer, false, 16f, 1f);

                // Play spell cast success sound (server-side only)
                if (player.World.Side.IsServer())
                {
                    // This position overload uses pitch 1, range 16, volume 0.5 and no player.
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 0.5f);
                }

                // Spawn the unstable attacking object at the target position
                EntityProperties ep = player.World.GetEntityType(new AssetLocation("dravolor:spellattackingobject-" + Id + "-unstable"));
                // If Id is sylvanwrath1, the code is
                // dravolor:spellattackingobject-sylvanwrath1-unstable. It must be registered with
                // an EntitySpellAttackingObjectRM class, or the null result is dereferenced below.
                EntitySpellAttackingObjectRM sgset = player.World.ClassRegistry.CreateEntity(ep) as EntitySpellAttackingObjectRM;
                // RayTraceDestination gives the point Range ahead when nothing is hit, so this is
                // never null.
                sgset.Pos.SetPos(rayTraceResult);
                // Setting the server position equal to the current one keeps the object from
                // being interpolated in from the origin.
                sgset.ServerPos.SetFrom(sgset.Pos);
                sgset.World = player.World;
                // Yaw is set before SpawnEntity, so the object enters the world facing the same
                // way as the player.
                sgset.Pos.Yaw = player.Pos.Yaw;
                player.World.SpawnEntity(sgset);

                player.StartAnimation("throw");

                // Consume mana for the spell
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Every cancel is accepted. There is no state or cost to undo.
            return true;
        }
    }
}
