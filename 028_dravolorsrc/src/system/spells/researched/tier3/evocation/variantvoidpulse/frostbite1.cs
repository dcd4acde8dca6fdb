/*
 * Defines a tier-3 dark frost evocation spell that, when a cast finishes, places an unstable
 * attacking object at the point the casting player's view ray reaches. While the cast is held,
 * OnCastStep traces that point again on each step and shows a particle sphere there. OnCastStop
 * traces once more, plays sounds, spawns the object, starts the throw animation and charges mana.
 * Only EntityPlayer casters cause any effect, and the class keeps no state between calls.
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
    public class Frostbite1 : SpellBase
    {
        /// <summary>
        /// Mana cost, cast time and damage are read from DravoLor.configSpell when the instance is
        /// built.
        /// </summary>
        public Frostbite1() : base(ESpellNames.frostbite1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.frost.ToString();
            ManaCost = DravoLor.configSpell.FROSTBITE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FROSTBITE1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.FROSTBITE1_BASE_DAMAGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkattackfrost.ToString();
            // School is "evocation", so this gives
            // dravolor:sounds/effects/castcomplete-evocation.ogg. It must come after School is
            // set.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { }

        /// <summary>
        /// Returns false on every step, whether or not the caster is a player.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                Vec3d rayTraceResult = RayTraceDestination(player, Range);
                if (rayTraceResult != null)
                {
                    // Because the point is traced on each step, the particle sphere follows the
                    // player's aim while casting.
                    TrySpawnParticlesEntitySelectionSphere(player, 2, true, 100, rayTraceResult, 0, 150, 180, 120, 0, 10, 20, 135, 0.15f);
                }
            }
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                // The point is traced again rather than kept from the last step, so the object
                // lands where the player aims on release.
                Vec3d rayTraceResult = RayTraceDestination(player, Range);
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);

                // Both sounds play at the player with range 16 and no pitch randomization. The
                // explosion plays at volume 0.1 and the hit at full volume.
                player.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), player, byPlayer, false, 16f, 0.1f);
                player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, byPlayer, false, 16f, 1f);

                // Play spell cast success sound (server-side only)
                if (player.World.Side.IsServer())
                {
                    // This overload takes a position: pitch 1, range 16, volume 0.5, and no
                    // player.
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 0.5f);
                }

                // Spawn the unstable attacking object at the target position
                EntityProperties ep = player.World.GetEntityType(new AssetLocation("dravolor:spellattackingobject-" + Id + "-unstable"));
                // If Id is frostbite1, the type looked up is
                // dravolor:spellattackingobject-frostbite1-unstable. The type must exist and its
                // class must be EntitySpellAttackingObjectRM, or the lines below dereference null.
                EntitySpellAttackingObjectRM sgset = player.World.ClassRegistry.CreateEntity(ep) as EntitySpellAttackingObjectRM;
                // RayTraceDestination gives the point Range ahead when nothing is hit, so this is
                // never null.
                sgset.Pos.SetPos(rayTraceResult);
                // This copies the position to the server position, so it equals the spawn
                // point and no movement is interpolated from the origin.
                sgset.ServerPos.SetFrom(sgset.Pos);
                sgset.World = player.World;
                sgset.Pos.Yaw = player.Pos.Yaw;
                player.World.SpawnEntity(sgset);

                // The animation starts after the spawn, and mana is charged last, only on this
                // completed path.
                player.StartAnimation("throw");

                // Consume mana for the spell
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancel is always accepted, and nothing is charged or undone.
            return true;
        }
    }
}
