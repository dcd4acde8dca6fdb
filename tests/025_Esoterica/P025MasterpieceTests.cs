/*
 * One test places a north-facing moth masterpiece on both sides, aims the joined player at its
 * north face and ticks the host. At 29 s the painting still stands and no Stag Door dialog is
 * open. By 30.5 s the block is air on both the client and the server, and exactly one Stag Door
 * dialog is open on the client.
 */
using System.Linq;
using Esoterica;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P025
{
    /// <summary>Gazing at a masterpiece painting long enough breaks it and opens the Stag Door dream.</summary>
    public class P025MasterpieceTests
    {
        [Fact]
        public void GazingThirtySecondsAtThePaintingBreaksItOnBothSidesAndOpensTheStagDoor()
        {
            using var host = P025WorkstationTests.Start();
            host.Join("Dreamer");
            var pos = new BlockPos(12, 6, 12);
            P025WorkstationTests.Place(host, "BlockMasterpiece", "esoterica:masterpiece-moth-north", null, pos);
            TestHost.Aim(host, pos, BlockFacing.NORTH);

            // 29 s falls short of the thirty-second gaze and 1.5 s more passes it, which brackets
            // the threshold from both sides.
            host.Tick(29000);
            Assert.NotEqual(0, host.Client.WorldImpl.BlockAccessor.GetBlock(pos).BlockId);
            Assert.Empty(host.Client.Gui.OpenedGuis.OfType<GuiDialogMansusStagDoor>());
            host.Tick(1500);
            Assert.Equal(0, host.Client.WorldImpl.BlockAccessor.GetBlock(pos).BlockId);
            Assert.Equal(0, host.Server.WorldImpl.BlockAccessor.GetBlock(pos).BlockId);
            var door = Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogMansusStagDoor>());
            door.TryClose();
        }
    }
}
