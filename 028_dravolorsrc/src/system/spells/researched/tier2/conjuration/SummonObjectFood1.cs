/*
 * Tier-2 conjuration spell of light essence that, at the end of a cast, creates an entity of type
 * summonedobject-food1-unstable where the caster's view ray meets something within Range. The
 * constructor pulls cost, cast time, damage and range from the spell config and selects the light
 * casting particles. OnCastStep only previews the spot with gray particles. OnCastStop re-traces
 * and sets and emits both explosion particle sets on the server. It then plays sounds, spawns the
 * entity turned to the caster's yaw, starts the throw animation and charges mana.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;


namespace dravolor.src.system.spells.researched.tier2.conjuration
{
    /// <summary>
    /// Spell that summons food at the targeted position.
    /// </summary>
    public class SummonObjectFood1 : SpellBase
    {

        /// <summary>
        /// Create the Spell
        /// Basically sets the Attributes for the Spell.
        /// </summary>
        public SummonObjectFood1() : base(ESpellNames.summonobjectfood1.ToString())
        {
            this.Tier = 2;
            // Essence is light, and the casting particles below use the matching light buff
            // effect.
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.conjuration.ToString();
            // Config values are copied into the spell when it is constructed.
            this.ManaCost = DravoLor.configSpell.SUMMONOBJECTFOOD1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SUMMONOBJECTFOOD1_BASE_CASTTIME;
            this.Damage = DravoLor.configSpell.SUMMONOBJECTFOOD1_BASE_DAMAGE;
            this.Range = DravoLor.configSpell.SUMMONOBJECTFOOD1_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // For the conjuration school the path resolves to
            // sounds/effects/castcomplete-conjuration.ogg in the mod's domain.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.ModId + ":" + "sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");

        }



        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }


        /// <summary>
        /// Called while the cast is held; draws the preview only and returns false on every path.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer pla = byEntity as EntityPlayer;

                // No hit within Range means no preview; the ray is traced again for the point
                // itself.
                if (RayTraceDestination(pla, this.Range) != null)
                {

                    Vec3d rtd = RayTraceDestination(pla, this.Range);

                    // A translucent gray: RGB 150 each, alpha 120.
                    int particleColorR = 150;
                    int particleColorG = 150;
                    int particleColorB = 150;
                    int particleColorAlpha = 120;

                    TrySpawnParticlesEntitySelectionSphere(pla, 2, true, 50f, rtd, particleColorR, particleColorG, particleColorB, particleColorAlpha, 0, 0, 0, 135, 0.25f);

                }

            }


            return false;
        }


        /// <summary>
        /// Uses a fresh trace, so placement follows the view at release rather than the last
        /// preview.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer pla = byEntity as EntityPlayer;

                Vec3d rtd = RayTraceDestination(pla, this.Range);

                //only runs on the server!
                if (pla.World.Side.IsServer())
                {
                    WeatherSystemServer mod = (pla.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true);
                    // Shared static presets from the game library; this cast rewrites their
                    // position and scale fields before spawning.
                    SimpleParticleProperties particle = ExplosionParticles.ExplosionFireParticles;
                    int size = 15;
                    // Size 15 gives radiusScale = 5.
                    float radiusScale = (float)size / 3f;
                    particle.MinPos.Set(rtd.X, rtd.Y, rtd.Z);
                    // 500 base fire particles (100 × 5), plus AddQuantity (int)(20 × 15^0.75) =
                    // 152.
                    particle.MinQuantity = 100f * radiusScale;
                    particle.AddQuantity = (int)(20.0 * System.Math.Pow(size, 0.75));
                    AdvancedParticleProperties particle2 = ExplosionParticles.ExplosionFireTrailCubicles;
                    // createUniform(average, variance): sideways 0 ± 1.25 and upward 5.02 ± 0.45
                    // with radiusScale 5.
                    particle2.Velocity = new NatFloat[]
                    {
            NatFloat.createUniform(0f, 1f + radiusScale * 0.05f),
            NatFloat.createUniform(0.02f + radiusScale, 0.2f + radiusScale * 0.05f),
            NatFloat.createUniform(0f, 1f + radiusScale * 0.05f)
                    };
                    particle2.basePos.Set(rtd.X, rtd.Y, rtd.Z);
                    particle2.GravityEffect = NatFloat.createUniform(0.5f, 0f);
                    // Lifetime 7.5 ± 0.5 and count 25 ± 10.
                    particle2.LifeLength = NatFloat.createUniform(1.5f * radiusScale, 0.5f);
                    particle2.Quantity = NatFloat.createUniform(5f * radiusScale, 10f);
                    float sizeScale = (float)System.Math.Pow(radiusScale, 0.75);
                    // sizeScale ≈ 3.34, so size averages about 1.17 with variance about 0.40.
                    particle2.Size = NatFloat.createUniform(0.35f * sizeScale, 0.12f * sizeScale);
                    // Needs at least one secondary entry; its size is about 0.19 ± 0.05.
                    particle2.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)System.Math.Pow(radiusScale, 0.15), 0.015f * sizeScale);
                    // No player is excluded, so both bursts go to everyone in range.
                    pla.World.SpawnParticles(particle, null);
                    pla.World.SpawnParticles(particle2, null);
                }

                // Resolved so the caster can be named as dual-call player for the next two sounds.
                IPlayer player = pla.World.PlayerByUid(pla.PlayerUID);

                //SMALL LITTLE SOUND FOR THE CASTER, SOMETIMES STACKS ON TOP OF THE ORIGINAL CASTING SOUND.
                pla.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), pla, player, false, 16f, 0.1f);
                // Both play at range 16 without pitch randomization. The dual-call player keeps
                // the caster from hearing each sound twice if both sides run this.
                pla.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), pla, player, false, 16f, 1f);

                if (pla.World.Side.IsServer())
                {
                    // Only the server sends this one, to all nearby players, at pitch 1 and volume
                    // 0.5.
                    pla.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, pla.Pos.X, pla.Pos.Y, pla.Pos.Z, null, 1.0f, 16f, 0.5f);
                }

                #region cast preparations  
                //Create an Summoned Object entity with the entityType:summonedobject
                EntityProperties entityType = pla.World.GetEntityType(new AssetLocation(DravoLor.ModId + ":" + "summonedobject-food1-unstable"));
                //Summoned Object
                EntitySpellSummonedObjectRM entitySpellSummonedObjectRM = pla.World.ClassRegistry.CreateEntity(entityType) as EntitySpellSummonedObjectRM;
                //Set the spawn position to the targeted position
                entitySpellSummonedObjectRM.Pos.SetPos(rtd);
                // Copies the target into ServerPos so both positions agree at spawn.
                entitySpellSummonedObjectRM.ServerPos.SetFrom(entitySpellSummonedObjectRM.Pos);
                //Set the appropriate variable values for the Summoned Object:
                //   - The world
                entitySpellSummonedObjectRM.World = pla.World;
                //Match the Summoned Object's rotation to the player's view
                entitySpellSummonedObjectRM.Pos.Yaw = pla.Pos.Yaw;
                #endregion
                // Spawned after placement, world and yaw are set.
                pla.World.SpawnEntity(entitySpellSummonedObjectRM);

                pla.StartAnimation("throw");

                // Charged last, passing the scroll flag to the base helper.
                ConsumeManaForSpell(pla, this.Id, isspellscrollIn);
            }
        }



        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancels are always accepted; nothing has been spawned or charged before OnCastStop.
            return true;
        }
    }
}
