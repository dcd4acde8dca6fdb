/*
 * Implements a tier-2 dark evocation spell that detonates a dead creature's body. While the cast
 * is held, OnCastStep draws a particle sphere around whatever entity agent the caster's ray trace
 * hits. On release, OnCastStop checks the engine-supplied selection in order: present, dead, not
 * harvested, not a player. It then plays sounds and spawns a corpse-explosion projectile just
 * behind the body, carrying the caster's modified damage. Finally it starts the throw animation
 * and consumes mana. Every failure branch sends the caster a message and returns before mana is
 * spent.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.evocation
{
    public class CorpseExplosion1 : SpellBase
    {
        /// <summary>
        /// The spell id is the enum member's name as a string, so it must match the ESpellNames
        /// entry exactly.
        /// </summary>
        public CorpseExplosion1() : base(Enum.GetName(typeof(ESpellNames), ESpellNames.corpseexplosion1))
        {
            Tier = 2;
            EssenceType = Enum.GetName(typeof(ESpellEssenceType), ESpellEssenceType.dark);
            School = Enum.GetName(typeof(ESpellSchool), ESpellSchool.evocation);
            Element = Enum.GetName(typeof(EnumMagicElement), EnumMagicElement.rust);
            ManaCost = DravoLor.configSpell.CORPSEEXPLOSION1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.CORPSEEXPLOSION1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.CORPSEEXPLOSION1_BASE_DAMAGE;
            Range = DravoLor.configSpell.CORPSEEXPLOSION1_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting = Enum.GetName(typeof(EParticleSpellEffects), EParticleSpellEffects.castingdark);
            // The school name is lowercased into the path, so evocation yields
            // "<modid>:sounds/effects/castcomplete-evocation.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":sounds/effects/" + "castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Nothing is prepared at cast start; the preview happens in OnCastStep and the effect in
        /// OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Empty
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Only players get the targeting preview; other casters pass through and the method
            // returns false.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityPlayer = (EntityPlayer)byEntity;

                // The trace runs once here to test for a hit and again below to read the position,
                // both limited to Range.
                if (RayTraceDestinationSelectedEntityAgent(entityPlayer, Range) != null)
                {
                    Vec3d targetPos = RayTraceDestinationSelectedEntityAgent(entityPlayer, Range).Pos.XYZ;

                    // These values and the literals after targetPos are passed unchanged to the
                    // sphere particle helper.
                    int poff = 0;
                    int noff = 0;
                    int rnd = 0;
                    int hoff = 220;

                    TrySpawnParticlesEntitySelectionSphere(entityPlayer, 10, false, 250f, targetPos, poff, noff, rnd, hoff, 125, 5, 5, 35, 0.75f);
                }
            }
            // Returns false on every tick, whether or not a target was found.
            return false;
        }

        /// <summary>
        /// The target here is the entitySel passed in, not the ray trace from OnCastStep, so the
        /// two can differ.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer) 
            {
                EntityPlayer entityPlayer = byEntity as EntityPlayer;
                if (entitySel != null) 
                {
                    if (!entitySel.Entity.Alive)
                    {
                        // A body carrying the "harvested" watched attribute is refused with its
                        // own message.
                        if (!entitySel.Entity.WatchedAttributes.HasAttribute("harvested"))
                        {
                            EntityAgent corpseEntity = (entitySel.Entity as EntityAgent);
                            // Player bodies are rejected before any sound, damage or mana cost.
                            if (corpseEntity is EntityPlayer)
                            {
                                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisaplayer");
                                return;
                            }

                            // The corpse-side completion sound plays only on the server, with
                            // range 16 at full volume.
                            if (entitySel.Entity.World.Side == EnumAppSide.Server)
                            {
                                // Play finishing sound
                                entitySel.Entity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entitySel.Entity.Pos.X, entitySel.Entity.Pos.Y, entitySel.Entity.Pos.Z, null, 1f, 16, 1f);
                            }

                            // Damage is computed once from the caster and spell Id and stored on
                            // the projectile, not applied here.
                            float damage = GetModifiedDamage(entityPlayer, Id);

                            // The bounce sound uses range 8 and passes the caster as the dual-call
                            // player.
                            entityPlayer.World.PlaySoundAt(new AssetLocation(DravoLor.MODID + ":sounds/" + "energyball-bounce"), entityPlayer, entityPlayer.World.PlayerByUid(entityPlayer.PlayerUID), false, 8f, 1f);

                            // A second completion sound plays at the caster at half volume (0.5f),
                            // again server only.
                            if (entityPlayer.World.Side.IsServer())
                            {
                                entityPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1f, 16, 0.5f);
                            }

                            // The projectile type is looked up by its asset code, and the result
                            // is cast to the corpse-explosion projectile class.
                            EntityProperties entity = entityPlayer.World.GetEntityType(new AssetLocation(DravoLor.MODID + ":spellprojectilecorpseexplosion-tier1"));
                            EntityProjectileSpellCorpseExplosionRM LeMole = entityPlayer.World.ClassRegistry.CreateEntity(entity) as EntityProjectileSpellCorpseExplosionRM;
                            LeMole.FiredBy = entityPlayer;
                            LeMole.Damage = damage;
                            LeMole.ProjectileStack = slot.Itemstack;
                            // The projectile keeps a reference to the body it will explode.
                            LeMole.CorpseEntity = corpseEntity;
                            // The spawn point is moved 0.21 back from the corpse along its facing,
                            // then raised 0.25, so a body at Y 64 gives a spawn Y of 64.25.
                            LeMole.Pos.SetPos(corpseEntity.Pos.BehindCopy(0.21).XYZ.Add(0, 0.25, 0));
                            // Copies the spawn position onto the projectile's server position, so
                            // both start at the same point.
                            LeMole.ServerPos.SetFrom(LeMole.Pos);
                            // World is assigned before SpawnEntity so the projectile is bound to
                            // the caster's world when it enters it.
                            LeMole.World = entityPlayer.World;
                            entityPlayer.World.SpawnEntity(LeMole);

                            entityPlayer.StartAnimation("throw");

                            // Mana is charged last, only after the projectile has been spawned;
                            // the scroll flag is forwarded to the cost logic.
                            ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);
                        }
                        else 
                        {
                            // Each failure passes a key suffix identifying the reason to the
                            // failure-message helper.
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targethasbeenharvested");
                        }

                    }
                    else 
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisalive");
                    }
                } else 
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                }
            }
        }

        /// <summary>
        /// Cancelling is always allowed, and nothing is refunded because no mana is spent before
        /// OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            return true;
        }

    }
}
