/*
 * Sets up a transient block entity that differs from its base class only in its check interval,
 * which is set to 1000 milliseconds before the base initialization runs.
 */
using dravolor.src.common;
using dravolor.src.system;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.Config;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.block {
    public class BlockEntityManatorchRM : BlockEntityTransient {
        public static string NAME { get; } = "BlockEntityManatorchRM";

        public BlockEntityManatorchRM() {}

        public override void Initialize(ICoreAPI api) {
            this.CheckIntervalMs = 1000;
            base.Initialize(api);
        }
    }
}
