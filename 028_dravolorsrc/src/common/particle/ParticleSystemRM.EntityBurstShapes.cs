/*
 * Spawns spell-effect particle bursts around an entity, each method filling one
 * particle-properties field of the partial class and then emitting it. Every method follows the
 * same order: it applies color, size and vertex flag through the shared setters, then places the
 * emitter from the entity's current position. Some methods also use the entity's motion, yaw or a
 * per-effect counter. Each then stores the quantity and life-length modifiers and calls
 * SpawnParticles. Because the property fields are reused, each call overwrites what the previous
 * call left there, and any property a method does not set keeps its earlier value. The wisp and
 * ring methods also advance counters held by the class, so successive calls put particles at
 * different points on a circle.
 */
using System;
using dravolor.src.client.particle.spellcasting.innate;
using dravolor.src.client.particle.spelleffect;
using dravolor.src.client.particle.spelleffect.buff;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.common.particle;

public partial class ParticleSystemRM
{
	/// <summary>
	/// Emits from a square area centred on the entity and half a block above it. BasePos sits at
	/// X+0.75, Z−0.75, and AddPos spans −1.5 on X and +1.5 on Z. Taken as the span added to
	/// BasePos, the area runs from X+0.75 to X−0.75 and from Z−0.75 to Z+0.75.
	/// </summary>
	protected void GenerateAreaOfEffectDownType2(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
	{
		EntityPos pos = entityIn.Pos;
		Random rand = entityIn.Api.World.Rand;
		SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_AreaOfEffectDown1Type2, colorIn);
		SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_AreaOfEffectDown1Type2, sizeIn);
		SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_AreaOfEffectDown1Type2, vertexflagIn);
		ParticleSpellEffect_AreaOfEffectDown1Type2.BasePos.Set(pos.X + 0.75, pos.Y + 0.5, pos.Z - 0.75);
		// The upward push is the entity's vertical motion plus one value drawn from [0, 1). It is
		// drawn once per call, so every particle of this spawn gets the same addition; for an
		// entity at rest it lies between 0 and 1.
		ParticleSpellEffect_AreaOfEffectDown1Type2.AddVelocity.Set(0f, (float)pos.Motion.Y + (float)rand.NextDouble(), 0f);
		ParticleSpellEffect_AreaOfEffectDown1Type2.AddPos.Set(-1.5, 0.0, 1.5);
		ParticleSpellEffect_AreaOfEffectDown1Type2.QuantityModifier = quantityIn;
		ParticleSpellEffect_AreaOfEffectDown1Type2.LifeLengthModifier = lifelengthIn;
		entityIn.World.SpawnParticles(ParticleSpellEffect_AreaOfEffectDown1Type2);
	}

	/// <summary>
	/// Uses the same placement and velocity as the Type2 variant but fills the Type3 properties
	/// field, so the two differ only in how their fields were configured elsewhere.
	/// </summary>
	protected void GenerateAreaOfEffectDownType3(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
	{
		EntityPos pos = entityIn.Pos;
		Random rand = entityIn.Api.World.Rand;
		SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_AreaOfEffectDown1Type3, colorIn);
		SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_AreaOfEffectDown1Type3, sizeIn);
		SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_AreaOfEffectDown1Type3, vertexflagIn);
		ParticleSpellEffect_AreaOfEffectDown1Type3.BasePos.Set(pos.X + 0.75, pos.Y + 0.5, pos.Z - 0.75);
		ParticleSpellEffect_AreaOfEffectDown1Type3.AddVelocity.Set(0f, (float)pos.Motion.Y + (float)rand.NextDouble(), 0f);
		ParticleSpellEffect_AreaOfEffectDown1Type3.AddPos.Set(-1.5, 0.0, 1.5);
		ParticleSpellEffect_AreaOfEffectDown1Type3.QuantityModifier = quantityIn;
		ParticleSpellEffect_AreaOfEffectDown1Type3.LifeLengthModifier = lifelengthIn;
		entityIn.World.SpawnParticles(ParticleSpellEffect_AreaOfEffectDown1Type3);
	}

	/// <summary>
	/// Emits from the entity's exact position, with a velocity taken from how the entity is moving.
	/// </summary>
	protected void GenerateBottomBurstType1(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
	{
		EntityPos pos = entityIn.Pos;
		Random rand = entityIn.Api.World.Rand;
		SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_Burst1Type1, colorIn);
		SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_Burst1Type1, sizeIn);
		SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_Burst1Type1, vertexflagIn);
		ParticleSpellEffect_Burst1Type1.BasePos.Set(pos.X, pos.Y, pos.Z);
		// Horizontal motion is scaled by 20 while vertical motion is kept as is. A sideways motion
		// of 0.05 becomes an added velocity of 1, while falling or rising speed passes straight
		// through; a stationary entity adds nothing.
		ParticleSpellEffect_Burst1Type1.AddVelocity.Set((float)pos.Motion.X * 20f, (float)pos.Motion.Y, (float)pos.Motion.Z * 20f);
		// AddPos is zeroed on every call, so a spread left on the shared field by other code
		// cannot widen the burst.
		ParticleSpellEffect_Burst1Type1.AddPos.Set(0.0, 0.0, 0.0);
		ParticleSpellEffect_Burst1Type1.QuantityModifier = quantityIn;
		ParticleSpellEffect_Burst1Type1.LifeLengthModifier = lifelengthIn;
		entityIn.World.SpawnParticles(ParticleSpellEffect_Burst1Type1);
	}

	/// <summary>
	/// Identical to the Type1 bottom burst apart from the properties field it fills.
	/// </summary>
	protected void GenerateBottomBurstType2(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
	{
		EntityPos pos = entityIn.Pos;
		Random rand = entityIn.Api.World.Rand;
		SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_Burst1Type2, colorIn);
		SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_Burst1Type2, sizeIn);
		SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_Burst1Type2, vertexflagIn);
		ParticleSpellEffect_Burst1Type2.BasePos.Set(pos.X, pos.Y, pos.Z);
		// Same scaling as Type1: ×20 on X and Z, unchanged on Y.
		ParticleSpellEffect_Burst1Type2.AddVelocity.Set((float)pos.Motion.X * 20f, (float)pos.Motion.Y, (float)pos.Motion.Z * 20f);
		ParticleSpellEffect_Burst1Type2.AddPos.Set(0.0, 0.0, 0.0);
		ParticleSpellEffect_Burst1Type2.QuantityModifier = quantityIn;
		ParticleSpellEffect_Burst1Type2.LifeLengthModifier = lifelengthIn;
		entityIn.World.SpawnParticles(ParticleSpellEffect_Burst1Type2);
	}

	/// <summary>
	/// Fills the downward-burst field but positions it exactly like the bottom bursts: at the
	/// entity's position, with motion-derived velocity and no spread.
	/// </summary>
	protected void GenerateBottomBurstDownType1(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
	{
		EntityPos pos = entityIn.Pos;
		Random rand = entityIn.Api.World.Rand;
		SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_BurstDown1Type1, colorIn);
		SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_BurstDown1Type1, sizeIn);
		SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_BurstDown1Type1, vertexflagIn);
		ParticleSpellEffect_BurstDown1Type1.BasePos.Set(pos.X, pos.Y, pos.Z);
		ParticleSpellEffect_BurstDown1Type1.AddVelocity.Set((float)pos.Motion.X * 20f, (float)pos.Motion.Y, (float)pos.Motion.Z * 20f);
		// Zeroing AddPos keeps the burst a single point, whatever the shared field held before.
		ParticleSpellEffect_BurstDown1Type1.AddPos.Set(0.0, 0.0, 0.0);
		ParticleSpellEffect_BurstDown1Type1.QuantityModifier = quantityIn;
		ParticleSpellEffect_BurstDown1Type1.LifeLengthModifier = lifelengthIn;
		entityIn.World.SpawnParticles(ParticleSpellEffect_BurstDown1Type1);
	}

	/// <summary>
	/// Same as the Type1 downward burst apart from the properties field it fills.
	/// </summary>
	protected void GenerateBottomBurstDownType2(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
	{
		EntityPos pos = entityIn.Pos;
		Random rand = entityIn.Api.World.Rand;
		SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_BurstDown1Type2, colorIn);
		SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_BurstDown1Type2, sizeIn);
		SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_BurstDown1Type2, vertexflagIn);
		ParticleSpellEffect_BurstDown1Type2.BasePos.Set(pos.X, pos.Y, pos.Z);
		ParticleSpellEffect_BurstDown1Type2.AddVelocity.Set((float)pos.Motion.X * 20f, (float)pos.Motion.Y, (float)pos.Motion.Z * 20f);
		ParticleSpellEffect_BurstDown1Type2.AddPos.Set(0.0, 0.0, 0.0);
		ParticleSpellEffect_BurstDown1Type2.QuantityModifier = quantityIn;
		ParticleSpellEffect_BurstDown1Type2.LifeLengthModifier = lifelengthIn;
		entityIn.World.SpawnParticles(ParticleSpellEffect_BurstDown1Type2);
	}

	/// <summary>
	/// Emits from a single point at hand height that turns with the entity's yaw. AddVelocity and
	/// AddPos are not set here, so they keep whatever the field already holds.
	/// </summary>
	protected void GenerateHandBurstType1(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
	{
		EntityPos pos = entityIn.Pos;
		Random rand = entityIn.Api.World.Rand;
		SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_HandBurstPoint1Type1, colorIn);
		SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_HandBurstPoint1Type1, sizeIn);
		SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_HandBurstPoint1Type1, vertexflagIn);
		float forwardBase = 0.7f;
		float forwardSpread = 0f;
		float sideBase = 0f;
		float sideSpread = 0f;
		// Both spreads are zero, so forward is always 0.7 and side always 0, and the random draws
		// do not move the point.
		float forward = forwardBase + (float)rand.NextDouble() * forwardSpread;
		float side = sideBase + (float)rand.NextDouble() * sideSpread;
		// Atan2(0.7, 0) is about 1.571, so the angle is yaw plus about 6.746. At yaw 0 and radius
		// 0.7 this gives offsets of about 0.31 on X and 0.63 on Z.
		double angle = pos.Yaw + 0.5 + 4.675000190734863 + Math.Atan2(forward, side);
		double radius = Math.Sqrt(forward * forward + side * side);
		// Sin drives X and Cos drives Z, so raising the yaw swings the point around the entity.
		// The height is fixed at 0.65 above the entity's position.
		ParticleSpellEffect_HandBurstPoint1Type1.BasePos.Set(pos.X + Math.Sin(angle) * radius, pos.Y + 0.6499999761581421, pos.Z + Math.Cos(angle) * radius);
		ParticleSpellEffect_HandBurstPoint1Type1.QuantityModifier = quantityIn;
		ParticleSpellEffect_HandBurstPoint1Type1.LifeLengthModifier = lifelengthIn;
		entityIn.World.SpawnParticles(ParticleSpellEffect_HandBurstPoint1Type1);
	}

	/// <summary>
	/// Same hand point as Type1, but fills the Type2 properties field.
	/// </summary>
	protected void GenerateHandBurstType2(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
	{
		EntityPos pos = entityIn.Pos;
		Random rand = entityIn.Api.World.Rand;
		SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_HandBurstPoint1Type2, colorIn);
		SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_HandBurstPoint1Type2, sizeIn);
		SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_HandBurstPoint1Type2, vertexflagIn);
		float forwardBase = 0.7f;
		float forwardSpread = 0f;
		float sideBase = 0f;
		float sideSpread = 0f;
		float forward = forwardBase + (float)rand.NextDouble() * forwardSpread;
		float side = sideBase + (float)rand.NextDouble() * sideSpread;
		// Same angle as Type1; keep the three hand variants in step if the offset changes, or
		// their points will no longer coincide.
		double angle = pos.Yaw + 0.5 + 4.675000190734863 + Math.Atan2(forward, side);
		double radius = Math.Sqrt(forward * forward + side * side);
		ParticleSpellEffect_HandBurstPoint1Type2.BasePos.Set(pos.X + Math.Sin(angle) * radius, pos.Y + 0.6499999761581421, pos.Z + Math.Cos(angle) * radius);
		ParticleSpellEffect_HandBurstPoint1Type2.QuantityModifier = quantityIn;
		ParticleSpellEffect_HandBurstPoint1Type2.LifeLengthModifier = lifelengthIn;
		entityIn.World.SpawnParticles(ParticleSpellEffect_HandBurstPoint1Type2);
	}

	/// <summary>
	/// Same hand point again, for the Type3 properties field.
	/// </summary>
	protected void GenerateHandBurstType3(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
	{
		EntityPos pos = entityIn.Pos;
		Random rand = entityIn.Api.World.Rand;
		SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_HandBurstPoint1Type3, colorIn);
		SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_HandBurstPoint1Type3, sizeIn);
		SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_HandBurstPoint1Type3, vertexflagIn);
		float forwardBase = 0.7f;
		float forwardSpread = 0f;
		float sideBase = 0f;
		float sideSpread = 0f;
		float forward = forwardBase + (float)rand.NextDouble() * forwardSpread;
		float side = sideBase + (float)rand.NextDouble() * sideSpread;
		double angle = pos.Yaw + 0.5 + 4.675000190734863 + Math.Atan2(forward, side);
		double radius = Math.Sqrt(forward * forward + side * side);
		ParticleSpellEffect_HandBurstPoint1Type3.BasePos.Set(pos.X + Math.Sin(angle) * radius, pos.Y + 0.6499999761581421, pos.Z + Math.Cos(angle) * radius);
		ParticleSpellEffect_HandBurstPoint1Type3.QuantityModifier = quantityIn;
		ParticleSpellEffect_HandBurstPoint1Type3.LifeLengthModifier = lifelengthIn;
		entityIn.World.SpawnParticles(ParticleSpellEffect_HandBurstPoint1Type3);
	}

	/// <summary>
	/// Places the emitter on a circle of radius 0.7 around the entity, independent of its facing.
	/// Each call steps further around the circle and to a different height.
	/// </summary>
	protected void GenerateAreaOfEffectSuspendedWispsType1(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
	{
		EntityPos pos = entityIn.Pos;
		Random rand = entityIn.Api.World.Rand;
		SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1, colorIn);
		SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1, sizeIn);
		SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1, vertexflagIn);
		float forwardBase = 0.7f;
		float forwardSpread = 0f;
		float sideBase = 0f;
		float sideSpread = 0f;
		float forward = forwardBase + (float)rand.NextDouble() * forwardSpread;
		float side = sideBase + (float)rand.NextDouble() * sideSpread;
		// The post-increment makes the angle use the counter's value before this call, while the
		// height below uses the value after it. A counter of 2 gives angle 1.5 and a height
		// computed from 3. Steps of 0.75 rad take about 8.4 calls per full turn.
		double angle = counter_AreaOfEffectSuspendedWisps1Type1++ * 0.75f;
		double yawAngle = pos.Yaw + 0.5 + Math.Atan2(forward, side);
		double radius = Math.Sqrt(forward * forward + side * side);
		// Height is (counter % 3.5) × 0.65, which keeps it below about 2.28. For whole-number
		// counters it repeats every 7 calls: 0, 0.65, 1.3, 1.95, 0.325, 0.975, 1.625. For example,
		// counter 4 gives 0.5 × 0.65 = 0.325.
		ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1.BasePos.Set(pos.X + Math.Sin(angle) * radius, pos.Y + counter_AreaOfEffectSuspendedWisps1Type1 % 3.5 * 0.6499999761581421, pos.Z + Math.Cos(angle) * radius);
		ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1.QuantityModifier = quantityIn;
		ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1.LifeLengthModifier = lifelengthIn;
		// The size evolution is set to −0.5 on each call, replacing any value left on the shared
		// field.
		ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1.SizeEvolveModifier = -0.5f;
		entityIn.World.SpawnParticles(ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1);
	}

	/// <summary>
	/// Same wisp pattern as Type1, but with its own counter and properties field.
	/// </summary>
	protected void GenerateAreaOfEffectSuspendedWispsType2(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
	{
		EntityPos pos = entityIn.Pos;
		Random rand = entityIn.Api.World.Rand;
		SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2, colorIn);
		SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2, sizeIn);
		SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2, vertexflagIn);
		float forwardBase = 0.7f;
		float forwardSpread = 0f;
		float sideBase = 0f;
		float sideSpread = 0f;
		float forward = forwardBase + (float)rand.NextDouble() * forwardSpread;
		float side = sideBase + (float)rand.NextDouble() * sideSpread;
		// Steps 0.5 rad per call, so a full turn takes about 12.6 calls against about 8.4 for
		// Type1. Here too the angle uses the counter before the increment and the height the value
		// after.
		double angle = counter_AreaOfEffectSuspendedWisps1Type2++ * 0.5f;
		double yawAngle = pos.Yaw + 0.5 + Math.Atan2(forward, side);
		double radius = Math.Sqrt(forward * forward + side * side);
		// Same height cycle as Type1, driven by this variant's own counter.
		ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2.BasePos.Set(pos.X + Math.Sin(angle) * radius, pos.Y + counter_AreaOfEffectSuspendedWisps1Type2 % 3.5 * 0.6499999761581421, pos.Z + Math.Cos(angle) * radius);
		ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2.QuantityModifier = quantityIn;
		ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2.LifeLengthModifier = lifelengthIn;
		ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2.SizeEvolveModifier = -0.5f;
		entityIn.World.SpawnParticles(ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2);
	}

	/// <summary>
	/// Walks a radius-0.7 ring around the entity like the wisps, but at the entity's own height,
	/// without climbing and without touching SizeEvolveModifier.
	/// </summary>
	protected void GenerateBottomRingTwinkleType1(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
	{
		EntityPos pos = entityIn.Pos;
		Random rand = entityIn.Api.World.Rand;
		SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_BottomRingTwinkleType1, colorIn);
		SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_BottomRingTwinkleType1, sizeIn);
		SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_BottomRingTwinkleType1, vertexflagIn);
		float forwardBase = 0.7f;
		float forwardSpread = 0f;
		float sideBase = 0f;
		float sideSpread = 0f;
		float forward = forwardBase + (float)rand.NextDouble() * forwardSpread;
		float side = sideBase + (float)rand.NextDouble() * sideSpread;
		// Angle uses the counter before the increment, stepping 0.75 rad per call; the counter is
		// separate from the wisp counters, so rings and wisps advance independently.
		double angle = counter_BottomRingTwinkleType1++ * 0.75f;
		double yawAngle = pos.Yaw + 0.5 + Math.Atan2(forward, side);
		double radius = Math.Sqrt(forward * forward + side * side);
		// Y is the entity's own height, so every point of this ring stays level with its position.
		ParticleSpellEffect_BottomRingTwinkleType1.BasePos.Set(pos.X + Math.Sin(angle) * radius, pos.Y, pos.Z + Math.Cos(angle) * radius);
		ParticleSpellEffect_BottomRingTwinkleType1.QuantityModifier = quantityIn;
		ParticleSpellEffect_BottomRingTwinkleType1.LifeLengthModifier = lifelengthIn;
		entityIn.World.SpawnParticles(ParticleSpellEffect_BottomRingTwinkleType1);
	}

	/// <summary>
	/// Same ring as Type1, with its own counter and properties field.
	/// </summary>
	protected void GenerateBottomRingTwinkleType2(Entity entityIn, string colorIn, float sizeIn, float quantityIn, float lifelengthIn, int vertexflagIn)
	{
		EntityPos pos = entityIn.Pos;
		Random rand = entityIn.Api.World.Rand;
		SetColor_ParticleSpellEffectCustom(entityIn, ParticleSpellEffect_BottomRingTwinkleType2, colorIn);
		SetSize_ParticleSpellEffectCustom(ParticleSpellEffect_BottomRingTwinkleType2, sizeIn);
		SetVertexFlag_ParticleSpellEffect(ParticleSpellEffect_BottomRingTwinkleType2, vertexflagIn);
		float forwardBase = 0.7f;
		float forwardSpread = 0f;
		float sideBase = 0f;
		float sideSpread = 0f;
		float forward = forwardBase + (float)rand.NextDouble() * forwardSpread;
		float side = sideBase + (float)rand.NextDouble() * sideSpread;
		// Steps 0.5 rad per call, about 12.6 calls per turn, so this ring fills in more slowly and
		// more densely than Type1.
		double angle = counter_BottomRingTwinkleType2++ * 0.5f;
		double yawAngle = pos.Yaw + 0.5 + Math.Atan2(forward, side);
		double radius = Math.Sqrt(forward * forward + side * side);
		ParticleSpellEffect_BottomRingTwinkleType2.BasePos.Set(pos.X + Math.Sin(angle) * radius, pos.Y, pos.Z + Math.Cos(angle) * radius);
		ParticleSpellEffect_BottomRingTwinkleType2.QuantityModifier = quantityIn;
		ParticleSpellEffect_BottomRingTwinkleType2.LifeLengthModifier = lifelengthIn;
		entityIn.World.SpawnParticles(ParticleSpellEffect_BottomRingTwinkleType2);
	}
}
