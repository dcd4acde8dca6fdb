using System.Linq;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace ProgressionFramework.Quests
{
    internal static class BuiltInObjectiveHandlers
    {
        /// Turn in items. The player must be holding all required items for a step;
        /// if they have enough, the items are consumed and progress advances.
        /// If they're short, nothing happens and the player needs to gather more.
        public sealed class Delivery : IQuestObjectiveHandler
        {
            public void OnObjectiveStarted(IServerPlayer player, Quest quest, QuestObjective objective) { }

            /// Advance delivery progress by as many steps as the player can fulfill at once,
            /// limited by the scarcest required item and capped at remaining progress.
            public bool TryProgress(IServerPlayer player, Quest quest, QuestObjective objective, object eventData)
            {
                // Callers must pass a QuestProgressContext; any other payload throws on this cast.
                var ctx = (QuestProgressContext)eventData;
                int currentProgress = ctx.ObjTree.GetInt("progress", 0);
                int remaining = objective.Required - currentProgress;
                // Already-finished objectives report no progress so the quest is not re-evaluated
                // again.
                if (remaining <= 0) return false;

                // Compute how many steps we can fulfill (limited by the SCARCEST item type,
                // capped at remaining needed).
                int stepsPossible = int.MaxValue;
                foreach (var req in objective.Items)
                {
                    // Zero or negative quantities are skipped both here and when consuming, so
                    // they never limit steps.
                    if (req.Quantity <= 0) continue;
                    // Worked example: requirements 2 of A and 3 of B with 7 A and 7 B held give
                    // min(3, 2) = 2 steps.
                    int avail = ctx.CountReq(player, req);
                    int steps = avail / req.Quantity;
                    if (steps < stepsPossible) stepsPossible = steps;
                }
                // If every requirement was skipped, stepsPossible stays int.MaxValue and the cap
                // makes it the remaining count.
                int stepsToTurnIn = System.Math.Min(stepsPossible, remaining);
                if (stepsToTurnIn <= 0)
                {
                    ctx.Api.Logger.Notification(
                        "[Quest] TryDeliver: {0} missing items for '{1}/{2}'",
                        player.PlayerName, quest.Code, objective.Code);
                    return false;
                }

                // Consume req.Quantity items per step, repeated for the whole bulk.
                foreach (var req in objective.Items)
                {
                    // Taking happens only after every requirement was counted, so a short player
                    // loses nothing.
                    ctx.TakeReq(player, req, req.Quantity * stepsToTurnIn);
                }

                int newProgress = currentProgress + stepsToTurnIn;
                ctx.ObjTree.SetInt("progress", newProgress);
                ctx.Api.Logger.Notification(
                    "[Quest] TryDeliver: {0} turned in {1}x '{2}/{3}' ({4}/{5})",
                    player.PlayerName, stepsToTurnIn, quest.Code, objective.Code, newProgress, objective.Required);
                return true;
            }
        }

        /// Generic kill counter. On StartObjective, stamp the current world kill count
        /// as a baseline; on Progress, compute baselineDelta into per-objective progress
        /// (only updated when the value has CHANGED, so persistence doesn't spam dirty).
        public sealed class Kill : IQuestObjectiveHandler
        {
            public void OnObjectiveStarted(IServerPlayer player, Quest quest, QuestObjective objective)
            {
                if (string.IsNullOrEmpty(objective.Pattern)) return;
                var qs = player.Entity.Api.ModLoader.GetModSystem<QuestSystem>(true);
                // Storing the current count means kills made before the objective started never
                // count toward it.
                int baseline = qs.GetKillCount(objective.Pattern);
                var tree = qs.GetOrAddObjectiveTreePublic(player, quest, objective.Code);
                tree.SetInt("baseline", baseline);
                tree.SetInt("progress", 0);
            }

            public bool TryProgress(IServerPlayer player, Quest quest, QuestObjective objective, object eventData)
            {
                var ctx = (QuestProgressContext)eventData;
                if (string.IsNullOrEmpty(objective.Pattern)) return false;
                var qs = player.Entity.Api.ModLoader.GetModSystem<QuestSystem>(true);
                int baseline = ctx.ObjTree.GetInt("baseline", 0);
                int current = qs.GetKillCount(objective.Pattern);
                // Clamped to 0..Required; with baseline 10, current 14 and Required 3 this gives
                // 3.
                int newProgress = System.Math.Min(objective.Required, System.Math.Max(0, current - baseline));
                int oldProgress = ctx.ObjTree.GetInt("progress", 0);
                bool changed = (newProgress != oldProgress);
                // An unchanged value still reports true once Required is reached, so the quest
                // system can re-check completion.
                if (!changed && newProgress < objective.Required) return false;
                if (changed)
                {
                    ctx.ObjTree.SetInt("progress", newProgress);
                    ctx.Api.Logger.Notification(
                        "[Quest] Kill: {0} progress {1}/{2} (pattern {3})",
                        player.PlayerName, newProgress, objective.Required, objective.Pattern);
                }
                return true;
            }
        }
    }
}
