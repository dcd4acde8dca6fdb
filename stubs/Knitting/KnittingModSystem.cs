// Replaces the outside plug-in Knitting: its start, which loads the knitting times and registers the knitting needles.
using Vintagestory.API.Common;
using Knitting.Items;

namespace Knitting
{
    public class KnittingModSystem : ModSystem
    {
        /// <summary>The loaded settings (ModConfig/knitting.json).</summary>
        public static KnittingConfig config;

        public override void Start(ICoreAPI api)
        {
            config = api.LoadModConfig<KnittingConfig>("knitting.json");
            if (config == null)
            {
                config = new KnittingConfig();
                api.StoreModConfig(config, "knitting.json");
            }
            api.RegisterItemClass("ItemKnittingNeedles", typeof(ItemKnittingNeedles));
        }
    }
}
