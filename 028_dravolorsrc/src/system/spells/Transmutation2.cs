/*
 * Casts a transmutation spell that either hurts a living creature under the caster's aim or sends
 * a transmutation pulse through the blocks around the aimed block. While the cast is held, the
 * step handler ray traces from the player each tick and draws particles on whatever it finds, with
 * entities taking priority over blocks. On completion, the stop handler plays a sound, spends
 * mana, traces again and picks one of the two effects. Cost, cast time, range and damage all come
 * from the mod's spell config.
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
    public class Transmutation2: SpellBase
    {
        /// <summary>
        /// The id comes from ESpellNames.transmutation2. The success sound path below is built from
        /// Id in lowercase, with a hyphen between "castcomplete" and the id.
        /// </summary>
        public Transmutation2() : base(ESpellNames.transmutation2.ToString())
        {
            Tier = 0;
            EssenceType = ESpellEssenceType.world.ToString();
            Acquired = ESpellAcquired.innate.ToString();
            School = ESpellSchool.transmutation.ToString();
            // Mana cost, cast time, range and damage are read from DravoLor.configSpell
            // here, once, when the spell object is constructed.
            ManaCost = DravoLor.configSpell.TRANSMUTATION2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TRANSMUTATION2_BASE_CASTTIME;
            Range = DravoLor.configSpell.TRANSMUTATION2_BASE_RANGE;
            Damage = DravoLor.configSpell.TRANSMUTATION2_BASE_DAMAGE;
            MoveWhileCasting = true;
            CanUseAttributeModifiers = false;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingtransmutation2.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":" + "sounds/effects/castcomplete-" + Id.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                // An entity target takes priority; the block branch runs only when no entity agent
                // lies within Range on the trace. The trace is run again on the next line to get
                // the position.
                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    Vec3d position = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    int randomColorP1 = 80;
                    int randomColorP2 = 0;
                    int randomColorP3 = 0;
                    int randomColorP4 = 220;
                    // Passes the fixed values 80, 0, 0 and 220, unlike the block branch, which
                    // rolls new ones on every tick.
                    TrySpawnParticlesEntitySelectionSphere(player, 10, false, 250, position, randomColorP1, randomColorP2, randomColorP3, randomColorP4, 120, 1, 20, 35, 0.75f);
                }
                else if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d position = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    // Rand.Next(125) yields 0 to 124, so randomColorP1 falls between 20 and 144
                    // and changes from tick to tick.
                    int randomColorP1 = 20 + player.World.Rand.Next(125);
                    int randomColorP2 = 180 + player.World.Rand.Next(80);
                    int randomColorP3 = 210 + player.World.Rand.Next(40);
                    int randomColorP4 = 220 + player.World.Rand.Next(35);
                    // The 50 and 1.75f are the values that differ from Transmutation3, which
                    // passes 125 and 2.75f.
                    TrySpawnParticlesBlockPosSelectionSphere(player, 50, false, position.AsBlockPos, randomColorP1, randomColorP2, randomColorP3, randomColorP4, 1, 1, 1, 35, 1.75f);
                }
            }
            // Returns false on every tick, whether or not a target was found.
            return false;

        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                IPlayer? target = player.World.PlayerByUid(player.PlayerUID);
                player.World.PlaySoundAt(new AssetLocation(DravoLor.MODID + ":" + "sounds/energyball-bounce"), player, target, randomizePitch: false, range: 8, volume: 1);
                // The pulse box spans -1 to +1 on each axis around the target block.
                Vec3i ramin = new Vec3i(-1, -1, -1);
                Vec3i ramax = new Vec3i(1, 1, 1);
                // Traced before mana is spent; the result is null when no block lies within Range,
                // and only the pulse branch uses it.
                BlockPos targetPosition = RayTraceDestinationSelectedBlockPosition(player, Range);
                // Mana is taken before either branch runs, so it is spent whether the cast lands
                // on a creature, on a block or on nothing.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
                Entity? foundEntity = RayTraceDestinationSelectedEntityAgent(player, Range);
                // A dead entity under the aim fails this test, so the cast falls through to the
                // block pulse instead.
                if (foundEntity != null && foundEntity.Alive)
                {
                    // When CanDamageTarget refuses, only the damage is skipped; the success sound
                    // and completion particles below still run for any living target.
                    if (CanDamageTarget(player, foundEntity))
                    {
                        // Deals the configured Damage as injury with the rust element, recording
                        // the player as the source entity.
                        foundEntity.ReceiveDamage(new ElementalDamageSource()
                        {
                            Source = EnumDamageSource.Entity,
                            SourceEntity = player,
                            Type = EnumDamageType.Injury,
                            ElementalType = EnumMagicElement.rust,
                        }, Damage);
                    }

                    // The success sound plays only on the server, at the caster's position with a
                    // range of 16; the pulse branch plays none here.
                    if (player.World.Side == EnumAppSide.Server)
                    {
                        byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1f, 16);
                    }
                    // The entity is traced again instead of reusing foundEntity, so the particles
                    // appear only if an entity is still under the aim.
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
                    // Passes the traced block, the caster, the -1..+1 box, the spell id and 8;
                    // targetPosition may be null if no block was hit.
                    TriggerTransmutationPulse(player.World, targetPosition, player, ramin, ramax, Id, 8);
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
