// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Common;

namespace Vintagestory.ServerMods
{
    /// <summary>The world generator's /wgen commands: "/wgen regen [range]" generates the chunk columns within range (in chunks) of the caller anew.</summary>
    public class WgenCommands : ModSystem
    {
        ICoreServerAPI api;

        public override bool ShouldLoad(EnumAppSide side) => side == EnumAppSide.Server;

        public override void StartServerSide(ICoreServerAPI api)
        {
            this.api = api;
            api.ChatCommands.Create("wgen").RequiresPrivilege(Privilege.controlserver)
                .BeginSubCommand("regen").WithArgs(api.ChatCommands.Parsers.OptionalInt("range", 1))
                .HandleWith(args =>
                {
                    int range = (int)args[0];
                    var pos = args.Caller.Pos ?? new Vec3d();
                    int cx = (int)pos.X / 32, cz = (int)pos.Z / 32;
                    var coords = new List<Vec2i>();
                    for (int x = cx - range; x <= cx + range; x++) for (int z = cz - range; z <= cz + range; z++) coords.Add(new Vec2i(x, z));
                    return RegenChunks(args.Caller, coords, new HashSet<Vec2i>());
                })
                .EndSubCommand();
        }

        private TextCommandResult RegenChunks(Caller caller, List<Vec2i> coords, HashSet<Vec2i> regCoords, string landform = null, bool aroundPlayer = false, bool deleteRegion = false)
            => Regen(caller, false, landform, coords, regCoords, aroundPlayer, deleteRegion);

        /// <summary>Each listed column that was generated gets fresh chunks (its map chunk stays) and every world-generation pass runs on them again;
        /// then the "wgenregendone" event is pushed. The stand-in does not use the other settings.</summary>
        private TextCommandResult Regen(Caller caller, bool flag, string landform, List<Vec2i> coords, HashSet<Vec2i> regCoords, bool aroundPlayer, bool deleteRegion)
        {
            var events = ((ServerCoreAPI)api).EventImpl;
            int done = 0;
            foreach (var c in coords)
            {
                if (!events.WorldgenBlockAccessor.Columns.TryGetValue((c.X, c.Y), out var old) || old.Chunks == null) continue;
                var request = new ChunkColumnGenerateRequest { ChunkX = c.X, ChunkZ = c.Y, Chunks = old.Chunks.Select(ch => (IServerChunk)new ServerChunk(api.WorldManager.ChunkSize, ch?.MapChunk)).ToArray() };
                foreach (var pass in Enum.GetValues<EnumWorldGenPass>().Where(p => p != EnumWorldGenPass.None)) events.TriggerChunkColumnGeneration(request, pass);
                done++;
            }
            api.Event.PushEvent("wgenregendone");
            return TextCommandResult.Success("Regenerated " + done + " chunk columns");
        }
    }
}
