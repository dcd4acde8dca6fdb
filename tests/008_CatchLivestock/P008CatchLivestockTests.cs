/*
 * Tests the livestock-catching mod against a test host. Start optionally writes server and client
 * config files before the mod starts. Setup joins a player, registers a small chicken type and its
 * creature item, and spawns the animal on the server. It also spawns a matching client-side copy
 * and aims the client player's view at it. Ctrl+right-click on the client then requests a catch
 * that stores the animal in the active hotbar slot. The tests cover catching, rejection by
 * generation or distance, release by placing the item, hand locking, the held animation, and the
 * hotkey with config clamping.
 */
using System.IO;
using System.Linq;
using CatchLivestock;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P008
{
    public class P008CatchLivestockTests
    {
        const string Part = "008_CatchLivestock";

        /// <summary>
        /// Each config string is written verbatim into the ModConfig folder of the host's data
        /// path; a null argument leaves that file absent, so the mod's defaults apply.
        /// </summary>
        static GameHost Start(string serverConfig = null, string clientConfig = null) => TestHost.Start(typeof(CatchLivestockModSystem), Part, host =>
        {
            var dir = Directory.CreateDirectory(Path.Combine(host.DataPath, "ModConfig")).FullName;
            if (serverConfig != null) File.WriteAllText(Path.Combine(dir, "CatchLivestockConfig.json"), serverConfig);
            if (clientConfig != null) File.WriteAllText(Path.Combine(dir, "CatchLivestockClientConfig.json"), clientConfig);
        });

        /// <summary>A chicken type (0.4 high) with its creature item, and one chicken of the given generation
        /// standing dx/dz blocks from the player, who looks at it from where it stands.</summary>
        static (ServerPlayer player, EntityAgent animal, ClientPlayer me) Setup(GameHost host, int generation = 1, double dx = 2, double dz = 2)
        {
            var player = host.Join("Farmer");
            host.Server.RegisterEntity("EntityAgent", typeof(EntityAgent));
            // The 0.4 by 0.4 collision box is small enough for the under-arm hold, unlike the 1 by
            // 1.2 sheep type used later.
            var type = new EntityProperties { Code = new AssetLocation("game:chicken-rooster"), Class = "EntityAgent", CollisionBoxSize = new Vec2f(0.4f, 0.4f) };
            host.Server.WorldImpl.EntityTypes.Add(type);
            host.Server.WorldImpl.AddItem(new ItemCreature { Code = new AssetLocation("game:creature-chicken-rooster") });

            var animal = (EntityAgent)host.Server.ClassRegistry.CreateEntity(type);
            var at = player.Entity.ServerPos;
            animal.ServerPos.SetPos(at.X + dx, at.Y, at.Z + dz);
            animal.WatchedAttributes.SetInt("generation", generation);
            // A custom attribute that must survive catching and releasing, proving the released
            // animal is the same one.
            animal.Attributes.SetString("name", "Bob");
            host.Server.WorldImpl.SpawnEntity(animal);

            host.Client.WorldImpl.EntityTypes.Add(type);
            // The client copy reuses the server EntityId, so a client-side catch request names the
            // server's animal.
            var seen = new EntityAgent { EntityId = animal.EntityId, Code = animal.Code };
            seen.ServerPos.SetPos(animal.ServerPos);
            seen.WatchedAttributes.SetInt("generation", generation);
            host.Client.WorldImpl.SpawnEntity(seen);
            var me = (ClientPlayer)host.Client.WorldImpl.Player;
            // Aims from the player's eye position to 0.2 above the animal's feet, the middle of
            // its 0.4 height, so the client sees it as the target.
            TestHost.Aim(host, seen.Pos.XYZ.AddCopy(0, 0.2, 0), me.Entity.Pos.XYZ.Add(me.Entity.LocalEyePos));
            return (player, animal, me);
        }

        /// <summary>
        /// Selects the top face with the hit at its centre, so a release on block (20, 50, 20)
        /// lands at (20.5, 51, 20.5).
        /// </summary>
        static BlockSelection Top(int x, int y, int z) => new BlockSelection(new BlockPos(x, y, z), BlockFacing.UP, null) { HitPosition = new Vec3d(0.5, 1, 0.5) };

        static MouseEvent CtrlRightClick(GameHost host, ClientPlayer me)
        {
            // CtrlKey stays set on the client entity after this helper returns.
            me.Entity.Controls.CtrlKey = true;
            var click = new MouseEvent { Button = EnumMouseButton.Right };
            // The click's Handled flag reports whether the client accepted the catch.
            host.Client.EventImpl.TriggerMouseDown(click);
            return click;
        }

        [Fact]
        public void CtrlRightClickCatchesTheAnimalIntoItsCreatureItem()
        {
            using var host = Start();
            var (player, animal, me) = Setup(host);

            var click = CtrlRightClick(host, me);

            Assert.True(click.Handled);
            Assert.False(animal.Alive);
            Assert.Equal(EnumDespawnReason.PickedUp, animal.DespawnReason.Reason);
            var stack = player.InventoryManager.ActiveHotbarSlot.Itemstack;
            Assert.Equal("creature-chicken-rooster", stack.Collectible.Code.Path);
            Assert.Equal("EntityAgent", stack.Attributes.GetString("classname"));
            Assert.Equal("chicken-rooster", stack.Attributes.GetString("creaturecode"));
            // The serialized animal bytes are what release later rebuilds the entity from.
            Assert.NotEmpty(stack.Attributes.GetBytes("animalSerialized"));
            Assert.True(me.Entity.AnimManager.IsAnimationActive("pickupanimal"));
        }

        [Fact]
        public void ATooYoungOrTooFarAnimalIsNotCaught()
        {
            using (var host = Start())
            {
                // Generation 0 is refused under the default config, while the default generation
                // of 1 is caught.
                var (player, animal, me) = Setup(host, generation: 0);
                Assert.False(CtrlRightClick(host, me).Handled);
                // The server repeats the check for a request sent by hand.
                host.Client.NetworkImpl.GetChannel("catchlivestock").SendPacket(new Network.CatchLivestockRequestPacket { EntityId = animal.EntityId });
                // The server repeats the check and refuses the hand-sent request as well, so the
                // animal stays alive and the slot stays empty.
                Assert.True(animal.Alive);
                Assert.True(player.InventoryManager.ActiveHotbarSlot.Empty);
            }
            using (var host = Start())
            {
                // At 4 and 4 blocks away the animal is about 5.66 blocks off horizontally, against
                // about 2.83 for the default offsets that do get caught.
                var (player, animal, me) = Setup(host, dx: 4, dz: 4);
                Assert.False(CtrlRightClick(host, me).Handled);
                host.Client.NetworkImpl.GetChannel("catchlivestock").SendPacket(new Network.CatchLivestockRequestPacket { EntityId = animal.EntityId });
                Assert.True(animal.Alive);
                Assert.True(player.InventoryManager.ActiveHotbarSlot.Empty);
            }
        }

        [Fact]
        public void PlacingTheCaughtItemReleasesTheSameAnimalAndANoSpaceSpotKeepsIt()
        {
            using var host = Start();
            var (player, animal, me) = Setup(host);
            CtrlRightClick(host, me);
            var slot = player.InventoryManager.ActiveHotbarSlot;
            var item = slot.Itemstack.Collectible;

            var stone = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            // Stone directly above the clicked block fills the release spot, so release is refused
            // with a message and the item is kept.
            host.Server.WorldImpl.BlockAccessorImpl.SetBlock(stone.BlockId, new BlockPos(10, 51, 10));
            var handling = EnumHandHandling.NotHandled;
            item.OnHeldInteractStart(slot, player.Entity, Top(10, 50, 10), null, true, ref handling);
            Assert.Contains("Not enough space to release animal here", player.Messages);
            Assert.False(slot.Empty);

            // Snapshot of the existing entity ids, so the newly released entity can be singled out
            // afterwards.
            var before = host.Server.WorldImpl.LoadedEntities.Keys.ToList();
            item.OnHeldInteractStart(slot, player.Entity, Top(20, 50, 20), null, true, ref handling);

            Assert.Equal(EnumHandHandling.PreventDefaultAction, handling);
            Assert.True(slot.Empty);
            var released = host.Server.WorldImpl.LoadedEntities.Values.Single(e => !before.Contains(e.EntityId));
            Assert.Equal("chicken-rooster", released.Code.Path);
            Assert.True(released.Alive);
            Assert.Equal(1, released.WatchedAttributes.GetInt("generation"));
            Assert.Equal("Bob", released.Attributes.GetString("name"));
            Assert.Equal("playerplaced", released.Attributes.GetString("origin"));
            Assert.Equal(new Vec3d(20.5, 51, 20.5), released.ServerPos.XYZ);
        }

        [Fact]
        public void TheHandHoldingAnAnimalCannotChangeSlotOrBeClicked()
        {
            using var host = Start();
            var (player, _, me) = Setup(host);
            CtrlRightClick(host, me);
            // Switching away from slot 0 while holding an animal is refused, while the no-op
            // change from 0 to 0 is allowed.
            var args = new ActiveSlotChangeEventArgs(0, 1);
            Assert.False(host.Server.EventImpl.TriggerBeforeActiveSlotChanged(player, args));
            Assert.True(host.Server.EventImpl.TriggerBeforeActiveSlotChanged(player, new ActiveSlotChangeEventArgs(0, 0)));

            // The client inventory is separate from the server's, so a clone of the held stack is
            // placed there for the client-side checks.
            me.InventoryManager.ActiveHotbarSlot.Itemstack = player.InventoryManager.ActiveHotbarSlot.Itemstack.Clone();
            Assert.False(host.Client.EventImpl.TriggerBeforeActiveSlotChanged(args));
            me.InventoryManager.CurrentHoveredSlot = me.InventoryManager.ActiveHotbarSlot;
            var click = new MouseEvent { Button = EnumMouseButton.Left };
            // A left click on the hovered slot holding the animal is consumed, so the stack cannot
            // be picked up.
            host.Client.EventImpl.TriggerMouseDown(click);
            Assert.True(click.Handled);
        }

        [Fact]
        public void SmallCreaturesAreHeldUnderTheArm()
        {
            using var host = Start();
            var (player, _, _) = Setup(host);
            var big = new EntityProperties { Code = new AssetLocation("game:sheep-ram"), CollisionBoxSize = new Vec2f(1f, 1.2f) };
            host.Server.WorldImpl.EntityTypes.Add(big);
            var chickenItem = host.Server.WorldImpl.GetItem(new AssetLocation("game:creature-chicken-rooster"));
            var sheepItem = new ItemCreature { Code = new AssetLocation("game:creature-sheep-ram") };

            // Confirms the mod has patched ItemCreature's idle animation method through Harmony.
            Assert.NotNull(Harmony.GetPatchInfo(AccessTools.Method(typeof(ItemCreature), nameof(ItemCreature.GetHeldTpIdleAnimation))));
            Assert.Equal("holdunderarm", chickenItem.GetHeldTpIdleAnimation(null, player.Entity, EnumHand.Right));
            // The sheep type's larger collision box gets no under-arm animation, so the default
            // null comes back.
            Assert.Null(sheepItem.GetHeldTpIdleAnimation(null, player.Entity, EnumHand.Right));
        }

        [Fact]
        public void TheCatchHotkeyWorksWhenEnabledAndANegativeMinimumIsClampedAndSaved()
        {
            // The server config asks for a negative minimum generation, and the client config
            // enables the catch hotkey.
            using var host = Start("{\"Version\":0,\"MinGenerationToCatch\":-2}", "{\"Version\":1,\"EnableCatchHotkey\":true}");
            Assert.Equal(0, CatchLivestockConfig.Current.MinGenerationToCatch);
            // The clamped value is written back to the config file on disk.
            Assert.Contains("\"MinGenerationToCatch\": 0", File.ReadAllText(Path.Combine(host.DataPath, "ModConfig", "CatchLivestockConfig.json")));

            var (player, animal, me) = Setup(host, generation: 0);
            // With the hotkey enabled, Ctrl+right-click does not catch; the hotkey press does, and
            // the clamped minimum of 0 admits the generation-0 animal.
            Assert.False(CtrlRightClick(host, me).Handled);
            Assert.True(host.Client.InputImpl.Press("catchlivestock-catch"));
            Assert.False(animal.Alive);
            Assert.False(player.InventoryManager.ActiveHotbarSlot.Empty);
        }
    }
}
