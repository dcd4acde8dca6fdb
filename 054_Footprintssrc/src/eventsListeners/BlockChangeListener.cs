using System.Collections.Generic;
using System.Linq;
using Footprints.src.components.Footprints;
using Footprints.src.configs;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace Footprints.src.eventsListeners {
  internal class BlockChangeListener {
    public static void OnBlockChanged(BlockPos pos, Block oldBlock) {
      // The early return skips all cleanup for this change, even when prints sit on that spot.
      if (oldBlock?.Code != null && oldBlock.Code.ToString().StartsWithFast("game:tallgrass")) return; // tallgrass changes due
      // to rendering updates which triggers this listener

      // The footprints on blocks that changed are removed
      if (FootprintRenderer.footprintsByBlock.TryGetValue(pos.UpCopy(), out List<Footprint> footprintSameBlock)) {
        // Iterates a copy because RemoveFootprint may modify the list.
        foreach (Footprint footprint in footprintSameBlock.ToList()) {
          // The test is on the changed block itself. If it can no longer hold prints, every print
          // on it is dropped together.
          if (Footprint.ShouldSpawnFootprint(pos, true) == null) {
            footprint.IsExpired = true;
            FootprintRenderer.RemoveFootprint(footprint);
          }
        }
      }

      // footprints on the block above the changed block are removed
      if (FootprintRenderer.footprintsByBlock.TryGetValue(pos, out List<Footprint> footprintAbove)) {
        foreach (Footprint footprint in footprintAbove.ToList()) {
          if (Footprint.ShouldSpawnFootprint(pos.UpCopy(), true) == null) {
            footprint.IsExpired= true;
            FootprintRenderer.RemoveFootprint(footprint);
          }
        }
      }
    }
  }
}
