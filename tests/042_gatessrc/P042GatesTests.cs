/*
 * Runs the medieval-expansion mod's gate and drawbridge blocks and its server-side managers. Each
 * test registers the block variants itself: 3 parts × 2 states × 4 facings, with the block entity
 * only on the model part. Drawbridges are placed through TryPlaceBlock and then OnBlockPlaced,
 * which adds spacer blocks around the model. Interacting with a spacer opens or closes the model,
 * and removing a spacer removes the whole structure. Other tests cover placement refusal,
 * behaviors and claims that control gate clicks, config files written at start, and the
 * room-refrigeration position registry.
 */
using System;
using System.Collections.Generic;
using gates.src;
using gates.src.block;
using gates.src.blockentity;
using medievalexpansion.src.blockentity;
using medievalexpansion.src.busineslogic;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P042
{
    public class P042GatesTests
    {
        /// <summary>
        /// Position of the model block in every structure test.
        /// </summary>
        static readonly BlockPos At = new BlockPos(100, 50, 100);
        /// <summary>
        /// Default drawbridge attributes: 2 fields across and 2 rows, with separate horizontal and
        /// vertical spacer block names. These names match the "hspacer" and "vspacer" parts that
        /// AddVariants registers.
        /// </summary>
        const string Attrs = "{ fieldsToCheck: 2, rowsToCheck: 2, spacerBlockNameHorizontal: 'hspacer', spacerBlockNameVertical: 'vspacer' }";

        // The singletons live until a server shutdown; drop those of an earlier test's world first.
        static GameHost Start() => TestHost.Start(typeof(MedievalExpansionMod), "042_gatessrc", h =>
        {
            FileManager.Dispose();
            RoomRefridgePositionManager.Dispose();
        });

        /// <summary>Every variant drawbridge-{block}-{state}-{facing} of the registered class, as the block JSON would give them.</summary>
        static void AddVariants(CoreAPIBase api, string cls, string name, string attrs = Attrs)
        {
            foreach (var part in new[] { "model", "hspacer", "vspacer" })
                foreach (var state in new[] { "closed", "opened" })
                    foreach (var facing in new[] { "north", "east", "south", "west" })
                    {
                        // The block class comes from the mod's class registry, so each variant is
                        // an instance of the mod's own Drawbridge or Gate class.
                        var block = (Block)Activator.CreateInstance(api.ClassRegistry.GetBlockClass(cls));
                        block.Code = new AssetLocation("medievalexpansion", $"{name}-{part}-{state}-{facing}");
                        block.VariantStrict = new Dictionary<string, string> { ["block"] = part, ["state"] = state, ["horizontalorientation"] = facing };
                        block.Attributes = new JsonObject(JToken.Parse(attrs));
                        // Only the model variant carries the block entity, named after the class
                        // with "Entity" appended, for example "DrawbridgeEntity".
                        if (part == "model") block.EntityClass = cls + "Entity";
                        api.WorldImpl.AddBlock(block);
                    }
        }

        /// <summary>
        /// Returns the path without the domain, or null when the block has no code.
        /// </summary>
        static string CodeAt(IWorldAccessor world, BlockPos pos) => world.BlockAccessor.GetBlock(pos).Code?.Path;

        /// <summary>Places the model facing north (player south of it) and runs the spacer placement the game runs after it.</summary>
        static IPlayer PlaceDrawbridge(GameHost host)
        {
            var world = host.Server.World;
            var player = host.Join("builder");
            // Standing 5 blocks south of At makes the placed model face north.
            player.Entity.Pos.SetPos(At.X + 0.5, At.Y, At.Z + 5.5);
            var item = world.BlockAccessor.GetBlock(new AssetLocation("medievalexpansion:drawbridge-model-closed-north"));
            string failure = null;
            Assert.True(item.TryPlaceBlock(world, player, new ItemStack(item), new BlockSelection { Position = At.Copy(), Face = BlockFacing.UP }, ref failure));
            // OnBlockPlaced is called by hand on the placed block; this is the step that lays out
            // the spacers.
            world.BlockAccessor.GetBlock(At).OnBlockPlaced(world, At.Copy());
            return player;
        }

        [Fact]
        public void DrawbridgePlacesSpacersOpensFromASpacerAndIsRemovedWhole()
        {
            using var host = Start();
            AddVariants(host.Server, "Drawbridge", "drawbridge");
            var world = host.Server.World;
            var player = PlaceDrawbridge(host);

            Assert.Equal("drawbridge-model-closed-north", CodeAt(world, At));
            Assert.IsType<DrawbridgeEntity>(world.BlockAccessor.GetBlockEntity(At));
            // Row 0: horizontal only; row 1: vertical (up) and horizontal (north) at fields 0 and 1 (east).
            Assert.Equal("drawbridge-hspacer-closed-north", CodeAt(world, At.EastCopy()));
            Assert.Equal("drawbridge-vspacer-closed-north", CodeAt(world, At.UpCopy()));
            Assert.Equal("drawbridge-vspacer-closed-north", CodeAt(world, At.UpCopy().EastCopy()));
            Assert.Equal("drawbridge-hspacer-closed-north", CodeAt(world, At.NorthCopy()));
            Assert.Equal("drawbridge-hspacer-closed-north", CodeAt(world, At.NorthCopy().EastCopy()));

            var spacer = At.UpCopy().EastCopy();
            // The click goes to the upper-east vertical spacer, yet it switches the model at At,
            // and it switches that spacer too.
            world.BlockAccessor.GetBlock(spacer).OnBlockInteractStart(world, player, new BlockSelection { Position = spacer, Face = BlockFacing.SOUTH });
            Assert.Equal("drawbridge-model-opened-north", CodeAt(world, At));
            Assert.Equal("drawbridge-vspacer-opened-north", CodeAt(world, spacer));
            // The switch to the opened variant keeps the model's block entity.
            Assert.IsType<DrawbridgeEntity>(world.BlockAccessor.GetBlockEntity(At));

            // Opened, a spacer still leads back to the model: the next interaction closes it again.
            world.BlockAccessor.GetBlock(At.NorthCopy()).OnBlockInteractStart(world, player, new BlockSelection { Position = At.NorthCopy(), Face = BlockFacing.UP });
            Assert.Equal("drawbridge-model-closed-north", CodeAt(world, At));

            var removed = At.NorthCopy().EastCopy();
            // Removing one corner spacer clears the model and every other placed spacer; id 0 is
            // empty.
            world.BlockAccessor.GetBlock(removed).OnBlockRemoved(world, removed);
            foreach (var pos in new[] { At, At.EastCopy(), At.UpCopy(), At.UpCopy().EastCopy(), At.NorthCopy() })
                Assert.Equal(0, world.BlockAccessor.GetBlock(pos).Id);

            // A spacer left without its model leads nowhere, and the click ends there.
            var lone = world.BlockAccessor.GetBlock(new AssetLocation("medievalexpansion:drawbridge-hspacer-closed-north"));
            world.BlockAccessor.SetBlock(lone.BlockId, removed);
            // The interaction still returns true for the lone spacer, so the click counts as
            // handled.
            Assert.True(lone.OnBlockInteractStart(world, player, new BlockSelection { Position = removed, Face = BlockFacing.UP }));
        }

        [Fact]
        public void DrawbridgeRefusesAnOccupiedFootprintAndSidesOtherThanTop()
        {
            using var host = Start();
            AddVariants(host.Server, "Drawbridge", "drawbridge");
            var world = host.Server.World;
            var player = host.Join("builder");
            player.Entity.Pos.SetPos(At.X + 0.5, At.Y, At.Z + 5.5);
            var stone = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            var item = world.BlockAccessor.GetBlock(new AssetLocation("medievalexpansion:drawbridge-model-closed-north"));
            string failure = null;

            // Placing against a north face fails even with the footprint empty.
            Assert.False(item.TryPlaceBlock(world, player, new ItemStack(item), new BlockSelection { Position = At.Copy(), Face = BlockFacing.NORTH }, ref failure));
            // One stone at up-north-east of At is enough to refuse placement from the top face.
            world.BlockAccessor.SetBlock(stone.BlockId, At.UpCopy().NorthCopy().EastCopy());
            Assert.False(item.TryPlaceBlock(world, player, new ItemStack(item), new BlockSelection { Position = At.Copy(), Face = BlockFacing.UP }, ref failure));
            // Neither refused attempt leaves the model behind.
            Assert.Equal(0, world.BlockAccessor.GetBlock(At).Id);
        }

        [Fact]
        public void GateOpensFromAnySpacerWhileABehaviorThatHandlesTheClickBlocksIt()
        {
            using var host = Start();
            // Gate attributes: 2 fields and 3 rows, one spacer block name for every position, and
            // airtight.
            AddVariants(host.Server, "Gate", "gate", "{ fieldsToCheck: 2, rowsToCheck: 3, spacerBlockName: 'vspacer', airtight: true }");
            var world = host.Server.World;
            var player = host.Join("builder");
            var model = world.BlockAccessor.GetBlock(new AssetLocation("medievalexpansion:gate-model-closed-east"));
            world.BlockAccessor.SetBlock(model.BlockId, At);
            model.OnBlockPlaced(world, At.Copy());
            // Facing east, fields run south and rows run up.
            var top = At.UpCopy(2).SouthCopy();
            // Two up and one south is the top row of the second field.
            Assert.Equal("gate-vspacer-closed-east", CodeAt(world, top));
            // The airtight attribute gives the model a sound retention of 10 on its top face.
            Assert.Equal(10, model.GetRetention(At, BlockFacing.UP, EnumRetentionType.Sound));

            world.BlockAccessor.GetBlock(top).OnBlockInteractStart(world, player, new BlockSelection { Position = top, Face = BlockFacing.EAST });
            Assert.Equal("gate-model-opened-east", CodeAt(world, At));
            Assert.Equal("gate-vspacer-opened-east", CodeAt(world, top));

            var opened = world.BlockAccessor.GetBlock(At);
            // The opened model's behaviors are replaced by one that sets PreventDefault and
            // returns false, and the click then leaves the gate open.
            opened.BlockBehaviors = new BlockBehavior[] { new P042DenyingBehavior(opened) };
            opened.OnBlockInteractStart(world, player, new BlockSelection { Position = At.Copy(), Face = BlockFacing.EAST });
            Assert.Equal("gate-model-opened-east", CodeAt(world, At));

            // A claim that lets everyone traverse lets the player through whatever the behaviors say.
            host.Server.WorldImpl.ClaimsImpl.All.Add(new LandClaim { AllowTraverseEveryone = true, Areas = { new Cuboidi(At.AddCopy(-5, -5, -5), At.AddCopy(5, 5, 5)) } });
            opened.OnBlockInteractStart(world, player, new BlockSelection { Position = At.Copy(), Face = BlockFacing.EAST });
            Assert.Equal("gate-model-closed-east", CodeAt(world, At));
        }

        [Fact]
        public void ServerStartWritesConfigsAndAddsNewToggleKeysToAnOldConfig()
        {
            using var host = Start();
            var config = host.Server.LoadModConfig<GeneralConfig>(FileManager.GeneralConfigFile);
            // At server start the general config is written with one toggle per default key, and
            // the power data file is written too.
            Assert.Equal(FileManager.DefaultToggles.Count, config.Toggles.Count);
            Assert.NotNull(host.Server.LoadModConfig<PowerData>(FileManager.PowerDataFile));

            // The stored config has only "gate" set to false, with none of the other keys.
            host.Server.StoreModConfig(new GeneralConfig { Toggles = new Dictionary<string, bool> { ["gate"] = false } }, FileManager.GeneralConfigFile);
            FileManager.Instance(host.Server).CreateDefaultGeneralConfig();
            FileManager.Instance(host.Server).EnsureNewToggleKeys();
            var updated = host.Server.LoadModConfig<GeneralConfig>(FileManager.GeneralConfigFile);
            // The user's false for "gate" is kept, and the missing "drawbridge" key is added with
            // the value true.
            Assert.False(updated.Toggles["gate"]);
            Assert.True(updated.Toggles["drawbridge"]);

            // The shutdown run phase clears the repairer singleton.
            host.Server.EventImpl.TriggerRunPhase(Vintagestory.API.Server.EnumServerRunPhase.Shutdown);
            Assert.Null(medievalexpansion.src.util.Repairer.Instance);
        }

        [Fact]
        public void RoomRefridgeBehaviorKeepsItsPositionWhileTheBlockStands()
        {
            using var host = Start();
            // The behavior is listed on the block, so placing the block creates a block entity
            // that carries it.
            var pile = host.Server.WorldImpl.AddBlock(new Block
            {
                Code = new AssetLocation("medievalexpansion:grasicemixpile"),
                EntityClass = "BEGrasIceMixPile",
                BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "BEBehaviorRoomRefridge" } }
            });
            host.Server.World.BlockAccessor.SetBlock(pile.BlockId, At);
            // Placing the block registers its position in the manager, and setting the position to
            // air removes it again.
            Assert.True(RoomRefridgePositionManager.Instance().Contains(At));
            host.Server.World.BlockAccessor.SetBlock(0, At);
            Assert.False(RoomRefridgePositionManager.Instance().Contains(At));
        }
    }

    /// <summary>
    /// Takes over every interaction: PreventDefault stops the default handling, and false tells the
    /// caller the click was not used.
    /// </summary>
    class P042DenyingBehavior : BlockBehavior
    {
        public P042DenyingBehavior(Block block) : base(block) { }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling)
        {
            handling = EnumHandling.PreventDefault;
            return false;
        }
    }
}
