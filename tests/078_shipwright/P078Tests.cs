/*
 * Tests that shipwright's Harmony prefix on GuiDialogCreatureContents.IsInRangeOfBlock checks a
 * boat's straight-line distance against the player's picking range. They also check that the boat
 * entity class is registered, that other creatures still run the original check, and that
 * disposing the host removes the patch.
 */
using HarmonyLib;
using shipwright;
using Vintagestory.API.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P078
{
    public class P078Tests
    {
        /// <summary>
        /// IsInRangeOfBlock is looked up by reflection so its patch info can be inspected.
        /// </summary>
        static readonly System.Reflection.MethodInfo Target = AccessTools.Method(typeof(GuiDialogCreatureContents), "IsInRangeOfBlock");

        [Fact]
        public void BoatStorageIsReachableWithinPickingRangeAndUnpatchedOnDispose()
        {
            var host = TestHost.Start(typeof(ShipwrightModSystem), "078_shipwright");
            // try/finally is used instead of using so the patch owners can be checked after
            // Dispose.
            try
            {
                Assert.Contains(Harmony.GetPatchInfo(Target).Prefixes, p => p.owner == ShipwrightModSystem.HarmonyId);
                Assert.Equal(typeof(EntityShipwrightBoat), host.Client.ClassRegistry.EntityClassToTypeMapping["EntityShipwrightBoat"]);
                host.Join("Sailor");
                var player = host.Client.WorldImpl.Player;
                player.WorldData.PickingRange = 3;
                var eye = player.Entity.Pos.XYZ.Add(player.Entity.LocalEyePos);
                var boat = new EntityShipwrightBoat();
                var dlg = new GuiDialogCreatureContents(null, boat, host.Client, "boat");

                // 2.5 blocks along one axis is within the picking range of 3.
                boat.Pos.SetPos(eye.X + 2.5, eye.Y, eye.Z);
                Assert.True(dlg.IsInRangeOfBlock());
                // Each axis is within range, the distance (about 3.5) is not.
                boat.Pos.SetPos(eye.X + 2, eye.Y + 2, eye.Z + 2);
                Assert.False(dlg.IsInRangeOfBlock());
            }
            finally { host.Dispose(); }
            // Once the host is disposed, the shipwright Harmony id must no longer own a patch.
            Assert.DoesNotContain(ShipwrightModSystem.HarmonyId, Harmony.GetPatchInfo(Target).Owners);
        }

        [Fact]
        public void BoatWithoutPlayerIsOpenWhileOtherCreaturesRunTheOriginalCheck()
        {
            using var host = TestHost.Start(typeof(ShipwrightModSystem), "078_shipwright");
            // A boat dialog with no player is always reported in range.
            Assert.True(new GuiDialogCreatureContents(null, new EntityShipwrightBoat(), host.Client, "boat").IsInRangeOfBlock());
            // The original check needs the player, so it fails without one.
            Assert.Throws<System.NullReferenceException>(() => new GuiDialogCreatureContents(null, new EntityAgent(), host.Client, "pig").IsInRangeOfBlock());
        }
    }
}
