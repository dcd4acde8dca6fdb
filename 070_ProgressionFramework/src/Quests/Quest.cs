/*
 * Plain data shapes for quests, with no logic of their own. A Quest holds prerequisites,
 * objectives and rewards, and each QuestObjective holds item requirements and its own rewards.
 * QuestReward gathers the fields for several reward kinds in one class: an item, training XP, a
 * variable change, a threshold, and stock or price ranges. Lists start empty rather than null, and
 * most strings start empty or null.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Vintagestory.API.Datastructures;

namespace ProgressionFramework.Quests
{
    public class QuestItemRequirement
    {
        public string Item { get; set; } = "";
        public int Quantity { get; set; } = 1;
        public List<string> Alternates { get; set; } = new List<string>();
    }

    public class QuestObjective
    {
        public string Code { get; set; } = "";
        /// <summary>
        /// Type defaults to "delivery" and Required to 1 when they are not given.
        /// </summary>
        public string Type { get; set; } = "delivery";
        public string? Title { get; set; }
        public string? Pattern { get; set; }
        public List<QuestItemRequirement> Items { get; set; } = new List<QuestItemRequirement>();
        public int Required { get; set; } = 1;
        public List<QuestReward> Rewards { get; set; } = new List<QuestReward>();
    }

    public class QuestReward
    {
        public string? ItemCode { get; set; }
        public string? ItemType { get; set; }
        public string Type { get; set; } = "";
        public int Stacksize { get; set; } = 1;
        public JObject? Attributes { get; set; }

        /// <summary>
        /// The stock and price fields default to an average of 1 with a variance of 0.
        /// </summary>
        public float StockVar { get; set; } = 0;
        public float StockAvg { get; set; } = 1;
        public float PriceVar { get; set; } = 0;
        public float PriceAvg { get; set; } = 1;

        /// <summary>
        /// Award training experience to triggering player.
        /// </summary>
        public string? Training { get; set; } = null;
        public float Xp { get; set; } = 0;

        /// <summary>
        /// Adjust named variable.
        /// </summary>
        public string? VariableName { get; set; } = null;
        public int Amount { get; set; } = 1;

        /// <summary>
        /// The threshold pair defaults to 0 and null, and VariableScope to null.
        /// </summary>
        public int ThresholdValue { get; set; } = 0;
        public string? ThresholdVariable { get; set; } = null;

        public string? VariableScope { get; set; } = null;
    }

    public class Quest
    {
        public string Code { get; set; } = "";
        /// <summary>
        /// Scope has no initializer, so it takes the enum's default value.
        /// </summary>
        public QuestScope Scope { get; set; }
        public string Npc { get; set; } = "";
        public bool AutoEnable { get; set; } = true;
        public List<string> Prerequisites { get; set; } = new List<string>();
        /// <summary>Optional language key for the quest's display title.</summary>
        public string? TitleLangKey { get; set; } = null;
        /// <summary>Optional language key for the longer description copy.</summary>
        public string? DescriptionLangKey { get; set; } = null;
        /// <summary>
        /// This is nullable with a null default, unlike the other counts here, so an unset value
        /// can be told apart from 0.
        /// </summary>
        public int? RequiredObjectiveCount { get; set; } = null;
        public string? GroupLangKey { get; set; } = null;
        public List<QuestObjective> Objectives { get; set; } = new List<QuestObjective>();
        public List<QuestReward> Rewards { get; set; } = new List<QuestReward>();
    }
}
