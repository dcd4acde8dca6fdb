/*
 * Builds the held and placed tooltips for rift anchor blocks and hides their content from players
 * whose magic-unlocked watched attribute is missing or false. The held tooltip adds, on the client
 * only, a localized line keyed by the item's first two code parts, then the base tooltip. For
 * codes containing "rustcrystal", the placed tooltip labels the spot stable with a small crystal
 * or chaotic with a large one, depending on depth relative to sea level. OnLoaded caches the
 * temporal stability system that is read while building the placed text.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.block;

#nullable disable

public class BlockRiftAnchorRM : Block
{
    // Mana Blocks.
    #region Mana Blocks.

    public static string NAME { get; } = "BlockRiftAnchorRM";

    // ----


    #region MagicalTrait Vars
    private SystemTemporalStability tempStabilitySystem;

    /// <summary>
    /// Watched-attribute key read by GetPlacedBlockInfo; GetHeldItemInfo repeats the same key as a
    /// literal, so both must change together.
    /// </summary>
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
    #endregion // MagicalTrait Vars.
    #endregion // Mana Blocks.

    public BlockRiftAnchorRM() : base()
    {
    }



    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        this.tempStabilitySystem = api.ModLoader.GetModSystem<SystemTemporalStability>();
    }



    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string first = inSlot.Itemstack.Collectible.FirstCodePart();
        string second = inSlot.Itemstack.Collectible.FirstCodePart(1);


        // On the server nothing is added here, and only the base tooltip appears.
        if (api.World.Side.IsClient())
        {
            ICoreClientAPI capi = this.api as ICoreClientAPI;
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                // The key is built from the first two code parts plus "-1", so a stack whose code
                // is "x-y-z" looks up "dravolor:tooltip-block-x-y-1".
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + first + "-" + second + "-1"));
                dsc.AppendLine(Lang.Get("")); // This is an empty line, so it is the seperator.
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
        }


        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
    {
        StringBuilder dsc = new StringBuilder();



        // A missing attribute and a false attribute both count as locked; only an attribute that
        // is present and true reaches the rift details.
        if
        ( //Check if magic is unlocked.
            (
                !forPlayer.Entity.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly)
            ) ||
            (
                (
                 forPlayer.Entity.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly)
                ) && (
                     !forPlayer.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly)
                )
            )
        )
        {
            // player without unlock is a non magic person.
            dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            // TrimEnd strips the newline that AppendLine added, so the tooltip ends without a
            // blank line.
            return dsc.ToString().TrimEnd();
        }


        // Only codes containing rustcrystal get details; other anchors return an empty string once
        // the unlock check passes.
        if (Code.Path.Contains("rustcrystal"))
        {
            // shared variables for client and server side.

            // Temporal stability.
            ModSystemRifts modSystemRifts = api.ModLoader.GetModSystem<ModSystemRifts>();

            // Rift stability string.
            string stringStability = Lang.Get("dravolor:tooltip-block-riftanchor-stable");
            // Rift crystal string.
            string stringCrystal = Lang.Get("dravolor:tooltip-block-riftanchor-small");




            // then translate those into strings.
            if (pos.Y >= (int)(api.World.SeaLevel * 0.4f))
            {
                stringStability = Lang.Get("dravolor:tooltip-block-riftanchor-stable");
                stringCrystal = Lang.Get("dravolor:tooltip-block-riftanchor-small");
            }
            else
            {
                // Reached when Y is below sea level times 0.4, truncated to an int. With sea level
                // 110 the cut-off is 44, so Y 43 lands here while Y 44 takes the stable branch.
                stringStability = Lang.Get("dravolor:tooltip-block-riftanchor-chaotic");
                stringCrystal = Lang.Get("dravolor:tooltip-block-riftanchor-large");
            }


            // poll the current rift stability.
            string stability = this.tempStabilitySystem.GetTemporalStability(pos).ToString();

            // append user string to result.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftanchor-stability", stringStability));
            // The stability line comes first, then the crystal size; each template takes the
            // translated word as its argument.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-riftanchor-crystalsize", stringCrystal));
        }

        return dsc.ToString().TrimEnd();
    }
}
