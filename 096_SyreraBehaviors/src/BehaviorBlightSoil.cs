/*
 * On the server, an entity now and then turns one random soil block near itself into one of a
 * configured set of blocks. Initialize reads the radius, chance and interval, with per-variant
 * overrides matched against the entity's code path. It then resolves the convertTo codes into
 * block ids once, and OnGameTick picks from those ids. Time is counted in in-game calendar hours
 * and kept in lastTickHours between ticks. If no target block resolves, ticks only advance the
 * timer and convert nothing.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace SyreraBehaviors
{
    public class BehaviorBlightSoil : EntityBehavior
    {
        public const string NAME = "blightsoil";

        /// <summary>
        /// radius is the horizontal reach in blocks, chance is the probability per elapsed
        /// interval, and intervalGameHours is the spacing in in-game hours.
        /// </summary>
        int radius = 4;
        float chance = 0.25f;
        double intervalGameHours = 0.25f;

        /// <summary>
        /// Calendar hour of the last interval check, seeded at Initialize on the server so the
        /// first conversion waits a full interval.
        /// </summary>
        double lastTickHours;

        int[] convertBlockIds; // pick at random

        readonly Random rand = new();

        public BehaviorBlightSoil(Entity entity) : base(entity) { }

        public override string PropertyName() => NAME;

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);

            // Lookup order is {field}ByType by wildcard on the variant path, then the flat field,
            // then the current value.
            radius = ResolveByType<int>(attributes, "radius", radius);
            chance = ResolveByType<float>(attributes, "chance", chance);
            // The interval has no per-variant override; only the flat key is read.
            intervalGameHours = attributes["intervalGameHours"].AsDouble(intervalGameHours);

            ResolveConvertTargetsByType(attributes);

            // With no resolved targets lastTickHours stays unseeded, which is harmless because
            // OnGameTick returns before converting anything.
            if (convertBlockIds == null || convertBlockIds.Length == 0) return;

            if (entity.World.Side == EnumAppSide.Server)
                lastTickHours = entity.World.Calendar.TotalHours;
        }

        void ResolveConvertTargetsByType(JsonObject attributes)
        {
            JsonObject convertToObj = null;

            // Prefer exact/wildcard convertToByType[variant],
            // fall back to flat convertTo
            if (attributes.KeyExists("convertToByType"))
            {
                // The first key, in dictionary enumeration order, whose wildcard matches the
                // variant path wins.
                var byType = attributes["convertToByType"].AsObject<Dictionary<string, JsonObject>>();
                if (byType != null)
                {
                    var variantPath = entity.Code.Path;
                    foreach (var kv in byType)
                    {
                        if (WildcardUtil.Match(kv.Key, variantPath))
                        {
                            convertToObj = kv.Value;
                            break;
                        }
                    }
                }
            }

            if (convertToObj == null)
                convertToObj = attributes["convertTo"];

            // With neither key present, convertBlockIds keeps its null value and the behavior
            // stays inert.
            if (convertToObj == null || !convertToObj.Exists) return;

            // A single string is wrapped into a one-element array so both forms share the loop
            // below.
            var targetCodes = convertToObj.IsArray()
                ? convertToObj.AsArray<string>(null, "game")
                : new string[] { convertToObj.AsString(null) };

            var blockIds = new List<int>();
            foreach (var code in targetCodes)
            {
                if (string.IsNullOrEmpty(code)) continue;

                // A code without a domain prefix resolves to the "game" domain.
                var codeLoc = new AssetLocation(code);
                bool isWildcard = code.Contains("*");

                if (!isWildcard)
                {
                    // Unknown exact codes are skipped silently.
                    var block = entity.World.GetBlock(codeLoc);
                    if (block != null) blockIds.Add(block.BlockId);
                }
                else
                {
                    // A wildcard scans every registered block. Overlapping patterns can add one id
                    // more than once, which raises its odds in the random pick.
                    foreach (var block in entity.World.Blocks)
                    {
                        if (block?.Code == null) continue;
                        if (WildcardMatch(block.Code, codeLoc))
                            blockIds.Add(block.BlockId);
                    }
                }
            }

            // An empty result becomes null, so the length checks elsewhere also cover a null
            // array.
            convertBlockIds = blockIds.Count > 0 ? blockIds.ToArray() : null;
        }

        /// <summary>
        /// Resolves a value with per-type support. Lookup order per fieldName:
        ///   1. {fieldName}ByType[variant]  (exact or wildcard)
        ///   2. flat {fieldName}
        ///   3. defaultValue
        /// </summary>
        T ResolveByType<T>(JsonObject attributes, string fieldName, T defaultValue)
        {
            // For fieldName "radius" this looks for "radiusByType".
            var byTypeKey = fieldName + "ByType";
            if (attributes.KeyExists(byTypeKey))
            {
                var byType = attributes[byTypeKey].AsObject<Dictionary<string, JsonObject>>();
                if (byType != null)
                {
                    var variantPath = entity.Code.Path;
                    foreach (var kv in byType)
                    {
                        if (WildcardUtil.Match(kv.Key, variantPath))
                            return kv.Value.AsObject<T>(default(T));
                    }
                }
            }
            if (attributes.KeyExists(fieldName))
                return attributes[fieldName].AsObject<T>(default(T));
            return defaultValue;
        }

        /// <summary>
        /// Matches a block code against a pattern that may end with "*" (prefix wildcard).
        /// e.g. "game:wild-*" matches "game:wild-burntground-low".
        /// </summary>
        static bool WildcardMatch(AssetLocation blockCode, AssetLocation pattern)
        {
            // Domains must match exactly before paths are compared.
            if (blockCode.Domain != pattern.Domain)
                return false;

            string patternPath = pattern.Path;
            if (!patternPath.Contains("*"))
                return blockCode.Path == patternPath;

            // Only support trailing wildcards (prefix match)
            string prefix = patternPath.Replace("*", "");
            return blockCode.Path.StartsWith(prefix);
        }

        public override void OnGameTick(float deltaTime)
        {
            // Block changes are made only by the server.
            if (entity.World.Side != EnumAppSide.Server) return;

            double nowHours = entity.World.Calendar.TotalHours;
            // The interval check runs on the server only, which keeps its own
            // lastTickHours.
            if (nowHours - lastTickHours < intervalGameHours) return;

            // The timer advances even when the chance roll below fails, so each interval gets
            // exactly one roll.
            lastTickHours = nowHours;

            if (convertBlockIds == null || convertBlockIds.Length == 0) return;
            // With chance 0.25, roughly one interval in four converts a block.
            if (rand.NextDouble() > chance) return;

            var accessor = entity.World.BlockAccessor;
            BlockPos origin = entity.Pos.AsBlockPos;

            // Next's upper bound is exclusive, so radius 4 gives offsets -4 to 4, and y covers -1
            // to 1.
            int x = rand.Next(-radius, radius + 1);
            int y = rand.Next(-1, 2);
            int z = rand.Next(-radius, radius + 1);

            BlockPos target = origin.AddCopy(x, y, z);
            var block = accessor.GetBlock(target);
            if (block == null) return;

            // Only convert dirt-based blocks
            if (block.BlockMaterial != EnumBlockMaterial.Soil) return;

            // Each resolved id has an equal share of the pick.
            int pickedId = convertBlockIds[rand.Next(convertBlockIds.Length)];
            accessor.SetBlock(pickedId, target);
        }

        public override void OnEntityDespawn(EntityDespawnData despawn)
        {
            // No state needs releasing; the base call is the whole teardown.
            base.OnEntityDespawn(despawn);
        }
    }
}
