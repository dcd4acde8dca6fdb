/*
 * Handles a tier-3 evocation spell of neutral essence and earth element with the same structure as
 * Cyclone1, including the optional applyAsInfiniteIn parameter on OnCastStop. During casting it
 * draws particles at the point the caster's ray trace hits. On stop it traces again, plays three
 * sounds and spawns an EntitySpellAttackingObjectRM at that point with the caster's yaw. It then
 * starts the throw animation and charges mana. Range comes from SpellBase, not from the
 * constructor.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.evocation.variantvoidpulse
{
    public class Earthquake1 : SpellBase
    {
        /// <summary>
        /// The earthquake1 enum name becomes the spell name in SpellBase.
        /// </summary>
        public Earthquake1() : base(ESpellNames.earthquake1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = src.system.enums.spells.EnumMagicElement.earth.ToString();
            // Cost, cast time and damage come from the EARTHQUAKE1 entries of the spell config.
            ManaCost = DravoLor.configSpell.EARTHQUAKE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.EARTHQUAKE1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.EARTHQUAKE1_BASE_DAMAGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingneutralattackearth.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// This runs on each cast step, but only for player casters.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer entityPlayer)
            {
                if (RayTraceDestination(entityPlayer, Range) != null)
                {
                    Vec3d position = RayTraceDestination(entityPlayer, Range);

                    int red = 110;
                    int green = 70;
                    int blue = 40;
                    int alpha = 120;

                    int velx = 15;
                    int vely = 15;
                    // velz is 0 while velx and vely are 15, unlike the other spells, where all
                    // three are nonzero.
                    int velz = 0;

                    int extraalpha = 135;

                    // The positional arguments follow the same order as VoidPulse1's named call,
                    // with a sphere range of 2 and particlesradiusblocksIn of 100.
                    TrySpawnParticlesEntitySelectionSphere(entityPlayer, 2, true, 100, position, red, green, blue, alpha, velx, vely, velz, extraalpha, 0.15f);
                }
            }

            // No step ever returns true.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer entityPlayer)
            {
                // A fresh trace at release sets where the entity appears.
                Vec3d position = RayTraceDestination(entityPlayer, Range);

                IPlayer byPlayer = entityPlayer.World.PlayerByUid(entityPlayer.PlayerUID);

                // byPlayer is looked up from the caster's UID and passed with both impact sounds,
                // which play at the caster within 16 blocks at volumes 0.1 and 1.
                entityPlayer.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), entityPlayer, byPlayer, false, 16, 0.1f);
                entityPlayer.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), entityPlayer, byPlayer, false, 16, 1f);

                if (entityPlayer.World.Side.IsServer())
                {
                    entityPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1f, 16, 0.5f);
                }

                // An Id of earthquake1 would give
                // dravolor:spellattackingobject-earthquake1-unstable.
                var entityType = entityPlayer.World.GetEntityType(new AssetLocation("dravolor:spellattackingobject-" + Id + "-unstable"));
                var spellentity = entityPlayer.World.ClassRegistry.CreateEntity(entityType) as EntitySpellAttackingObjectRM;

                spellentity.Pos.SetPos(position);
                spellentity.ServerPos.SetFrom(spellentity.Pos);
                spellentity.World = entityPlayer.World;
                // Yaw is taken from the caster just before the entity is spawned.
                spellentity.Pos.Yaw = entityPlayer.Pos.Yaw;
                entityPlayer.World.SpawnEntity(spellentity);

                entityPlayer.StartAnimation("throw");

                // Mana is charged only once the entity is in the world.
                ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Every cancel is accepted.
            return true;
        }
    }
}
