/*
 * Defines the first transmutation spell, which acts on either a living target or a block. While
 * casting, it draws particles on the agent the view ray hits within Range or, if there is none, on
 * the hit block. On release, it charges mana and then either injures the hit agent by the
 * configured Damage and shows a dark completion burst, or passes the hit block to
 * TriggerTransmutationPulse. Only EntityPlayer casters are handled. Unlike the serenity spells, it
 * marks itself innate, sets Damage from config and disables attribute modifiers.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;

namespace dravolor.src.system.spells.innate {
    public class Transmutation1 : SpellBase
    {
        public Transmutation1() : base(ESpellNames.transmutation1.ToString()) {

            Tier = 0;
            EssenceType = ESpellEssenceType.world.ToString();
            Acquired = ESpellAcquired.innate.ToString();
            School = ESpellSchool.transmutation.ToString();
            ManaCost = DravoLor.configSpell.TRANSMUTATION1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TRANSMUTATION1_BASE_CASTTIME;
            Range = DravoLor.configSpell.TRANSMUTATION1_BASE_RANGE;
            Damage = DravoLor.configSpell.TRANSMUTATION1_BASE_DAMAGE;
            MoveWhileCasting = true;
            CanUseAttributeModifiers = false;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingtransmutation1.ToString();
            // Built from Id rather than School, so the sound file name follows the spell's
            // identifier.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation( "dravolor:sounds/effects/castcomplete-"+Id.ToLower()+".ogg" );
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {
            
            if (byEntity is EntityPlayer) {
                EntityPlayer byentityplayer = (EntityPlayer)byEntity;

                // An agent under the ray takes priority; the block trace is tried only when no
                // agent is found.
                if ( RayTraceDestinationSelectedEntityAgent(byentityplayer, Range) != null ) {
                    
                    Vec3d spawnposition = RayTraceDestinationSelectedEntityAgent(byentityplayer, Range).Pos.XYZ;

                    // Agent targets get a fixed dark red (80, 0, 0) at alpha 220 instead of random
                    // colours.
                    int color_r = 80;
                    int color_g = 0;
                    int color_b = 0;
                    int color_a = 220;

                    TrySpawnParticlesEntitySelectionSphere(byentityplayer, 10, false, 250.0f, spawnposition, color_r, color_g, color_b, color_a, 120, 1, 20, 35, 0.75f);

                } else if ( RayTraceDestinationSelectedBlockPosition(byentityplayer, Range) != null) {
                                        
                    Vec3d spawnposition = RayTraceDestinationSelectedBlockPosition(byentityplayer, Range).ToVec3d();

                    // A random tint is drawn per step: red 20–144, blue 210–249, alpha 220–254.
                    int color_r = 20 + byentityplayer.World.Rand.Next(125);
                    int color_g = 180 + byentityplayer.World.Rand.Next(80);
                    int color_b = 210 + byentityplayer.World.Rand.Next(40);
                    int color_a = 220 + byentityplayer.World.Rand.Next(35);

                    TrySpawnParticlesBlockPosSelectionSphere(byentityplayer, 10, false, spawnposition.AsBlockPos, color_r, color_g, color_b, color_a, 1, 1, 1, 35, 0.75f);

                }
            }

            // Always returns false.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false) {

            if (byEntity is EntityPlayer) {

                EntityPlayer byentityplayer = (EntityPlayer)byEntity;
                // The block trace is taken even when an agent is hit; its result is used only on
                // the block branch.
                BlockPos hitposition = RayTraceDestinationSelectedBlockPosition(byentityplayer, Range);
                IPlayer byplayer = byentityplayer.World.PlayerByUid(byentityplayer.PlayerUID);

                byentityplayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byentityplayer, byplayer, false, 8, 1);

                Vec3i dim = new Vec3i(0,0,0);
                Vec3i dir = new Vec3i(0,0,0);

                Block block = byentityplayer.Api.World.BlockAccessor.GetBlock(hitposition);

                // Mana is charged before the target is examined, so it is spent on both branches.
                ConsumeManaForSpell(byentityplayer, Id, isspellscrollIn);
                
                Entity entity = RayTraceDestinationSelectedEntityAgent(byentityplayer, Range);

                if (entity != null) {

                    // Dead agents take no damage but still get the completion particles below.
                    if (entity.Alive) {

                        // Applied as Injury from an Unknown source, with the amount taken from
                        // TRANSMUTATION1_BASE_DAMAGE.
                        entity.ReceiveDamage(new DamageSource() {
                            Source = EnumDamageSource.Unknown, 
                            Type = EnumDamageType.Injury
                        }, Damage);

                    }

                    // The success sound plays only on the server and only on the agent branch; the
                    // block branch plays no success sound here.
                    if (byentityplayer.World.Side == EnumAppSide.Server) {

                        byentityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, 
                            byentityplayer.Pos.X, byentityplayer.Pos.Y, byentityplayer.Pos.Z, null, 1f, 16f, 1f);
                    }

                    // Re-traced instead of reusing entity, so the burst is placed wherever the ray
                    // finds an agent at this moment.
                    if ( RayTraceDestinationSelectedEntityAgent(byentityplayer, Range) != null ) {
                        
                        Vec3d spawnposition = RayTraceDestinationSelectedEntityAgent(byentityplayer, Range).Pos.XYZ;

                        int color_r = 20;
                        int color_g = 20;
                        int color_b = 20;
                        int color_a = 220;

                        // The completion burst is dark grey (20, 20, 20) at alpha 220, centred on
                        // the agent's position.
                        TrySpawnParticlesEntityCompletionSphere(byentityplayer, 50, true, spawnposition, color_r, color_g, color_b, color_a, 200, 5 , 5, 35, 0.3f);

                    }
                    
                } else {
                    // The pulse receives the hit block, the caster, the all-zero dim and dir
                    // vectors built above, the spell Id and 2.
                    TriggerTransmutationPulse(byentityplayer.World, hitposition, byentityplayer, dim, dir, Id, 2);
                }

            }
        }

        /// <summary>
        /// Cancelling is always allowed.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {
            return true;
        }
    }
}
