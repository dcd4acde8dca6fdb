/*
 * Holds the client's footprint settings, each with a default: rendering limits, options for player
 * prints, and options for animal prints, including which surface blocks and which creatures count.
 * The constructor either keeps all defaults or copies all twenty properties from an earlier
 * ConfigClient. The two string lists are handled differently from the other properties: an empty
 * list in the earlier config does not replace the default list.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Client;

namespace Footprints.src.Config {
  public class ConfigClient : IModConfig {
    public bool FootprintEffect { get; set; } = true;
    public bool DebugLogging { get; set; }
    // indicates if the client uses the config from the server or his own config
    public bool AcceptServerConfig { get; set; } = true;
    public bool LowResolution { get; set; }
    public int RenderDistance { get; set; } = 40;
    public int MaxFootprints { get; set; } = 30000;
    public int MaxVisibleFootprints { get; set; } = 5000;

    public bool TogglePlayers { get; set; } = true;
    public bool ToggleWhenSneaking { get; set; }
    public int PlayerFootprintLifespan { get; set; } = 6;
    public bool CustomPlayerPrints { get; set; }
    public int CustomPlayerTextureHeight { get; set; } = 8;
    public int CustomPlayerTextureWidth { get; set; } = 8;

    public bool ToggleAnimals { get; set; } = true;
    public bool ToggleDomesticated { get; set; }
    public int AnimalFootprintLifespan { get; set; } = 6;
    public float MinimalStepDistance { get; set; } = 0.5f;
    public List<string> SurfaceMaterials { get; set; } = [
      "game:soil",
      "game:forestfloor",
      "game:gravel",
      "game:muddygravel",
      "game:sand",
      "game:rawclay",
      "game:snow",
      "game:peat-"
    ];
    /// <summary>
    /// The toggle is copied separately from the list, so a config can carry a non-default whitelist
    /// while the toggle stays false.
    /// </summary>
    public bool ToggleAnimalsWhitelist { get; set; }
    public List<string> AnimalsWhitelist { get; set; } = [
      "game:sheep",
      "game:chicken",
      "game:pig",
      "game:wolf",
      "game:hyena",
      "game:fox",
      "game:raccoon",
      "game:hare",
      "game:bear",
      "game:gazelle",
      "game:deer",
      "game:goat",
      "game:tameddeer",
      "cats:",
      "equus:",
      "feverstonehorses:",
      "medievalexpansion:",
      "thecritterpack:",
      "draconis:",
      "hazjackalope:",
      "thylacinidae:",
      "cervinae:",
      "meiolaniidae:",
      "viverridae:",
      "bovinae:",
      "vombatidae:",
      "elephantidae:",
      "felinae:",
      "spheniscidae:",
      "manidae:",
      "dinornithidae:"
    ];

    /// <summary>
    /// Copies an existing config when one is given, otherwise the defaults are kept.
    /// MinimalStepDistance is copied along with the other settings.
    /// </summary>
    public ConfigClient(ICoreAPI api, ConfigClient? previousConfig = null) {
      // With no earlier config every property keeps its initializer value above, e.g.
      // RenderDistance 40, MaxFootprints 30000, MinimalStepDistance 0.5 and both lifespans 6.
      if (previousConfig == null) return;

      this.FootprintEffect = previousConfig.FootprintEffect;
      this.DebugLogging = previousConfig.DebugLogging;
      this.AcceptServerConfig = previousConfig.AcceptServerConfig;
      this.LowResolution = previousConfig.LowResolution;
      this.RenderDistance = previousConfig.RenderDistance;
      this.MaxFootprints = previousConfig.MaxFootprints;
      this.MaxVisibleFootprints = previousConfig.MaxVisibleFootprints;

      this.TogglePlayers = previousConfig.TogglePlayers;
      this.ToggleWhenSneaking = previousConfig.ToggleWhenSneaking;
      this.PlayerFootprintLifespan = previousConfig.PlayerFootprintLifespan;
      this.CustomPlayerPrints = previousConfig.CustomPlayerPrints;
      this.CustomPlayerTextureHeight = previousConfig.CustomPlayerTextureHeight;
      this.CustomPlayerTextureWidth = previousConfig.CustomPlayerTextureWidth;

      this.ToggleAnimals = previousConfig.ToggleAnimals;
      this.ToggleDomesticated = previousConfig.ToggleDomesticated;
      this.AnimalFootprintLifespan = previousConfig.AnimalFootprintLifespan;
      this.MinimalStepDistance = previousConfig.MinimalStepDistance;

      // An empty list counts as unset, so the eight default materials stay. A non-empty list is
      // assigned by reference, not copied, so both configs then share one List, and an Add or
      // Remove through either shows up in the other.
      if (previousConfig.SurfaceMaterials.Count > 0) this.SurfaceMaterials = previousConfig.SurfaceMaterials;

      this.ToggleAnimalsWhitelist = previousConfig.ToggleAnimalsWhitelist;
      // Same rule as the material list: a whitelist with zero entries falls back to the 31
      // defaults, so the whitelist cannot be emptied through this constructor.
      if (previousConfig.AnimalsWhitelist.Count > 0) this.AnimalsWhitelist = previousConfig.AnimalsWhitelist;
    }
  }
}
