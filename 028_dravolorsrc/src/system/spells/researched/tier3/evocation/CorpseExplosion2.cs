/*
 * Builds a tier-3 dark evocation spell that turns a dead, unharvested non-player corpse into an
 * explosive projectile. While the cast runs, OnCastStep ray-traces from the caster and draws a
 * particle sphere around any agent it hits. When the cast finishes, OnCastStop takes the corpse
 * from the entity selection and checks it in order: present, dead, not harvested, not a player. It
 * then spawns an EntityProjectileSpellCorpseExplosionRM at the corpse that carries the caster's
 * modified damage, and consumes mana. Every failed check sends a failure message and returns
 * before any sound, projectile or mana cost.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.evocation
{
    public class CorpseExplosion2 : SpellBase
    {
        /// <summary>
        /// Mana cost, cast time, damage and range come from the shared spell config when the spell
        /// is constructed, so a config change takes effect only for instances built after it.
        /// </summary>
        public CorpseExplosion2() : base(ESpellNames.corpseexplosion2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.rust.ToString();
            ManaCost = DravoLor.configSpell.CORPSEEXPLOSION2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.CORPSEEXPLOSION2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.CORPSEEXPLOSION2_BASE_DAMAGE;
            Range = DravoLor.configSpell.CORPSEEXPLOSION2_BASE_RANGE;

            MoveWhileCasting = true;

            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();

            // The path is built from the lower-cased school, so School must be set before this
            // line; with the evocation school it becomes
            // "dravolor:sounds/effects/castcomplete-evocation.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        // Run once per cast
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        // Run for a duration during a cast
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // The ray trace reaches at most Range; a null result means no agent was hit, and
                // that step spawns no particles.
                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    Vec3d TargetPos = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    // red
                    int rmin = 0;
                    int gmin = 0;
                    int bmin = 0;
                    int amin = 220;

                    // The sphere is centred on the traced agent's position rather than the
                    // caster's, so it marks which creature the cast is aimed at.
                    TrySpawnParticlesEntitySelectionSphere(
                        player,
                        10,
                        false,
                        250f,
                        TargetPos,
                        rmin,
                        gmin,
                        bmin,
                        amin,
                        125,
                        5,
                        5,
                        35,
                        0.75f
                        );
                }
            }

            // OnCastStep returns false on every call, whether or not particles were spawned.
            return false;
        }

        // Run once after successful cast
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;


                // The corpse comes from the selection at the moment the cast stops, not from the
                // ray trace used for the casting particles.
                if (entitySel != null)
                {
                    if (!entitySel.Entity.Alive)
                    {
                        // A corpse whose watched attributes already hold "harvested" cannot be
                        // exploded and gets the "-targethasbeenharvested" failure instead.
                        if (!entitySel.Entity.WatchedAttributes.HasAttribute("harvested"))
                        {
                            EntityAgent targetAgent = entitySel.Entity as EntityAgent;

                            // Dead players are rejected here, before any sound is played or any
                            // mana is spent.
                            if (targetAgent is EntityPlayer)
                            {
                                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisaplayer");
                                return;
                            }
                            else
                            {
                                // The completion sound at the corpse plays only on the server
                                // side.
                                if (entitySel.Entity.World.Side == EnumAppSide.Server)
                                {
                                    entitySel.Entity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entitySel.Entity.Pos.X, entitySel.Entity.Pos.Y, entitySel.Entity.Pos.Z, null, 1, 16, 1);
                                }

                                // caster calculations
                                float damage = GetModifiedDamage(player, Id);


                                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);

                                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8f, 1f);
                                if (player.World.Side.IsServer())
                                {
                                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 0.5f);
                                }

                                // The projectile type is looked up by its asset code and created
                                // through the class registry, then cast to
                                // EntityProjectileSpellCorpseExplosionRM so its spell fields can
                                // be set.
                                EntityProperties projectileEntityProp = player.World.GetEntityType(new AssetLocation("dravolor:spellprojectilecorpseexplosion-tier2"));
                                EntityProjectileSpellCorpseExplosionRM projectileEntity = player.World.ClassRegistry.CreateEntity(projectileEntityProp) as EntityProjectileSpellCorpseExplosionRM;
                                projectileEntity.FiredBy = player;
                                projectileEntity.Damage = damage;
                                projectileEntity.ProjectileStack = slot.Itemstack;
                                projectileEntity.CorpseEntity = targetAgent;
                                // The start point is a copy of the corpse position moved 0.21
                                // backwards along its facing and then raised 0.25, and ServerPos
                                // is copied from Pos so both positions agree before spawning.
                                projectileEntity.Pos.SetPos(targetAgent.Pos.BehindCopy(0.21).XYZ.Add(0, 0.25, 0));
                                projectileEntity.ServerPos.SetFrom(projectileEntity.Pos);
                                projectileEntity.World = player.World;
                                player.World.SpawnEntity(projectileEntity);
                                player.StartAnimation("throw");

                                // Consume mana
                                ConsumeManaForSpell(player, Id, isspellscrollIn);
                            }
                        }
                        else
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targethasbeenharvested");
                        }
                    }
                    else
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisalive");
                    }
                }
                else
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                }
            }
        }
        // Run if a cast was cancelled
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling always returns true and has no other effect.
            return true;
        }
    }
}
