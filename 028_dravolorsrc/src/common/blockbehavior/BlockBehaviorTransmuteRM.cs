/*
 * Adds transmutation hints to the info text of a placed block for players whose watched attributes
 * mark magic as unlocked. GetPlacedBlockInfo adds a general transmutable line and an extra line
 * for unstable ancient stations. For a foundry core, it also adds a charge line chosen from the
 * tier of the proto-wand in the active hand. Interaction itself passes through untouched.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.blockbehavior
{
    public class BlockBehaviorTransmuteRM : BlockBehavior
    {
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        protected string CastingToolCurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-name_rm";

        public BlockBehaviorTransmuteRM(Block block) : base(block)
        {

        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling)
        {
            handling = EnumHandling.PassThrough;
            return false;
        }

        public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            StringBuilder sb = new();

            if (forPlayer.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                if (forPlayer.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    sb.AppendLine(Lang.Get("dravolor:blockinfo-transmutable"));

                    // Both substrings are required, so stable ancient stations only get the
                    // general line.
                    if (block.Code.Path.Contains("magicstationancient") && block.Code.Path.Contains("-unstable-"))
                    {
                        sb.AppendLine(Lang.Get("dravolor:blockinfo-transmutableancientartifact"));
                    }

                    // The Empty check runs first and short-circuits, so Itemstack is read only
                    // when the active slot holds something.
                    if (block.Code.Path.Contains("magicstationthaumicfoundry-normal-core-") && !forPlayer.Entity.ActiveHandItemSlot.Empty && forPlayer.Entity.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Contains("toolprotowand-"))
                    {
                        // The tier tests are independent, so each matching tier adds its own line.
                        // The number passed to Lang.Get fills the translation's placeholder: 2, 8
                        // or 32 for tiers 1 to 3.
                        if (forPlayer.Entity.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier1"))
                        {
                            sb.AppendLine(Lang.Get("dravolor:blockinfo-transmutation-chargetransmutation", 2));
                        }

                        if (forPlayer.Entity.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier2"))
                        {
                            sb.AppendLine(Lang.Get("dravolor:blockinfo-transmutation-chargetransmutation", 8));
                        }

                        if (forPlayer.Entity.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Contains("-tier3"))
                        {
                            sb.AppendLine(Lang.Get("dravolor:blockinfo-transmutation-chargetransmutation", 32));
                        }
                    }
                }
            }

            // Empty when magic is locked; otherwise one to three lines.
            return sb.ToString();
        }

        public static string NAME { get; } = "BlockBehaviorTransmuteRM";
    }
}
