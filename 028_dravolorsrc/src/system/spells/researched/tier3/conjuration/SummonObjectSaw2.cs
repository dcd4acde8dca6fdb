/*
 * Summons a light-essence saw entity at the point the casting player aims at. The constructor
 * takes its stats from the spell config. Cast steps preview the target with a particle sphere
 * whenever a destination is found. Releasing the cast makes the server spawn fire burst particles
 * there, plays impact sounds, spawns the entity facing the caster's yaw, starts the throw
 * animation, and finally charges mana.
 */
using System;
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.conjuration
{
    public class SummonObjectSaw2 : SpellBase
    {
        /// <summary>
        /// The stats depend on the spell config being loaded before the spell is constructed.
        /// </summary>
        public SummonObjectSaw2() : base(ESpellNames.summonobjectsaw2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTSAW2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTSAW2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.SUMMONOBJECTSAW2_BASE_DAMAGE;
		    Range = DravoLor.configSpell.SUMMONOBJECTSAW2_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // This relies on School being set above. For "conjuration" the asset is
            // "<modid>:sounds/effects/castcomplete-conjuration.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"{DravoLor.modid}:sounds/effects/castcomplete-{School.ToLower()}.ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer plr)
            {
                // The particle sphere is only attempted when the trace returns a destination,
                // which is fetched again on the next line.
                if (RayTraceDestination(plr, Range) != null)
                {
                    var ray_destination = RayTraceDestination(plr, Range);

                    int minalpha = 150, maxalpha = 150, minred = 150, maxred = 120;
                    TrySpawnParticlesEntitySelectionSphere(plr, 2, true, 50f, ray_destination, minalpha, maxalpha, minred, maxred, 0, 0, 0, 135, 0.25f);
                }
            }
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer plr)
            {
                // This one destination is reused for the burst origin and the entity's spawn
                // position.
                var ray_destination = RayTraceDestination(plr, Range);

                if (plr.World.Side.IsServer())
                {
                    WeatherSystemServer weatherSys = plr.Api as ICoreServerAPI != null ? (plr.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true) : null;

                    SimpleParticleProperties props = ExplosionParticles.ExplosionFireParticles;

                    // size 15 gives numMul 5: a floor of 500 burst particles plus up to (int)(20 *
                    // 15^0.75) = 152 extra.
                    int size = 15;
                    float numMul = size / 3f;
                    props.MinPos.Set(ray_destination.X, ray_destination.Y, ray_destination.Z);
                    props.MinQuantity = 100f * numMul;
                    props.AddQuantity = (int)(20 * Math.Pow(size, 0.75));
                    plr.World.SpawnParticles(props);

                    AdvancedParticleProperties fireTrail = ExplosionParticles.ExplosionFireTrailCubicles;
                    // Upward speed is 5.02 plus or minus 0.45, so it never turns downward. X and Z
                    // speeds average 0 with a spread of 1.25.
                    fireTrail.Velocity = new NatFloat[]
                    {
                    NatFloat.createUniform(0f, 1 + numMul * 0.05f),
                    NatFloat.createUniform(0.02f + numMul, 0.2f + numMul * 0.05f),
                    NatFloat.createUniform(0f, 1 + numMul * 0.05f)
                    };
                    fireTrail.basePos.Set(ray_destination.X, ray_destination.Y, ray_destination.Z);
                    fireTrail.GravityEffect = NatFloat.createUniform(0.5f, 0);
                    fireTrail.LifeLength = NatFloat.createUniform(1.5f * numMul, 0.5f);
                    fireTrail.Quantity = NatFloat.createUniform(5f * numMul, 10);
                    // posMul = 5^0.75, roughly 3.34, giving a trail size near 1.17 plus or minus
                    // 0.40. Life is 7.5 plus or minus 0.5 and quantity is 25 plus or minus 10.
                    float posMul = (float)Math.Pow(numMul, 0.75f);
                    fireTrail.Size = NatFloat.createUniform(0.35f * posMul, 0.12f * posMul);
                    // This requires at least one entry in the preset's secondary particles.
                    fireTrail.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(numMul, 0.15), 0.015f * posMul);
                    plr.World.SpawnParticles(fireTrail);
                }

                // Passing the caster as the dual-call player keeps the two impact sounds from
                // playing twice for them. Both sounds use range 16 and no pitch randomization,
                // with the explosion at volume 0.1 and the metal hit at 1.
                var plrdialog = plr.World.PlayerByUid(plr.PlayerUID);

                plr.World.PlaySoundAt(new AssetLocation($"game:sounds/effect/smallexplosion"), plr, plrdialog, false, 16, 0.1f);
                plr.World.PlaySoundAt(new AssetLocation($"game:sounds/block/heavymetal-hit"), plr, plrdialog, false, 16, 1f);

                if (plr.World.Side.IsServer())
                {
                    // Only the server plays the cast-complete sound, centered on the caster at
                    // volume 0.5.
                    plr.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, plr.Pos.X, plr.Pos.Y, plr.Pos.Z, null, 1f, 16, 0.5f);
                }

                var projectileProperties = plr.World.GetEntityType(new AssetLocation($"{DravoLor.modid}:summonedobject-saw2-unstable"));
                var projectileInstance = plr.World.ClassRegistry.CreateEntity(projectileProperties) as EntitySpellSummonedObjectRM;

                projectileInstance.Pos.SetPos(ray_destination);
                // After the entity is placed at the aimed point, ServerPos is copied from Pos so
                // that the two agree when it spawns.
                projectileInstance.ServerPos.SetFrom(projectileInstance.Pos);
                projectileInstance.World = plr.World;
                projectileInstance.Pos.Yaw = plr.Pos.Yaw;
                plr.World.SpawnEntity(projectileInstance);

                plr.StartAnimation("throw");

                // Mana is taken last, after the spawn and animation, with the scroll flag
                // forwarded.
                ConsumeManaForSpell(plr, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling returns true, and no mana or entity is involved.
            return true;
        }
    }
}
