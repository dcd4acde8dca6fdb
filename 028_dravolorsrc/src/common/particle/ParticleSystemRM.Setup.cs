/*
 * Keeps ninety public effect objects for ParticleSystemRM, plus a block of private float counters,
 * and builds every effect object in InitEntityParticles. The effect fields start out null because
 * the constructor does nothing. They get values only when InitEntityParticles assigns each one a
 * new instance from its class's parameterless constructor. After construction nothing is
 * configured on them and nothing is shared between them. A later call swaps the references held by
 * these fields, but any copy of a reference that other code already took still points at the old
 * object. The counters survive that swap. Only oneSecAccum is zeroed by it.
 */
using global::dravolor.src.client.particle.block.magicstation;
using global::dravolor.src.client.particle.block.utility;
using global::dravolor.src.client.particle.spelleffect;
using global::dravolor.src.client.particle.spelleffect.buff;
using global::dravolor.src.client.particle.spelleffect.toolresonator;
using global::dravolor.src.client.particle.spelleffect.world;
using global::dravolor.src.client.particle.spellcasting.innate;
using global::dravolor.src.client;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace dravolor.src.common.particle
{
    public partial class ParticleSystemRM
    {
        /// <summary>
        /// Created first in InitEntityParticles. Like every other field here, it is null before
        /// that call.
        /// </summary>
        public WaterSplashParticles SplashParticleProps;

        // Thaumic Workbench particles
        public ParticleThaumicWorkbenchAreaNeutral particleThaumicWorkbenchAreaNeutral;
        /// <summary>
        /// Neutral, Light and Dark are three separate classes, not one class with a mode.
        /// InitEntityParticles builds each with no arguments and sets nothing on it afterwards.
        /// </summary>
        public ParticleThaumicWorkbenchAreaLight particleThaumicWorkbenchAreaLight;
        public ParticleThaumicWorkbenchAreaDark particleThaumicWorkbenchAreaDark;

        // Ritual Altar particles
        public ParticleRitualAltarArea particleRitualAltarArea;

        // Oculus Pedestal particles
        public ParticleOculusPedestalBurst particleOculusPedestalBurst;
        /// <summary>
        /// The pedestal burst, the portal creation burst and the portal area are three unrelated
        /// types. None of them is built from another field.
        /// </summary>
        public ParticleOculusPortalCreationBurst particleOculusPortalCreationBurst;
        public ParticleOculusPortalArea particleOculusPortalArea;

        // Nexus particles
        public ParticleNexusNeutralProcessing particleNexusNeutralProcessing;
        /// <summary>
        /// The Nexus processing set uses the same Neutral, Light and Dark split as the workbench.
        /// Each variant is its own class.
        /// </summary>
        public ParticleNexusLightProcessing particleNexusLightProcessing;
        public ParticleNexusDarkProcessing particleNexusDarkProcessing;
        /// <summary>
        /// This is the fourth Nexus field. It sits outside the Neutral, Light and Dark trio and has
        /// a class of its own.
        /// </summary>
        public ParticleNexusOnArea particleNexusOnArea;

        // Spellforge particles
        public ParticleSpellforgeBurst particleSpellforgeBurst;

        // Sanctum particles
        public ParticleSanctumUpgradeReady particleSanctumUpgradeReady;

        // Prism of Duplication particles
        public ParticlePrismOfDuplicationArea particlePrismOfDuplicationArea;

        // Rift Weaver particles
        public ParticleRiftWeaverReady particleRiftWeaverReady;

        // EssenceNexusControl particles
        public ParticleEssenceNexusBurst particleEssenceNexusBurst;

        // MagicWard particles
        public ParticleMagicWardArea particleMagicWardArea;

        // ManastreamGenerator particles
        public ParticleManastreamGeneratorArea particleManastreamGeneratorArea;

        // StabilityStabilizer particles
        public ParticleStabilityStabilizerArea particleStabilityStabilizerArea;

        // BotanicalMatrix particles
        public ParticleBotanicalMatrix1Area particleBotanicalMatrix1Area;
        /// <summary>
        /// Matrix 1 and Matrix 2 are distinct classes rather than two instances of one class. The
        /// numbered ring fields further down work the other way, since they all share
        /// ParticleSpellEffectCustomRing.
        /// </summary>
        public ParticleBotanicalMatrix2Area particleBotanicalMatrix2Area;
        public ParticleBotanicalMatrixBurst particleBotanicalMatrixBurst;

        // Rust Crystal Conversion particles
        public ParticleRustCrystalConversionArea particleRustCrystalConversionArea;

        // Magic Bridge particles
        public ParticleMagicBridgeArea particleMagicBridgeArea;

        // RiftbloomFastGrowing particles
        public ParticleRiftbloomFastGrowingArea particleRiftbloomFastGrowingArea;

        // Item particle effects — Inert Bind
        public ParticleItemInertRing1 particleItemInertRing1;
        /// <summary>
        /// The Inert Bind set has two numbered rings and one burst, each with its own class.
        /// Changing one of these types does not affect the others.
        /// </summary>
        public ParticleItemInertRing2 particleItemInertRing2;
        public ParticleItemInertBurst particleItemInertBurst;

        // Item particle effects — Tool Resonator Connect
        public ParticleSpellEffectToolResonatorConnectArea particleSpellEffectToolResonatorConnectArea;
        /// <summary>
        /// Each tool resonator set has six fields: one area, rings numbered 1 to 4, and one burst.
        /// The Connect, Disconnect and Viewer sets all follow this layout.
        /// </summary>
        public ParticleSpellEffectToolResonatorConnectRing1 particleSpellEffectToolResonatorConnectRing1;
        public ParticleSpellEffectToolResonatorConnectRing2 particleSpellEffectToolResonatorConnectRing2;
        public ParticleSpellEffectToolResonatorConnectRing3 particleSpellEffectToolResonatorConnectRing3;
        public ParticleSpellEffectToolResonatorConnectRing4 particleSpellEffectToolResonatorConnectRing4;
        public ParticleSpellEffectToolResonatorConnectBurst particleSpellEffectToolResonatorConnectBurst;

        // Item particle effects — Tool Resonator Disconnect
        public ParticleSpellEffectToolResonatorDisconnectArea particleSpellEffectToolResonatorDisconnectArea;
        /// <summary>
        /// Disconnect mirrors Connect field for field but uses its own classes. An edit to a
        /// Connect class leaves the Disconnect effects unchanged.
        /// </summary>
        public ParticleSpellEffectToolResonatorDisconnectRing1 particleSpellEffectToolResonatorDisconnectRing1;
        public ParticleSpellEffectToolResonatorDisconnectRing2 particleSpellEffectToolResonatorDisconnectRing2;
        public ParticleSpellEffectToolResonatorDisconnectRing3 particleSpellEffectToolResonatorDisconnectRing3;
        public ParticleSpellEffectToolResonatorDisconnectRing4 particleSpellEffectToolResonatorDisconnectRing4;
        public ParticleSpellEffectToolResonatorDisconnectBurst particleSpellEffectToolResonatorDisconnectBurst;

        // Item particle effects — Tool Resonator Viewer
        public ParticleSpellEffectToolResonatorViewerArea particleSpellEffectToolResonatorViewerArea;
        /// <summary>
        /// Viewer follows the same six-field layout with its own classes, so the three resonator
        /// sets can diverge independently.
        /// </summary>
        public ParticleSpellEffectToolResonatorViewerRing1 particleSpellEffectToolResonatorViewerRing1;
        public ParticleSpellEffectToolResonatorViewerRing2 particleSpellEffectToolResonatorViewerRing2;
        public ParticleSpellEffectToolResonatorViewerRing3 particleSpellEffectToolResonatorViewerRing3;
        public ParticleSpellEffectToolResonatorViewerRing4 particleSpellEffectToolResonatorViewerRing4;
        public ParticleSpellEffectToolResonatorViewerBurst particleSpellEffectToolResonatorViewerBurst;

        // Spell effect particles — World (Rust Pulse)
        public ParticleSpellEffectWorldRustArea particleSpellEffectWorldRustArea;
        /// <summary>
        /// The rust pulse has an area field and a burst field, each with its own class.
        /// </summary>
        public ParticleSpellEffectWorldRustBurst particleSpellEffectWorldRustBurst;

        // Spell effect particles - Ritual Rings with Magic Storage Bind
        public ParticleSpellEffectRitualCustomRing ParticleSpellEffectRitualCustomRing_SolidRing1Type1;
        /// <summary>
        /// ParticleSpellEffectRitualCustomRing is a different type from
        /// ParticleSpellEffectCustomRing, which the plain rings below use. A ritual ring object
        /// cannot be assigned to a plain ring field, or the reverse, without changing the field
        /// type.
        /// </summary>
        public ParticleSpellEffectRitualCustomRing ParticleSpellEffectRitualCustomRing_SolidRing1Type2;

        // Spell effect particles - Rings
        public ParticleSpellEffectCustomRing ParticleSpellEffect_SolidRing1Type1;
        /// <summary>
        /// Field names combine a style (Solid, Rotating, SingleRotating, ReverseRotating,
        /// RisingRotating), a ring number (1 or 2) and a Type (1 or 2). Five styles times two rings
        /// times two types gives the twenty ring fields.
        /// </summary>
        public ParticleSpellEffectCustomRing ParticleSpellEffect_SolidRing2Type1;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_SolidRing1Type2;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_SolidRing2Type2;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_RotatingRing1Type1;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_RotatingRing2Type1;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_RotatingRing1Type2;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_RotatingRing2Type2;
        /// <summary>
        /// Both SingleRotating Ring1 fields have a matching counter_ property. Neither
        /// SingleRotating Ring2 field has one.
        /// </summary>
        public ParticleSpellEffectCustomRing ParticleSpellEffect_SingleRotatingRing1Type1;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_SingleRotatingRing2Type1;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_SingleRotatingRing1Type2;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_SingleRotatingRing2Type2;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_ReverseRotatingRing1Type1;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_ReverseRotatingRing2Type1;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_ReverseRotatingRing1Type2;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_ReverseRotatingRing2Type2;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_RisingRotatingRing1Type1;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_RisingRotatingRing2Type1;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_RisingRotatingRing1Type2;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_RisingRotatingRing2Type2;

        // Spell effect particles - Hand bursts
        public ParticleSpellEffectCustomPoint ParticleSpellEffect_HandBurstPoint1Type1;
        /// <summary>
        /// The hand bursts go up to Type3, while the rings stop at Type2. All three hand bursts
        /// share ParticleSpellEffectCustomPoint.
        /// </summary>
        public ParticleSpellEffectCustomPoint ParticleSpellEffect_HandBurstPoint1Type2;
        public ParticleSpellEffectCustomPoint ParticleSpellEffect_HandBurstPoint1Type3;

        // Spell effect particles - AoE
        public ParticleSpellEffectCustomRing ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1;
        /// <summary>
        /// The suspended wisps use the same ParticleSpellEffectCustomRing type as the twenty rings,
        /// even though they are listed under the AoE heading.
        /// </summary>
        public ParticleSpellEffectCustomRing ParticleSpellEffect_AreaOfEffectSuspendedWisps2Type1;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_AreaOfEffectSuspendedWisps2Type2;

        /// <summary>
        /// The two twinkle fields also use the ring class, and each has a counter_ property with a
        /// matching name.
        /// </summary>
        public ParticleSpellEffectCustomRing ParticleSpellEffect_BottomRingTwinkleType1;
        public ParticleSpellEffectCustomRing ParticleSpellEffect_BottomRingTwinkleType2;

        /// <summary>
        /// Area effects come in three Type variants, each its own ParticleSpellEffectCustomArea.
        /// </summary>
        public ParticleSpellEffectCustomArea ParticleSpellEffect_AreaOfEffect1Type1;
        public ParticleSpellEffectCustomArea ParticleSpellEffect_AreaOfEffect1Type2;
        public ParticleSpellEffectCustomArea ParticleSpellEffect_AreaOfEffect1Type3;

        /// <summary>
        /// The Down variants use a separate class, ParticleSpellEffectCustomAreaDown. They cannot
        /// be swapped with the plain area fields without changing the field type.
        /// </summary>
        public ParticleSpellEffectCustomAreaDown ParticleSpellEffect_AreaOfEffectDown1Type1;
        public ParticleSpellEffectCustomAreaDown ParticleSpellEffect_AreaOfEffectDown1Type2;
        public ParticleSpellEffectCustomAreaDown ParticleSpellEffect_AreaOfEffectDown1Type3;

        // Spell effect particles - Bursts
        public ParticleSpellEffectCustomBurst ParticleSpellEffect_Burst1Type1;
        /// <summary>
        /// The plain bursts stop at Type2, while the area effects above go up to Type3.
        /// </summary>
        public ParticleSpellEffectCustomBurst ParticleSpellEffect_Burst1Type2;

        /// <summary>
        /// The downward bursts use their own class, apart from the plain bursts above.
        /// </summary>
        public ParticleSpellEffectCustomBurstDown ParticleSpellEffect_BurstDown1Type1;
        /// <summary>
        /// There are two downward bursts, Type1 and Type2, matching the two plain bursts in count.
        /// </summary>
        public ParticleSpellEffectCustomBurstDown ParticleSpellEffect_BurstDown1Type2;

        // Counter utilities
        private float counter_Generic { get; set; }

        /// <summary>
        /// Counters are matched to ring fields only by name. Of the twenty ring fields, eighteen
        /// have a counter: four each for Solid, Rotating, ReverseRotating and RisingRotating, and
        /// two for SingleRotating.
        /// </summary>
        private float counter_SolidRing1Type1 { get; set; }
        private float counter_SolidRing2Type1 { get; set; }
        private float counter_SolidRing1Type2 { get; set; }
        private float counter_SolidRing2Type2 { get; set; }
        private float counter_ReverseRotatingRing1Type1 { get; set; }
        private float counter_ReverseRotatingRing2Type1 { get; set; }
        private float counter_ReverseRotatingRing1Type2 { get; set; }
        private float counter_ReverseRotatingRing2Type2 { get; set; }
        private float counter_SingleRotatingRing1Type1 { get; set; }
        private float counter_SingleRotatingRing1Type2 { get; set; }
        private float counter_RotatingRing1Type1 { get; set; }
        private float counter_RotatingRing2Type1 { get; set; }
        private float counter_RotatingRing1Type2 { get; set; }
        private float counter_RotatingRing2Type2 { get; set; }
        private float counter_RisingRotatingRing1Type1 { get; set; }
        private float counter_RisingRotatingRing2Type1 { get; set; }
        private float counter_RisingRotatingRing1Type2 { get; set; }
        private float counter_RisingRotatingRing2Type2 { get; set; }

        /// <summary>
        /// Only the Wisps1 variants and the two twinkle rings have counters here. Wisps2Type1 and
        /// Wisps2Type2 have none.
        /// </summary>
        private float counter_AreaOfEffectSuspendedWisps1Type1 { get; set; }
        private float counter_AreaOfEffectSuspendedWisps1Type2 { get; set; }
        private float counter_BottomRingTwinkleType1 { get; set; }
        private float counter_BottomRingTwinkleType2 { get; set; }

        /// <summary>
        /// A float accumulator. Since InitEntityParticles resets it to zero, a repeated init starts
        /// its timing over while the ring counters continue.
        /// </summary>
        private float oneSecAccum { get; set; }

        /// <summary>
        /// The constructor does nothing, so every effect field stays null until InitEntityParticles
        /// runs. Code that reads these fields must not run before that call.
        /// </summary>
        public ParticleSystemRM()
        {
        }

        /// <summary>
        /// Creates one fresh instance for every effect field. Calling it again replaces every
        /// instance, so any setup done on the old objects is lost. It resets oneSecAccum, but none
        /// of the counter_ properties.
        /// </summary>
        public void InitEntityParticles()
        {
            // InitEntityParticles only performs assignments, one after another. If a constructor
            // throws, every field after it keeps its previous value, which is null on the first
            // run, and the exception propagates to the caller.
            SplashParticleProps = new WaterSplashParticles();

            // These two are created before the ritual rings and the station effects. No field
            // depends on another, so the order of the assignments has no effect.
            particleRustCrystalConversionArea = new ParticleRustCrystalConversionArea();
            particleRiftbloomFastGrowingArea = new ParticleRiftbloomFastGrowingArea();

            // Each ritual ring gets its own object, so the Type1 and Type2 variants can be
            // configured apart.
            ParticleSpellEffectRitualCustomRing_SolidRing1Type1 = new ParticleSpellEffectRitualCustomRing();
            ParticleSpellEffectRitualCustomRing_SolidRing1Type2 = new ParticleSpellEffectRitualCustomRing();

            // Each workbench field gets exactly one new instance, and no instance is shared
            // between two fields.
            particleThaumicWorkbenchAreaNeutral = new ParticleThaumicWorkbenchAreaNeutral();
            particleThaumicWorkbenchAreaLight = new ParticleThaumicWorkbenchAreaLight();
            particleThaumicWorkbenchAreaDark = new ParticleThaumicWorkbenchAreaDark();

            particleRitualAltarArea = new ParticleRitualAltarArea();

            // The three Oculus objects are created in the same order as their field declarations.
            particleOculusPedestalBurst = new ParticleOculusPedestalBurst();
            particleOculusPortalCreationBurst = new ParticleOculusPortalCreationBurst();
            particleOculusPortalArea = new ParticleOculusPortalArea();

            // All four Nexus fields are created together, including the On area field that sits
            // outside the Neutral, Light and Dark trio.
            particleNexusNeutralProcessing = new ParticleNexusNeutralProcessing();
            particleNexusLightProcessing = new ParticleNexusLightProcessing();
            particleNexusDarkProcessing = new ParticleNexusDarkProcessing();
            particleNexusOnArea = new ParticleNexusOnArea();

            particleSpellforgeBurst = new ParticleSpellforgeBurst();

            particleSanctumUpgradeReady = new ParticleSanctumUpgradeReady();

            particlePrismOfDuplicationArea = new ParticlePrismOfDuplicationArea();

            particleRiftWeaverReady = new ParticleRiftWeaverReady();

            particleEssenceNexusBurst = new ParticleEssenceNexusBurst();

            particleMagicWardArea = new ParticleMagicWardArea();

            particleManastreamGeneratorArea = new ParticleManastreamGeneratorArea();

            particleStabilityStabilizerArea = new ParticleStabilityStabilizerArea();

            // Both matrix areas and the matrix burst are created here, each from its own class.
            particleBotanicalMatrix1Area = new ParticleBotanicalMatrix1Area();
            particleBotanicalMatrix2Area = new ParticleBotanicalMatrix2Area();
            particleBotanicalMatrixBurst = new ParticleBotanicalMatrixBurst();

            particleMagicBridgeArea = new ParticleMagicBridgeArea();

            // The two Inert rings and the Inert burst are created together, completing the Inert
            // Bind set.
            particleItemInertRing1 = new ParticleItemInertRing1();
            particleItemInertRing2 = new ParticleItemInertRing2();
            particleItemInertBurst = new ParticleItemInertBurst();

            // Every tool resonator effect is created here, so none of them is null once init has
            // finished.
            particleSpellEffectToolResonatorConnectArea = new ParticleSpellEffectToolResonatorConnectArea();
            particleSpellEffectToolResonatorConnectRing1 = new ParticleSpellEffectToolResonatorConnectRing1();
            particleSpellEffectToolResonatorConnectRing2 = new ParticleSpellEffectToolResonatorConnectRing2();
            particleSpellEffectToolResonatorConnectRing3 = new ParticleSpellEffectToolResonatorConnectRing3();
            particleSpellEffectToolResonatorConnectRing4 = new ParticleSpellEffectToolResonatorConnectRing4();
            particleSpellEffectToolResonatorConnectBurst = new ParticleSpellEffectToolResonatorConnectBurst();

            // The Disconnect set is created in the same order as Connect: area first, then rings 1
            // to 4, then the burst.
            particleSpellEffectToolResonatorDisconnectArea = new ParticleSpellEffectToolResonatorDisconnectArea();
            particleSpellEffectToolResonatorDisconnectRing1 = new ParticleSpellEffectToolResonatorDisconnectRing1();
            particleSpellEffectToolResonatorDisconnectRing2 = new ParticleSpellEffectToolResonatorDisconnectRing2();
            particleSpellEffectToolResonatorDisconnectRing3 = new ParticleSpellEffectToolResonatorDisconnectRing3();
            particleSpellEffectToolResonatorDisconnectRing4 = new ParticleSpellEffectToolResonatorDisconnectRing4();
            particleSpellEffectToolResonatorDisconnectBurst = new ParticleSpellEffectToolResonatorDisconnectBurst();

            // The Viewer set repeats that order, so all eighteen resonator fields are set once
            // init has finished.
            particleSpellEffectToolResonatorViewerArea = new ParticleSpellEffectToolResonatorViewerArea();
            particleSpellEffectToolResonatorViewerRing1 = new ParticleSpellEffectToolResonatorViewerRing1();
            particleSpellEffectToolResonatorViewerRing2 = new ParticleSpellEffectToolResonatorViewerRing2();
            particleSpellEffectToolResonatorViewerRing3 = new ParticleSpellEffectToolResonatorViewerRing3();
            particleSpellEffectToolResonatorViewerRing4 = new ParticleSpellEffectToolResonatorViewerRing4();
            particleSpellEffectToolResonatorViewerBurst = new ParticleSpellEffectToolResonatorViewerBurst();

            // Created alongside the other world spell effects and null before init.
            particleSpellEffectWorldRustArea = new ParticleSpellEffectWorldRustArea();
            particleSpellEffectWorldRustBurst = new ParticleSpellEffectWorldRustBurst();

            // All twenty ring fields share the ParticleSpellEffectCustomRing type, but each gets
            // its own instance. Settings changed on one ring do not carry over to another, even
            // one of the same style.
            ParticleSpellEffect_SolidRing1Type1 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_SolidRing2Type1 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_SolidRing1Type2 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_SolidRing2Type2 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_RotatingRing1Type1 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_RotatingRing2Type1 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_RotatingRing1Type2 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_RotatingRing2Type2 = new ParticleSpellEffectCustomRing();
            // The two SingleRotating Ring2 instances are created here like the rest, even though
            // no counter_ property is paired with them.
            ParticleSpellEffect_SingleRotatingRing1Type1 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_SingleRotatingRing2Type1 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_SingleRotatingRing1Type2 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_SingleRotatingRing2Type2 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_ReverseRotatingRing1Type1 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_ReverseRotatingRing2Type1 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_ReverseRotatingRing1Type2 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_ReverseRotatingRing2Type2 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_RisingRotatingRing1Type1 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_RisingRotatingRing2Type1 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_RisingRotatingRing1Type2 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_RisingRotatingRing2Type2 = new ParticleSpellEffectCustomRing();

            // Three separate point instances, Type1 to Type3, so each hand burst variant can be
            // adjusted without affecting the other two.
            ParticleSpellEffect_HandBurstPoint1Type1 = new ParticleSpellEffectCustomPoint();
            ParticleSpellEffect_HandBurstPoint1Type2 = new ParticleSpellEffectCustomPoint();
            ParticleSpellEffect_HandBurstPoint1Type3 = new ParticleSpellEffectCustomPoint();

            // The four wisp rings and the two twinkle rings add six more independent
            // ParticleSpellEffectCustomRing instances. Together with the twenty rings above, init
            // creates twenty-six objects of that class.
            ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type1 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_AreaOfEffectSuspendedWisps2Type1 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_AreaOfEffectSuspendedWisps1Type2 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_AreaOfEffectSuspendedWisps2Type2 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_BottomRingTwinkleType1 = new ParticleSpellEffectCustomRing();
            ParticleSpellEffect_BottomRingTwinkleType2 = new ParticleSpellEffectCustomRing();

            // The three area variants are created in Type order, matching the field declarations
            // above.
            ParticleSpellEffect_AreaOfEffect1Type1 = new ParticleSpellEffectCustomArea();
            ParticleSpellEffect_AreaOfEffect1Type2 = new ParticleSpellEffectCustomArea();
            ParticleSpellEffect_AreaOfEffect1Type3 = new ParticleSpellEffectCustomArea();

            // The Down area objects come from ParticleSpellEffectCustomAreaDown, not the plain
            // area class, in Type1 to Type3 order.
            ParticleSpellEffect_AreaOfEffectDown1Type1 = new ParticleSpellEffectCustomAreaDown();
            ParticleSpellEffect_AreaOfEffectDown1Type2 = new ParticleSpellEffectCustomAreaDown();
            ParticleSpellEffect_AreaOfEffectDown1Type3 = new ParticleSpellEffectCustomAreaDown();

            // The two plain bursts and the two downward bursts are created last among the effect
            // objects.
            ParticleSpellEffect_Burst1Type1 = new ParticleSpellEffectCustomBurst();
            ParticleSpellEffect_Burst1Type2 = new ParticleSpellEffectCustomBurst();

            ParticleSpellEffect_BurstDown1Type1 = new ParticleSpellEffectCustomBurstDown();
            // This is the final effect assignment. After it, all ninety effect fields hold a new
            // instance before oneSecAccum is cleared.
            ParticleSpellEffect_BurstDown1Type2 = new ParticleSpellEffectCustomBurstDown();

            // Only this accumulator is reset here. The counter_ properties keep whatever value
            // they already had, which is zero on a new object because float defaults to 0.
            oneSecAccum = 0f;
        }
    }
}
