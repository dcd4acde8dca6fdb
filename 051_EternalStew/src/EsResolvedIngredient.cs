/*
 * Holds the outcome of classifying one ingredient. AcceptedMatch builds an accepted result
 * carrying a category and visual token, and Rejected builds one with only a reason and an optional
 * rule and source. The private setters mean values are assigned only inside the class, through
 * these two factories.
 */
using Vintagestory.API.Common;

namespace EternalStew
{
    public class EsResolvedIngredient
    {
        public bool Accepted { get; private set; }
        public string ReasonCode { get; private set; }
        public string BroadCategory { get; private set; }
        public string VisualToken { get; private set; }
        public string MatchedRuleId { get; private set; }
        public string MatchedSource { get; private set; }

        /// <summary>
        /// A Rejected result has no visual because it leaves VisualToken null. An accepted one has
        /// a visual only when a non-blank token was passed.
        /// </summary>
        public bool HasVisual => !string.IsNullOrWhiteSpace(VisualToken);

        public static EsResolvedIngredient AcceptedMatch(
            string reasonCode,
            string broadCategory,
            string visualToken,
            string matchedRuleId,
            string matchedSource)
        {
            return new EsResolvedIngredient
            {
                Accepted = true,
                ReasonCode = reasonCode,
                BroadCategory = broadCategory,
                VisualToken = visualToken,
                MatchedRuleId = matchedRuleId,
                MatchedSource = matchedSource
            };
        }

        public static EsResolvedIngredient Rejected(string reasonCode, string matchedRuleId = null, string matchedSource = null)
        {
            return new EsResolvedIngredient
            {
                Accepted = false,
                ReasonCode = reasonCode,
                MatchedRuleId = matchedRuleId,
                MatchedSource = matchedSource
            };
        }
    }
}
