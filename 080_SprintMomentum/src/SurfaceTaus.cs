/*
 * Holds the per-material momentum tuning used by GroundMomentumPatch: a fallback entry, a table of
 * built-in values per block material, and lookups that pick one value by movement state. The
 * config loader and the client's network handler replace the table through Apply and set the
 * fallback directly. ExportMap and ExportMapAsStrings hand out copies for saving and sending.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using SprintMomentum.Config;

namespace SprintMomentum
{
    /// <summary>
    /// Every field except TurnStrength is a time constant that the ground patch divides dt × 30 and
    /// its ramp ticks by, so larger values mean slower changes in speed; TurnStrength scales that
    /// constant during reversals.
    /// </summary>
    public struct SurfaceTaus
    {
        public double WalkUp; // how fast we speed up while walking
        public double WalkDown; // how fast we slow down while walking
        public double SprintUp;
        public double SprintDown;
        public double NoInputDown; // stopping with no WASD
        public double TurnStrength;

        public SurfaceTaus(double walkUp, double walkDown, double sprintUp, double sprintDown, double noInputDown, double turnStrength)
        {
            WalkUp = walkUp; WalkDown = walkDown;
            SprintUp = sprintUp; SprintDown = sprintDown;
            NoInputDown = noInputDown;
            TurnStrength = turnStrength;
        }
    }

    public static class MaterialMomentumConfig
    {
        // not readonly so the config can replace it
        public static SurfaceTaus Default = new SurfaceTaus(2.5, 5.0, 5.0, 5.0, 3.0, 2.5);

        /// <summary>
        /// Materials without an entry use Default through Get.
        /// </summary>
        private static readonly Dictionary<EnumBlockMaterial, SurfaceTaus> Map = new Dictionary<EnumBlockMaterial, SurfaceTaus>()
        {
            { EnumBlockMaterial.Soil,    new SurfaceTaus(2.5, 2, 5, 2, 2, 1.5) },
            { EnumBlockMaterial.Gravel,  new SurfaceTaus(2.5, 2, 5, 2, 2, 1.5) },
            { EnumBlockMaterial.Sand,    new SurfaceTaus(2.5, 2, 5, 2, 2, 1.5) },

            { EnumBlockMaterial.Wood,    new SurfaceTaus(2, 1.5, 4.0, 1.5, 1.5, 1.3) },
            { EnumBlockMaterial.Leaves,  new SurfaceTaus(2.5, 2.5, 5, 2.5, 2.5, 1.5) },

            { EnumBlockMaterial.Stone,   new SurfaceTaus(1.5, 1, 3.0, 1, 1.0, 1.1) },
            { EnumBlockMaterial.Ore,     new SurfaceTaus(1.5, 1.0, 3.0, 1.0, 1.0, 1.1) },

            { EnumBlockMaterial.Snow,    new SurfaceTaus(2.5, 3.0, 5.0, 3.0, 3.0, 1.6) },
            { EnumBlockMaterial.Ice,     new SurfaceTaus(3.0, 3.0, 6.0, 3.0, 3.0, 2.0) },

            { EnumBlockMaterial.Metal,   new SurfaceTaus(1.5, 1.5, 3.0, 1.5, 1.5, 1.2) },
            { EnumBlockMaterial.Glass,   new SurfaceTaus(2.5, 2.5, 5.0, 2.5, 2.5, 1.3) },
            { EnumBlockMaterial.Ceramic, new SurfaceTaus(1.5, 1.5, 3.0, 1.5, 1.5, 1.2) },
            { EnumBlockMaterial.Cloth,   new SurfaceTaus(2.5, 2, 5, 2, 2, 1.4) },
            { EnumBlockMaterial.Brick,   new SurfaceTaus(1.5, 1.0, 3.0, 1.0, 1.0, 1.2) },
        };

        public static SurfaceTaus Get(EnumBlockMaterial mat) => Map.TryGetValue(mat, out var tau) ? tau : Default;

        public static double PickBaseTau(EnumBlockMaterial mat, bool isSprinting, bool hasInput, bool rampUp)
        {
            var surf = Get(mat);
            // Without input the entity is coasting to a stop, so sprint state is ignored.
            if (!hasInput) return surf.NoInputDown;           // no WASD, slow 0
            // Sprinting on Stone gives SprintUp 3.0 while speeding up and SprintDown 1.0
            // otherwise.
            if (isSprinting) return rampUp ? surf.SprintUp : surf.SprintDown;
            return rampUp ? surf.WalkUp : surf.WalkDown;
        }

        public static double GetTurnStrength(EnumBlockMaterial mat)
        {
            return Get(mat).TurnStrength;
        }

        public static void Apply(Dictionary<EnumBlockMaterial, SurfaceTaus> map)
        {
            // Clearing first makes the passed map the whole table, so any material it leaves out
            // falls back to Default.
            Map.Clear();
            foreach (var kv in map) Map[kv.Key] = kv.Value;
        }

        /// <summary>
        /// Because SurfaceTaus is a struct, the copy's entries are independent values.
        /// </summary>
        public static Dictionary<EnumBlockMaterial, SurfaceTaus> ExportMap() => new Dictionary<EnumBlockMaterial, SurfaceTaus>(Map);

        public static Dictionary<string, SurfaceTaus> ExportMapAsStrings()
        {
            var dict = new Dictionary<string, SurfaceTaus>();
            foreach (var kv in Map) dict[kv.Key.ToString()] = kv.Value;
            // The fallback is stored under its own key, which the config loader recognises.
            dict["Default"] = Default;
            return dict;
        }
    }
}
