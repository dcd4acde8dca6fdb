/*
 * Picks and spawns particle effects for a spell or effect name passed in as a string.
 * SpawnParticleSpellEffects compares that name with enum member names and a few literal strings in
 * a long run of separate if checks, with no else, so every check runs on each call and every
 * matching block runs in turn. Most blocks pass colour names and numbers to the class's Generate
 * helpers. Others set position, velocity, quantity or flags on particle-property objects held by
 * this partial class and spawn them, or call the world's SpawnParticles with their own colour, box
 * and velocity ranges. Those objects, the rotation counters counter_RotatingRing1Type1 and
 * counter_Generic, and the pass count oneSecAccum all live on the instance, so settings and angles
 * carry over from one call to the next. Callers run it again and again while casting: gated blocks
 * spawn on about one call in five and always when final is true, and ungated blocks spawn on every
 * call.
 */
using System;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace dravolor.src.common.particle
{
    
        public partial class ParticleSystemRM
        {
        
        
        
        
        
        /// <summary>
        /// Takes the world, the entity whose Pos anchors every effect, and a name string.
        /// string.Equals compares the name ordinally and case-sensitively with each enum ToString()
        /// result or literal. A null name throws at the first Equals call. A name that matches
        /// nothing returns without spawning anything. The final flag only counts in blocks wrapped
        /// in the final-or-random gate; blocks without that gate spawn on every call whatever final
        /// holds.
        /// </summary>
        public void SpawnParticleSpellEffects(IWorldAccessor worldIn, Entity entityIn, string selectedspellIn, bool final = false)
        {
            // Shared alpha value passed as a positional argument to many Generate helpers below,
            // so changing it here changes every effect that receives it, not one spell alone.
            int alphaDefault=250;
            string spellColorName;
            // Debug branch matched on a literal name rather than an enum member. It builds one
            // point of a rotating ring directly on the shared
            // ParticleSpellEffectRitualCustomRing_SolidRing1Type1 object instead of calling a
            // Generate helper, so it shows by hand the steps the helpers take.
            if(selectedspellIn.Equals("debugtest"))
            {
                spellColorName = EParticleSpellColors.white.ToString();
                // size and randAlpha go only to the size and vertex-flag setters below. randAlpha
                // holds the fixed value 250, not a random draw.
                float size = 0.5f;
                int randAlpha = 250;
                
                // Quantity multiplier is 10 normally and drops to 1 when the mod config's
                // REDUCEDPARTICLES_MODE is on, which cuts this branch's particle count tenfold.
                float quantityMul=10;
                if(DravoLor.config.REDUCEDPARTICLES_MODE){quantityMul=1;}
                float modDuration=0.25f;
                // Float snapshot of the entity position, taken once before the gate, so the ring
                // point is centred where the entity stood when the call began.
                Vec3f pos = entityIn.Pos.XYZFloat;
                // Gate used all through this method: NextDouble returns a value in [0, 1), so a
                // value above 0.8 passes on about one call in five. When final is true, the ||
                // short-circuits and NextDouble is not called, so that call does not advance the
                // random stream.
                if(final||worldIn.Rand.NextDouble()>0.8d) {
                    var rand = worldIn.Rand;
                    
                    
                    // Each colour channel is 130 plus Next(125). Next(125) yields 0 to 124, so
                    // red, green and blue run from 130 to 254 and always fit in a byte. A fresh
                    // colour is drawn for each spawned point, so the points of the ring differ in
                    // tint.
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.RedColor = (byte)(130 + worldIn.Rand.Next(125));
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.GreenColor = (byte)(130 + worldIn.Rand.Next(125));
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.BlueColor = (byte)(130 + worldIn.Rand.Next(125));
                    // Alpha is 220 plus Next(35), which gives 220 to 254, so these points are
                    // never fully transparent.
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.AlphaColor = (byte)(220 + worldIn.Rand.Next(35));
                    // Size and vertex flag are written on the shared property object before each
                    // spawn. The object is reused, so whatever these setters store stays on it for
                    // later spawns of the same object.
                    SetSize_ParticleSpellEffectCustom(ParticleSpellEffectRitualCustomRing_SolidRing1Type1, size);
                    SetVertexFlag_ParticleSpellEffect(ParticleSpellEffectRitualCustomRing_SolidRing1Type1, randAlpha);
                    
                    // Both spreads are zero, so dx is always minX = 0.7 + 3.0 = 3.7 and dz is
                    // always 0, and the radius √(dx² + dz²) comes out at exactly 3.7. The two
                    // NextDouble calls still use up random values even though they add nothing.
                    float ringRadius=3.0f;
                    float minX=0.7f+ringRadius;
                    float spreadX=0.0f;
                    float minZ=0.0f;
                    float spreadZ=0.0f;
                    
                    var dx = minX + (float)rand.NextDouble() * spreadX;
                    var dz = minZ + (float)rand.NextDouble() * spreadZ;
                    // The instance counter is post-incremented: each spawn reads the current value
                    // and then adds one. The angle therefore steps 0.5 radians per spawn and keeps
                    // going across calls, so single points drawn on separate calls trace out a
                    // ring over time.
                    float angle = counter_RotatingRing1Type1++ * 0.5f;
                    // Worked example with radius 3.7: counter 0 gives angle 0 and a point at (X,
                    // Y, Z + 3.7). Counter 1 gives angle 0.5, so X + 3.7·sin 0.5 ≈ X + 1.77 and Z
                    // + 3.7·cos 0.5 ≈ Z + 3.25. Y stays at the entity's height in every case.
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.BasePos.Set(pos.X + Math.Sin(angle) * Math.Sqrt(dx*dx+dz*dz), pos.Y, pos.Z + Math.Cos(angle) * Math.Sqrt(dx*dx+dz*dz));
                    // All four modifiers are written before every spawn, so values left on the
                    // shared object by other code are overwritten before SpawnParticles reads
                    // them.
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.QuantityModifier = quantityMul;
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.LifeLengthModifier = modDuration;
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.GravityEffectModifier = -0.5f;
                    ParticleSpellEffectRitualCustomRing_SolidRing1Type1.SizeEvolveModifier = -0.2f;
                    worldIn.SpawnParticles(ParticleSpellEffectRitualCustomRing_SolidRing1Type1);
                }
            }
            
            // Matched on the enum member meditationinsight. The literal "meditationinsight1"
            // further down is a separate check with a different effect built on the rust objects.
            if(selectedspellIn.Equals(EParticleSpellEffects.meditationinsight.ToString()))
            {
                // Same one-in-five gate, but it draws from entityIn.World.Rand rather than the
                // worldIn generator used by the debug branch.
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    // One local Random instance supplies the X, Y and Z offsets. It is created
                    // each time this block runs and is not the world generator, so these offsets
                    // do not advance the world's random stream.
                    Random rand = new Random();
                    
                    // Every portal flag on the shared particleBotanicalMatrix2Area object is
                    // cleared before spawning, since the object keeps whatever flags earlier code
                    // set. IsPortalOnRequiresEssenceAnything is cleared here too, unlike in the
                    // scroll portal-burst setup further down.
                    particleBotanicalMatrix2Area.IsPortalOn=false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceNeutral=false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceLight=false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceDark=false;
                    particleBotanicalMatrix2Area.IsPortalOnRequiresEssenceAnything=false;
                    
                    // minY feeds both the X and Z offsets and spreadY feeds the Y offset. Both are
                    // 2, so all three axes end up with the same range.
                    int minY=2;
                    int spreadY=2;
                    particleBotanicalMatrix2Area.BasePos.Set(entityIn.Pos.X, entityIn.Pos.Y, entityIn.Pos.Z);
                    // Per axis, Next(0, 2) gives 0 or 1. Adding NextDouble() − 0.5 gives [−0.5,
                    // 1.5), and the final − 0.5 shifts that to [−1, 1). Example: Next returns 1
                    // and NextDouble returns 0.9, so 1 + 0.4 − 0.5 = 0.9.
                    particleBotanicalMatrix2Area.AddPos.Set(rand.Next(0, minY) + ((float)rand.NextDouble() - 0.5f) - 0.5f, rand.Next(0, spreadY) + ((float)rand.NextDouble() - 0.5f) - 0.5f, rand.Next(0, minY) + ((float)rand.NextDouble() - 0.5f) - 0.5f);
                    // Velocity is set to zero every time, so velocity left on the shared object by
                    // another caller does not carry into this effect.
                    particleBotanicalMatrix2Area.AddVelocity.Set(0f, 0f, 0f);
                    // QuantityMul is 20 on this object, far above the 0.25 used by the rust-based
                    // meditationinsight1 block.
                    particleBotanicalMatrix2Area.QuantityMul = 20f;
                    worldIn.SpawnParticles(particleBotanicalMatrix2Area);
                }
            }
            
            
            //Spells
            
            
            /// Transmutation
            
            if(selectedspellIn.Equals(EParticleSpellEffects.castingtransmutation1.ToString()))
            {
                
                // The three castingtransmutation tiers run exactly the same calls: two rainbow
                // single rotating rings and three semi-transparent teal area effects, each helper
                // with its default arguments. The tier therefore does not change what is drawn.
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString());
                    GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString());
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString());
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString());
                    GenerateAreaOfEffectType3(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString());
                }
            }
            // Tier 2 repeats tier 1's calls and colours line for line. Changing one tier's look
            // means editing each block on its own.
            if(selectedspellIn.Equals(EParticleSpellEffects.castingtransmutation2.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString());
                    GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString());
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString());
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString());
                    GenerateAreaOfEffectType3(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString());
                }
            }
            if(selectedspellIn.Equals(EParticleSpellEffects.castingtransmutation3.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString());
                    GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString());
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString());
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString());
                    GenerateAreaOfEffectType3(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString());
                }
            }
            
            
            /// Light
            
            if(selectedspellIn.Equals(EParticleSpellEffects.castinglight.ToString()))
            {
                
                // Light casting: two rainbow area effects, then a white rotating ring and a
                // semi-transparent white one. The second ring gets the larger first argument, 0.6
                // against 0.3, and an extra third argument of 0.35, while both share 5f as the
                // second argument.
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    // GenerateAreaOfEffectType1 gets 0.5f and 0.25f, while the Type2 call on the
                    // next line passes only the colour and so runs on that helper's default
                    // arguments.
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString());
                    
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,5f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(), 0.6f,5f,0.35f);
                }
            }
            // The light buff uses no rings or bursts, only two wisp layers and two bottom twinkle
            // rings. GenerateBottomRingTwinkleType1 is called twice with different transparencies;
            // no Type2 twinkle is used.
            if(selectedspellIn.Equals(EParticleSpellEffects.castinglightbuff.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    // Wisp layers pass 0.3f and 2f. The blink and riftwalker spells below pass 1f
                    // in the second slot.
                    GenerateAreaOfEffectSuspendedWispsType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.3f,2f);
                    GenerateAreaOfEffectSuspendedWispsType2(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(),0.3f,2f);
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.whitetransparent.ToString());
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString());
                }
            }
            // The elemental light buffs put two area effects in front of the castinglightbuff
            // wisp-and-twinkle calls. Fire uses red then orange, with 1f as the second argument
            // and third arguments of 0.75 and 0.25 on the two layers.
            if(selectedspellIn.Equals(EParticleSpellEffects.castinglightbufffire.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.red.ToString(),0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.orange.ToString(),0.5f,1f,0.25f);
                    
                    GenerateAreaOfEffectSuspendedWispsType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.3f,2f);
                    GenerateAreaOfEffectSuspendedWispsType2(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(),0.3f,2f);
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.whitetransparent.ToString());
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString());

                }
            }
            // Lightning differs from fire only in its two leading colours, yellow and dark orange.
            // The wisp and twinkle calls after them match the other light buffs.
            if(selectedspellIn.Equals(EParticleSpellEffects.castinglightbufflightning.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.yellow.ToString(),0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.darkorange.ToString(),0.5f,1f,0.25f);
                    
                    GenerateAreaOfEffectSuspendedWispsType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.3f,2f);
                    GenerateAreaOfEffectSuspendedWispsType2(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(),0.3f,2f);
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.whitetransparent.ToString());
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString());

                }
            }
            // Nature stacks five area effects before the shared wisp and twinkle calls. First come
            // green and dark green with 1f, then semi-transparent green and semi-transparent dark
            // red, then a Type3 layer in dark green with 3f as the second argument. A nature pass
            // therefore spawns more layers than a fire or lightning pass.
            if(selectedspellIn.Equals(EParticleSpellEffects.castinglightbuffnature.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.green.ToString(),0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(),0.5f,1f,0.25f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.greensemitransparent.ToString(),0.5f,1f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.darkredsemitransparent.ToString(),0.5f,3f);
                    
                    GenerateAreaOfEffectType3(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(),0.5f,3f);
                    
                    
                    GenerateAreaOfEffectSuspendedWispsType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.3f,2f);
                    GenerateAreaOfEffectSuspendedWispsType2(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(),0.3f,2f);
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.whitetransparent.ToString());
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString());

                }
            }
            // Full light effect: two rising rings, two rotating rings, two area effects and a teal
            // bottom burst. The light, lightbuff, neutral, neutralbuff, dark and darkbuff blocks
            // all pass these same colours and numbers, so they look the same, and a change made in
            // one block does not reach the others.
            if(selectedspellIn.Equals(EParticleSpellEffects.light.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    // Arguments 0.3f, 5f, 0.5f, alphaDefault and 0.1f are passed by position. The
                    // cyan ring on the next line differs only by 0.6f in the first slot and 0.35f
                    // in the third.
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,5f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString(), 0.6f,5f,0.35f,alphaDefault, 0.1f);
                    
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,5f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.6f,5f,0.35f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString());
                    // The bottom burst gets 5.05f as its second argument, while the heal, dispel,
                    // revive, growth and transmutation-spell blocks below pass 1.05f.
                    GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.75f,5.05f);
                    
                }
            }
            if(selectedspellIn.Equals(EParticleSpellEffects.lightbuff.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,5f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString(), 0.6f,5f,0.35f,alphaDefault, 0.1f);
                
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,5f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.6f,5f,0.35f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString());
                    GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.75f,5.05f);
                    
                }
            }
            // The buff-effect variants pass 0.05f as the second argument to both area effects, far
            // below the 1f used by the casting blocks. Light and neutral use white and cyan; dark
            // uses purple and dark rust.
            if(selectedspellIn.Equals(EParticleSpellEffects.lightbuffeffect.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.5f,0.05f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString(), 0.5f,0.05f,0.25f);
                }
            }
            // Attack casts keep their two ripple colours in locals, pass them to two area effects,
            // and then add two semi-transparent white single rotating rings. The rings' first
            // arguments are 0.5f and 0.75f, with 3f, 0.5f, alphaDefault and 0.2f filling the
            // remaining slots.
            if(selectedspellIn.Equals(EParticleSpellEffects.castinglightattackfire.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    var ripple1 = EParticleSpellColors.red.ToString();
                    var ripple2 = EParticleSpellColors.orange.ToString();
                    GenerateAreaOfEffectType1(worldIn, entityIn,ripple1,0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn,ripple2,0.5f,1f,0.25f);
                    
                    GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(),0.5f,3f,0.5f,alphaDefault, 0.2f);
                    GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(),0.75f,3f,0.5f,alphaDefault, 0.2f);
                }
            }
            // The lightning attack changes the first ripple to yellow. The second ripple stays
            // orange, as in the fire attack.
            if(selectedspellIn.Equals(EParticleSpellEffects.castinglightattacklightning.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    var ripple1 = EParticleSpellColors.yellow.ToString();
                    var ripple2 = EParticleSpellColors.orange.ToString();
                    GenerateAreaOfEffectType1(worldIn, entityIn,ripple1,0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn,ripple2,0.5f,1f,0.25f);
                    
                    GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(),0.5f,3f,0.5f,alphaDefault, 0.2f);
                    GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(),0.75f,3f,0.5f,alphaDefault, 0.2f);
                }
            }
            // The nature attack uses dark green and semi-transparent green ripples and keeps the
            // same white ring pair.
            if(selectedspellIn.Equals(EParticleSpellEffects.castinglightattacknature.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    var ripple1 = EParticleSpellColors.darkgreen.ToString();
                    var ripple2 = EParticleSpellColors.greensemitransparent.ToString();
                    GenerateAreaOfEffectType1(worldIn, entityIn,ripple1,0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn,ripple2,0.5f,1f,0.25f);
                    
                    GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(),0.5f,3f,0.5f,alphaDefault, 0.2f);
                    GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(),0.75f,3f,0.5f,alphaDefault, 0.2f);
                }
            }
            
            /// Neutral
            
            if(selectedspellIn.Equals(EParticleSpellEffects.castingneutral.ToString()))
            {
                
                // Neutral casting repeats castinglight's calls and numbers but colours the
                // rotating rings teal and semi-transparent teal instead of white.
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString());
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.3f,5f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString(), 0.6f,5f,0.35f);
                }
            }
            
            // Neutral buffs follow the castinglightbuff layout, with teal in place of white for
            // the second wisp layer and both twinkle rings.
            if(selectedspellIn.Equals(EParticleSpellEffects.castingneutralbuff.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectSuspendedWispsType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.3f,2f);
                    GenerateAreaOfEffectSuspendedWispsType2(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString(),0.3f,2f);
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.tealtransparent.ToString());
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString());

                }
            }
            // The water buff puts semi-transparent blue and then transparent blue area effects in
            // front of the teal neutral-buff calls.
            if(selectedspellIn.Equals(EParticleSpellEffects.castingneutralbuffwater.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.bluesemitransparent.ToString(),0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.bluetransparent.ToString(),0.5f,1f,0.25f);
                    
                    GenerateAreaOfEffectSuspendedWispsType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.3f,2f);
                    GenerateAreaOfEffectSuspendedWispsType2(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString(),0.3f,2f);
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.tealtransparent.ToString());
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString());

                }
            }
            // The earth buff uses semi-transparent dark brown and solid dark brown in the two
            // leading area slots, followed by the same teal wisps and twinkles.
            if(selectedspellIn.Equals(EParticleSpellEffects.castingneutralbuffearth.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.darkbrownsemitransparent.ToString(),0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.darkbrown.ToString(),0.5f,1f,0.25f);

                    GenerateAreaOfEffectSuspendedWispsType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.3f,2f);
                    GenerateAreaOfEffectSuspendedWispsType2(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString(),0.3f,2f);
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.tealtransparent.ToString());
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString());

                }
            }
            // Same calls and values as the light block; see the note there about these six blocks
            // being identical.
            if(selectedspellIn.Equals(EParticleSpellEffects.neutral.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,5f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString(), 0.6f,5f,0.35f,alphaDefault, 0.1f);
                    
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,5f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.6f,5f,0.35f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString());
                    GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.75f,5.05f);
                }
            }
            if(selectedspellIn.Equals(EParticleSpellEffects.neutralbuff.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,5f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString(), 0.6f,5f,0.35f,alphaDefault, 0.1f);
                    
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,5f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.6f,5f,0.35f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString());
                    GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.75f,5.05f);
                }
            }
            // Same colours and values as lightbuffeffect: white and cyan at 0.5f, 0.05f and 0.25f.
            if(selectedspellIn.Equals(EParticleSpellEffects.neutralbuffeffect.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.5f,0.05f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString(), 0.5f,0.05f,0.25f);
                }
            }
            
            // The rust attack is the only casting block that uses both forward and reverse single
            // rotating rings: four rainbow rings, the Type2 ones at 0.75f. Three brown area layers
            // follow, with second arguments rising 1f, 2f and 4f.
            if(selectedspellIn.Equals(EParticleSpellEffects.castingneutralattackrust.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    var ripple4 = entityIn.Pos;
                    var ripple4b = entityIn.Api.World.Rand;
                    
                    GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.5f,3f,0.5f,alphaDefault, 0.2f);
                    GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.75f,3f,0.5f,alphaDefault, 0.2f);
                    GenerateSingleReverseRotatingRingType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.5f,3f,0.5f,alphaDefault, 0.2f);
                    GenerateSingleReverseRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.75f,3f,0.5f,alphaDefault, 0.2f);

                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.brown.ToString(),0.5f,1f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.brownsemitransparent.ToString(), 0.5f,2f,0.5f);
                    GenerateAreaOfEffectType3(worldIn, entityIn, EParticleSpellColors.brown.ToString(), 0.5f,4f,0.5f);
                }
            }
            // The water and earth attacks colour their ring pair semi-transparent teal rather than
            // the white of the light attacks.
            if(selectedspellIn.Equals(EParticleSpellEffects.castingneutralattackwater.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.bluetransparent.ToString(),0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.bluesemitransparent.ToString(),0.5f,1f,0.25f);
                    
                    GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString(),0.5f,3f,0.5f,alphaDefault, 0.2f);
                    GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString(),0.75f,3f,0.5f,alphaDefault, 0.2f);
                }
            }
            if(selectedspellIn.Equals(EParticleSpellEffects.castingneutralattackearth.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.darkbrown.ToString(),0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.darkbrownsemitransparent.ToString(),0.5f,1f,0.25f);
                    
                    GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString(),0.5f,3f,0.5f,alphaDefault, 0.2f);
                    GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.tealsemitransparent.ToString(),0.75f,3f,0.5f,alphaDefault, 0.2f);
                }
            }
            // Dark casting uses only wisps and twinkles, all in black shades, whereas castinglight
            // and castingneutral use area effects and rotating rings.
            if(selectedspellIn.Equals(EParticleSpellEffects.castingdark.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectSuspendedWispsType1(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString(),0.3f,2f);
                    GenerateAreaOfEffectSuspendedWispsType2(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString(),0.3f,2f);
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.blacktransparent.ToString());
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString());
                }
            }
            // Dark buffs set rainbow wisps over semi-transparent black wisps and black twinkle
            // rings.
            if(selectedspellIn.Equals(EParticleSpellEffects.castingdarkbuff.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectSuspendedWispsType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.3f,2f);
                    GenerateAreaOfEffectSuspendedWispsType2(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString(),0.3f,2f);
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.blacktransparent.ToString());
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString());

                }
            }
            // The wind, frost and arcane dark buffs put two area effects in white, cyan and purple
            // in front of that layout. Each pairs a semi-transparent first layer with a
            // transparent second, using 0.75 and 0.25 in the third slot.
            if(selectedspellIn.Equals(EParticleSpellEffects.castingdarkbuffwind.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(),0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.whitetransparent.ToString(),0.5f,1f,0.25f);
                    
                    GenerateAreaOfEffectSuspendedWispsType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.3f,2f);
                    GenerateAreaOfEffectSuspendedWispsType2(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString(),0.3f,2f);
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.blacktransparent.ToString());
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString());

                }
            }
            if(selectedspellIn.Equals(EParticleSpellEffects.castingdarkbufffrost.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.cyansemitransparent.ToString(),0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.cyantransparent.ToString(),0.5f,1f,0.25f);
                    
                    GenerateAreaOfEffectSuspendedWispsType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.3f,2f);
                    GenerateAreaOfEffectSuspendedWispsType2(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString(),0.3f,2f);
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.blacktransparent.ToString());
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString());
                }
            }
            if(selectedspellIn.Equals(EParticleSpellEffects.castingdarkbuffarcane.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.purplesemitransparent.ToString(),0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.purpletransparent.ToString(),0.5f,1f,0.25f);
                    
                    GenerateAreaOfEffectSuspendedWispsType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.3f,2f);
                    GenerateAreaOfEffectSuspendedWispsType2(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString(),0.3f,2f);
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.blacktransparent.ToString());
                    GenerateBottomRingTwinkleType1(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString());
                }
            }
            if(selectedspellIn.Equals(EParticleSpellEffects.dark.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,5f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString(), 0.6f,5f,0.35f,alphaDefault, 0.1f);
                    
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,5f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.6f,5f,0.35f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString());
                    GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.75f,5.05f);
                }
            }
            if(selectedspellIn.Equals(EParticleSpellEffects.darkbuff.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,5f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString(), 0.6f,5f,0.35f,alphaDefault, 0.1f);
                    
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,5f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.6f,5f,0.35f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString());
                    GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.75f,5.05f);
                }
            }
            // The dark buff effect uses the same low 0.05f values as the light and neutral buff
            // effects, coloured purple and dark rust.
            if(selectedspellIn.Equals(EParticleSpellEffects.darkbuffeffect.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.purple.ToString(), 0.5f,0.05f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.darkrust.ToString(), 0.5f,0.05f,0.25f);
                }
            }
            
            // Dark attacks use semi-transparent black single rings. The wind, frost and arcane
            // attacks differ only in their ripple colours: white, cyan and purple.
            if(selectedspellIn.Equals(EParticleSpellEffects.castingdarkattackwind.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(),0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.whitetransparent.ToString(),0.5f,1f,0.25f);
                    
                    GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString(),0.5f,3f,0.5f,alphaDefault, 0.2f);
                    GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString(),0.75f,3f,0.5f,alphaDefault, 0.2f);
                }
            }
            if(selectedspellIn.Equals(EParticleSpellEffects.castingdarkattackfrost.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.cyansemitransparent.ToString(),0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.cyantransparent.ToString(),0.5f,1f,0.25f);
                    
                    GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString(),0.5f,3f,0.5f,alphaDefault, 0.2f);
                    GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString(),0.75f,3f,0.5f,alphaDefault, 0.2f);
                }
            }
            if(selectedspellIn.Equals(EParticleSpellEffects.castingdarkattackarcane.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.purplesemitransparent.ToString(),0.5f,1f,0.75f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.purpletransparent.ToString(),0.5f,1f,0.25f);
                    
                    GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString(),0.5f,3f,0.5f,alphaDefault, 0.2f);
                    GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString(),0.75f,3f,0.5f,alphaDefault, 0.2f);
                }
            }
            
            // Matched on a spell name from ESpellNames rather than an effect name, and not gated,
            // so it spawns on every call whatever final holds. Each velocity component is
            // (NextDouble − 0.5) × 7, which lies in [−3.5, 3.5); for example, a draw of 0.8 gives
            // 2.1.
            if(selectedspellIn.Equals(ESpellNames.summonportal1.ToString()))
            {
                // A new Random is created on each call and supplies all three velocity components,
                // so this effect does not advance the world's random stream.
                var worldRand = new Random();
                particleNexusDarkProcessing.BasePos.Set(entityIn.Pos.X,entityIn.Pos.Y,entityIn.Pos.Z);
                particleNexusDarkProcessing.AddVelocity.Set((float)(worldRand.NextDouble()-0.5)*7,(float)(worldRand.NextDouble()-0.5)*7,(float)(worldRand.NextDouble()-0.5)*7);
                particleNexusDarkProcessing.QuantityMul=1;
                particleNexusDarkProcessing.LifeLengthModifier=0.7f;
                // IsElementInnate is set to true and nothing in this method sets it back, so it
                // stays true on the shared object for any later spawn of
                // particleNexusDarkProcessing.
                particleNexusDarkProcessing.IsElementInnate = true;
                worldIn.SpawnParticles(particleNexusDarkProcessing);
            }
                
            
            /// Touch,Temporal,Water
            if(selectedspellIn.Equals(ESpellNames.transmutation1.ToString())
               ||selectedspellIn.Equals(ESpellNames.transmutation2.ToString())
               ||selectedspellIn.Equals(ESpellNames.transmutation3.ToString()))
            {
                // One ungated block covers all three transmutation spell tiers: green and dark
                // green rising rings, rotating rings, area effects and a dark green bottom burst.
                // The second argument is 1f on the rings and 1.05f on the burst, where the casting
                // light, neutral and dark blocks pass 5f and 5.05f.
                GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.3f,1f,0.5f,alphaDefault, 0.1f);
                GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.6f,1f,0.35f,alphaDefault, 0.1f);
                
                GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.3f,1f);
                GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.6f,1f,0.35f);
                
                GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.5f,0.25f);
                GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString());
                GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.75f,1.05f);
            }
            
            // The touch spells share one pattern. The colour channels are drawn once per call,
            // then a two-pass loop spawns with that one colour but fresh velocities each pass.
            // Tiers 1 to 3 of a touch share one block, so they look alike.
            if(selectedspellIn.Equals(ESpellNames.temporaltouch1.ToString())
               ||selectedspellIn.Equals(ESpellNames.temporaltouch2.ToString())
               ||selectedspellIn.Equals(ESpellNames.temporaltouch3.ToString()))
            {
                // ColorUtil.ToRgba takes alpha first, and Next(100, 200) gives alpha 100 to 199.
                // Temporal channels: red 20 + (0..124) = 20 to 144, green 80 to 204, blue 100 to
                // 224.
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 125);
                int c=new Random().Next(0, 125);
                int d=new Random().Next(0, 125);
                // Velocities come from the entity's world generator, while the colour draws above
                // come from separate new Random instances.
                Random rand = entityIn.World.Rand;
    
                for (int i = 0; i < 2; i++)
                {
                    // minPos and maxPos are the same point, the entity position offset by (0.25,
                    // −0.5, 0.25), so particles start from one spot. Each velocity component is
                    // (NextDouble − 0.5) × 10.5, in [−5.25, 5.25). The min and max vectors are
                    // drawn independently, so a min component can be larger than its max. Quantity
                    // 1, life 0.1, gravity 0, scale 1.75, quad model.
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 20+b, 80+c, 100+d), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.1f, 0f, 1.75f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.firetouch1.ToString())
               ||selectedspellIn.Equals(ESpellNames.firetouch2.ToString())
               ||selectedspellIn.Equals(ESpellNames.firetouch3.ToString()))
            {
                // Fire palette: alpha 100 to 199, red 200 to 224, green 0 to 124, blue 0 to 24, so
                // the colour runs from red to orange depending on the green draw.
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 25);
                int c=new Random().Next(0, 125);
                int d=new Random().Next(0, 25);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 2; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 200+b, c, d), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.1f, 0f, 1.75f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.watertouch1.ToString())
               ||selectedspellIn.Equals(ESpellNames.watertouch2.ToString())
               ||selectedspellIn.Equals(ESpellNames.watertouch3.ToString()))
            {
                // Water palette: red 20 to 39, green 50 to 69, blue 150 to 249, so the blue
                // channel varies most.
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 20);
                int c=new Random().Next(0, 20);
                int d=new Random().Next(0, 100);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 2; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 20+b, 50+c, 150+d), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.1f, 0f, 1.75f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.windtouch1.ToString())
               ||selectedspellIn.Equals(ESpellNames.windtouch2.ToString())
               ||selectedspellIn.Equals(ESpellNames.windtouch3.ToString()))
            {
                // A single draw b feeds red, green and blue, so every wind particle is a grey
                // between 200 and 219, with alpha 100 to 199.
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 20);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 2; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 200+b, 200+b, 200+b), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.1f, 0f, 1.75f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.earthtouch1.ToString())
               ||selectedspellIn.Equals(ESpellNames.earthtouch2.ToString())
               ||selectedspellIn.Equals(ESpellNames.earthtouch3.ToString()))
            {
                // Earth palette: red 150 to 169, green 100 to 119, blue 50 to 69, a narrow band
                // because every channel draws from 0 to 19.
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 20);
                int c=new Random().Next(0, 20);
                int d=new Random().Next(0, 20);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 2; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 150+b, 100+c, 50+d), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.1f, 0f, 1.75f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.lightningtouch1.ToString())
               ||selectedspellIn.Equals(ESpellNames.lightningtouch2.ToString())
               ||selectedspellIn.Equals(ESpellNames.lightningtouch3.ToString()))
            {
                // Lightning blue is Next(0, 2), so 0 or 1; red and green each run from 150 to 199.
                // Example: b 10, c 40, d 1 gives (160, 190, 1).
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 50);
                int c=new Random().Next(0, 50);
                int d=new Random().Next(0, 2);
                Random rand = entityIn.World.Rand;
    
                for (int i = 0; i < 2; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 150+b, 150+c, d), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.1f, 0f, 1.75f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.frosttouch1.ToString())
               ||selectedspellIn.Equals(ESpellNames.frosttouch2.ToString())
               ||selectedspellIn.Equals(ESpellNames.frosttouch3.ToString()))
            {
                // Frost palette: red 80 to 99, green 180 to 199, blue 220 to 239.
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 20);
                int c=new Random().Next(0, 20);
                int d=new Random().Next(0, 20);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 2; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 80+b, 180+c, 220+d), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.1f, 0f, 1.75f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.naturetouch1.ToString())
               ||selectedspellIn.Equals(ESpellNames.naturetouch2.ToString())
               ||selectedspellIn.Equals(ESpellNames.naturetouch3.ToString()))
            {
                // Nature palette: red 50 to 69, green 100 to 199, blue 50 to 69, so only green
                // varies widely.
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 20);
                int c=new Random().Next(0, 100);
                int d=new Random().Next(0, 20);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 2; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 50+b, 100+c, 50+d), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.1f, 0f, 1.75f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.arcanetouch1.ToString())
               ||selectedspellIn.Equals(ESpellNames.arcanetouch2.ToString())
               ||selectedspellIn.Equals(ESpellNames.arcanetouch3.ToString()))
            {
                // Arcane palette: red 100 to 149, green 20 to 69, blue 100 to 199.
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 50);
                int c=new Random().Next(0, 50);
                int d=new Random().Next(0, 100);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 2; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 100+b, 20+c, 100+d), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, -0.5f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.1f, 0f, 1.75f, EnumParticleModel.Quad, 
                        null);
                }
            }
            
            
            /// Utilities
            
            if(selectedspellIn.Equals(ESpellNames.shockwave1.ToString()))
            {
                // Twenty particles per call, all in one colour drawn before the loop: alpha 100 to
                // 199, red fixed at 250, green 50 + (1..149) = 51 to 199, blue 0.
                int a=new Random().Next(100, 200);
                int c=new Random().Next(1, 150);
                int d=new Random().Next(1, 50);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 20; i++)
                {
                    // The spawn box runs from (−0.5, 0.05, −0.5) to (0.5, 0.35, 0.5) around the
                    // entity. Velocity spans ±12 on X and Z but only ±2 on Y, so the spread is
                    // mostly horizontal. Life 0.1, gravity 0, scale 0.5.
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 250, 50+c, 0), 
                        entityIn.Pos.XYZ.AddCopy(-0.5f, 0.05f, -0.5f), 
                        entityIn.Pos.XYZ.AddCopy(0.5f, 0.35f, 0.5f), 
                        new Vec3f(-12f,-2, -12f), 
                        new Vec3f(12, 2, 12), 
                        0.1f, 0f, 0.5f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.barrier1.ToString())||selectedspellIn.Equals(ESpellNames.barrier1.ToString()))
            {
               
                // The barrier uses only reverse rings, both semi-transparent rainbow, with 0.15f
                // in the third slot and 0.75f in the last. It is ungated and spawns on every call.
                GenerateSingleReverseRotatingRingType1(worldIn, entityIn, EParticleSpellColors.rainbowsemitransparent.ToString(),0.75f,1f,0.15f,alphaDefault, 0.75f);
                GenerateSingleReverseRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbowsemitransparent.ToString(),0.75f,1f,0.15f,alphaDefault,0.75f);
            }
            if(selectedspellIn.Equals(ESpellNames.daze1.ToString()))
            {
                // Daze, root and fear each pass the same 0.5f, 1f, 0.5f and alphaDefault to two
                // area effects and differ only in colour. The ignite tiers below use the same
                // numbers as well.
                GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.5f,1f,0.5f,alphaDefault);
                GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.orange.ToString(), 0.5f,1f,0.5f,alphaDefault);
            }
            if(selectedspellIn.Equals(ESpellNames.root1.ToString()))
            {
                GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.cyansemitransparent.ToString(), 0.5f,1f,0.5f,alphaDefault);
                GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.greentransparent.ToString(), 0.5f,1f,0.5f,alphaDefault);
            }
            if(selectedspellIn.Equals(ESpellNames.fear1.ToString()))
            {
                GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.redtransparent.ToString(), 0.5f,1f,0.5f,alphaDefault);
                GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.black.ToString(), 0.5f,1f,0.5f,alphaDefault);
            }
            if(selectedspellIn.Equals(ESpellNames.resistelements1.ToString())
               ||selectedspellIn.Equals(ESpellNames.resistelements2.ToString()))
            {
                // Every resist block calls the single-ring pair with 0.5f and 1.5f and the named
                // arguments modCircleThicknessVert 0.05 and modDuration 0.5. Only the two colours
                // change from element to element, and tiers 1 and 2 look the same.
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.darkrainbow.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
            }
            if(selectedspellIn.Equals(ESpellNames.resistfire1.ToString())
               ||selectedspellIn.Equals(ESpellNames.resistfire2.ToString()))
            {
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.yellow.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.red.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
            }
            if(selectedspellIn.Equals(ESpellNames.resistwater1.ToString())
               ||selectedspellIn.Equals(ESpellNames.resistwater2.ToString()))
            {
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.blue.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
            }
            if(selectedspellIn.Equals(ESpellNames.resistwind1.ToString())
               ||selectedspellIn.Equals(ESpellNames.resistwind2.ToString()))
            {
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.lightgray.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
            }
            if(selectedspellIn.Equals(ESpellNames.resistearth1.ToString())
               ||selectedspellIn.Equals(ESpellNames.resistearth2.ToString()))
            {
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.brownsemitransparent.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.brown.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
            }
            if(selectedspellIn.Equals(ESpellNames.resistlightning1.ToString())
               ||selectedspellIn.Equals(ESpellNames.resistlightning2.ToString()))
            {
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.orange.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.yellow.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
            }
            if(selectedspellIn.Equals(ESpellNames.resistfrost1.ToString())
               ||selectedspellIn.Equals(ESpellNames.resistfrost2.ToString()))
            {
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.teal.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
            }
            if(selectedspellIn.Equals(ESpellNames.resistnature1.ToString())
               ||selectedspellIn.Equals(ESpellNames.resistnature2.ToString()))
            {
                // Nature passes dark green to both rings, so its two rings share one colour,
                // unlike every other resist block.
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
            }
            if(selectedspellIn.Equals(ESpellNames.resistarcane1.ToString())
               ||selectedspellIn.Equals(ESpellNames.resistarcane2.ToString()))
            {
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.darkpurple.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.purple.ToString(), 0.5f, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
            }
            
            
            
            // Ungated: each call spawns with quantity 0.33 on a flat layer 1 unit above the entity
            // position, spanning ±0.5 in X and Z. Velocity is zero, life 0.5, gravity 1, scale
            // 0.75, cube model. Colour: alpha 100 to 199, red 111 to 135, green 168 to 192, blue
            // 220 to 244.
            if(selectedspellIn.Equals(ESpellNames.hydration1.ToString()))
            {
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 25);
                int c=new Random().Next(0, 25);
                int d=new Random().Next(0, 25);
    
                worldIn.SpawnParticles(0.33f, ColorUtil.ToRgba(a, 111+b, 168+c, 220+d), 
                    entityIn.Pos.XYZ.AddCopy(-0.5f, 1f, -0.5f), 
                    entityIn.Pos.XYZ.AddCopy(0.5f, 1f, 0.5f), 
                    new Vec3f(0f, 0f, 0f), 
                    new Vec3f(0f, 0f, 0f), 
                    0.5f, 1f, 0.75f, EnumParticleModel.Cube, 
                    null);
            }
            
            if(selectedspellIn.Equals(ESpellNames.bindaffinity1.ToString()))
            {
                
                // Bind affinity is gated and uses dark rainbow, orange and conjuration1 layers.
                // Surfaceascent further down passes the same colours and numbers without the gate,
                // so it spawns on every call.
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.darkrainbow.ToString(), 0.3f,1f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.conjuration1.ToString(), 0.6f,1f,0.35f,alphaDefault, 0.1f);
                    
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.orange.ToString(), 0.3f,1f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.conjuration1.ToString(), 0.6f,1f,0.35f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.orange.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.conjuration1.ToString());
                }
            }
            // Fertilize spawns one cube-model particle set, with the same box, life and gravity as
            // hydration but quantity 1 and green 200 to 224. It then adds two semi-transparent
            // dark green solid rings with 0.26f and 0.46f.
            if(selectedspellIn.Equals(ESpellNames.fertilize1.ToString())
               ||selectedspellIn.Equals(ESpellNames.fertilize2.ToString())
               ||selectedspellIn.Equals(ESpellNames.fertilize3.ToString()))
            {
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 25);
                int c=new Random().Next(0, 25);
                int d=new Random().Next(0, 25);
    
                worldIn.SpawnParticles(1f, ColorUtil.ToRgba(a, 111+b, 200+c, 120+d), 
                    entityIn.Pos.XYZ.AddCopy(-0.5f, 1f, -0.5f), 
                    entityIn.Pos.XYZ.AddCopy(0.5f, 1f, 0.5f), 
                    new Vec3f(0f, 0f, 0f), 
                    new Vec3f(0f, 0f, 0f), 
                    0.5f, 1f, 0.75f, EnumParticleModel.Cube, 
                    null);
                
                GenerateSolidRingType1(worldIn, entityIn, EParticleSpellColors.darkgreensemitransparent.ToString(), 0.26f);
                GenerateSolidRingType2(worldIn, entityIn, EParticleSpellColors.darkgreensemitransparent.ToString(), 0.46f);
            }
            // All three ignite tiers share one block: orange and dark orange area effects with the
            // daze and root numbers.
            if(selectedspellIn.Equals(ESpellNames.ignite1.ToString())
               ||selectedspellIn.Equals(ESpellNames.ignite2.ToString())
               ||selectedspellIn.Equals(ESpellNames.ignite3.ToString()))
            {
                GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.orange.ToString(), 0.5f,1f,0.5f,alphaDefault);
                GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.darkorange.ToString(), 0.5f,1f,0.5f,alphaDefault);
            }
            
            
            if(selectedspellIn.Equals(ESpellNames.preservation1.ToString()))
            {
                // Preservation pairs one rainbow area effect with two conjuration1 reverse rings,
                // 0.5f in both the third and last slots.
                GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), 0.5f,1f,0.5f,alphaDefault);
                GenerateSingleReverseRotatingRingType1(worldIn, entityIn, EParticleSpellColors.conjuration1.ToString(), 0.75f,1f,0.5f,alphaDefault, 0.5f);
                GenerateSingleReverseRotatingRingType2(worldIn, entityIn, EParticleSpellColors.conjuration1.ToString(), 0.75f,1f,0.5f,alphaDefault,0.5f);
            }
            
            
            if(selectedspellIn.Equals(ESpellNames.fly1.ToString()))
            {
                // Fly uses the Down variants of the burst and area helpers. The three area layers
                // share 0.5f as the first argument and 0.25f as the third; rainbow gets 0.5f in
                // the second slot against 0.25f for cyan and white.
                GenerateBottomBurstDownType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.75f,0.25f);
                GenerateAreaOfEffectDownType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), 0.5f,0.5f,0.25f);
                GenerateAreaOfEffectDownType2(worldIn, entityIn, EParticleSpellColors.cyan.ToString(), 0.5f,0.25f,0.25f);
                GenerateAreaOfEffectDownType3(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.5f,0.25f,0.25f);
            }
            if(selectedspellIn.Equals(ESpellNames.featherfall1.ToString()))
            {
                // Featherfall draws a single rainbow solid ring with 0.5f, 0.5f and 0.25f and
                // nothing else.
                GenerateSolidRingType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), 0.5f,0.5f,0.25f);
            }
            if(selectedspellIn.Equals(ESpellNames.spikeshield1.ToString())
               ||selectedspellIn.Equals(ESpellNames.spikeshield2.ToString()))
            {
                // Tier 1 keeps 0.5f and tier 2 raises it to 1f. Inside this block one of the two
                // inner checks always matches, so the starting 0.5f is always replaced.
                float modBiggerCircle=0.5f;
                if(selectedspellIn.Equals(ESpellNames.spikeshield1.ToString())){modBiggerCircle=0.5f;}
                if(selectedspellIn.Equals(ESpellNames.spikeshield2.ToString())){modBiggerCircle=1f;}
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), modBiggerCircle, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), modBiggerCircle, 1.5f,modCircleThicknessVert:0.05f,modDuration:0.5f);
            }
            if(selectedspellIn.Equals(ESpellNames.blink1.ToString()))
            {
                // Blink and riftwalker spawn only wisp layers with 0.3f and 1f, half the 2f second
                // argument used by the casting buffs. Blink uses cyan and rainbow, riftwalker rust
                // and dark rust.
                GenerateAreaOfEffectSuspendedWispsType1(worldIn, entityIn, EParticleSpellColors.cyansemitransparent.ToString(), 0.3f,1f);
                GenerateAreaOfEffectSuspendedWispsType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), 0.3f,1f);
            }
            if(selectedspellIn.Equals(ESpellNames.riftwalker1.ToString()))
            {
                GenerateAreaOfEffectSuspendedWispsType1(worldIn, entityIn, EParticleSpellColors.rust.ToString(), 0.3f,1f);
                GenerateAreaOfEffectSuspendedWispsType2(worldIn, entityIn, EParticleSpellColors.darkrust.ToString(), 0.3f,1f);
            }
            if(selectedspellIn.Equals(ESpellNames.surfaceascent1.ToString())
               ||selectedspellIn.Equals(ESpellNames.surfaceascent2.ToString()))
            {
                GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.darkrainbow.ToString(), 0.3f,1f,0.5f,alphaDefault, 0.1f);
                GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.conjuration1.ToString(), 0.6f,1f,0.35f,alphaDefault, 0.1f);
                
                GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.orange.ToString(), 0.3f,1f);
                GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.conjuration1.ToString(), 0.6f,1f,0.35f);
                
                GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.orange.ToString(), 0.5f,0.25f);
                GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.conjuration1.ToString());
            }
            if(selectedspellIn.Equals(ESpellNames.telekinesis1.ToString())
               ||selectedspellIn.Equals(ESpellNames.telekinesis2.ToString())
               ||selectedspellIn.Equals(ESpellNames.telekinesis3.ToString()))
            {
                // Telekinesis lays three area layers with 0.3f, 2f and 0.15f in white, rainbow and
                // dark rainbow, then two rainbow rotating rings. GenerateRotatingRingType2 gets
                // only two numbers here, so its third parameter falls back to its default.
                GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,2f,0.15f);
                GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), 0.3f,2f,0.15f);
                GenerateAreaOfEffectType3(worldIn, entityIn, EParticleSpellColors.darkrainbow.ToString(), 0.3f,2f,0.15f);
                
                GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), 0.3f,2f);
                GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), 0.3f,2f);
            }
            if(selectedspellIn.Equals(ESpellNames.shadowstep1.ToString()))
            {
                // Shadowstep passes 0.15f as a third argument to the Type2 area effect only. The
                // black Type1 layer takes its default third argument.
                GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.black.ToString(), 0.3f,1f);
                GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.blacktransparent.ToString(), 0.3f,1f,0.15f);
            }
            if(selectedspellIn.Equals(ESpellNames.mendobject1.ToString()))
            {
                // Mend object uses one white area layer, two conjuration1 area layers and two
                // conjuration1 rotating rings, all with 0.3f and 1f.
                GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,1f,0.15f);
                GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.conjuration1.ToString(), 0.3f,1f,0.15f);
                GenerateAreaOfEffectType3(worldIn, entityIn, EParticleSpellColors.conjuration1.ToString(), 0.3f,1f,0.15f);
                
                GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.conjuration1.ToString(), 0.3f,1f);
                GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.conjuration1.ToString(), 0.3f,1f);
            }
            if(selectedspellIn.Equals(ESpellNames.reap1.ToString())
               ||selectedspellIn.Equals(ESpellNames.reap2.ToString())
               ||selectedspellIn.Equals(ESpellNames.reap3.ToString()))
            {
                // Reap tiers 1 to 3 share two area layers in semi-transparent dark green and
                // semi-transparent black.
                GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.darkgreensemitransparent.ToString(), 0.3f,1f,0.15f);
                GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.blacksemitransparent.ToString(), 0.3f,1f,0.15f);
            }
            
            if(selectedspellIn.Equals(ESpellNames.flashheal1.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    // flashheal1, flashheal2, regeneration1 and regeneration2 pass exactly the
                    // same values as the transmutation spell block: green and dark green rings,
                    // area effects and a 1.05f burst. The only difference is the gate, which
                    // limits them to about one call in five while transmutation spawns every call.
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.3f,1f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.6f,1f,0.35f,alphaDefault, 0.1f);
                    
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.3f,1f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.6f,1f,0.35f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString());
                    GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.75f,1.05f);
                }
            }
            
            if(selectedspellIn.Equals(ESpellNames.flashheal2.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.3f,1f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.6f,1f,0.35f,alphaDefault, 0.1f);
                    
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.3f,1f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.6f,1f,0.35f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString());
                    GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.75f,1.05f);
                }
            }
            
            if(selectedspellIn.Equals(ESpellNames.regeneration1.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.3f,1f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.6f,1f,0.35f,alphaDefault, 0.1f);
                    
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.3f,1f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.6f,1f,0.35f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString());
                    GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.75f,1.05f);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.regeneration2.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.3f,1f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.6f,1f,0.35f,alphaDefault, 0.1f);
                    
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.3f,1f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.6f,1f,0.35f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.green.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString());
                    GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.darkgreen.ToString(), 0.75f,1.05f);
                }
            }
            
            
            if(selectedspellIn.Equals(ESpellNames.dispel1.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    // Both dispel tiers colour every layer purplerainbow, so the rings, area
                    // effects and burst all share one palette.
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.3f,1f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.6f,1f,0.35f,alphaDefault, 0.1f);
                    
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.3f,1f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.6f,1f,0.35f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString());
                    GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.75f,1.05f);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.dispel2.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.3f,1f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.6f,1f,0.35f,alphaDefault, 0.1f);
                    
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.3f,1f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.6f,1f,0.35f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString());
                    GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.75f,1.05f);
                }
            }
            
            
            if(selectedspellIn.Equals(ESpellNames.revive1.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    // Revive follows the dispel layout but gives the Type1 rising ring
                    // semi-transparent white and the Type1 rotating ring white.
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(), 0.3f,1f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.6f,1f,0.35f,alphaDefault, 0.1f);
                    
                    GenerateRotatingRingType1(worldIn, entityIn, EParticleSpellColors.white.ToString(), 0.3f,1f);
                    GenerateRotatingRingType2(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.6f,1f,0.35f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString());
                    GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.purplerainbow.ToString(), 0.75f,1.05f);
                }
            }
            
            if(selectedspellIn.Equals(ESpellNames.growth1.ToString())
               ||selectedspellIn.Equals(ESpellNames.growth2.ToString())
               ||selectedspellIn.Equals(ESpellNames.growth3.ToString()))
            {
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    // Growth tiers leave out the rotating-ring pair and use semi-transparent
                    // white, yellow and dark orange.
                    GenerateRotatingRingMoveUpType1(worldIn, entityIn, EParticleSpellColors.whitesemitransparent.ToString(), 0.3f,1f,0.5f,alphaDefault, 0.1f);
                    GenerateRotatingRingMoveUpType2(worldIn, entityIn, EParticleSpellColors.darkorange.ToString(), 0.6f,1f,0.35f,alphaDefault, 0.1f);
                    
                    GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.yellow.ToString(), 0.5f,0.25f);
                    GenerateAreaOfEffectType2(worldIn, entityIn, EParticleSpellColors.darkorange.ToString());
                    GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.darkorange.ToString(), 0.75f,1.05f);
                }
            }
            
            
            if(selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponfire1.ToString()))
            {
                // The summoned-weapon blocks reuse each touch palette but spawn four particles
                // from a box ±0.25 around the entity. Life is 0.075 and scale 0.5, against 0.1 and
                // 1.75 for touch particles. Fire: red 200 to 224, green 0 to 124, blue 0 to 24.
                int a=new Random().Next(100, 200);
                int c=new Random().Next(0, 25);
                int d=new Random().Next(0, 125);
                int e=new Random().Next(0, 25);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 200+c, d, e), 
                        entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.075f, 0f, 0.5f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponwater1.ToString()))
            {
                // Same ranges as watertouch: red 20 to 39, green 50 to 69, blue 150 to 249, alpha
                // 100 to 199.
                int a=new Random().Next(100, 200);
                int c=new Random().Next(0, 20);
                int d=new Random().Next(0, 20);
                int e=new Random().Next(0, 100);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 20+c, 50+d, 150+e), 
                        entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.075f, 0f, 0.5f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponwind1.ToString()))
            {
                // One draw c sets all three channels, so every particle is a grey from 200 to 219.
                int a=new Random().Next(100, 200);
                int c=new Random().Next(0, 20);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 200+c, 200+c, 200+c), 
                        entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.075f, 0f, 0.5f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponearth1.ToString()))
            {
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 20);
                int c=new Random().Next(0, 20);
                int d=new Random().Next(0, 20);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 150+b, 100+c, 50+d), 
                        entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.075f, 0f, 0.5f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponlightning1.ToString()))
            {
                // As with lightningtouch, blue is only 0 or 1, and red and green run from 150 to
                // 199.
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 50);
                int c=new Random().Next(0, 50);
                int d=new Random().Next(0, 2);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 150+b, 150+c, d), 
                        entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.075f, 0f, 0.5f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponfrost1.ToString()))
            {
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 20);
                int c=new Random().Next(0, 20);
                int d=new Random().Next(0, 20);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 80+b, 180+c, 220+d), 
                        entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.075f, 0f, 0.5f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponnature1.ToString()))
            {
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 20);
                int c=new Random().Next(0, 100);
                int d=new Random().Next(0, 20);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 50+b, 100+c, 50+d), 
                        entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.075f, 0f, 0.5f, EnumParticleModel.Quad, 
                        null);
                }
            }
            if(selectedspellIn.Equals(ESpellNames.summonobjectultimateweaponarcane1.ToString()))
            {
                int a=new Random().Next(100, 200);
                int b=new Random().Next(0, 50);
                int c=new Random().Next(0, 50);
                int d=new Random().Next(0, 100);
                Random rand = entityIn.World.Rand;

                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(1f, ColorUtil.ToRgba(a, 100+b, 20+c, 100+d), 
                        entityIn.Pos.XYZ.AddCopy(-0.25f, -0.25f, -0.25f), 
                        entityIn.Pos.XYZ.AddCopy(0.25f, 0.25f, 0.25f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        new Vec3f((float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f, (float)(rand.NextDouble() - 0.5) * 10.5f), 
                        0.075f, 0f, 0.5f, EnumParticleModel.Quad, 
                        null);
                }
            }
            
            // Scroll casts are matched on literal names. Across the three tiers the first argument
            // shrinks, 1f, 0.75f and 0.5f, while the last grows, 0.5f, 1f and 1.5f; all three are
            // ungated.
            if(selectedspellIn.Equals("castingspellscroll1"))
            {
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),1f,5f,0.5f,alphaDefault, 0.5f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),1f,5f,0.5f,alphaDefault, 0.5f);
            }
            if(selectedspellIn.Equals("castingspellscroll2"))
            {
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.75f,5f,0.5f,alphaDefault, 1f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.75f,5f,0.5f,alphaDefault, 1f);
            }
            if(selectedspellIn.Equals("castingspellscroll3"))
            {
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.5f,5f,0.5f,alphaDefault, 1.5f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.5f,5f,0.5f,alphaDefault, 1.5f);
                
                // Each velocity component of the portal burst comes from its own new Random
                // instance.
                var rand = new Random();
                var rand2 = new Random();
                var rand3 = new Random();
                // Only four of the five portal flags are written here.
                // IsPortalOnRequiresEssenceAnything keeps whatever value the shared object last
                // held, whereas the meditationinsight block clears that flag on its own object.
                particleOculusPortalCreationBurst.IsPortalOn=false;
                particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceNeutral=true;
                particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceLight=false;
                particleOculusPortalCreationBurst.IsPortalOnRequiresEssenceDark=false;
                // The burst is anchored above the eyes: entity Y plus LocalEyePos.Y plus 1.
                // Example: Y 100 and an eye offset of 1.5 give 102.5, with X and Z at the entity's
                // own position.
                particleOculusPortalCreationBurst.BasePos.Set(entityIn.Pos.X, entityIn.Pos.Y+entityIn.LocalEyePos.Y+1, entityIn.Pos.Z);
                // Each component is NextDouble − 0.5, in [−0.5, 0.5), so the burst drifts slowly
                // in one random direction.
                particleOculusPortalCreationBurst.AddVelocity.Set(((float) rand.NextDouble()) - 0.5f, ((float) rand2.NextDouble() - 0.5f), (float) rand3.NextDouble() - 0.5f);
                particleOculusPortalCreationBurst.QuantityMul=10.5f;
                // Four spawns with unchanged settings, so all four share the same base position
                // and velocity; the particle count is four times that of a single spawn at
                // QuantityMul 10.5.
                for (int i = 0; i < 4; i++)
                {
                    entityIn.World.SpawnParticles(particleOculusPortalCreationBurst);
                }
            }
            if(selectedspellIn.Equals("magictierupgrade"))
            {
                // Three ring pairs with 15f as the second argument and a last argument stepping
                // 1.5f, 1.3f and 1.1f. The block is ungated, so every call spawns all six rings.
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.5f,15f,0.5f,alphaDefault, 1.5f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.5f,15f,0.5f,alphaDefault, 1.5f);
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.5f,15f,0.5f,alphaDefault, 1.3f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.5f,15f,0.5f,alphaDefault, 1.3f);
                GenerateSingleRotatingRingType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.5f,15f,0.5f,alphaDefault, 1.1f);
                GenerateSingleRotatingRingType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.5f,15f,0.5f,alphaDefault, 1.1f);
            }
            
            if(selectedspellIn.Equals(EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString()))
            {
                // The magic-rune block effect combines a rainbow burst at 0.5f, a dark rainbow
                // burst at 0.25f and a rainbow area layer.
                GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(),0.5f,0.5f,0.5f);
                GenerateBottomBurstType2(worldIn, entityIn, EParticleSpellColors.darkrainbow.ToString(),0.25f,0.5f,0.5f);
                GenerateAreaOfEffectType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), 0.25f,1f,0.25f);
            }
            if(selectedspellIn.Equals(EParticleSpellEffects.worldmagicblockeffectcenter.ToString()))
            {
                // Besides two rainbow bottom bursts, this calls
                // SpawnParticleRitualSpellCompletionEffects twice at the entity's block position.
                // Both calls use the same name and 3.5f, and the second adds a trailing false
                // argument, so the two calls differ only in that flag.
                GenerateBottomBurstType1(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), 0.5f, 5f,0.35f,alphaDefault);
                GenerateBottomBurstType2(worldIn, entityIn, EParticleSpellColors.rainbow.ToString(), 0.25f, 5f,0.5f,alphaDefault);
                
                SpawnParticleRitualSpellCompletionEffects(worldIn, entityIn.Pos.AsBlockPos, "test",true, 3.5f);
                SpawnParticleRitualSpellCompletionEffects(worldIn, entityIn.Pos.AsBlockPos, "test",true, 3.5f,false);
                
            }
        
            if(selectedspellIn.Equals(ESpellSchool.world.ToString()))
            {
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                }
            }
            
            if(selectedspellIn.Equals(EParticleSpellEffects.toolresonatorconnect.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    // Connect, disconnect and viewer each build the same four-point pattern on
                    // their own ring objects: two roughly opposite points at a raised height and
                    // two at the entity's own height.
                    EntityPos pos1 = entityIn.Pos;
                    Random rand = entityIn.Api.World.Rand;
                    // The radius works out to 0.9: with both spreads zero, dx = 0.9 and dz = 0,
                    // and the NextDouble calls add nothing.
                    double ringradius=0.9;
                    float minX=(float)ringradius;
                    float spreadX=0.0f;
                    float minZ=0f;
                    float spreadZ=0.0f;
                    var dx = minX + (float)rand.NextDouble() * spreadX;
                    var dz = minZ + (float)rand.NextDouble() * spreadZ;
                    // counter_Generic advances by two on each pass. angle1 and angle2 are
                    // consecutive counter values times 0.05 radians, so the pattern turns by 0.1
                    // radians per pass.
                    float angle1 = counter_Generic++ * 0.05f;
                    float angle2 = counter_Generic++ * 0.05f;
                    double dist = Math.Sqrt(dx*dx+dz*dz);
                    // Ring1 sits at 0.9·(sin angle1, cos angle1) and Ring2 at the negated offset
                    // of angle2. The height (counter_Generic % 7) × 0.1 uses the counter after
                    // both increments. Example: counter 10 gives angles 0.5 and 0.55, the counter
                    // becomes 12, and 12 % 7 = 5 gives Y + 0.5; Ring1 lands at X + 0.43, Z + 0.79
                    // and Ring2 at X − 0.47, Z − 0.77.
                    particleSpellEffectToolResonatorConnectRing1.BasePos.Set(pos1.X+ Math.Sin(angle1) * dist,pos1.Y+(counter_Generic%7)*0.1f, pos1.Z + Math.Cos(angle1) * dist);
                    particleSpellEffectToolResonatorConnectRing1.QuantityMul = 0.5f;
                    particleSpellEffectToolResonatorConnectRing2.BasePos.Set(pos1.X- Math.Sin(angle2) * dist,pos1.Y+(counter_Generic%7)*0.1f, pos1.Z - Math.Cos(angle2) * dist);
                    particleSpellEffectToolResonatorConnectRing2.QuantityMul = 0.5f;
                    
                    // Ring3 and Ring4 reuse the same angles at the entity's own Y. Their positions
                    // are updated on every pass even when they are not spawned.
                    particleSpellEffectToolResonatorConnectRing3.BasePos.Set(pos1.X+ Math.Sin(angle1) * dist,pos1.Y, pos1.Z + Math.Cos(angle1) * dist);
                    particleSpellEffectToolResonatorConnectRing3.QuantityMul = 0.5f;
                    particleSpellEffectToolResonatorConnectRing4.BasePos.Set(pos1.X- Math.Sin(angle2) * dist,pos1.Y, pos1.Z - Math.Cos(angle2) * dist);
                    particleSpellEffectToolResonatorConnectRing4.QuantityMul = 0.5f;
                    
                    
                    // oneSecAccum counts passes, not time. From 0, the first pass makes it 1,
                    // which is not above 1; the second makes it 2, so it resets and Ring3 and
                    // Ring4 spawn, once every second pass. The field is shared with the disconnect
                    // and viewer blocks, so passes through any of them advance the same count.
                    if (++oneSecAccum > 1f)
                    {
                        oneSecAccum = 0;
                        entityIn.World.SpawnParticles(particleSpellEffectToolResonatorConnectRing3);
                        entityIn.World.SpawnParticles(particleSpellEffectToolResonatorConnectRing4);
                    }

                    // Ring1 and Ring2 spawn on every pass through the gate, after the optional
                    // Ring3 and Ring4.
                    entityIn.World.SpawnParticles(particleSpellEffectToolResonatorConnectRing1);
                    entityIn.World.SpawnParticles(particleSpellEffectToolResonatorConnectRing2);
                }
            }
            // Same arithmetic as connect, applied to the Disconnect ring objects. counter_Generic
            // and oneSecAccum are shared, so switching from connect to disconnect carries on the
            // same rotation and pass count.
            if(selectedspellIn.Equals(EParticleSpellEffects.toolresonatordisconnect.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    EntityPos pos1 = entityIn.Pos;
                    Random rand = entityIn.Api.World.Rand;
                    double ringradius=0.9;
                    float minX=(float)ringradius;
                    float spreadX=0.0f;
                    float minZ=0f;
                    float spreadZ=0.0f;
                    var dx = minX + (float)rand.NextDouble() * spreadX;
                    var dz = minZ + (float)rand.NextDouble() * spreadZ;
                    float angle1 = counter_Generic++ * 0.05f;
                    float angle2 = counter_Generic++ * 0.05f;
                    double dist = Math.Sqrt(dx*dx+dz*dz);
                    particleSpellEffectToolResonatorDisconnectRing1.BasePos.Set(pos1.X+ Math.Sin(angle1) * dist,pos1.Y+(counter_Generic%7)*0.1f, pos1.Z + Math.Cos(angle1) * dist);
                    particleSpellEffectToolResonatorDisconnectRing1.QuantityMul = 0.5f;
                    particleSpellEffectToolResonatorDisconnectRing2.BasePos.Set(pos1.X- Math.Sin(angle2) * dist,pos1.Y+(counter_Generic%7)*0.1f, pos1.Z - Math.Cos(angle2) * dist);
                    particleSpellEffectToolResonatorDisconnectRing2.QuantityMul = 0.5f;
                    
                    particleSpellEffectToolResonatorDisconnectRing3.BasePos.Set(pos1.X+ Math.Sin(angle1) * dist,pos1.Y, pos1.Z + Math.Cos(angle1) * dist);
                    particleSpellEffectToolResonatorDisconnectRing3.QuantityMul = 0.5f;
                    particleSpellEffectToolResonatorDisconnectRing4.BasePos.Set(pos1.X- Math.Sin(angle2) * dist,pos1.Y, pos1.Z - Math.Cos(angle2) * dist);
                    particleSpellEffectToolResonatorDisconnectRing4.QuantityMul = 0.5f;

                    if (++oneSecAccum > 1f)
                    {
                        oneSecAccum = 0;
                        entityIn.World.SpawnParticles(particleSpellEffectToolResonatorDisconnectRing3);
                        entityIn.World.SpawnParticles(particleSpellEffectToolResonatorDisconnectRing4);
                    }

                    entityIn.World.SpawnParticles(particleSpellEffectToolResonatorDisconnectRing1);
                    entityIn.World.SpawnParticles(particleSpellEffectToolResonatorDisconnectRing2);
                }
            }
            // Viewer repeats the connect arithmetic on the Viewer ring objects and shares the same
            // counter and pass count.
            if(selectedspellIn.Equals(EParticleSpellEffects.toolresonatorviewer.ToString()))
            {
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    EntityPos pos1 = entityIn.Pos;
                    Random rand = entityIn.Api.World.Rand;
                    double ringradius=0.9;
                    float minX=(float)ringradius;
                    float spreadX=0.0f;
                    float minZ=0f;
                    float spreadZ=0.0f;
                    var dx = minX + (float)rand.NextDouble() * spreadX;
                    var dz = minZ + (float)rand.NextDouble() * spreadZ;
                    float angle1 = counter_Generic++ * 0.05f;
                    float angle2 = counter_Generic++ * 0.05f;
                    double dist = Math.Sqrt(dx*dx+dz*dz);
                    particleSpellEffectToolResonatorViewerRing1.BasePos.Set(pos1.X+ Math.Sin(angle1) * dist,pos1.Y+(counter_Generic%7)*0.1f, pos1.Z + Math.Cos(angle1) * dist);
                    particleSpellEffectToolResonatorViewerRing1.QuantityMul = 0.5f;
                    particleSpellEffectToolResonatorViewerRing2.BasePos.Set(pos1.X- Math.Sin(angle2) * dist,pos1.Y+(counter_Generic%7)*0.1f, pos1.Z - Math.Cos(angle2) * dist);
                    particleSpellEffectToolResonatorViewerRing2.QuantityMul = 0.5f;
                    
                    particleSpellEffectToolResonatorViewerRing3.BasePos.Set(pos1.X+ Math.Sin(angle1) * dist,pos1.Y, pos1.Z + Math.Cos(angle1) * dist);
                    particleSpellEffectToolResonatorViewerRing3.QuantityMul = 0.5f;
                    particleSpellEffectToolResonatorViewerRing4.BasePos.Set(pos1.X- Math.Sin(angle2) * dist,pos1.Y, pos1.Z - Math.Cos(angle2) * dist);
                    particleSpellEffectToolResonatorViewerRing4.QuantityMul = 0.5f;

                    if (++oneSecAccum > 1f)
                    {
                        oneSecAccum = 0;
                        entityIn.World.SpawnParticles(particleSpellEffectToolResonatorViewerRing3);
                        entityIn.World.SpawnParticles(particleSpellEffectToolResonatorViewerRing4);
                    }

                    entityIn.World.SpawnParticles(particleSpellEffectToolResonatorViewerRing1);
                    entityIn.World.SpawnParticles(particleSpellEffectToolResonatorViewerRing2);
                }
            }
            
            // Rust world effect: a burst at the entity position and an area layer offset by +0.75
            // on X and −0.75 on Z. This block sets UseOtherColor to false on both objects, and
            // the meditationinsight1 block sets it to true.
            if(selectedspellIn.Equals(EParticleSpellEffects.rust.ToString()))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    var ripple4 = entityIn.Pos;
                    var ripple4b = entityIn.Api.World.Rand;
                    
                    particleSpellEffectWorldRustArea.UseOtherColor = false;
                    particleSpellEffectWorldRustBurst.UseOtherColor = false;
                    particleSpellEffectWorldRustArea.BasePos.Set(ripple4.X+0.75,ripple4.Y, ripple4.Z-0.75);
                    // Vertical velocity is the entity's own Motion.Y plus NextDouble in [0, 1).
                    // Example: Motion.Y −0.1 and a draw of 0.6 give 0.5.
                    particleSpellEffectWorldRustArea.AddVelocity.Set(0f, (float)ripple4.Motion.Y+(float)ripple4b.NextDouble(), 0f);
                    // AddPos (−1.5, 0, 1.5) is twice the base offset with the opposite sign. If
                    // the area is spread as base plus a fraction of AddPos, it covers −0.75 to
                    // +0.75 in X and Z around the entity.
                    particleSpellEffectWorldRustArea.AddPos.Set(-1.5, 0, 1.5);
                    particleSpellEffectWorldRustArea.QuantityMul=0.25f;
            
                    particleSpellEffectWorldRustBurst.BasePos.Set(ripple4.X,ripple4.Y, ripple4.Z);
                    // Horizontal motion is scaled by 20 and vertical motion is passed as it is.
                    // Example: Motion.X 0.05 gives 1.0, and an entity standing still gets zero
                    // velocity.
                    particleSpellEffectWorldRustBurst.AddVelocity.Set((float)ripple4.Motion.X*20f, (float)ripple4.Motion.Y, (float)ripple4.Motion.Z*20f);
                    particleSpellEffectWorldRustBurst.AddPos.Set(0, 0, 0);
                    particleSpellEffectWorldRustBurst.QuantityMul=0.25f;
                    
                    entityIn.World.SpawnParticles(particleSpellEffectWorldRustBurst);
                    entityIn.World.SpawnParticles(particleSpellEffectWorldRustArea);
                }
            }
            // Same layout and numbers as the rust block, but it first sets UseOtherColor to true
            // on both shared objects, and the rust block sets it back to false.
            if(selectedspellIn.Equals("meditationinsight1"))
            {
                
                if(final||entityIn.World.Rand.NextDouble()>0.8d)
                {
                    var ripple4 = entityIn.Pos;
                    var ripple4b = entityIn.Api.World.Rand;
                    
                    particleSpellEffectWorldRustArea.UseOtherColor = true;
                    particleSpellEffectWorldRustArea.BasePos.Set(ripple4.X+0.75,ripple4.Y, ripple4.Z-0.75);
                    particleSpellEffectWorldRustArea.AddVelocity.Set(0f, (float)ripple4.Motion.Y+(float)ripple4b.NextDouble(), 0f);
                    particleSpellEffectWorldRustArea.AddPos.Set(-1.5, 0, 1.5);
                    particleSpellEffectWorldRustArea.QuantityMul=0.25f;
            
                    particleSpellEffectWorldRustBurst.UseOtherColor = true;
                    particleSpellEffectWorldRustBurst.BasePos.Set(ripple4.X,ripple4.Y, ripple4.Z);
                    particleSpellEffectWorldRustBurst.AddVelocity.Set((float)ripple4.Motion.X*20f, (float)ripple4.Motion.Y, (float)ripple4.Motion.Z*20f);
                    particleSpellEffectWorldRustBurst.AddPos.Set(0, 0, 0);
                    particleSpellEffectWorldRustBurst.QuantityMul=0.25f;
                    
                    entityIn.World.SpawnParticles(particleSpellEffectWorldRustBurst);
                    entityIn.World.SpawnParticles(particleSpellEffectWorldRustArea);
                }
            }
            

        
        }
        
        
        
    }
}
