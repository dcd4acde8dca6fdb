/*
 * Keeps a string-keyed registry of footprint decal texture paths, in a low and a high resolution
 * variant, and turns them into render texture ids. Init creates the path tables, registers the
 * "default" pair and then runs the callbacks added with AddPostInitMethod in order. Those
 * callbacks are where further keys can be registered. LoadAtlas loads each registered path through
 * the client render API and stores the returned id under the same key. GetTexture then maps an
 * EPrintTexture value and a resolution to one of those ids. Dispose resets everything so the
 * sequence can run again.
 */
using Footprints.src.utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Footprints.src.managers.rendering
{
    internal class TexturesManager
    {
        /// <summary>
        /// Set by LoadAtlas, so that the next LoadAtlas call removes the previously loaded textures
        /// first.
        /// </summary>
        private static bool atlasLoaded = false;

        // =========================
        //     DICTIONARIES
        // =========================
        private static Action[] postInitMethods = new Action[0];

        // Maps a "modId" to the actual path, e.g. "draconis" => "textures/decals45/dragon.png" etc.
        private static Dictionary<string, string> Textures_Dictionary_low;
        /// <summary>
        /// The path tables are null until Init creates them, so registering a path before Init
        /// throws a NullReferenceException.
        /// </summary>
        private static Dictionary<string, string> Textures_Dictionary_high;

        // Maps a "modId" to the atlas ID, which is filled after the texture is loaded
        private static Dictionary<string, int> Textures_ID_Dictionary_low = new Dictionary<string, int>();
        /// <summary>
        /// The id tables are created at field initialization and are not cleared by Init. LoadAtlas
        /// overwrites their entries key by key.
        /// </summary>
        private static Dictionary<string, int> Textures_ID_Dictionary_high = new Dictionary<string, int>();

        /// <summary>
        /// Calling Init again replaces the path tables, so paths registered outside the post-init
        /// callbacks are dropped. The callbacks themselves are kept and run again.
        /// </summary>
        public static void Init()
        {
            // Initialize dictionaries
            Textures_Dictionary_low = new Dictionary<string, string>();
            Textures_Dictionary_high = new Dictionary<string, string>();

            // Register all textures
            RegisterTexturePath_Low("default", "textures/decals/low.png");
            RegisterTexturePath_High("default", "textures/decals/high.png");

            // Post-init
            postInit();
        }

        private static void postInit()
        {
            // Callbacks run in the order they were added.
            foreach (var method in postInitMethods)
            {
                method.Invoke();
            }
        }

        public static void AddPostInitMethod(Action method)
        {
            // The array is rebuilt with one more element each time. Adding the same delegate twice
            // makes it run twice.
            var methodsList = postInitMethods.ToList();
            methodsList.Add(method);
            postInitMethods = methodsList.ToArray();
        }

        /// <summary>
        /// Register the relative a path for the atlas
        /// </summary>
        /// <param name="modId">key</param>
        /// <param name="texturePath">path like "textures/decals45/dragon.png"</param>
        public static void RegisterTexturePath_High(string modId, string texturePath)
        {
            // TryAdd keeps the first path registered for a key. Later registrations for the same
            // key are ignored rather than throwing.
            Textures_Dictionary_high.TryAdd(modId, texturePath);
        }

        public static void RegisterTexturePath_Low(string modId, string texturePath)
        {
            // The same first-wins rule holds here, and the two tables are independent: a key may
            // exist in one and be absent from the other.
            Textures_Dictionary_low.TryAdd(modId, texturePath);
        }

        /// <summary>
        /// Load all registered textures into the atlas
        /// </summary>
        public static void LoadAtlas(ICoreClientAPI capi)
        {
            // Remove previously loaded textures
            if (atlasLoaded)
            {
                // Removal uses the paths registered at the time of the call, resolved in the
                // footprints asset domain just as when they were loaded.
                foreach (var texture in Textures_Dictionary_low)
                {
                    capi.Render.RemoveTexture(new AssetLocation("footprints", texture.Value));
                }

                foreach (var texture in Textures_Dictionary_high)
                {
                    capi.Render.RemoveTexture(new AssetLocation("footprints", texture.Value));
                }
            }

            // load all textures
            foreach (var texture in Textures_Dictionary_low)
            {
                // The returned id is the value GetTexture hands out for this key at this
                // resolution.
                var texId = capi.Render.GetOrLoadTexture(new AssetLocation("footprints", texture.Value));
                // The indexer replaces an id that already exists for a key, so a reload stores the new id.
                Textures_ID_Dictionary_low[texture.Key] = texId;
            }

            foreach (var texture in Textures_Dictionary_high)
            {
                var texId = capi.Render.GetOrLoadTexture(new AssetLocation("footprints", texture.Value));
                Textures_ID_Dictionary_high[texture.Key] = texId;
            }

            // From now on, a repeat call first removes the textures just loaded.
            atlasLoaded = true;
        }

        /// <summary>
        /// Returns the texture ID for an EPrintTexture enum
        /// </summary>
        internal static int GetTexture(bool isLowRes, EPrintTexture texture)
        {
            // Every branch reads the id tables with the indexer, which throws KeyNotFoundException
            // when LoadAtlas did not store that key; only playerCustom uses TryGetValue. The low
            // and high lookups are chosen separately, so a case may read different keys per
            // resolution.
            switch (texture)
            {
                // baseline footprints
                case EPrintTexture.bear:
                case EPrintTexture.chicken:
                case EPrintTexture.deer:
                case EPrintTexture.fox:
                case EPrintTexture.elk:
                case EPrintTexture.gazelle:
                case EPrintTexture.goat:
                case EPrintTexture.hare:
                case EPrintTexture.hyena:
                case EPrintTexture.moose:
                case EPrintTexture.pig:
                case EPrintTexture.raccoon:
                case EPrintTexture.sheep:
                case EPrintTexture.wolf:
                case EPrintTexture.player:
                case EPrintTexture.fallback:
                    // Base-game animals, the plain player and fallback all share the "default"
                    // pair.
                    return isLowRes ? Textures_ID_Dictionary_low["default"] : Textures_ID_Dictionary_high["default"];
                // game options for prints
                case EPrintTexture.playerCustom:
                    // Starts from the default ids and replaces each resolution separately when a
                    // "custom" id exists. Example: with only a high "custom" entry, low-res
                    // requests return the default id and high-res requests the custom one.
                    int LowResId = Textures_ID_Dictionary_low["default"];
                    int HighResId = Textures_ID_Dictionary_high["default"];
                    if (Textures_ID_Dictionary_low.TryGetValue("custom", out int customLowId)) LowResId = customLowId;
                    if (Textures_ID_Dictionary_high.TryGetValue("custom", out int customHighId)) HighResId = customHighId;
                    return isLowRes ? LowResId : HighResId;

                // overrides
                // Equidae
                case EPrintTexture.horse:
                    // The key "equus" must be in both id tables, since either resolution may be
                    // asked for.
                    return isLowRes ? Textures_ID_Dictionary_low["equus"] : Textures_ID_Dictionary_high["equus"];
                // Cat
                case EPrintTexture.cat:
                    return isLowRes ? Textures_ID_Dictionary_low["cats"] : Textures_ID_Dictionary_high["cats"];
                // Anthropomorphic Fox Player
                case EPrintTexture.playerfox:
                    // Reached when GetPlayerTexture picks playerfox.
                    return isLowRes ? Textures_ID_Dictionary_low["simpleanthrofoxplayer"] : Textures_ID_Dictionary_high["simpleanthrofoxplayer"];
                //Medieval expansion
                case EPrintTexture.auroch:
                    return isLowRes ? Textures_ID_Dictionary_low["medievalexpansionpatch"] : Textures_ID_Dictionary_high["medievalexpansionpatch"];

                // Critter Pack animals
                case EPrintTexture.hedgehog:
                case EPrintTexture.squirrel:
                    // Low-res reads "default" while high-res reads "thecritterpack", so these two
                    // need the critter pack key only in the high table.
                    return isLowRes ? Textures_ID_Dictionary_low["default"] : Textures_ID_Dictionary_high["thecritterpack"];

                //Birds
                case EPrintTexture.bird:
                case EPrintTexture.duck:
                    // Both resolutions read "thecritterpack".
                    return isLowRes ? Textures_ID_Dictionary_low["thecritterpack"] : Textures_ID_Dictionary_high["thecritterpack"];

                //Yak
                case EPrintTexture.yak:
                    // Yak uses the default pair at both resolutions.
                    return isLowRes ? Textures_ID_Dictionary_low["default"] : Textures_ID_Dictionary_high["default"];

                //Dragon
                case EPrintTexture.dragon:
                    return isLowRes ? Textures_ID_Dictionary_low["draconis"] : Textures_ID_Dictionary_high["draconis"];
                //Dasyuridae (quolls)
                case EPrintTexture.dasyuridae:
                    // This case reads the "thylacinidae" key.
                    return isLowRes ? Textures_ID_Dictionary_low["thylacinidae"] : Textures_ID_Dictionary_high["thylacinidae"];
                //Meiolaniidae
                case EPrintTexture.meiolaniidae:
                    return isLowRes ? Textures_ID_Dictionary_low["meiolaniidae"] : Textures_ID_Dictionary_high["meiolaniidae"];
                //Bovinae
                case EPrintTexture.bovinae:
                    // Low-res reads "default" and high-res reads "bovinae".
                    return isLowRes ? Textures_ID_Dictionary_low["default"] : Textures_ID_Dictionary_high["bovinae"];
                //Diprotodontidae
                case EPrintTexture.diprotodontidae:
                    return isLowRes ? Textures_ID_Dictionary_low["default"] : Textures_ID_Dictionary_high["default"];
                //Thylacoleonidae
                case EPrintTexture.thylacoleonidae:
                case EPrintTexture.vombatidae:
                    // Two enum values share the "vombatidae" key.
                    return isLowRes ? Textures_ID_Dictionary_low["vombatidae"] : Textures_ID_Dictionary_high["vombatidae"];
                //Elephantidae (mammoth)
                case EPrintTexture.elephantidae:
                    return isLowRes ? Textures_ID_Dictionary_low["elephantidae"] : Textures_ID_Dictionary_high["elephantidae"];
                // Spheniscidae (penguins)
                case EPrintTexture.spheniscidae:
                    // Low-res reads "thecritterpack" and high-res reads "spheniscidae".
                    return isLowRes ? Textures_ID_Dictionary_low["thecritterpack"] : Textures_ID_Dictionary_high["spheniscidae"];
                //Manidae (Pangolin)
                case EPrintTexture.manidae:
                    return isLowRes ? Textures_ID_Dictionary_low["manidae"] : Textures_ID_Dictionary_high["manidae"];
                //Acanthisittidae (wrens)
                case EPrintTexture.acanthisittidae:
                case EPrintTexture.rallidae:
                case EPrintTexture.strigopidae:
                    return isLowRes ? Textures_ID_Dictionary_low["thecritterpack"] : Textures_ID_Dictionary_high["thecritterpack"];

                //Aegothelidae  Anatidae Apterygidae Aptornithidae Dinornithidae
                case EPrintTexture.aegothelidae:
                case EPrintTexture.anatidae:
                case EPrintTexture.apterygidae:
                case EPrintTexture.aptornithidae:
                case EPrintTexture.dinornithidae:
                    // Five enum values share the "dinornithidae" key.
                    return isLowRes ? Textures_ID_Dictionary_low["dinornithidae"] : Textures_ID_Dictionary_high["dinornithidae"];
                //Emeidae
                case EPrintTexture.emeidae:
                    return isLowRes ? Textures_ID_Dictionary_low["default"] : Textures_ID_Dictionary_high["default"];
                //Megalapterygidae
                case EPrintTexture.megalapterygidae:
                    return isLowRes ? Textures_ID_Dictionary_low["thecritterpack"] : Textures_ID_Dictionary_high["thecritterpack"];

                case EPrintTexture.none:
                default:
                    // none and any value not listed above fall back to the default pair.
                    return isLowRes ? Textures_ID_Dictionary_low["default"] : Textures_ID_Dictionary_high["default"];
            }
        }

        /// <summary>
        /// Get the texture for the player based on the settings
        /// </summary>
        internal static EPrintTexture GetPlayerTexture()
        {
            // The CustomPlayerPrints setting comes first, then an enabled simpleanthrofoxplayer
            // mod, then the plain player print. With both active, the custom choice wins.
            EPrintTexture PlayerPrintsTexture = EPrintTexture.player;
            if (Core.ConfigClient.CustomPlayerPrints)
            {
                PlayerPrintsTexture = EPrintTexture.playerCustom;
            } else if(Core.cApi.ModLoader.IsModEnabled("simpleanthrofoxplayer"))
            {
                PlayerPrintsTexture = EPrintTexture.playerfox;
            }
            return PlayerPrintsTexture;
        }

        /// <summary>
        /// Dispose of all textures
        /// </summary>
        public static void Dispose()
        {
            // Post-init callbacks are cleared as well, so they must be added again before the next
            // Init.
            atlasLoaded = false;
            postInitMethods = new Action[0];
            Textures_Dictionary_low = new Dictionary<string, string>();
            Textures_Dictionary_high = new Dictionary<string, string>();
            Textures_ID_Dictionary_low = new Dictionary<string, int>();
            Textures_ID_Dictionary_high = new Dictionary<string, int>();
        }
    }
}
