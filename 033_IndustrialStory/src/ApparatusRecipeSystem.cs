using System.Collections.Generic;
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
}
