/*
 * Keeps client-side point lights in step with lantern and witch sticks kept in ground storage.
 * Every ChunkDirty event rescans that chunk's block entities. It adds or recolors one light per
 * matching storage position and removes lights whose position no longer qualifies; a disposed
 * chunk drops all of its lights. Two maps hold the state: lightsByPosKey maps each position string
 * to its light, and keysByChunk records which position strings each chunk produced so stale ones
 * can be found. The color comes from the stick's LightHsv, converted through a LightUtil that is
 * looked up once by a reflection walk of the client API, or else by a direct HSV conversion.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace WalkingStick
{
    /// <summary>
    /// Adds world point lights for lantern/witch sticks placed in ground storage while the chunk is loaded.
    ///
    /// 1) Not rendering — we add AddPointLight/RemovePointLight in response to chunk events.
    /// 2) Without OnBlockChanged — we register capi.Event.ChunkDirty and walk GroundStorage.Inventory to find walkingstick-lantern* / walkingstick-witch* stacks. Static lights use the stick item's LightHsv (colored), converted via LightUtil when available, with a plain HSV conversion as fallback.
    /// </summary>
    internal sealed class WalkingStickLanternLights : IDisposable
    {
        /// <summary>
        /// Warm default used whenever a stick gives no usable LightHsv.
        /// </summary>
        private static readonly Vec3f LanternColor = new Vec3f(1f, 0.93f, 0.75f);

        private readonly ICoreClientAPI capi;
        private bool disposed;
        private const bool Debug = false;

        /// <summary>
        /// Chunk coordinates as a value key; the hash folds them with 31, e.g. (1,2,3) gives
        /// ((17*31+1)*31+2)*31+3 = 507473.
        /// </summary>
        private readonly struct ChunkKey : IEquatable<ChunkKey>
        {
            public readonly int X, Y, Z;
            public ChunkKey(int x, int y, int z) { X = x; Y = y; Z = z; }
            public bool Equals(ChunkKey other) => X == other.X && Y == other.Y && Z == other.Z;
            public override bool Equals(object obj) => obj is ChunkKey other && Equals(other);
            public override int GetHashCode()
            {
                unchecked
                {
                    int h = 17;
                    h = h * 31 + X;
                    h = h * 31 + Y;
                    h = h * 31 + Z;
                    return h;
                }
            }
        }

        /// <summary>
        /// Color and position are fixed at construction, so a color change means removing this
        /// object and adding a new one.
        /// </summary>
        private sealed class StaticPointLight : IPointLight
        {
            public Vec3f Color { get; }
            public Vec3d Pos { get; }
            public StaticPointLight(Vec3d pos, Vec3f color) { Pos = pos; Color = color; }
        }

        /// <summary>
        /// Identity comparison for the reflection walk's visited set, so objects with their own
        /// Equals are neither merged nor asked to compare, and a cycle stops at its first revisit.
        /// </summary>
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }

        /// <summary>
        /// Position keys found for each chunk in its last scan, replaced wholesale each time; a
        /// chunk with no matching storage has no entry.
        /// </summary>
        private readonly Dictionary<ChunkKey, HashSet<string>> keysByChunk = new Dictionary<ChunkKey, HashSet<string>>();
        /// <summary>
        /// The single light currently added to the renderer for each position; all removals go
        /// through this map so it and the renderer stay in step.
        /// </summary>
        private readonly Dictionary<string, IPointLight> lightsByPosKey = new Dictionary<string, IPointLight>();

        private Vintagestory.API.MathTools.ColorUtil.LightUtil lightUtil;
        /// <summary>
        /// Remembers that a lookup was attempted, so a failed reflection search is not repeated on
        /// every chunk event.
        /// </summary>
        private bool triedResolveLightUtil;
        /// <summary>
        /// Per-channel tolerance for deciding whether an existing light's color has changed.
        /// </summary>
        private const float ColorEpsilon = 0.0001f;

        public WalkingStickLanternLights(ICoreClientAPI capi)
        {
            this.capi = capi ?? throw new ArgumentNullException(nameof(capi));
            // No lights exist until some chunk is reported dirty; the handler is removed again in
            // Dispose.
            this.capi.Event.ChunkDirty += OnChunkDirty;
        }

        private void OnChunkDirty(Vec3i chunkCoord, IWorldChunk chunk, EnumChunkDirtyReason reason)
        {
            // Events arriving after Dispose are ignored, so no light is added after cleanup.
            if (disposed) return;
            if (chunk == null) return;

            ChunkKey ckey = new ChunkKey(chunkCoord.X, chunkCoord.Y, chunkCoord.Z);

            // An unloaded chunk loses every light recorded for it in its last scan.
            if (chunk.Disposed)
            {
                RemoveAllForChunk(ckey);
                return;
            }

            // Rebuild current set for this chunk.
            HashSet<string> currentKeys = new HashSet<string>();

            var bes = chunk.BlockEntities;
            if (bes != null && bes.Count > 0)
            {
                foreach (var kvp in bes)
                {
                    var pos = kvp.Key;
                    BlockEntity be = kvp.Value;
                    if (pos == null || be == null) continue;

                    if (be is BlockEntityGroundStorage gs && ContainsLanternStick(gs))
                    {
                        string posKey = MakePosKey(pos);
                        currentKeys.Add(posKey);

                        // The light sits at the horizontal center of the block, 0.6 above its
                        // base; InternalY matches the Y used in the position key.
                        Vec3d worldPos = new Vec3d(pos.X + 0.5, pos.InternalY + 0.6, pos.Z + 0.5);
                        Vec3f lightCol = ResolveLanternStickPointLightColor(gs);

                        if (lightsByPosKey.TryGetValue(posKey, out IPointLight existing))
                        {
                            // A color within ColorEpsilon on every channel keeps the same
                            // registered light, so repeated rescans don't churn the renderer.
                            if (!ColorsClose(existing.Color, lightCol, ColorEpsilon))
                            {
                                capi.Render.RemovePointLight(existing);
                                IPointLight next = new StaticPointLight(worldPos, lightCol);
                                capi.Render.AddPointLight(next);
                                lightsByPosKey[posKey] = next;
                            }
                            // else keep static light
                        }
                        else
                        {
                            IPointLight light = new StaticPointLight(worldPos, lightCol);
                            capi.Render.AddPointLight(light);
                            lightsByPosKey[posKey] = light;
                        }
                    }
                }
            }

            // Remove any lights that belong to this chunk but no longer have a storage entity.
            if (keysByChunk.TryGetValue(ckey, out var prev))
            {
                // Keys from the last scan that are missing now belong to storage that was removed
                // or no longer holds a matching stick.
                foreach (var posKey in prev)
                {
                    if (!currentKeys.Contains(posKey))
                    {
                        RemoveByPosKey(posKey);
                    }
                }
            }

            // An empty result removes the chunk's entry rather than storing an empty set.
            if (currentKeys.Count > 0) keysByChunk[ckey] = currentKeys;
            else keysByChunk.Remove(ckey);
        }

        /// <summary>
        /// True if any slot holds a stack whose path starts with either prefix; a null or empty
        /// inventory counts as none.
        /// </summary>
        private static bool ContainsLanternStick(BlockEntityGroundStorage gs)
        {
            var inv = gs.Inventory;
            if (inv == null || inv.Empty) return false;

            foreach (ItemSlot slot in inv)
            {
                string code = slot?.Itemstack?.Collectible?.Code?.Path;
                if (code == null) continue;

                if (code.StartsWith("walkingstick-lantern", StringComparison.Ordinal) ||
                    code.StartsWith("walkingstick-witch", StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans every slot, so the witch adjustment applies when any slot holds a witch stick,
        /// even if the color was read from an earlier lantern stack.
        /// </summary>
        private static bool IsWitchStick(BlockEntityGroundStorage gs)
        {
            var inv = gs.Inventory;
            if (inv == null || inv.Empty) return false;

            foreach (ItemSlot slot in inv)
            {
                string code = slot?.Itemstack?.Collectible?.Code?.Path;
                if (code == null) continue;

                if (code.StartsWith("walkingstick-witch", StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Steps: read LightHsv, halve for witch sticks, then convert with LightUtil when one was
        /// found, else with the direct HSV path; missing data gives LanternColor.
        /// </summary>
        private Vec3f ResolveLanternStickPointLightColor(BlockEntityGroundStorage gs)
        {
            // Prefer the stick item's authored LightHsv (saturated hue). LightUtil may give unsat tints due palette snapping.
            if (!TryGetLanternStickLightHsv(gs, out byte[] hsv))
            {
                return LanternColor;
            }

            // Halving truncates, e.g. [7,7,14] becomes [7,3,7].
            if (IsWitchStick(gs))
            {
                // Witch prong: halve saturation and brightness.
                hsv = new byte[] { hsv[0], (byte)(hsv[1] * 0.5f), (byte)(hsv[2] * 0.5f) };
            }

            Vintagestory.API.MathTools.ColorUtil.LightUtil lu = GetLightUtil();
            if (lu != null)
            {
                if (!TryGetLightIndices(hsv, out int hIdx, out int sIdx, out int vIdx))
                {
                    return LanternColor;
                }

                // The hue index goes to bit 10 and up and the value index to bits 5 to 9, while
                // saturation is passed separately; indices 7,3,7 pack to 7168 | 224 = 7392 with
                // saturation 3.
                uint lightrgbs = (uint)((hIdx << 10) | (vIdx << 5));
                int rgba = lu.ToRgba(lightrgbs, sIdx);
                // Channels are taken from bits 16-23, 8-15 and 0-7 of the result and scaled to
                // 0..1.
                float sr = ((rgba >> 16) & 255) / 255f;
                float sg = ((rgba >> 8) & 255) / 255f;
                float sb = (rgba & 255) / 255f;
                return new Vec3f(sr, sg, sb);
            }

            return FallbackHsvToRgbVec(hsv);
        }

        private Vintagestory.API.MathTools.ColorUtil.LightUtil GetLightUtil()
        {
            // A cached instance wins; a null cache with the tried flag set means the search
            // already failed.
            if (lightUtil != null) return lightUtil;
            if (triedResolveLightUtil) return null;
            triedResolveLightUtil = true;

            lightUtil = TryResolveLightUtil();
            return lightUtil;
        }

        private Vintagestory.API.MathTools.ColorUtil.LightUtil TryResolveLightUtil()
        {
            // Roots are searched in this order with one shared visited set, so an object reachable
            // from several roots is walked only once.
            object[] candidates =
            {
                capi,
                capi.World,
                (capi).Render
            };

            var visited = new HashSet<object>(ReferenceComparer.Instance);

            foreach (object candidate in candidates)
            {
                if (candidate == null) continue;

                // With maxDepth 4, objects up to four references from a root are type-tested, but
                // only those up to three away have their members opened.
                if (TryFindLightUtilRecursive(candidate, depth: 0, maxDepth: 4, visited, out var found))
                {
                    return found;
                }
            }

            return null;
        }

        private static bool TryFindLightUtilRecursive(object obj, int depth, int maxDepth, HashSet<object> visited, out Vintagestory.API.MathTools.ColorUtil.LightUtil found)
        {
            found = null;
            if (obj == null) return false;

            // The type test comes before the depth check, so a LightUtil reached at maxDepth still
            // counts.
            if (obj is Vintagestory.API.MathTools.ColorUtil.LightUtil direct)
            {
                found = direct;
                return true;
            }

            if (depth >= maxDepth) return false;
            if (!visited.Add(obj)) return false;

            Type t = obj.GetType();

            // Fields are searched before properties, depth first; a read that throws is skipped
            // instead of ending the search.
            foreach (var field in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                object fieldValue;
                try
                {
                    fieldValue = field.GetValue(obj);
                }
                catch
                {
                    continue;
                }

                if (fieldValue == null) continue;

                if (fieldValue is Vintagestory.API.MathTools.ColorUtil.LightUtil lu)
                {
                    found = lu;
                    return true;
                }

                if (TryFindLightUtilRecursive(fieldValue, depth + 1, maxDepth, visited, out found))
                {
                    return true;
                }
            }

            foreach (var prop in t.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                if (!prop.CanRead) continue;
                // Indexed properties need arguments to read, so they are skipped.
                if (prop.GetIndexParameters().Length != 0) continue;

                object propValue;
                try
                {
                    propValue = prop.GetValue(obj);
                }
                catch
                {
                    continue;
                }

                if (propValue == null) continue;

                if (propValue is Vintagestory.API.MathTools.ColorUtil.LightUtil lu)
                {
                    found = lu;
                    return true;
                }

                if (TryFindLightUtilRecursive(propValue, depth + 1, maxDepth, visited, out found))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool TryGetLightIndices(byte[] hsv, out int hIdx, out int sIdx, out int vIdx)
        {
            hIdx = sIdx = vIdx = 0;
            if (hsv == null || hsv.Length < 3) return false;

            // Most JSON files using LightHsv: {"lanternstick-new*": [7,7,14]} are already 0..63, 0..7, 0..31 indices.
            bool looksLikeStoredIndices = hsv[0] <= 63 && hsv[1] <= 7 && hsv[2] <= 31;
            // All three must be in range; one value out of range sends all three through scaling,
            // e.g. [7,7,40] gives hue (7+2)/4=2, sat (7+16)/32=0, value (40+4)/8=5.
            if (looksLikeStoredIndices)
            {
                hIdx = hsv[0];
                sIdx = hsv[1];
                vIdx = hsv[2];
                return true;
            }

            // Fallback: assume 0..255-ish HSV and convert to palette indices:
            // hue: 0..255 -> 0..63 (+ small rounding bias)
            // sat: 0..255 -> 0..7
            // val: 0..255 -> 0..31
            hIdx = GameMath.Clamp((hsv[0] + 2) / 4, 0, 63);
            // Example: [200,128,255] gives hue 202/4=50, sat 144/32=4, and value 259/8=32 clamped
            // to 31.
            sIdx = GameMath.Clamp((hsv[1] + 16) / 32, 0, 7);
            vIdx = GameMath.Clamp((hsv[2] + 4) / 8, 0, 31);
            return true;
        }

        private static Vec3f FallbackHsvToRgbVec(byte[] hsv)
        {
            // Reached only with the three-byte array from TryGetLanternStickLightHsv, for which
            // the index step always succeeds.
            if (!TryGetLightIndices(hsv, out int hIdx, out int sIdx, out int vIdx))
            {
                return LanternColor;
            }

            // Indices are scaled back to 0..255, e.g. [7,7,14] gives hue 28, sat 224, value 112
            // before HsvToRgb.
            int hue255 = GameMath.Clamp(hIdx * 4, 0, 255);
            int sat255 = GameMath.Clamp(sIdx * 32, 0, 255);
            int val255 = GameMath.Clamp(vIdx * 8, 0, 255);

            int rgb = Vintagestory.API.MathTools.ColorUtil.HsvToRgb(hue255, sat255, val255);

            // Channels are unpacked the same way as in the LightUtil path.
            float r = ((rgb >> 16) & 255) / 255f;
            float g = ((rgb >> 8) & 255) / 255f;
            float b = (rgb & 255) / 255f;
            return new Vec3f(r, g, b);
        }

        /// <summary>First walkingstick-lantern* / walkingstick-witch* stack in ground storage; requires LightHsv length 3.</summary>
        private static bool TryGetLanternStickLightHsv(BlockEntityGroundStorage gs, out byte[] hsv)
        {
            hsv = null;
            InventoryBase inv = gs.Inventory;
            if (inv == null || inv.Empty) return false;

            foreach (ItemSlot slot in inv)
            {
                ItemStack stack = slot?.Itemstack;
                CollectibleObject col = stack?.Collectible;
                string code = col?.Code?.Path;
                if (code == null) continue;
                if (!code.StartsWith("walkingstick-lantern", StringComparison.Ordinal) &&
                    !code.StartsWith("walkingstick-witch", StringComparison.Ordinal))
                {
                    continue;
                }

                // The first matching stack decides: a missing or short LightHsv returns false at
                // once, even if a later slot holds a stick with valid data.
                byte[] h = col.LightHsv;
                if (h == null || h.Length < 3) return false;
                // Three-byte copy, so callers never write into the item's own array.
                hsv = new byte[] { h[0], h[1], h[2] };
                return true;
            }

            return false;
        }

        private static bool ColorsClose(Vec3f a, Vec3f b, float eps)
        {
            return Math.Abs(a.X - b.X) <= eps &&
                   Math.Abs(a.Y - b.Y) <= eps &&
                   Math.Abs(a.Z - b.Z) <= eps;
        }

        private static string MakePosKey(BlockPos pos)
        {
            // Example key "100,120,-40"; lights are keyed only by these strings, and keysByChunk
            // ties them to chunks.
            return pos.X + "," + pos.InternalY + "," + pos.Z;
        }

        private void RemoveAllForChunk(ChunkKey ckey)
        {
            // Nothing to remove for a chunk that never had matching storage.
            if (!keysByChunk.TryGetValue(ckey, out var keys)) return;

            foreach (var posKey in keys)
            {
                RemoveByPosKey(posKey);
            }
            keysByChunk.Remove(ckey);
        }

        private void RemoveByPosKey(string posKey)
        {
            // A missing key is ignored, so removing the same position twice does nothing.
            if (!lightsByPosKey.TryGetValue(posKey, out var existing)) return;
            capi.Render.RemovePointLight(existing);
            lightsByPosKey.Remove(posKey);
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;

            // Unsubscribing together with the disposed flag keeps later chunk events from adding
            // lights back.
            capi.Event.ChunkDirty -= OnChunkDirty;

            // Cleanup
            foreach (var kvp in lightsByPosKey)
            {
                // Each light this instance added is removed from the renderer before the maps are
                // cleared.
                capi.Render.RemovePointLight(kvp.Value);
            }
            lightsByPosKey.Clear();
            keysByChunk.Clear();
        }
    }
}
