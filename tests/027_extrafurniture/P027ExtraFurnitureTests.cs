/*
 * Checks client asset aliases for cabinet doors: textures under topbottom and middle must be the
 * very asset objects found under straight and plain, and solid and glassframed door shapes named
 * middle must be those named plain.
 */
using extrafurniture;
using Vintagestory.Common;
using Xunit;

namespace Tests.P027
{
    public class P027ExtraFurnitureTests
    {
        static GameHost Start() => TestHost.Start(typeof(extrafurnitureModSystem), "027_extrafurniture");

        [Fact]
        public void DoorTextureFoldersGetAliases()
        {
            using var host = Start();
            const string dir = "game:textures/block/wood/cabinet/1block/doors/solid/";
            // Assert.Same requires both paths to return one shared asset instance, not equal
            // copies.
            Assert.Same(host.Client.Assets.Get(dir + "topbottom/oak.png"), host.Client.Assets.Get(dir + "straight/oak.png"));
            Assert.Same(host.Client.Assets.Get(dir + "middle/oak.png"), host.Client.Assets.Get(dir + "plain/oak.png"));
        }

        [Fact]
        public void DoorShapesGetPlainAliases()
        {
            using var host = Start();
            const string dir = "game:shapes/block/wood/cabinet/1block/door/";
            Assert.Same(host.Client.Assets.Get(dir + "glassframed/middle.json"), host.Client.Assets.Get(dir + "glassframed/plain.json"));
            Assert.Same(host.Client.Assets.Get(dir + "solid/middle.json"), host.Client.Assets.Get(dir + "solid/plain.json"));
        }
    }
}
