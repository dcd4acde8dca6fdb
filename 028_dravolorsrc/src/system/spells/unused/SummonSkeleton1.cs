/*
 * Defines a tier-three dark summoning spell whose base cost, cast time, damage and range are read
 * from the spell config. While the cast runs, a player caster sees particle spheres at the point
 * the ray trace hits within range. When the cast stops on the server, the summon must pass the
 * companion manager's prepare check. It then either restores a dismissed companion at that point
 * or spawns and initialises a new skeleton warrior companion there, and only then spends mana.
 */
using System;
using dravolor.src.common.entity;
using dravolor.src.common.entity.companion;
using dravolor.src.system.enums;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.unused
{
    public class SummonSkeleton1 : SpellBase
    {
        public SummonSkeleton1() : base(ESpellNames.summonskeleton1.ToString())
        {
            Tier = (int)ESpellTier.thirdTier;
            EssenceType = ESpellEssenceType.dark.ToString();
            // World is not one of the four schools the modifier system checks, so only the generic
            // and dark-essence modifiers can apply.
            School = ESpellSchool.world.ToString();
            ManaCost = DravoLor.configSpell.TEMPORALTOUCH2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TEMPORALTOUCH2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.TEMPORALTOUCH2_BASE_DAMAGE;
            Range = DravoLor.configSpell.TEMPORALTOUCH2_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
            // The sound path is built from the lower-cased school, giving
            // dravolor:sounds/effects/castcomplete-world.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Particles are drawn only when the ray trace within Range finds a point, and the
                // trace is run a second time to get that point.
                if (RayTraceDestination(player, Range) != null)
                {
                    Vec3d targetLocation = RayTraceDestination(player, Range);
                    int r = 85; int g = 50; int b = 22; int a = 220;

                    // Both bursts share the target, colour and size arguments and differ only in
                    // their second, third and fourth arguments.
                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, 25f, targetLocation, r, g, b, a, 20, 20, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false, 0f, targetLocation, r, g, b, a, 20, 20, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = byEntity as EntityPlayer;

                // Spawning happens only on the server; on the client this hook returns before any
                // check or mana use.
                if (byEntity.World.Side != EnumAppSide.Server) return;
                if (!(player.Player is IServerPlayer serverPlayer)) return;
                // Each early return below skips ConsumeManaForSpell, so a failed prepare, missing
                // target, unregistered entity type or wrong entity class costs no mana.
                if (!CompanionManagerRM.TryPrepareSummon(player, serverPlayer)) return;

                Vec3d target = RayTraceDestination(player, Range);
                
                if (target == null) return;
                
                // Restoring a dismissed companion replaces a new spawn: mana is charged and the
                // method ends without creating an entity.
                if (CompanionManagerRM.TryRestoreDismissedCompanion(serverPlayer, target))
                {
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                    return;
                }

                // The entity type is looked up by its asset code; if it is missing, the failure is
                // logged and nothing is spawned.
                EntityProperties entityProp = player.World.GetEntityType(new AssetLocation("dravolor:companion-skeletonwarrior"));

                if (entityProp == null) 
                {
                    RMReferences.Logger("Could not find companion skeleton entity properties."); 
                    return;
                }

                Entity companionEntity = player.World.ClassRegistry.CreateEntity(entityProp);

                // The created entity must be an EntityCompanionRM, since InitializeCompanion is
                // called through that type.
                if (!(companionEntity is EntityCompanionRM entityCompanion))
                {
                    RMReferences.Logger("The companion entity is not an 'EntityCompanionRM'."); 
                    return;
                }

                target.Y += 0.05; // Avoid mob forcing player up because they are spawning in the same Y axis as the player.
                entityCompanion.Pos.SetPos(target);
                entityCompanion.Pos.SetFrom(entityCompanion.Pos);
                entityCompanion.Pos.Yaw = player.Pos.Yaw;
                player.World.SpawnEntity(entityCompanion);

                // The effect is sent after spawning, so it is centred on the companion's position
                // in the caster's dimension.
                RMHelpers.SendPacketShaderWorldEffect(byEntity.World, entityCompanion.Pos.XYZ, byEntity.Pos.Dimension, EShaderWorldEffectType.SummonCompanion, new Vec4f(0.23f, 0.13f, 0.04f, 1), new Vec4f(0.72f, 0.2f, 0.9f, 1), 2000, 1.5f, 64);

                // Initialisation with the casting server player runs only after SpawnEntity has
                // put the companion in the world.
                entityCompanion.InitializeCompanion(serverPlayer);

                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
