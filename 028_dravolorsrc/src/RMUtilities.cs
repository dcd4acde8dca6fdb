/*
 * Collects stateless static helpers used across the mod. The two message methods send a localized
 * chat notice only from the server, looking up keys under the mod's language domain. CalculateTime
 * and CalculatePercent turn a pair of float timings into display text. IsAdmin accepts a server
 * player whose role code is admin or suadmin, or one with the controlserver privilege; since &&
 * binds tighter than ||, the privilege check stands on its own, and a null or non-server player
 * gives false. SpawnHolidayDrop turns a code into a dropped item, and GetHighlightColor turns a
 * code into a colour using the shared colour-blind setting.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src;

public class RMUtilities
{
    //Entity messages [player only]
    public static void ServerToPlayerSendMessage(EntityPlayer playerIn, string messageIn)
    {
        // These guards return without throwing, so callers need not null-check the player before
        // sending.
        if (playerIn == null) return;

        if (playerIn.World == null) return;

        // Only the server can send chat to a player, so on the client the call does nothing and
        // shared code can call it from either side. messageIn is passed without its domain,
        // because dravolor: is prepended before the lookup.
        if (playerIn.World.Side != EnumAppSide.Server) return;

        (playerIn.Player as IServerPlayer)?.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification);
    }

    //Entity messages [player only] with variables
    public static void ServerToPlayerSendMessage(EntityPlayer playerIn, string messageIn, params object[] varsIn)
    {
        if (playerIn == null) return;

        if (playerIn.World == null) return;

        // This overload keeps the same guards and passes varsIn to Lang.Get as format arguments
        // for placeholders in the translated text. A call with only two arguments binds to the
        // plain overload, which formats nothing.
        if (playerIn.World.Side != EnumAppSide.Server) return;

        (playerIn.Player as IServerPlayer)?.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn, varsIn), EnumChatType.Notification);
    }

    //Summoning time units
    public static string CalculateTime(float currenttimeIn, float maxtimeIn)
    {
        var result = "";

        // The cast truncates toward zero, so a difference of 59.9 becomes 59, and anything under
        // one second becomes 0.
        var seconds = (int)(currenttimeIn - maxtimeIn);

        // TimeSpan splits the total into components, so 3725 seconds gives 1 hour, 2 minutes and 5
        // seconds.
        var lastvalue = TimeSpan.FromSeconds(seconds);

        // The largest nonzero unit sets the layout, with D2 padding each unit to two digits: 3725
        // prints 01h:02m:05s, 90 prints 01m:30s and 7 prints 07s.
        if (lastvalue.Hours > 0)
        {
            result = string.Format("{0:D2}h:{1:D2}m:{2:D2}s", lastvalue.Hours, lastvalue.Minutes, lastvalue.Seconds);
        }
        else if (lastvalue.Minutes > 0)
        {
            result = string.Format("{0:D2}m:{1:D2}s", lastvalue.Minutes, lastvalue.Seconds);
        }
        else
        {
            result = string.Format("{0:D2}s", lastvalue.Seconds);
        }

        // A zero difference would format as 00s, so --- is shown in place of a zero timer.
        if (result == "00s")
        {
            result = "---";
        }

        return result;
    }

    //Summoning percent output
    public static string CalculatePercent(float currenttimeIn, float maxtimeIn)
    {
        // Float division does not throw on zero, so a maxtimeIn of 0 gives infinity or NaN, and
        // that is returned as text. For example, 45 of 60 gives 75.
        var lastvalue = (currenttimeIn / maxtimeIn) * 100f;

        // The float widens to double, and Math.Round rounds halves to even, so 62.5 gives 62 and
        // 63.5 gives 64. The text has no decimal part and no percent sign.
        return Math.Round(lastvalue).ToString();
    }

    //Admin role check
    public static bool IsAdmin(IPlayer player) => player != null && (player as IServerPlayer)?.Role?.Code is "admin" or "suadmin" || (player as IServerPlayer)?.HasPrivilege(Privilege.controlserver) == true;

    //Holiday Drops
    public static void SpawnHolidayDrop(IWorldAccessor world, BlockPos pos, (string item, bool isBlock) selectedDrop)
    {
        // The tuple's flag decides whether the code is looked up as a block or as an item. If the
        // lookup yields null, the method returns without spawning anything, and each drop it does
        // spawn is a stack of one.
        ItemStack stack;

        if (selectedDrop.isBlock)
        {
            var block = world.GetBlock(new AssetLocation(selectedDrop.item));
            if (block == null) return;
            stack = new ItemStack(block, 1);
        }
        else
        {
            var item = world.GetItem(new AssetLocation(selectedDrop.item));
            if (item == null) return;
            stack = new ItemStack(item, 1);
        }

        // Adding 0.5 on each axis places the drop at the centre of the block instead of at its
        // corner.
        world.SpawnItemEntity(stack, new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
    }

    //World Highlight colors
    public static int GetHighlightColor(string blockTypeIn)
    {
        // Arms are tried from top to bottom and the first match wins, so a more specific code must
        // come before any broader code it contains, as elementalcrystals-rust-large does before
        // elementalcrystals. Contains arms match anywhere in the code, while the last four named
        // arms need an exact, case-sensitive match. Every colour uses alpha 180 and goes through
        // ReverseColorBytes, and some arms give the same colour in both modes. A null blockTypeIn
        // throws on the first Contains, and any unmatched code gets the grey default.
        return blockTypeIn switch
        {
            _ when blockTypeIn.Contains("groundstorage") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 0, 114, 178))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 0, 150, 255)),

            _ when blockTypeIn.Contains("enchantedstone-chiseled") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 0, 114, 178))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 0, 150, 255)),

            _ when blockTypeIn.Contains("magicstationobelisk") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 230, 159, 0))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 255, 165, 0)),

            _ when blockTypeIn.Contains("cobblestone") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 128, 128, 128))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 128, 128, 128)),

            _ when blockTypeIn.Contains("magicruneblock") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 255, 255, 255))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 255, 255, 255)),

            _ when blockTypeIn.Contains("runestone") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 0, 158, 115))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 0, 220, 90)),

            _ when blockTypeIn.Contains("magecandle") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 204, 121, 167))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 255, 0, 255)),

            _ when blockTypeIn.Contains("manatorch-neutral") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 86, 180, 233))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 0, 255, 255)),

            _ when blockTypeIn.Contains("manatorch-light") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 240, 228, 66))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 255, 255, 0)),

            _ when blockTypeIn.Contains("manatorch-dark") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 0, 75, 140))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 128, 0, 128)),

            _ when blockTypeIn.Contains("elementalcrystals-rust-large") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 227, 66, 52))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 139, 90, 43)),

            _ when blockTypeIn.Contains("elementalcrystals") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 230, 159, 0))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 255, 165, 0)),

            _ when blockTypeIn.Contains("magicstationancient") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 230, 159, 0))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 255, 165, 0)),

            _ when blockTypeIn.Contains("hay-normal") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 204, 121, 167))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 233, 116, 81)),

            _ when blockTypeIn.Contains("torch-basic-lit") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 86, 180, 233))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 122, 85, 85)),

            _ when blockTypeIn.Equals("portalspace") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 213, 94, 0))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 255, 0, 0)),

            _ when blockTypeIn.Equals("magicframe") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 0, 114, 178))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 0, 150, 255)),

            _ when blockTypeIn.Equals("magicframe-chiseled") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 204, 121, 167))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 255, 0, 255)),

            _ when blockTypeIn.Equals("stairs") =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 230, 159, 0))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 255, 165, 0)),

            _ =>
                DravoLor.config.COLORBLIND_MODE
                    ? ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 70, 70, 70))
                    : ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(180, 70, 70, 70))
        };
    }
}
