/*
 * Gives rift anchor blocks a held-item tooltip and, for players with magic unlocked, a
 * placed-block readout of crystal stability and size chosen by height. The temporal stability
 * system is fetched once in OnLoaded and read in GetPlacedBlockInfo, so that method relies on
 * OnLoaded having run first. Players without the unlock flag see only a single refusal line.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.block
{
    public class BlockRiftAnchorRM : Vintagestory.API.Common.Block
    {
        public static string NAME { get; } = "BlockRiftAnchorRM";

        /// <summary>
        /// Watched-attribute key for the magic unlock flag; a missing key is treated the same as
        /// false.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        private SystemTemporalStability tempStabilitySystem;

        public BlockRiftAnchorRM() : base()
        {
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            tempStabilitySystem = api.ModLoader.GetModSystem<SystemTemporalStability>(true);
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string first = inSlot.Itemstack.Collectible.FirstCodePart();
            string second = inSlot.Itemstack.Collectible.FirstCodePart(1);
            // The lang key is built from the first two code parts plus a -1 suffix, so parts a and
            // b give dravolor:tooltip-block-a-b-1. It is appended before the base info so it
            // heads the tooltip.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + first + "-" + second + "-1"));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            StringBuilder stringBuilder = new StringBuilder();

            
            // Shows the refusal line when the flag is missing or false. TrimEnd removes the
            // trailing newline that AppendLine adds.
            if (!forPlayer.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly)
                || (forPlayer.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly)
                && !forPlayer.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly)))
            {
                stringBuilder.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                return stringBuilder.ToString().TrimEnd();
            }

            // Only rustcrystal variants get the stability lines; other variants of an unlocked
            // player's view return an empty string.
            if (Code.Path.Contains("rustcrystal"))
            {
                //Internal stability & size of crystal.
                string internalStability = Lang.Get("dravolor:tooltip-block-riftanchor-stable");
                string crystalSize = Lang.Get("dravolor:tooltip-block-riftanchor-small");
                // The threshold is 40 percent of sea level, truncated to an int. With a sea level
                // of 110 it is 44, so Y 44 and above reads stable and small, and Y 43 and below
                // reads chaotic and large.
                if (pos.Y >= (int)(api.World.SeaLevel * 0.4f))
                {
                    internalStability = Lang.Get("dravolor:tooltip-block-riftanchor-stable");
                    crystalSize = Lang.Get("dravolor:tooltip-block-riftanchor-small");
                }
                else
                {
                    internalStability = Lang.Get("dravolor:tooltip-block-riftanchor-chaotic");
                    crystalSize = Lang.Get("dravolor:tooltip-block-riftanchor-large");
                }
                ModSystemRifts modRifts = api.ModLoader.GetModSystem<Vintagestory.GameContent.ModSystemRifts>();
                string s_stabilityFlux = tempStabilitySystem.GetTemporalStability(pos).ToString();

                // Each localized word is passed as an argument into a formatting key, so the label
                // text and the value are translated separately.
                stringBuilder.AppendLine(Lang.Get("dravolor:tooltip-block-riftanchor-stability", internalStability));
                stringBuilder.AppendLine(Lang.Get("dravolor:tooltip-block-riftanchor-crystalsize", crystalSize));
            }

            return stringBuilder.ToString().TrimEnd();
        }
    }
}
