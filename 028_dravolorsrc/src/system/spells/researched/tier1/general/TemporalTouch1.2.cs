/*
 * Defines a tier-one rust-element touch attack that does all its work when the cast is released.
 * OnCastStop ray-traces from the casting player and stops with a failure message if nothing valid
 * is hit. Otherwise it plays sounds, damages an area at the hit point, draws timed particles at a
 * second, shorter ray-trace and finally consumes mana. The start and step hooks do nothing. A
 * client-side helper spawns a fan of quad particles around a block, spread about the player's
 * horizontal facing.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier1.general;

public class TemporalTouch1 : SpellBase
{
    /// <summary>
    /// Mana cost, cast time, damage and range are read from the spell config, so balancing is done
    /// there.
    /// </summary>
    public TemporalTouch1() : base(ESpellNames.temporaltouch1.ToString())
    {
        Tier = 1;
        EssenceType = ESpellEssenceType.neutral.ToString();
        School = ESpellSchool.general.ToString();
        Element = EnumMagicElement.rust.ToString();

        ManaCost = DravoLor.configSpell.TEMPORALTOUCH1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.TEMPORALTOUCH1_BASE_CASTTIME;
        Damage = DravoLor.configSpell.TEMPORALTOUCH1_BASE_DAMAGE;
        Range = DravoLor.configSpell.TEMPORALTOUCH1_BASE_RANGE;
        MoveWhileCasting = true;

        // Marks that element-specific versions of this touch spell exist.
        HasElementalVariants = true;

        RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();

        // The path uses the lowercased school name, so the general school resolves to
        // castcomplete-general.ogg, shared by every spell of that school.
        SoundAssetLocationSpellCastingSuccessful = new($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        //empty
    }

    /// <summary>
    /// No per-step work; returns false on every call.
    /// </summary>
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return false;
    }

    /// <summary>
    /// Only players can cast; any other entity gets no effect and spends no mana.
    /// </summary>
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
    {
        if (byEntity is EntityPlayer player)
        {
            Vec3d dest = RayTraceDestination(player, Range);

            // A null result means the ray found no valid target, and returning here skips sounds,
            // damage and the mana cost.
            if (dest == null)
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                return;
            }

            IPlayer currentPlayer = player.World.PlayerByUid(player.PlayerUID);

            //abipity used sound to player
            player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, currentPlayer, false, 8);

            // The completion sound plays only on the server, with range 16 and half volume; the
            // bounce sound above runs on both sides.
            if (player.World.Side.IsServer())
            {
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 0.5f);
            }

            //abipity attack-run
            float damage = GetModifiedDamage(player, Id);
            // Traced two shorter, so with a Range of 10 the particle point comes from a trace of 8
            // and lands short of the damage point.
            Vec3d destinatio2 = RayTraceDestination(player, Range - 2);

            // Damage uses the full-range hit point, 1.75 as the area size and the configured
            // target cap.
            DamageEntitiesWithArea(player, dest, 1.75f, DravoLor.configSpell.TEMPORALTOUCH1_BASE_MAXTARGETS, damage, Element);

            RunParticlesForSpellTypeGenericTimed(player, destinatio2.ToVec3f(), (float)player.LocalEyePos.Y, 1, Id, "");

            // Mana is charged last, so only a cast that found a target costs anything.
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }

    /// <summary>
    /// Returns true for every cancel reason.
    /// </summary>
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }

    //call this method once client-side
    protected void TrySpawnSphereSelectParticlesTemporalTouch(EntityPlayer player, int maxloopIn, bool finishedIn, BlockPos blockposIn, int rIn, int gIn, int bIn, int aIn)
    {
        // The particles are only visual, so the server returns at once.
        if (player.World.Side.IsServer())
        {
            return;
        }

        BlockPos blockpos = blockposIn;
        int red = rIn;
        int green = gIn;
        int blue = bIn;
        int opacity = aIn;

        // One property object is reused for every particle, and each pass of the loop overwrites
        // its position and velocity before spawning.
        AdvancedParticleProperties bps = new()
        {
            HsvaColor = new NatFloat[]
            {
                    NatFloat.createUniform(red, 0),
                    NatFloat.createUniform(green, 0),
                    NatFloat.createUniform(blue, 0),
                    NatFloat.createUniform(opacity, 0),
            },
            Quantity = NatFloat.createUniform(1.2f, 0.1f),
            Size = NatFloat.createUniform(0.14f, 0.12f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
            VertexFlags = 150,
            GravityEffect = NatFloat.createUniform(0, 0),
            LifeLength = NatFloat.createUniform(.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false,
            PosOffset = new NatFloat[] { NatFloat.createUniform(0, 0), NatFloat.createUniform(0, 0), NatFloat.createUniform(0, 0) }
        };

        // Yaw is already in radians; the forward vector uses negated sine
        // and cosine, the engine's facing convention.
        float playerYaw = (float)player.Pos.Yaw;
        Vec3f playerForwardHorizontal = new(-GameMath.Sin(playerYaw), 0, -GameMath.Cos(playerYaw));

        // Particles centre on the middle of the block, 0.5 in on each axis.
        Vec3d spawnpos = blockpos.ToVec3d().Add(0.5, 0.5, 0.5);

        // Half-width of the fan in degrees: each heading is picked between -20 and +20 around the
        // facing.
        float spreadHalf = 20; //Maxx 360

        for (int i = 0; i < maxloopIn; i++)
        {
            // NextDouble gives 0 to 1, which maps to -1 to 1 and then to -20 to +20 degrees.
            float deg = (float)((player.World.Rand.NextDouble() * 2 - 1) * spreadHalf);
            float rad = GameMath.DEG2RAD * deg;
            float cos = GameMath.Cos(rad);
            float sin = GameMath.Sin(rad);

            // Rotates the horizontal facing about the vertical axis by the random angle, adds a
            // vertical tilt of -0.1 to 0.1 and normalises. At yaw 0 the facing is (0, 0, -1), so a
            // 0-degree pick stays close to (0, 0, -1).
            Vec3f dirToTarget = new Vec3f(
                (playerForwardHorizontal.X * cos) - (playerForwardHorizontal.Z * sin),
                (float)(player.World.Rand.NextDouble() * 0.2 - 0.1),
                (playerForwardHorizontal.X * sin) + (playerForwardHorizontal.Z * cos)
            ).Normalize();

            // The direction has unit length, so each particle starts one block from the block
            // centre along its heading.
            Vec3d spawnOffsetPos = spawnpos.AddCopy(dirToTarget.X, dirToTarget.Y, dirToTarget.Z);

            bps.basePos.Set(spawnOffsetPos.X, spawnOffsetPos.Y, spawnOffsetPos.Z);

            // Speed falls between 1 and 2.
            float speed = 1f + (float)player.World.Rand.NextDouble();
            Vec3f actualDir = dirToTarget * speed;

            bps.Velocity = new NatFloat[]
            {
                NatFloat.createUniform(actualDir.X, 0),
                NatFloat.createUniform(actualDir.Y, 0),
                NatFloat.createUniform(actualDir.Z, 0)
            };

            if (finishedIn)
            {
                // A multiplier of 0 to 250 combined with the 0.01 scale below gives 0 to 2.5 times
                // the normal velocity. For example, speed 1.5 and a random 0.4 give a multiplier
                // of 100, so the final velocity is 1.5 times the heading.
                float finisedMultiplier = 250f * (float)player.World.Rand.NextDouble();
                actualDir *= finisedMultiplier;

                bps.Velocity[0].avg = actualDir.X * 0.01f;
                bps.Velocity[1].avg = actualDir.Y * 0.01f;
                bps.Velocity[2].avg = actualDir.Z * 0.01f;

                // The finishing burst lives longer, and it skips terrain collision.
                bps.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                bps.TerrainCollision = false;
            }

            player.World.SpawnParticles(bps);
        }
    }
}
