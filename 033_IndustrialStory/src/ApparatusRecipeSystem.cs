using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace IndustrialStory
{
    public class GasStack
    {
       /// <summary>
       /// Defaults are set here so that a recipe without these fields still gets an empty code and
       /// a quantity of 1.
       /// </summary>
       public string Code = "";
       public int Quantity = 1;
    }

    public class ApparatusRecipe
    {
        public bool Enabled = true;

        public string code = "";

        public string device = "";

        /// <summary>
        /// How the reaction is initiated; defaults to "instantaneous".
        /// </summary>
        public string initiationType = "instantaneous";

        /// <summary>
        /// These arrays start empty but can be set to null by the loaded data, so readers guard
        /// with null checks.
        /// </summary>
        public JsonItemStack[] liquidInputs = new JsonItemStack[0];
        public JsonItemStack[] solidInputs = new JsonItemStack[0];

        public float requiredTemperature;

        /// <summary>
        /// Liquid inputs are yielded before solid inputs. A null array is skipped instead of
        /// throwing.
        /// </summary>
        public IEnumerable<JsonItemStack> AllInputs()
        {
            if (liquidInputs != null) foreach (var i in liquidInputs) yield return i;
            if (solidInputs != null) foreach (var i in solidInputs) yield return i;
        }

        /// <summary>Number of liquid + solid input stacks. Outputs are not inputs and do not count.</summary>
        public int InputCount => (liquidInputs?.Length ?? 0) + (solidInputs?.Length ?? 0);

        public int ticksPerItem = 1000;

        public GasStack gasInput;
        public GasStack gasOutput;

        public JsonItemStack endInput;

        public JsonItemStack product;

        public JsonItemStack solidByproduct;

        public JsonItemStack liquidByproduct;
    }

    public class ApparatusMatch
    {
        public ApparatusRecipe Recipe { get; }
        /// <summary>
        /// These are slot indices bound to the recipe inputs when a recipe is matched.
        /// </summary>
        public int[] SlotBindings { get; }
        public ApparatusMatch(ApparatusRecipe recipe, int[] slotBindings) { Recipe = recipe; SlotBindings = slotBindings; }
    }

    public readonly struct VesselInitiationState
    {
        public bool Ignited { get; }
        public float Temperature { get; }
        public VesselInitiationState(bool ignited, float temperature) { Ignited = ignited; Temperature = temperature; }
    }

    /// <summary>
    /// The apparatus recipes. The server reads them from the recipes/apparatus/ assets of every
    /// domain (each file a JSON array of <see cref="ApparatusRecipe"/>) and keeps each file's domain
    /// and text to send to clients; both sides then resolve them with <see cref="RegisterRecipes"/>.
    /// </summary>
    public static class ApparatusRecipeSystem
    {
        public const string AssetPath = "recipes/apparatus/";

        /// <summary>Per recipe file, its asset domain and JSON text, index by index.</summary>
        public static readonly List<string> SyncDomains = new List<string>();
        public static readonly List<string> SyncJsons = new List<string>();

        /// <summary>Each side's recipes by code, their stacks resolved in that side's world.</summary>
        static readonly Dictionary<EnumAppSide, Dictionary<string, ApparatusRecipe>> recipesBySide = new Dictionary<EnumAppSide, Dictionary<string, ApparatusRecipe>>();

        public static Dictionary<string, ApparatusRecipe> RecipesByCode(EnumAppSide side)
            => recipesBySide.TryGetValue(side, out var recipes) ? recipes : recipesBySide[side] = new Dictionary<string, ApparatusRecipe>();

        /// <summary>Full codes ("domain:path") of every collectible a recipe takes or gives.</summary>
        public static readonly HashSet<string> InvolvedCollectibleCodes = new HashSet<string>();

        /// <summary>Server: reads the recipe files (replacing what was read before).</summary>
        public static void LoadRecipes(ICoreAPI api)
        {
            SyncDomains.Clear();
            SyncJsons.Clear();
            foreach (IAsset asset in api.Assets.GetMany(AssetPath, loadAsset: true))
            {
                SyncDomains.Add(asset.Location.Domain);
                SyncJsons.Add(asset.ToText());
            }
            api.Logger.Notification($"[Apparatus] Read {SyncJsons.Count} apparatus recipe files");
        }

        /// <summary>Client: takes the recipe files the server sent.</summary>
        public static void LoadFromSync(string[] domains, string[] jsons)
        {
            SyncDomains.Clear();
            SyncJsons.Clear();
            if (domains == null || jsons == null) return;
            int n = System.Math.Min(domains.Length, jsons.Length);
            for (int i = 0; i < n; i++)
            {
                SyncDomains.Add(domains[i]);
                SyncJsons.Add(jsons[i]);
            }
        }

        /// <summary>
        /// Parses the kept files and resolves their stacks; builds the lookups anew, so a repeated
        /// sync replaces the recipes. A recipe with a stack that does not resolve is left out.
        /// </summary>
        public static void RegisterRecipes(IWorldAccessor world)
        {
            var byCode = RecipesByCode(world.Side);
            byCode.Clear();
            InvolvedCollectibleCodes.Clear();
            for (int i = 0; i < SyncJsons.Count; i++)
            {
                ApparatusRecipe[] recipes;
                try
                {
                    JToken token = JToken.Parse(SyncJsons[i]);
                    recipes = token is JArray ? token.ToObject<ApparatusRecipe[]>() : new[] { token.ToObject<ApparatusRecipe>() };
                }
                catch (JsonException e)
                {
                    world.Logger.Error($"[Apparatus] Failed to read a recipe file of domain {SyncDomains[i]}: {e.Message}");
                    continue;
                }
                foreach (ApparatusRecipe recipe in recipes)
                {
                    if (recipe == null || !recipe.Enabled || string.IsNullOrEmpty(recipe.code)) continue;
                    if (!Resolve(world, recipe, SyncDomains[i])) continue;
                    byCode[recipe.code] = recipe;
                    foreach (JsonItemStack jis in Stacks(recipe))
                        InvolvedCollectibleCodes.Add(jis.ResolvedItemstack.Collectible.Code.ToString());
                }
            }
            world.Logger.Notification($"[Apparatus] Registered {byCode.Count} apparatus recipes");
        }

        static IEnumerable<JsonItemStack> Stacks(ApparatusRecipe recipe)
        {
            foreach (JsonItemStack jis in recipe.AllInputs()) yield return jis;
            foreach (JsonItemStack jis in new[] { recipe.endInput, recipe.product, recipe.solidByproduct, recipe.liquidByproduct })
                if (jis != null) yield return jis;
        }

        static bool Resolve(IWorldAccessor world, ApparatusRecipe recipe, string domain)
        {
            foreach (JsonItemStack jis in Stacks(recipe))
            {
                if (jis?.Code == null) return false;
                if (!jis.Resolve(world, $"apparatus recipe {recipe.code} ({domain})")) return false;
            }
            return true;
        }

        static bool Initiated(ApparatusRecipe recipe, VesselInitiationState state) => recipe.initiationType switch
        {
            "ignition" => state.Ignited,
            "heating" => state.Temperature >= recipe.requiredTemperature,
            _ => true,
        };

        /// <summary>
        /// The first reaction vessel recipe that the state starts and whose inputs are each found in
        /// a different slot, with no other slot filled. SlotBindings[r] is the slot of the r-th input
        /// (in <see cref="ApparatusRecipe.AllInputs"/> order). Amounts are not checked here.
        /// </summary>
        public static ApparatusMatch MatchVesselRecipe(EnumAppSide side, ItemSlot[] inputs, VesselInitiationState state)
        {
            int filled = inputs.Count(s => s?.Itemstack != null);
            if (filled == 0) return null;
            foreach (ApparatusRecipe recipe in RecipesByCode(side).Values)
            {
                if (recipe.device != "reactionvessel" || recipe.InputCount != filled || !Initiated(recipe, state)) continue;
                int[] bindings = new int[recipe.InputCount];
                bool[] used = new bool[inputs.Length];
                int r = 0;
                bool ok = true;
                foreach (JsonItemStack input in recipe.AllInputs())
                {
                    int slot = -1;
                    for (int i = 0; i < inputs.Length && slot < 0; i++)
                    {
                        ItemStack stack = inputs[i]?.Itemstack;
                        if (!used[i] && stack != null && stack.Collectible.Code.Equals(input.ResolvedItemstack.Collectible.Code)) slot = i;
                    }
                    if (slot < 0) { ok = false; break; }
                    used[slot] = true;
                    bindings[r++] = slot;
                }
                if (ok) return new ApparatusMatch(recipe, bindings);
            }
            return null;
        }

        /// <summary>The receiving flask recipe that takes the gas, or null.</summary>
        public static ApparatusRecipe MatchFlaskRecipe(EnumAppSide side, string gasCode)
            => RecipesByCode(side).Values.FirstOrDefault(r => r.device == "receivingflask" && r.gasInput != null && r.gasInput.Code == gasCode);

        public static List<ApparatusRecipe> GetRecipesProducing(EnumAppSide side, ItemStack stack)
            => RecipesByCode(side).Values.Where(r => new[] { r.product, r.solidByproduct, r.liquidByproduct }.Any(j => Same(j, stack))).ToList();

        public static List<ApparatusRecipe> GetRecipesConsuming(EnumAppSide side, ItemStack stack)
            => RecipesByCode(side).Values.Where(r => r.AllInputs().Append(r.endInput).Any(j => Same(j, stack))).ToList();

        static bool Same(JsonItemStack jis, ItemStack stack)
            => jis?.ResolvedItemstack != null && stack?.Collectible != null && jis.ResolvedItemstack.Collectible.Code.Equals(stack.Collectible.Code);
    }
}
