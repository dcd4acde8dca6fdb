/*
 * Drives the WayPoint mod's on-screen markers and filter dialog through a test host whose renderer
 * records each draw call as a string. Start joins a player, puts the camera at the origin and
 * seeds the client's waypoint map layer. Frame then clears the record, advances 50 ms and returns
 * what was drawn, so each assertion sees one frame only. The filter tests check both the drawing
 * and the client settings the dialog writes, keyed by a world id and the waypoint guid.
 */
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using WayPoint;
using Xunit;

namespace Tests.P095
{
    public class P095WayPointTests
    {
        /// <summary>Ahead of the camera at the origin; with the stand-in's identity matrices its icon lands at 960,200, 20 blocks away.</summary>
        static Waypoint Ahead(string guid) => new Waypoint { Guid = guid, Title = "Home", Position = new Vec3d(0.5, -0.5, 20) };

        static (GameHost host, WaypointMapLayer layer) Start(params Waypoint[] own)
        {
            var host = TestHost.Start(typeof(ModSystemWayPoint), "095_WayPoint");
            host.Join("Alice");
            // The camera (at the eyes) at the origin.
            host.Client.WorldImpl.Player.Entity.Pos.SetPos(0, -host.Client.WorldImpl.Player.Entity.LocalEyePos.Y, 0);
            // Single fails the test if the mod added no waypoint layer or more than one.
            var layer = host.Client.ModLoader.GetModSystem<WorldMapManager>().MapLayers.OfType<WaypointMapLayer>().Single();
            // Waypoints go straight into the client layer's own list, with no server round trip.
            layer.ownWaypoints.AddRange(own);
            return (host, layer);
        }

        static string[] Frame(GameHost host)
        {
            host.Client.RenderImpl.Drawn.Clear();
            host.Tick(50);
            return host.Client.RenderImpl.Drawn.ToArray();
        }

        /// <summary>
        /// Found by title; null while the dialog is closed.
        /// </summary>
        static GuiDialogGeneric FilterDialog(GameHost host) => host.Client.GuiImpl.OpenedGuis.OfType<GuiDialogGeneric>().SingleOrDefault(d => d.DialogTitle == "Waypoint filters");

        [Fact]
        public void HotkeyZShowsOwnWaypointsAsIconAndLabel()
        {
            var (host, _) = Start(Ahead("g1"));
            using (host)
            {
                // Nothing is drawn until the hotkey turns the markers on.
                Assert.Empty(Frame(host));
                Assert.True(host.Client.InputImpl.Press("waypoint.toggle"));
                var drawn = Frame(host);
                Assert.Contains("rect at 952,192 size 16x16", drawn);
                // The label is drawn as a separate "2d" entry beside the icon rect.
                Assert.Contains(drawn, d => d.StartsWith("2d "));
            }
        }

        [Fact]
        public void DeletedWaypointsLoseTheirLabelTextures()
        {
            var (host, layer) = Start(Ahead("g1"), Ahead("g2"));
            using (host)
            {
                host.Client.InputImpl.Press("waypoint.toggle");
                Frame(host);
                var hud = host.Client.EventImpl.Renderers.Select(r => r.renderer).OfType<WaypointHudRenderer>().Single();
                // The renderer's private label cache is read by reflection; its keys are the
                // waypoint guids, so dropped textures show up as missing keys.
                var labels = (System.Collections.IDictionary)typeof(WaypointHudRenderer).GetField("labels", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(hud);
                Assert.Equal(2, labels.Count);

                // After g2 is removed, one frame must leave only g1's label, and clearing the list
                // then empties the cache.
                layer.ownWaypoints.RemoveAll(w => w.Guid == "g2");
                Frame(host);
                Assert.Equal(new[] { "g1" }, labels.Keys.Cast<string>().ToArray());
                layer.ownWaypoints.Clear();
                Frame(host);
                Assert.Empty(labels);
            }
        }

        [Fact]
        public void PinnedWaypointBehindTheCameraSitsOnTheScreenEdgeUnpinnedIsSkipped()
        {
            // Both sit 3 blocks behind the camera at z = -3; only the pinned one is drawn, at
            // 632,24 on the screen edge.
            var (host, _) = Start(new Waypoint { Guid = "p", Pinned = true, Position = new Vec3d(0, -1, -3) },
                                  new Waypoint { Guid = "u", Position = new Vec3d(0, -1, -3) });
            using (host)
            {
                host.Client.InputImpl.Press("waypoint.toggle");
                Assert.Equal(new[] { "rect at 632,24 size 16x16" }, Frame(host).Where(d => d.StartsWith("rect")).ToArray());
            }
        }

        [Fact]
        public void FilterDialogOnKListsWaypointsAndItsDistanceCapHidesFartherOnes()
        {
            var (host, _) = Start(Ahead("g1"));
            using (host)
            {
                host.Client.InputImpl.Press("waypoint.toggle");
                host.Client.InputImpl.Press("waypoint.filter.toggle");
                var dlg = FilterDialog(host);
                Assert.NotNull(dlg);
                Assert.Equal("Home", dlg.SingleComposer.GetRichtext("wpf-title-0").GetText());

                dlg.SingleComposer.GetNumberInput("wpf-num-0").SetValue("5");
                // The number input stores the cap at once under the per-world key; the -1 default
                // would show if nothing were written.
                Assert.Equal(5, host.Client.Settings.Int.Get("waypointfilter.00000000-test-world.dist.g1", -1));
                // A 5-block cap is below the waypoint's distance of 20, so its icon is not drawn;
                // the cap of 25 below brings it back.
                Assert.DoesNotContain(Frame(host), d => d.StartsWith("rect"));

                dlg.SingleComposer.GetNumberInput("wpf-num-0").SetValue("25");
                Assert.Contains("rect at 952,192 size 16x16", Frame(host));
            }
        }

        [Fact]
        public void ShowSwitchHidesTheWaypointAndIsStoredPerWorld()
        {
            var (host, _) = Start(Ahead("g1"));
            using (host)
            {
                host.Client.InputImpl.Press("waypoint.toggle");
                host.Client.InputImpl.Press("waypoint.filter.toggle");
                var dlg = FilterDialog(host);
                var sw = dlg.SingleComposer.GetElement("wpf-sw-0").Bounds;
                // The click lands 5 pixels inside the switch's absolute bounds, which turns it
                // off.
                dlg.OnMouseDown(new MouseEvent { X = (int)sw.absX + 5, Y = (int)sw.absY + 5 });

                // The switch is stored as 0 under the same per-world key scheme with "show" in
                // place of "dist".
                Assert.Equal(0, host.Client.Settings.Int.Get("waypointfilter.00000000-test-world.show.g1", -1));
                Assert.DoesNotContain(Frame(host), d => d.StartsWith("rect"));
            }
        }

        [Fact]
        public void WorldMapShowsAFiltersButtonThatOpensTheFilterDialog()
        {
            var (host, _) = Start(Ahead("g1"));
            using (host)
            {
                Assert.True(host.Client.InputImpl.Press("worldmapdialog"));
                var map = host.Client.GuiImpl.OpenedGuis.OfType<GuiDialogWorldMap>().Single();
                // The world map holds a layer composer named after the filter layer; its button
                // opens the same dialog the filter hotkey does.
                Assert.True(map.Composers["worldmap-layer-Filter"].FindButton("Filters…").Click());
                Assert.NotNull(FilterDialog(host));
            }
        }
    }
}
