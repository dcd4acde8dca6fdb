/*
 * Casts the larger transmutation spell: a finished cast either injures the living creature the
 * caster aims at or sends a transmutation pulse through a wider box of blocks around the aimed
 * block. The step handler traces from the player on every held tick and draws particles on the
 * entity or block it finds, checking entities first. The stop handler plays a bounce sound, spends
 * mana and traces again before choosing one of the two effects. Its numbers come from the
 * TRANSMUTATION3 entries of the spell config.
 */
using System;
using System.Formats.Tar;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using System.Reflection.Emit;
using dravolor.src.system.spells;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using dravolor.src.common.entity;
using dravolor.src.system.enums;
using dravolor.src.system.enums;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using dravolor.src.system.effects;

namespace dravolor.src.system.spells
{
    public class Transmutation3: SpellBase
    {
        /// <summary>
        /// The id comes from ESpellNames.transmutation3; the success sound path below appends Id in
        /// lowercase after "castcomplete-".
        /// </summary>
        public Transmutation3() : base(ESpellNames.transmutation3.ToString())
        {
            Tier = 0;
            EssenceType = ESpellEssenceType.world.ToString();
            Acquired = ESpellAcquired.innate.ToString();
            School = ESpellSchool.transmutation.ToString();
            // All four values are read from DravoLor.configSpell once, when this object is
            // constructed.
            ManaCost = DravoLor.configSpell.TRANSMUTATION3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TRANSMUTATION3_BASE_CASTTIME;
            Range = DravoLor.configSpell.TRANSMUTATION3_BASE_RANGE;
            Damage = DravoLor.configSpell.TRANSMUTATION3_BASE_DAMAGE;
            MoveWhileCasting = true;
            CanUseAttributeModifiers = false;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingtransmutation3.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":" + "sounds/effects/castcomplete-" + Id.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                // An entity agent within Range wins over a block; each branch calls its trace
                // twice, once to test and once to read the position.
                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    Vec3d position = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    int randomColorP1 = 80;
                    int randomColorP2 = 0;
                    int randomColorP3 = 0;
                    int randomColorP4 = 220;
                    // Fixed values 80, 0, 0 and 220 are passed, so only the block branch varies
                    // from tick to tick.
                    TrySpawnParticlesEntitySelectionSphere(player, 10, false, 250, position, randomColorP1, randomColorP2, randomColorP3, randomColorP4, 120, 1, 20, 35, 0.75f);
                }
                else if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d position = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    // The four values are rerolled on every tick; for example, Rand.Next(125)
                    // gives 0 to 124, so randomColorP1 lies between 20 and 144.
                    int randomColorP1 = 20 + player.World.Rand.Next(125);
                    int randomColorP2 = 180 + player.World.Rand.Next(80);
                    int randomColorP3 = 210 + player.World.Rand.Next(40);
                    int randomColorP4 = 220 + player.World.Rand.Next(35);
                    // Passes 125 and 2.75f, where Transmutation2 passes 50 and 1.75f.
                    TrySpawnParticlesBlockPosSelectionSphere(player, 125, false, position.AsBlockPos, randomColorP1, randomColorP2, randomColorP3, randomColorP4, 1, 1, 1, 35, 2.75f);
                }
            }
            // Returns false on every tick, whatever was found.
            return false;

        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                IPlayer? target = player.World.PlayerByUid(player.PlayerUID);
                player.World.PlaySoundAt(new AssetLocation(DravoLor.MODID + ":" + "sounds/energyball-bounce"), player, target, randomizePitch: false, range: 8, volume: 1);
                // The pulse box reaches from -2 to +2 on each axis around the target block, twice
                // the reach of Transmutation2's ±1 box.
                Vec3i ramin = new Vec3i(-2, -2, -2);
                Vec3i ramax = new Vec3i(2, 2, 2);
                // Traced before mana is spent and null when no block lies within Range; only the
                // pulse branch reads it.
                BlockPos targetPosition = RayTraceDestinationSelectedBlockPosition(player, Range);
                // Mana is spent before either branch is chosen, even when nothing is hit.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
                Entity? foundEntity = RayTraceDestinationSelectedEntityAgent(player, Range);
                // A dead entity fails this test, so the cast goes to the block pulse instead of
                // the creature.
                if (foundEntity != null && foundEntity.Alive)
                {
                    // If CanDamageTarget refuses, no damage is dealt, but the sound and particles
                    // below still run.
                    if (CanDamageTarget(player, foundEntity))
                    {
                        // Applies the configured Damage as rust-element injury, with the player as
                        // the source entity.
                        foundEntity.ReceiveDamage(new ElementalDamageSource()
                        {
                            Source = EnumDamageSource.Entity,
                            SourceEntity = player,
                            Type = EnumDamageType.Injury,
                            ElementalType = EnumMagicElement.rust,
                        }, Damage);
                    }

                    // The success sound plays only on the server, at the caster, with a range of
                    // 16.
                    if (player.World.Side == EnumAppSide.Server)
                    {
                        byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1f, 16);
                    }
                    // Traces the entity again instead of using foundEntity, so completion
                    // particles need an entity still under the aim.
                    if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                    {
                        Vec3d position = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                        int randomColorP1 = 20;
                        int randomColorP2 = 20;
                        int randomColorP3 = 20;
                        int randomColorP4 = 220;
                        TrySpawnParticlesEntityCompletionSphere(player, 50, true, position, randomColorP1, randomColorP2, randomColorP3, randomColorP4,
                            200, 5, 5, 35, 0.3f);
                    }
                }
                else
                {
                    // Passes the ±2 box, the spell id and 32, where Transmutation2 passes its ±1
                    // box and 8.
                    TriggerTransmutationPulse(player.World, targetPosition, player, ramin, ramax, Id, 32);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for every cancel reason.
            return true;
        }
    }
}
