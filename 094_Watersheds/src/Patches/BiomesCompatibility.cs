/*
 * Turns Biomes realm names into bit masks and compares them, so callers can restrict things to
 * chunks of matching realms. Initialize looks up the Biomes types by name and caches
 * realm-name-to-index pairs and reflection handles for reading a chunk's BiomeData. Only after
 * that does it mark the integration active and read realm filters from Biomes block patches. Masks
 * then come from chunk moddata, from block codes matched against patch patterns, or from entity
 * type attributes, and IsRealmAllowed tests two masks for overlap. While inactive, every mask is 0
 * and IsRealmAllowed returns true, so nothing is restricted.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace Watersheds.Patches;

/// <summary>
/// Optional integration with the Biomes mod.
///
/// Reads the Biomes realm indexes, the per-chunk realm bits stored in chunk moddata and the realm filters
/// of Biomes block patches, so callers can check whether a chunk, block or entity belongs to a matching realm.
///
/// Uses via reflection:
///   - Biomes.Api.ExternalRegistry.RealmIndexes
///   - Biomes.Api.BiomeData / BiomeData.Value.Data
///   - IMapChunk.GetModdata&lt;T&gt;(string, T)
///   - BiomesModSystem.Config.BlockPatches
///   - ConfigItem realm filter field
///
/// All caching is best effort. If the installed Biomes build drifts, missing members leave Biomes compatibility
/// inactive so vanilla Watersheds behaviour remains unchanged.
/// </summary>
public static class BiomesCompatibility
{
    const string BiomeDataChunkKey = "biomes:biomedata";
    /// <summary>
    /// Chunk masks are cut to the low 16 bits, one bit per realm index 0 to 15.
    /// </summary>
    const int AllRealmsMask = 0xFFFF;
    /// <summary>
    /// Used both as the entity attribute key and as the name of the realm filter field on the
    /// Biomes ConfigItem type.
    /// </summary>
    const string EntityRealmAttribute = "biorealm";

    /// <summary>
    /// Realm name to bit position; lookups ignore case, so filter names written in another case
    /// still resolve.
    /// </summary>
    static readonly Dictionary<string, int> _realmIndexes = new(StringComparer.OrdinalIgnoreCase);
    static readonly Dictionary<string, int> _blockPatchRealmMasks = new();

    /// <summary>
    /// Filled by CacheBiomeDataReaders and cleared by Reset; GetChunkRealmMask touches them only
    /// while IsActive is true.
    /// </summary>
    static System.Reflection.MethodInfo _getBiomeDataModdata;
    static object _defaultBiomeData;
    static System.Reflection.FieldInfo _biomeDataValueField;
    static System.Reflection.PropertyInfo _bitVectorDataProp;

    public static bool IsActive { get; private set; }

    public static bool Initialize(ICoreAPI api)
    {
        Type biomeDataType = AccessTools.TypeByName("Biomes.Api.BiomeData");
        Type registryType = AccessTools.TypeByName("Biomes.Api.ExternalRegistry");

        if (biomeDataType is null || registryType is null)
        {
            return false;
        }

        // Reflection failures end here and reset partial caches, for example when Activator finds
        // no one-argument constructor.
        try
        {
            if (!CacheRealmIndexes(registryType) || !CacheBiomeDataReaders(biomeDataType))
            {
                Reset();
                return false;
            }
        }
        catch
        {
            Reset();
            return false;
        }

        // Must come before CacheBlockPatchRealms, because ResolveRealmMask returns 0 while
        // inactive and every patch mask would come out empty.
        IsActive = true;
        CacheBlockPatchRealms(api);
        return true;
    }

    /// <summary>
    /// Reads the static RealmIndexes as any sequence of pairs, taking Key and Value by reflection,
    /// so the exact pair type doesn't matter. Pairs without a string key or a boxed int value are
    /// skipped, and a repeated key keeps the later index. It returns false when nothing usable was
    /// found, which keeps the integration off.
    /// </summary>
    static bool CacheRealmIndexes(Type externalRegistryType)
    {
        System.Reflection.PropertyInfo realmIndexesProp = AccessTools.Property(externalRegistryType, "RealmIndexes");
        if (realmIndexesProp?.GetValue(null) is not System.Collections.IEnumerable pairs)
        {
            return false;
        }

        foreach (object pair in pairs)
        {
            Type pairType = pair.GetType();
            string key = pairType.GetProperty("Key")?.GetValue(pair) as string;
            if (key is null)
            {
                continue;
            }

            object valueObj = pairType.GetProperty("Value")?.GetValue(pair);
            if (valueObj is not int index)
            {
                continue;
            }

            _realmIndexes[key] = index;
        }

        return _realmIndexes.Count > 0;
    }

    /// <summary>
    /// Caches reflection handles for reading BiomeData from chunk moddata: a default BiomeData instance,
    /// its <c>Value</c> field, the <c>Data</c> property of that value and the closed generic
    /// <c>GetModdata&lt;BiomeData&gt;</c> method.
    /// </summary>
    static bool CacheBiomeDataReaders(Type biomeDataType)
    {
        // Built with a single 0 argument and passed as the fallback to GetModdata, so chunks
        // without Biomes data yield this instance rather than null.
        _defaultBiomeData = Activator.CreateInstance(biomeDataType, new object[] { 0 });
        _biomeDataValueField = AccessTools.Field(biomeDataType, "Value");
        if (_biomeDataValueField is null)
        {
            return false;
        }

        _bitVectorDataProp = AccessTools.Property(_biomeDataValueField.FieldType, "Data");
        if (_bitVectorDataProp is null)
        {
            return false;
        }

        System.Reflection.MethodInfo getAttributes = FindGetModdataWithDefault();
        if (getAttributes is null)
        {
            return false;
        }

        _getBiomeDataModdata = getAttributes.MakeGenericMethod(biomeDataType);
        return _defaultBiomeData is not null;
    }

    /// <summary>
    /// Finds the running Biomes mod system by exact runtime type, reads its Config.BlockPatches
    /// dictionary and turns each entry's realm filter list into a mask. If a member is missing, the
    /// table stays empty. If an exception is thrown, masks already stored are cleared. IsActive is
    /// unchanged in both cases.
    /// </summary>
    static void CacheBlockPatchRealms(ICoreAPI api)
    {
        try
        {
            Type biomesSystemType = AccessTools.TypeByName("Biomes.BiomesModSystem");
            Type configItemType = AccessTools.TypeByName("Biomes.ConfigItem");

            if (biomesSystemType is null || configItemType is null)
            {
                return;
            }

            object biomesSystem = null;
            foreach (ModSystem system in api.ModLoader.Systems)
            {
                if (system.GetType() != biomesSystemType)
                {
                    continue;
                }

                biomesSystem = system;
                break;
            }

            if (biomesSystem is null)
            {
                return;
            }

            object config = AccessTools.Field(biomesSystemType, "Config")?.GetValue(biomesSystem);
            if (config is null)
            {
                return;
            }

            System.Collections.IDictionary blockPatches =
                AccessTools.Field(config.GetType(), "BlockPatches")?.GetValue(config) as System.Collections.IDictionary;
            if (blockPatches is null)
            {
                return;
            }

            var realmFiltersField = AccessTools.Field(configItemType, EntityRealmAttribute);
            if (realmFiltersField is null)
            {
                return;
            }

            foreach (System.Collections.DictionaryEntry entry in blockPatches)
            {
                string blockCode = entry.Key as string;
                if (blockCode is null)
                {
                    continue;
                }

                // Entries without a string sequence in the filter field are left out, so those
                // codes get mask 0, meaning unrestricted.
                IEnumerable<string> realmFilters = realmFiltersField.GetValue(entry.Value) as IEnumerable<string>;
                if (realmFilters is null)
                {
                    continue;
                }

                _blockPatchRealmMasks[blockCode] = ResolveRealmMask(realmFilters);
            }
        }
        catch
        {
            _blockPatchRealmMasks.Clear();
        }
    }

    /// <summary>
    /// Finds the generic <c>IMapChunk.GetModdata&lt;T&gt;(string, T)</c> overload, so a default value is
    /// returned for chunks without Biomes moddata.
    /// </summary>
    static System.Reflection.MethodInfo FindGetModdataWithDefault()
    {
        // Returns the first generic GetModdata with two parameters whose first is a string; the
        // second parameter's type isn't checked.
        foreach (System.Reflection.MethodInfo method in typeof(IMapChunk).GetMethods())
        {
            if (method.Name != "GetModdata" || !method.IsGenericMethodDefinition)
            {
                continue;
            }

            System.Reflection.ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length != 2 || parameters[0].ParameterType != typeof(string))
            {
                continue;
            }

            return method;
        }

        return null;
    }

    /// <summary>
    /// Sets bit i for each known realm with index i; names are trimmed, and blank or unknown names
    /// are ignored. Names resolving to indexes 0 and 3 give 1 | 8 = 9. It returns 0 while inactive
    /// or for null input.
    /// </summary>
    static int ResolveRealmMask(IEnumerable<string> realmNames)
    {
        if (!IsActive || realmNames is null)
        {
            return 0;
        }

        int mask = 0;
        foreach (string realmName in realmNames)
        {
            if (string.IsNullOrWhiteSpace(realmName))
            {
                continue;
            }

            if (_realmIndexes.TryGetValue(realmName.Trim(), out int index))
            {
                mask |= 1 << index;
            }
        }

        return mask;
    }

    /// <summary>
    /// Returns 0 when inactive, for a null chunk or when any reflection step throws. IsRealmAllowed
    /// treats 0 as unrestricted.
    /// </summary>
    public static int GetChunkRealmMask(IMapChunk mapChunk)
    {
        if (!IsActive || mapChunk is null)
        {
            return 0;
        }

        try
        {
            object biomeData = _getBiomeDataModdata.Invoke(mapChunk, new object[] { BiomeDataChunkKey, _defaultBiomeData });
            if (biomeData is null)
            {
                return 0;
            }

            object valueObj = _biomeDataValueField.GetValue(biomeData);
            int mask = (int)_bitVectorDataProp.GetValue(valueObj);
            // Keeps only the low 16 bits: 0x10005 becomes 0x0005.
            return mask & AllRealmsMask;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Scans the patterns linearly and returns the mask of the first match in dictionary
    /// enumeration order, so overlapping patterns aren't combined. No match, an empty code or an
    /// empty table gives 0.
    /// </summary>
    public static int GetBlockRealmMask(string blockCode)
    {
        if (!IsActive || string.IsNullOrEmpty(blockCode) || _blockPatchRealmMasks.Count == 0)
        {
            return 0;
        }

        foreach (KeyValuePair<string, int> patch in _blockPatchRealmMasks)
        {
            if (WildcardUtil.Match(patch.Key, blockCode))
            {
                return patch.Value;
            }
        }

        return 0;
    }

    /// <summary>
    /// A missing attributes object or a missing biorealm attribute gives 0.
    /// </summary>
    public static int GetEntityRealmMask(EntityProperties type)
    {
        if (!IsActive || type?.Attributes == null)
        {
            return 0;
        }

        JsonObject attributes = type.Attributes[EntityRealmAttribute];
        if (attributes == null || !attributes.Exists)
        {
            return 0;
        }

        return ResolveRealmMask(attributes.AsArray<string>(null, "game"));
    }

    /// <summary>
    /// A zero mask on either side, or an inactive integration, means no restriction. Otherwise the
    /// masks must share a bit: chunk 0b0110 with allowed 0b0100 passes, and with allowed 0b0001 it
    /// fails.
    /// </summary>
    public static bool IsRealmAllowed(int chunkRealmMask, int allowedRealmMask)
    {
        if (!IsActive || allowedRealmMask == 0 || chunkRealmMask == 0)
        {
            return true;
        }

        return (chunkRealmMask & allowedRealmMask) != 0;
    }

    public static void Reset()
    {
        IsActive = false;
        _realmIndexes.Clear();
        _blockPatchRealmMasks.Clear();
        _getBiomeDataModdata = null;
        _defaultBiomeData = null;
        _biomeDataValueField = null;
        _bitVectorDataProp = null;
    }
}
