/*
 * Turns quest rewards into in-game effects through nested handler classes that each implement
 * Grant. GiveItem resolves an item stack and hands it straight to the player. The other three
 * handlers pack reward fields into a JSON object and forward it, under a fixed trigger name, to
 * the NPC's dialogue trigger pipeline through the shared DispatchToTrader helper. The handlers
 * keep no state, so each Grant call stands alone.
 */
using Newtonsoft.Json.Linq;
using ProgressionFramework.Trading;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace ProgressionFramework.Quests;

/// <summary>
/// Concrete <see cref="IQuestRewardHandler"/> implementations.
/// Each type corresponds to one well-known reward <c>type:</c>
/// string from quest data.  Third parties can author additional
/// handlers without modifying this file.
/// </summary>
internal static class BuiltInRewardHandlers
{
    // Dispatch a role-action reward by invoking the trader's
    // dialogue trigger pipeline on the NPC entity.  This class is
    // only the conduit.  Non-trader NPCs silently drop the reward.
    static void DispatchToTrader(
        Entity npc,
        EntityAgent triggeringEntity,
        string trigger, JsonObject data)
    {
        // A null NPC also fails this pattern match, so the reward is dropped rather than throwing.
        if (npc is not EntityEvolvingTrader trader) return;

        trader.InvokeDialogTrigger(triggeringEntity, trigger, data);
    }

    /// <summary>
    /// Fallback order: the player's inventory first, then a dropped entity at the NPC's position if
    /// the inventory refuses the stack.
    /// </summary>
    static void GiveItemDirect(
        QuestReward reward, IServerPlayer player,
        Entity npc, ICoreAPI api)
    {
        // A reward with no item code grants nothing and logs nothing.
        if (reward.ItemCode is null) return;
        // Any ItemType other than "block", null included, resolves as an item. A stack size of 0
        // or less becomes 1.
        var stack = new JsonItemStack
        {
            Code  = new AssetLocation(reward.ItemCode),
            Type  = reward.ItemType == "block"
                  ? EnumItemClass.Block : EnumItemClass.Item,
            StackSize = reward.Stacksize > 0 ? reward.Stacksize : 1,
            Attributes = reward.Attributes is not null
                       ? new JsonObject(reward.Attributes) : null,
        };
        // An unknown code stops here with a warning, so nothing is spawned.
        if (!stack.Resolve(api.World, "quest giveItem reward"))
        {
            api.Logger.Warning(
                "[Quest] giveItem could not resolve '{0}'", reward.ItemCode);
            return;
        }
        var is_ = stack.ResolvedItemstack;
        // If the player's inventory cannot take the stack, it is dropped in the world at the NPC's
        // position.
        if (!player.Entity.TryGiveItemStack(is_))
            api.World.SpawnItemEntity(is_, npc.Pos.XYZ);
    }

    // Data table keys preserved verbatim — downstream trigger
    // effects read "code", "type", "stacksize", "stock": {avg,var},
    // "price": {avg,var}.
    static JsonObject BuildShopTriggerData(QuestReward reward)
    {
        // Stacksize is passed through as is, without the fallback to 1 that GiveItemDirect
        // applies. Only type gets a default, "item".
        var data = new JObject
        {
            ["code"]      = reward.ItemCode,
            ["type"]      = reward.ItemType ?? "item",
            ["stacksize"] = reward.Stacksize,
            ["stock"]     = new JObject
            {
                ["avg"] = reward.StockAvg,
                ["var"] = reward.StockVar,
            },
            ["price"]     = new JObject
            {
                ["avg"] = reward.PriceAvg,
                ["var"] = reward.PriceVar,
            },
        };
        // The key is left out entirely when there are no attributes, rather than written as null.
        if (reward.Attributes is not null)
            data["attributes"] = reward.Attributes;
        return new JsonObject(data);
    }

    public sealed class AddSellingItem : IQuestRewardHandler
    {
        public void Grant(QuestReward reward, IServerPlayer player,
                          Entity npc, ICoreAPI api) =>
            DispatchToTrader(npc, player.Entity, "addSellingItem",
                             BuildShopTriggerData(reward));
    }

    public sealed class GiveItem : IQuestRewardHandler
    {
        public void Grant(QuestReward reward, IServerPlayer player,
                          Entity npc, ICoreAPI api) =>
            GiveItemDirect(reward, player, npc, api);
    }

    public sealed class AwardTrainingXP : IQuestRewardHandler
    {
        public void Grant(QuestReward reward, IServerPlayer player,
                          Entity npc, ICoreAPI api)
        {
            // The training name and XP are forwarded unchecked, so any validation is up to the
            // trader's trigger handler.
            DispatchToTrader(npc, player.Entity, "awardTrainingXP",
                new JsonObject(new JObject
                {
                    ["training"] = reward.Training,
                    ["xp"]       = reward.Xp,
                }));
        }
    }

    public sealed class IncrementEntityVariable : IQuestRewardHandler
    {
        public void Grant(QuestReward reward, IServerPlayer player,
                          Entity npc, ICoreAPI api)
        {
            // The trigger name is "incrementVariable", not the class name. When VariableScope is
            // null, scope defaults to "entity". The threshold fields go through even when null.
            DispatchToTrader(npc, player.Entity, "incrementVariable",
                new JsonObject(new JObject
                {
                    ["scope"]             = reward.VariableScope ?? "entity",
                    ["name"]              = reward.VariableName,
                    ["amount"]            = reward.Amount,
                    ["thresholdValue"]    = reward.ThresholdValue,
                    ["thresholdVariable"] = reward.ThresholdVariable,
                }));
        }
    }
}
