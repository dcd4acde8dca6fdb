/*
 * Tests the progression framework as a whole. Start writes a training, xp sources and four quests
 * as JSON assets of domain "pftest" in a fresh temp folder, and registers the items those files
 * name. It can also seed saved server-quest data, then joins a player wrapped for easy access to
 * training attributes and the held slot. SpawnTrader makes an evolving trader with a fixed trade
 * setup, and Trigger fires dialogue triggers through that trader's conversation controller. The
 * tests cover xp levels and traits, the craft, book and dialogue xp sources, trader patches,
 * variables, and delivery, kill and shared quests. They also cover the save round trip, plugin
 * objective and reward types with their events, variable text in dialogue, and the ledger hotkey.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using ProgressionFramework;
using ProgressionFramework.Client;
using ProgressionFramework.Quests;
using ProgressionFramework.Trading;
using ProgressionFramework.Training;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P070
{
    public class P070ProgressionFrameworkTests
    {
        /// <summary>
        /// Carpentry reaches level 1 at 10 xp and level 2 at 25 xp. Each level has a title and a
        /// trait.
        /// </summary>
        const string Professions = "[{code:'crafting', trainings:[{code:'carpentry', levels:[{level:1, xp:10, title:'Apprentice', trait:'apprentice'},{level:2, xp:25, title:'Journeyman', trait:'journeyman'}]}]}]";
        /// <summary>
        /// Crafting anything whose output matches game:plank-* gives 6 xp, reading the carpentry
        /// book gives 12, and the dialogue trigger tellStory gives 4.
        /// </summary>
        const string Sources = "[{type:'craft', training:'carpentry', recipe:'game:plank-*', xp:6},{type:'book', training:'carpentry', item:'pftest:book-carpentry', xp:12},{type:'dialogue', training:'carpentry', trigger:'tellStory', xp:4}]";
        /// <summary>
        /// This quest is per player. Delivering 4 planks completes the objective, which gives 2
        /// rusty gears; completing the quest gives 30 carpentry xp.
        /// </summary>
        const string PlankQuest = "{code:'planks', scope:'player', objectives:[{code:'deliver', type:'delivery', items:[{item:'game:plank-*', quantity:4}], rewards:[{type:'giveItem', itemCode:'game:gear-rusty', stacksize:2}]}], rewards:[{type:'awardTrainingXP', training:'carpentry', xp:30}]}";
        /// <summary>
        /// The kill objective needs 2 deaths matching game:wolf-* and gives 5 xp. This file sets no
        /// scope for it.
        /// </summary>
        const string WolfQuest = "{code:'wolves', objectives:[{code:'hunt', type:'kill', pattern:'game:wolf-*', required:2}], rewards:[{type:'awardTrainingXP', training:'carpentry', xp:5}]}";
        /// <summary>
        /// Server scope makes this quest shared: one start and one delivery apply to every player.
        /// </summary>
        const string WallQuest = "{code:'walls', scope:'server', objectives:[{code:'logs', type:'delivery', items:[{item:'game:log-oak', quantity:2}]}]}";
        /// <summary>
        /// This quest uses an objective type and a reward type that exist only after the plugin
        /// test registers them.
        /// </summary>
        const string TalkQuest = "{code:'talk', objectives:[{code:'chat', type:'pftest-chat', rewards:[{type:'pftest-cheer'}]}]}";

        /// <summary>The part with a carpentry training, two xp sources and a plank delivery quest as assets of domain "pftest", and a joined player.</summary>
        static GameHost Start(out IServerPlayerLike player, byte[] savedServerQuests = null)
        {
            // A new Guid folder on each call keeps the assets of different starts apart.
            var assets = Path.Combine(Path.GetTempPath(), "p070-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(assets, "pftest", "config", "training"));
            Directory.CreateDirectory(Path.Combine(assets, "pftest", "config", "quests"));
            File.WriteAllText(Path.Combine(assets, "pftest", "config", "training", "professions.json"), Professions);
            File.WriteAllText(Path.Combine(assets, "pftest", "config", "training", "sources.json"), Sources);
            File.WriteAllText(Path.Combine(assets, "pftest", "config", "quests", "planks.json"), PlankQuest);
            File.WriteAllText(Path.Combine(assets, "pftest", "config", "quests", "wolves.json"), WolfQuest);
            File.WriteAllText(Path.Combine(assets, "pftest", "config", "quests", "walls.json"), WallQuest);
            File.WriteAllText(Path.Combine(assets, "pftest", "config", "quests", "talk.json"), TalkQuest);
            var host = TestHost.Start(typeof(ProgressionFrameworkModSystem), "070_ProgressionFramework", h =>
            {
                // Assets and items are added inside the setup callback, before the mod loads, so
                // quest, recipe and source codes resolve.
                h.Server.AssetsImpl.AddFolder(assets);
                foreach (var code in new[] { "game:plank-oak", "game:log-oak", "game:gear-rusty" }) h.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation(code) });
                h.Server.WorldImpl.AddItem(new ItemTrainingBook { Code = new AssetLocation("pftest:book-carpentry") });
                // Saved data is seeded under the same key that a later test reads back after a
                // world save.
                if (savedServerQuests != null) h.Server.WorldManager.SaveGame.StoreData("progressionframework:serverquests", savedServerQuests);
            });
            player = new IServerPlayerLike(host.Join("P070"));
            return host;
        }

        /// <summary>
        /// The wrapper gives tests short access to the player's training tree, with keys such as
        /// "carpentry-xp" and "carpentry-level", and to the active hotbar slot.
        /// </summary>
        public sealed class IServerPlayerLike
        {
            public readonly Vintagestory.API.Server.IServerPlayer P;
            public IServerPlayerLike(Vintagestory.API.Server.IServerPlayer p) { P = p; }
            public ITreeAttribute Training => P.Entity.WatchedAttributes.GetTreeAttribute(TrainingSystem.TrainingTreeKey);
            public ItemSlot Hand => P.InventoryManager.ActiveHotbarSlot;
        }

        static T Get<T>(GameHost host, string code) where T : CollectibleObject
            => (T)host.Server.World.Collectibles.First(c => c.Code.ToString() == code);

        static EntityEvolvingTrader SpawnTrader(GameHost host)
        {
            // Every var is 0, so the values are fixed: 20 money, and one ware sold, an oak log at
            // price 2 with stock 5. Nothing is bought.
            var props = new EntityProperties
            {
                Code = new AssetLocation("pftest:trader"),
                Attributes = new JsonObject(JObject.Parse("{tradeProps:{money:{avg:20,var:0}, selling:{maxItems:4, list:[{type:'item', code:'game:log-oak', stacksize:1, price:{avg:2,var:0}, stock:{avg:5,var:0}}]}, buying:{maxItems:4, list:[]}}}"))
            };
            var trader = new EntityEvolvingTrader { Code = props.Code, Properties = props };
            host.Server.World.SpawnEntity(trader);
            return trader;
        }

        static int Trigger(GameHost host, EntityEvolvingTrader trader, IServerPlayerLike player, string value, string json)
        {
            // Each call starts a new conversation, then returns whatever the controller's Trigger
            // returns.
            var controller = trader.GetBehavior<EntityBehaviorConversable>().StartConversation(player.P.Entity);
            return controller.Trigger(player.P.Entity, value, new JsonObject(JToken.Parse(json)));
        }

        [Fact]
        public void AwardXpCrossesSeveralLevelsAddsEachTraitOnceAndTellsThePlayer()
        {
            using var host = Start(out var player);
            var training = host.Server.ModLoader.GetModSystem<TrainingSystem>();
            Assert.Equal("carpentry", Assert.Single(training.TrainingsByCode).Key);

            // 30 xp passes both the 10 and 25 thresholds, reaching level 2. The extra 5 makes 35
            // without a new level. The award to "unknown" writes nothing. Each trait appears once,
            // and the player gets one level-up message per level.
            training.AwardXP(player.P, "carpentry", 30);
            training.AwardXP(player.P, "carpentry", 5);
            training.AwardXP(player.P, "unknown", 50);

            Assert.Equal(35, player.Training.GetFloat("carpentry-xp"));
            Assert.Equal(2, player.Training.GetInt("carpentry-level"));
            Assert.Null(player.Training.GetAttribute("unknown-xp"));
            Assert.Equal(new[] { "apprentice", "journeyman" }, ((SyncedTreeAttribute)player.P.Entity.WatchedAttributes).GetStringArray("extraTraits"));
            Assert.Equal(2, ((ServerPlayer)player.P).Messages.Count(m => m.Contains("training-levelup")));
        }

        [Fact]
        public void CraftingAMatchingRecipeAwardsCraftXp()
        {
            using var host = Start(out var player);
            var recipe = new GridRecipe
            {
                Output = new CraftingRecipeIngredient { Type = EnumItemClass.Item, Code = new AssetLocation("game:plank-oak") },
                ResolvedIngredients = new[] { new GridRecipeIngredient { Type = EnumItemClass.Item, Code = new AssetLocation("game:log-oak"), Quantity = 1 } }
            };
            var slot = new DummySlot(new ItemStack(Get<Item>(host, "game:log-oak")));

            // The output plank-oak matches game:plank-*, so consuming the input gives 6 xp.
            Assert.True(recipe.ConsumeInput(player.P, new ItemSlot[] { slot }, 1));
            Assert.Equal(6, player.Training.GetFloat("carpentry-xp"));

            // With log-oak as the output no source matches, and xp stays at 6.
            recipe.Output.Code = new AssetLocation("game:log-oak");
            recipe.ConsumeInput(player.P, new ItemSlot[] { new DummySlot(new ItemStack(Get<Item>(host, "game:log-oak"))) }, 1);
            Assert.Equal(6, player.Training.GetFloat("carpentry-xp"));
        }

        [Fact]
        public void ReadingATrainingBookAwardsXpAndConsumesItUnlessSneaking()
        {
            using var host = Start(out var player);
            var book = Get<ItemTrainingBook>(host, "pftest:book-carpentry");
            player.Hand.Itemstack = new ItemStack(book, 2);
            var handling = EnumHandHandling.NotHandled;

            // Not sneaking: reading gives 12 xp, takes one book of the two and marks the
            // interaction PreventDefault.
            book.OnHeldInteractStart(player.Hand, player.P.Entity, null, null, true, ref handling);
            Assert.Equal(EnumHandHandling.PreventDefault, handling);
            Assert.Equal(12, player.Training.GetFloat("carpentry-xp"));
            Assert.Equal(1, player.Hand.StackSize);

            // While sneaking, the second read gives no xp and leaves the stack at one.
            player.P.Entity.Controls.ShiftKey = true;
            book.OnHeldInteractStart(player.Hand, player.P.Entity, null, null, true, ref handling);
            Assert.Equal(12, player.Training.GetFloat("carpentry-xp"));
            Assert.Equal(1, player.Hand.StackSize);
        }

        [Fact]
        public void EvolvingTraderAddsAWareFromDialogueAndKeepsThePatch()
        {
            using var host = Start(out var player);
            var trader = SpawnTrader(host);
            Assert.Equal("log-oak", trader.Inventory.SellingSlots[0].Itemstack.Collectible.Code.Path);

            // The same code is added twice at different prices. Only the first one's price 3 and
            // stock 2 take effect, and one patch is stored.
            Trigger(host, trader, player, "addSellingItem", "{type:'item', code:'game:gear-rusty', stacksize:1, price:{avg:3,var:0}, stock:{avg:2,var:0}}");
            Trigger(host, trader, player, "addSellingItem", "{type:'item', code:'game:gear-rusty', stacksize:1, price:{avg:9,var:0}, stock:{avg:9,var:0}}");

            Assert.Equal(2, trader.TradeProps.Selling.List.Length);
            var slot = trader.Inventory.SellingSlots[1];
            Assert.Equal("gear-rusty", slot.Itemstack.Collectible.Code.Path);
            Assert.Equal(3, slot.TradeItem.Price);
            Assert.Equal(2, slot.TradeItem.Stock);
            // The patches are kept as a serialized string in the trader's watched attribute
            // "evolving_tradePatches".
            Assert.Single(TradePatch.Deserialize(trader.WatchedAttributes.GetString("evolving_tradePatches")));

            // Removing the gear leaves only the oak log on the selling list.
            Trigger(host, trader, player, "removeSellingItem", "{code:'game:gear-rusty'}");
            Assert.Single(trader.TradeProps.Selling.List);

            // Adding it again after the remove brings it back.
            Trigger(host, trader, player, "addSellingItem", "{type:'item', code:'game:gear-rusty', stacksize:1, price:{avg:3,var:0}, stock:{avg:2,var:0}}");
            Assert.Equal(2, trader.TradeProps.Selling.List.Length);
        }

        [Fact]
        public void VariableTriggersClampAtZeroAndSetTheThresholdFlag()
        {
            using var host = Start(out var player);
            var trader = SpawnTrader(host);
            var vars = host.Server.ModLoader.GetModSystem<VariablesModSystem>();

            // favour goes from nothing to 3, which reaches thresholdValue 3, so player.trusted is
            // set. Variables come back as strings.
            Trigger(host, trader, player, "incrementVariable", "{scope:'player', name:'favour', amount:3, thresholdValue:3, thresholdVariable:'player.trusted'}");
            Assert.Equal("3", vars.GetVariable(EnumActivityVariableScope.Player, "favour", player.P.Entity));
            Assert.Equal("true", vars.GetVariable(EnumActivityVariableScope.Player, "trusted", player.P.Entity));

            // Taking 5 from 3 is held at 0 rather than going negative.
            Trigger(host, trader, player, "decrementVariable", "{scope:'player', name:'favour', amount:5}");
            Assert.Equal("0", vars.GetVariable(EnumActivityVariableScope.Player, "favour", player.P.Entity));
        }

        [Fact]
        public void DeliveryQuestStartedAndHandedInThroughTheTraderGivesItsRewards()
        {
            using var host = Start(out var player);
            var quests = host.Server.ModLoader.GetModSystem<QuestSystem>();
            var trader = SpawnTrader(host);
            // IsAvailable is given the domain-prefixed code, while GetStatus and the triggers use
            // the bare "planks". The test relies on both forms being accepted.
            Assert.True(quests.IsAvailable(player.P, "pftest:planks"));

            Trigger(host, trader, player, "questStart", "{code:'planks'}");
            Assert.Equal(QuestStatus.Active, quests.GetStatus(player.P, "planks"));

            player.Hand.Itemstack = new ItemStack(Get<Item>(host, "game:plank-oak"), 3);
            // Holding 3 planks when 4 are needed leaves the quest active.
            Trigger(host, trader, player, "questDeliver", "{code:'planks', objective:'deliver'}");
            Assert.Equal(QuestStatus.Active, quests.GetStatus(player.P, "planks"));

            // From 5 planks, 4 are taken and 1 is left. The objective gives 2 gears and the quest
            // gives 30 xp.
            player.Hand.Itemstack = new ItemStack(Get<Item>(host, "game:plank-oak"), 5);
            Trigger(host, trader, player, "questDeliver", "{code:'planks', objective:'deliver'}");
            Assert.Equal(QuestStatus.Completed, quests.GetStatus(player.P, "planks"));
            Assert.Equal(1, player.Hand.StackSize);
            int gears = 0;
            // Returning true keeps WalkInventory going, so gears are counted across every slot.
            player.P.Entity.WalkInventory(s => { if (s.Itemstack?.Collectible.Code.Path == "gear-rusty") gears += s.StackSize; return true; });
            Assert.Equal(2, gears);
            Assert.Equal(30, player.Training.GetFloat("carpentry-xp"));
        }

        static void Kill(GameHost host, string code)
        {
            // Die is called on a spawned entity so the quest system hears the death.
            var e = new EntityAgent { Code = new AssetLocation(code) };
            host.Server.WorldImpl.SpawnEntity(e);
            e.Die();
        }

        [Fact]
        public void DialogueTriggerWithATrainingSourceAwardsItsXp()
        {
            using var host = Start(out var player);
            var trader = SpawnTrader(host);

            // tellStory matches the dialogue source and gives 4 xp. tellJoke matches none and
            // gives nothing.
            Trigger(host, trader, player, "tellStory", "{}");
            Trigger(host, trader, player, "tellJoke", "{}");
            Assert.Equal(4, player.Training.GetFloat("carpentry-xp"));
        }

        [Fact]
        public void KillQuestCountsMatchingDeathsSinceItsStartAndIsHandedIn()
        {
            using var host = Start(out var player);
            var quests = host.Server.ModLoader.GetModSystem<QuestSystem>();
            var trader = SpawnTrader(host);
            // This wolf dies before the quest starts, so the objective doesn't count it, but
            // GetKillCount does: that kill, the female and two males make 4. The deer matches no
            // pattern.
            Kill(host, "game:wolf-male");

            Trigger(host, trader, player, "questStart", "{code:'wolves'}");
            Kill(host, "game:wolf-female");
            Kill(host, "game:deer-male");
            Assert.Equal(1, quests.GetObjectiveProgress(player.P, "wolves", "hunt"));

            Kill(host, "game:wolf-male");
            Kill(host, "game:wolf-male");
            Assert.Equal(4, quests.GetKillCount("game:wolf-*"));
            Assert.Equal(2, quests.GetObjectiveProgress(player.P, "wolves", "hunt"));
            // Progress 2 meets the requirement, but the quest stays active until it is handed in.
            Assert.Equal(QuestStatus.Active, quests.GetStatus(player.P, "wolves"));

            Trigger(host, trader, player, "questDeliver", "{code:'wolves', objective:'hunt'}");
            Assert.Equal(QuestStatus.Completed, quests.GetStatus(player.P, "wolves"));
            Assert.Equal(5, player.Training.GetFloat("carpentry-xp"));
        }

        [Fact]
        public void ServerQuestIsSharedSyncedToTheClientAndKeptInTheSave()
        {
            byte[] saved;
            using (var host = Start(out var player))
            {
                var quests = host.Server.ModLoader.GetModSystem<QuestSystem>();
                var client = host.Client.ModLoader.GetModSystem<QuestSystem>();
                var other = host.Join("P070b");
                // Before anyone starts it, the client sees the shared quest as Unavailable.
                Assert.Equal(QuestStatus.Unavailable, client.GetStatus(host.Client.WorldImpl.Player, "walls"));

                // Once another player starts the server quest, it is active for every player and
                // no longer available to start. The status also reaches the client.
                Assert.True(quests.StartQuest(other, "walls"));
                Assert.Equal(QuestStatus.Active, quests.GetStatus(player.P, "walls"));
                Assert.False(quests.IsAvailable(player.P, "walls"));
                Assert.Equal(QuestStatus.Active, client.GetStatus(host.Client.WorldImpl.Player, "walls"));

                player.Hand.Itemstack = new ItemStack(Get<Item>(host, "game:log-oak"), 2);
                // A delivery by one player completes the shared quest for the other player and for
                // the client too.
                Assert.True(quests.TryDeliver(player.P, "walls", "logs", null));
                Assert.Equal(QuestStatus.Completed, quests.GetStatus(other, "walls"));
                Assert.Equal(QuestStatus.Completed, client.GetStatus(host.Client.WorldImpl.Player, "walls"));

                // Saving the world writes the server-quest data, which is then passed into the
                // second host's Start.
                host.Server.EventImpl.TriggerGameWorldSave();
                saved = host.Server.WorldManager.SaveGame.GetData("progressionframework:serverquests");
            }

            using var again = Start(out var newcomer, saved);
            // A newcomer on the new host sees the quest as completed, loaded from the seeded save.
            Assert.Equal(QuestStatus.Completed, again.Server.ModLoader.GetModSystem<QuestSystem>().GetStatus(newcomer.P, "walls"));
            // The joining player's client got the snapshot.
            Assert.Equal(QuestStatus.Completed, again.Client.ModLoader.GetModSystem<QuestSystem>().GetStatus(again.Client.WorldImpl.Player, "walls"));
        }

        sealed class ChatObjective : IQuestObjectiveHandler
        {
            public void OnObjectiveStarted(Vintagestory.API.Server.IServerPlayer player, Quest quest, QuestObjective objective) { }
            public bool TryProgress(Vintagestory.API.Server.IServerPlayer player, Quest quest, QuestObjective objective, object eventData)
            {
                ((QuestProgressContext)eventData).ObjTree.SetInt("progress", 1);
                return true;
            }
        }

        sealed class Cheer : IQuestRewardHandler
        {
            public readonly System.Collections.Generic.List<string> Cheered = new();
            /// <summary>
            /// Each grant records the player's name, so the test can see that the reward ran and
            /// for whom.
            /// </summary>
            public void Grant(QuestReward reward, Vintagestory.API.Server.IServerPlayer player, Entity npc, ICoreAPI api) => Cheered.Add(player.PlayerName);
        }

        [Fact]
        public void OtherPluginsAddObjectiveAndRewardTypesAndHearTheQuestEvents()
        {
            using var host = Start(out var player);
            var quests = host.Server.ModLoader.GetModSystem<QuestSystem>();
            var cheer = new Cheer();
            var heard = new System.Collections.Generic.List<string>();
            quests.RegisterObjectiveType("pftest-chat", new ChatObjective());
            quests.RegisterRewardType("pftest-cheer", cheer);
            quests.QuestStarted += (p, q) => heard.Add("started " + q.Code);
            quests.ObjectiveCompleted += (p, q, o) => heard.Add("objective " + o.Code);
            quests.QuestCompleted += (p, q) => heard.Add("completed " + q.Code);

            // A disabled quest can't be started and reports Disabled. After EnableQuest it starts
            // normally.
            quests.DisableQuest("talk");
            Assert.False(quests.StartQuest(player.P, "talk"));
            Assert.Equal(QuestStatus.Disabled, quests.GetStatus(player.P, "talk"));
            quests.EnableQuest("talk");
            Assert.True(quests.StartQuest(player.P, "talk"));
            Assert.True(quests.TryDeliver(player.P, "talk", "chat", null));

            // The events fire in order: started, then objective, then completed. Quest codes carry
            // the domain; the objective code does not.
            Assert.Equal(new[] { "started pftest:talk", "objective chat", "completed pftest:talk" }, heard);
            Assert.Equal(new[] { "P070" }, cheer.Cheered);
        }

        [Fact]
        public void DialogueTextShowsThePlayersVariable()
        {
            using var host = Start(out var player);
            var capi = host.Client;
            var entity = capi.WorldImpl.Player.Entity;
            // The controller is built on the client with the player's entity on both sides of the
            // conversation.
            var controller = new DialogueController(capi, entity, entity);
            controller.VarSys.SetVariable(entity, EnumActivityVariableScope.Player, "gold", "5");
            var talk = new DlgTalkComponent(controller, capi, "You have {player.gold} gold and {global.silver} silver");

            var text = (RichTextComponent)Assert.Single(talk.genText(false));
            // {player.gold} takes the value set above, and the unset {global.silver} shows as 0.
            Assert.Equal("You have 5 gold and 0 silver", text.DisplayText);
        }

        [Fact]
        public void LedgerHotkeyOpensTheLedgerWithTheTrainings()
        {
            using var host = Start(out var player);
            // Xp is awarded first so the ledger has training data to show.
            host.Server.ModLoader.GetModSystem<TrainingSystem>().AwardXP(player.P, "carpentry", 12);

            Assert.True(host.Client.InputImpl.Press("progressionframeworkledger"));
            // Exactly one ledger dialog is open, and it has a composer.
            var ledger = Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiDialogLedger>());
            Assert.NotNull(ledger.SingleComposer);
        }
    }
}
