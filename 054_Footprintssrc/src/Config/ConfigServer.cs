using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Footprints.src.Config
{
    public class ConfigServer : IModConfig
    {
        /// <summary>
        /// Shall server-side configs be broadcast to the clients to render footprints?
        /// <para>Tries to sync the whitelist if <see cref="ConfigClient.TogglePlayers"/>
        /// or <see cref="ConfigClient.ToggleAnimals"/> are enabled.</para>
        /// </summary>
        public bool BroadcastServerConfigs { get; set; } = false;
        /// <summary>
        /// Shall the effects of footprints affect the players?
        /// </summary>
        public bool AffectPlayer { get; set; } = true;
        /// <summary>
        /// Shall the effects of footprints affect the animals?
        /// </summary>
        public bool AffectAnimals { get; set; } = true;

        /// <summary>
        /// The lifespan of player footprints in seconds.
        /// </summary>
        public int PlayerFootprintLifespan { get; set; } = 6;

        /// <summary>
        /// The lifespan of animal footprints in seconds.
        /// </summary>
        public int AnimalFootprintLifespan { get; set; } = 6;

        /// <summary>
        /// A whitelist of codes of blocks where footprints are rendered.
        /// <para>You can use varying codes. If you don't specify the entire code, it'll be assumed it starts with the
        /// given code.</para>
        /// </summary>
        public List<string> SurfaceMaterials { get; set; } = new() { "game:soil", "game:forestfloor", "game:gravel", "game:muddygravel", "game:sand", "game:rawclay", "game:snow", "game:peat-" };

        /// <summary>
        /// Called with (api, previousConfig) via reflection in ModConfig.CloneConfig, so this
        /// signature must stay. With no previous config, the defaults stay.
        /// </summary>
        public ConfigServer(ICoreAPI api, ConfigServer? previousConfig = null)
        {
            if (previousConfig is null) return;

            AffectPlayer = previousConfig.AffectPlayer;
            AffectAnimals = previousConfig.AffectAnimals;
            BroadcastServerConfigs = previousConfig.BroadcastServerConfigs;
            PlayerFootprintLifespan = previousConfig.PlayerFootprintLifespan;
            AnimalFootprintLifespan = previousConfig.AnimalFootprintLifespan;

            // An empty material list from a file is ignored and the defaults are kept, so
            // footprints always have at least one surface.
            if (previousConfig.SurfaceMaterials.Count > 0)
            {
                // The list is shared with previousConfig, not copied, so later edits to one show
                // up in the other.
                SurfaceMaterials = previousConfig.SurfaceMaterials;
            }
        }
    }
}
