/*
 * Wires the mod into the game on each side once at startup. The server side stores its API handle
 * and subscribes handlers for player join and disconnect and for entity spawn and load. The client
 * side stores its own handle and subscribes join, spawn and load handlers. It then hands HUD
 * dialogs to the GUI manager and maps renderer code names to renderer types. Finally it registers
 * and switches on a perception effect and attaches screen-space and world-space renderers, keeping
 * those renderers in fields of this partial class.
 */
using HarmonyLib;
using dravolor.src.client;
using dravolor.src.client.renderer;
using dravolor.src.client.renderer.entity.seraph;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using dravolor.src.system.perceptioneffects;
using dravolor.src.system.enums.spells;
using dravolor.src.client.renderer.overlay;

namespace dravolor.src;

public partial class DravoLor : ModSystem
{
    public override void StartServerSide(ICoreServerAPI api)
    {
        // The base startup runs before this mod's own setup, so anything it prepares is in place
        // first.
        base.StartServerSide(api);
        // The API handle is stored before any handler is subscribed, so the handle is already set
        // when the first event fires.
        sapi = api;
        api.Event.PlayerJoin += OnPlayerJoin;
        api.Event.OnEntitySpawn += OnEntitySpawn;
        api.Event.OnEntityLoaded += OnEntityLoaded;
        // Disconnect is hooked only on the server; the client side subscribes join, spawn and load
        // but no disconnect.
        api.Event.PlayerDisconnect += OnPlayerDisconnect;
    }
    public override void StartClientSide(ICoreClientAPI api)
    {
        base.StartClientSide(api);
        capi = api;
        // These three client handlers are separate methods from the server's, so each side reacts
        // to the same kinds of events in its own way.
        api.Event.PlayerJoin += OnClientPlayerJoin;
        api.Event.OnEntitySpawn += OnClientEntitySpawn;
        api.Event.OnEntityLoaded += OnClientEntityLoaded;
        // Each dialog is built with the client API and given to the GUI manager, which from then
        // on owns it; this method keeps no reference to any of them.
        api.Gui.RegisterDialog(new HudPlayerManaBarRM(api));
        api.Gui.RegisterDialog(new HudPlayerCastBarRM(api));
        api.Gui.RegisterDialog(new HudPlayerMaxManaExpBarRM(api));
        api.Gui.RegisterDialog(new HudPlayerBuffListRM(api));
        api.Gui.RegisterDialog(new HudPlayerCompanionRM(api));
        api.Gui.RegisterDialog(new HudCompanionBuffListRM(api));
        // Each renderer class exposes a NAME constant used as the registration key; an entity type
        // whose client config names that key is drawn with the mapped class.
        api.RegisterEntityRendererClass(ChannelingRingRendererRM.NAME, typeof(ChannelingRingRendererRM));
        api.RegisterEntityRendererClass(ShapeEntityRendererSpellRustOrbRM.NAME, typeof(ShapeEntityRendererSpellRustOrbRM));
        api.RegisterEntityRendererClass(ShapeEntityRendererSpellRustNovaRM.NAME, typeof(ShapeEntityRendererSpellRustNovaRM));
        api.RegisterEntityRendererClass(ShapeEntityRendererSpellSummonLightRM.NAME, typeof(ShapeEntityRendererSpellSummonLightRM));
        api.RegisterEntityRendererClass(ShapeEntityRendererSpellCorpseExplosionRM.NAME, typeof(ShapeEntityRendererSpellCorpseExplosionRM));
        api.RegisterEntityRendererClass(ShapeEntityRendererSpellSerenityRM.NAME, typeof(ShapeEntityRendererSpellSerenityRM));
        api.RegisterEntityRendererClass(ShapeEntityRendererSpellCleansingLightRM.NAME, typeof(ShapeEntityRendererSpellCleansingLightRM));
        api.RegisterEntityRendererClass(ShapeEntityRendererSpellRegenerationRM.NAME, typeof(ShapeEntityRendererSpellRegenerationRM));
        api.RegisterEntityRendererClass(ShapeEntityRendererSpellTransmutationRM.NAME, typeof(ShapeEntityRendererSpellTransmutationRM));
        api.RegisterEntityRendererClass(ShapeEntityRendererSpellDecomposeObjectRM.NAME, typeof(ShapeEntityRendererSpellDecomposeObjectRM));
        // Station and block-spell renderers live in another namespace, written out in full here,
        // but are still registered as entity renderer classes.
        api.RegisterEntityRendererClass(dravolor.src.client.renderer.block.MagicStationDevouringVoidRendererRM.NAME, typeof(dravolor.src.client.renderer.block.MagicStationDevouringVoidRendererRM));
        api.RegisterEntityRendererClass(dravolor.src.client.renderer.block.MagicStationCelestialPrismRendererRM.NAME, typeof(dravolor.src.client.renderer.block.MagicStationCelestialPrismRendererRM));
        api.RegisterEntityRendererClass(dravolor.src.client.renderer.block.ShapeBlockStationOculusPortalRendererRM.NAME, typeof(dravolor.src.client.renderer.block.ShapeBlockStationOculusPortalRendererRM));
        api.RegisterEntityRendererClass(dravolor.src.client.renderer.block.ShapeBlockStationGatewayPortalRendererRM.NAME, typeof(dravolor.src.client.renderer.block.ShapeBlockStationGatewayPortalRendererRM));
        api.RegisterEntityRendererClass(dravolor.src.client.renderer.block.ShapeBlockSpellSummonLightRendererRM.NAME, typeof(dravolor.src.client.renderer.block.ShapeBlockSpellSummonLightRendererRM));
        api.RegisterEntityRendererClass(ShapeEntityRendererElementalCreatureRM.NAME, typeof(ShapeEntityRendererElementalCreatureRM));
        api.RegisterEntityRendererClass(dravolor.src.client.renderer.block.MagicStationSpellforgeRendererRM.NAME, typeof(dravolor.src.client.renderer.block.MagicStationSpellforgeRendererRM));
        api.RegisterEntityRendererClass(dravolor.src.client.renderer.block.MagicStationThaumicFoundryPortalRendererRM.NAME, typeof(dravolor.src.client.renderer.block.MagicStationThaumicFoundryPortalRendererRM));
        api.RegisterEntityRendererClass(dravolor.src.client.renderer.block.ShapeBlockSpellSummonPortalRendererRM.NAME, typeof(dravolor.src.client.renderer.block.ShapeBlockSpellSummonPortalRendererRM));
        api.RegisterEntityRendererClass(dravolor.src.client.renderer.block.ShapeBlockSpellSummonVoidVaultRendererRM.NAME, typeof(dravolor.src.client.renderer.block.ShapeBlockSpellSummonVoidVaultRendererRM));
        api.RegisterEntityRendererClass(ShapeEntityRendererSpellDebug1RM.NAME, typeof(ShapeEntityRendererSpellDebug1RM));
        api.RegisterEntityRendererClass(ShapeEntityRendererSpellSummonedObjectRM.NAME, typeof(ShapeEntityRendererSpellSummonedObjectRM));
        api.RegisterEntityRendererClass(ShapeEntityRendererSpellAttackingObjectRM.NAME, typeof(ShapeEntityRendererSpellAttackingObjectRM));
        api.RegisterEntityRendererClass(ShapeEntityRendererSpellGravityWellRM.NAME, typeof(ShapeEntityRendererSpellGravityWellRM));
        api.RegisterEntityRendererClass(ShapeEntityRendererSpellManaRegenObjectRM.NAME, typeof(ShapeEntityRendererSpellManaRegenObjectRM));
        api.RegisterEntityRendererClass(dravolor.src.client.renderer.spell.animateobject.ShapeEntityAnimatedObjectRM.NAME, typeof(dravolor.src.client.renderer.spell.animateobject.ShapeEntityAnimatedObjectRM));

        // The effect is registered under the enum value's string name, and that same string is the
        // key the trigger call below looks up.
        api.Render.PerceptionEffects.RegisterPerceptionEffect(
            new RustSicknessPerceptionEffect(api),
            ESpellNames.rustsickness.ToString());
        // The trigger must come after registration, since it finds the effect by the same code. It
        // switches the effect on at intensity 1 as soon as the client starts.
        api.Render.PerceptionEffects.TriggerEffect(
            ESpellNames.rustsickness.ToString(),
            1f,
            true);
        
        // These four overlays draw in the Ortho stage, which is screen space after the world is
        // drawn. Each is kept in a field as well as registered with the event system.
        rustSicknessOverlayRenderer = new RustSicknessOverlayRenderer(api);
        api.Event.RegisterRenderer(rustSicknessOverlayRenderer, EnumRenderStage.Ortho);
        blindOverlayRenderer = new BlindOverlayRenderer(api);
        api.Event.RegisterRenderer(blindOverlayRenderer, EnumRenderStage.Ortho);
        nightVisionOverlayRendererRM = new NightVisionOverlayRendererRM(api);
        api.Event.RegisterRenderer(nightVisionOverlayRendererRM, EnumRenderStage.Ortho);
        nightVisionColorShiftOverlayRendererRM = new NightVisionColorShiftOverlayRendererRM(api);
        api.Event.RegisterRenderer(nightVisionColorShiftOverlayRendererRM, EnumRenderStage.Ortho);
        
        // Rust watcher sickness
        RustWatcherRenderer = new RustWatcherRendererRM(api);
        // This renderer and the next use the Opaque stage, drawing in world space with the solid
        // geometry rather than as screen overlays.
        api.Event.RegisterRenderer(RustWatcherRenderer, EnumRenderStage.Opaque);

        // Rust watcher companion
        ShapeEntityPlayerSpecialRenderer = new ShapeEntityPlayerSpecialRendererRM(api);
        // Like the watcher renderer, this instance is kept in a field and registered once; no
        // matching unregister appears in either startup method.
        api.Event.RegisterRenderer(ShapeEntityPlayerSpecialRenderer, EnumRenderStage.Opaque);
    }
}
