/*
 * Casts a tier-3 evocation spell of dark essence and arcane element, using the same cast flow as
 * VoidPulse1. During casting, particles mark the ray-traced point; on stop the point is traced
 * again, sounds play, an attacking entity is spawned there and mana is charged. It differs in its
 * config keys, its particle colour and velocity values, and in being excluded from spellforge
 * research. No config value is assigned to Range here, so both traces use the Range value
 * SpellBase holds.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.evocation.variantvoidpulse
{
    public class ArcaneSurge1 : SpellBase
    {
        /// <summary>
        /// The arcanesurge1 enum name is the spell name handed to SpellBase.
        /// </summary>
        public ArcaneSurge1() : base(ESpellNames.arcanesurge1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = src.system.enums.spells.EnumMagicElement.arcane.ToString();
            ManaCost = DravoLor.configSpell.ARCANESURGE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ARCANESURGE1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.ARCANESURGE1_BASE_DAMAGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkattackarcane.ToString();
            // Built after School is assigned, this gives
            // dravolor:sounds/effects/castcomplete-evocation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// No setup happens at cast start.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer entityPlayer)
            {
                // A null trace result skips the preview for this step only.
                if (RayTraceDestination(entityPlayer, Range) != null)
                {
                    Vec3d position = RayTraceDestination(entityPlayer, Range);

                    int red = 100;
                    int green = 0;
                    int blue = 100;
                    int alpha = 120;

                    // The x and z velocities of 50 are ten times VoidPulse1's 5, and vely is 20;
                    // how they shape the burst is decided inside
                    // TrySpawnParticlesEntitySelectionSphere.
                    int velx = 50;
                    int vely = 20;
                    int velz = 50;

                    int extraalpha = 135;

                    TrySpawnParticlesEntitySelectionSphere(entityPlayer, range: 2, includesNaturalEnities: true, particlesradiusblocksIn: 100, position: position, red: red, green: green, blue: blue, alpha: alpha, velx: velx, vely: vely, velz: velz, extraalpha: extraalpha, shape: 0.15f);
                }
            }

            // False is returned on every step.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer entityPlayer)
            {
                Vec3d position = RayTraceDestination(entityPlayer, Range);

                IPlayer byPlayer = entityPlayer.World.PlayerByUid(entityPlayer.PlayerUID);

                // Both sounds play at the caster without pitch randomisation, within 16 blocks;
                // the first is at volume 0.1 and the second at full volume.
                entityPlayer.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), entityPlayer, byPlayer, false, 16, 0.1f);
                entityPlayer.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), entityPlayer, byPlayer, false, 16, 1f);

                if (entityPlayer.World.Side.IsServer())
                {
                    entityPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1f, 16, 0.5f);
                }

                // An Id of arcanesurge1 would resolve to
                // dravolor:spellattackingobject-arcanesurge1-unstable, and the created entity is
                // cast to EntitySpellAttackingObjectRM.
                var entityType = entityPlayer.World.GetEntityType(new AssetLocation("dravolor:spellattackingobject-" + Id + "-unstable"));
                var spellentity = entityPlayer.World.ClassRegistry.CreateEntity(entityType) as EntitySpellAttackingObjectRM;

                spellentity.Pos.SetPos(position);
                spellentity.ServerPos.SetFrom(spellentity.Pos);
                spellentity.World = entityPlayer.World;
                spellentity.Pos.Yaw = entityPlayer.Pos.Yaw;
                entityPlayer.World.SpawnEntity(spellentity);

                // The throw animation starts on the caster once the entity is in the world.
                entityPlayer.StartAnimation("throw");

                // The scroll flag is passed on to the base mana routine along with the Id.
                ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Every cancel request is accepted.
            return true;
        }
    }
}
