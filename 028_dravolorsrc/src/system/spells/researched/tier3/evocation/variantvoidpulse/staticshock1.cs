/*
 * Defines a tier-3 light lightning evocation spell that, when the cast is released, spawns an
 * unstable attacking object at the point the player's view ray reaches. OnCastStep traces that
 * point on each step and shows a particle sphere there. OnCastStop traces again, plays sounds,
 * spawns the object, starts the throw animation and charges mana. Two private fields hold per-cast
 * state, and both stop and cancel return them to their starting values. Only EntityPlayer casters
 * cause sounds, particles, spawning or mana use.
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
    public class StaticShock1 : SpellBase
    {
        /// <summary>
        /// Starts at -1 and false. Both reset paths restore these values, so each cast begins from
        /// the same state.
        /// </summary>
        private int lastSecond = -1;
        private bool hasTriggeredInitially = false;

        public StaticShock1() : base(ESpellNames.staticshock1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.lightning.ToString();
            ManaCost = DravoLor.configSpell.STATICSHOCK1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.STATICSHOCK1_BASE_CASTTIME;
            // Cost, cast time and damage are read from DravoLor.configSpell when the instance is
            // created.
            Damage = DravoLor.configSpell.STATICSHOCK1_BASE_DAMAGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattacklightning.ToString();
            // School is "evocation", so the path is
            // dravolor:sounds/effects/castcomplete-evocation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { }

        /// <summary>
        /// Returns false on every step. Neither state field is touched here.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                Vec3d rayTraceResult = RayTraceDestination(player, Range);
                if (rayTraceResult != null)
                {
                    // The point is traced on each step, so the sphere tracks the current aim.
                    TrySpawnParticlesEntitySelectionSphere(player, 2, true, 100, rayTraceResult, 150, 150, 0, 120, 35, 35, 0, 135, 0.15f);
                }
            }
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                // The point is traced again on release, so the object uses the final aim.
                Vec3d rayTraceResult = RayTraceDestination(player, Range);
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);

                // Both sounds play at the player with range 16 and no pitch randomization, at
                // volume 0.1 and full volume.
                player.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), player, byPlayer, false, 16f, 0.1f);
                player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, byPlayer, false, 16f, 1f);

                // Play spell cast success sound (server-side only)
                if (player.World.Side.IsServer())
                {
                    // Position-based call with pitch 1, range 16, volume 0.5 and no player.
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 0.5f);
                }

                // Spawn the unstable attacking object at the target position
                EntityProperties ep = player.World.GetEntityType(new AssetLocation("dravolor:spellattackingobject-" + Id + "-unstable"));
                // If Id is staticshock1, the type code is
                // dravolor:spellattackingobject-staticshock1-unstable. It must resolve to an
                // EntitySpellAttackingObjectRM, since a null is used below.
                EntitySpellAttackingObjectRM sgset = player.World.ClassRegistry.CreateEntity(ep) as EntitySpellAttackingObjectRM;
                // RayTraceDestination gives the point Range ahead when nothing is hit, so this is
                // never null.
                sgset.Pos.SetPos(rayTraceResult);
                // Setting the server position equal to the current one avoids the object being
                // interpolated in from the origin.
                sgset.ServerPos.SetFrom(sgset.Pos);
                sgset.World = player.World;
                sgset.Pos.Yaw = player.Pos.Yaw;
                player.World.SpawnEntity(sgset);

                // The animation starts after the spawn. Mana is charged last, only on this path.
                player.StartAnimation("throw");

                // Consume mana for the spell
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
            // This reset sits outside the player branch, so it runs for every caster type.
            lastSecond = -1;
            hasTriggeredInitially = false;
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancel performs the same reset as stop, then always accepts.
            lastSecond = -1;
            hasTriggeredInitially = false;
            return true;
        }
    }
}
