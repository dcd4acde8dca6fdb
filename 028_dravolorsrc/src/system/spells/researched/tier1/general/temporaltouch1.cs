/*
 * Defines the rust-element touch spell. During casting, each step traces the caster's aim up to
 * Range and, when the trace returns a point, spawns a small particle sphere there. On release it
 * plays a launch sound and traces again. It then damages entities within 2.5 blocks of that point,
 * up to a configured target cap, plays one completion sound from the server, bursts particles at
 * the hit and charges mana last. A client-only helper can also spray a cone of quads outward from
 * a block centre toward the player's facing.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;




namespace dravolor.src.system.spells.researched.tier1.general;

public class TemporalTouch1 : SpellBase
{
    /// <summary>
    /// The string form of the enum name is what SpellBase receives as this spell's name.
    /// </summary>
    public TemporalTouch1() : base(ESpellNames.temporaltouch1.ToString())
    {
        //meta datas
        Tier = 1;
        EssenceType = ESpellEssenceType.neutral.ToString();
        School = ESpellSchool.general.ToString();
        // Element is passed as the last argument to DamageEntitiesWithArea in OnCastStop, so
        // changing it changes what the area damage receives.
        Element = EnumMagicElement.rust.ToString();

        //costs
        ManaCost = DravoLor.configSpell.TEMPORALTOUCH1_BASE_MANACOST;
        // Cost, cast time, damage and range are read from the config once, here. The target cap is
        // read again from the config on every release in OnCastStop.
        CastTime = DravoLor.configSpell.TEMPORALTOUCH1_BASE_CASTTIME;

        //damage
        Damage = DravoLor.configSpell.TEMPORALTOUCH1_BASE_DAMAGE;

        //range
        Range = DravoLor.configSpell.TEMPORALTOUCH1_BASE_RANGE;

        //can move while casting
        MoveWhileCasting = true;

        //special flags
        HasElementalVariants = true;

        //particles
        RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();

        //sounds
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        //run server and client code
    }

    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        //do client stuff, start with particles
        if (byEntity is EntityPlayer player)
        {
            //trace the player
            if (RayTraceDestination(player, Range) != null)
            {
                // destination is the non-null point found by the trace, and both particle calls
                // below are centred on it.
                Vec3d destination = RayTraceDestination(player, Range);

                //set color for particles - NEW COLOR PALETTE
                int r = 85;   //dark muted green (darkish)
                int g = 50;  //medium green (lightish)
                int b = 22;   //dark green (darker)
                int a = 220;  //255 is normal
                // Each step makes two spawns: the first with 1 and true, the second with 3 and
                // false. The remaining arguments are shared, so changing the look means editing
                // both calls and the matching calls in OnCastStop.
                TrySpawnParticlesEntitySelectionSphere(player, 1, true, 25, destination, r, g, b, a,
                    20, 20, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                TrySpawnParticlesEntitySelectionSphere(player, 3, false, 0, destination, r, g, b, a,
                    20, 20, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
            }
        }

        // Always returns false, whether or not the trace hit anything.
        return false;
    }

    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        //run server and client code
        if (byEntity is EntityPlayer player)
        {
            IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
            // The caster is passed as the dual-call player. When both client and server run this
            // line, the caster hears the bounce once instead of twice.
            _ = player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8);

            // Damage comes from GetModifiedDamage for this spell's Id. It is computed before the
            // target is traced.
            float damageTransform = GetModifiedDamage(player, Id);

            //do spell effect
            //sphere effect upon target hit
            Vec3d target = RayTraceDestination(player, Range);
            // The area uses a radius of 2.5 and the configured cap. target is null when the trace
            // found nothing, but the call is still made; only the visuals below check for null.
            DamageEntitiesWithArea(player, target, 2.5f, DravoLor.configSpell.TEMPORALTOUCH1_BASE_MAXTARGETS, damageTransform, Element, 0);

            //boom sound
            if (player.World.Side == EnumAppSide.Server)
            {
                // The null player together with the server-only gate sends the completion sound
                // once to everyone within 16 blocks, including the caster.
                _ = player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 1);
            }

            //boom visual
            if (target != null)
            {
                // This is the same colour set as the casting particles in OnCastStep. Keep both
                // sets matched so the cast and impact colours agree.
                int r = 85;   //dark muted green (darkish)
                int g = 50;  //medium green (lightish)
                int b = 22;   //dark green (darker)
                int a = 220;  //255 is normal
                // The impact uses 100 as the second argument in both calls, compared with 1 and 3
                // while casting. The second call uses 1.5 where the first uses 0.15.
                TrySpawnParticlesEntitySelectionSphere(player, 100, true, 10, target, r, g, b, a,
                    20, 20, 10, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0, -1);
                TrySpawnParticlesEntitySelectionSphere(player, 100, true, -1, target, r, g, b, a,
                    20, 20, 10, 35, 1.5f, 0.35f, 0.05f, 0.15f, 0.05f, -1);
            }

            // Mana is charged last, even when target was null. isspellscrollIn is passed through
            // unchanged.
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }

    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Returns true for every cancel reason. Nothing needs undoing, because steps only spawn
        // particles and mana is charged only in OnCastStop.
        return true;
    }

    //utilitys
    protected void TrySpawnSphereSelectParticlesTemporalTouch(EntityPlayer player, int maxloopIn, bool finishedIn, BlockPos blockposIn, int rIn, int gIn, int bIn, int aIn)
    {
        //exit if running on server
        if (player.World.Side.IsServer()) return;

        //get block position
        BlockPos Position = blockposIn;

        //setup color variables
        int r = rIn;
        // r, g and b fill the HsvaColor slots below, so here they act as hue, saturation and
        // value, each with zero spread.
        int g = gIn;
        int b = bIn;
        int a = aIn;

        //setup particle
        AdvancedParticleProperties particles = new()
        {
            HsvaColor = new[]
            {
                NatFloat.createUniform(r, 0),
                NatFloat.createUniform(g, 0),
                NatFloat.createUniform(b, 0),
                NatFloat.createUniform(a, 0)
            },
            Quantity = NatFloat.createUniform(1.2f, 0.1f),
            Size = NatFloat.createUniform(0.14f, 0.12f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
            VertexFlags = 150,
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false,
            PosOffset = new NatFloat[]
            {
                NatFloat.createUniform(0,0),
                NatFloat.createUniform(0, 0),
                NatFloat.createUniform(0, 0)
            }
        };

        //compute player look direction - from client view
        float yawRad = (float)player.Pos.Yaw;
        // This is the horizontal unit vector the player faces; yaw is already in radians. A yaw
        // of 0 gives (0, 0, -1), and a yaw of 90 degrees gives (-1, 0, 0).
        Vec3f dirHorizontal = new(
            -GameMath.Sin(yawRad),
            0f,
            -GameMath.Cos(yawRad)
        );

        //starting position in the middle of airblock
        Vec3d baseBlockPos = Position.ToVec3d().Add(0.5, 0.5, 0.5);

        double angleDeg = 20;  //for 40deg total

        // One particles object is reused on every pass. basePos and Velocity are rewritten before
        // each SpawnParticles call, so each spawn takes this pass's values. A maxloopIn of zero or
        // less spawns nothing.
        for (int i = 0; i < maxloopIn; i++)
        {
            //pick a random deviation within +-angleDeg (for 40deg cone in front of player)
            double deg = player.World.Rand.NextDouble() * 2 * angleDeg - angleDeg;
            // deg falls in [-20, 20). For example, NextDouble 0.75 gives 0.75 * 40 - 20 = 10
            // degrees.
            double rad = deg * GameMath.DEG2RAD;

            //rotate the dirHorizontal vector around Y by that angle
            float cosD = GameMath.Cos((float)rad);
            float sinD = GameMath.Sin((float)rad);

            // This rotates the facing vector about Y by deg. For example, (0, 0, -1) at 20
            // degrees, with cos 0.94 and sin 0.34, gives x = 0.34 and z = -0.94. y gets a random
            // tilt in [-0.1, 0.1).
            Vec3f randomizedDirection = new(
                dirHorizontal.X * cosD - dirHorizontal.Z * sinD,
                (float)(player.World.Rand.NextDouble() * 0.2 - 0.1),  //small vertical spread
                dirHorizontal.X * sinD + dirHorizontal.Z * cosD
            );

            // Normalising removes the extra length that the vertical tilt added. The start offset
            // is then exactly one block, and speed alone sets the velocity magnitude.
            randomizedDirection.Normalize();

            //start just slightly away from the block center in that direction so they don't pop out weirdly
            Vec3d particlePosition = baseBlockPos.AddCopy(randomizedDirection.X, randomizedDirection.Y, randomizedDirection.Z);

            // The spawn point is one block out from the block centre, along the chosen direction.
            particles.basePos.Set(particlePosition.X, particlePosition.Y, particlePosition.Z);

            //give them a forward velocity
            float speed = 1 + (float)player.World.Rand.NextDouble();

            // speed is in [1, 2), so each particle moves 1 to 2 blocks per second along its
            // direction.
            Vec3f velocity = randomizedDirection * speed;

            particles.Velocity = new NatFloat[]
            {
                NatFloat.createUniform(velocity.X, 0),
                NatFloat.createUniform(velocity.Y, 0),
                NatFloat.createUniform(velocity.Z, 0)
            };

            //lets make the particles on the last run fly further!
            if (finishedIn)
            {
                // On the finishing pass, speed is scaled by a random factor in [0, 250) and then
                // by 0.01, for a net multiplier of 0 to 2.5. For example, speed 1.5 with accel 200
                // gives 1.5 * 200 * 0.01 = 3.
                float accel = 250 * (float)player.World.Rand.NextDouble();
                velocity *= accel;

                // Only avg is overwritten on the NatFloats just created for this pass, so their
                // spread stays at zero.
                particles.Velocity[0].avg = velocity.X * 0.01f;
                particles.Velocity[1].avg = velocity.Y * 0.01f;
                particles.Velocity[2].avg = velocity.Z * 0.01f;

                //finalizer particle needing longer life
                particles.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                // LifeLength and TerrainCollision stay changed on the shared object. finishedIn is
                // fixed for the whole loop, so either every pass takes this branch or none does.
                particles.TerrainCollision = false;
            }

            //now lets spawn some particles
            player.World.SpawnParticles(particles);
        }
    }
}
