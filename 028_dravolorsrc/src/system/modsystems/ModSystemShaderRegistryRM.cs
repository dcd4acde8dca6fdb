/*
 * Loads every spell, magic-station, overlay, world-effect and entity shader program on client
 * start and publishes each one through a static property, so renderers can read it without holding
 * this mod system. StartClientSide uploads one shared quad mesh, subscribes ReloadShaders to the
 * client's shader-reload event and runs LoadShaders. A reload clears the tracking dictionary and
 * all static references before loading again. On disposal the programs in loadedShaders are
 * disposed, and the mesh and every static property are left null. Each program property appears in
 * three places (its declaration, LoadShaders and ClearShaderReferences), and a new one must be
 * added to all three.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace dravolor.src.system.modsystems
{
    public partial class ModSystemShaderRegistryRM : ModSystem
    {
        /// <summary>
        /// Kept for logging and so Dispose can unsubscribe from the reload event; it stays null on
        /// a server, where ShouldLoad keeps StartClientSide from running.
        /// </summary>
        private ICoreClientAPI capi;

        /// <summary>
        /// Uploaded to the GPU once at client start and shared by every user; because it is static
        /// it outlives any single instance, so Dispose both disposes it and sets it to null.
        /// </summary>
        public static MeshRef SharedProjectileQuadMesh { get; private set; }
        /// <summary>
        /// Private setters mean only this class assigns the programs; each property can be null
        /// before the first load, between ClearShaderReferences and LoadShaders during a reload,
        /// and after Dispose.
        /// </summary>
        public static IShaderProgram ShaderTestVisual1 { get; private set; }

        /*
         *  Spells/Renderers/Block overrides
         */
        public static IShaderProgram ShaderElementalProjectile { get; private set; }

        public static IShaderProgram ShaderElementalNova { get; private set; }

        public static IShaderProgram ShaderMagicStationCelestialPrismInner { get; private set; }
        public static IShaderProgram ShaderMagicStationCelestialPrismOuter { get; private set; }

        public static IShaderProgram ShaderMagicStationDevouringVoidInner { get; private set; }
        public static IShaderProgram ShaderMagicStationDevouringVoidOuter { get; private set; }

        public static IShaderProgram ShaderMagicStationSpellforgeInner { get; private set; }
        public static IShaderProgram ShaderMagicStationSpellforgeOuter { get; private set; }
        public static IShaderProgram ShaderMagicStationSpellforgeEye { get; private set; }
    
        public static IShaderProgram ShaderMagicStationThaumicFoundryPortalInner { get; private set; }
        public static IShaderProgram ShaderMagicStationThaumicFoundryPortalOuter { get; private set; }

        public static IShaderProgram ShaderMagicStationOculusPortal { get; private set; }

        public static IShaderProgram ShaderMagicStationGatewayPortal { get; private set; }

        public static IShaderProgram ShaderBlockSpellSummonLightInner { get; private set; }
        public static IShaderProgram ShaderBlockSpellSummonLightOuter { get; private set; }
        public static IShaderProgram ShaderBlockSpellSummonPortalInner { get; private set; }
        public static IShaderProgram ShaderBlockSpellSummonPortalOuter { get; private set; }
        public static IShaderProgram ShaderBlockSpellSummonVoidVaultInner { get; private set; }
        public static IShaderProgram ShaderBlockSpellSummonVoidVaultOuter { get; private set; }

        /*
         *  Entity overrides
         */
        public static IShaderProgram ShaderEntitySpellSerenity { get; private set; }
        public static IShaderProgram ShaderEntitySpellCorpseExplosion1 { get; private set; }
        public static IShaderProgram ShaderEntitySpellSummonLight1 { get; private set; }
        public static IShaderProgram ShaderEntitySpellSummonLight2 { get; private set; }

        public static IShaderProgram ShaderEntityManaRegenObject1 { get; private set; }
        public static IShaderProgram ShaderEntitySpellSummonedObject1 { get; private set; }
        public static IShaderProgram ShaderEntitySpellSummonedObjectUltimateWeapon1 { get; private set; }
        public static IShaderProgram ShaderEntitySpellVoidPulse1 { get; private set; }
        public static IShaderProgram ShaderEntitySpellGravityWell1 { get; private set; }

        public static IShaderProgram ShaderRustSicknessOverlay1 { get; private set; }
        public static IShaderProgram ShaderBlindOverlay1 { get; private set; }
        public static IShaderProgram ShaderNightVisionColorShift1 { get; private set; }

        public static IShaderProgram ShaderWorldEffectCompanionPortal1 { get; private set; }
        public static IShaderProgram ShaderWorldEffectRitualComplete { get; private set; }
        public static IShaderProgram ShaderWorldEffectAnimusDeath { get; private set; }

        public static IShaderProgram AnimusSoulStabilityRestore { get; private set; }
        public static IShaderProgram AnimusWarriorAbilityCharge { get; private set; }
        public static IShaderProgram AnimusWarriorAbilityCleave { get; private set; }
        public static IShaderProgram AnimusWardenAbilityTaunt { get; private set; }
        public static IShaderProgram AnimusWardenAbilityShieldBash { get; private set; }
        public static IShaderProgram ShaderSpellEffectPolymorph { get; private set; }
        public static IShaderProgram ShaderEntityPlayerHideHead { get; private set; }


        /// <summary>
        /// Keys compare case-insensitively; the load and reload messages report its entry count,
        /// and DisposeShaders disposes only the programs held here, not the static properties.
        /// </summary>
        private readonly Dictionary<string, IShaderProgram> loadedShaders = new Dictionary<string, IShaderProgram>(StringComparer.OrdinalIgnoreCase);

        public override bool ShouldLoad(EnumAppSide side)
        {
            // Returns true only for the client, so none of the GPU work below runs on a server.
            return side == EnumAppSide.Client;
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            capi = api;

            // Built and uploaded once here, then reached through SharedProjectileQuadMesh.
            MeshData quadMesh = QuadMeshUtil.GetQuad();
            SharedProjectileQuadMesh = api.Render.UploadMesh(quadMesh);

            // Subscribing before the first load means every later shader reload requested by the
            // client runs ReloadShaders, which rebuilds every program below.
            capi.Event.ReloadShader += ReloadShaders;

            // The result of the initial load is ignored here; on reload it is returned to the
            // event instead.
            LoadShaders();
        }

        /// <summary>
        /// Each property takes whatever LoadShaderProgram returns for its path. After the last
        /// assignment the method logs loadedShaders' count and returns true.
        /// </summary>
        private bool LoadShaders()
        {
            ShaderTestVisual1 = LoadShaderProgram("debug1/shadertestvisual1");
            ShaderElementalProjectile = LoadShaderProgram("spells/rustorb/elementalprojectile");
            ShaderElementalNova = LoadShaderProgram("spells/rustnova/elementalnova");
            ShaderMagicStationCelestialPrismInner = LoadShaderProgram("magicstations/celestialprism/shadercelestialprism-inner");
            ShaderMagicStationCelestialPrismOuter = LoadShaderProgram("magicstations/celestialprism/shadercelestialprism-outer");
            ShaderMagicStationDevouringVoidInner = LoadShaderProgram("magicstations/devouringvoid/shaderdevouringvoid-inner");
            ShaderMagicStationDevouringVoidOuter = LoadShaderProgram("magicstations/devouringvoid/shaderdevouringvoid-outer");
            ShaderMagicStationSpellforgeInner = LoadShaderProgram("magicstations/spellforge/shaderrift");
            ShaderMagicStationSpellforgeOuter = LoadShaderProgram("magicstations/spellforge/shaderriftcolored");
            ShaderMagicStationSpellforgeEye = LoadShaderProgram("magicstations/spellforge/shaderspellforgeeye");
            ShaderMagicStationThaumicFoundryPortalInner = LoadShaderProgram("magicstations/thaumicfoundry/shaderthaumicfoundryrift");
            ShaderMagicStationThaumicFoundryPortalOuter = LoadShaderProgram("magicstations/thaumicfoundry/shaderthaumicfoundryriftcolored");
            ShaderMagicStationOculusPortal = LoadShaderProgram("magicstations/oculus/oculusportal1");
            ShaderMagicStationGatewayPortal = LoadShaderProgram("magicstations/gateway/gatewayportal1");
            ShaderBlockSpellSummonLightInner = LoadShaderProgram("spells/shaderspellsummonlight-inner");
            ShaderBlockSpellSummonLightOuter = LoadShaderProgram("spells/shaderspellsummonlight-outer");
            ShaderBlockSpellSummonPortalInner = LoadShaderProgram("spells/shaderspellsummonportal-inner");
            ShaderBlockSpellSummonPortalOuter = LoadShaderProgram("spells/shaderspellsummonportal-outer");
            ShaderBlockSpellSummonVoidVaultInner = LoadShaderProgram("spells/shaderspellsummonvoidvault-inner");
            ShaderBlockSpellSummonVoidVaultOuter = LoadShaderProgram("spells/shaderspellsummonvoidvault-outer");
            ShaderEntitySpellSerenity = LoadShaderProgram("spells/shaderspell-cleansinglight");
            ShaderEntitySpellCorpseExplosion1 = LoadShaderProgram("spells/corpseexplosion/spellcorpseexplosion1");
            ShaderEntitySpellSummonLight1 = LoadShaderProgram("shaderenergyball-smooth");
            ShaderEntitySpellSummonLight2 = LoadShaderProgram("shaderenergyball-smoothfaded");
            ShaderEntityManaRegenObject1 = LoadShaderProgram("spells/giftofthemage/shaderglowingring1");
            ShaderEntitySpellSummonedObject1 = LoadShaderProgram("spells/summoneditems/ultimateweapons/shaderglowingring1");
            ShaderEntitySpellSummonedObjectUltimateWeapon1 = LoadShaderProgram("spells/summoneditems/ultimateweapons/shaderglowingring1");
            ShaderEntitySpellGravityWell1 = LoadShaderProgram("spells/gravitywell/blackhole1");
            ShaderEntitySpellVoidPulse1 = LoadShaderProgram("spells/voidpulse/shaderglowingring1");
            ShaderRustSicknessOverlay1 = LoadShaderProgram("overlay/debuff/shaderoverlay-debuffrustsickness"); 
            ShaderBlindOverlay1 = LoadShaderProgram("overlay/debuff/shaderoverlay-debuffblind");
            ShaderNightVisionColorShift1 = LoadShaderProgram("overlay/buff/shaderoverlay-nightvision");
            ShaderWorldEffectCompanionPortal1 = LoadShaderProgram("worldeffects/companionsummons/companionportal"); 
            ShaderWorldEffectRitualComplete = LoadShaderProgram("worldeffects/ritualcomplete/ritualcomplete");
            ShaderWorldEffectAnimusDeath = LoadShaderProgram("worldeffects/animus/animusdeath");
            AnimusSoulStabilityRestore = LoadShaderProgram("worldeffects/animus/animussoulstabilityrestore");
            AnimusWarriorAbilityCharge = LoadShaderProgram("worldeffects/animus/warrior/animuswarriorattackcharge");
            AnimusWarriorAbilityCleave = LoadShaderProgram("worldeffects/animus/warrior/animuswarriorattackcleave");
            AnimusWardenAbilityTaunt = LoadShaderProgram("worldeffects/animus/warden/animuswardenattacktaunt");
            AnimusWardenAbilityShieldBash = LoadShaderProgram("worldeffects/animus/warden/animuswardenattackshieldbash");
            ShaderSpellEffectPolymorph = LoadShaderProgram("spells/polymorph/cloud1");
            ShaderEntityPlayerHideHead = LoadShaderProgram("entities/seraph/headmask1");

            // Reports the number of entries in loadedShaders, not the number of properties
            // assigned above.
            capi.Logger.Notification($"[Valnetix Magic] Loaded {loadedShaders.Count} unique shaders.");
            return true;
        }

        /// <summary>
        /// Handler for the client's shader-reload event, whose bool result reports LoadShaders'
        /// outcome. Clearing comes first, so the dictionary starts empty and no static property
        /// keeps a program from the previous load while new ones are created.
        /// </summary>
        private bool ReloadShaders()
        {
            // Emptying the dictionary first makes the count logged afterwards reflect only this
            // reload.
            loadedShaders.Clear();
            ClearShaderReferences();

            bool ok = LoadShaders();

            // Logged in addition to LoadShaders' own message, so one reload writes two
            // notification lines.
            capi.Logger.Notification($"[Valnetix Magic] Recreated {loadedShaders.Count} unique shader programs.");

            return ok;
        }

        /// <summary>
        /// Sets every static program property to null, so code reading one after a clear sees null
        /// rather than a program from an earlier load. Any property left out of this list would
        /// keep its old value across reloads and after Dispose.
        /// </summary>
        private void ClearShaderReferences()
        {
            ShaderTestVisual1 = null;
            ShaderElementalProjectile = null;
            ShaderElementalNova = null;
            ShaderMagicStationCelestialPrismInner = null;
            ShaderMagicStationCelestialPrismOuter = null;
            ShaderMagicStationDevouringVoidInner = null;
            ShaderMagicStationDevouringVoidOuter = null;
            ShaderMagicStationSpellforgeInner = null;
            ShaderMagicStationSpellforgeOuter = null;
            ShaderMagicStationSpellforgeEye = null;
            ShaderMagicStationThaumicFoundryPortalInner = null;
            ShaderMagicStationThaumicFoundryPortalOuter = null;
            ShaderMagicStationOculusPortal = null;
            ShaderMagicStationGatewayPortal = null;
            ShaderBlockSpellSummonLightInner = null;
            ShaderBlockSpellSummonLightOuter = null;
            ShaderBlockSpellSummonPortalInner = null;
            ShaderBlockSpellSummonPortalOuter = null;
            ShaderBlockSpellSummonVoidVaultInner = null;
            ShaderBlockSpellSummonVoidVaultOuter = null;
            ShaderEntitySpellSerenity = null; 
            ShaderEntitySpellCorpseExplosion1 = null;
            ShaderEntitySpellSummonLight1 = null;
            ShaderEntitySpellSummonLight2 = null;
            ShaderEntityManaRegenObject1 = null;
            ShaderEntitySpellSummonedObject1 = null;
            ShaderEntitySpellSummonedObjectUltimateWeapon1 = null;
            ShaderEntitySpellGravityWell1 = null;
            ShaderEntitySpellVoidPulse1 = null;
            ShaderRustSicknessOverlay1 = null;
            ShaderBlindOverlay1 = null;
            ShaderNightVisionColorShift1 = null;
            ShaderWorldEffectCompanionPortal1 = null;
            ShaderWorldEffectRitualComplete = null;
            ShaderWorldEffectAnimusDeath = null;
            AnimusSoulStabilityRestore = null;
            AnimusWarriorAbilityCharge = null;
            AnimusWarriorAbilityCleave = null;
            AnimusWardenAbilityTaunt = null;
            AnimusWardenAbilityShieldBash = null;
            ShaderSpellEffectPolymorph = null;
            ShaderEntityPlayerHideHead = null;
        }

        /// <summary>
        /// Disposes each program held in loadedShaders, then empties the dictionary and nulls the
        /// static properties, so nothing keeps pointing at a disposed program.
        /// </summary>
        private void DisposeShaders()
        {
            foreach (IShaderProgram shader in loadedShaders.Values)
            {
                // The null-conditional call skips entries stored as null.
                shader?.Dispose();
            }

            loadedShaders.Clear();
            ClearShaderReferences();
        }

        /// <summary>
        /// Unsubscribes from the reload event first, so no reload can run LoadShaders on a mod
        /// system being torn down. The capi check covers a server and any instance where
        /// StartClientSide never ran.
        /// </summary>
        public override void Dispose()
        {
            if (capi != null)
            {
                capi.Event.ReloadShader -= ReloadShaders;
            }

            // Because the mesh is static, it is cleared here as well as disposed, which leaves no
            // reference to a freed mesh.
            SharedProjectileQuadMesh?.Dispose();
            SharedProjectileQuadMesh = null;

            DisposeShaders();

            // With capi nulled, a second Dispose call skips the unsubscribe, and the mesh and
            // dictionary steps above handle being repeated.
            capi = null;

            base.Dispose();
        }
    }
}
