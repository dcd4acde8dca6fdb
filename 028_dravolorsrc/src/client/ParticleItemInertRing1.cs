/*
 * Supplies particles for a flat, motionless layer. Spawn points vary in X and Z inside BasePos +
 * AddPos but all share BasePos.Y, velocity is zero and gravity is off, so each particle stays put
 * for its 0.5 lifetime while it shrinks and fades. The colour defaults to a random pale shade, and
 * whichever aura flag is set replaces it with that flag's palette.
 */
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;
using Vintagestory.API.Server;


namespace dravolor.src.client;

public class ParticleItemInertRing1 : ParticlesProviderBase
{
    /// <summary>
    /// Separate generators are kept for position and each colour channel, and none is given an
    /// explicit seed.
    /// </summary>
    Random rand = new Random();
    Random rand1 = new Random();
    Random rand2 = new Random();
    Random rand3 = new Random();
    Random rand4 = new Random();

    public bool Async
    {
        get => true;
    }

    public Vec3d BasePos = new Vec3d();
    public Vec3d AddPos = new Vec3d();
    public Vec3f AddVelocity = new Vec3f();

    public override bool DieInLiquid
    {
        get => false;
    }

    public override float GravityEffect
    {
        get => 0;
    }

    public override float LifeLength
    {
        get => 0.5f;
    }

    public override bool SwimOnLiquid
    {
        get => true;
    }

    /// <summary>
    /// Y is never randomized, so every particle lies in one horizontal plane. For example, AddPos
    /// (2, 0, 2) fills a 2 by 2 patch starting at BasePos.
    /// </summary>
    public override Vec3d Pos
    {
        get => new Vec3d(
            BasePos.X + rand.NextDouble() * AddPos.X,
            BasePos.Y, //height from equator
            BasePos.Z + rand.NextDouble() * AddPos.Z
        );
    }

    /// <summary>
    /// With the default QuantityMul of 0, no particles spawn; a value of 1 requests 30.
    /// </summary>
    public override float Quantity
    {
        get => 30 * QuantityMul;
    }

    public override float Size
    {
        get => 0.75f;
    }

    /// <summary>
    /// Size shrinks linearly and opacity drops along a reverse quadratic curve over the 0.5
    /// lifetime.
    /// </summary>
    public override EvolvingNatFloat SizeEvolve
    {
        get => new EvolvingNatFloat(
            EnumTransformFunction.LINEAR,
            -1f
        );
    }

    public override EvolvingNatFloat OpacityEvolve
    {
        get => new EvolvingNatFloat(
            EnumTransformFunction.QUADRATICREVERSE,
            -16
        );
    }

    public override int VertexFlags
    {
        get => 250;
    }

    /// <summary>
    /// Every channel first gets a random pale value (red, green and blue 130..254, alpha 220..254),
    /// which stays when no flag is set. Each true flag then overwrites all four channels, so the
    /// last set flag in order, ending with IsAuraFailure, decides the colour. Tier 4 green is fixed
    /// at 100 because Next(0) returns 0.
    /// </summary>
    public override int GetRgbaColor(ICoreClientAPI capi)
    {
        int red = 0;
        int green = 0;
        int blue = 0;
        int alpha = 0;
        red = 130 + rand1.Next(125);
        green = 130 + rand2.Next(125);
        blue = 130 + rand3.Next(125);
        alpha = 220 + rand4.Next(35);
        if (IsAuraTier1){
            red = 130 + rand.Next(125);
            green = 130 + rand.Next(125);
            blue = 130 + rand.Next(125);
            alpha = 220 + rand4.Next(35);
        }
        if (IsAuraTier2){
            red = rand1.Next(10);
            green = 130 + rand1.Next(125);
            blue = rand1.Next(10);
            alpha = 220 + rand4.Next(35);
        }
        if (IsAuraTier3){
            red = rand1.Next(125);
            green = 130 + rand2.Next(125);
            blue = 130 + rand3.Next(125);
            alpha = 220 + rand4.Next(35);
        }
        if (IsAuraTier4){
            red = 130 + rand1.Next(125);
            green = 100 + rand2.Next(0);
            blue = 130 + rand3.Next(125);
            alpha = 220 + rand4.Next(35);
        }
        if (IsAuraFailure){
            red = 130 + rand1.Next(125);
            green = 10 + rand2.Next(25);
            blue = 10 + rand3.Next(25);
            alpha = 220 + rand4.Next(35);
        }
        // Alpha goes first to match the argument order of ToRgba.
        return ColorUtil.ToRgba(alpha, red, green, blue);
    }
    public bool IsAuraTier1;
    public bool IsAuraTier2;
    public bool IsAuraTier3;
    public bool IsAuraTier4;
    public bool IsAuraFailure;

    public float QuantityMul;

    /// <summary>
    /// Zero velocity combined with zero gravity keeps each particle at its spawn point.
    /// </summary>
    public override Vec3f GetVelocity(Vec3d pos)
    {
        return new Vec3f(
            0f,
            0f,
            0f
        );
    }
}
