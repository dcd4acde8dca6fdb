/*
 * Before GenBlockLayers.LoadBlockLayers runs, this forces its isOcean argument to true for land
 * columns. It does so when the coastal lowland value reaches the configured sand threshold. That
 * value is written per column, on the same thread, by the column-generation replacement.
 */
using System;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;
using Vintagestory.API.Datastructures;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Watersheds.Config;

namespace Watersheds.Patches
{
    [HarmonyPatch(typeof(GenBlockLayers), "LoadBlockLayers")]
    public class GenBlockLayersLoadBlockLayersPatch
    {
        /// <summary>
        /// ThreadStatic gives each generation thread its own value, so columns generated
        /// concurrently do not overwrite each other's coastal value.
        /// </summary>
        [ThreadStatic]
        public static float CurrentCoastalLowlandValue;
        
        public static void Prefix(ref bool isOcean)
        {
            if (WatershedsConfigAccess.InstanceOrNull == null) return;
            
            if (!isOcean)
            {
                if (WatershedsConfigAccess.ENABLE_COASTAL_MAP_EFFECT)
                {
                    // The stored value runs 0..255 and is scaled to 0..1; for example, 204 becomes
                    // 0.8, which meets a threshold of 0.75.
                    float coastalValueNormalized = CurrentCoastalLowlandValue / 255.0f;
                    float threshold = WatershedsConfigAccess.COASTAL_MAP_SAND_THRESHOLD;
                    if (coastalValueNormalized >= threshold)
                    {
                        isOcean = true;
                    }
                }
            }
        }
    }
}
