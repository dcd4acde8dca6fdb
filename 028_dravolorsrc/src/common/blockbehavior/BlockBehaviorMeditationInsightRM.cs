/*
 * Adds a research hint to the info text shown for a placed block. It only does so when the viewing
 * player's watched attributes mark magic as unlocked. In that case GetPlacedBlockInfo maps the
 * block's code path to one expected research trait name through a chain of substring tests. It
 * returns a localized "researchable" line when the player's researched-trait array does not hold
 * that name. The behavior stores no state of its own: every answer comes from the block code and
 * the asking player's attributes, and the interact hook only passes through.
 */
using dravolor.src.system.enums;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace dravolor.src.common.blockbehavior
{
    /// <summary>
    /// Holds nothing beyond the host block. Each info call reads only the asking player's entity
    /// and the block code, so two players looking at the same block can get different text.
    /// </summary>
    public class BlockBehaviorMeditationInsightRM : BlockBehavior
    {
        /// <summary>
        /// Watched-attribute key for the magic-unlocked flag. The info text requires both that the
        /// key exists and that its bool value is true.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        protected string CastingToolCurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-name_rm";

        /// <summary>
        /// Only binds the behavior to its host block. No properties or attributes are read here.
        /// </summary>
        public BlockBehaviorMeditationInsightRM(Block block) : base(block)
        {

        }

        /// <summary>
        /// Contributes nothing to interaction: handling stays PassThrough and false is returned, so
        /// the block and its other behaviors decide what the interaction does.
        /// </summary>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling)
        {
            handling = EnumHandling.PassThrough;
            return false;
        }

        /// <summary>
        /// Builds the hint for one player looking at one block. World and position are never read,
        /// so every placed copy of the same block code gives the same text to the same player. Any
        /// failed gate below yields an empty string.
        /// </summary>
        public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            // Stays empty unless the final check appends its single line, so the result is either
            // empty or one line.
            StringBuilder sb = new();

            // HasAttribute is checked first, so a player who lacks the key entirely is skipped
            // rather than read through the getter's default.
            if (forPlayer.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                // The key can exist with false, for example before unlocking; that case also falls
                // through to the empty result.
                if (forPlayer.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    // Trait names the player has already researched. GetStringArray gives null
                    // when the attribute is absent, and that case is handled at the end, before
                    // any lookup.
                    var researched = forPlayer.Entity.WatchedAttributes.GetStringArray("extraResearchedMaxManaTraits");
                    // Fallback for a path that no test below matches, so an unrecognized block is
                    // judged against the riftbloom trait. Every later match overwrites this value,
                    // and none of the tests stop the chain.
                    var expected = EMagicalTraits.researchriftbloom.ToString();

                    // Within each ancient-station family the number is taken from plain Contains
                    // tests on the whole path, not by parsing. The tests run in ascending order
                    // and never break early, so the last match wins. For a path holding "-12", the
                    // "-1" test sets trait 1 and the "-12" test then replaces it with trait 12.
                    if (block.Code.Path.Contains("magicstationancientmonolith-"))
                    {
                        // Also true for paths holding -10 through -16, because each of those
                        // contains "-1". The later tests correct the value, so this order has to
                        // be kept.
                        if (block.Code.Path.Contains("-1"))
                        {
                            expected = EMagicalTraits.researchancientmonolith1.ToString();
                        }
                        // "-2" is not a substring of "-12", so for twelve only the "-1" and "-12"
                        // tests fire. New numbers must go after any shorter number they contain.
                        if (block.Code.Path.Contains("-2"))
                        {
                            expected = EMagicalTraits.researchancientmonolith2.ToString();
                        }
                        if (block.Code.Path.Contains("-3"))
                        {
                            expected = EMagicalTraits.researchancientmonolith3.ToString();
                        }
                        if (block.Code.Path.Contains("-4"))
                        {
                            expected = EMagicalTraits.researchancientmonolith4.ToString();
                        }
                        if (block.Code.Path.Contains("-5"))
                        {
                            expected = EMagicalTraits.researchancientmonolith5.ToString();
                        }
                        if (block.Code.Path.Contains("-6"))
                        {
                            expected = EMagicalTraits.researchancientmonolith6.ToString();
                        }
                        if (block.Code.Path.Contains("-7"))
                        {
                            expected = EMagicalTraits.researchancientmonolith7.ToString();
                        }
                        if (block.Code.Path.Contains("-8"))
                        {
                            expected = EMagicalTraits.researchancientmonolith8.ToString();
                        }
                        if (block.Code.Path.Contains("-9"))
                        {
                            expected = EMagicalTraits.researchancientmonolith9.ToString();
                        }
                        // Example: for a path holding "-10", the "-1" test above set monolith
                        // trait 1. This test replaces it with trait 10, and "-11" through "-16" do
                        // not match.
                        if (block.Code.Path.Contains("-10"))
                        {
                            expected = EMagicalTraits.researchancientmonolith10.ToString();
                        }
                        if (block.Code.Path.Contains("-11"))
                        {
                            expected = EMagicalTraits.researchancientmonolith11.ToString();
                        }
                        if (block.Code.Path.Contains("-12"))
                        {
                            expected = EMagicalTraits.researchancientmonolith12.ToString();
                        }
                        if (block.Code.Path.Contains("-13"))
                        {
                            expected = EMagicalTraits.researchancientmonolith13.ToString();
                        }
                        if (block.Code.Path.Contains("-14"))
                        {
                            expected = EMagicalTraits.researchancientmonolith14.ToString();
                        }
                        if (block.Code.Path.Contains("-15"))
                        {
                            expected = EMagicalTraits.researchancientmonolith15.ToString();
                        }
                        if (block.Code.Path.Contains("-16"))
                        {
                            // Highest number in the family, so no later test in this group can
                            // overwrite it. The category tests further down still can.
                            expected = EMagicalTraits.researchancientmonolith16.ToString();
                        }
                    }

                    // Same ascending scheme as the monolith group, using spire traits. Because
                    // this group runs later, a path naming both families would end with the spire
                    // value.
                    if (block.Code.Path.Contains("magicstationancientspire-"))
                    {
                        // As with monoliths, this fires for -10 to -16 as well and is overwritten
                        // by their own tests below.
                        if (block.Code.Path.Contains("-1"))
                        {
                            expected = EMagicalTraits.researchancientspire1.ToString();
                        }
                        if (block.Code.Path.Contains("-2"))
                        {
                            expected = EMagicalTraits.researchancientspire2.ToString();
                        }
                        if (block.Code.Path.Contains("-3"))
                        {
                            expected = EMagicalTraits.researchancientspire3.ToString();
                        }
                        if (block.Code.Path.Contains("-4"))
                        {
                            expected = EMagicalTraits.researchancientspire4.ToString();
                        }
                        if (block.Code.Path.Contains("-5"))
                        {
                            expected = EMagicalTraits.researchancientspire5.ToString();
                        }
                        if (block.Code.Path.Contains("-6"))
                        {
                            expected = EMagicalTraits.researchancientspire6.ToString();
                        }
                        if (block.Code.Path.Contains("-7"))
                        {
                            expected = EMagicalTraits.researchancientspire7.ToString();
                        }
                        if (block.Code.Path.Contains("-8"))
                        {
                            expected = EMagicalTraits.researchancientspire8.ToString();
                        }
                        if (block.Code.Path.Contains("-9"))
                        {
                            expected = EMagicalTraits.researchancientspire9.ToString();
                        }
                        // Example: a spire path holding "-13" passes through trait 1 and then
                        // settles on trait 13, which is the last match.
                        if (block.Code.Path.Contains("-10"))
                        {
                            expected = EMagicalTraits.researchancientspire10.ToString();
                        }
                        if (block.Code.Path.Contains("-11"))
                        {
                            expected = EMagicalTraits.researchancientspire11.ToString();
                        }
                        if (block.Code.Path.Contains("-12"))
                        {
                            expected = EMagicalTraits.researchancientspire12.ToString();
                        }
                        if (block.Code.Path.Contains("-13"))
                        {
                            expected = EMagicalTraits.researchancientspire13.ToString();
                        }
                        if (block.Code.Path.Contains("-14"))
                        {
                            expected = EMagicalTraits.researchancientspire14.ToString();
                        }
                        if (block.Code.Path.Contains("-15"))
                        {
                            expected = EMagicalTraits.researchancientspire15.ToString();
                        }
                        if (block.Code.Path.Contains("-16"))
                        {
                            expected = EMagicalTraits.researchancientspire16.ToString();
                        }
                    }

                    // Marker group, with the same substring order and override rules as the two
                    // groups before it.
                    if (block.Code.Path.Contains("magicstationancientmarker-"))
                    {
                        if (block.Code.Path.Contains("-1"))
                        {
                            expected = EMagicalTraits.researchancientmarker1.ToString();
                        }
                        if (block.Code.Path.Contains("-2"))
                        {
                            expected = EMagicalTraits.researchancientmarker2.ToString();
                        }
                        if (block.Code.Path.Contains("-3"))
                        {
                            expected = EMagicalTraits.researchancientmarker3.ToString();
                        }
                        if (block.Code.Path.Contains("-4"))
                        {
                            expected = EMagicalTraits.researchancientmarker4.ToString();
                        }
                        if (block.Code.Path.Contains("-5"))
                        {
                            expected = EMagicalTraits.researchancientmarker5.ToString();
                        }
                        if (block.Code.Path.Contains("-6"))
                        {
                            expected = EMagicalTraits.researchancientmarker6.ToString();
                        }
                        if (block.Code.Path.Contains("-7"))
                        {
                            expected = EMagicalTraits.researchancientmarker7.ToString();
                        }
                        if (block.Code.Path.Contains("-8"))
                        {
                            expected = EMagicalTraits.researchancientmarker8.ToString();
                        }
                        if (block.Code.Path.Contains("-9"))
                        {
                            expected = EMagicalTraits.researchancientmarker9.ToString();
                        }
                        if (block.Code.Path.Contains("-10"))
                        {
                            expected = EMagicalTraits.researchancientmarker10.ToString();
                        }
                        if (block.Code.Path.Contains("-11"))
                        {
                            expected = EMagicalTraits.researchancientmarker11.ToString();
                        }
                        if (block.Code.Path.Contains("-12"))
                        {
                            expected = EMagicalTraits.researchancientmarker12.ToString();
                        }
                        if (block.Code.Path.Contains("-13"))
                        {
                            expected = EMagicalTraits.researchancientmarker13.ToString();
                        }
                        if (block.Code.Path.Contains("-14"))
                        {
                            expected = EMagicalTraits.researchancientmarker14.ToString();
                        }
                        if (block.Code.Path.Contains("-15"))
                        {
                            expected = EMagicalTraits.researchancientmarker15.ToString();
                        }
                        if (block.Code.Path.Contains("-16"))
                        {
                            expected = EMagicalTraits.researchancientmarker16.ToString();
                        }
                    }

                    // Pylon group, the last numbered family. A pylon path is resolved here unless
                    // a category test below also matches it.
                    if (block.Code.Path.Contains("magicstationancientpylon-"))
                    {
                        if (block.Code.Path.Contains("-1"))
                        {
                            expected = EMagicalTraits.researchancientpylon1.ToString();
                        }
                        if (block.Code.Path.Contains("-2"))
                        {
                            expected = EMagicalTraits.researchancientpylon2.ToString();
                        }
                        if (block.Code.Path.Contains("-3"))
                        {
                            expected = EMagicalTraits.researchancientpylon3.ToString();
                        }
                        if (block.Code.Path.Contains("-4"))
                        {
                            expected = EMagicalTraits.researchancientpylon4.ToString();
                        }
                        if (block.Code.Path.Contains("-5"))
                        {
                            expected = EMagicalTraits.researchancientpylon5.ToString();
                        }
                        if (block.Code.Path.Contains("-6"))
                        {
                            expected = EMagicalTraits.researchancientpylon6.ToString();
                        }
                        if (block.Code.Path.Contains("-7"))
                        {
                            expected = EMagicalTraits.researchancientpylon7.ToString();
                        }
                        if (block.Code.Path.Contains("-8"))
                        {
                            expected = EMagicalTraits.researchancientpylon8.ToString();
                        }
                        if (block.Code.Path.Contains("-9"))
                        {
                            expected = EMagicalTraits.researchancientpylon9.ToString();
                        }
                        if (block.Code.Path.Contains("-10"))
                        {
                            expected = EMagicalTraits.researchancientpylon10.ToString();
                        }
                        if (block.Code.Path.Contains("-11"))
                        {
                            expected = EMagicalTraits.researchancientpylon11.ToString();
                        }
                        if (block.Code.Path.Contains("-12"))
                        {
                            expected = EMagicalTraits.researchancientpylon12.ToString();
                        }
                        if (block.Code.Path.Contains("-13"))
                        {
                            expected = EMagicalTraits.researchancientpylon13.ToString();
                        }
                        if (block.Code.Path.Contains("-14"))
                        {
                            expected = EMagicalTraits.researchancientpylon14.ToString();
                        }
                        if (block.Code.Path.Contains("-15"))
                        {
                            expected = EMagicalTraits.researchancientpylon15.ToString();
                        }
                        if (block.Code.Path.Contains("-16"))
                        {
                            expected = EMagicalTraits.researchancientpylon16.ToString();
                        }
                    }

                    // From here on, each category maps one substring to one trait. The tests are
                    // independent and not ordered by specificity, so a path matching several
                    // substrings keeps the trait tested last.
                    if (block.Code.Path.Contains("riftbloom-permanent-3-"))
                    {
                        expected = EMagicalTraits.researchriftbloom.ToString();
                    }

                    // Size is part of the matched text, so small and large crystals of the same
                    // element resolve to different traits. Each element has its own test.
                    if (block.Code.Path.Contains("elementalcrystals-fire-small-"))
                    {
                        expected = EMagicalTraits.researchsmallcrystalfire.ToString();
                    }

                    if (block.Code.Path.Contains("elementalcrystals-water-small-"))
                    {
                        expected = EMagicalTraits.researchsmallcrystalwater.ToString();
                    }

                    if (block.Code.Path.Contains("elementalcrystals-wind-small-"))
                    {
                        expected = EMagicalTraits.researchsmallcrystalwind.ToString();
                    }

                    if (block.Code.Path.Contains("elementalcrystals-earth-small-"))
                    {
                        expected = EMagicalTraits.researchsmallcrystalearth.ToString();
                    }

                    if (block.Code.Path.Contains("elementalcrystals-lightning-small-"))
                    {
                        expected = EMagicalTraits.researchsmallcrystallightning.ToString();
                    }

                    if (block.Code.Path.Contains("elementalcrystals-frost-small-"))
                    {
                        expected = EMagicalTraits.researchsmallcrystalfrost.ToString();
                    }

                    if (block.Code.Path.Contains("elementalcrystals-nature-small-"))
                    {
                        expected = EMagicalTraits.researchsmallcrystalnature.ToString();
                    }

                    if (block.Code.Path.Contains("elementalcrystals-arcane-small-"))
                    {
                        expected = EMagicalTraits.researchsmallcrystalarcane.ToString();
                    }

                    // Matches "enchantedstone-" anywhere in the path, so variant suffixes after
                    // the hyphen all map to the same trait.
                    if (block.Code.Path.Contains("enchantedstone-"))
                    {
                        expected = EMagicalTraits.researchenchantedstone.ToString();
                    }

                    // The single-trait stations use their name plus a hyphen, so every variant of
                    // a station shares one research trait.
                    if (block.Code.Path.Contains("magicstationobelisk-"))
                    {
                        expected = EMagicalTraits.researchobelisk.ToString();
                    }

                    if (block.Code.Path.Contains("magicstationcelestialprism-"))
                    {
                        expected = EMagicalTraits.researchcelestialprism.ToString();
                    }

                    if (block.Code.Path.Contains("magicstationdevouringvoid-"))
                    {
                        expected = EMagicalTraits.researchdevouringvoid.ToString();
                    }

                    // Runestone tiers are told apart by the word after "runestone-", with no
                    // trailing hyphen. Any longer path containing "runestone-basic" matches too.
                    if (block.Code.Path.Contains("runestone-basic"))
                    {
                        expected = EMagicalTraits.researchbasicrunestone.ToString();
                    }

                    // Tested without a hyphen, so any path containing "utilityblock" maps here
                    // regardless of what surrounds it.
                    if (block.Code.Path.Contains("utilityblock"))
                    {
                        expected = EMagicalTraits.researchutilityblock.ToString();
                    }

                    if (block.Code.Path.Contains("magicstationthaumicfoundry-"))
                    {
                        expected = EMagicalTraits.researchthaumicfoundry.ToString();
                    }

                    if (block.Code.Path.Contains("magicstationarclightfurnace-"))
                    {
                        expected = EMagicalTraits.researcharclightfurnace.ToString();
                    }

                    // Materials follow the same name-plus-hyphen pattern. The ones tested later in
                    // the chain win if a path happens to contain two of them.
                    if (block.Code.Path.Contains("xegonite-"))
                    {
                        expected = EMagicalTraits.researchxegonite.ToString();
                    }

                    if (block.Code.Path.Contains("astralith-"))
                    {
                        expected = EMagicalTraits.researchastralith.ToString();
                    }

                    if (block.Code.Path.Contains("netherite-"))
                    {
                        expected = EMagicalTraits.researchnetherite.ToString();
                    }

                    // Advanced, mastercraft, moonstone and bloodstone runestones each map to a
                    // separate trait. They are matched the same way as the basic tier.
                    if (block.Code.Path.Contains("runestone-advanced"))
                    {
                        expected = EMagicalTraits.researchadvancedrunestone.ToString();
                    }

                    if (block.Code.Path.Contains("magicstationmagitrix-"))
                    {
                        expected = EMagicalTraits.researchmagitrix.ToString();
                    }

                    if (block.Code.Path.Contains("runestone-mastercraft"))
                    {
                        expected = EMagicalTraits.researchmastercraftrunestone.ToString();
                    }

                    // Large crystals come after the small ones in the chain. A path holding only
                    // "-large-" never matches a small-crystal test, because the size is part of
                    // each tested substring.
                    if (block.Code.Path.Contains("elementalcrystals-fire-large-"))
                    {
                        expected = EMagicalTraits.researchlargecrystalfire.ToString();
                    }

                    if (block.Code.Path.Contains("elementalcrystals-water-large-"))
                    {
                        expected = EMagicalTraits.researchlargecrystalwater.ToString();
                    }

                    if (block.Code.Path.Contains("elementalcrystals-wind-large-"))
                    {
                        expected = EMagicalTraits.researchlargecrystalwind.ToString();
                    }

                    if (block.Code.Path.Contains("elementalcrystals-earth-large-"))
                    {
                        expected = EMagicalTraits.researchlargecrystalearth.ToString();
                    }

                    if (block.Code.Path.Contains("elementalcrystals-lightning-large-"))
                    {
                        expected = EMagicalTraits.researchlargecrystallightning.ToString();
                    }

                    if (block.Code.Path.Contains("elementalcrystals-frost-large-"))
                    {
                        expected = EMagicalTraits.researchlargecrystalfrost.ToString();
                    }

                    if (block.Code.Path.Contains("elementalcrystals-nature-large-"))
                    {
                        expected = EMagicalTraits.researchlargecrystalnature.ToString();
                    }

                    if (block.Code.Path.Contains("elementalcrystals-arcane-large-"))
                    {
                        expected = EMagicalTraits.researchlargecrystalarcane.ToString();
                    }

                    // Eldrathium and abysium follow the same pattern as the earlier materials.
                    if (block.Code.Path.Contains("eldrathium-"))
                    {
                        expected = EMagicalTraits.researcheldrathium.ToString();
                    }

                    if (block.Code.Path.Contains("abysium-"))
                    {
                        expected = EMagicalTraits.researchabysium.ToString();
                    }

                    if (block.Code.Path.Contains("runestone-moonstone"))
                    {
                        expected = EMagicalTraits.researchmoonstone.ToString();
                    }

                    // Last test in the chain, so a path containing "runestone-bloodstone" resolves
                    // to this trait whatever else matched before.
                    if (block.Code.Path.Contains("runestone-bloodstone"))
                    {
                        expected = EMagicalTraits.researchbloodstone.ToString();
                    }

                    // With no researched array the method returns the still-empty builder. A
                    // player without the attribute therefore sees no hint, while one whose array
                    // exists but lacks the trait does see it.
                    if (researched == null)
                    {
                        return sb.ToString();
                    }
                    else
                    {
                        // The hint appears only when the resolved trait name is absent from the
                        // array. Example: with an array holding only researchancientspire3, a
                        // spire "-3" block shows nothing, but a spire "-4" block shows the line.
                        if (!researched.Contains(expected))
                        {
                            // Text comes from the mod's language entry. AppendLine ends it with a
                            // newline.
                            sb.AppendLine(Lang.Get("dravolor:blockinfo-researchable"));
                        }
                    }
                }
            }

            // Reached with an empty string when the key is missing or magic is locked, otherwise
            // with zero or one line.
            return sb.ToString();
        }

        /// <summary>
        /// Static copy of the class name as a string, readable without an instance.
        /// </summary>
        public static string NAME { get; } = "BlockBehaviorMeditationInsightRM";
    }
}
