/*
 * Tests for an input library, run through a test host: an item logs each call it gets from the
 * library's handler interfaces and from its attribute-marked methods. Each test drives simulated
 * mouse actions, hotkey presses and ticks, then checks the log or the value the trigger returns.
 * The Rig fixture starts the host with the library's mod system, registers the item on the client,
 * joins a player and fetches the player behavior. Every test builds and disposes its own Rig, so
 * no log or input state carries from one test to the next.
 */
using System.Collections.Generic;
using InputsLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.Common;
using Xunit;

namespace Tests.P034
{
    /// <summary>An item of another plug-in that uses the library: logs what the library calls.</summary>
    public class P034HandlerItem : Item, IActionsHandler, IOnGameTick
    {
        /// <summary>
        /// Every callback appends one entry here and the tests compare whole sequences, so the
        /// order of entries matters; "registered" is expected before any select entry.
        /// </summary>
        public readonly List<string> Log = new List<string>();
        /// <summary>
        /// The explicit implementation hands the library the item's own Id, the one assigned when
        /// the Rig adds the item to the client world.
        /// </summary>
        int IActionsHandler.ItemId => Id;
        public void OnSelected(ItemSlot slot, EntityPlayer player, bool mainHand) => Log.Add($"select {mainHand}");
        public void OnDeselected(EntityPlayer player, bool mainHand) => Log.Add($"deselect {mainHand}");
        public void OnRegistered(ActionsManagerPlayerBehavior behavior, ICoreClientAPI api) => Log.Add("registered");
        public void OnGameTick(ItemSlot slot, EntityPlayer player, bool mainHand) => Log.Add($"tick {mainHand}");

        /// <summary>
        /// Returns true; the first test expects TriggerInWorldAction to return false once this
        /// handler has run, so the press is kept from the game.
        /// </summary>
        [ActionEventHandler(EnumEntityAction.LeftMouseDown, ActionState.Pressed)]
        private bool OnAttack(ItemSlot slot, EntityPlayer player, ActionEventData data, bool mainHand) { Log.Add($"attack {mainHand}"); return true; }

        /// <summary>
        /// Logs whether at least 500 ms had passed when the hold event arrived; the last test
        /// expects no "hold True" after 400 ms and exactly one after 1000 ms.
        /// </summary>
        [ActionEventHandler(EnumEntityAction.RightMouseDown, ActionState.Hold)]
        private bool OnAim(ItemSlot slot, EntityPlayer player, ActionEventData data, bool mainHand) { Log.Add($"hold {data.HeldMs >= 500}"); return false; }

        /// <summary>
        /// The last test expects this entry right after the single hold entry, once the button is
        /// let go.
        /// </summary>
        [ActionEventHandler(EnumEntityAction.RightMouseDown, ActionState.Released)]
        private bool OnRelease(ItemSlot slot, EntityPlayer player, ActionEventData data, bool mainHand) { Log.Add("released"); return false; }

        /// <summary>
        /// Registers a hotkey with code p034reload, name Reload and default key R; the hotkey test
        /// looks it up by that code and checks the key code of its mapping.
        /// </summary>
        [HotkeyEventHandler("p034reload", "Reload", GlKeys.R)]
        private bool OnReload(ItemSlot slot, EntityPlayer player, KeyCombination keys, bool mainHand) { Log.Add($"reload {mainHand}"); return true; }
    }

    public class P034InputsLibTests
    {
        /// <summary>
        /// Per-test fixture in which the order matters: the item is added to the client world
        /// before the player joins, and the behavior is read only after the join has created the
        /// player entity.
        /// </summary>
        sealed class Rig : System.IDisposable
        {
            public GameHost Host;
            public P034HandlerItem Item;
            public EntityPlayer Entity;
            public ActionsManagerPlayerBehavior Behavior;
            public IPlayer Player;

            public Rig()
            {
                Host = TestHost.Start(typeof(InputsLibSystem), "034_InputsLib");
                Item = Host.Client.WorldImpl.AddItem(new P034HandlerItem { Code = new AssetLocation("game:p034wand") });
                Host.Join("P034");
                Player = ((ICoreClientAPI)Host.Client).World.Player;
                Entity = Player.Entity;
                // The player entity type lists the behavior (the part's patch asset adds it); the client made it from the registered class.
                Behavior = Entity.GetBehavior<ActionsManagerPlayerBehavior>();
            }

            /// <summary>
            /// The main hand is the active hotbar slot; the off hand is the entity's
            /// LeftHandItemSlot, which the hotkey test uses.
            /// </summary>
            public ItemSlot MainHand => Player.InventoryManager.ActiveHotbarSlot;
            public void Dispose() => Host.Dispose();
        }

        [Fact]
        public void ItemActionIsRoutedToTheItemInHandAndConsumesThePress()
        {
            using var rig = new Rig();
            // The registration callback has already fired during setup, before any stack is held.
            Assert.Contains("registered", rig.Item.Log);

            Assert.True(rig.Host.Client.InputImpl.TriggerInWorldAction(EnumEntityAction.LeftMouseDown, true));
            // The button is released so the later trigger starts from a released button.
            rig.Host.Client.InputImpl.TriggerInWorldAction(EnumEntityAction.LeftMouseDown, false);
            Assert.DoesNotContain("attack True", rig.Item.Log);

            rig.MainHand.Itemstack = new ItemStack(rig.Item);
            Assert.False(rig.Host.Client.InputImpl.TriggerInWorldAction(EnumEntityAction.LeftMouseDown, true));
            Assert.Contains("attack True", rig.Item.Log);
        }

        [Fact]
        public void HotkeyIsRegisteredOnceAndDispatchedToTheHand()
        {
            using var rig = new Rig();
            var hotkey = rig.Host.Client.Input.GetHotKeyByCode("p034reload");
            Assert.Equal((int)GlKeys.R, hotkey.CurrentMapping.KeyCode);

            Assert.False(rig.Host.Client.InputImpl.Press("p034reload"));
            rig.Entity.LeftHandItemSlot.Itemstack = new ItemStack(rig.Item);
            Assert.True(rig.Host.Client.InputImpl.Press("p034reload"));
            // Log[^1] is the last entry, so only the most recent callback is checked.
            Assert.Equal("reload False", rig.Item.Log[^1]);
        }

        [Fact]
        public void SelectionFollowsTheHeldStackButIgnoresDurability()
        {
            using var rig = new Rig();
            rig.MainHand.Itemstack = new ItemStack(rig.Item);
            // One 50 ms tick is enough for the item to be selected and get one OnGameTick.
            rig.Host.Tick(50);
            Assert.Equal(new[] { "registered", "select True", "tick True" }, rig.Item.Log);

            rig.Item.Log.Clear();
            rig.MainHand.Itemstack.Attributes.SetInt("durability", 5);
            rig.Host.Tick(50);
            Assert.Equal(new[] { "tick True" }, rig.Item.Log);

            rig.Item.Log.Clear();
            rig.MainHand.Itemstack.Attributes.SetString("mode", "fire");
            rig.Host.Tick(50);
            Assert.Equal(new[] { "deselect True", "select True", "tick True" }, rig.Item.Log);

            rig.Item.Log.Clear();
            rig.Behavior.SetItemChanged(true);
            rig.Host.Tick(50);
            Assert.Equal(new[] { "deselect True", "select True", "tick True" }, rig.Item.Log);

            rig.Item.Log.Clear();
            rig.MainHand.Itemstack = null;
            rig.Host.Tick(50);
            // No tick entry appears, because the hand no longer holds the item.
            Assert.Equal(new[] { "deselect True" }, rig.Item.Log);
        }

        [Fact]
        public void SuppressedMouseButtonIsKeptFromTheGameUntilTheItemChanges()
        {
            using var rig = new Rig();
            rig.MainHand.Itemstack = new ItemStack(rig.Item);
            rig.Host.Tick(50);
            // Set after a tick, so the item is already selected; the later item change is what
            // clears the flag.
            rig.Behavior.SuppressRMB = true;
            rig.Host.Tick(50);
            Assert.False(rig.Host.Client.InputImpl.TriggerInWorldAction(EnumEntityAction.RightMouseDown, true));
            rig.Host.Client.InputImpl.TriggerInWorldAction(EnumEntityAction.RightMouseDown, false);

            rig.MainHand.Itemstack = null;
            rig.Host.Tick(50);
            Assert.False(rig.Behavior.SuppressRMB);
            Assert.True(rig.Host.Client.InputImpl.TriggerInWorldAction(EnumEntityAction.RightMouseDown, true));
        }

        [Fact]
        public void HeldActionRaisesHoldOnceAfterTheDelayThenReleased()
        {
            using var rig = new Rig();
            rig.MainHand.Itemstack = new ItemStack(rig.Item);
            rig.Host.Client.InputImpl.TriggerInWorldAction(EnumEntityAction.RightMouseDown, true);
            rig.Host.Tick(400);
            Assert.DoesNotContain("hold True", rig.Item.Log);
            rig.Host.Tick(600);
            rig.Host.Client.InputImpl.TriggerInWorldAction(EnumEntityAction.RightMouseDown, false);
            // FindAll keeps only hold and release entries, so select and tick lines do not disturb
            // the sequence, while a second hold entry would break the equality.
            Assert.Equal(new[] { "hold True", "released" }, rig.Item.Log.FindAll(l => l.StartsWith("hold") || l == "released"));
        }
    }
}
