/*
 * Sets up the mod on the server and the client, then changes the loaded items and blocks once all
 * assets are in. StartServerSide keeps the server API and subscribes shared static handlers to
 * entity spawn, entity load and player disconnect. StartClientSide keeps the client API and
 * subscribes the same spawn and load handlers. It then registers HUD dialogs, entity renderer
 * classes under their NAME strings, a perception effect and two screen overlay renderers.
 * AssetsFinalize builds the spell and recipe tables, attaches behaviors to items and blocks by
 * testing their code paths, and ends with InitializeDisabledSpellStatusToDictionary.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using System;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.Server;
using Vintagestory.API.Util;
using Vintagestory.API.Client.Tesselation;
using dravolor.src.client;
using dravolor.src.client.renderer;
using dravolor.src.client.renderer.block;
using dravolor.src.common.collectiblebehavior;
using dravolor.src.common.blockbehavior;
using dravolor.src.common.block.crystal;
using dravolor.src.client.renderer.spell.animateobject;
using dravolor.src.client.renderer.overlay;
using dravolor.src.system.perceptioneffects;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        /// <summary>
        /// Server entry point, run once when the mod starts on the server. The base call runs first
        /// so ModSystem's own setup happens before any handlers are subscribed.
        /// </summary>
        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);

            // Stores the server API in sapi so other members of this partial class can reach the
            // server world after startup.
            this.sapi = api;
            api.Event.PlayerJoin += (player =>
            {
                
            });

            // The same static ModSystemRMEvent handlers are subscribed on the client as well, so
            // their code runs on whichever side raises the spawn or load event.
            api.Event.OnEntitySpawn += ModSystemRMEvent.ModSystemRMEvent_OnEntitySpawn;
            api.Event.OnEntityLoaded += ModSystemRMEvent.ModSystemRMEvent_OnEntityLoaded;

            // Only the server subscribes to disconnects; StartClientSide has no matching
            // subscription.
            api.Event.PlayerDisconnect += ModSystemRMEvent.ModSystemRMEvent_PlayerDisconnect;
        }

        /// <summary>
        /// Client entry point, run once when the mod starts on the client. It mirrors the server
        /// setup, then adds the UI and rendering registrations that exist only on this side.
        /// </summary>
        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);

            // Stores the client API in capi so other members of this partial class can use it
            // after startup.
            this.capi = api;
            api.Event.PlayerJoin += (player =>
            {
                
            });

            api.Event.OnEntitySpawn += ModSystemRMEvent.ModSystemRMEvent_OnEntitySpawn;
            api.Event.OnEntityLoaded += ModSystemRMEvent.ModSystemRMEvent_OnEntityLoaded;

            // Each of the four HUD dialogs is built with the client API and registered with the
            // GUI manager, which then owns its open, close and draw cycle.
            api.Gui.RegisterDialog(new HudPlayerManaBarRM(api));
            api.Gui.RegisterDialog(new HudPlayerCastBarRM(api));
            api.Gui.RegisterDialog(new HudPlayerMaxManaExpBarRM(api));
            api.Gui.RegisterDialog(new HudPlayerBuffListRM(api));

            // Each renderer class is registered under the string in its own NAME constant. An
            // entity type whose client renderer names that string gets this class created for it,
            // so NAME and the asset's renderer name must match exactly.
            api.RegisterEntityRendererClass(ShapeEntityRendererSpellRustOrbRM.NAME, typeof(ShapeEntityRendererSpellRustOrbRM)       );
            api.RegisterEntityRendererClass(ShapeEntityRendererSpellRustNovaRM.NAME, typeof(ShapeEntityRendererSpellRustNovaRM)       );
            api.RegisterEntityRendererClass(ShapeEntityRendererSpellSummonLightRM.NAME, typeof(ShapeEntityRendererSpellSummonLightRM)     );
            api.RegisterEntityRendererClass(ShapeEntityRendererSpellTransmutationRM.NAME, typeof(ShapeEntityRendererSpellTransmutationRM) );
            api.RegisterEntityRendererClass(ShapeEntityRendererSpellCorpseExplosionRM.NAME, typeof(ShapeEntityRendererSpellCorpseExplosionRM) );
            api.RegisterEntityRendererClass(ShapeEntityRendererSpellRegenerationRM.NAME, typeof(ShapeEntityRendererSpellRegenerationRM)     );
            api.RegisterEntityRendererClass(ShapeEntityRendererSpellCleansingLightRM.NAME, typeof(ShapeEntityRendererSpellCleansingLightRM)     );
            

            // Classes for the magic stations, portals and summon-light blocks go into the same
            // entity renderer registry, keyed the same way by their NAME constants.
            api.RegisterEntityRendererClass(MagicStationDevouringVoidRendererRM.NAME, typeof(MagicStationDevouringVoidRendererRM)     );
            api.RegisterEntityRendererClass(MagicStationCelestialPrismRendererRM.NAME, typeof(MagicStationCelestialPrismRendererRM)     );
            api.RegisterEntityRendererClass(ShapeBlockStationGatewayPortalRendererRM.NAME, typeof(ShapeBlockStationGatewayPortalRendererRM) );
            api.RegisterEntityRendererClass(ShapeBlockSpellSummonLightRendererRM.NAME, typeof(ShapeBlockSpellSummonLightRendererRM) );

            api.RegisterEntityRendererClass(ShapeEntityRendererElementalCreatureRM.NAME, typeof(ShapeEntityRendererElementalCreatureRM)       );
            api.RegisterEntityRendererClass(MagicStationSpellforgeRendererRM.NAME, typeof(MagicStationSpellforgeRendererRM)     );
            api.RegisterEntityRendererClass(MagicStationThaumicFoundryRendererRM.NAME, typeof(MagicStationThaumicFoundryRendererRM)     );
            api.RegisterEntityRendererClass(ShapeBlockSpellSummonPortalRendererRM.NAME, typeof(ShapeBlockSpellSummonPortalRendererRM)       );
            api.RegisterEntityRendererClass(ShapeBlockSpellSummonVoidVaultRendererRM.NAME, typeof(ShapeBlockSpellSummonVoidVaultRendererRM)       );

            // This renderer is registered by name the same way as the others, so any entity asset
            // that names it will use it.
            api.RegisterEntityRendererClass(ShapeEntityRendererSpellDebug1RM.NAME, typeof(ShapeEntityRendererSpellDebug1RM)       );

            // Renderers for the summoned, attacking, mana-regen and decompose objects, each keyed
            // by its NAME constant.
            api.RegisterEntityRendererClass(ShapeEntityRendererSpellSummonedObjectRM.NAME, typeof(ShapeEntityRendererSpellSummonedObjectRM)     );
            api.RegisterEntityRendererClass(ShapeEntityRendererSpellAttackingObjectRM.NAME, typeof(ShapeEntityRendererSpellAttackingObjectRM)     );
            api.RegisterEntityRendererClass(ShapeEntityRendererSpellManaRegenObjectRM.NAME, typeof(ShapeEntityRendererSpellManaRegenObjectRM)     );
            api.RegisterEntityRendererClass(ShapeEntityRendererSpellDecomposeObjectRM.NAME, typeof(ShapeEntityRendererSpellDecomposeObjectRM)     );

            // The animated-object renderer, registered by its NAME constant like the spell
            // renderers above.
            api.RegisterEntityRendererClass(ShapeEntityAnimatedObjectRM.NAME, typeof(ShapeEntityAnimatedObjectRM) );
            
            // The effect is registered under the code "rustsickness", and the trigger on the next
            // line looks it up by that same string. If the two strings differ, the trigger will
            // not reach this effect.
            api.Render.PerceptionEffects.RegisterPerceptionEffect(new RustSicknessPerceptionEffect(api), "rustsickness");
            // Triggers the effect just registered, right after registration, with an intensity of
            // 1f.
            api.Render.PerceptionEffects.TriggerEffect("rustsickness", 1f, true);

            // The overlay is kept in the rustSicknessOverlayRenderer field so other members can
            // reach it later. It is registered for the Ortho stage, which draws in 2D screen space
            // over the 3D scene.
            rustSicknessOverlayRenderer = new RustSicknessOverlayRenderer(api);
            api.Event.RegisterRenderer(rustSicknessOverlayRenderer, EnumRenderStage.Ortho);
            
            // The blind overlay is built and registered the same way as the rust sickness overlay.
            // It is also drawn at the Ortho stage and kept in its own field.
            blindOverlayRenderer = new BlindOverlayRenderer(api);
            api.Event.RegisterRenderer(blindOverlayRenderer, EnumRenderStage.Ortho);
        }




        /// <summary>
        /// Runs after every item and block has been loaded, so each Code is known and behaviors can
        /// be added before the collectibles are used. The table-building calls come before the
        /// behavior loops, and the disabled-spell dictionary is set up last.
        /// </summary>
        public override void AssetsFinalize(ICoreAPI api)
        {
            // SpellList fills the spell table.
            this.SpellList();
            // OculusRecipeList fills the Oculus recipe table.
            this.OculusRecipeList();
            // ArclightFurnaceRecipeList fills the Arclight Furnace recipe table.
            this.ArclightFurnaceRecipeList();
            // ThaumicFoundryRecipeList fills the Thaumic Foundry recipe table.
            this.ThaumicFoundryRecipeList();
            // InitMeditationInsight sets up the meditation insight data. The block loop below
            // attaches BlockBehaviorMeditationInsightRM to the matching blocks.
            this.InitMeditationInsight();

            // InitNamesForUnlockedPets sets up the names for unlocked pets.
            this.InitNamesForUnlockedPets();

            // Visits every registered item. Each behavior is added only if the item does not
            // already have one of that type, so a behavior declared in the item's own asset is
            // never doubled.
            api.World.Items.Foreach(item =>
            {
                // Items with a null Code are skipped, because every test below reads Code.Path or
                // Code.Domain.
                if (item.Code != null)
                {
                    if (!item.HasBehavior<CollectibleBehaviorThaumicFoundryUpgradeSlotRM>(false))
                    {
                        // This is a substring match on the path in any domain, so both
                        // "artifactcore-fire" and "fooartifactcore-bar" qualify.
                        if (item.Code.Path.Contains("artifactcore-"))
                        {
                            // Append returns a new, longer array instead of growing the existing
                            // one. That is why the result is assigned back to
                            // CollectibleBehaviors; without the assignment the behavior would be
                            // lost.
                            item.CollectibleBehaviors = item.CollectibleBehaviors.Append(new CollectibleBehaviorThaumicFoundryUpgradeSlotRM((Item)item));
                        }
                    }

                    if (!item.HasBehavior<CollectibleBehaviorCatalystRM>(false))
                    {
                        // Any one of the listed substrings in any domain qualifies, unless the
                        // path also contains "tooltablet". For example, "xegonite-ingot" gets the
                        // catalyst behavior, while "tooltablet-xegonite" does not.
                        if (
                                (
                                    item.Code.Path.Contains("rusticcompound")
                                    || item.Code.Path.Contains("essencecore")
                                    || item.Code.Path.Contains("runicscroll-")
                                    || item.Code.Path.Contains("astralith")
                                    || item.Code.Path.Contains("xegonite")
                                    || item.Code.Path.Contains("netherite")
                                    || item.Code.Path.Contains("abysium")
                                )
                                && !item.Code.Path.Contains("tooltablet")
                           )
                        {
                            item.CollectibleBehaviors = item.CollectibleBehaviors.Append(new CollectibleBehaviorCatalystRM((Item)item));
                        }
                    }

                    if (!item.HasBehavior<CollectibleBehaviorManaInfusionRM>(false))
                    {
                        // Unlike the substring tests above, these use exact path equality together
                        // with a domain check. "game:plank-oak" qualifies, but
                        // "game:plank-oak-aged" and "dravolor:stick" do not. Only the two listed
                        // rods qualify in the dravolor domain.
                        if (
                                (
                                    item.Code.Domain.Equals("game") &&
                                    (
                                        item.Code.Path.Equals("stick")
                                        || item.Code.Path.Equals("bamboostakes")
                                        || item.Code.Path.Equals("bone")
                                        || item.Code.Path.Equals("gear-rusty")
                                        || item.Code.Path.Equals("plank-birch")
                                        || item.Code.Path.Equals("plank-oak")
                                        || item.Code.Path.Equals("plank-maple")
                                        || item.Code.Path.Equals("plank-pine")
                                        || item.Code.Path.Equals("plank-acacia")
                                        || item.Code.Path.Equals("plank-kapok")
                                        || item.Code.Path.Equals("plank-baldcypress")
                                        || item.Code.Path.Equals("plank-larch")
                                        || item.Code.Path.Equals("plank-redwood")
                                        || item.Code.Path.Equals("plank-ebony")
                                        || item.Code.Path.Equals("plank-walnut")
                                        || item.Code.Path.Equals("plank-purpleheart")
                                        || item.Code.Path.Equals("rod-silver")
                                        || item.Code.Path.Equals("rod-bismuthbronze")
                                        || item.Code.Path.Equals("rod-cupronickel")
                                        || item.Code.Path.Equals("rod-meteoriciron")
                                        || item.Code.Path.Equals("rod-electrum")
                                    )
                                )
                                || (
                                    item.Code.Domain.Equals("dravolor")
                                    && (
                                        item.Code.Path.Equals("rod-eldrathium")
                                        || item.Code.Path.Equals("rod-bismuth")
                                    )
                                )
                           )
                        {
                            // The new behavior is built with the item cast to Item, and the
                            // appended array is assigned back so the behavior is kept.
                            item.CollectibleBehaviors = item.CollectibleBehaviors.Append(new CollectibleBehaviorManaInfusionRM((Item)item));
                        }
                    }
                }
            });

            // Visits every registered block and applies the same rules as the item loop: skip a
            // null Code, and skip any behavior type the block already has.
            api.World.Blocks.Foreach(block =>
            {
                if (block.Code != null)
                {
                    if (!block.HasBehavior<CollectibleBehaviorThaumicFoundryUpgradeSlotRM>(false))
                    {
                        // Every "magecandle-ritual-" path qualifies. A mana torch qualifies only
                        // when the path also contains "-lantern-" and not "-inert-", so
                        // "manatorch-x-lantern-inert-y" is left out.
                        if (
                                (block.Code.Path.Contains("magecandle-ritual-") || (block.Code.Path.Contains("manatorch-") && block.Code.Path.Contains("-lantern-") && !block.Code.Path.Contains("-inert-")) )
                           )
                        {
                            // The same upgrade-slot behavior type the items receive is added here,
                            // built with the block cast to Block.
                            block.CollectibleBehaviors = block.CollectibleBehaviors.Append(new CollectibleBehaviorThaumicFoundryUpgradeSlotRM((Block)block));
                        }
                    }

                    if (!block.HasBehavior<CollectibleBehaviorRecoverManaRM>(false))
                    {
                        // A block qualifies either by type, being a BlockLiquidContainerTopOpened,
                        // or by any of three path substrings. For example, any path containing
                        // "barrel" qualifies, whatever its domain or the rest of its code.
                        if (
                                (
                                    block is BlockLiquidContainerTopOpened
                                    || block.Code.Path.Contains("woodbucket")
                                    || block.Code.Path.Contains("barrel")
                                )
                                || block.Code.Path.Contains("enchantedchalix")
                           )
                        {
                            block.CollectibleBehaviors = block.CollectibleBehaviors.Append(new CollectibleBehaviorRecoverManaRM((Block)block));
                        }
                    }

                    if (!block.HasBehavior<BlockBehaviorMeditationInsightRM>(false))
                    {
                        // All path rules are joined into one boolean by OR, so a single matching
                        // group is enough. The xegonite, astralith, netherite and abysium groups
                        // reject paths that also contain "manatorchholder-", but the eldrathium
                        // test has no such exclusion. For example,
                        // "manatorchholder-xegonite-north" is rejected by its group, while
                        // "manatorchholder-eldrathium-north" matches. An ancient monolith, spire,
                        // marker or pylon needs both its prefix and one of "-unstable-", "-inert-"
                        // or "-permanent-" in the path.
                        bool result =
                                (
                                    block.Code.Path.Contains("riftbloom-permanent-3-")
                                    || block.Code.Path.Contains("elementalcrystals-fire-small-")
                                    || block.Code.Path.Contains("elementalcrystals-water-small-")
                                    || block.Code.Path.Contains("elementalcrystals-wind-small-")
                                    || block.Code.Path.Contains("elementalcrystals-earth-small-")
                                    || block.Code.Path.Contains("elementalcrystals-lightning-small-")
                                    || block.Code.Path.Contains("elementalcrystals-frost-small-")
                                    || block.Code.Path.Contains("elementalcrystals-nature-small-")
                                    || block.Code.Path.Contains("elementalcrystals-arcane-small-")
                                    || block.Code.Path.Contains("enchantedstone-")
                                    || block.Code.Path.Contains("magicstationobelisk-")
                                    || block.Code.Path.Contains("magicstationcelestialprism-")
                                    || block.Code.Path.Contains("magicstationdevouringvoid-")
                                    || block.Code.Path.Contains("runestone-basic")
                                    || block.Code.Path.Contains("utilityblock")
                                    || block.Code.Path.Contains("magicstationarclightfurnace-normal-")
                                    || block.Code.Path.Contains("magicstationthaumicfoundry-normal")
                                )
                                || (
                                    block.Code.Path.Contains("xegonite-")
                                    && !block.Code.Path.Contains("manatorchholder-")
                                )
                                || (
                                    block.Code.Path.Contains("astralith-")
                                    && !block.Code.Path.Contains("manatorchholder-")
                                )
                                || (
                                    block.Code.Path.Contains("netherite-")
                                    && !block.Code.Path.Contains("manatorchholder-")
                                )
                                || (
                                    block.Code.Path.Contains("runestone-advanced")
                                    || block.Code.Path.Contains("magicstationmagitrix-")
                                    || block.Code.Path.Contains("runestone-mastercraft")
                                    || block.Code.Path.Contains("elementalcrystals-fire-large-")
                                    || block.Code.Path.Contains("elementalcrystals-water-large-")
                                    || block.Code.Path.Contains("elementalcrystals-wind-large-")
                                    || block.Code.Path.Contains("elementalcrystals-earth-large-")
                                    || block.Code.Path.Contains("elementalcrystals-lightning-large-")
                                    || block.Code.Path.Contains("elementalcrystals-frost-large-")
                                    || block.Code.Path.Contains("elementalcrystals-nature-large-")
                                    || block.Code.Path.Contains("elementalcrystals-arcane-large-")
                                    || block.Code.Path.Contains("eldrathium-")
                                )
                                || (
                                    block.Code.Path.Contains("abysium-")
                                    && !block.Code.Path.Contains("manatorchholder-")
                                )
                                || (
                                    block.Code.Path.Contains("runestone-moonstone")
                                    || block.Code.Path.Contains("runestone-bloodstone")
                                )
                                || (
                                    block.Code.Path.Contains("magicstationancientmonolith-") && block.Code.Path.Contains("-unstable-")
                                )
                                || (
                                    block.Code.Path.Contains("magicstationancientspire-") && block.Code.Path.Contains("-unstable-")
                                )
                                || (
                                    block.Code.Path.Contains("magicstationancientmarker-") && block.Code.Path.Contains("-unstable-")
                                )
                                || (
                                    block.Code.Path.Contains("magicstationancientpylon-") && block.Code.Path.Contains("-unstable-")
                                )
                                || (
                                    block.Code.Path.Contains("magicstationancientmonolith-") && block.Code.Path.Contains("-inert-")
                                )
                                || (
                                    block.Code.Path.Contains("magicstationancientspire-") && block.Code.Path.Contains("-inert-")
                                )
                                || (
                                    block.Code.Path.Contains("magicstationancientmarker-") && block.Code.Path.Contains("-inert-")
                                )
                                || (
                                    block.Code.Path.Contains("magicstationancientpylon-") && block.Code.Path.Contains("-inert-")
                                )
                                || (
                                    block.Code.Path.Contains("magicstationancientmonolith-") && block.Code.Path.Contains("-permanent-")
                                )
                                || (
                                    block.Code.Path.Contains("magicstationancientspire-") && block.Code.Path.Contains("-permanent-")
                                )
                                || (
                                    block.Code.Path.Contains("magicstationancientmarker-") && block.Code.Path.Contains("-permanent-")
                                )
                                || (
                                    block.Code.Path.Contains("magicstationancientpylon-") && block.Code.Path.Contains("-permanent-")
                                );
                        // Only blocks for which some group above matched receive the behavior.
                        if (result)
                        {
                            // Two separate instances are made, one for the placed block's behavior
                            // list and one for its collectible behavior list. This lets the
                            // behavior act on both the block in the world and the block as an item
                            // stack.
                            block.BlockBehaviors = block.BlockBehaviors.Append(new BlockBehaviorMeditationInsightRM((Block)block));
                            block.CollectibleBehaviors = block.CollectibleBehaviors.Append(new BlockBehaviorMeditationInsightRM((Block)block));
                        }
                    }

                    // This uses the same pattern as meditation insight. A block qualifies by any
                    // listed path substring, by the rust-crystal and ancient-station rules that
                    // also require "-unstable-", or by being a BlockElementalCrystalRM. The type
                    // test catches such crystals whatever their path is.
                    if (!block.HasBehavior<BlockBehaviorTransmuteRM>(false))
                    {  
                        if (
                               (
                                    block.Code.Path.Contains("magicstationthaumicfoundry-burned-core-")
                                    || block.Code.Path.Contains("magicstationthaumicfoundry-normal-core-")
                                    || block.Code.Path.Contains("magicstationarclightfurnace-burned-core-")
                                    || block.Code.Path.Contains("magicstationoculus-normal-pedestal-")
                                    || block.Code.Path.Contains("magicstationobelisk-normal-")
                                    || block.Code.Path.Contains("utilityblockmagicward-")
                                    || block.Code.Path.Contains("utilityblockmanastreamgenerator-")
                                    || block.Code.Path.Contains("utilityblockstabilitystabilizer-")
                                    || block.Code.Path.Contains("utilityblockbotanicalmatrix-")
                                    || block.Code.Path.Contains("utilityblocketernalforge-")
                                    || block.Code.Path.Contains("utilityblockarcanerotor-")
                                    || block.Code.Path.Contains("utilityblockportcullis-")
                                    || block.Code.Path.Contains("magicstationmagitrix-")
                                    || block.Code.Path.Contains("manatorch-")
                                    || block.Code.Path.Contains("riftbloom-permanent-3-")
                                    || block.Code.Path.Contains("riftbloom-unstable-3-")
                                    || (
                                        block.Code.Path.Contains("elementalcrystals-rust-")
                                        && block.Code.Path.Contains("-unstable-")
                                    )
                                    || (
                                        block.Code.Path.Contains("torch-basic-burnedout-")
                                        || block.Code.Path.Contains("torch-basic-extinct-")
                                        || block.Code.Path.Contains("firepit-construct1")
                                        || block.Code.Path.Contains("leaves-")
                                        || block.Code.Path.Contains("leavesbranchy-")

                                    )
                                    || (
                                        block.Code.Path.Contains("magicstationancientmonolith-")
                                        && block.Code.Path.Contains("-unstable-")
                                    )
                                    || (
                                        block.Code.Path.Contains("magicstationancientspire-")
                                        && block.Code.Path.Contains("-unstable-")
                                    )
                                    || (
                                        block.Code.Path.Contains("magicstationancientmarker-")
                                        && block.Code.Path.Contains("-unstable-")
                                    )
                                    || (
                                        block.Code.Path.Contains("magicstationancientpylon-")
                                        && block.Code.Path.Contains("-unstable-")
                                    )

                                    || block.Code.Path.Contains("ritualsigil-")
                                    || block is BlockElementalCrystalRM
                               )
                          )
                        {
                            // As with meditation insight, separate instances go into the block
                            // behavior list and the collectible behavior list. Each appended array
                            // is assigned back.
                            block.BlockBehaviors = block.BlockBehaviors.Append(new BlockBehaviorTransmuteRM((Block)block));
                            block.CollectibleBehaviors = block.CollectibleBehaviors.Append(new BlockBehaviorTransmuteRM((Block)block));
                        }

                    }


                }
            });

            // Runs after both loops, as the last step of asset finalization.
            this.InitializeDisabledSpellStatusToDictionary();
        }

        /// <summary>
        /// Returning true for every EnumAppSide loads the system on both client and server, so both
        /// Start methods and AssetsFinalize run on their respective sides.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide side)
        {
            return true;
        }
    }
}
