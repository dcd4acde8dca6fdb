/*
 * Turns a spell or effect name into particle output around an entity. All of the logic sits in the
 * one SpawnParticleSpellEffects method of the partial ParticleSystemRM class. Most branches turn
 * EParticleSpellColors members into colour-name strings and pass them, with fixed numbers and the
 * shared lifelength, to the class's Generate ring, area, wisp and burst helpers. The other
 * branches either set fields on emitter objects held by the class, such as the resonator, rust and
 * portal emitters, or call SpawnParticles with explicit colour, position and velocity ranges.
 * Those emitters, and the counters counter_RotatingRing1Type1, counter_Generic and oneSecAccum,
 * are class fields, so their values carry from one call to the next: rotating effects advance on
 * each call that draws, and branches rewrite the flags they depend on before they spawn. Passing
 * final as true skips the random gate in every branch that has one.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// Draws the particles for one spell or effect name around entityIn. Each name is checked
        /// in its own if rather than an else-if chain, so a name that matched two branches would
        /// run both. Matching is an exact, case-sensitive string Equals against enum ToString()
        /// names or literals. A name that matches nothing spawns nothing, and a null name throws at
        /// the first Equals.
        /// </summary>
        public void SpawnParticleSpellEffects(IWorldAccessor worldIn, Entity entityIn, string selectedspellIn, bool final)
        {

            #region predefinedvariables
            // Every helper call below gets this same life length. Changing it retimes almost every
            // effect in the method at once.
            int lifelength = 250;
            #endregion

            // Like the resonator branches further down, the debug ring positions a shared emitter
            // by hand with its own trigonometry instead of calling a Generate helper. It never
            // reads lifelength. Its particle life is scaled only by lifelengthmod. Everything it
            // sets is written onto ParticleSpellEffectRitualCustomRing_SolidRing1Type1, a class
            // field, so any later code that spawns that object sees the colour, size, position and
            // modifiers left here.
            if (selectedspellIn.Equals("debugtest"))
            {
                #region predefinedvariables
                string color = EParticleSpellColors.white.ToString(); //White
                float size = 0.5f;
                // verticalflag goes to the vertex-flag setter below. Its 250 equals lifelength
                // only by value, so changing lifelength leaves this flag alone, and changing this
                // flag leaves lifelength alone.
                int verticalflag = 250;
                float quantity = 10f;
                // In reduced-particles mode the ring's quantity modifier drops from 10 to 1. That
                // is one tenth of the particles per spawn.
                if (DravoLor.config.REDUCEDPARTICLES_MODE)
                {
                    // quantity is worked out again on every call from the current config value, so
                    // a changed REDUCEDPARTICLES_MODE setting applies the next time this branch
                    // runs.
                    quantity = 1f;
                }
                // lifelengthmod is written to LifeLengthModifier on the ring each time the gate
                // passes, so 0.25 replaces whatever modifier another caller left on the same
                // object.
                float lifelengthmod = 0.25f;
                #region entity
                // The position is read once, as a float vector, before the gate. The ring is
                // centred on where the entity stood when this call began.
                var entityPos = entityIn.Pos.XYZFloat;
                #endregion
                #endregion
                #region individualparticles
                // NextDouble() is in [0,1), so outside the final call roughly one call in five
                // passes this gate. The final call always draws, so the effect is never skipped at
                // the end.
                if (final || worldIn.Rand.NextDouble() > 0.8)
                {
                    var rand = worldIn.Rand;
                    // Next(125) returns 0..124, so each colour channel lands in 130..254 and stays
                    // below the 255 cap.
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.RedColor = 130 + worldIn.Rand.Next(125);
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.GreenColor = 130 + worldIn.Rand.Next(125);
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.BlueColor = 130 + worldIn.Rand.Next(125);
                    // Alpha is 220..254, which keeps the ring nearly opaque whatever colour it
                    // gets.
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.AlphaColor = 220 + worldIn.Rand.Next(35);
                    // The size and vertex flag are written to the shared ring object on every
                    // call, so values left by another caller never carry over.
                    SetSize_ParticleSpellEffectCustom(ParticleSpellEffectRitualCustomRing_SolidRing1Type1, size);
                    SetVertexFlag_ParticleSpellEffect(ParticleSpellEffectRitualCustomRing_SolidRing1Type1, verticalflag);
                    // radius sets the ring size through minx, and the resulting radius is radius
                    // plus 0.7. For example, setting radius to 2 would give a 2.7-block ring, and
                    // the angle stepping would stay the same.
                    var radius = 3f;
                    // maxx and maxz are 0, so the random terms add nothing. x is always 3.7, z is
                    // always 0, and the ring radius is a fixed 3.7 blocks.
                    var minx = 0.7f + radius;
                    var minz = 0 + 0;
                    var maxx = 0f;
                    var maxz = 0 + 0;
                    float x = minx + (float)rand.NextDouble() * maxx;
                    float z = minz + (float)rand.NextDouble() * maxz;
                    // The counter keeps its value between calls, which lets the point keep walking
                    // round the ring. It advances by one per spawn.
                    var j = counter_RotatingRing1Type1;
                    counter_RotatingRing1Type1 += 1;
                    // At 0.5 radians per step, one full turn takes about 12.6 spawns (2π / 0.5).
                    double angle = j * 0.5f;
                    // radiusCalc is the length of the (x, z) offset, which equals x while z is 0.
                    // Worked trace: with j = 3 the angle is 1.5 radians. Since sin 1.5 ≈ 0.997 and
                    // cos 1.5 ≈ 0.071, the point sits about 3.69 blocks along X and 0.26 along Z
                    // from the entity.
                    var radiusCalc = Math.Sqrt(x * x + z * z);
                    // Sin drives X and Cos drives Z, so angle 0 puts the point 3.7 blocks along +Z
                    // from the entity, at the entity's own height.
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.BasePos.Set(
                        entityPos.X + Math.Sin(angle) * radiusCalc,
                        entityPos.Y,
                        entityPos.Z + Math.Cos(angle) * radiusCalc);
                    // QuantityModifier takes quantity on every call that draws, so switching
                    // reduced-particles mode changes the ring the next time this branch draws,
                    // with no separate reset.
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.QuantityModifier = quantity;
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.LifeLengthModifier = lifelengthmod;
                    // A negative gravity modifier makes the ring particles drift upward instead of
                    // falling.
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.GravityEffectModifier = -0.5f;
                    // SizeEvolveModifier, like the gravity and life modifiers above, is a field on
                    // the shared ring object. It keeps its value after the spawn until some code
                    // writes it again.
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.SizeEvolveModifier = -0.2f;
                    worldIn.SpawnParticles(ParticleSpellEffectRitualCustomRing_SolidRing1Type1, null);
                }
                #endregion
            }

            // This branch matches the enum name meditationinsight. The literal
            // "meditationinsight1" near the end of the method is a different string, so each name
            // reaches only its own branch and the two effects never run from the same call.
            if (selectedspellIn.Equals(EParticleSpellEffects.meditationinsight.ToString()))
            {
                #region individualparticles
                // This branch gates on entityIn.World.Rand but spawns through worldIn. Most
                // branches from here on draw their gate value from the entity's world in the same
                // way.
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    // These generators are separate from the world's Rand and are seeded
                    // independently each time this branch runs.
                    var randx = new Random();
                    var randy = new Random();
                    var randz = new Random();
                    // The area emitter is a shared field, so every portal flag is cleared here.
                    // Flags set by another effect would otherwise stay in force.
                    particleBotanicalMatrix2Area.IsPortalOn = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark = false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything = false;
                    // xz and y are the exclusive upper bounds of the Next(0, …) calls below.
                    // Raising xz to 3 would let Next return 0, 1 or 2, which widens the X and Z
                    // offsets to [-1, 2) while Y stays at [-1, 1).
                    var xz = 2;
                    var y = 2;
                    // BasePos takes entityIn.Pos directly, and the random spread goes into AddPos
                    // on the next line. Both are rewritten on every call that draws.
                    particleBotanicalMatrix2Area.BasePos.Set(entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z);
                    // Next(0, 2) gives 0 or 1. Adding NextDouble() - 0.5 and then subtracting 0.5
                    // gives an offset in [-1, 1) on each axis. Y uses the same formula.
                    particleBotanicalMatrix2Area.AddPos.Set(randx.Next(0, xz) + (float)(randx.NextDouble() - 0.5) - 0.5f, randy.Next(0, y) + (float)(randy.NextDouble() - 0.5) - 0.5f, randz.Next(0, xz) + (float)(randz.NextDouble() - 0.5) - 0.5f);
                    // Velocity is zeroed so nothing left from an earlier use of this shared
                    // emitter moves the particles.
                    particleBotanicalMatrix2Area.AddVelocity.Set(0, 0, 0);
                    // QuantityMul is rewritten on every call that draws. Its value of 20 stays on
                    // the shared emitter only until another caller assigns the field.
                    particleBotanicalMatrix2Area.QuantityMul = 20f;
                    worldIn.SpawnParticles(particleBotanicalMatrix2Area);
                }
                #endregion
            }


            // The three transmutation casting levels draw exactly the same effect. Edit all three
            // together if they must stay alike.
            if (selectedspellIn.Equals(EParticleSpellEffects.castingtransmutation1.ToString()))
            {
                // The local is named greenrainbow but holds the rainbow colour name. Each
                // transmutation casting level builds its own copy of both strings before its gate.
                string greenrainbow = EParticleSpellColors.rainbow.ToString();
                string tealsemitransparent = EParticleSpellColors.tealsemitransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    // The last argument is 0 here, while the attack effects pass 0.2f for the same
                    // ring helpers.
                    GenerateSingleRotatingRingType1(entityIn, greenrainbow, 0.5f, 3, 0.5f, lifelength, 0);
                    // Type1 and Type2 get identical arguments here, so any visible difference
                    // between these two rings comes from the helpers themselves. Their third and
                    // fourth arguments, 0.5 and 3, match the Type1 ring in the attack effects,
                    // whose Type2 partner takes 0.75 instead.
                    GenerateSingleRotatingRingType2(entityIn, greenrainbow, 0.5f, 3, 0.5f, lifelength, 0);
                    // All three area helpers receive the semi-transparent teal string and 0.5 for
                    // each numeric argument. The Type1, Type2 and Type3 layers therefore differ
                    // only in what each helper builds.
                    GenerateAreaOfEffectType1(entityIn, tealsemitransparent, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, tealsemitransparent, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateAreaOfEffectType3(entityIn, tealsemitransparent, 0.5f, 0.5f, 0.5f, lifelength);
                }
            }

            if (selectedspellIn.Equals(EParticleSpellEffects.castingtransmutation2.ToString()))
            {
                string greenrainbow = EParticleSpellColors.rainbow.ToString();
                string tealsemitransparent = EParticleSpellColors.tealsemitransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    GenerateSingleRotatingRingType1(entityIn, greenrainbow, 0.5f, 3, 0.5f, lifelength, 0);
                    GenerateSingleRotatingRingType2(entityIn, greenrainbow, 0.5f, 3, 0.5f, lifelength, 0);
                    GenerateAreaOfEffectType1(entityIn, tealsemitransparent, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, tealsemitransparent, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateAreaOfEffectType3(entityIn, tealsemitransparent, 0.5f, 0.5f, 0.5f, lifelength);
                }
            }

            if (selectedspellIn.Equals(EParticleSpellEffects.castingtransmutation3.ToString()))
            {
                string greenrainbow = EParticleSpellColors.rainbow.ToString();
                string tealsemitransparent = EParticleSpellColors.tealsemitransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    GenerateSingleRotatingRingType1(entityIn, greenrainbow, 0.5f, 3, 0.5f, lifelength, 0);
                    GenerateSingleRotatingRingType2(entityIn, greenrainbow, 0.5f, 3, 0.5f, lifelength, 0);
                    GenerateAreaOfEffectType1(entityIn, tealsemitransparent, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, tealsemitransparent, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateAreaOfEffectType3(entityIn, tealsemitransparent, 0.5f, 0.5f, 0.5f, lifelength);
                }
            }

            //ESpellEffect LIGHT
            if (selectedspellIn.Equals(EParticleSpellEffects.castinglight.ToString()))
            {
                // This sets the casting look shared by the light school: a top ring, a bottom ring
                // and two vertical rotating rings.
                string rainbow = EParticleSpellColors.rainbow.ToString();
                string white = EParticleSpellColors.white.ToString();
                string whitesemitransparent = EParticleSpellColors.whitesemitransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1top
                    // The light casting set has four layers. First come two rainbow area rings
                    // that differ only in the fourth argument, 0.25 for Type1 and 0.5 for Type2.
                    // Then come two vertical rotating rings. castingneutral further down uses
                    // these exact numbers with teal in place of white, so edit both branches if
                    // the two schools should stay matched.
                    GenerateAreaOfEffectType1(entityIn, rainbow, 0.5f, 0.25f, 0.5f, lifelength);
                    #endregion
                    #region ring2bottom
                    GenerateAreaOfEffectType2(entityIn, rainbow, 0.5f, 0.5f, 0.5f, lifelength);
                    #endregion
                    #region ring3vertical1
                    // The two vertical rings share the 5 and differ in every other number: Type1
                    // takes 0.3 and 0.5, and Type2 takes 0.6 and 0.35. Type2 also gets the
                    // semi-transparent white.
                    GenerateRotatingRingType1(entityIn, white, 0.3f, 5, 0.5f, lifelength);
                    #endregion
                    #region ring4vertical2
                    GenerateRotatingRingType2(entityIn, whitesemitransparent, 0.6f, 5, 0.35f, lifelength);
                    #endregion
                }
            }

            //ESpellEffect LIGHTBUFF
            if (selectedspellIn.Equals(EParticleSpellEffects.castinglightbuff.ToString()))
            {
                // The light buff draws four layers: two suspended-wisp helpers at 0.3, 2 and 0.5,
                // then two ground twinkle rings at 0.63, 5 and 0.5. The rainbow wisp layer appears
                // again in every buff variant below. castingdark runs the same four calls with
                // black in that slot.
                string rainbow = EParticleSpellColors.rainbow.ToString();
                string whitesemitransparent = EParticleSpellColors.whitesemitransparent.ToString();
                // Both ground layers call GenerateBottomRingTwinkleType1 rather than a Type1/Type2
                // pair. They take one code path and differ only in colour, whitetransparent first
                // and then whitesemitransparent.
                string whitetransparent = EParticleSpellColors.whitetransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    //ring1 Azure Butterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType1(entityIn, rainbow, 0.3f, 2, 0.5f, lifelength);
                    //ring2 QuicksilverButterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType2(entityIn, whitesemitransparent, 0.3f, 2, 0.5f, lifelength);

                    //ring3ground Clear Circle
                    GenerateBottomRingTwinkleType1(entityIn, whitetransparent, 0.63f, 5, 0.5f, lifelength);
                    //ring4ground Quicksilver
                    GenerateBottomRingTwinkleType1(entityIn, whitesemitransparent, 0.63f, 5, 0.5f, lifelength);
                }
            }
            //ESpellEffect LIGHTBUFFFIRE
            if (selectedspellIn.Equals(EParticleSpellEffects.castinglightbufffire.ToString()))
            {
                // The two coloured area layers share 0.5 and 1.0 and differ only in the fifth
                // argument, 0.75 for red and 0.25 for orange. The same 0.75 / 0.25 split appears
                // in the other buff and attack variants that have a coloured area pair.
                string red = EParticleSpellColors.red.ToString();
                string orange = EParticleSpellColors.orange.ToString();
                string rainbow = EParticleSpellColors.rainbow.ToString();
                string whitesemitransparent = EParticleSpellColors.whitesemitransparent.ToString();
                string whitetransparent = EParticleSpellColors.whitetransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    //ring1 Azure Butterflies around light source
                    GenerateAreaOfEffectType1(entityIn, red, 0.5f, 1.0f, 0.75f, lifelength);
                    // Fire, lightning and nature buffs each prepend their own coloured ground
                    // layers to the common light-buff set.
                    GenerateAreaOfEffectType2(entityIn, orange, 0.5f, 1.0f, 0.25f, lifelength);
                    GenerateAreaOfEffectSuspendedWispsType1(entityIn, rainbow, 0.3f, 2, 0.5f, lifelength);
                    //ring2 QuicksilverButterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType2(entityIn, whitesemitransparent, 0.3f, 2, 0.5f, lifelength);

                    //ring3ground Clear Circle
                    GenerateBottomRingTwinkleType1(entityIn, whitetransparent, 0.63f, 5, 0.5f, lifelength);
                    //ring4ground Quicksilver
                    GenerateBottomRingTwinkleType1(entityIn, whitesemitransparent, 0.63f, 5, 0.5f, lifelength);
                }
            }
            //ESpellEffect LIGHTBUFFLightning
            if (selectedspellIn.Equals(EParticleSpellEffects.castinglightbufflightning.ToString()))
            {
                // The lightning buff is the fire buff with yellow and dark orange in place of red
                // and orange. Every number, and the four light-buff layers that follow, stay the
                // same.
                string yellow = EParticleSpellColors.yellow.ToString();
                string darkorange = EParticleSpellColors.darkorange.ToString();
                string rainbow = EParticleSpellColors.rainbow.ToString();
                string whitesemitransparent = EParticleSpellColors.whitesemitransparent.ToString();
                string whitetransparent = EParticleSpellColors.whitetransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    //ring1 Azure Butterflies around light source
                    GenerateAreaOfEffectType1(entityIn, yellow, 0.5f, 1.0f, 0.75f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, darkorange, 0.5f, 1.0f, 0.25f, lifelength);
                    GenerateAreaOfEffectSuspendedWispsType1(entityIn, rainbow, 0.3f, 2, 0.5f, lifelength);
                    //ring2 QuicksilverButterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType2(entityIn, whitesemitransparent, 0.3f, 2, 0.5f, lifelength);

                    //ring3ground Clear Circle
                    GenerateBottomRingTwinkleType1(entityIn, whitetransparent, 0.63f, 5, 0.5f, lifelength);
                    //ring4ground Quicksilver
                    GenerateBottomRingTwinkleType1(entityIn, whitesemitransparent, 0.63f, 5, 0.5f, lifelength);
                }
            }
            //ESpellEffect LIGHTBUFFPlants
            if (selectedspellIn.Equals(EParticleSpellEffects.castinglightbuffnature.ToString()))
            {
                // The nature buff draws nine layers, more than any other buff here. Between the
                // usual coloured pair and the four light-buff layers it adds a second Type1 area
                // layer, a dark-red Type2 layer and a dark-green Type3 layer. The last two take 3
                // as their fourth argument.
                string green = EParticleSpellColors.green.ToString();
                string darkgreen = EParticleSpellColors.darkgreen.ToString();
                string greensemitransparent = EParticleSpellColors.greensemitransparent.ToString();
                string darkredsemitransparent = EParticleSpellColors.darkredsemitransparent.ToString();
                string rainbow = EParticleSpellColors.rainbow.ToString();
                string whitesemitransparent = EParticleSpellColors.whitesemitransparent.ToString();
                string whitetransparent = EParticleSpellColors.whitetransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    //ring1 Azure Butterflies around light source
                    GenerateAreaOfEffectType1(entityIn, green, 0.5f, 1.0f, 0.75f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, darkgreen, 0.5f, 1.0f, 0.25f, lifelength);
                    // Type1 runs twice in this branch. The first call uses green with 0.75 as the
                    // fifth argument, and this one uses greensemitransparent with 0.25.
                    GenerateAreaOfEffectType1(entityIn, greensemitransparent, 0.5f, 1.0f, 0.25f, lifelength);
                    // A height argument of 3 lifts this layer far above the 1.0 used by the layers
                    // just before it.
                    GenerateAreaOfEffectType2(entityIn, darkredsemitransparent, 0.5f, 3f, 0.5f, lifelength);
                    // This Type3 call passes 3 as an integer, where the Type2 call above passes
                    // 3f. Both layers receive the value 3.
                    GenerateAreaOfEffectType3(entityIn, darkgreen, 0.5f, 3, 0.5f, lifelength);
                    GenerateAreaOfEffectSuspendedWispsType1(entityIn, rainbow, 0.3f, 2, 0.5f, lifelength);
                    //ring2 QuicksilverButterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType2(entityIn, whitesemitransparent, 0.3f, 2, 0.5f, lifelength);

                    //ring3ground Clear Circle
                    GenerateBottomRingTwinkleType1(entityIn, whitetransparent, 0.63f, 5, 0.5f, lifelength);
                    //ring4ground Quicksilver
                    GenerateBottomRingTwinkleType1(entityIn, whitesemitransparent, 0.63f, 5, 0.5f, lifelength);
                }
            }

            //ESpellEffect LIGHTBUFFEFFECT
            if (selectedspellIn.Equals(EParticleSpellEffects.light.ToString()))
            {
                // The light, lightbuff, neutral, neutralbuff, dark and darkbuff branches all draw
                // this seven-call set with identical arguments and the same white, cyan and teal
                // strings, so on screen they cannot be told apart. To make one of them distinct,
                // edit only its own branch.
                string white1 = EParticleSpellColors.white.ToString();
                string teal = EParticleSpellColors.teal.ToString();
                string cyan = EParticleSpellColors.cyan.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring2Type1
                    // The final argument is the rise value passed to the move-up ring helpers.
                    // Only those helpers take it.
                    GenerateRotatingRingMoveUpType1(entityIn, white1, 0.3f, 5, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, cyan, 0.6f, 5, 0.35f, lifelength, 0.1f);
                    // The plain rotating rings reuse the move-up pair's numbers without the final
                    // 0.1. Their colours shift slightly: Type1 is white again, and Type2 uses teal
                    // in place of cyan.
                    GenerateRotatingRingType1(entityIn, white1, 0.3f, 5, 0.5f, lifelength);
                    GenerateRotatingRingType2(entityIn, teal, 0.6f, 5, 0.35f, lifelength);
                    // The area pair takes 0.25 and 0.5 as the fourth argument for Type1 and Type2,
                    // the same split as the castinglight area rings.
                    GenerateAreaOfEffectType1(entityIn, white1, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, cyan, 0.5f, 0.5f, 0.5f, lifelength);
                    // The burst's fourth argument is 5.05, just above the 5 passed to the rings in
                    // this set. The green heal, dispel, revive and growth sets below follow the
                    // same pattern, pairing 1f rings with a 1.05 burst.
                    GenerateBottomBurstType1(entityIn, teal, 0.75f, 5.05f, 0.5f, lifelength);
                    #endregion
                }
            }
            //ESpellEffect LIGHTBUFF BUFF
            if (selectedspellIn.Equals(EParticleSpellEffects.lightbuff.ToString()))
            {
                string white1 = EParticleSpellColors.white.ToString();
                string teal = EParticleSpellColors.teal.ToString();
                string cyan = EParticleSpellColors.cyan.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring2Type1
                    GenerateRotatingRingMoveUpType1(entityIn, white1, 0.3f, 5, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, cyan, 0.6f, 5, 0.35f, lifelength, 0.1f);
                    GenerateRotatingRingType1(entityIn, white1, 0.3f, 5, 0.5f, lifelength);
                    GenerateRotatingRingType2(entityIn, teal, 0.6f, 5, 0.35f, lifelength);
                    GenerateAreaOfEffectType1(entityIn, white1, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, cyan, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateBottomBurstType1(entityIn, teal, 0.75f, 5.05f, 0.5f, lifelength);
                    #endregion
                }
            }

            //ESpellEffect LIGHT EFFECT
            if (selectedspellIn.Equals(EParticleSpellEffects.lightbuffeffect.ToString()))
            {
                #region varibles
                // lightbuffeffect and neutralbuffeffect draw the same two layers with the same
                // white and cyan strings. darkbuffeffect keeps the numbers and uses purple and
                // dark rust instead. All three pass 0.25 as the fifth argument, where the casting
                // area layers use 0.5.
                string white = EParticleSpellColors.white.ToString();
                string cyan = EParticleSpellColors.cyan.ToString();
                #endregion
                #region generate particles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    // A height of 0.05 keeps this pair of rings almost flat on the ground, a
                    // quieter look than the casting effects.
                    GenerateAreaOfEffectType1(entityIn, white, 0.5f, 0.05f, 0.25f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, cyan, 0.5f, 0.05f, 0.25f, lifelength);
                }
                #endregion
            }

            //ESpellEffect LIGHTATTACK FIRE
            if (selectedspellIn.Equals(EParticleSpellEffects.castinglightattackfire.ToString()))
            {
                // The colour strings are built inside the gate here, so they are only created on
                // calls that actually draw.
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1ground
                    string red = EParticleSpellColors.red.ToString(); //Red
                    string orange = EParticleSpellColors.orange.ToString();
                    // The local named white holds whitesemitransparent and colours both horizontal
                    // rings below. The lightning and nature attacks build this string the same
                    // way.
                    string white = EParticleSpellColors.whitesemitransparent.ToString(); //White
                    GenerateAreaOfEffectType1(entityIn, red, 0.5f, 1.0f, 0.75f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, orange, 0.5f, 1.0f, 0.25f, lifelength);
                    #endregion
                    #region ring3horizontalring
                    // The two horizontal rings differ only in the third argument, 0.5 for Type1
                    // and 0.75 for Type2. The trailing 0.2 is shared by every casting attack
                    // branch in this method.
                    GenerateSingleRotatingRingType1(entityIn, white, 0.5f, 3, 0.5f, lifelength, 0.2f);
                    GenerateSingleRotatingRingType2(entityIn, white, 0.75f, 3, 0.5f, lifelength, 0.2f);
                    #endregion
                }
            }

            //ESpellEffect LIGHT ATTACK LIGHTNING
            if (selectedspellIn.Equals(EParticleSpellEffects.castinglightattacklightning.ToString()))
            {
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1ground
                    // The lightning attack is the fire attack with yellow in place of red. Orange,
                    // the ring colour and all the numbers are unchanged.
                    string yellow = EParticleSpellColors.yellow.ToString();
                    string orange = EParticleSpellColors.orange.ToString();
                    string white = EParticleSpellColors.whitesemitransparent.ToString(); //White
                    GenerateAreaOfEffectType1(entityIn, yellow, 0.5f, 1.0f, 0.75f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, orange, 0.5f, 1.0f, 0.25f, lifelength);
                    #endregion
                    #region ring3horizontalring
                    GenerateSingleRotatingRingType1(entityIn, white, 0.5f, 3, 0.5f, lifelength, 0.2f);
                    GenerateSingleRotatingRingType2(entityIn, white, 0.75f, 3, 0.5f, lifelength, 0.2f);
                    #endregion
                }
            }

            //ESpellEffect LIGHT ATTACK PLANTS
            if (selectedspellIn.Equals(EParticleSpellEffects.castinglightattacknature.ToString()))
            {
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1ground
                    // The nature attack uses dark green and semi-transparent green for the area
                    // pair. The semi-transparent white rings and all the numbers match the fire
                    // attack.
                    string darkgreen = EParticleSpellColors.darkgreen.ToString();
                    string greensemitransparent = EParticleSpellColors.greensemitransparent.ToString();
                    string white = EParticleSpellColors.whitesemitransparent.ToString(); //White
                    GenerateAreaOfEffectType1(entityIn, darkgreen, 0.5f, 1.0f, 0.75f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, greensemitransparent, 0.5f, 1.0f, 0.25f, lifelength);
                    #endregion
                    #region ring3horizontalring
                    GenerateSingleRotatingRingType1(entityIn, white, 0.5f, 3, 0.5f, lifelength, 0.2f);
                    GenerateSingleRotatingRingType2(entityIn, white, 0.75f, 3, 0.5f, lifelength, 0.2f);
                    #endregion
                }
            }

            //ESpellEffect NEUTRAL
            if (selectedspellIn.Equals(EParticleSpellEffects.castingneutral.ToString()))
            {
                string rainbow = EParticleSpellColors.rainbow.ToString();
                string teal = EParticleSpellColors.teal.ToString();
                string tealsemitransparent = EParticleSpellColors.tealsemitransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1top
                    GenerateAreaOfEffectType1(entityIn, rainbow, 0.5f, 0.25f, 0.5f, lifelength);
                    #endregion
                    #region ring2bottom
                    GenerateAreaOfEffectType2(entityIn, rainbow, 0.5f, 0.5f, 0.5f, lifelength);
                    #endregion
                    #region ring3vertical1
                    // teal colours the first vertical ring and its semi-transparent form colours
                    // the second, the same pairing castinglight makes with white.
                    GenerateRotatingRingType1(entityIn, teal, 0.3f, 5, 0.5f, lifelength);
                    #endregion
                    #region ring4vertical2
                    GenerateRotatingRingType2(entityIn, tealsemitransparent, 0.6f, 5, 0.35f, lifelength);
                    #endregion
                }
            }

            //ESpellEffect NEUTRALBUFF
            if (selectedspellIn.Equals(EParticleSpellEffects.castingneutralbuff.ToString()))
            {
                // The neutral buff is the light-buff set with the teal family in place of white.
                // The rainbow wisp layer stays, and tealsemitransparent and tealtransparent fill
                // the other three layers.
                string rainbow = EParticleSpellColors.rainbow.ToString();
                string tealsemitransparent = EParticleSpellColors.tealsemitransparent.ToString();
                string tealtransparent = EParticleSpellColors.tealtransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    //ring1 Azure Butterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType1(entityIn, rainbow, 0.3f, 2, 0.5f, lifelength);
                    //ring2 QuicksilverButterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType2(entityIn, tealsemitransparent, 0.3f, 2, 0.5f, lifelength);

                    //ring3ground Clear Circle
                    GenerateBottomRingTwinkleType1(entityIn, tealtransparent, 0.63f, 5, 0.5f, lifelength);
                    //ring4ground Quicksilver
                    GenerateBottomRingTwinkleType1(entityIn, tealsemitransparent, 0.63f, 5, 0.5f, lifelength);
                }
            }
            #region particleeffects NEUTRAL BUFF WATER (TYPE_1)
            #region type1
            if (selectedspellIn.Equals(EParticleSpellEffects.castingneutralbuffwater.ToString()))
            {
                // The water buff puts a blue area pair in front of the four neutral-buff layers.
                // The semi-transparent blue gets 0.75 as the fifth argument and the transparent
                // blue gets 0.25. The four layers after them use the same strings and numbers as
                // castingneutralbuff.
                string rainbow = EParticleSpellColors.rainbow.ToString();
                string bluesemitransparent = EParticleSpellColors.bluesemitransparent.ToString();
                string bluetransparent = EParticleSpellColors.bluetransparent.ToString();
                string tealsemitransparent = EParticleSpellColors.tealsemitransparent.ToString();
                string tealtransparent = EParticleSpellColors.tealtransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1top
                    GenerateAreaOfEffectType1(entityIn, bluesemitransparent, 0.5f, 1.0f, 0.75f, lifelength);
                    #endregion
                    #region ring2bottom
                    GenerateAreaOfEffectType2(entityIn, bluetransparent, 0.5f, 1.0f, 0.25f, lifelength);
                    #endregion
                    //ring1 Azure Butterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType1(entityIn, rainbow, 0.3f, 2, 0.5f, lifelength);
                    //ring2 QuicksilverButterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType2(entityIn, tealsemitransparent, 0.3f, 2, 0.5f, lifelength);

                    //ring3ground Clear Circle
                    GenerateBottomRingTwinkleType1(entityIn, tealtransparent, 0.63f, 5, 0.5f, lifelength);
                    //ring4ground Quicksilver
                    GenerateBottomRingTwinkleType1(entityIn, tealsemitransparent, 0.63f, 5, 0.5f, lifelength);
                }
            }
            #endregion
            #endregion
            //ESpellEffect NEUTRALBUFF EARTH
            if (selectedspellIn.Equals(EParticleSpellEffects.castingneutralbuffearth.ToString()))
            {
                // The earth buff repeats the water layout with dark brown in place of blue.
                // Semi-transparent dark brown takes 0.75, opaque dark brown takes 0.25, and the
                // same four teal and rainbow layers follow.
                string rainbow = EParticleSpellColors.rainbow.ToString();
                string darkbrownsemitransparent = EParticleSpellColors.darkbrownsemitransparent.ToString();
                string darkbrown = EParticleSpellColors.darkbrown.ToString();
                string tealsemitransparent = EParticleSpellColors.tealsemitransparent.ToString();
                string tealtransparent = EParticleSpellColors.tealtransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1top
                    GenerateAreaOfEffectType1(entityIn, darkbrownsemitransparent, 0.5f, 1.0f, 0.75f, lifelength);
                    #endregion
                    #region ring2bottom
                    GenerateAreaOfEffectType2(entityIn, darkbrown, 0.5f, 1.0f, 0.25f, lifelength);
                    #endregion
                    //ring1 Azure Butterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType1(entityIn, rainbow, 0.3f, 2, 0.5f, lifelength);
                    //ring2 QuicksilverButterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType2(entityIn, tealsemitransparent, 0.3f, 2, 0.5f, lifelength);

                    //ring3ground Clear Circle
                    GenerateBottomRingTwinkleType1(entityIn, tealtransparent, 0.63f, 5, 0.5f, lifelength);
                    //ring4ground Quicksilver
                    GenerateBottomRingTwinkleType1(entityIn, tealsemitransparent, 0.63f, 5, 0.5f, lifelength);
                }
            }

            //ESpellEffect NEUTRAL
            if (selectedspellIn.Equals(EParticleSpellEffects.neutral.ToString()))
            {
                string white1 = EParticleSpellColors.white.ToString();
                string teal = EParticleSpellColors.teal.ToString();
                string cyan = EParticleSpellColors.cyan.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1Type1
                    GenerateRotatingRingMoveUpType1(entityIn, white1, 0.3f, 5, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, cyan, 0.6f, 5, 0.35f, lifelength, 0.1f);
                    GenerateRotatingRingType1(entityIn, white1, 0.3f, 5, 0.5f, lifelength);
                    GenerateRotatingRingType2(entityIn, teal, 0.6f, 5, 0.35f, lifelength);
                    GenerateAreaOfEffectType1(entityIn, white1, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, cyan, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateBottomBurstType1(entityIn, teal, 0.75f, 5.05f, 0.5f, lifelength);
                    #endregion
                }
            }

            //ESpellEffect NEUTRALBUFF BUFF
            if (selectedspellIn.Equals(EParticleSpellEffects.neutralbuff.ToString()))
            {
                string white1 = EParticleSpellColors.white.ToString();
                string teal = EParticleSpellColors.teal.ToString();
                string cyan = EParticleSpellColors.cyan.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1Type1
                    GenerateRotatingRingMoveUpType1(entityIn, white1, 0.3f, 5, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, cyan, 0.6f, 5, 0.35f, lifelength, 0.1f);
                    GenerateRotatingRingType1(entityIn, white1, 0.3f, 5, 0.5f, lifelength);
                    GenerateRotatingRingType2(entityIn, teal, 0.6f, 5, 0.35f, lifelength);
                    GenerateAreaOfEffectType1(entityIn, white1, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, cyan, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateBottomBurstType1(entityIn, teal, 0.75f, 5.05f, 0.5f, lifelength);
                    #endregion
                }
            }

            //ESpellEffect NEUTRALBUFF EFFECT
            if (selectedspellIn.Equals(EParticleSpellEffects.neutralbuffeffect.ToString()))
            {
                #region varibles
                string white = EParticleSpellColors.white.ToString();
                string cyan = EParticleSpellColors.cyan.ToString();
                #endregion
                #region generate particles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    GenerateAreaOfEffectType1(entityIn, white, 0.5f, 0.05f, 0.25f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, cyan, 0.5f, 0.05f, 0.25f, lifelength);
                }
                #endregion
            }

            //ESpellEffect NEUTRALATTACK RUST
            if (selectedspellIn.Equals(EParticleSpellEffects.castingneutralattackrust.ToString()))
            {
                // entitypos and rand are set here but not read by any call in this branch.
                var entitypos = entityIn.Pos;
                var rand = entityIn.Api.World.Rand;
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1ground
                    // The variable name does not match the value. The colour actually passed is
                    // rainbow.
                    string greenyellow = EParticleSpellColors.rainbow.ToString();

                    // These forward rings take the same arguments as the reverse pair below,
                    // including the 0.5 / 0.75 split in the third argument. Only the helper called
                    // separates each forward ring from its reverse partner.
                    GenerateSingleRotatingRingType1(entityIn, greenyellow, 0.5f, 3, 0.5f, lifelength, 0.2f);
                    GenerateSingleRotatingRingType2(entityIn, greenyellow, 0.75f, 3, 0.5f, lifelength, 0.2f);

                    // Forward and reverse rotating rings with the same sizes are drawn together,
                    // so the two turn against each other.
                    GenerateSingleReverseRotatingRingType1(entityIn, greenyellow, 0.5f, 3, 0.5f, lifelength, 0.2f);
                    GenerateSingleReverseRotatingRingType2(entityIn, greenyellow, 0.75f, 3, 0.5f, lifelength, 0.2f);

                    string rust = EParticleSpellColors.brown.ToString(); //Brown
                    string rustsemitransparent = EParticleSpellColors.brownsemitransparent.ToString(); //Brown    

                    // The three area layers climb from height 1 to 2 to 4.
                    GenerateAreaOfEffectType1(entityIn, rust, 0.5f, 1f, 0.25f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, rustsemitransparent, 0.5f, 2f, 0.5f, lifelength);
                    // The Type3 layer reuses the opaque brown from Type1, so the middle layer is
                    // the only semi-transparent one of the three.
                    GenerateAreaOfEffectType3(entityIn, rust, 0.5f, 4f, 0.5f, lifelength);
                    #endregion
                }
            }
            #region particleeffects COMMON WATER ATTACK
            if (selectedspellIn.Equals(EParticleSpellEffects.castingneutralattackwater.ToString()))
            {
                // The water attack follows the common attack shape: a blue area pair, then two
                // semi-transparent teal horizontal rings. Unlike the water buff, it gives 0.75 to
                // the transparent blue and 0.25 to the semi-transparent blue.
                string bluetransparent = EParticleSpellColors.bluetransparent.ToString();
                string bluesemitransparent = EParticleSpellColors.bluesemitransparent.ToString();

                string tealsemitransparent = EParticleSpellColors.tealsemitransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    GenerateAreaOfEffectType1(entityIn, bluetransparent, 0.5f, 1f, 0.75f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, bluesemitransparent, 0.5f, 1f, 0.25f, lifelength);

                    GenerateSingleRotatingRingType1(entityIn, tealsemitransparent, 0.5f, 3, 0.5f, lifelength, 0.2f);
                    GenerateSingleRotatingRingType2(entityIn, tealsemitransparent, 0.75f, 3, 0.5f, lifelength, 0.2f);
                }
            }
            #endregion
            //ESpellEffect NEUTRAL ATTACK EARTH
            if (selectedspellIn.Equals(EParticleSpellEffects.castingneutralattackearth.ToString()))
            {
                // The earth attack differs from the water attack only in its dark-brown area pair.
                // The teal rings and every number are the same.
                string darkbrown = EParticleSpellColors.darkbrown.ToString();
                string darkbrownsemitransparent = EParticleSpellColors.darkbrownsemitransparent.ToString();

                string tealsemitransparent = EParticleSpellColors.tealsemitransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    GenerateAreaOfEffectType1(entityIn, darkbrown, 0.5f, 1f, 0.75f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, darkbrownsemitransparent, 0.5f, 1f, 0.25f, lifelength);

                    GenerateSingleRotatingRingType1(entityIn, tealsemitransparent, 0.5f, 3, 0.5f, lifelength, 0.2f);
                    GenerateSingleRotatingRingType2(entityIn, tealsemitransparent, 0.75f, 3, 0.5f, lifelength, 0.2f);
                }
            }

            //ESpellEffect DARK
            if (selectedspellIn.Equals(EParticleSpellEffects.castingdark.ToString()))
            {
                // black and blacksemitransparent hold the same colour, so both wisp layers and the
                // last ground ring share one colour.
                string black = EParticleSpellColors.blacksemitransparent.ToString();
                string blacksemitransparent = EParticleSpellColors.blacksemitransparent.ToString();
                string blacktransparent = EParticleSpellColors.blacktransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    //ring1 Azure Butterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType1(entityIn, black, 0.3f, 2, 0.5f, lifelength);
                    //ring2 QuicksilverButterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType2(entityIn, black, 0.3f, 2, 0.5f, lifelength);

                    //ring3ground Clear Circle
                    GenerateBottomRingTwinkleType1(entityIn, blacktransparent, 0.63f, 5, 0.5f, lifelength);
                    //ring4ground Quicksilver
                    GenerateBottomRingTwinkleType1(entityIn, blacksemitransparent, 0.63f, 5, 0.5f, lifelength);
                }
            }
            //ESpellEffect DARKBUFF
            if (selectedspellIn.Equals(EParticleSpellEffects.castingdarkbuff.ToString()))
            {
                // The dark buff keeps the rainbow wisp layer that castingdark replaces with black.
                // The semi-transparent black, transparent black and semi-transparent black layers
                // after it match castingdark.
                string rainbow = EParticleSpellColors.rainbow.ToString();
                string blacksemitransparent = EParticleSpellColors.blacksemitransparent.ToString();
                string blacktransparent = EParticleSpellColors.blacktransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    //ring1 Azure Butterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType1(entityIn, rainbow, 0.3f, 2, 0.5f, lifelength);
                    //ring2 QuicksilverButterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType2(entityIn, blacksemitransparent, 0.3f, 2, 0.5f, lifelength);

                    //ring3ground Clear Circle
                    GenerateBottomRingTwinkleType1(entityIn, blacktransparent, 0.63f, 5, 0.5f, lifelength);
                    //ring4ground Quicksilver
                    GenerateBottomRingTwinkleType1(entityIn, blacksemitransparent, 0.63f, 5, 0.5f, lifelength);
                }
            }
            #region particleeffects DARK BUFF WIND (TYPE_1)
            #region type1
            if (selectedspellIn.Equals(EParticleSpellEffects.castingdarkbuffwind.ToString()))
            {
                // black and blacksemitransparent both hold the semi-transparent black name. The
                // second wisp layer takes blacksemitransparent and the last ground ring takes
                // black, so those two layers end up the same colour.
                string rainbow = EParticleSpellColors.rainbow.ToString();
                string black = EParticleSpellColors.blacksemitransparent.ToString();
                string whitesemitransparent = EParticleSpellColors.whitesemitransparent.ToString();
                string whitetransparent = EParticleSpellColors.whitetransparent.ToString();
                string blacksemitransparent = EParticleSpellColors.blacksemitransparent.ToString();
                string blacktransparenttwo = EParticleSpellColors.blacktransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1top
                    GenerateAreaOfEffectType1(entityIn, whitesemitransparent, 0.5f, 1.0f, 0.75f, lifelength);
                    #endregion
                    #region ring2bottom
                    GenerateAreaOfEffectType2(entityIn, whitetransparent, 0.5f, 1.0f, 0.25f, lifelength);
                    #endregion
                    //ring1 Azure Butterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType1(entityIn, rainbow, 0.3f, 2, 0.5f, lifelength);
                    //ring2 QuicksilverButterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType2(entityIn, blacksemitransparent, 0.3f, 2, 0.5f, lifelength);

                    //ring3ground Clear Circle
                    GenerateBottomRingTwinkleType1(entityIn, blacktransparenttwo, 0.63f, 5, 0.5f, lifelength);
                    //ring4ground Quicksilver
                    GenerateBottomRingTwinkleType1(entityIn, black, 0.63f, 5, 0.5f, lifelength);
                }
            }
            #endregion
            #endregion
            //ESpellEffect DARKBUFF FROST
            if (selectedspellIn.Equals(EParticleSpellEffects.castingdarkbufffrost.ToString()))
            {
                // The frost buff uses a cyan area pair where the wind buff uses white. Its wisp
                // and ground layers carry the same colours as the dark buff.
                string rainbow = EParticleSpellColors.rainbow.ToString();
                string cyansemitransparent = EParticleSpellColors.cyansemitransparent.ToString();
                string cyantransparent = EParticleSpellColors.cyantransparent.ToString();
                string blacksemitransparent = EParticleSpellColors.blacksemitransparent.ToString();
                string blacktransparenttwo = EParticleSpellColors.blacktransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1top
                    GenerateAreaOfEffectType1(entityIn, cyansemitransparent, 0.5f, 1.0f, 0.75f, lifelength);
                    #endregion
                    #region ring2bottom
                    GenerateAreaOfEffectType2(entityIn, cyantransparent, 0.5f, 1.0f, 0.25f, lifelength);
                    #endregion
                    //ring1 Azure Butterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType1(entityIn, rainbow, 0.3f, 2, 0.5f, lifelength);
                    //ring2 QuicksilverButterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType2(entityIn, blacksemitransparent, 0.3f, 2, 0.5f, lifelength);
                    //ring3ground unilluminate
                    GenerateBottomRingTwinkleType1(entityIn, blacktransparenttwo, 0.63f, 5, 0.5f, lifelength);
                    //ring4ground Darkness
                    GenerateBottomRingTwinkleType1(entityIn, blacksemitransparent, 0.63f, 5, 0.5f, lifelength);
                }
            }
            #region particleeffects DARK ARCANE (TYPE_1)
            //ESpellEffect DARKBUFF arcane
            if (selectedspellIn.Equals(EParticleSpellEffects.castingdarkbuffarcane.ToString()))
            {
                // The arcane buff repeats the frost branch with a purple area pair. All the
                // numbers and the four layers that follow are unchanged.
                string rainbow = EParticleSpellColors.rainbow.ToString();
                string purplesemitransparent = EParticleSpellColors.purplesemitransparent.ToString();
                string purpletransparent = EParticleSpellColors.purpletransparent.ToString();
                string blacksemitransparent = EParticleSpellColors.blacksemitransparent.ToString();
                string blacktransparenttwo = EParticleSpellColors.blacktransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1top
                    GenerateAreaOfEffectType1(entityIn, purplesemitransparent, 0.5f, 1.0f, 0.75f, lifelength);
                    #endregion
                    #region ring2bottom
                    GenerateAreaOfEffectType2(entityIn, purpletransparent, 0.5f, 1.0f, 0.25f, lifelength);
                    #endregion

                    //ring1 Azure Butterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType1(entityIn, rainbow, 0.3f, 2, 0.5f, lifelength);
                    //ring2 QuicksilverButterflies around light source
                    GenerateAreaOfEffectSuspendedWispsType2(entityIn, blacksemitransparent, 0.3f, 2, 0.5f, lifelength);

                    //ring3ground Clear Circle
                    GenerateBottomRingTwinkleType1(entityIn, blacktransparenttwo, 0.63f, 5, 0.5f, lifelength);
                    //ring4ground Quicksilver
                    GenerateBottomRingTwinkleType1(entityIn, blacksemitransparent, 0.63f, 5, 0.5f, lifelength);
                }
            }
            #endregion
            //ESpellEffect DARK EFFECT
            if (selectedspellIn.Equals(EParticleSpellEffects.dark.ToString()))
            {
                string white = EParticleSpellColors.white.ToString();
                string cyan = EParticleSpellColors.cyan.ToString();
                string teal = EParticleSpellColors.teal.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    GenerateRotatingRingMoveUpType1(entityIn, white, 0.3f, 5, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, cyan, 0.6f, 5, 0.35f, lifelength, 0.1f);
                    GenerateRotatingRingType1(entityIn, white, 0.3f, 5, 0.5f, lifelength);
                    GenerateRotatingRingType2(entityIn, teal, 0.6f, 5, 0.35f, lifelength);
                    GenerateAreaOfEffectType1(entityIn, white, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, cyan, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateBottomBurstType1(entityIn, teal, 0.75f, 5.05f, 0.5f, lifelength);
                }
            }
            #region particleeffects  DARKBUFF EFFECT (TYPE_2)
            //ESpellEffect DARKBUFF
            if (selectedspellIn.Equals(EParticleSpellEffects.darkbuff.ToString()))
            {
                string white = EParticleSpellColors.white.ToString();
                string cyan = EParticleSpellColors.cyan.ToString();
                string teal = EParticleSpellColors.teal.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring2Type1 DARKBUFF EFFECT
                    GenerateRotatingRingMoveUpType1(entityIn, white, 0.3f, 5, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, cyan, 0.6f, 5, 0.35f, lifelength, 0.1f);
                    GenerateRotatingRingType1(entityIn, white, 0.3f, 5, 0.5f, lifelength);
                    GenerateRotatingRingType2(entityIn, teal, 0.6f, 5, 0.35f, lifelength);
                    GenerateAreaOfEffectType1(entityIn, white, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, cyan, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateBottomBurstType1(entityIn, teal, 0.75f, 5.05f, 0.5f, lifelength);
                    #endregion
                }
            }

            //ESpellEffect DARKBUFF EFFECT
            if (selectedspellIn.Equals(EParticleSpellEffects.darkbuffeffect.ToString()))
            {
                string purple = EParticleSpellColors.purple.ToString();
                string darkrust = EParticleSpellColors.darkrust.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring2Type1 DARKBUFF EFFECT
                    GenerateAreaOfEffectType1(entityIn, purple, 0.5f, 0.05f, 0.25f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, darkrust, 0.5f, 0.05f, 0.25f, lifelength);
                    #endregion
                }
            }
            #endregion
            #region particleeffects DARK ATTACK WIND (TYPE_1)
            //ESpellEffect DARKATTACK wind
            if (selectedspellIn.Equals(EParticleSpellEffects.castingdarkattackwind.ToString()))
            {
                // The dark attacks put their element colour on the area pair and set both
                // horizontal rings to semi-transparent black. Frost and arcane below follow this
                // pattern with cyan and purple pairs.
                string whitesemitransparent = EParticleSpellColors.whitesemitransparent.ToString();
                string whitetransparent = EParticleSpellColors.whitetransparent.ToString();
                string blacksemitransparent = EParticleSpellColors.blacksemitransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1top
                    GenerateAreaOfEffectType1(entityIn, whitesemitransparent, 0.5f, 1.0f, 0.75f, lifelength);
                    #endregion
                    #region ring2bottom
                    GenerateAreaOfEffectType2(entityIn, whitetransparent, 0.5f, 1.0f, 0.25f, lifelength);
                    #endregion
                    #region horizontalRings
                    GenerateSingleRotatingRingType1(entityIn, blacksemitransparent, 0.5f, 3, 0.5f, lifelength, 0.2f);
                    GenerateSingleRotatingRingType2(entityIn, blacksemitransparent, 0.75f, 3, 0.5f, lifelength, 0.2f);
                    #endregion
                }
            }
            #endregion
            //ESpellEffect DARKATTACK FROST
            if (selectedspellIn.Equals(EParticleSpellEffects.castingdarkattackfrost.ToString()))
            {
                // The frost attack uses semi-transparent cyan at 0.75 and transparent cyan at
                // 0.25, the same pairing as the frost buff's area layers.
                string cyansemitransparent = EParticleSpellColors.cyansemitransparent.ToString();
                string cyantransparent = EParticleSpellColors.cyantransparent.ToString();
                string blacksemitransparent = EParticleSpellColors.blacksemitransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1top
                    GenerateAreaOfEffectType1(entityIn, cyansemitransparent, 0.5f, 1.0f, 0.75f, lifelength);
                    #endregion
                    #region ring2bottom
                    GenerateAreaOfEffectType2(entityIn, cyantransparent, 0.5f, 1.0f, 0.25f, lifelength);
                    #endregion
                    #region horizontalRings
                    GenerateSingleRotatingRingType1(entityIn, blacksemitransparent, 0.5f, 3, 0.5f, lifelength, 0.2f);
                    GenerateSingleRotatingRingType2(entityIn, blacksemitransparent, 0.75f, 3, 0.5f, lifelength, 0.2f);
                    #endregion
                }
            }

            //ESpellEffect DARKATTACK arcane
            if (selectedspellIn.Equals(EParticleSpellEffects.castingdarkattackarcane.ToString()))
            {
                // The purple pair matches the arcane buff's: semi-transparent at 0.75 and
                // transparent at 0.25.
                string purplesemitransparent = EParticleSpellColors.purplesemitransparent.ToString();
                string purpletransparent = EParticleSpellColors.purpletransparent.ToString();
                string blacksemitransparent = EParticleSpellColors.blacksemitransparent.ToString();
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    #region ring1top
                    GenerateAreaOfEffectType1(entityIn, purplesemitransparent, 0.5f, 1.0f, 0.75f, lifelength);
                    #endregion
                    #region ring2bottom
                    GenerateAreaOfEffectType2(entityIn, purpletransparent, 0.5f, 1.0f, 0.25f, lifelength);
                    #endregion
                    #region horizontalRings
                    GenerateSingleRotatingRingType1(entityIn, blacksemitransparent, 0.5f, 3, 0.5f, lifelength, 0.2f);
                    GenerateSingleRotatingRingType2(entityIn, blacksemitransparent, 0.75f, 3, 0.5f, lifelength, 0.2f);
                    #endregion
                }
            }

            #region particleeffects SUMMON ESCAPE Nexus Dark
            // This portal burst has no final or random gate, so it spawns on every call for this
            // name.
            if (selectedspellIn.Equals(ESpellNames.summonportal1.ToString()))
            {
                // A new Random is created on every call and drives only the three velocity
                // components below. The base position is the entity position, and no random offset
                // is set here.
                var rand = new Random();
                particleNexusDarkProcessing.BasePos.Set(entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z);
                // Each velocity component is (NextDouble() - 0.5) * 7, which lies in [-3.5, 3.5).
                particleNexusDarkProcessing.AddVelocity.Set((float)(rand.NextDouble() - 0.5) * 7f, (float)(rand.NextDouble() - 0.5) * 7f, (float)(rand.NextDouble() - 0.5) * 7f);
                // QuantityMul and LifeLengthModifier are written on every call, so the burst
                // always spawns with 1 and 0.7, however another effect left this shared emitter.
                particleNexusDarkProcessing.QuantityMul = 1f;
                particleNexusDarkProcessing.LifeLengthModifier = 0.7f;
                // The innate-element flag is set on every call, because this shared emitter may
                // have been changed by another effect.
                particleNexusDarkProcessing.IsElementInnate = true;
                worldIn.SpawnParticles(particleNexusDarkProcessing);
            }
            #endregion

            #region particleeffects TRANSMUTATION LEVEL 1&2&3
            // The transmutation spells have no random gate either, so their seven layers draw on
            // every call.
            if (selectedspellIn.Equals(ESpellNames.transmutation1.ToString()) || selectedspellIn.Equals(ESpellNames.transmutation2.ToString()) || selectedspellIn.Equals(ESpellNames.transmutation3.ToString()))
            {
                // The spell form of transmutation draws the seven-call set used by the light and
                // neutral effects, with three changes: green and dark green, a fourth argument of
                // 1f instead of 5, and a 1.05 burst. flashheal, regeneration and dispel reuse
                // these numbers.
                string green = EParticleSpellColors.green.ToString();
                string darkgreen = EParticleSpellColors.darkgreen.ToString();
                GenerateRotatingRingMoveUpType1(entityIn, green, 0.3f, 1f, 0.5f, lifelength, 0.1f);
                GenerateRotatingRingMoveUpType2(entityIn, darkgreen, 0.6f, 1f, 0.35f, lifelength, 0.1f);
                GenerateRotatingRingType1(entityIn, green, 0.3f, 1f, 0.5f, lifelength);
                GenerateRotatingRingType2(entityIn, darkgreen, 0.6f, 1f, 0.35f, lifelength);
                GenerateAreaOfEffectType1(entityIn, green, 0.5f, 0.25f, 0.5f, lifelength);
                GenerateAreaOfEffectType2(entityIn, darkgreen, 0.5f, 0.5f, 0.5f, lifelength);
                GenerateBottomBurstType1(entityIn, darkgreen, 0.75f, 1.05f, 0.5f, lifelength);
            }
            #endregion

            #region particleeffects TEMPORAL TOUCH LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.temporaltouch1.ToString()) || selectedspellIn.Equals(ESpellNames.temporaltouch2.ToString()) || selectedspellIn.Equals(ESpellNames.temporaltouch3.ToString()))
            {
                // Vintage Story's ColorUtil.ToRgba takes alpha first, so R sets opacity in
                // 100..199. The next three values fill the colour channels. Example: G = 0, B = 0,
                // A = 0 gives channels 20, 80 and 100.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 125); int B = new Random().Next(0, 125); int A = new Random().Next(0, 125);
                // rand, the world generator, supplies the velocities, and the colour comes from
                // the Random values above. Those values are drawn once per call, so both particles
                // in the loop share one colour and differ only in velocity.
                var rand = entityIn.World.Rand;
                // Two particles are spawned per call, one per loop pass, and each gets its own
                // random velocities.
                for (int i = 0; i < 2; i++)
                {
                    // minPos equals maxPos, so every particle starts at the single point (0.25,
                    // -0.5, 0.25) from the entity. Each velocity axis is (NextDouble() - 0.5) *
                    // 10.5, which is in [-5.25, 5.25).
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 20 + G, 80 + B, 100 + A), minPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.1f, gravityEffect: 0f, minSize: 1.75f);
                }
            }
            #endregion

            #region particleeffects FIRE TOUCH LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.firetouch1.ToString()) || selectedspellIn.Equals(ESpellNames.firetouch2.ToString()) || selectedspellIn.Equals(ESpellNames.firetouch3.ToString()))
            {
                // The fire touch pins the second channel at 200..224. The next channel uses B with
                // no offset and the last uses A directly.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 25); int B = new Random().Next(0, 125); int A = new Random().Next(0, 25);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 2; i++)
                {
                    // Worked colour: R = 150, G = 10, B = 60 and A = 5 give alpha 150 and channels
                    // 210, 60 and 5. The first channel never drops below 200, so it always
                    // outweighs the other two.
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 200 + G, B, A), minPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.1f, gravityEffect: 0f, minSize: 1.75f);
                }
            }
            #endregion

            #region particleeffects WATER TOUCH LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.watertouch1.ToString()) || selectedspellIn.Equals(ESpellNames.watertouch2.ToString()) || selectedspellIn.Equals(ESpellNames.watertouch3.ToString()))
            {
                // Water touch channels land in 20..39, 50..69 and 150..249. The third channel
                // always leads and carries most of the variation.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 20); int B = new Random().Next(0, 20); int A = new Random().Next(0, 100);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 2; i++)
                {
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 20 + G, 50 + B, 150 + A), minPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.1f, gravityEffect: 0f, minSize: 1.75f);
                }
            }
            #endregion

            #region particleeffects WIND TOUCH LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.windtouch1.ToString()) || selectedspellIn.Equals(ESpellNames.windtouch2.ToString()) || selectedspellIn.Equals(ESpellNames.windtouch3.ToString()))
            {
                // The wind touch adds one G value to all three colour channels, so the result is
                // always a grey between 200 and 219.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 20);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 2; i++)
                {
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 200 + G, 200 + G, 200 + G), minPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.1f, gravityEffect: 0f, minSize: 1.75f);
                }
            }
            #endregion

            #region particleeffects EARTH TOUCH LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.earthtouch1.ToString()) || selectedspellIn.Equals(ESpellNames.earthtouch2.ToString()) || selectedspellIn.Equals(ESpellNames.earthtouch3.ToString()))
            {
                // Earth touch channels fall in 150..169, 100..119 and 50..69. Every offset is
                // below 20, so the colour stays in a narrow band and the first channel is always
                // the largest.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 20); int B = new Random().Next(0, 20); int A = new Random().Next(0, 20);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 2; i++)
                {
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 150 + G, 100 + (B), 50 + (A)), minPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.1f, gravityEffect: 0f, minSize: 1.75f);
                }
            }
            #endregion

            #region particleeffects LIGHTNING TOUCH LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.lightningtouch1.ToString()) || selectedspellIn.Equals(ESpellNames.lightningtouch2.ToString()) || selectedspellIn.Equals(ESpellNames.lightningtouch3.ToString()))
            {
                // Next(0, 2) gives 0 or 1, so the last colour channel here is always 0 or 1.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 50); int B = new Random().Next(0, 50); int A = new Random().Next(0, 2);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 2; i++)
                {
                    // The first two channels each span 150..199 and the third is 0 or 1, so every
                    // particle is a yellowish mix with almost no blue.
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 150 + (G), 150 + (B), (A)), minPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.1f, gravityEffect: 0f, minSize: 1.75f);
                }
            }
            #endregion

            #region particleeffects FROST TOUCH LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.frosttouch1.ToString()) || selectedspellIn.Equals(ESpellNames.frosttouch2.ToString()) || selectedspellIn.Equals(ESpellNames.frosttouch3.ToString()))
            {
                // Despite its name, A feeds the last colour channel, not alpha; alpha is R. Frost
                // channels land in 80..99, 180..199 and 220..239.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 20); int B = new Random().Next(0, 20); int A = new Random().Next(0, 20);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 2; i++)
                {
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 80 + (G), 180 + (B), 220 + (A)), minPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.1f, gravityEffect: 0f, minSize: 1.75f);
                }
            }
            #endregion

            #region particleeffects NATURE TOUCH LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.naturetouch1.ToString()) || selectedspellIn.Equals(ESpellNames.naturetouch2.ToString()) || selectedspellIn.Equals(ESpellNames.naturetouch3.ToString()))
            {
                // B spans 0..99 and feeds the middle channel, so that channel ranges over 100..199
                // while the other two stay within 50..69.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 20); int B = new Random().Next(0, 100); int A = new Random().Next(0, 20);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 2; i++)
                {
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 50 + (G), 100 + (B), 50 + (A)), minPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.1f, gravityEffect: 0f, minSize: 1.75f);
                }
            }
            #endregion

            #region particleeffects ARCANE TOUCH LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.arcanetouch1.ToString()) || selectedspellIn.Equals(ESpellNames.arcanetouch2.ToString()) || selectedspellIn.Equals(ESpellNames.arcanetouch3.ToString()))
            {
                // Arcane touch channels land in 100..149, 20..69 and 100..199, so the middle
                // channel always sits well below the third.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 50); int B = new Random().Next(0, 50); int A = new Random().Next(0, 100);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 2; i++)
                {
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 100 + G, 20 + B, 100 + A), minPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.1f, gravityEffect: 0f, minSize: 1.75f);
                }
            }
            #endregion

            #region particleeffects SHOCK WAVE TOUCH LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.shockwave1.ToString()))
            {
                // Next(1, 150) and Next(1, 50) exclude 0, so the channels start at 51 and 1 rather
                // than 50 and 0.
                int R = new Random().Next(100, 200); int G = new Random().Next(1, 150); int B = new Random().Next(1, 50);
                // The shock wave sets the first colour channel at 250 and the last at 0, so only
                // the middle channel varies, from 51 to 199 as 50 + G. Alpha is R, in 100..199.
                var rand = entityIn.World.Rand;
                // Twenty single particles go out per call, far more than the touch spells spawn.
                for (int i = 0; i < 20; i++)
                {
                    // Positions are spread over a 1 x 0.3 x 1 box just above the feet. Velocity
                    // runs from -12 to 12 horizontally and -2 to 2 vertically, so the burst stays
                    // low and flat.
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 250, 50 + G, 0), minPos: entityIn.Pos.XYZ.AddCopy(-0.5f, 0.05f, -0.5f), maxPos: entityIn.Pos.XYZ.AddCopy(0.5f, 0.35f, 0.5f), minVelocity: new Vec3f(-12, -2f, -12), maxVelocity: new Vec3f(12, 2f, 12), lifeLength: 0.1f, gravityEffect: 0f, minSize: 0.5f);
                }
            }
            #endregion

            #region particleeffects BARRIER TOUCH LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.barrier1.ToString()))
            {
                // The local named rainbow holds the semi-transparent rainbow. Like most spell-name
                // branches from transmutation onward, barrier has no final or random gate, so both
                // reverse rings draw on every call.
                string rainbow = EParticleSpellColors.rainbowsemitransparent.ToString();
                // The reverse rings get a 0.75 final argument, where the attack rings get 0.2.
                GenerateSingleReverseRotatingRingType1(entityIn, rainbow, 0.75f, 1f, 0.15f, lifelength, 0.75f);
                GenerateSingleReverseRotatingRingType2(entityIn, rainbow, 0.75f, 1f, 0.15f, lifelength, 0.75f);
            }
            #endregion

            #region particleeffects NEUTRAL TOUCH LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.daze1.ToString()))
            {
                string white = EParticleSpellColors.white.ToString(); //White
                string orange = EParticleSpellColors.orange.ToString();
                // Daze draws a white and an orange area layer with 0.5, 1 and 0.5. Root, fear and
                // ignite below use the same call shape with other colours, and none of them has a
                // gate.
                GenerateAreaOfEffectType1(entityIn, white, 0.5f, 1f, 0.5f, lifelength);
                GenerateAreaOfEffectType2(entityIn, orange, 0.5f, 1f, 0.5f, lifelength);
            }
            #endregion

            #region particleeffects ROOT LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.root1.ToString()))
            {
                // The variable names do not describe these values. The colours passed are cyan
                // semi-transparent and green transparent.
                string beigegreen = EParticleSpellColors.cyansemitransparent.ToString();
                string beigegreensemitransparent = EParticleSpellColors.greentransparent.ToString();
                GenerateAreaOfEffectType1(entityIn, beigegreen, 0.5f, 1f, 0.5f, lifelength);
                GenerateAreaOfEffectType2(entityIn, beigegreensemitransparent, 0.5f, 1f, 0.5f, lifelength);
            }
            #endregion

            #region particleeffects REDSEMITRANSPARENT AREA FEAR LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.fear1.ToString()))
            {
                // red holds the transparent red and red2 holds black, so the fear pair combines a
                // transparent red Type1 layer with a black Type2 layer.
                string red = EParticleSpellColors.redtransparent.ToString(); //Red
                string red2 = EParticleSpellColors.black.ToString();
                GenerateAreaOfEffectType1(entityIn, red, 0.5f, 1f, 0.5f, lifelength);
                GenerateAreaOfEffectType2(entityIn, red2, 0.5f, 1f, 0.5f, lifelength);
            }
            #endregion

            #region resist element One-Upgrade
            // Both levels of every resist spell draw the same pair of rings, with size 0.5, count
            // 1.5 and a final value of 0.5. Only the colours differ between elements.
            if (selectedspellIn.Equals(ESpellNames.resistelements1.ToString()) || selectedspellIn.Equals(ESpellNames.resistelements2.ToString()))
            {
                string rainbow = EParticleSpellColors.darkrainbow.ToString();
                string rainbow2 = EParticleSpellColors.rainbow.ToString();
                GenerateSingleRotatingRingType1(entityIn, rainbow, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
                GenerateSingleRotatingRingType2(entityIn, rainbow2, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
            }
            #endregion
            #region resist fire One-Upgrade
            if (selectedspellIn.Equals(ESpellNames.resistfire1.ToString()) || selectedspellIn.Equals(ESpellNames.resistfire2.ToString()))
            {
                string fire = EParticleSpellColors.yellow.ToString();
                string fire2 = EParticleSpellColors.red.ToString(); //Red
                GenerateSingleRotatingRingType1(entityIn, fire, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
                GenerateSingleRotatingRingType2(entityIn, fire2, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
            }
            #endregion
            #region resist water One-Upgrade
            if (selectedspellIn.Equals(ESpellNames.resistwater1.ToString()) || selectedspellIn.Equals(ESpellNames.resistwater2.ToString()))
            {
                string water = EParticleSpellColors.teal.ToString();
                string water2 = EParticleSpellColors.blue.ToString();
                GenerateSingleRotatingRingType1(entityIn, water, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
                GenerateSingleRotatingRingType2(entityIn, water2, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
            }
            #endregion
            #region resist air One-Upgrade
            if (selectedspellIn.Equals(ESpellNames.resistwind1.ToString()) || selectedspellIn.Equals(ESpellNames.resistwind2.ToString()))
            {
                // White and light grey make the wind resist the only pair here with no hue.
                string wind = EParticleSpellColors.white.ToString();
                string wind2 = EParticleSpellColors.lightgray.ToString();
                GenerateSingleRotatingRingType1(entityIn, wind, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
                GenerateSingleRotatingRingType2(entityIn, wind2, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
            }
            #endregion
            #region resist earth One-Upgrade
            if (selectedspellIn.Equals(ESpellNames.resistearth1.ToString()) || selectedspellIn.Equals(ESpellNames.resistearth2.ToString()))
            {
                // Earth puts the semi-transparent brown on Type1 and the opaque brown on Type2.
                string earth = EParticleSpellColors.brownsemitransparent.ToString();
                string earth2 = EParticleSpellColors.brown.ToString();
                GenerateSingleRotatingRingType1(entityIn, earth, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
                GenerateSingleRotatingRingType2(entityIn, earth2, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
            }
            #endregion
            #region resist lightning One-Upgrade
            if (selectedspellIn.Equals(ESpellNames.resistlightning1.ToString()) || selectedspellIn.Equals(ESpellNames.resistlightning2.ToString()))
            {
                // Lightning uses yellow as the fire resist does, but on Type2. It puts orange on
                // Type1, where fire has yellow.
                string lightning = EParticleSpellColors.orange.ToString();
                string lightning2 = EParticleSpellColors.yellow.ToString();
                GenerateSingleRotatingRingType1(entityIn, lightning, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
                GenerateSingleRotatingRingType2(entityIn, lightning2, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
            }
            #endregion
            #region resist frost One-Upgrade
            if (selectedspellIn.Equals(ESpellNames.resistfrost1.ToString()) || selectedspellIn.Equals(ESpellNames.resistfrost2.ToString()))
            {
                // Frost shares teal on Type1 with the water resist, but pairs it with cyan rather
                // than blue on Type2.
                string frost = EParticleSpellColors.teal.ToString();
                string frost2 = EParticleSpellColors.cyan.ToString();
                GenerateSingleRotatingRingType1(entityIn, frost, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
                GenerateSingleRotatingRingType2(entityIn, frost2, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
            }
            #endregion
            #region resist nature One-Upgrade
            if (selectedspellIn.Equals(ESpellNames.resistnature1.ToString()) || selectedspellIn.Equals(ESpellNames.resistnature2.ToString()))
            {
                // Both rings use dark green, so the nature resist shows a single colour.
                string nature = EParticleSpellColors.darkgreen.ToString();
                string nature2 = EParticleSpellColors.darkgreen.ToString();
                GenerateSingleRotatingRingType1(entityIn, nature, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
                GenerateSingleRotatingRingType2(entityIn, nature2, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
            }
            #endregion
            #region resist arcane One-Upgrade
            if (selectedspellIn.Equals(ESpellNames.resistarcane1.ToString()) || selectedspellIn.Equals(ESpellNames.resistarcane2.ToString()))
            {
                string arcane = EParticleSpellColors.darkpurple.ToString();
                string arcane2 = EParticleSpellColors.purple.ToString();
                GenerateSingleRotatingRingType1(entityIn, arcane, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
                GenerateSingleRotatingRingType2(entityIn, arcane2, 0.5f, 1.5f, 0.05f, lifelength, 0.5f);
            }
            #endregion

            #region particleeffects hydration LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.hydration1.ToString()))
            {
                // Hydration channels fall in 111..135, 168..192 and 220..244. minPos and maxPos
                // share the +1 height and span -0.5..0.5 on X and Z, so the cubes start in a flat
                // one-block square above the entity position. Their velocity is zero and
                // gravityEffect is 1, so only gravity moves them.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 25); int B = new Random().Next(0, 25); int A = new Random().Next(0, 25);
                // A quantity of 0.33 is below one, so whether any cube spawns on a given call is
                // left to the engine's handling of fractional quantities.
                worldIn.SpawnParticles(
                    quantity: 0.33f,
                    color: ColorUtil.ToRgba(R, 111 + G, 168 + B, 220 + A),
                    minPos: entityIn.Pos.XYZ.AddCopy(-0.5f, 1f, -0.5f),
                    maxPos: entityIn.Pos.XYZ.AddCopy(0.5f, 1f, 0.5f),
                    minVelocity: new Vec3f(0f, 0f, 0f),
                    maxVelocity: new Vec3f(0f, 0f, 0f),
                    lifeLength: 0.5f,
                    gravityEffect: 1f,
                    minSize: 0.75f,
                    model: EnumParticleModel.Cube);
            }
            #endregion

            #region particleeffects bindaffinity LEVEL 1&2&3
            // bindaffinity1 keeps the final/random gate, unlike most spell-name branches around
            // it, so before the final call it draws only on some calls.
            if (selectedspellIn.Equals(ESpellNames.bindaffinity1.ToString()))
            {
                #region individualparticles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    string rainbow = EParticleSpellColors.darkrainbow.ToString();
                    string orange = EParticleSpellColors.orange.ToString();
                    // The local named cyan holds conjuration1 and colours three of the six layers.
                    // Orange colours two and darkrainbow colours one.
                    string cyan = EParticleSpellColors.conjuration1.ToString();
                    GenerateRotatingRingMoveUpType1(entityIn, rainbow, 0.3f, 1f, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, cyan, 0.6f, 1f, 0.35f, lifelength, 0.1f);
                    GenerateRotatingRingType1(entityIn, orange, 0.3f, 1f, 0.5f, lifelength);
                    GenerateRotatingRingType2(entityIn, cyan, 0.6f, 1f, 0.35f, lifelength);
                    GenerateAreaOfEffectType1(entityIn, orange, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, cyan, 0.5f, 0.5f, 0.5f, lifelength);
                }
                #endregion
            }
            #endregion

            #region particleeffects fertilize LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.fertilize1.ToString()) || selectedspellIn.Equals(ESpellNames.fertilize2.ToString()) || selectedspellIn.Equals(ESpellNames.fertilize3.ToString()))
            {
                // Fertilize uses hydration's falling-cube setup with quantity 1 instead of 0.33.
                // Its channels are greener: 111..135, 200..224 and 120..144.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 25); int B = new Random().Next(0, 25); int A = new Random().Next(0, 25);
                worldIn.SpawnParticles(
                    quantity: 1f,
                    color: ColorUtil.ToRgba(R, 111 + G, 200 + B, 120 + A),
                    minPos: entityIn.Pos.XYZ.AddCopy(-0.5f, 1f, -0.5f),
                    maxPos: entityIn.Pos.XYZ.AddCopy(0.5f, 1f, 0.5f),
                    minVelocity: new Vec3f(0f, 0f, 0f),
                    maxVelocity: new Vec3f(0f, 0f, 0f),
                    lifeLength: 0.5f,
                    gravityEffect: 1f,
                    minSize: 0.75f,
                    model: EnumParticleModel.Cube);
                // A green solid ring pair is drawn after the falling cubes. Their sizes are 0.26
                // and 0.46.
                string SwirlingGreen = EParticleSpellColors.darkgreensemitransparent.ToString();
                GenerateSolidRingType1(entityIn, SwirlingGreen, 0.26f, 1f, 0.25f, lifelength);
                GenerateSolidRingType2(entityIn, SwirlingGreen, 0.46f, 1f, 0.25f, lifelength);
            }
            #endregion

            #region particleeffects ignite LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.ignite1.ToString()) || selectedspellIn.Equals(ESpellNames.ignite2.ToString()) || selectedspellIn.Equals(ESpellNames.ignite3.ToString()))
            {
                // The local named red holds orange, and the one named orange holds dark orange.
                // The call shape is the same as daze.
                string red = EParticleSpellColors.orange.ToString();
                string orange = EParticleSpellColors.darkorange.ToString();
                GenerateAreaOfEffectType1(entityIn, red, 0.5f, 1f, 0.5f, lifelength);
                GenerateAreaOfEffectType2(entityIn, orange, 0.5f, 1f, 0.5f, lifelength);
            }
            #endregion

            #region particleeffects preservation LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.preservation1.ToString()))
            {
                // white holds the rainbow string and cyan holds conjuration1. One rainbow area
                // layer is followed by two reverse rings in conjuration1, which take 0.5 as their
                // last value where barrier uses 0.75.
                string white = EParticleSpellColors.rainbow.ToString();
                string cyan = EParticleSpellColors.conjuration1.ToString();
                GenerateAreaOfEffectType1(entityIn, white, 0.5f, 1f, 0.5f, lifelength);
                GenerateSingleReverseRotatingRingType1(entityIn, cyan, 0.75f, 1f, 0.5f, lifelength, 0.5f);
                GenerateSingleReverseRotatingRingType2(entityIn, cyan, 0.75f, 1f, 0.5f, lifelength, 0.5f);
            }
            #endregion

            #region particleeffects fly LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.fly1.ToString()))
            {
                string rainbow = EParticleSpellColors.rainbow.ToString();
                // Fly draws only the Down helper variants: one burst and three area layers.
                // Rainbow colours the burst and the first area layer, and cyan and white colour
                // the other two.
                GenerateBottomBurstDownType1(entityIn, rainbow, 0.75f, 0.25f, 0.5f, lifelength);
                GenerateAreaOfEffectDownType1(entityIn, rainbow, 0.5f, 0.5f, 0.25f, lifelength);
                string cyan = EParticleSpellColors.cyan.ToString();
                GenerateAreaOfEffectDownType2(entityIn, cyan, 0.5f, 0.25f, 0.25f, lifelength);
                string white = EParticleSpellColors.white.ToString();
                GenerateAreaOfEffectDownType3(entityIn, white, 0.5f, 0.25f, 0.25f, lifelength);
            }
            #endregion

            #region particleeffects featherfall ground kinetic ring LEVEL 1
            if (selectedspellIn.Equals(ESpellNames.featherfall1.ToString()))
            {
                // Featherfall draws a single solid ring, and the string passed is plain rainbow,
                // not rainbowsemitransparent.
                string rainbowsemitransparent = EParticleSpellColors.rainbow.ToString();
                GenerateSolidRingType1(entityIn, rainbowsemitransparent, 0.5f, 0.5f, 0.25f, lifelength);
            }
            #endregion

            #region particleeffects spikeshield LEVEL 1&2
            if (selectedspellIn.Equals(ESpellNames.spikeshield1.ToString()) || selectedspellIn.Equals(ESpellNames.spikeshield2.ToString()))
            {
                // Level 1 keeps the 0.5 default. Level 2 doubles the ring size to 1.
                float scaleshield1size = 0.5f;
                if (selectedspellIn.Equals(ESpellNames.spikeshield1.ToString()))
                {
                    scaleshield1size = 0.5f;
                }
                if (selectedspellIn.Equals(ESpellNames.spikeshield2.ToString()))
                {
                    scaleshield1size = 1f;
                }
                string rainbow = EParticleSpellColors.rainbow.ToString();
                // Apart from size and colour, these rings take the resist spells' values of 1.5,
                // 0.05 and 0.5. Like the resist spells, they have no gate.
                GenerateSingleRotatingRingType1(entityIn, rainbow, scaleshield1size, 1.5f, 0.05f, lifelength, 0.5f);
                GenerateSingleRotatingRingType2(entityIn, rainbow, scaleshield1size, 1.5f, 0.05f, lifelength, 0.5f);
            }
            #endregion

            #region particleeffects blink LEVEL 1 2
            if (selectedspellIn.Equals(ESpellNames.blink1.ToString()))
            {
                // Blink and riftwalker draw the same two wisp calls with 0.3, 1 and 0.5 and differ
                // only in colour. The 1 is half the 2 that the buff wisp layers use.
                string cyan = EParticleSpellColors.cyansemitransparent.ToString();
                string rainbow = EParticleSpellColors.rainbow.ToString();
                GenerateAreaOfEffectSuspendedWispsType1(entityIn, cyan, 0.3f, 1, 0.5f, lifelength);
                GenerateAreaOfEffectSuspendedWispsType2(entityIn, rainbow, 0.3f, 1, 0.5f, lifelength);
            }
            #endregion

            #region particleeffects riftwalker LEVEL 1
            if (selectedspellIn.Equals(ESpellNames.riftwalker1.ToString()))
            {
                string rust = EParticleSpellColors.rust.ToString();
                string darkrust = EParticleSpellColors.darkrust.ToString();
                GenerateAreaOfEffectSuspendedWispsType1(entityIn, rust, 0.3f, 1, 0.5f, lifelength);
                GenerateAreaOfEffectSuspendedWispsType2(entityIn, darkrust, 0.3f, 1, 0.5f, lifelength);
            }
            #endregion

            #region particleeffects surfaceascent LEVEL 1&2
            if (selectedspellIn.Equals(ESpellNames.surfaceascent1.ToString()) || selectedspellIn.Equals(ESpellNames.surfaceascent2.ToString()))
            {
                // With these strings the six calls match bindaffinity1 argument for argument. The
                // difference is that surfaceascent has no gate, so it draws the set on every call.
                string maroonmagenta = EParticleSpellColors.darkrainbow.ToString();
                string magentacyan = EParticleSpellColors.conjuration1.ToString();
                string teal = EParticleSpellColors.orange.ToString();
                string cyan = EParticleSpellColors.conjuration1.ToString();
                // The variable names do not match the colours. teal holds orange, and cyan holds
                // the conjuration colour.
                GenerateRotatingRingMoveUpType1(entityIn, maroonmagenta, 0.3f, 1f, 0.5f, lifelength, 0.1f);
                GenerateRotatingRingMoveUpType2(entityIn, magentacyan, 0.6f, 1f, 0.35f, lifelength, 0.1f);
                GenerateRotatingRingType1(entityIn, teal, 0.3f, 1f, 0.5f, lifelength);
                GenerateRotatingRingType2(entityIn, cyan, 0.6f, 1f, 0.35f, lifelength);
                GenerateAreaOfEffectType1(entityIn, teal, 0.5f, 0.25f, 0.5f, lifelength);
                GenerateAreaOfEffectType2(entityIn, cyan, 0.5f, 0.5f, 0.5f, lifelength);
            }
            #endregion

            #region particleeffects telekinesis LEVEL 1&2
            if (selectedspellIn.Equals(ESpellNames.telekinesis1.ToString()) || selectedspellIn.Equals(ESpellNames.telekinesis2.ToString()) || selectedspellIn.Equals(ESpellNames.telekinesis3.ToString()))
            {
                // Telekinesis draws three area layers in white, rainbow and dark rainbow with 0.3,
                // 2 and 0.15. It then draws two rotating rings, both in the rainbow string held by
                // pink, with 0.3, 2 and 0.5.
                var white = EParticleSpellColors.white.ToString();
                var pink = EParticleSpellColors.rainbow.ToString();
                var magenta = EParticleSpellColors.darkrainbow.ToString();
                GenerateAreaOfEffectType1(entityIn, white, 0.3f, 2, 0.15f, lifelength);
                GenerateAreaOfEffectType2(entityIn, pink, 0.3f, 2, 0.15f, lifelength);
                GenerateAreaOfEffectType3(entityIn, magenta, 0.3f, 2, 0.15f, lifelength);
                GenerateRotatingRingType1(entityIn, pink, 0.3f, 2, 0.5f, lifelength);
                GenerateRotatingRingType2(entityIn, pink, 0.3f, 2, 0.5f, lifelength);
            }
            #endregion

            #region particleeffects shadowstep LEVEL 1&2
            if (selectedspellIn.Equals(ESpellNames.shadowstep1.ToString()))
            {
                // Both shadowstep layers use 0.3 and 1. Opaque black gets 0.5 as the last value
                // and transparent black gets 0.15.
                var black = EParticleSpellColors.black.ToString();
                var blacktransparent = EParticleSpellColors.blacktransparent.ToString();
                GenerateAreaOfEffectType1(entityIn, black, 0.3f, 1, 0.5f, lifelength);
                GenerateAreaOfEffectType2(entityIn, blacktransparent, 0.3f, 1, 0.15f, lifelength);
            }
            #endregion

            #region particleeffects mendobject LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.mendobject1.ToString()))
            {
                // Mendobject follows the telekinesis shape with the middle value lowered from 2 to
                // 1. magenta holds conjuration1 and colours four of the five layers; only the
                // first area layer is white.
                var white = EParticleSpellColors.white.ToString();
                var magenta = EParticleSpellColors.conjuration1.ToString();
                GenerateAreaOfEffectType1(entityIn, white, 0.3f, 1, 0.15f, lifelength);
                GenerateAreaOfEffectType2(entityIn, magenta, 0.3f, 1, 0.15f, lifelength);
                GenerateAreaOfEffectType3(entityIn, magenta, 0.3f, 1, 0.15f, lifelength);
                GenerateRotatingRingType1(entityIn, magenta, 0.3f, 1, 0.5f, lifelength);
                GenerateRotatingRingType2(entityIn, magenta, 0.3f, 1, 0.5f, lifelength);
            }
            #endregion

            #region particleeffects reap LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.reap1.ToString()) || selectedspellIn.Equals(ESpellNames.reap2.ToString()) || selectedspellIn.Equals(ESpellNames.reap3.ToString()))
            {
                // Both reap layers use semi-transparent colours, dark green and then black, with
                // 0.3, 1 and 0.15.
                var darkgreen = EParticleSpellColors.darkgreensemitransparent.ToString();
                var black = EParticleSpellColors.blacksemitransparent.ToString();
                GenerateAreaOfEffectType1(entityIn, darkgreen, 0.3f, 1, 0.15f, lifelength);
                GenerateAreaOfEffectType2(entityIn, black, 0.3f, 1, 0.15f, lifelength);
            }
            #endregion

            #region particleeffects flashheal LEVEL 1&2
            if (selectedspellIn.Equals(ESpellNames.flashheal1.ToString()))
            {
                #region individualparticles
                // This gated set matches the spell transmutation effect argument for argument,
                // with green and dark green (blackgreen holds dark green). The only difference is
                // the final/random gate.
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    var green = EParticleSpellColors.green.ToString();
                    var blackgreen = EParticleSpellColors.darkgreen.ToString();
                    GenerateRotatingRingMoveUpType1(entityIn, green, 0.3f, 1f, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, blackgreen, 0.6f, 1f, 0.35f, lifelength, 0.1f);
                    GenerateRotatingRingType1(entityIn, green, 0.3f, 1f, 0.5f, lifelength);
                    GenerateRotatingRingType2(entityIn, blackgreen, 0.6f, 1f, 0.35f, lifelength);
                    GenerateAreaOfEffectType1(entityIn, green, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, blackgreen, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateBottomBurstType1(entityIn, blackgreen, 0.75f, 1.05f, 0.5f, lifelength);
                }
                #endregion
            }
            // Flash heal levels 1 and 2, and regeneration levels 1 and 2, draw identical effects.
            if (selectedspellIn.Equals(ESpellNames.flashheal2.ToString()))
            {
                #region individualparticles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    var green = EParticleSpellColors.green.ToString();
                    var blackgreen = EParticleSpellColors.darkgreen.ToString();
                    GenerateRotatingRingMoveUpType1(entityIn, green, 0.3f, 1f, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, blackgreen, 0.6f, 1f, 0.35f, lifelength, 0.1f);
                    GenerateRotatingRingType1(entityIn, green, 0.3f, 1f, 0.5f, lifelength);
                    GenerateRotatingRingType2(entityIn, blackgreen, 0.6f, 1f, 0.35f, lifelength);
                    GenerateAreaOfEffectType1(entityIn, green, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, blackgreen, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateBottomBurstType1(entityIn, blackgreen, 0.75f, 1.05f, 0.5f, lifelength);
                }
                #endregion
            }
            #endregion

            #region particleeffects regeneration LEVEL 1&2
            if (selectedspellIn.Equals(ESpellNames.regeneration1.ToString()))
            {
                #region individualparticles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    var green = EParticleSpellColors.green.ToString();
                    var blackgreen = EParticleSpellColors.darkgreen.ToString();
                    GenerateRotatingRingMoveUpType1(entityIn, green, 0.3f, 1f, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, blackgreen, 0.6f, 1f, 0.35f, lifelength, 0.1f);
                    GenerateRotatingRingType1(entityIn, green, 0.3f, 1f, 0.5f, lifelength);
                    GenerateRotatingRingType2(entityIn, blackgreen, 0.6f, 1f, 0.35f, lifelength);
                    GenerateAreaOfEffectType1(entityIn, green, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, blackgreen, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateBottomBurstType1(entityIn, blackgreen, 0.75f, 1.05f, 0.5f, lifelength);
                }
                #endregion
            }
            if (selectedspellIn.Equals(ESpellNames.regeneration2.ToString()))
            {
                #region individualparticles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    var green = EParticleSpellColors.green.ToString();
                    var blackgreen = EParticleSpellColors.darkgreen.ToString();
                    GenerateRotatingRingMoveUpType1(entityIn, green, 0.3f, 1f, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, blackgreen, 0.6f, 1f, 0.35f, lifelength, 0.1f);
                    GenerateRotatingRingType1(entityIn, green, 0.3f, 1f, 0.5f, lifelength);
                    GenerateRotatingRingType2(entityIn, blackgreen, 0.6f, 1f, 0.35f, lifelength);
                    GenerateAreaOfEffectType1(entityIn, green, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, blackgreen, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateBottomBurstType1(entityIn, blackgreen, 0.75f, 1.05f, 0.5f, lifelength);
                }
                #endregion
            }
            #endregion

            #region particleeffects dispel LEVEL 1&2
            if (selectedspellIn.Equals(ESpellNames.dispel1.ToString()))
            {
                #region individualparticles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    // Both variables hold purplerainbow, so every layer of the dispel effect has
                    // the same colour.
                    var darkrainbow = EParticleSpellColors.purplerainbow.ToString();
                    var rainbow = EParticleSpellColors.purplerainbow.ToString();
                    GenerateRotatingRingMoveUpType1(entityIn, darkrainbow, 0.3f, 1f, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, rainbow, 0.6f, 1f, 0.35f, lifelength, 0.1f);
                    GenerateRotatingRingType1(entityIn, darkrainbow, 0.3f, 1f, 0.5f, lifelength);
                    GenerateRotatingRingType2(entityIn, rainbow, 0.6f, 1f, 0.35f, lifelength);
                    GenerateAreaOfEffectType1(entityIn, darkrainbow, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, rainbow, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateBottomBurstType1(entityIn, rainbow, 0.75f, 1.05f, 0.5f, lifelength);
                }
                #endregion
            }
            // dispel2 repeats dispel1 line for line, including the single purplerainbow colour.
            if (selectedspellIn.Equals(ESpellNames.dispel2.ToString()))
            {
                #region individualparticles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    var darkrainbow = EParticleSpellColors.purplerainbow.ToString();
                    var rainbow = EParticleSpellColors.purplerainbow.ToString();
                    GenerateRotatingRingMoveUpType1(entityIn, darkrainbow, 0.3f, 1f, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, rainbow, 0.6f, 1f, 0.35f, lifelength, 0.1f);
                    GenerateRotatingRingType1(entityIn, darkrainbow, 0.3f, 1f, 0.5f, lifelength);
                    GenerateRotatingRingType2(entityIn, rainbow, 0.6f, 1f, 0.35f, lifelength);
                    GenerateAreaOfEffectType1(entityIn, darkrainbow, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, rainbow, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateBottomBurstType1(entityIn, rainbow, 0.75f, 1.05f, 0.5f, lifelength);
                }
                #endregion
            }
            #endregion

            #region particleeffects revive LEVEL 1
            if (selectedspellIn.Equals(ESpellNames.revive1.ToString()))
            {
                #region individualparticles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    // Revive keeps the dispel numbers but varies the colours. The first move-up
                    // ring is semi-transparent white, the first plain ring is solid white, and the
                    // other five layers are purplerainbow.
                    var white = EParticleSpellColors.whitesemitransparent.ToString();
                    var solidwhite = EParticleSpellColors.white.ToString();
                    var rainbow = EParticleSpellColors.purplerainbow.ToString();
                    GenerateRotatingRingMoveUpType1(entityIn, white, 0.3f, 1f, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, rainbow, 0.6f, 1f, 0.35f, lifelength, 0.1f);
                    GenerateRotatingRingType1(entityIn, solidwhite, 0.3f, 1f, 0.5f, lifelength);
                    GenerateRotatingRingType2(entityIn, rainbow, 0.6f, 1f, 0.35f, lifelength);
                    GenerateAreaOfEffectType1(entityIn, rainbow, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, rainbow, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateBottomBurstType1(entityIn, rainbow, 0.75f, 1.05f, 0.5f, lifelength);
                }
                #endregion
            }
            #endregion

            #region particleeffects growth LEVEL 1&2&3
            if (selectedspellIn.Equals(ESpellNames.growth1.ToString()) || selectedspellIn.Equals(ESpellNames.growth2.ToString()) || selectedspellIn.Equals(ESpellNames.growth3.ToString()))
            {
                #region individualparticles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    // Growth leaves out the two plain rotating rings, so it has five layers. white
                    // colours only the first move-up ring and yellow only the first area layer;
                    // dark orange takes the other three.
                    var white = EParticleSpellColors.whitesemitransparent.ToString();
                    var yellow = EParticleSpellColors.yellow.ToString();
                    var darkorange = EParticleSpellColors.darkorange.ToString();
                    GenerateRotatingRingMoveUpType1(entityIn, white, 0.3f, 1f, 0.5f, lifelength, 0.1f);
                    GenerateRotatingRingMoveUpType2(entityIn, darkorange, 0.6f, 1f, 0.35f, lifelength, 0.1f);
                    GenerateAreaOfEffectType1(entityIn, yellow, 0.5f, 0.25f, 0.5f, lifelength);
                    GenerateAreaOfEffectType2(entityIn, darkorange, 0.5f, 0.5f, 0.5f, lifelength);
                    GenerateBottomBurstType1(entityIn, darkorange, 0.75f, 1.05f, 0.5f, lifelength);
                }
                #endregion
            }
            #endregion
            #region particleeffects SUMMON Weapon Fire LEVEL 1
            // The summoned-weapon sparks use the touch spells' colour formulas but spread over a
            // 0.5 block cube centred on the entity. They spawn four particles instead of two and
            // use a shorter 0.075 life.
            if (selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponfire1.ToString()))
            {
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 25); int B = new Random().Next(0, 125); int A = new Random().Next(0, 25);
                var rand = entityIn.World.Rand;
                // Each pass spawns one particle with fresh velocities. The colour values above are
                // drawn once per call, so all four particles share one colour.
                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 200 + G, B, A), minPos: entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.075f, gravityEffect: 0f, minSize: 0.5f);
                }
            }
            #endregion

            #region particleeffects SUMMON Weapon Water LEVEL 1&2
            if (selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponwater1.ToString()))
            {
                // The summoned water weapon uses the water touch colour formula, with channels
                // 20..39, 50..69 and 150..249. The two copies are separate, so changing one
                // formula leaves the other unchanged.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 20); int B = new Random().Next(0, 20); int A = new Random().Next(0, 100);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 20 + G, 50 + B, 150 + A), minPos: entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.075f, gravityEffect: 0f, minSize: 0.5f);
                }
            }
            #endregion

            #region particleeffects SUMMON Weapon Wind LEVEL 1&2
            if (selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponwind1.ToString()))
            {
                // This uses the wind touch grey formula: all three channels equal 200 + G, so each
                // is in 200..219 and they always match.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 20);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 200 + G, 200 + G, 200 + G), minPos: entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.075f, gravityEffect: 0f, minSize: 0.5f);
                }
            }
            #endregion

            #region particleeffects SUMMON Weapon Earth LEVEL 1&2
            if (selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponearth1.ToString()))
            {
                // This is the earth touch colour formula again, with channels 150..169, 100..119
                // and 50..69.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 20); int B = new Random().Next(0, 20); int A = new Random().Next(0, 20);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 150 + G, 100 + (B), 50 + (A)), minPos: entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.075f, gravityEffect: 0f, minSize: 0.5f);
                }
            }
            #endregion

            #region particleeffects SUMMON Weapon Lightning LEVEL 1&2
            if (selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponlightning1.ToString()))
            {
                // This is the lightning touch colour formula: two channels in 150..199 and the
                // last at 0 or 1.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 50); int B = new Random().Next(0, 50); int A = new Random().Next(0, 2);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 150 + (G), 150 + (B), (A)), minPos: entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.075f, gravityEffect: 0f, minSize: 0.5f);
                }
            }
            #endregion

            #region particleeffects SUMMON Weapon Frost LEVEL 1&2
            if (selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponfrost1.ToString()))
            {
                // This is the frost touch colour formula, with channels 80..99, 180..199 and
                // 220..239.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 20); int B = new Random().Next(0, 20); int A = new Random().Next(0, 20);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 80 + (G), 180 + (B), 220 + (A)), minPos: entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.075f, gravityEffect: 0f, minSize: 0.5f);
                }
            }
            #endregion

            #region particleeffects SUMMON Weapon Nature LEVEL 1&2
            if (selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponnature1.ToString()))
            {
                // This is the nature touch colour formula, with channels 50..69, 100..199 and
                // 50..69.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 20); int B = new Random().Next(0, 100); int A = new Random().Next(0, 20);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 50 + (G), 100 + (B), 50 + (A)), minPos: entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.075f, gravityEffect: 0f, minSize: 0.5f);
                }
            }
            #endregion

            #region particleeffects SUMMON Weapon Arcane LEVEL 1&2
            if (selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponarcane1.ToString()))
            {
                // This is the arcane touch colour formula, with channels 100..149, 20..69 and
                // 100..199.
                int R = new Random().Next(100, 200); int G = new Random().Next(0, 50); int B = new Random().Next(0, 50); int A = new Random().Next(0, 100);
                var rand = entityIn.World.Rand;
                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(quantity: 1, color: ColorUtil.ToRgba(R, 100 + G, 20 + B, 100 + A), minPos: entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), maxPos: entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), minVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), maxVelocity: new Vec3f((float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f), (float)((rand.NextDouble() - 0.5) * 10.5f)), lifeLength: 0.075f, gravityEffect: 0f, minSize: 0.5f);
                }
            }
            #endregion

            #region particleeffects SHOPTIERONE
            // These shop-tier literals are compared as raw strings, not as enum names, so a
            // renamed enum member will not change them.
            if (selectedspellIn.Equals("castingspellscroll1"))
            {
                string greenrainbow = EParticleSpellColors.rainbow.ToString();
                // The three scroll tiers trade ring size against the last argument: 1 and 0.5,
                // then 0.75 and 1, then 0.5 and 1.5.
                GenerateSingleRotatingRingType1(entityIn, greenrainbow, 1f, 5, 0.5f, lifelength, 0.5f);
                GenerateSingleRotatingRingType2(entityIn, greenrainbow, 1f, 5, 0.5f, lifelength, 0.5f);
            }
            #endregion
            #region particleeffects SHOPTIERTWO
            if (selectedspellIn.Equals("castingspellscroll2"))
            {
                string greenrainbow = EParticleSpellColors.rainbow.ToString();
                GenerateSingleRotatingRingType1(entityIn, greenrainbow, 0.75f, 5, 0.5f, lifelength, 1);
                GenerateSingleRotatingRingType2(entityIn, greenrainbow, 0.75f, 5, 0.5f, lifelength, 1);
            }
            #endregion
            #region particleeffects SHOPTIERTHREE
            if (selectedspellIn.Equals("castingspellscroll3"))
            {
                string greenrainbow = EParticleSpellColors.rainbow.ToString();
                GenerateSingleRotatingRingType1(entityIn, greenrainbow, 0.5f, 5, 0.5f, lifelength, 1.5f);
                GenerateSingleRotatingRingType2(entityIn, greenrainbow, 0.5f, 5, 0.5f, lifelength, 1.5f);
                // Three fresh Random objects each supply one velocity axis for the burst below.
                // The burst position has no random part.
                var randx = new Random();
                var randy = new Random();
                var randz = new Random();
                // This portal burst requires neutral essence and turns the other portal flags off.
                // They are all set every time because the object is shared.
                particleOculusPortalCreationBurst.IsPortalOn = false;
                particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceNeutral = true;
                particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceLight = false;
                particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceDark = false;
                // The burst sits one block above eye height, which is the entity position plus
                // LocalEyePos.Y plus 1.
                particleOculusPortalCreationBurst.BasePos.Set(entityIn.Pos.X, entityIn.Pos.Y + entityIn.LocalEyePos.Y + 1, entityIn.Pos.Z);
                // Each velocity axis is NextDouble() - 0.5, which lies in [-0.5, 0.5). The value
                // is set once and reused for all four spawns below.
                particleOculusPortalCreationBurst.AddVelocity.Set((float)randx.NextDouble() - 0.5f, (float)randy.NextDouble() - 0.5f, (float)randz.NextDouble() - 0.5f);
                // QuantityMul 10.5 applies to each of the four spawns below. It stays on the
                // shared burst until another caller changes it.
                particleOculusPortalCreationBurst.QuantityMul = 10.5f;
                // The same configured burst is spawned four times, so the four share a position
                // and a base velocity.
                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(particleOculusPortalCreationBurst);
                }
            }
            #endregion

            #region particleeffects MAGICTIERUP
            if (selectedspellIn.Equals("magictierupgrade"))
            {
                string darkgreenrainbow = EParticleSpellColors.rainbow.ToString();
                // Three ring pairs with final values of 1.5, 1.3 and 1.1 are drawn together. All
                // three are rainbow despite their variable names.
                GenerateSingleRotatingRingType1(entityIn, darkgreenrainbow, 0.5f, 15, 0.5f, lifelength, 1.5f);
                GenerateSingleRotatingRingType2(entityIn, darkgreenrainbow, 0.5f, 15, 0.5f, lifelength, 1.5f);
                string greenrainbow = EParticleSpellColors.rainbow.ToString();
                GenerateSingleRotatingRingType1(entityIn, greenrainbow, 0.5f, 15, 0.5f, lifelength, 1.3f);
                GenerateSingleRotatingRingType2(entityIn, greenrainbow, 0.5f, 15, 0.5f, lifelength, 1.3f);
                string teal = EParticleSpellColors.rainbow.ToString();
                GenerateSingleRotatingRingType1(entityIn, teal, 0.5f, 15, 0.5f, lifelength, 1.100f);
                GenerateSingleRotatingRingType2(entityIn, teal, 0.5f, 15, 0.5f, lifelength, 1.100f);
            }
            #endregion
            #region particleeffects runetrap
            if (selectedspellIn.Equals(EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString()))
            {
                // The rune trap draws two bottom bursts, rainbow with 0.5 and dark rainbow with
                // 0.25 as the third argument, then one rainbow area layer with 0.25, 1 and 0.25.
                // There is no gate, so all three draw on every call.
                string rainbow = EParticleSpellColors.rainbow.ToString();
                string darkrainbow = EParticleSpellColors.darkrainbow.ToString();
                GenerateBottomBurstType1(entityIn, rainbow, 0.5f, 0.5f, 0.5f, lifelength);
                GenerateBottomBurstType2(entityIn, darkrainbow, 0.25f, 0.5f, 0.5f, lifelength);
                GenerateAreaOfEffectType1(entityIn, rainbow, 0.25f, 1, 0.25f, lifelength);
            }
            #endregion
            #region particleeffects particleRingBottomBurstType1
            if (selectedspellIn.Equals(EParticleSpellEffects.worldmagicblockeffectcenter.ToString()))
            {
                // The centre effect raises the bursts' fourth argument to 5, from the rune trap's
                // 0.5, and uses rainbow for both bursts. It then adds the two ritual completion
                // calls below.
                string rainbow = EParticleSpellColors.rainbow.ToString();
                GenerateBottomBurstType1(entityIn, rainbow, 0.5f, 5, 0.35f, lifelength);
                GenerateBottomBurstType2(entityIn, rainbow, 0.25f, 5, 0.5f, lifelength);
                // The ritual completion effect runs twice on the entity's block, once with the
                // last flag true and once false. Both variants appear together.
                SpawnParticleRitualSpellCompletionEffects(worldIn, entityIn.Pos.AsBlockPos, "test", true, 3.5f, true);
                SpawnParticleRitualSpellCompletionEffects(worldIn, entityIn.Pos.AsBlockPos, "test", true, 3.5f, false);
            }
            #endregion
            //world ESpellSchool
            if (selectedspellIn.Equals(ESpellSchool.world.ToString()))
            {
                #region individualparticles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                }
                #endregion
            }

            #region particleeffects particleRingBottomBurstType1
            if (selectedspellIn.Equals(EParticleSpellEffects.toolresonatorconnect.ToString()))
            {
                #region individualparticles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    // entityPos here is the entity's position object, read afresh for each ring
                    // coordinate, rather than the float copy the debug ring takes.
                    var entityPos = entityIn.Pos;
                    var rand = entityIn.Api.World.Rand;
                    // minx is fixed and maxx and maxz are 0, so radius0 is always 0.9.
                    var minx = 0.9f;
                    var minz = 0;
                    var maxx = 0;
                    var maxz = 0;
                    float x = minx + (float)rand.NextDouble() * maxx;
                    float z = minz + (float)rand.NextDouble() * maxz;
                    // The counter advances between the two angles, so the second ring runs 0.05
                    // radians ahead of the first. Both start from the count left by the previous
                    // call.
                    double angle10 = counter_Generic * 0.05f;
                    // counter_Generic is shared by the connect, disconnect and viewer effects.
                    // Running more than one of them at once speeds up the rotation of each.
                    counter_Generic += 1;
                    double angle20 = counter_Generic * 0.05f;
                    counter_Generic += 1;
                    // Worked trace: counter_Generic = 10 on entry gives angle10 = 0.5 and angle20
                    // = 0.55, and the counter leaves at 12. Ring 2 therefore sits 0.05 radians
                    // past the point directly opposite ring 1.
                    var radius0 = Math.Sqrt(x * x + z * z);
                    // The height term is read after both increments, so rings 1 and 2 always share
                    // a height. Assuming a whole, non-negative counter that starts at 0 and rises
                    // by 2 per call that draws, (counter % 7) × 0.1 cycles through 0.2, 0.4, 0.6,
                    // 0.1, 0.3, 0.5 and 0.0. Example: counter 12 gives 12 % 7 = 5, a lift of 0.5.
                    particleSpellEffectToolResonatorConnectRing1.BasePos.Set(
                        entityPos.X + Math.Sin(angle10) * radius0,
                        entityPos.Y + (counter_Generic % 7 * 0.1),
                        entityPos.Z + Math.Cos(angle10) * radius0);
                    particleSpellEffectToolResonatorConnectRing1.QuantityMul = 0.5f;
                    // Negating both Sin and Cos puts this ring on the opposite side of the circle
                    // from ring 1.
                    particleSpellEffectToolResonatorConnectRing2.BasePos.Set(
                        entityPos.X - Math.Sin(angle20) * radius0,
                        entityPos.Y + (counter_Generic % 7 * 0.1),
                        entityPos.Z - Math.Cos(angle20) * radius0);
                    particleSpellEffectToolResonatorConnectRing2.QuantityMul = 0.5f;
                    // Rings 3 and 4 follow the same circle as rings 1 and 2 but stay at the
                    // entity's feet.
                    particleSpellEffectToolResonatorConnectRing3.BasePos.Set(
                        entityPos.X + Math.Sin(angle10) * radius0,
                        entityPos.Y,
                        entityPos.Z + Math.Cos(angle10) * radius0);
                    particleSpellEffectToolResonatorConnectRing3.QuantityMul = 0.5f;
                    particleSpellEffectToolResonatorConnectRing4.BasePos.Set(
                        entityPos.X - Math.Sin(angle20) * radius0,
                        entityPos.Y,
                        entityPos.Z - Math.Cos(angle20) * radius0);
                    particleSpellEffectToolResonatorConnectRing4.QuantityMul = 0.5f;
                    // oneSecAccum is shared with the other resonator effects. With the reset at >
                    // 1, the ground rings spawn on every second call that passes the gate.
                    oneSecAccum += 1;
                    if (oneSecAccum > 1)
                    {
                        oneSecAccum = 0;
                        entityIn.World.SpawnParticles(particleSpellEffectToolResonatorConnectRing3);
                        entityIn.World.SpawnParticles(particleSpellEffectToolResonatorConnectRing4);
                    }
                    // The two upper rings spawn on every call that passes the gate. The two ground
                    // rings follow the counter above.
                    entityIn.World.SpawnParticles(particleSpellEffectToolResonatorConnectRing1);
                    entityIn.World.SpawnParticles(particleSpellEffectToolResonatorConnectRing2);
                }
                #endregion
            }
            #endregion
            #region particleeffects particleRingBottomBurstType1
            // Disconnect repeats the connect steps with its own four ring emitters. It advances
            // the same counter_Generic and oneSecAccum, so switching between connect and
            // disconnect carries on one rotation and one ground-ring rhythm.
            if (selectedspellIn.Equals(EParticleSpellEffects.toolresonatordisconnect.ToString()))
            {
                #region individualparticles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    var entityPos = entityIn.Pos;
                    var rand = entityIn.Api.World.Rand;
                    var minx = 0.9f;
                    var minz = 0;
                    var maxx = 0;
                    var maxz = 0;
                    float x = minx + (float)rand.NextDouble() * maxx;
                    float z = minz + (float)rand.NextDouble() * maxz;
                    double angle10 = counter_Generic * 0.05f;
                    counter_Generic += 1;
                    double angle20 = counter_Generic * 0.05f;
                    counter_Generic += 1;
                    var radius0 = Math.Sqrt(x * x + z * z);
                    particleSpellEffectToolResonatorDisconnectRing1.BasePos.Set(
                        entityPos.X + Math.Sin(angle10) * radius0,
                        entityPos.Y + (counter_Generic % 7 * 0.1),
                        entityPos.Z + Math.Cos(angle10) * radius0);
                    particleSpellEffectToolResonatorDisconnectRing1.QuantityMul = 0.5f;
                    particleSpellEffectToolResonatorDisconnectRing2.BasePos.Set(
                        entityPos.X - Math.Sin(angle20) * radius0,
                        entityPos.Y + (counter_Generic % 7 * 0.1),
                        entityPos.Z - Math.Cos(angle20) * radius0);
                    particleSpellEffectToolResonatorDisconnectRing2.QuantityMul = 0.5f;
                    particleSpellEffectToolResonatorDisconnectRing3.BasePos.Set(
                        entityPos.X + Math.Sin(angle10) * radius0,
                        entityPos.Y,
                        entityPos.Z + Math.Cos(angle10) * radius0);
                    particleSpellEffectToolResonatorDisconnectRing3.QuantityMul = 0.5f;
                    particleSpellEffectToolResonatorDisconnectRing4.BasePos.Set(
                        entityPos.X - Math.Sin(angle20) * radius0,
                        entityPos.Y,
                        entityPos.Z - Math.Cos(angle20) * radius0);
                    particleSpellEffectToolResonatorDisconnectRing4.QuantityMul = 0.5f;
                    oneSecAccum += 1;
                    if (oneSecAccum > 1)
                    {
                        oneSecAccum = 0;
                        entityIn.World.SpawnParticles(particleSpellEffectToolResonatorDisconnectRing3);
                        entityIn.World.SpawnParticles(particleSpellEffectToolResonatorDisconnectRing4);
                    }
                    entityIn.World.SpawnParticles(particleSpellEffectToolResonatorDisconnectRing1);
                    entityIn.World.SpawnParticles(particleSpellEffectToolResonatorDisconnectRing2);
                }
                #endregion
            }
            #endregion
            #region particleeffects particleRingBottomBurstType1
            // The viewer is a third copy of the resonator pattern, using the viewer ring emitters.
            // The radius, angle step, height cycle and ground-ring rhythm are written out
            // separately in each of the three branches, so a change meant for all of them has to
            // be made three times.
            if (selectedspellIn.Equals(EParticleSpellEffects.toolresonatorviewer.ToString()))
            {
                #region individualparticles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    var entityPos = entityIn.Pos;
                    var rand = entityIn.Api.World.Rand;
                    var minx = 0.9f;
                    var minz = 0;
                    var maxx = 0;
                    var maxz = 0;
                    float x = minx + (float)rand.NextDouble() * maxx;
                    float z = minz + (float)rand.NextDouble() * maxz;
                    double angle10 = counter_Generic * 0.05f;
                    counter_Generic += 1;
                    double angle20 = counter_Generic * 0.05f;
                    counter_Generic += 1;
                    var radius0 = Math.Sqrt(x * x + z * z);
                    particleSpellEffectToolResonatorViewerRing1.BasePos.Set(
                        entityPos.X + Math.Sin(angle10) * radius0,
                        entityPos.Y + (counter_Generic % 7 * 0.1),
                        entityPos.Z + Math.Cos(angle10) * radius0);
                    particleSpellEffectToolResonatorViewerRing1.QuantityMul = 0.5f;
                    particleSpellEffectToolResonatorViewerRing2.BasePos.Set(
                        entityPos.X - Math.Sin(angle20) * radius0,
                        entityPos.Y + (counter_Generic % 7 * 0.1),
                        entityPos.Z - Math.Cos(angle20) * radius0);
                    particleSpellEffectToolResonatorViewerRing2.QuantityMul = 0.5f;
                    particleSpellEffectToolResonatorViewerRing3.BasePos.Set(
                        entityPos.X + Math.Sin(angle10) * radius0,
                        entityPos.Y,
                        entityPos.Z + Math.Cos(angle10) * radius0);
                    particleSpellEffectToolResonatorViewerRing3.QuantityMul = 0.5f;
                    particleSpellEffectToolResonatorViewerRing4.BasePos.Set(
                        entityPos.X - Math.Sin(angle20) * radius0,
                        entityPos.Y,
                        entityPos.Z - Math.Cos(angle20) * radius0);
                    particleSpellEffectToolResonatorViewerRing4.QuantityMul = 0.5f;
                    oneSecAccum += 1;
                    if (oneSecAccum > 1)
                    {
                        oneSecAccum = 0;
                        entityIn.World.SpawnParticles(particleSpellEffectToolResonatorViewerRing3);
                        entityIn.World.SpawnParticles(particleSpellEffectToolResonatorViewerRing4);
                    }
                    entityIn.World.SpawnParticles(particleSpellEffectToolResonatorViewerRing1);
                    entityIn.World.SpawnParticles(particleSpellEffectToolResonatorViewerRing2);
                }
                #endregion
            }
            #endregion
            if (selectedspellIn.Equals(EParticleSpellEffects.rust.ToString()))
            {
                #region individualparticles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    var entitypos = entityIn.Pos;
                    var rand = entityIn.Api.World.Rand;
                    // The base sits at (+0.75, -0.75) and AddPos spans (-1.5, +1.5). Together they
                    // give an area from X + 0.75 down to X - 0.75 and from Z - 0.75 up to Z +
                    // 0.75, which is a 1.5-block square centred on the entity.
                    particleSpellEffectWorldRustArea.UseOtherColor = false;
                    particleSpellEffectWorldRustArea.BasePos.Set(entitypos.X + 0.75f, entitypos.Y, entitypos.Z - 0.75f);
                    // Upward speed is the entity's vertical motion plus a random 0..1, so the
                    // particles rise faster while the entity climbs.
                    particleSpellEffectWorldRustArea.AddVelocity.Set(0, (float)entitypos.Motion.Y + (float)rand.NextDouble(), 0);
                    particleSpellEffectWorldRustArea.AddPos.Set(-1.5f, 0, 1.5f);
                    particleSpellEffectWorldRustArea.QuantityMul = 0.25f;

                    particleSpellEffectWorldRustBurst.UseOtherColor = false;
                    // Worked trace for the burst velocity below: a Motion of (0.05, 0.1, 0) gives
                    // an AddVelocity of (1.0, 0.1, 0), because only X and Z are multiplied by 20.
                    particleSpellEffectWorldRustBurst.BasePos.Set(entitypos.X, entitypos.Y, entitypos.Z);
                    // Horizontal motion is multiplied by 20, so the burst trails visibly behind a
                    // moving entity and has no sideways speed while it stands still.
                    particleSpellEffectWorldRustBurst.AddVelocity.Set((float)entitypos.Motion.X * 20, (float)entitypos.Motion.Y, (float)entitypos.Motion.Z * 20);
                    // AddPos is zeroed so the burst comes from a single point and no spread left
                    // by another effect remains.
                    particleSpellEffectWorldRustBurst.AddPos.Set(0, 0, 0);
                    particleSpellEffectWorldRustBurst.QuantityMul = 0.25f;

                    // Every field that the meditationinsight1 branch changes on these two emitters
                    // is rewritten above, so its settings do not reach these spawns. The burst
                    // spawns before the area cloud.
                    entityIn.World.SpawnParticles(particleSpellEffectWorldRustBurst);
                    entityIn.World.SpawnParticles(particleSpellEffectWorldRustArea);
                }
                #endregion
            }

            //meditationinsight1
            if (selectedspellIn.Equals("meditationinsight1"))
            {
                #region individualparticles
                if (final || entityIn.World.Rand.NextDouble() > 0.8)
                {
                    var entitypos = entityIn.Pos;
                    var rand = entityIn.Api.World.Rand;
                    // This branch turns UseOtherColor on for both shared rust emitters. The rust
                    // branch turns the flag off again before it spawns.
                    particleSpellEffectWorldRustArea.UseOtherColor = true;
                    // Every value written here matches the rust branch, so the two effects differ
                    // only in UseOtherColor being true.
                    particleSpellEffectWorldRustArea.BasePos.Set(entitypos.X + 0.75f, entitypos.Y, entitypos.Z - 0.75f);
                    particleSpellEffectWorldRustArea.AddVelocity.Set(0, (float)entitypos.Motion.Y + (float)rand.NextDouble(), 0);
                    particleSpellEffectWorldRustArea.AddPos.Set(-1.5f, 0, 1.5f);
                    particleSpellEffectWorldRustArea.QuantityMul = 0.25f;

                    particleSpellEffectWorldRustBurst.UseOtherColor = true;
                    particleSpellEffectWorldRustBurst.BasePos.Set(entitypos.X, entitypos.Y, entitypos.Z);
                    particleSpellEffectWorldRustBurst.AddVelocity.Set((float)entitypos.Motion.X * 20, (float)entitypos.Motion.Y, (float)entitypos.Motion.Z * 20);
                    particleSpellEffectWorldRustBurst.AddPos.Set(0, 0, 0);
                    particleSpellEffectWorldRustBurst.QuantityMul = 0.25f;

                    entityIn.World.SpawnParticles(particleSpellEffectWorldRustBurst);
                    entityIn.World.SpawnParticles(particleSpellEffectWorldRustArea);
                }
                #endregion
            }
        }

    }
}
