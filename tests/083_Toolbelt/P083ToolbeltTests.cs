/*
 * Tests the Toolbelt mod on a host with one server and one client: its inventory class and slot
 * rules, the watched attributes the server publishes for a worn belt, the admin command that adds
 * belt rules, the client hotkeys and dialogs, config file handling, and the body renderer's light
 * and lantern placement. A belt unlocks slots when its code has a rule in the server config; the
 * server then writes toolbelt-worn, toolbelt-qslots and per-slot toolbelt-sN stacks onto the
 * player entity's watched attributes, and the client features read those keys. Several client
 * tests set those attributes on the client entity directly instead of waiting for the server to
 * publish them.
 */
using System.IO;
using System.Linq;
using Toolbelt;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P083
{
    public class P083ToolbeltTests
    {
        const string Part = "083_Toolbelt";
        /// <summary>
        /// The belt code that has a rule from the start; wearing it publishes four slots.
        /// </summary>
        const string Belt = "game:clothes-waist-heavy-tool-belt";

        static GameHost Start() => TestHost.Start(typeof(ToolbeltModSystem), Part);

        /// <summary>
        /// Registers the item on the server and again on the client with the server's ItemId, so
        /// stacks sent by id resolve to the same code on both sides; LightHsv defaults to three
        /// zero bytes.
        /// </summary>
        static Item AddItem(GameHost host, string code, EnumTool? tool = null, byte[] light = null)
        {
            var item = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation(code), Tool = tool, LightHsv = light ?? new byte[3] });
            host.Client.WorldImpl.AddItem(new Item { ItemId = item.ItemId, Code = new AssetLocation(code), Tool = tool, LightHsv = light ?? new byte[3] });
            return item;
        }

        static void Wear(IPlayer player, Item belt)
        {
            // Index 9 of the character inventory is where the mod looks for a worn belt; MarkDirty
            // fires the change handling that republishes the attributes.
            var slot = player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName)[9];
            slot.Itemstack = new ItemStack(belt);
            slot.MarkDirty();
        }

        [Fact]
        public void P083_ToolbeltInventoryClassIsRegisteredAndSlotsTakeOnlyToolsAndLanterns()
        {
            using var host = Start();
            // The class is registered on both sides so the client can build the synced inventory.
            Assert.Equal(typeof(ToolbeltInventory), host.Server.Registered.InventoryClassToTypeMapping["toolbelt"]);
            Assert.Equal(typeof(ToolbeltInventory), host.Client.Registered.InventoryClassToTypeMapping["toolbelt"]);

            // A four-slot inventory built directly; slot 0 accepts an axe tool and a lantern block
            // but refuses a plain stick.
            var inv = new ToolbeltInventory("uid-x", host.Server, 4);
            var source = new DummySlot(new ItemStack(AddItem(host, "game:axe-copper", EnumTool.Axe)));
            var stick = new DummySlot(new ItemStack(AddItem(host, "game:stick")));
            var lantern = new DummySlot(new ItemStack(host.Server.WorldImpl.AddBlock(new BlockLantern { Code = new AssetLocation("game:lantern-up") })));
            Assert.True(inv[0].CanHold(source));
            Assert.True(inv[0].CanHold(lantern));
            Assert.False(inv[0].CanHold(stick));
        }

        [Fact]
        public void P083_ServerPublishesVisibleSlotsForWhitelistedBeltAndUpdatesOnChange()
        {
            using var host = Start();
            var belt = AddItem(host, Belt);
            var axe = AddItem(host, "game:axe-copper", EnumTool.Axe);
            var sp = host.Join("Ann");
            var attrs = sp.Entity.WatchedAttributes;
            // Right after joining, before any belt, qslots is already 0 and the config bytes are
            // already published.
            Assert.Equal(0, attrs.GetInt("toolbelt-qslots", -1));
            Assert.NotNull(attrs.GetBytes("toolbelt-config"));

            // The player's own toolbelt inventory exists before any belt is worn.
            var tb = (ToolbeltInventory)sp.InventoryManager.GetOwnInventory("toolbelt");
            Wear(sp, belt);
            Assert.True(attrs.GetBool("toolbelt-worn"));
            Assert.Equal(4, attrs.GetInt("toolbelt-qslots"));

            tb[1].Itemstack = new ItemStack(axe);
            // Putting the axe into belt slot 1 and marking it dirty republishes that slot.
            tb[1].MarkDirty();
            // Each slot's stack is published as serialized bytes, which must be resolved against
            // the world before Collectible is set.
            var published = new ItemStack(attrs.GetBytes("toolbelt-s1"));
            published.ResolveBlockOrItem(host.Server.World);
            // Same instance: the published bytes resolve back to the registered axe item.
            Assert.Same(axe, published.Collectible);

            // An unlisted belt unlocks nothing and clears the published slots.
            Wear(sp, AddItem(host, "game:clothes-waist-rope"));
            Assert.False(attrs.GetBool("toolbelt-worn"));
            // A cleared slot is published as empty bytes, not as a missing key.
            Assert.Empty(attrs.GetBytes("toolbelt-s1"));
        }

        [Fact]
        public void P083_AddBeltCommandStoresRuleAndRepublishes()
        {
            using var host = Start();
            // A belt with no rule yet, so wearing it first gives 0 slots.
            var belt = AddItem(host, "game:clothes-waist-fancy-belt");
            var admin = host.Join(host.AdminName);
            Wear(admin, belt);
            Assert.Equal(0, admin.Entity.WatchedAttributes.GetInt("toolbelt-qslots"));

            // The command takes the belt from the active hotbar slot.
            admin.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(belt);
            string answer = host.RunLine("/toolbelt addbelt slots 3");
            Assert.DoesNotContain("Error", answer);
            // The new rule applies at once to the belt already worn, without wearing it again.
            Assert.Equal(3, admin.Entity.WatchedAttributes.GetInt("toolbelt-qslots"));
            // The rule is written to ToolbeltConfig.json among the server's mod configs.
            var cfg = host.Server.LoadModConfig<ToolbeltServerConfig>("ToolbeltConfig.json");
            Assert.Contains(cfg.BeltSlots, r => r.BeltCode == "game:clothes-waist-fancy-belt" && r.Slots == 3);

            // Empty hand: refused, nothing stored.
            admin.InventoryManager.ActiveHotbarSlot.Itemstack = null;
            // /tb runs the same command as /toolbelt; with nothing in hand the reply names the
            // main hand.
            Assert.Contains("MAIN HAND", host.RunLine("/tb addbelt slots 1"));
        }

        [Fact]
        public void P083_HotkeyShowsBeltHudOnlyWhenBeltIsWorn()
        {
            using var host = Start();
            var cp = host.Join("Ann");
            var own = host.Client.WorldImpl.Player;
            // The press is handled even without a belt, yet no dialog opens.
            Assert.True(host.Client.InputImpl.Press("toolbelt-open"));
            Assert.DoesNotContain(host.Client.GuiImpl.OpenedGuis, d => d.GetType().Name == "SlotsDialog");

            // Setting the attributes on the client entity takes the place of the server's publish.
            own.Entity.WatchedAttributes.SetBool("toolbelt-worn", true);
            own.Entity.WatchedAttributes.SetInt("toolbelt-qslots", 2);
            host.Client.InputImpl.Press("toolbelt-open");
            Assert.Contains(host.Client.GuiImpl.OpenedGuis, d => d.GetType().Name == "SlotsDialog");
            // Opening the HUD leaves a belt inventory on the client player.
            var synced = own.InventoryManager.GetOwnInventory("toolbelt");
            Assert.NotNull(synced);
            // A second press closes the dialog again.
            host.Client.InputImpl.Press("toolbelt-open");
            Assert.DoesNotContain(host.Client.GuiImpl.OpenedGuis, d => d.GetType().Name == "SlotsDialog");
            // Closing the HUD keeps the synced belt inventory, so the next V shows it again.
            Assert.Same(synced, own.InventoryManager.GetOwnInventory("toolbelt"));
        }

        [Fact]
        public void P083_SlotTransformEditorOpensAndSavesFile()
        {
            using var host = Start();
            host.Join("Ann");
            // With no published slots the editor does not open.
            host.Client.InputImpl.Press("toolbelt-slottransform");
            Assert.DoesNotContain(host.Client.GuiImpl.OpenedGuis, d => d is ToolbeltSlotTransformDialog);
            host.Client.WorldImpl.Player.Entity.WatchedAttributes.SetInt("toolbelt-qslots", 3);
            host.Client.InputImpl.Press("toolbelt-slottransform");
            Assert.Contains(host.Client.GuiImpl.OpenedGuis, d => d is ToolbeltSlotTransformDialog);
            // A client-side dot command saves the editor's transforms to
            // ToolbeltSlotTransforms.json.
            host.RunLine(".toolbelt slottransforms save");
            Assert.NotNull(host.Client.LoadModConfig("ToolbeltSlotTransforms.json"));
        }

        [Fact]
        public void P083_UnreadableConfigFilesAreLeftUntouched()
        {
            string[] files = { "ToolbeltClientConfig.json", "ToolbeltSlotTransforms.json", "ToolbeltConfig.json" };
            using var host = TestHost.Start(typeof(ToolbeltModSystem), Part, h =>
            {
                // Malformed JSON is written into the client's ModConfig folder for all three files
                // before the mod loads.
                foreach (var f in files) File.WriteAllText(Path.Combine(h.Client.GetOrCreateDataPath("ModConfig"), f), "{ not json");
            });
            host.Join("Ann");
            // After load and join each file still holds its original text, so a parse failure does
            // not overwrite it with defaults.
            foreach (var f in files) Assert.Equal("{ not json", File.ReadAllText(Path.Combine(host.DataPath, "ModConfig", f)));
        }

        [Fact]
        public void P083_ClearedFactoryItemOverrideStaysClearedAfterReload()
        {
            using var host = Start();
            // The single ToolbeltBodyRenderer registered with the client's event system owns the
            // slot transform manager.
            var manager = host.Client.EventImpl.Renderers.Select(r => r.renderer).OfType<ToolbeltBodyRenderer>().Single().SlotTransformManager;
            // A lantern override for slot 0 exists by default.
            Assert.True(manager.HasItemOverride(0, "lantern"));
            manager.ClearItemOverride(0, "lantern");
            manager.SaveClientConfig();
            // A new renderer loads the saved client config, so the cleared override must not come
            // back from the defaults.
            Assert.False(new ToolbeltBodyRenderer(host.Client).SlotTransformManager.HasItemOverride(0, "lantern"));
        }

        [Fact]
        public void P083_ClientTransformsReachServerWatchedAttributes()
        {
            using var host = Start();
            var sp = host.Join("Ann");
            // 100 ms of ticks lets the client send its transforms and the server republish them.
            host.Tick(100);
            byte[] published = sp.Entity.WatchedAttributes.GetBytes("toolbelt-tcfg");
            Assert.NotNull(published);
            // Re-encoded by the server: version header, then the four slots the server accepts.
            Assert.Equal(2, System.BitConverter.ToInt32(published, 0));
            Assert.Equal(4, System.BitConverter.ToInt32(published, 4));
        }

        [Fact]
        public void P083_BeltLanternLightsTheLocalPlayer()
        {
            using var host = Start();
            // A torch with HSV 4, 2, 14 and an axe with HSV 0, 0, 3: two light sources of
            // different brightness.
            var lamp = AddItem(host, "game:torch-lit", null, new byte[] { 4, 2, 14 });
            var dim = AddItem(host, "game:axe-copper", EnumTool.Axe, new byte[] { 0, 0, 3 });
            var belt = AddItem(host, Belt);
            host.Join("Ann");
            host.Tick(100);
            var own = host.Client.WorldImpl.Player;
            own.Entity.WatchedAttributes.SetBool("toolbelt-worn", true);
            own.Entity.WatchedAttributes.SetInt("toolbelt-qslots", 4);
            // The belt inventory is present on the client once the attributes report a worn belt
            // with slots.
            var tb = own.InventoryManager.GetOwnInventory("toolbelt");
            Assert.NotNull(tb);
            tb[0].Itemstack = new ItemStack(dim);
            tb[2].Itemstack = new ItemStack(lamp);
            // Wearing the belt on the client player after filling the slots, then marking slot 2
            // dirty, triggers the light update.
            Wear(own, belt);
            tb[2].MarkDirty();
            // The entity takes the torch's light from slot 2, not the axe's from slot 0, so slot
            // order alone does not decide.
            Assert.Equal(new byte[] { 4, 2, 14 }, own.Entity.LightHsv);
        }

        /// <summary>The host's animator of the other player: its lower-back bone sits at the model's origin.</summary>
        class P083Animator : IAnimator
        {
            /// <summary>
            /// Attachment point lookups return null and only LowerBackAttachment has a pose, with
            /// the identity matrix from Mat4f.Create, so the bone adds no offset.
            /// </summary>
            public AttachmentPointAndPose GetAttachmentPointPose(string code) => null;
            public ElementPose GetPosebyName(string name, System.StringComparison cmp) => name == "LowerBackAttachment" ? new ElementPose { AnimModelMatrix = Vintagestory.API.MathTools.Mat4f.Create() } : null;
        }

        /// <summary>A lantern whose mesh the host makes: one vertex is enough to be drawn.</summary>
        class P083Lantern : BlockLantern
        {
            /// <summary>
            /// Replaces the lantern mesh build with a single vertex at the origin, enough for the
            /// renderer to draw it.
            /// </summary>
            public override MeshData GenMesh(ICoreClientAPI capi, string material, string lining, string glass, Shape shape = null, ITesselatorAPI tesselator = null)
            {
                var mesh = new MeshData();
                mesh.AddVertexSkipTex(0, 0, 0);
                return mesh;
            }
        }

        [Fact]
        public void P083_OtherPlayersBeltLanternIsDrawnAtItsSlotTransform()
        {
            using var host = Start();
            var belt = AddItem(host, Belt);
            var lantern = host.Server.WorldImpl.AddBlock(new P083Lantern { Code = new AssetLocation("game:lantern-up") });
            // The client's copy must get the same BlockId as the server's so the published stack
            // resolves to it.
            Assert.Equal(lantern.BlockId, host.Client.WorldImpl.AddBlock(new P083Lantern { Code = new AssetLocation("game:lantern-up") }).BlockId);
            host.Join("Ann");
            var bob = host.Join("Bob");
            Wear(bob, belt);
            var tb = bob.InventoryManager.GetOwnInventory("toolbelt");
            tb[0].Itemstack = new ItemStack(lantern);
            tb[0].MarkDirty();
            // The server's published attributes reach Bob's entity on Ann's client.
            var remote = host.Client.World.AllOnlinePlayers.First(p => p.PlayerName == "Bob").Entity;
            // Copies the worn flag, the slot count and the slot 0 stack from the server-side
            // entity onto the second player's entity as the first player's client sees it.
            foreach (var key in new[] { "toolbelt-worn", "toolbelt-qslots", "toolbelt-s0" })
                remote.WatchedAttributes[key] = bob.Entity.WatchedAttributes[key];
            // Bob stands at Ann's camera, turned so that his body adds no rotation.
            ((AnimationManager)remote.AnimManager).Animator = new P083Animator();
            // The camera at the remote player's position makes the camera-relative translation
            // zero, leaving only the model offset.
            host.Client.WorldImpl.Player.Entity.CameraPos = new Vintagestory.API.MathTools.Vec3d(remote.Pos.X, remote.Pos.InternalY, remote.Pos.Z);
            remote.BodyYaw = -Vintagestory.API.MathTools.GameMath.PIHALF;
            host.Tick(100);

            var manager = host.Client.EventImpl.Renderers.Select(r => r.renderer).OfType<ToolbeltBodyRenderer>().Single().SlotTransformManager;
            // Uses the lantern-specific transform for slot 0 when there is one, else the slot's
            // general transform.
            Assert.True(manager.TryGetSlotTransformForItemKey(0, "lantern", out var t) || manager.TryGetSlotTransform(0, out t));
            // Elements 12 to 14 of the column-major 4x4 model matrix hold its translation.
            var mat = (float[])((RenderAPI.StandardShaderProgram)host.Client.Render.StandardShader).Uniforms["modelMatrix"];
            // The entity's size scales the whole model, 1 when it has no client size.
            float size = remote.Properties?.Client?.Size ?? 1f;
            // The lantern of slot 0 sits at its slot offset from the belt bone (the model's origin moved by -0.5 in x and z).
            Assert.Equal(size * (t.PosX - 0.5f), mat[12], 4);
            Assert.Equal(size * t.PosY, mat[13], 4);
            Assert.Equal(size * (t.PosZ - 0.5f), mat[14], 4);
            // Nothing was logged as an error during the render.
            Assert.Empty(host.AllErrors);
        }
    }
}
