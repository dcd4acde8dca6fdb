/*
 * Tests for the AdAstra mod that run it in a test host with a server and a joined client player
 * and check what the mod does in response. Start feeds lenient JSON assets to the server and joins
 * Tom. The other helpers then set the calendar hour on both sides, place and aim his entity, put
 * freshly registered items into his slots, use them, and read back his notifications, the drawn
 * meshes and the field of view. Each test owns one host and disposes it with using. SetHour must
 * come before the ticks whose sky it should affect.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using AdAstra;
using AdAstra.Compat;
using AdAstra.Config;
using AdAstra.Constellations;
using AdAstra.Items;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P001
{
    public class P001AdAstraTests
    {
        /// <summary>
        /// A star-type object with the beaconRelative motion model and magnitude 1; LookUp places
        /// the player so that it is overhead.
        /// </summary>
        const string Beacon = "{code:'beacon-north', nameLangKey:'adastra:beacon-north', type:'star', motionModel:'beaconRelative', magnitude:1}";

        /// <summary>Starts the part with the given assets (path in the adastra domain, JSON text) and a joined client player at the spawn.</summary>
        static GameHost Start(Action<GameHost> beforeStart = null, params (string path, string json)[] assets)
        {
            // The callback runs before the host starts, so the assets are in place when the mod
            // first loads its catalogue.
            var host = TestHost.Start(typeof(AdAstraModSystem), "001_AdAstra", h =>
            {
                // Assets go only into the server's asset store, each one converted by Strict
                // first.
                foreach (var (path, json) in assets) h.Server.AssetsImpl.Add(new AssetLocation("adastra", path), Encoding.UTF8.GetBytes(Strict(json)));
                // The star sprites the sky draws with (the stand-in renderer reads no pixels).
                for (int i = 1; i <= 5; i++) h.Server.AssetsImpl.Add(new AssetLocation("adastra", $"textures/environment/star-{i}.png"), new byte[] { 0 });
                // Runs after the assets are added, so callers can add other mods on top of this
                // setup.
                beforeStart?.Invoke(h);
            });
            // The joined client player is the one whose entity, hotbar and notifications the
            // helpers read.
            host.Join("Tom");
            return host;
        }

        /// <summary>The assets are written in the lenient JSON form for short; the part reads strict JSON (a broken text stays as it is).</summary>
        static string Strict(string json)
        {
            // Newtonsoft accepts single quotes and unquoted names, and ToString writes standard
            // double-quoted JSON. A truncated text such as "{code:" throws, so it reaches the mod
            // unchanged and the tests can check that the mod skips it.
            try { return Newtonsoft.Json.Linq.JToken.Parse(json).ToString(); } catch (Newtonsoft.Json.JsonException) { return json; }
        }

        /// <summary>
        /// Works for either side, since each side's api has its own mod loader.
        /// </summary>
        static AdAstraModSystem Sys(ICoreAPI api) => api.ModLoader.GetModSystem<AdAstraModSystem>();

        static void SetHour(GameHost host, double hour)
        {
            // 864 is a multiple of 24, so the argument is the hour of the day; SetHour(host, 0)
            // gives 864 total hours.
            host.Server.WorldImpl.CalendarImpl.TotalHoursValue = 24 * 9 * 4 + hour;
            // The client copies the server's value so that queries on both sides see the same
            // moment.
            host.Client.WorldImpl.CalendarImpl.TotalHoursValue = host.Server.WorldImpl.CalendarImpl.TotalHoursValue;
        }

        /// <summary>
        /// The client-side entity, which the rendering, sextant and telescope code act on.
        /// </summary>
        static EntityPlayer Me(GameHost host) => host.Client.WorldImpl.Player.Entity;

        /// <summary>The client player at the spawn, looking straight up (where a beacon anchored at the spawn stands).</summary>
        static EntityPlayer LookUp(GameHost host)
        {
            var me = Me(host);
            var spawn = host.Client.WorldImpl.DefaultSpawnPosition;
            // The spawn's X and Z at height 120.
            me.Pos.SetPos(spawn.X, 120, spawn.Z);
            // A pitch of PI/2 points straight up, as the sextant's "+90.00" altitude reading
            // confirms.
            me.Pos.Pitch = GameMath.PIHALF;
            return me;
        }

        /// <summary>
        /// The new item instance exists only in the client world, and the slot's previous stack is
        /// replaced. ServerCopy gives the server its own stack.
        /// </summary>
        static ItemSlot Give<T>(GameHost host, ItemSlot slot, string code) where T : Item, new()
        {
            var item = host.Client.WorldImpl.AddItem(new T { Code = new AssetLocation("adastra", code) });
            slot.Itemstack = new ItemStack(item);
            return slot;
        }

        /// <summary>
        /// The active hotbar slot, from which items are used.
        /// </summary>
        static ItemSlot Hand(GameHost host) => host.Client.WorldImpl.Player.InventoryManager.ActiveHotbarSlot;

        static void Use(Item item, ItemSlot slot, EntityPlayer by, BlockSelection blockSel = null)
        {
            var handling = EnumHandHandling.NotHandled;
            // Passes a null entity selection and firstEvent true; the handling result is
            // discarded, so tests check effects through notes, attributes or atlas data.
            item.OnHeldInteractStart(slot, by, blockSel, null, true, ref handling);
        }

        /// <summary>
        /// The notifications in the order they arrived; several tests compare the whole array, so
        /// their order matters.
        /// </summary>
        static string[] Notes(GameHost host) => ((ClientPlayer)host.Client.WorldImpl.Player).Notifications.ToArray();

        /// <summary>Draws one frame as the host does after a second of night (the sky's darkness eases in) and gives the meshes it drew.</summary>
        static int MeshesOfAFrame(GameHost host)
        {
            var drawn = host.Client.RenderImpl.Drawn;
            // Clearing the record first makes the count cover only this one frame.
            drawn.Clear();
            host.Tick(host.FrameMs);
            return drawn.Count(d => d == "mesh");
        }

        [Fact]
        public void AtNightTheSkyIsDrawnInThePatchedSunAndMoonPass()
        {
            // Every mesh counted in the frame must come from the sun-and-moon renderer, drawn
            // alone afterwards.
            using var host = Start(null, ("config/celestialobjects/beacon.json", Beacon));
            SetHour(host, 0);
            LookUp(host);
            // A second of ticking at midnight lets the sky's darkness ease in before counting.
            host.Tick(1000);

            int frame = MeshesOfAFrame(host);
            var drawn = host.Client.RenderImpl.Drawn;
            drawn.Clear();
            host.Client.SunMoonRenderer.OnRenderFrame3D(host.FrameMs / 1000f);

            // A nonzero frame keeps the equality below from passing trivially with 0 meshes on
            // each side.
            Assert.True(frame > 0);
            Assert.Equal(frame, drawn.Count(d => d == "mesh"));
        }

        [Fact]
        public void AtNoonNoStarIsDrawn()
        {
            using var host = Start(null, ("config/celestialobjects/beacon.json", Beacon));
            SetHour(host, 12);
            LookUp(host);
            host.Tick(1000);

            // The same beacon and pose as the night test, but at hour 12 nothing is drawn.
            Assert.Equal(0, MeshesOfAFrame(host));
        }

        /// <summary>
        /// One star 'a' at 6 h right ascension and 20° declination. The extra text is spliced
        /// inside the object, so it must begin with a comma.
        /// </summary>
        static string Constellation(string code, string extra = "") =>
            "{code:'" + code + "', nameLangKey:'adastra:" + code + "', stars:[{id:'a', x:0, y:0, rightAscensionHours:6, declinationDegrees:20}]" + extra + "}";

        [Fact]
        public void CelestialCatalogueLoadsAuthoredObjectsAndShowsClustersAsTheirStars()
        {
            using var host = Start(null,
                ("config/celestialobjects/beacon.json", Beacon),
                ("config/celestialobjects/pleiades.json", "{code:'pleiades', type:'cluster', rightAscensionHours:3.8, declinationDegrees:24, clusterStarCount:5, clusterRadiusDegrees:1}"),
                ("config/celestialobjects/broken.json", "{code:"));

            // A cluster with clusterStarCount 5 is listed as five "pleiades-" entries instead of
            // itself. The broken file is skipped without stopping the load. Generated stars follow
            // the static config's count.
            var codes = Sys(host.Server).GetVisibleCelestialObjectsNow(host.Server).Select(o => o.Definition.Code).ToList();

            Assert.Contains("beacon-north", codes);
            Assert.DoesNotContain("pleiades", codes);
            Assert.Equal(5, codes.Count(c => c.StartsWith("pleiades-")));
            Assert.Equal(ConfigLoader.Config.GeneratedStarCount, codes.Count(c => c.StartsWith("generated-star-")));
        }

        [Fact]
        public void EachWorldKeepsOneVariantPerBeltSlotAndMarksTheGroups()
        {
            using var host = Start(null,
                ("config/constellations/spring/a.json", Constellation("spring-a", ", eclipticPosition:{ra:6, dec:20}")),
                ("config/constellations/spring/b.json", Constellation("spring-b", ", eclipticPosition:{ra:6, dec:20}")),
                ("config/constellations/spring/c.json", Constellation("spring-c", ", eclipticPosition:{ra:6, dec:20}")),
                ("config/constellations/circumpolar/bear.json", Constellation("bear")),
                ("config/constellations/broken.json", "[1,"));

            var defs = Sys(host.Server).Constellations.ToDictionary(d => d.Code);
            // Three variants share the spring slot, so the index from the world seed selects 'a',
            // 'b' or 'c'. Only that one variant is expected to remain.
            string chosen = "spring-" + "abc"[WorldSkySelection.SelectVariantIndex(host.Server.World.Seed, "spring")];

            // Sorted keys put "bear" before any "spring-" code. The broken "[1," file adds
            // nothing.
            Assert.Equal(new[] { "bear", chosen }, defs.Keys.OrderBy(k => k));
            // A file under the circumpolar folder is expected to be circumpolar and outside the
            // ecliptic belt.
            Assert.True(defs["bear"].Circumpolar);
            Assert.False(defs["bear"].EclipticBelt);
            Assert.True(defs[chosen].EclipticBelt);
            Assert.Equal("spring", defs[chosen].Slot);
            Assert.False(defs[chosen].Circumpolar);
        }

        [Fact]
        public void VisibilityRulesPickTheConstellationsOfTheHourAndSeasonsScaleTheirBrightness()
        {
            using var host = Start(null,
                ("config/constellations/night.json", Constellation("night", ", visibility:[{startHour:20, endHour:4}]")),
                ("config/constellations/later.json", Constellation("later", ", visibility:[{startYear:10}]")),
                ("config/constellations/seasonal.json", Constellation("seasonal", ", baseBrightness:2, seasonalBrightnessAmplitude:0.5, eclipticPosition:{ra:0, dec:0}")));
            var sys = Sys(host.Server);
            // Year 4 throughout, so "later", which starts in year 10, never shows.
            float Brightness(float day, float hour) => sys.GetVisibleConstellations(new SkyQueryTime(4, day, hour, 108)).Single(v => v.Definition.Code == "seasonal").ApparentBrightness;
            string[] At(float hour) => sys.GetVisibleConstellations(new SkyQueryTime(4, 0, hour, 108)).Select(v => v.Definition.Code).OrderBy(c => c).ToArray();

            // The window from 20 to 4 wraps past midnight, so "night" shows at 23 and 2 but not at
            // 12.
            Assert.Equal(new[] { "night", "seasonal" }, At(23));
            Assert.Equal(new[] { "night", "seasonal" }, At(2));
            Assert.Equal(new[] { "seasonal" }, At(12));
            // With base 2 and amplitude 0.5, the expected values are 2 × (1 + 0.5) = 3 on day 54
            // and 2 × (1 − 0.5) = 1 on day 0.
            Assert.Equal(3f, Brightness(54, 12), 3);
            Assert.Equal(1f, Brightness(0, 12), 3);
        }

        [Fact]
        public void AMappedConstellationKeepsItsFirstMappingAndUnknownCodesAreRefused()
        {
            using var host = Start(null, ("config/constellations/circumpolar/bear.json", Constellation("bear")));
            var sys = Sys(host.Client);

            // Uses the client-side system. Only the first mapping of a code for a uid succeeds and
            // keeps its hour (10). A repeat and an unknown code both return false.
            Assert.True(sys.TryMapConstellation("uid-Tom", "bear", 10));
            Assert.False(sys.TryMapConstellation("uid-Tom", "bear", 20));
            Assert.False(sys.TryMapConstellation("uid-Tom", "dragon", 20));

            var mapped = Assert.Single(sys.GetMappedConstellations("uid-Tom"));
            Assert.Equal(("bear", 10d), (mapped.ConstellationCode, mapped.FirstMappedTotalHours));
            // Mappings are kept per uid, so another uid has none.
            Assert.Empty(sys.GetMappedConstellations("uid-Ann"));
        }

        [Fact]
        public void BeaconWandAddsABeaconWhereClickedAndSneakRemovesTheNearestWithinEightBlocks()
        {
            using var host = Start();
            var me = Me(host);
            var wand = (ItemBeaconWand)Give<ItemBeaconWand>(host, Hand(host), "beaconwand").Itemstack.Item;
            var spawn = host.Client.WorldImpl.DefaultSpawnPosition;
            // Selections at height 110, offset from the spawn by whole blocks.
            BlockSelection At(double dx, double dz) => new BlockSelection { Position = new BlockPos((int)(spawn.X + dx), 110, (int)(spawn.Z + dz)) };
            var sys = Sys(host.Client);

            // Without sneak, the wand creates a beacon.
            Use(wand, Hand(host), me, At(3, 4));
            var beacon = Assert.Single(sys.CelestialObjects, d => d.Code == "runtime-beacon-001");
            // The anchor is the clicked offset plus half a block: 3 → 3.5, 4 → 4.5.
            Assert.Equal((3.5, 4.5), (beacon.AnchorX, beacon.AnchorZ));

            me.Controls.Sneak = true;
            // At offset 20 the point is 20.5 − 3.5 = 17 blocks from the beacon, beyond eight, so
            // nothing is removed.
            Use(wand, Hand(host), me, At(20, 4));
            Assert.Contains(sys.CelestialObjects, d => d.Code == "runtime-beacon-001");
            // At offset 8 the distance is 8.5 − 3.5 = 5, within eight, so the beacon is removed.
            Use(wand, Hand(host), me, At(8, 4));
            Assert.DoesNotContain(sys.CelestialObjects, d => d.Code == "runtime-beacon-001");
            Assert.Equal(new[] { "[AdAstra] Created beacon runtime-beacon-001 at rel (3.5, 4.5).", "[AdAstra] No runtime beacon near that point.", "[AdAstra] Removed beacon runtime-beacon-001." }, Notes(host));
        }

        [Fact]
        public void InspectorAndInspectCommandDumpTheObjectLookedAtAndTheDebugSextantReadsTheDirection()
        {
            using var host = Start(null, ("config/celestialobjects/beacon.json", Beacon));
            SetHour(host, 0);
            var me = LookUp(host);
            var inspector = (ItemCelestialInspector)Give<ItemCelestialInspector>(host, Hand(host), "inspector").Itemstack.Item;

            // The inspector's dump arrives as a notification and the chat command writes its dump
            // to chat. That makes the debug sextant's reading the second notification.
            Use(inspector, Hand(host), me);
            host.RunLine(".aainspect");
            var sextant = (ItemDebugSextant)Give<ItemDebugSextant>(host, Hand(host), "debugsextant").Itemstack.Item;
            Use(sextant, Hand(host), me);

            Assert.StartsWith("=== beacon-north ===", Notes(host)[0]);
            Assert.StartsWith("=== beacon-north ===", host.Client.ChatLines.Last());
            // Looking straight up gives an altitude of +90.
            Assert.Contains("Alt/Az: +90.00", Notes(host)[1]);
        }

        /// <summary>
        /// A positive delta zooms in, a negative one zooms out.
        /// </summary>
        static void Wheel(GameHost host, int delta) => host.Client.EventImpl.TriggerMouseWheelMove(new MouseWheelEventArgs { delta = delta });

        static float Fov(GameHost host)
        {
            // One frame is ticked first so the mod's per-frame view change is applied before the
            // projection is read.
            host.Tick(host.FrameMs);
            return host.Client.Game.ProjectionFov;
        }

        [Fact]
        public void SextantWheelNarrowsTheViewWhileAimedAndRecordingModeStoresTheSightingInTheOffHandAtlas()
        {
            using var host = Start(null, ("config/celestialobjects/beacon.json", Beacon));
            SetHour(host, 0);
            var me = LookUp(host);
            var slot = Give<ItemAstronomicalSextant>(host, Hand(host), "sextant");
            var sextant = (ItemAstronomicalSextant)slot.Itemstack.Item;
            var atlas = (ItemAtlas)Give<ItemAtlas>(host, me.LeftHandItemSlot, "atlas").Itemstack.Item;
            // Tool mode 1 is the mode that stores a sighting in the off-hand atlas when aiming
            // stops.
            sextant.SetToolMode(slot, host.Client.WorldImpl.Player, null, 1);

            // Before aiming, the wheel leaves the view at the setting.
            Wheel(host, 1);
            Assert.Equal(host.Client.Settings.Int["fieldOfView"], Fov(host));
            Use(sextant, slot, me);
            Wheel(host, 1);
            Wheel(host, 1);
            // Two steps while aimed are expected to narrow the view to 0.9 of the setting.
            Assert.Equal(host.Client.Settings.Int["fieldOfView"] * 0.9f, Fov(host), 3);
            // Stopping restores the view and records the beacon in the atlas held in the left
            // hand.
            sextant.OnHeldInteractStop(1, slot, me, null, null);

            Assert.Equal(host.Client.Settings.Int["fieldOfView"], Fov(host));
            Assert.Equal("beacon-north", Assert.Single(atlas.GetAtlasData(me.LeftHandItemSlot.Itemstack).Entries).Code);
        }

        [Fact]
        public void AimingTheSextantAwayFromEveryObjectClearsTheLockedSighting()
        {
            using var host = Start(null, ("config/celestialobjects/beacon.json", Beacon));
            var config = host.Client.LoadModConfig<ModConfig>("adastra.json");
            // With no generated stars, the beacon is the only object the sextant can lock onto.
            config.GeneratedStarCount = 0;
            host.Client.StoreModConfig(config, "adastra.json");
            SetHour(host, 0);
            var me = LookUp(host);
            var slot = Give<ItemAstronomicalSextant>(host, Hand(host), "sextant");
            Use(slot.Itemstack.Item, slot, me);
            // A second of aiming at night locks a sighting, stored in the stack's "sightedName"
            // attribute.
            host.Tick(1000);
            Assert.NotNull(slot.Itemstack.Attributes.GetString("sightedName", null));

            // A pitch of 0 aims at the horizon, away from the overhead beacon; one frame later
            // both sighting attributes must be gone.
            me.Pos.Pitch = 0;
            host.Tick(host.FrameMs);

            Assert.Null(slot.Itemstack.Attributes.GetString("sightedName", null));
            Assert.Null(slot.Itemstack.Attributes.GetString("sightedCoords", null));
        }

        [Fact]
        public void TelescopeWheelZoomsInWhileHeldAndReleaseEndsIt()
        {
            using var host = Start();
            var me = Me(host);
            var slot = Give<ItemTelescope>(host, Hand(host), "telescope");
            var telescope = (ItemTelescope)slot.Itemstack.Item;

            Use(telescope, slot, me);
            Wheel(host, 1);
            // One step in is expected to give 0.98 of the setting.
            Assert.Equal(host.Client.Settings.Int["fieldOfView"] * 0.98f, Fov(host), 3);
            Wheel(host, -1);
            Wheel(host, -1);
            // One step in and two steps out end at the setting, so the zoom never goes wider than
            // it.
            Assert.Equal(host.Client.Settings.Int["fieldOfView"], Fov(host), 3);
            Wheel(host, 1);
            telescope.OnHeldInteractStop(1, slot, me, null, null);

            Assert.Equal(host.Client.Settings.Int["fieldOfView"], Fov(host));
        }

        [Fact]
        public void SneakClickOnAnAtlasAtNightRecordsTheObjectLookedAtWithinTheTiersLimits()
        {
            using var host = Start(null, ("config/celestialobjects/beacon.json", Beacon));
            var me = LookUp(host);
            var slot = Give<ItemPaperAtlas>(host, Hand(host), "atlas-paper");
            var atlas = (ItemPaperAtlas)slot.Itemstack.Item;

            // A plain use opens the atlas dialog; sneak-use records instead.
            Use(atlas, slot, me);
            Assert.Single(host.Client.GuiImpl.OpenedGuis.OfType<AtlasGuiDialog>());
            me.Controls.Sneak = true;
            // The host's starting time is daytime, so this attempt only gets the "not visible"
            // note.
            Use(atlas, slot, me);
            SetHour(host, 0);
            Use(atlas, slot, me);
            // A second recording of the same object is refused.
            Use(atlas, slot, me);
            var primitive = Give<ItemPrimitiveAtlas>(host, me.LeftHandItemSlot, "atlas-primitive");
            // The primitive atlas in the left hand records nothing here and gives the same refusal
            // note.
            Use(primitive.Itemstack.Item, primitive, me);

            Assert.Equal("beacon-north", Assert.Single(atlas.GetAtlasData(slot.Itemstack).Entries).Code);
            Assert.Empty(((ItemPrimitiveAtlas)primitive.Itemstack.Item).GetAtlasData(primitive.Itemstack).Entries);
            Assert.Equal(new[] { "[AdAstra] Stars aren't visible during the day.", "[AdAstra] Recorded in atlas.", "[AdAstra] Atlas is full or already recorded.", "[AdAstra] Atlas is full or already recorded." }, Notes(host));
        }

        /// <summary>The server's copy of the client player's atlas in the hand: a stack of the same tier in the same slot.</summary>
        static ItemStack ServerCopy<T>(GameHost host, bool leftHand, string code) where T : Item, new()
        {
            // The server player is found by the client player's uid.
            var player = host.Server.WorldImpl.PlayerByUid(host.Client.WorldImpl.Player.PlayerUID);
            var slot = leftHand ? player.Entity.LeftHandItemSlot : player.InventoryManager.ActiveHotbarSlot;
            // A separate item instance is registered in the server world under the same code, and
            // a fresh empty stack replaces the slot's content.
            slot.Itemstack = new ItemStack(host.Server.WorldImpl.AddItem(new T { Code = new AssetLocation("adastra", code) }));
            return slot.Itemstack;
        }

        [Fact]
        public void ARecordedEntryIsWrittenIntoTheServersCopyOfTheAtlasInThatHand()
        {
            using var host = Start(null, ("config/celestialobjects/beacon.json", Beacon));
            SetHour(host, 0);
            var me = LookUp(host);
            var slot = Give<ItemPaperAtlas>(host, Hand(host), "atlas-paper");
            var atlas = (ItemPaperAtlas)slot.Itemstack.Item;
            var inHand = ServerCopy<ItemPaperAtlas>(host, false, "atlas-paper");
            var offHand = ServerCopy<ItemAtlas>(host, true, "atlas");
            // The client also needs an atlas in the off hand for the sextant's recording mode.
            Give<ItemAtlas>(host, me.LeftHandItemSlot, "atlas");

            me.Controls.Sneak = true;
            // The paper atlas recording goes into the server's main-hand copy.
            Use(atlas, slot, me);
            var sextant = Give<ItemAstronomicalSextant>(host, Hand(host), "sextant");
            ((ItemAstronomicalSextant)sextant.Itemstack.Item).SetToolMode(sextant, host.Client.WorldImpl.Player, null, 1);
            // Stopping the sextant in recording mode writes into the server's off-hand copy, even
            // though the client's hand now holds the sextant.
            sextant.Itemstack.Item.OnHeldInteractStop(1, sextant, me, null, null);

            Assert.Equal("beacon-north", Assert.Single(((ItemPaperAtlas)inHand.Item).GetAtlasData(inHand).Entries).Code);
            Assert.Equal("beacon-north", Assert.Single(((ItemAtlas)offHand.Item).GetAtlasData(offHand).Entries).Code);
        }

        [Fact]
        public void RemovingAnEntryInTheAtlasDialogRemovesItFromTheServersCopy()
        {
            using var host = Start(null, ("config/celestialobjects/beacon.json", Beacon));
            SetHour(host, 0);
            var me = LookUp(host);
            var slot = Give<ItemPaperAtlas>(host, Hand(host), "atlas-paper");
            var inHand = ServerCopy<ItemPaperAtlas>(host, false, "atlas-paper");
            me.Controls.Sneak = true;
            Use(slot.Itemstack.Item, slot, me);
            // The recording has reached the server copy, so the clone below carries one entry.
            Assert.Single(((ItemPaperAtlas)inHand.Item).GetAtlasData(inHand).Entries);
            var server = host.Server.WorldImpl.PlayerByUid(host.Client.WorldImpl.Player.PlayerUID).InventoryManager;
            // Hotbar slot 1 on the server gets an atlas with the same entry.
            var other = server.GetHotbarInventory()[1].Itemstack = inHand.Clone();

            me.Controls.Sneak = false;
            Use(slot.Itemstack.Item, slot, me);
            // The player picks another hotbar slot, holding another atlas, while the dialog is open.
            host.Client.WorldImpl.Player.InventoryManager.ActiveHotbarSlotNumber = server.ActiveHotbarSlotNumber = 1;
            // The remove button, clicked after the switch, must act on the atlas the dialog was
            // opened from: slot 0 on both sides empties, and the atlas in slot 1 keeps its entry.
            host.Client.GuiImpl.OpenedGuis.OfType<AtlasGuiDialog>().Single().SingleComposer.FindButton("×").Click();

            Assert.Empty(((ItemPaperAtlas)slot.Itemstack.Item).GetAtlasData(slot.Itemstack).Entries);
            Assert.Empty(((ItemPaperAtlas)inHand.Item).GetAtlasData(inHand).Entries);
            Assert.Single(((ItemPaperAtlas)other.Item).GetAtlasData(other).Entries);
        }

        [Fact]
        public void AChangedConfigFileIsTakenUpWithinASecond()
        {
            using var host = Start();
            // Revision is static, so it is read before the change and compared relative to it.
            int revision = ConfigLoader.Revision;
            var config = host.Client.LoadModConfig<ModConfig>("adastra.json");
            config.GeneratedStarCount = 7;
            host.Client.StoreModConfig(config, "adastra.json");
            // One second of ticks is enough for the edited file to be read once, which raises the
            // revision by exactly one.
            host.Tick(1000);

            Assert.Equal(revision + 1, ConfigLoader.Revision);
            Assert.Equal(7, Sys(host.Client).GetVisibleCelestialObjectsNow(host.Client).Count(o => o.Definition.Code.StartsWith("generated-star-")));
        }

        [Fact]
        public void UnderConfigLibTheSettingsScreenListsTheModAndItsEditsReloadTheSkyInsteadOfTheFile()
        {
            // The ConfigLib mod is loaded from the stubs folder before the host starts.
            using var host = Start(h => h.AddMod(typeof(ConfigLib.ConfigLibModSystem).Assembly, System.IO.Path.Combine(TestHost.RepoRoot, "stubs", "ConfigLib")));
            var configLib = host.Client.ModLoader.GetModSystem<ConfigLib.ConfigLibModSystem>();
            int revision = ConfigLoader.Revision;
            int Stars() => Sys(host.Client).GetVisibleCelestialObjectsNow(host.Client).Count(o => o.Definition.Code.StartsWith("generated-star-"));

            Assert.Contains("adastra", configLib.ScreenMods);
            // An edit through ConfigLib reloads at once, with no tick: the revision rises and 7
            // stars show.
            Assert.True(configLib.SetSetting("adastra", "GeneratedStarCount", 7));
            Assert.Equal(revision + 1, ConfigLoader.Revision);
            Assert.Equal(7, Stars());
            var config = host.Client.LoadModConfig<ModConfig>("adastra.json");
            config.GeneratedStarCount = 9;
            host.Client.StoreModConfig(config, "adastra.json");
            host.Tick(1000);
            // A later file edit with 9 is not picked up while ConfigLib is present; the count
            // stays 7.
            Assert.Equal(7, Stars());
        }

        [Fact]
        public void DarkVisionsEyeAdaptationRaisesTheNightLimitingMagnitudeOnlyWhenItRuns()
        {
            using (var host = Start())
            {
                // Without the DarkVision mod, the compat layer reports it unavailable and gives no
                // magnitude.
                Assert.False(DarkVisionCompat.IsAvailable);
                Assert.Null(DarkVisionCompat.GetNighttimeLimitingMagnitude());
            }
            using (var host = Start(h => h.AddMod(Assembly.Load("018_DarkVision"), System.IO.Path.Combine(TestHost.RepoRoot, "018_DarkVision"))))
            {
                // Tom stands walled in by rock, where no light reaches him.
                host.FrameMs = 100;
                Me(host).Pos.SetPos(100.5, 50, 100.5);
                var rock = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite"), BlockMaterial = EnumBlockMaterial.Stone });
                // Fills the 3×3×4 box from (99,49,99) to (101,52,101) except (100,50,100) and
                // (100,51,100), leaving a two-block pocket for the player.
                for (int x = 99; x <= 101; x++) for (int y = 49; y <= 52; y++) for (int z = 99; z <= 101; z++)
                    if (x != 100 || z != 100 || y == 49 || y == 52) host.Client.World.BlockAccessor.SetBlock(rock.BlockId, new BlockPos(x, y, z));
                // In the dark, eye adaptation starts at 3.8.
                Assert.Equal(3.8f, DarkVisionCompat.GetNighttimeLimitingMagnitude());
                // 20 s at 100 ms per frame is 200 frames, after which adaptation is expected to be
                // between 7 and 7.5.
                host.Tick(20000);
                Assert.InRange(DarkVisionCompat.GetNighttimeLimitingMagnitude().Value, 7f, 7.5f);
            }
            // After the host is disposed, the static availability is off again.
            Assert.False(DarkVisionCompat.IsAvailable);
        }

        [Fact]
        public void TheClientSeesTheServersSkyForTheWorldSeed()
        {
            using var host = Start(null,
                ("config/constellations/spring/a.json", Constellation("spring-a", ", eclipticPosition:{ra:6, dec:20}")),
                ("config/constellations/spring/b.json", Constellation("spring-b", ", eclipticPosition:{ra:6, dec:20}")),
                ("config/constellations/spring/c.json", Constellation("spring-c", ", eclipticPosition:{ra:6, dec:20}")));
            string[] Sky(ICoreAPI api) => Sys(api).Constellations.Select(d => d.Code)
                .Concat(Sys(api).GetVisibleCelestialObjectsNow(api).Select(o => $"{o.Definition.Code} {o.Definition.RightAscensionHours} {o.Definition.DeclinationDegrees}")).OrderBy(c => c).ToArray();

            // Both sides must list the same constellations and the same objects with equal codes
            // and coordinates.
            Assert.Equal(Sky(host.Server), Sky(host.Client));
        }
    }
}
