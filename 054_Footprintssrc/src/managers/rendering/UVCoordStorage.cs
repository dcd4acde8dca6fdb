/*
 * Keeps, for each footprint texture, the pixel rectangles of its images in a high-resolution and a
 * low-resolution atlas, plus atlas pixel sizes keyed by a string id. All state is static and built
 * lazily. The first GetDict call runs InitDict, which fills the built-in entries and then runs the
 * callbacks queued with AddPostInitMethod. Other code can add textures and sizes there through the
 * Register methods. Lookups pick a random image index for a new print, fetch that print's
 * rectangle, scale it to 0..1 UVs against an atlas size, and map a texture to a size class.
 * Dispose clears the tables so the next GetDict rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Footprints.src.utils;
using Footprints.src.components.Footprints;
using Vintagestory.API.Server;
using Vintagestory.API.Client;

namespace Footprints.src.managers.rendering {
  public class UVCoordStorage {
    private static Random random = new Random();
    /// <summary>
    /// These run in the order added at the end of every InitDict. Dispose empties the array, so
    /// callbacks must be queued again after a Dispose.
    /// </summary>
    private static Action[] postInitMethods = [];

    /// <summary>
    /// Maps a texture to its list of pixel rectangles. It is null until the first GetDict and again
    /// after Dispose, and that null is what tells GetDict to rebuild.
    /// </summary>
    private static Dictionary<EPrintTexture, List<Vector4>>? uvCoordsDictionary_high;
    private static Dictionary<EPrintTexture, List<Vector4>>? uvCoordsDictionary_low;
    private static Dictionary<string, Vector2> imageSizePerModId_low;
    private static Dictionary<string, Vector2> imageSizePerModId_high;

    private static void InitDict() {
      uvCoordsDictionary_high = new Dictionary<EPrintTexture, List<Vector4>>();
      uvCoordsDictionary_low = new Dictionary<EPrintTexture, List<Vector4>>();

      imageSizePerModId_low = new Dictionary<string, Vector2>();
      imageSizePerModId_high = new Dictionary<string, Vector2>();

      // The built-in atlas size is stored as (17, 21) for low and (29, 55) for high resolution.
      // Both dictionaries are new here, so TryAdd always adds.
      imageSizePerModId_low.TryAdd("default", new Vector2(17, 21));
      imageSizePerModId_high.TryAdd("default", new Vector2(29, 55));

      // high resolution texture coordinates
      // The inner vector4 are for multiple footprint images from each Footprint.
      // x: u position
      // y: v position
      // z: u size
      // w: v size
      uvCoordsDictionary_high[EPrintTexture.bear] = [new Vector4(0, 0, 15, 15), new Vector4(15, 0, 14, 16)]; // Bear
      uvCoordsDictionary_high[EPrintTexture.chicken] = [new Vector4(19, 41, 9, 10)]; // Chicken
      uvCoordsDictionary_high[EPrintTexture.deer] = [new Vector4(0, 26, 5, 7)]; // Load deer footprints
      uvCoordsDictionary_high[EPrintTexture.fox] = [new Vector4(10, 15, 7, 6)]; // Fox
      uvCoordsDictionary_high[EPrintTexture.elk] = [new Vector4(19, 31, 7, 10)]; // Elk
      uvCoordsDictionary_high[EPrintTexture.gazelle] = [new Vector4(0, 34, 5, 6)]; // Gazelle
      uvCoordsDictionary_high[EPrintTexture.goat] = [new Vector4(5, 33, 5, 7)]; // Goat
      // Only bear, hare and raccoon have two high-resolution rectangles, so GetInitTextureIndex
      // can return 0 or 1 for them and always 0 for the other built-in textures.
      uvCoordsDictionary_high[EPrintTexture.hare] = [new Vector4(18, 16, 5, 5), new Vector4(24, 16, 5, 12)]; // Hare
      uvCoordsDictionary_high[EPrintTexture.hyena] = [new Vector4(10, 40, 9, 9)]; // Hyena
      uvCoordsDictionary_high[EPrintTexture.moose] = [new Vector4(0, 41, 9, 13)]; // Moose
      uvCoordsDictionary_high[EPrintTexture.pig] = [new Vector4(5, 26, 5, 6)]; // Pig
      uvCoordsDictionary_high[EPrintTexture.raccoon] = [new Vector4(10, 21, 7, 7), new Vector4(17, 21, 7, 10)]; // Raccoon
      uvCoordsDictionary_high[EPrintTexture.sheep] = [new Vector4(10, 49, 5, 5)]; // Sheep
      uvCoordsDictionary_high[EPrintTexture.wolf] = [new Vector4(0, 15, 10, 10)]; // Wolf
      uvCoordsDictionary_high[EPrintTexture.player] = [new Vector4(10, 31, 8, 8)]; // Player
      // A zero-size rectangle, which NormalizeUV turns into (0, 0, 0, 0), a single point at the
      // atlas corner.
      uvCoordsDictionary_high[EPrintTexture.fallback] = [new Vector4(0, 0, 0, 0)]; // Fallback


      // low resolution texture coordinates
      uvCoordsDictionary_low[EPrintTexture.bear] = [new Vector4(8, 0, 9, 8)];
      // Each low-resolution list holds one rectangle, and several animals share one: deer, elk,
      // gazelle, goat, moose, pig and sheep all use (1, 15, 5, 6), and fox, hyena and wolf all use
      // (9, 8, 7, 6).
      uvCoordsDictionary_low[EPrintTexture.chicken] = [new Vector4(0, 8, 7, 7)];
      uvCoordsDictionary_low[EPrintTexture.deer] = [new Vector4(1, 15, 5, 6)];
      uvCoordsDictionary_low[EPrintTexture.fox] = [new Vector4(9, 8, 7, 6)];
      uvCoordsDictionary_low[EPrintTexture.elk] = [new Vector4(1, 15, 5, 6)];
      uvCoordsDictionary_low[EPrintTexture.gazelle] = [new Vector4(1, 15, 5, 6)];
      uvCoordsDictionary_low[EPrintTexture.goat] = [new Vector4(1, 15, 5, 6)];
      uvCoordsDictionary_low[EPrintTexture.hare] = [new Vector4(10, 14, 5, 5)];
      uvCoordsDictionary_low[EPrintTexture.hyena] = [new Vector4(9, 8, 7, 6)];
      uvCoordsDictionary_low[EPrintTexture.moose] = [new Vector4(1, 15, 5, 6)];
      uvCoordsDictionary_low[EPrintTexture.pig] = [new Vector4(1, 15, 5, 6)];
      uvCoordsDictionary_low[EPrintTexture.raccoon] = [new Vector4(10, 14, 5, 5)];
      uvCoordsDictionary_low[EPrintTexture.sheep] = [new Vector4(1, 15, 5, 6)];
      uvCoordsDictionary_low[EPrintTexture.wolf] = [new Vector4(9, 8, 7, 6)];
      uvCoordsDictionary_low[EPrintTexture.player] = [new Vector4(0, 0, 8, 8)];
      uvCoordsDictionary_low[EPrintTexture.fallback] = [new Vector4(0, 0, 0, 0)];
      // Callbacks run after the built-in entries, so a RegisterPrintTexture call inside one
      // overwrites a built-in list instead of being overwritten by it.
      postInit();
    }

    private static void postInit() {
      foreach (Action postInitMethod in postInitMethods) {
        postInitMethod();
      }
    }

    /// <summary>
    /// Builds a new array instead of changing the old one. The foreach in postInit keeps iterating
    /// the array it started with, so a callback added while callbacks are running waits for the
    /// next InitDict.
    /// </summary>
    public static void AddPostInitMethod(Action method) {
      List<Action> postInitMethodsList = postInitMethods.ToList();
      postInitMethodsList.Add(method);
      postInitMethods = postInitMethodsList.ToArray();
    }

    /// <summary>
    /// Replaces any list already stored for the texture. The dictionary is null before the first
    /// GetDict and after Dispose, and indexing it then throws NullReferenceException, so call this
    /// from a post-init callback or after a lookup.
    /// </summary>
    internal static void RegisterPrintTexture_High(EPrintTexture texture, List<Vector4> coords) {
      uvCoordsDictionary_high![texture] = coords;
    }

    internal static void RegisterPrintTexture_Low(EPrintTexture texture, List<Vector4> coords) {
      uvCoordsDictionary_low![texture] = coords;
    }

    /// <summary>
    /// The size table is null before the first InitDict, so registering then throws. After Dispose
    /// it is an empty dictionary that the next InitDict replaces with a new one, dropping any sizes
    /// registered in between.
    /// </summary>
    internal static void RegisterImageSize_High(string modId, Vector2 dimension) {
      imageSizePerModId_high[modId] = dimension;
    }

    internal static void RegisterImageSize_Low(string modId, Vector2 dimension) {
      imageSizePerModId_low[modId] = dimension;
    }

    private static Dictionary<EPrintTexture, List<Vector4>> GetDict(bool isLowRes) {
      if (uvCoordsDictionary_high == null || uvCoordsDictionary_low == null) {
        InitDict();
      }
      return isLowRes ? uvCoordsDictionary_low! : uvCoordsDictionary_high!;
    }

    /// <summary>
    /// Returns -1 for a texture with no entry or an empty list, otherwise a uniform index in [0,
    /// Count). E.g. hare in high resolution has Count 2, giving 0 or 1; in low resolution Count is
    /// 1, giving 0.
    /// </summary>
    public static int GetInitTextureIndex(EPrintTexture texture, bool isLowRes) {
      Dictionary<EPrintTexture, List<Vector4>> dict = GetDict(isLowRes);
      if (!dict.TryGetValue(texture, out List<Vector4>? coords) || coords.Count == 0) return -1;

      return random.Next(coords.Count);
    }

    public static Vector4? GetCoords(Footprint fp, bool isLowRes) {
      Dictionary<EPrintTexture, List<Vector4>> dict = GetDict(isLowRes);
      if (dict.TryGetValue(fp.Texture, out List<Vector4>? coords)) {
        if (coords.Count == 0) return null;
        // The index follows the global LowResolution setting, not the isLowRes argument. With that
        // setting on, index 0 is used; otherwise the print's TextureIndex is used. A TextureIndex
        // of -1 from GetInitTextureIndex, or one past the end, returns null, as do unknown
        // textures and empty lists.
        int idx = Core.ConfigClient.LowResolution ? 0 : fp.TextureIndex;
        if (idx < 0 || idx > coords.Count - 1) return null;

        return new Vector4(coords[idx].X, coords[idx].Y, coords[idx].Z, coords[idx].W);
      }
      return null;
    }

    /// <summary>
    /// Turns a pixel rectangle (x, y, width, height) into start and end UVs (u0, v0, u1, v1). E.g.
    /// the high chicken rectangle (19, 41, 9, 10) in a 29 by 55 atlas gives about (0.655, 0.745,
    /// 0.966, 0.927). An atlas width or height of zero yields infinity or NaN.
    /// </summary>
    public static Vector4 NormalizeUV(Vector4 uvPixels, float atlasWidth, float atlasHeight) {
      float u_start = uvPixels.X / atlasWidth;
      float v_start = uvPixels.Y / atlasHeight;
      float u_end = (uvPixels.X + uvPixels.Z) / atlasWidth;
      float v_end = (uvPixels.Y + uvPixels.W) / atlasHeight;

      return new(u_start, v_start, u_end, v_end);
    }

    /// <summary>
    /// Returns 1, 2 or 3. Only bear, dragon and elephantidae get 3. Any texture not listed, such as
    /// wolf, hyena or player, falls to the default 2, like the deer group.
    /// </summary>
    public static int GetSizeTypeFromTexture(EPrintTexture printTexture) {
      switch (printTexture) {
        case EPrintTexture.deer:
        case EPrintTexture.elk:
        case EPrintTexture.gazelle:
        case EPrintTexture.goat:
        case EPrintTexture.moose:
        case EPrintTexture.pig:
        case EPrintTexture.sheep:
          return 2;
        case EPrintTexture.bird:
        case EPrintTexture.chicken:
        case EPrintTexture.duck:
        case EPrintTexture.fox:
        case EPrintTexture.hare:
        case EPrintTexture.raccoon:
        case EPrintTexture.cat:
        case EPrintTexture.hedgehog:
        case EPrintTexture.squirrel:
        case EPrintTexture.dasyuridae:
        case EPrintTexture.thylacoleonidae:
        case EPrintTexture.vombatidae:
        case EPrintTexture.spheniscidae:
        case EPrintTexture.manidae:
        case EPrintTexture.acanthisittidae:
        case EPrintTexture.aegothelidae:
        case EPrintTexture.anatidae:
        case EPrintTexture.apterygidae:
        case EPrintTexture.aptornithidae:
        case EPrintTexture.dinornithidae:
        case EPrintTexture.emeidae:
        case EPrintTexture.megalapterygidae:
        case EPrintTexture.rallidae:
        case EPrintTexture.strigopidae:
          return 1;
        case EPrintTexture.bear:
        case EPrintTexture.dragon:
        case EPrintTexture.elephantidae:
          return 3;
        default: return 2;
      }
    }

    /// <summary>
    /// Reads the size tables directly without going through GetDict, so InitDict must already have
    /// run. Every key other than "default" exists only if something registered it, and a missing
    /// key makes the indexer throw KeyNotFoundException.
    /// </summary>
    internal static Vector2 GetImageDimension(bool isLowRes, EPrintTexture texture) {
      switch (texture)
      {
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
          return isLowRes? imageSizePerModId_low["default"] : imageSizePerModId_high["default"];

        case EPrintTexture.playerCustom:
          return isLowRes ? imageSizePerModId_low["custom"] : imageSizePerModId_high["custom"];

        case EPrintTexture.horse:
          return isLowRes ? imageSizePerModId_low["equus"] : imageSizePerModId_high["equus"];

        case EPrintTexture.cat:
          return isLowRes ? imageSizePerModId_low["cats"] : imageSizePerModId_high["cats"];

        case EPrintTexture.playerfox:
          return isLowRes ? imageSizePerModId_low["simpleanthrofoxplayer"] : imageSizePerModId_high["simpleanthrofoxplayer"];

        case EPrintTexture.auroch:
          return isLowRes ? imageSizePerModId_low["medievalexpansionpatch"] : imageSizePerModId_high["medievalexpansionpatch"];

        case EPrintTexture.hedgehog:
        case EPrintTexture.squirrel:
          // Some textures use different ids per resolution. Hedgehog and squirrel read low
          // "default" but high "thecritterpack"; bovinae and spheniscidae also mix keys.
          return isLowRes ? imageSizePerModId_low["default"] : imageSizePerModId_high["thecritterpack"];

        case EPrintTexture.bird:
        case EPrintTexture.duck:
          return isLowRes ? imageSizePerModId_low["thecritterpack"] : imageSizePerModId_high["thecritterpack"];

        case EPrintTexture.yak:
          return isLowRes ? imageSizePerModId_low["default"] : imageSizePerModId_high["default"];

        case EPrintTexture.dragon:
          return isLowRes ? imageSizePerModId_low["draconis"] : imageSizePerModId_high["draconis"];

        case EPrintTexture.dasyuridae:
          return isLowRes ? imageSizePerModId_low["thylacinidae"] : imageSizePerModId_high["thylacinidae"];

        case EPrintTexture.meiolaniidae:
          return isLowRes ? imageSizePerModId_low["meiolaniidae"] : imageSizePerModId_high["meiolaniidae"];

        case EPrintTexture.bovinae:
          return isLowRes ? imageSizePerModId_low["default"] : imageSizePerModId_high["bovinae"];

        case EPrintTexture.diprotodontidae:
          return isLowRes ? imageSizePerModId_low["default"] : imageSizePerModId_high["default"];

        case EPrintTexture.thylacoleonidae:
        case EPrintTexture.vombatidae:
          return isLowRes ? imageSizePerModId_low["vombatidae"] : imageSizePerModId_high["vombatidae"];

        case EPrintTexture.elephantidae:
          return isLowRes ? imageSizePerModId_low["elephantidae"] : imageSizePerModId_high["elephantidae"];

        case EPrintTexture.spheniscidae:
          return isLowRes ? imageSizePerModId_low["thecritterpack"] : imageSizePerModId_high["spheniscidae"];

        case EPrintTexture.manidae:
          return isLowRes ? imageSizePerModId_low["manidae"] : imageSizePerModId_high["manidae"];

        case EPrintTexture.acanthisittidae:
        case EPrintTexture.rallidae:
        case EPrintTexture.strigopidae:
          return isLowRes ? imageSizePerModId_low["thecritterpack"] : imageSizePerModId_high["thecritterpack"];

        case EPrintTexture.aegothelidae:
        case EPrintTexture.anatidae:
        case EPrintTexture.apterygidae:
        case EPrintTexture.aptornithidae:
        case EPrintTexture.dinornithidae:
          return isLowRes ? imageSizePerModId_low["dinornithidae"] : imageSizePerModId_high["dinornithidae"];

        case EPrintTexture.emeidae:
          return isLowRes ? imageSizePerModId_low["default"] : imageSizePerModId_high["default"];

        case EPrintTexture.megalapterygidae:
          return isLowRes ? imageSizePerModId_low["thecritterpack"] : imageSizePerModId_high["thecritterpack"];
        default:
          return isLowRes ? imageSizePerModId_low["default"] : imageSizePerModId_high["default"];
      }
    }

    /// <summary>
    /// Nulls the rectangle tables so the next GetDict runs InitDict again. The callback array is
    /// emptied too, so only callbacks queued after this call run on that rebuild.
    /// </summary>
    public static void Dispose() {
      postInitMethods = [];
      uvCoordsDictionary_high = null;
      uvCoordsDictionary_low = null;
      imageSizePerModId_low = [];
      imageSizePerModId_high = [];
    }
  }
}
