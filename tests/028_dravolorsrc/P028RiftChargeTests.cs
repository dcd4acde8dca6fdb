/*
 * Drives an animus soul on the client and a rift charge on the server, and checks that the soul's
 * use depends on a rift existing. The client player gets magic unlocked, sneaks, and tries the
 * empty soul, which must leave the handling untouched. A separate joined server player then
 * sneaks, starts the charge and lets go after one second. After that, the server's rift system
 * must hold exactly one rift, and the same soul use must now return PreventDefault.
 */
using dravolor.src;
using dravolor.src.common.item.resource;
using Vintagestory.API.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P028
{
    /// <summary>A rift opened on the server reaches the client, where the animus soul looks for it.</summary>
    public class P028RiftChargeTests
    {
        [Fact]
        public void ARiftChargeOpensAServerRiftThatTheClientsAnimusSoulFinds()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var player = host.Join("Mage");
            var charge = host.Server.WorldImpl.AddItem(new ItemRiftChargeRM { Code = new AssetLocation("dravolor", "riftcharge-rift") });
            var soul = host.Client.WorldImpl.AddItem(new ItemAnimusSoulRM { Code = new AssetLocation("dravolor", "animussoul-empty") });
            var me = host.Client.WorldImpl.Player;
            me.Entity.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", true);
            me.Entity.Controls.Sneak = true;
            me.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(soul);
            EnumHandHandling UseSoul()
            {
                var handling = EnumHandHandling.NotHandled;
                // The block and entity selections are null, so the soul's outcome can depend only
                // on the player's state and the world's rifts.
                soul.OnHeldInteractStart(me.InventoryManager.ActiveHotbarSlot, me.Entity, null, null, true, ref handling);
                return handling;
            }
            Assert.Equal(EnumHandHandling.NotHandled, UseSoul());

            player.Entity.Controls.Sneak = true;
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(charge);
            var use = EnumHandHandling.NotHandled;
            charge.OnHeldInteractStart(slot, player.Entity, null, null, true, ref use);
            // The stop comes at 1 second held. That is the only use of the charge in the test, so
            // it alone must open the single rift checked below.
            charge.OnHeldInteractStop(1f, slot, player.Entity, null, null);

            Assert.Single(host.Server.ModLoader.GetModSystem<ModSystemRifts>().riftsById);
            Assert.Equal(EnumHandHandling.PreventDefault, UseSoul());
        }
    }
}
