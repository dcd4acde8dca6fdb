/*
 * Queues texture registrations for footprint decals, based on the client config and on which other
 * mods are loaded. Each enabled case adds one lambda to UVCoordStorage and one to TexturesManager
 * through AddPostInitMethod, so nothing is registered while init runs; the work happens only when
 * those stores invoke their queued methods. Each UVCoordStorage lambda ties an EPrintTexture entry
 * to lists of Vector4 values and sets high and low image sizes under a string key. The matching
 * TexturesManager lambda maps that same key to decal image paths. The key string must match in
 * both stores for a size to pair with its image file.
 */
using Footprints.src.managers.rendering;
using Footprints.src.utils;
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Footprints.src.managers
{
    /// <summary>
    /// Holds only the static init method below and no state of its own.
    /// </summary>
    internal class CompatibilityManager
    {
        /// <summary>
        /// Runs through independent if blocks, one per condition, and queues registrations for each
        /// block whose condition holds. Blocks do not exclude each other, so several can queue work
        /// in the same call, and calling init again queues the same lambdas again.
        /// </summary>
        internal static void init(ICoreAPI api)
        {
            // The custom player print depends only on the client config flag, not on any mod being
            // loaded.
            if (Core.ConfigClient.CustomPlayerPrints)
            {
                // Config width and height are read inside the lambda, so the values used are the
                // ones present when the queued method runs, not when init is called.
                UVCoordStorage.AddPostInitMethod(() => {
                    // The single Vector4 starts at (0, 0) and uses the configured width and
                    // height, the same pair registered as the "custom" image size below. For
                    // example, a 16 by 16 setting gives (0, 0, 16, 16) and a size of 16 by 16.
                    // Only the high print list is registered for playerCustom.
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.playerCustom, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, Core.ConfigClient.CustomPlayerTextureWidth, Core.ConfigClient.CustomPlayerTextureHeight) });

                    // High and low sizes are both set from the same config values, because both
                    // tiers point at the same image file below.
                    UVCoordStorage.RegisterImageSize_High("custom", new(Core.ConfigClient.CustomPlayerTextureWidth, Core.ConfigClient.CustomPlayerTextureHeight));
                    UVCoordStorage.RegisterImageSize_Low("custom", new(Core.ConfigClient.CustomPlayerTextureWidth, Core.ConfigClient.CustomPlayerTextureHeight));
                });
                // Both tiers map to one path, so the "custom" key uses a single decal image for
                // high and low.
                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("custom", "textures/decals/custom.png");
                    TexturesManager.RegisterTexturePath_Low("custom", "textures/decals/custom.png");
                });
            }

            // Either mod ID turns on the horse print, and both share the "equus" key and the same
            // image files.
            if (api.ModLoader.IsModEnabled("equus") || api.ModLoader.IsModEnabled("feverstonehorses"))
            {
                // The high tier uses 12 by 12 and the low tier 8 by 8. Each Vector4 is (0, 0,
                // size, size) and matches the image size registered under "equus".
                UVCoordStorage.AddPostInitMethod(() => {
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.horse, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 12f, 12f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.horse, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 8f, 8f) });

                    UVCoordStorage.RegisterImageSize_High("equus", new(12, 12));
                    UVCoordStorage.RegisterImageSize_Low("equus", new(8, 8));
                });
                // These paths use the key "equus" to pair with the sizes registered in the lambda
                // above.
                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("equus", "textures/decals/equus-feverstonehorses/high.png");
                    TexturesManager.RegisterTexturePath_Low("equus", "textures/decals/equus-feverstonehorses/low.png");
                });
            }

            // Any of three mod IDs enables the cat print, and all of them use the single "cats"
            // key.
            if (api.ModLoader.IsModEnabled("cats") || api.ModLoader.IsModEnabled("viverridae") || api.ModLoader.IsModEnabled("felinae"))
            {
                UVCoordStorage.AddPostInitMethod(() => {
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.cat, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 12f, 12f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.cat, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 8f, 8f) });
                    UVCoordStorage.RegisterImageSize_High("cats", new(12, 12));
                    UVCoordStorage.RegisterImageSize_Low("cats", new(8, 8));
                });
                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("cats", "textures/decals/cats/high.png");
                    TexturesManager.RegisterTexturePath_Low("cats", "textures/decals/cats/low.png");
                });
            }

            // Registers the player fox print with the same 12 and 8 dimensions as the horse and
            // cat blocks, under its own key.
            if (api.ModLoader.IsModEnabled("simpleanthrofoxplayer"))
            {
                UVCoordStorage.AddPostInitMethod(() => {
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.playerfox, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 12f, 12f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.playerfox, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 8f, 8f) });
                    UVCoordStorage.RegisterImageSize_High("simpleanthrofoxplayer", new(12, 12));
                    UVCoordStorage.RegisterImageSize_Low("simpleanthrofoxplayer", new(8, 8));
                });

                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("simpleanthrofoxplayer", "textures/decals/simpleanthrofoxplayer/high.png");
                    TexturesManager.RegisterTexturePath_Low("simpleanthrofoxplayer", "textures/decals/simpleanthrofoxplayer/low.png");
                });
            }

            // The auroch print uses 11 by 11 for the high tier and 8 by 8 for the low tier, under
            // the "medievalexpansionpatch" key.
            if (api.ModLoader.IsModEnabled("medievalexpansionpatch"))
            {
                UVCoordStorage.AddPostInitMethod(() => {
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.auroch, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 11f, 11f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.auroch, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 8f, 8f) });
                    UVCoordStorage.RegisterImageSize_High("medievalexpansionpatch", new(11, 11));
                    UVCoordStorage.RegisterImageSize_Low("medievalexpansionpatch", new(8, 8));
                });

                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("medievalexpansionpatch", "textures/decals/medievalexpansionpatch/high.png");
                    TexturesManager.RegisterTexturePath_Low("medievalexpansionpatch", "textures/decals/medievalexpansionpatch/low.png");
                });
            }

            // Any of three mod IDs enables this block. It registers five EPrintTexture entries
            // that all share the one "thecritterpack" image size and image files. "spheniscidae"
            // and "dinornithidae" also have their own blocks further down, so when either is
            // enabled, both that block and this one queue their registrations.
            if (api.ModLoader.IsModEnabled("thecritterpack") || api.ModLoader.IsModEnabled("spheniscidae") || api.ModLoader.IsModEnabled("dinornithidae"))
            {
                UVCoordStorage.AddPostInitMethod(() => {
                    // Unlike the single-print blocks, these Vector4 values do not all start at (0,
                    // 0). Each print has its own first two components within the shared image,
                    // such as (8, 17) for bird and (0, 18) for duck at the high tier.
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.bird, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(8f, 17f, 7f, 8f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.bird, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(5f, 0f, 5f, 6f) });

                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.duck, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 18f, 8f, 9f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.duck, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 5f, 6f) });

                    // Hedgehog and squirrel list two Vector4 values for the high tier but only one
                    // for the low tier, so the list length can differ between tiers for the same
                    // print.
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.hedgehog, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 8f, 10f), new System.Numerics.Vector4(8f, 0f, 8f, 7f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.hedgehog, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(10f, 14f, 5f, 5f) });

                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.squirrel, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(8f, 7f, 7f, 10f), new System.Numerics.Vector4(0f, 10f, 7f, 8f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.squirrel, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(10f, 14f, 5f, 5f) });

                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.yak, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 26f, 5f, 7f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.yak, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(1f, 15f, 5f, 6f) });

                    // The image size is set once for the whole key after all five prints, as 16 by
                    // 27 for high and 10 by 7 for low, not once per print.
                    UVCoordStorage.RegisterImageSize_High("thecritterpack", new(16, 27));
                    UVCoordStorage.RegisterImageSize_Low("thecritterpack", new(10, 7));
                });

                // All five critter prints read from these two files, since they share the
                // "thecritterpack" key.
                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("thecritterpack", "textures/decals/thecritterpack/high.png");
                    TexturesManager.RegisterTexturePath_Low("thecritterpack", "textures/decals/thecritterpack/low.png");
                });
            }

            // The dragon print uses 11 by 11 for the high tier and 7 by 7 for the low tier, each
            // starting at (0, 0).
            if (api.ModLoader.IsModEnabled("draconis"))
            {
                UVCoordStorage.AddPostInitMethod(() => {
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.dragon, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 11f, 11f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.dragon, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 7f, 7f) });

                    UVCoordStorage.RegisterImageSize_High("draconis", new(11, 11));
                    UVCoordStorage.RegisterImageSize_Low("draconis", new(7, 7));
                });

                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("draconis", "textures/decals/draconis/high.png");
                    TexturesManager.RegisterTexturePath_Low("draconis", "textures/decals/draconis/low.png");
                });
            }

            // The key "thylacinidae" is tied to a path under faunaofthestoneage, so the key string
            // does not need to match the folder path.
            if (api.ModLoader.IsModEnabled("thylacinidae"))
            {
                UVCoordStorage.AddPostInitMethod(() => {
                    // The high tier has two entries. The registered high size of 8 by 14 equals
                    // the first entry's width of 8 and the two heights added together (8 + 6 =
                    // 14), with the second entry's second component also at 8.
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.dasyuridae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 8f, 8f), new System.Numerics.Vector4(0f, 8f, 6f, 6f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.dasyuridae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 5f, 5f) });

                    UVCoordStorage.RegisterImageSize_High("thylacinidae", new(8, 14));
                    UVCoordStorage.RegisterImageSize_Low("thylacinidae", new(5, 5));
                });

                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("thylacinidae", "textures/decals/faunaofthestoneage/thylacinidae/high.png");
                    TexturesManager.RegisterTexturePath_Low("thylacinidae", "textures/decals/faunaofthestoneage/thylacinidae/low.png");
                });
            }

            // A single-print block: the high size is 8 by 8 and the low size is 6 by 6, and each
            // matches its one Vector4 starting at (0, 0).
            if (api.ModLoader.IsModEnabled("meiolaniidae"))
            {
                UVCoordStorage.AddPostInitMethod(() => {
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.meiolaniidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 8f, 8f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.meiolaniidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 6f, 6f) });

                    UVCoordStorage.RegisterImageSize_High("meiolaniidae", new(8, 8));
                    UVCoordStorage.RegisterImageSize_Low("meiolaniidae", new(6, 6));
                });

                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("meiolaniidae", "textures/decals/faunaofthestoneage/meiolaniidae/high.png");
                    TexturesManager.RegisterTexturePath_Low("meiolaniidae", "textures/decals/faunaofthestoneage/meiolaniidae/low.png");
                });
            }

            // The bovinae block registers print lists for both tiers, but sets an image size and
            // texture path only for the high tier under its key.
            if (api.ModLoader.IsModEnabled("bovinae"))
            {
                UVCoordStorage.AddPostInitMethod(() => {
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.bovinae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 9f, 9f) });
                    // The low-tier Vector4 here has the same values as the yak low entry in the
                    // critter block, (1, 15, 5, 6).
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.bovinae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(1f, 15f, 5f, 6f) });

                    UVCoordStorage.RegisterImageSize_High("bovinae", new(9, 9));
                });

                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("bovinae", "textures/decals/faunaofthestoneage/bovinae/high.png");
                });
            }

            // One mod ID enables three prints, diprotodontidae, thylacoleonidae and vombatidae,
            // which all share the "vombatidae" key.
            if (api.ModLoader.IsModEnabled("vombatidae"))
            {
                UVCoordStorage.AddPostInitMethod(() => {
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.diprotodontidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 15f, 10f, 10f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.diprotodontidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(9f, 8f, 7f, 6f) });

                    // The two high-tier entries sit side by side in the first component. The
                    // second starts at 7, and 7 + 7 = 14 matches the registered high width.
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.thylacoleonidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 7f, 6f), new System.Numerics.Vector4(7f, 0f, 7f, 8f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.thylacoleonidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 5f, 5f) });

                    // The two high entries start at first components 0 and 8, and their widths add
                    // up to 8 + 6 = 14. The first entry's second component plus its height gives 7
                    // + 8 = 15. Both totals equal the 14 by 15 high size set below.
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.vombatidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 7f, 8f, 8f), new System.Numerics.Vector4(8f, 9f, 6f, 6f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.vombatidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 5f, 5f) });

                    UVCoordStorage.RegisterImageSize_High("vombatidae", new(14, 15));
                    UVCoordStorage.RegisterImageSize_Low("vombatidae", new(5, 5));
                });

                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("vombatidae", "textures/decals/faunaofthestoneage/vombatidae/high.png");
                    TexturesManager.RegisterTexturePath_Low("vombatidae", "textures/decals/faunaofthestoneage/vombatidae/low.png");
                });
            }

            // A single-print block with a 9 by 9 high size and a 6 by 6 low size, each matching
            // its Vector4 that starts at (0, 0).
            if (api.ModLoader.IsModEnabled("elephantidae"))
            {
                UVCoordStorage.AddPostInitMethod(() => {
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.elephantidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 9f, 9f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.elephantidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 6f, 6f) });

                    UVCoordStorage.RegisterImageSize_High("elephantidae", new(9, 9));
                    UVCoordStorage.RegisterImageSize_Low("elephantidae", new(6, 6));
                });

                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("elephantidae", "textures/decals/faunaofthestoneage/elephantidae/high.png");
                    TexturesManager.RegisterTexturePath_Low("elephantidae", "textures/decals/faunaofthestoneage/elephantidae/low.png");
                });
            }

            // This block also runs when the critter block above does, since "spheniscidae" is one
            // of that block's triggers. It adds its own print under the "spheniscidae" key and
            // sets only the high image size and high texture path.
            if (api.ModLoader.IsModEnabled("spheniscidae"))
            {
                UVCoordStorage.AddPostInitMethod(() => {
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.spheniscidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 7f, 8f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.spheniscidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 5f, 6f) });

                    UVCoordStorage.RegisterImageSize_High("spheniscidae", new(7, 8));
                });

                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("spheniscidae", "textures/decals/faunaofthestoneage/spheniscidae/high.png");
                });
            }

            // The high tier lists two entries whose second components are 0 and 5. Adding the
            // second entry's height gives 5 + 8 = 13, which matches the 8 by 13 high size, and 8
            // is the widest entry width.
            if (api.ModLoader.IsModEnabled("manidae"))
            {
                UVCoordStorage.AddPostInitMethod(() => {
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.manidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(2f, 0f, 5f, 5f), new System.Numerics.Vector4(0f, 5f, 8f, 8f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.manidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 5f, 5f) });

                    UVCoordStorage.RegisterImageSize_High("manidae", new(8, 13));
                    UVCoordStorage.RegisterImageSize_Low("manidae", new(5, 5));
                });

                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("manidae", "textures/decals/faunaofthestoneage/manidae/high.png");
                    TexturesManager.RegisterTexturePath_Low("manidae", "textures/decals/faunaofthestoneage/manidae/low.png");
                });
            }

            // One mod ID enables a group of bird prints that all share the "dinornithidae" key and
            // its two image files. This block is queued in addition to the critter block when
            // "dinornithidae" is enabled.
            if (api.ModLoader.IsModEnabled("dinornithidae"))
            {
                UVCoordStorage.AddPostInitMethod(() => {
                    // Several prints in this group reuse the same Vector4 values. For example,
                    // acanthisittidae, rallidae and strigopidae all use (8, 17, 7, 8) for high and
                    // (5, 0, 5, 6) for low, which are also the bird values in the critter block.
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.acanthisittidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(8f, 17f, 7f, 8f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.acanthisittidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(5f, 0f, 5f, 6f) });

                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.aegothelidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 9f, 9f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.aegothelidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 7f, 7f) });

                    // Anatidae, apterygidae, aptornithidae and dinornithidae register identical
                    // lists: (0, 8, 9, 9) for high and (0, 7, 6, 6) for low.
                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.anatidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 8f, 9f, 9f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.anatidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 7f, 6f, 6f) });

                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.apterygidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 8f, 9f, 9f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.apterygidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 7f, 6f, 6f) });

                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.aptornithidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 8f, 9f, 9f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.aptornithidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 7f, 6f, 6f) });

                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.dinornithidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 8f, 9f, 9f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.dinornithidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 7f, 6f, 6f) });

                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.emeidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(19f, 41f, 9f, 10f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.emeidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 8f, 7f, 7f) });

                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.megalapterygidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 18f, 8f, 9f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.megalapterygidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(0f, 0f, 5f, 6f) });

                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.acanthisittidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(8f, 17f, 7f, 8f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.acanthisittidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(5f, 0f, 5f, 6f) });

                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.rallidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(8f, 17f, 7f, 8f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.rallidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(5f, 0f, 5f, 6f) });

                    UVCoordStorage.RegisterPrintTexture_High(EPrintTexture.strigopidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(8f, 17f, 7f, 8f) });
                    UVCoordStorage.RegisterPrintTexture_Low(EPrintTexture.strigopidae, new List<System.Numerics.Vector4>() { new System.Numerics.Vector4(5f, 0f, 5f, 6f) });

                    // The high size of 9 by 17 equals the shared high entry's width of 9 and its
                    // second component plus height (8 + 9 = 17). The low size of 7 by 13 likewise
                    // equals 7 and 7 + 6 = 13.
                    UVCoordStorage.RegisterImageSize_High("dinornithidae", new(9, 17));
                    UVCoordStorage.RegisterImageSize_Low("dinornithidae", new(7, 13));
                });

                // These paths complete the "dinornithidae" key, so every print registered in this
                // block draws from these two files.
                TexturesManager.AddPostInitMethod(() => {
                    TexturesManager.RegisterTexturePath_High("dinornithidae", "textures/decals/faunaofthestoneage/dinornithidae/high.png");
                    TexturesManager.RegisterTexturePath_Low("dinornithidae", "textures/decals/faunaofthestoneage/dinornithidae/low.png");
                });
            }
        }
    }
}
