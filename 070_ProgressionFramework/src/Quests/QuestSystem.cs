/*
 * Loads quest definitions from JSON assets and keeps each quest's state in attribute trees: in the
 * player's watched attributes for player-scope quests, or in a world-wide dictionary for
 * server-scope quests. It also copies that state into flat variables of VariablesModSystem so
 * other content can read it. Server-scope state is saved with the world and pushed to clients as a
 * full snapshot when a player joins, then as per-quest updates. StartQuest and TryDeliver change
 * state by calling type-keyed objective and reward handlers, then marking the tree dirty, syncing
 * flat variables and raising events, in that order. Kill objectives read global per-pattern
 * counters, which go up on every entity death, and measure progress against a stored baseline. The
 * Mirror methods write the same flat variables from the local view of inventory and counters.
 */
using Newtonsoft.Json.Linq;
using ProgressionFramework.Quests;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace ProgressionFramework.Quests
{
    /// <summary>
    /// Runs on both sides, with one instance per side. sapi is only assigned in StartServerSide, so
    /// every method that returns early on a null sapi does nothing on the client.
    /// </summary>
    public class QuestSystem : ModSystem
    {

        /// <summary>
        /// Key of the subtree in a player's WatchedAttributes that holds one child tree per
        /// player-scope quest, keyed by the full quest code.
        /// </summary>
        public const string PlayerQuestTreeKey = "progressionframework:questlog";
        /// <summary>
        /// Filled by LoadQuests. Keys are always domain-qualified, because bare codes from assets
        /// get the asset's domain prepended before they are stored.
        /// </summary>
        public Dictionary<string, Quest> QuestsByCode { get; private set; } = new Dictionary<string, Quest>();

        /// <summary>
        /// Holds resolved quest codes. It lives only in memory and SaveServerState does not write
        /// it, so disabled quests become enabled again when the world reloads.
        /// </summary>
        private readonly HashSet<string> disabledQuests = new();
        /// <summary>
        /// The server's own state for server-scope quests, keyed by full quest code. It is the data
        /// persisted under ServerSaveKey and sent to clients in snapshots and updates.
        /// </summary>
        private readonly Dictionary<string, TreeAttribute> serverQuestState = new();
        /// <summary>
        /// Client-side copy of serverQuestState. Only network packets fill it, and
        /// GetQuestNodeReadonly reads it on the client for server-scope quests.
        /// </summary>
        private readonly Dictionary<string, TreeAttribute> clientServerQuestState = new();

        /// <summary>
        /// The keys ignore case, so objective types such as "Kill" and "kill" resolve to the same
        /// handler.
        /// </summary>
        private readonly Dictionary<string, IQuestObjectiveHandler> objectiveHandlers =
            new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Reward handlers keyed by reward type, also ignoring case. ApplyRewards looks up each
        /// reward's Type here.
        /// </summary>
        private readonly Dictionary<string, IQuestRewardHandler> rewardHandlers =
            new(StringComparer.OrdinalIgnoreCase);

        private const string ServerSaveKey = "progressionframework:serverquests";

        private ICoreAPI api;

        /// <summary>
        /// These events are raised only from the server-side methods StartQuest, TryDeliver and
        /// CompleteQuest, so client subscribers never receive them.
        /// </summary>
        public event Action<IServerPlayer, Quest> QuestStarted;
        public event Action<IServerPlayer, Quest, QuestObjective> ObjectiveProgressed;
        public event Action<IServerPlayer, Quest, QuestObjective> ObjectiveCompleted;
        public event Action<IServerPlayer, Quest> QuestCompleted;

        /// <summary>
        /// Loads on both sides so that the network channel and its message types exist on both
        /// ends.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide side) => true;

        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            // The api field is still null during Start, because AssetsFinalize assigns it later.
            // Any overwrite warning raised by these registrations therefore goes unlogged.
            RegisterRewardType("addSellingItem", new BuiltInRewardHandlers.AddSellingItem());
            RegisterRewardType("giveItem", new BuiltInRewardHandlers.GiveItem());
            RegisterRewardType("awardTrainingXP", new BuiltInRewardHandlers.AwardTrainingXP());
            RegisterRewardType("incrementEntityVariable", new BuiltInRewardHandlers.IncrementEntityVariable());

            RegisterObjectiveType("delivery", new BuiltInObjectiveHandlers.Delivery());
            RegisterObjectiveType("kill", new BuiltInObjectiveHandlers.Kill());

            // Both message types are registered here, in Start, so they are known on both sides
            // before StartServerSide and StartClientSide fetch the channel by name.
            api.Network.RegisterChannel("progressionframework:questsync")
                .RegisterMessageType<ServerQuestSnapshot>()
                .RegisterMessageType<ServerQuestUpdate>();
        }

        /// <summary>
        /// Registering a type that already exists replaces its handler. Quests loaded afterwards
        /// use the newest handler, because lookups happen at call time.
        /// </summary>
        public void RegisterObjectiveType(string type, IQuestObjectiveHandler handler)
        {
            if (objectiveHandlers.ContainsKey(type))
            {
                api?.Logger.Warning("[Quest] Objective type '{0}' re-registered; overwriting.", type);
            }
            objectiveHandlers[type] = handler;
        }

        public void RegisterRewardType(string type, IQuestRewardHandler handler)
        {
            if (rewardHandlers.ContainsKey(type))
            {
                api?.Logger.Warning("[Quest] Reward type '{0}' re-registered; overwriting.", type);
            }
            rewardHandlers[type] = handler;
        }

        private ICoreServerAPI sapi;

        /// <summary>
        /// The save events load and store server-scope quest state. The join handler brings kill
        /// progress up to date and sends the snapshot. The death handler drives the kill counters.
        /// </summary>
        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;
            api.Event.SaveGameLoaded += LoadServerState;
            api.Event.GameWorldSave += SaveServerState;

            api.Event.PlayerNowPlaying += OnPlayerNowPlayingSendSnapshot;
            api.Event.OnEntityDeath += OnEntityDeath;
        }

        /// <summary>
        /// Counts every death of an entity whose code matches a kill pattern, whoever or whatever
        /// caused it, because damageSource is not used. Returns at once when no loaded quest has a
        /// kill objective.
        /// </summary>
        private void OnEntityDeath(Entity entity, DamageSource damageSource)
        {
            if (entity == null || killPatterns.Count == 0) return;
            if (sapi == null) return;

            string code = entity.Code?.ToString() ?? "";
            if (string.IsNullOrEmpty(code)) return;

            var varSys = sapi.ModLoader.GetModSystem<VariablesModSystem>(true);
            if (varSys?.VarData == null) return;

            foreach (var pattern in killPatterns)
            {
                // The pattern is matched against the full code, such as "domain:path". One death
                // can match several patterns and raise each of their counters.
                if (!Vintagestory.API.Util.WildcardUtil.Match(pattern, code)) continue;

                string counterName = "pf:killcount:" + pattern;
                // The counter is stored as a string in global scope. A missing or unparsable value
                // counts as 0, so the first matching kill stores "1".
                int current = int.TryParse(varSys.GetVariable(EnumActivityVariableScope.GlobalScope, counterName), out int n) ? n : 0;
                int next = current + 1;
                varSys.SetVariable(null, EnumActivityVariableScope.GlobalScope, counterName, next.ToString());

                // Progress comes from the counter value just written. Every objective using this
                // pattern therefore sees the same shared total.
                AdvanceLiveKillProgress(pattern, next);
            }
        }

        /// <summary>
        /// Recomputes the progress of live kill objectives for online players after a counter
        /// changes. It sets only "progress" and never marks the objective completed; completion is
        /// left to TryDeliver.
        /// </summary>
        private void AdvanceLiveKillProgress(string pattern, int currentCount)
        {
            if (sapi == null) return;
            foreach (var quest in QuestsByCode.Values)
            {
                QuestObjective killObj = null;
                // Takes only the first kill objective in each quest whose pattern matches this
                // one, and compares the pattern with exact, case-sensitive equality.
                foreach (var obj in quest.Objectives)
                {
                    if (!obj.Type.Equals("kill", StringComparison.OrdinalIgnoreCase)) continue;
                    if (obj.Pattern != pattern) continue;
                    killObj = obj;
                    break;
                }
                if (killObj == null) continue;

                // Server-scope quests are skipped here, so their kill progress is not advanced by
                // deaths through this path.
                if (quest.Scope != QuestScope.Player) continue;

                foreach (var p in sapi.World.AllOnlinePlayers)
                {
                    var sp = p as IServerPlayer;
                    if (sp == null) continue;
                    if (GetStatus(sp, quest.Code) != QuestStatus.Active) continue;
                    if (IsObjectiveComplete(sp, quest.Code, killObj.Code)) continue;

                    var tree = GetOrAddObjectiveTree(sp, quest, killObj.Code);
                    int baseline = tree.GetInt("baseline", 0);
                    // Progress is the number of kills since the baseline, clamped to the range 0
                    // to Required. With baseline 5, counter 9 and Required 3, the result is min(3,
                    // 4) = 3. If no baseline was stored it counts as 0, so every kill since the
                    // counter began counts.
                    int prog = Math.Min(killObj.Required, Math.Max(0, currentCount - baseline));
                    int prev = tree.GetInt("progress", 0);
                    // The tree is written, marked dirty and synced only when the value changed.
                    // This avoids a VarData broadcast on every unrelated kill.
                    if (prog != prev)
                    {
                        tree.SetInt("progress", prog);
                        MarkDirty(sp, quest);
                        SyncFlat(sp, quest);
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a player joins. It first updates that player's kill progress, then sends them
        /// every server-scope quest state as one snapshot that replaces the client's copy.
        /// </summary>
        private void OnPlayerNowPlayingSendSnapshot(IServerPlayer player)
        {
            if (sapi == null) return;

            // Deaths that happened while the player was offline are not applied by
            // AdvanceLiveKillProgress, which only loops over online players. This call recomputes
            // those objectives from the current counters before anything is sent.
            CatchUpKillProgressOnJoin(player);

            var channel = sapi.Network.GetChannel("progressionframework:questsync");
            if (channel == null) return;

            var snapshot = new ServerQuestSnapshot();
            foreach (var kv in serverQuestState)
            {
                snapshot.States[kv.Key] = SerializeTree(kv.Value);
            }

            channel.SendPacket(snapshot, player);
        }

        /// <summary>
        /// Does the same calculation as AdvanceLiveKillProgress, but for one player and for every
        /// kill objective of each active player-scope quest, not only the first one per pattern.
        /// </summary>
        private void CatchUpKillProgressOnJoin(IServerPlayer player)
        {
            if (sapi == null) return;

            foreach (var quest in QuestsByCode.Values)
            {
                if (quest.Scope != QuestScope.Player) continue;
                if (GetStatus(player, quest.Code) != QuestStatus.Active) continue;

                foreach (var obj in quest.Objectives)
                {
                    if (!obj.Type.Equals("kill", StringComparison.OrdinalIgnoreCase)) continue;
                    if (string.IsNullOrEmpty(obj.Pattern)) continue;
                    if (IsObjectiveComplete(player, quest.Code, obj.Code)) continue;

                    int live = GetKillCount(obj.Pattern);
                    var tree = GetOrAddObjectiveTree(player, quest, obj.Code);
                    int baseline = tree.GetInt("baseline", 0);
                    int prog = Math.Min(obj.Required, Math.Max(0, live - baseline));
                    int prev = tree.GetInt("progress", 0);
                    if (prog != prev)
                    {
                        tree.SetInt("progress", prog);
                        MarkDirty(player, quest);
                        SyncFlat(player, quest);
                    }
                }
            }
        }

        /// <summary>
        /// Sends all clients the current state of a single server-scope quest after it changes.
        /// </summary>
        private void MarkServerQuestDirty(string code)
        {
            if (sapi == null) return;
            var channel = sapi.Network.GetChannel("progressionframework:questsync");
            if (channel == null) return;

            // A null byte array means the quest has no state entry, and OnUpdateReceived treats
            // that as a removal.
            byte[] stateBytes = serverQuestState.TryGetValue(code, out var tree)
                ? SerializeTree(tree)
                : null;

            channel.BroadcastPacket(new ServerQuestUpdate { Code = code, StateBytes = stateBytes });
        }

        /// <summary>
        /// Only installs the packet handlers. Client copies of server-scope quests stay empty until
        /// the first snapshot arrives.
        /// </summary>
        public override void StartClientSide(ICoreClientAPI api)
        {
            var channel = api.Network.GetChannel("progressionframework:questsync");
            if (channel == null) return;
            channel.SetMessageHandler<ServerQuestSnapshot>(OnSnapshotReceived);
            channel.SetMessageHandler<ServerQuestUpdate>(OnUpdateReceived);
        }

        /// <summary>Fires on the client whenever server-quest state has been (re)received.</summary>
        public event Action ServerQuestStateChanged;

        /// <summary>
        /// A snapshot replaces the whole client copy, so quests missing from it are dropped.
        /// </summary>
        private void OnSnapshotReceived(ServerQuestSnapshot msg)
        {
            clientServerQuestState.Clear();
            foreach (var kv in msg.States)
            {
                clientServerQuestState[kv.Key] = DeserializeTree(kv.Value);
            }
            ServerQuestStateChanged?.Invoke();
        }

        /// <summary>
        /// An update touches only one quest code: it is removed when StateBytes is null and
        /// replaced otherwise.
        /// </summary>
        private void OnUpdateReceived(ServerQuestUpdate msg)
        {
            if (msg.StateBytes == null)
            {
                clientServerQuestState.Remove(msg.Code);
            }
            else
            {
                clientServerQuestState[msg.Code] = DeserializeTree(msg.StateBytes);
            }
            ServerQuestStateChanged?.Invoke();
        }

        /// <summary>
        /// The reverse of SerializeTree. It expects bytes written by TreeAttribute.ToBytes.
        /// </summary>
        private static TreeAttribute DeserializeTree(byte[] bytes)
        {
            var tree = new TreeAttribute();
            using var ms = new System.IO.MemoryStream(bytes);
            using var br = new System.IO.BinaryReader(ms);
            tree.FromBytes(br);
            return tree;
        }

        /// <summary>
        /// Encodes a tree into a standalone byte array, both for network packets and for the data
        /// LoadServerState reads back.
        /// </summary>
        private static byte[] SerializeTree(TreeAttribute tree)
        {
            using var ms = new System.IO.MemoryStream();
            using var bw = new System.IO.BinaryWriter(ms);
            tree.ToBytes(bw);
            return ms.ToArray();
        }

        /// <summary>
        /// Assigns the api field used by logging and by the VariablesModSystem lookups, then loads
        /// the quest definitions once all assets are available.
        /// </summary>
        public override void AssetsFinalize(ICoreAPI api)
        {
            base.AssetsFinalize(api);
            this.api = api;
            LoadQuests(api);
        }

        private void LoadQuests(ICoreAPI api)
        {
            QuestsByCode.Clear();

            // Every asset under config/quests/ is tried as one quest definition. An asset that
            // fails to parse is logged and skipped, and the rest still load.
            var all = api.Assets.GetMany("config/quests/");
            int count = 0;
            foreach (var asset in all)
            {
                try
                {
                    var token = JToken.Parse(asset.ToText());
                    var quest = token.ToObject<Quest>();
                    if (quest == null || string.IsNullOrEmpty(quest.Code))
                    {
                        api.Logger.Warning("[Quest] Skipping malformed quest at {0}", asset.Location);
                        continue;
                    }
                    // Bare codes get the asset's domain: a code "fishing" in domain "mymod"
                    // becomes "mymod:fishing". A code that already contains a colon is kept as it
                    // is.
                    if (!quest.Code.Contains(':'))
                    {
                        quest.Code = asset.Location.Domain + ":" + quest.Code;
                    }
                    quest.GroupLangKey       = PrefixIfBare(quest.GroupLangKey, asset.Location.Domain);
                    quest.TitleLangKey       = PrefixIfBare(quest.TitleLangKey, asset.Location.Domain);
                    quest.DescriptionLangKey = PrefixIfBare(quest.DescriptionLangKey, asset.Location.Domain);
                    // When two assets have the same full code, the first one loaded wins. Later
                    // duplicates are logged but not counted in the total.
                    if (QuestsByCode.ContainsKey(quest.Code))
                    {
                        api.Logger.Warning("[Quest] Duplicate quest code '{0}' at {1}; keeping first-loaded.",
                            quest.Code, asset.Location);
                        continue;
                    }
                    QuestsByCode[quest.Code] = quest;
                    count++;
                }
                catch (Exception ex)
                {
                    api.Logger.Error("[Quest] Failed to parse {0}: {1}", asset.Location, ex.Message);
                }
            }

            api.Logger.Notification("[Quest] Loaded {0} quests", count);

            // Rebuilds the set of kill patterns from all loaded kill objectives. Because it is a
            // set, two quests with the same pattern share one counter.
            killPatterns.Clear();
            foreach (var q in QuestsByCode.Values)
            {
                foreach (var obj in q.Objectives)
                {
                    if (!obj.Type.Equals("kill", StringComparison.OrdinalIgnoreCase)) continue;
                    if (string.IsNullOrEmpty(obj.Pattern)) continue;
                    killPatterns.Add(obj.Pattern);
                }
            }
            if (killPatterns.Count > 0)
            {
                api.Logger.Notification("[Quest] Registered {0} kill patterns: {1}",
                    killPatterns.Count, string.Join(", ", killPatterns));
            }
        }

        /// <summary>
        /// Turns a bare quest code into the single loaded key "domain:code" whose domain has no
        /// colon. With the keys "a:fish" and "b:fish", the call "fish" is ambiguous: it is returned
        /// unchanged and so matches no quest. Codes that already contain a colon pass through
        /// untouched.
        /// </summary>
        private string ResolveCode(string code)
        {
            if (string.IsNullOrEmpty(code)) return code;
            if (code.Contains(':')) return code;

            string suffix = ":" + code;
            string match = null;
            foreach (var key in QuestsByCode.Keys)
            {
                if (!key.EndsWith(suffix, StringComparison.Ordinal)) continue;
                int domainLen = key.Length - suffix.Length;

                // Skips a key such as ":fish" with an empty domain, and skips keys whose domain
                // part itself contains a colon.
                if (domainLen < 1) continue;
                if (key.IndexOf(':', 0, domainLen) >= 0) continue;
                if (match != null)
                {
                    api?.Logger.Warning("[Quest] Bare code '{0}' is ambiguous across domains; pass a fully-qualified code.", code);
                    return code;
                }
                match = key;
            }
            return match ?? code;
        }

        /// <summary>
        /// Flat variable names use dashes in place of colons: "mymod:fishing" becomes
        /// "mymod-fishing", as in "quest-mymod-fishing-status".
        /// </summary>
        private static string CodeToVarName(string code)
        {
            return code.Replace(':', '-');
        }

        /// <summary>
        /// Gives a bare language key the asset's domain, the same way quest codes are prefixed.
        /// Null and empty keys are left alone.
        /// </summary>
        private static string PrefixIfBare(string key, string domain)
        {
            if (string.IsNullOrEmpty(key)) return key;
            if (key.Contains(':')) return key;
            return domain + ":" + key;
        }

        /// <summary>
        /// Reads the saved server-scope state back into serverQuestState. Missing data, empty data
        /// or a failing read leaves the dictionary as it is and logs nothing except on a parse
        /// error.
        /// </summary>
        private void LoadServerState()
        {
            if (sapi == null) return;
            byte[] data;
            try
            {
                data = sapi.WorldManager.SaveGame.GetData(ServerSaveKey);
            }
            catch
            {
                data = null;
            }
            if (data == null || data.Length == 0) return;
            try
            {
                var tree = new TreeAttribute();
                using (var ms = new System.IO.MemoryStream(data))
                using (var br = new System.IO.BinaryReader(ms))
                {
                    tree.FromBytes(br);
                }
                // Only child values that are trees are kept, each under its quest code. The keys
                // are copied to an array first, before the loop reads the tree.
                foreach (var key in tree.Keys.ToArray())
                {
                    if (tree[key] is TreeAttribute tct)
                    {
                        serverQuestState[key] = tct;
                    }
                }
                sapi.Logger.Notification("[Quest] Loaded {0} server quest entries", serverQuestState.Count);

                // Writes flat variables only for entries that match a loaded server-scope quest.
                // Other entries are kept in state but not mirrored.
                foreach (var kv in serverQuestState)
                {
                    string code = kv.Key;
                    if (QuestsByCode.TryGetValue(code, out var q) && q.Scope == QuestScope.Server)
                    {
                        SyncFlat(null, q);
                    }
                }
            }
            catch (Exception ex)
            {
                sapi.Logger.Error("[Quest] Failed to load server quest state: {0}\n{1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies every entry of serverQuestState into one root tree and stores its bytes under
        /// ServerSaveKey. An empty dictionary still stores an empty tree.
        /// </summary>
        private void SaveServerState()
        {
            if (sapi == null) return;
            var tree = new TreeAttribute();
            foreach (var kv in serverQuestState)
            {
                tree[kv.Key] = kv.Value;
            }
            using var ms = new System.IO.MemoryStream();
            using (var bw = new System.IO.BinaryWriter(ms))
            {
                tree.ToBytes(bw);
            }
            sapi.WorldManager.SaveGame.StoreData(ServerSaveKey, ms.ToArray());
        }

        /// <summary>
        /// All three methods resolve bare codes first, so disabling "fishing" and checking
        /// "mymod:fishing" refer to the same entry.
        /// </summary>
        public void EnableQuest(string code) => disabledQuests.Remove(ResolveCode(code));
        public void DisableQuest(string code) => disabledQuests.Add(ResolveCode(code));
        public bool IsDisabled(string code) => disabledQuests.Contains(ResolveCode(code));

        public Quest GetQuest(string code)
        {
            return QuestsByCode.TryGetValue(ResolveCode(code), out var q) ? q : null;
        }

        /// <summary>
        /// A disabled quest reports Disabled whatever it has stored. With no stored node the status
        /// is Unavailable. Stored strings that ParseStatus does not know also map to Unavailable.
        /// </summary>
        public QuestStatus GetStatus(IPlayer player, string code)
        {
            code = ResolveCode(code);
            if (IsDisabled(code)) return QuestStatus.Disabled;

            var node = GetQuestNodeReadonly(player, code);
            if (node == null) return QuestStatus.Unavailable;

            return ParseStatus(node.GetString("status", "unavailable"));
        }

        /// <summary>
        /// Returns 0 when the quest, its node, its objectives subtree or the objective is missing.
        /// The objective code is looked up exactly, without resolution.
        /// </summary>
        public int GetObjectiveProgress(IPlayer player, string questCode, string objectiveCode)
        {
            var node = GetQuestNodeReadonly(player, ResolveCode(questCode));
            var obj = node?.GetTreeAttribute("objectives")?.GetTreeAttribute(objectiveCode);
            return obj?.GetInt("progress", 0) ?? 0;
        }

        /// <summary>
        /// True only when the objective's stored status is exactly "completed". A "pending" status
        /// or a missing tree both give false.
        /// </summary>
        public bool IsObjectiveComplete(IPlayer player, string questCode, string objectiveCode)
        {
            var node = GetQuestNodeReadonly(player, ResolveCode(questCode));
            var obj = node?.GetTreeAttribute("objectives")?.GetTreeAttribute(objectiveCode);
            return obj?.GetString("status") == "completed";
        }

        /// <summary>
        /// Reads the shared global kill counter for a pattern. It returns 0 on the client, or
        /// before VariablesModSystem has data.
        /// </summary>
        public int GetKillCount(string pattern)
        {
            if (sapi == null) return 0;
            var varSys = sapi.ModLoader.GetModSystem<VariablesModSystem>(true);
            if (varSys?.VarData == null) return 0;
            return int.TryParse(varSys.GetVariable(EnumActivityVariableScope.GlobalScope, "pf:killcount:" + pattern), out int n) ? n : 0;
        }

        /// <summary>
        /// Exposes GetOrAddObjectiveTree to outside callers. It has the same side effect of
        /// creating an objectives tree and an objective tree that starts pending.
        /// </summary>
        public ITreeAttribute GetOrAddObjectiveTreePublic(IServerPlayer player, Quest quest, string objectiveCode)
            => GetOrAddObjectiveTree(player, quest, objectiveCode);

        /// <summary>
        /// A quest is available when it exists, is not disabled, is neither active nor completed,
        /// and every prerequisite exists and is completed. A stored "available" status is not
        /// required.
        /// </summary>
        public bool IsAvailable(IServerPlayer player, string code)
        {
            var quest = GetQuest(code);
            if (quest == null) return false;
            if (IsDisabled(code)) return false;

            var status = GetStatus(player, code);
            if (status == QuestStatus.Active || status == QuestStatus.Completed)
                return false;

            // A prerequisite code that matches no loaded quest makes the quest unavailable, so a
            // typo in a prerequisite blocks it for good.
            foreach (string prereq in quest.Prerequisites)
            {
                if (GetQuest(prereq) == null) return false;
                if (GetStatus(player, prereq) != QuestStatus.Completed) return false;
            }
            return true;
        }

        /// <summary>
        /// Fails for unknown, active, completed or disabled quests. For a server-scope quest the
        /// node is shared, so one player starting it makes it active for everyone.
        /// </summary>
        public bool StartQuest(IServerPlayer player, string code)
        {
            code = ResolveCode(code);
            var quest = GetQuest(code);
            if (quest == null) return false;

            var status = GetStatus(player, code);
            if (status == QuestStatus.Active || status == QuestStatus.Completed)
                return false;

            if (IsDisabled(code))
                return false;

            // An existing node is reused. Any objectives subtree left from an earlier run is kept
            // and not reset here.
            var node = GetQuestNode(player, code, create: true);
            node.SetString("status", "active");
            node.SetLong("startedAt", player.Entity.World.ElapsedMilliseconds);

            // Each objective whose type has a handler gets its start hook. Objectives with
            // unregistered types are skipped without a warning.
            foreach (var obj in quest.Objectives)
            {
                if (objectiveHandlers.TryGetValue(obj.Type, out var handler))
                    handler.OnObjectiveStarted(player, quest, obj);
            }

            // The tree is marked dirty before SyncFlat copies it into flat variables, and the
            // event fires last, so subscribers see state that is already synced.
            MarkDirty(player, quest);
            SyncFlat(player, quest);
            QuestStarted?.Invoke(player, quest);
            api?.Logger.Notification("[Quest] {0} started by {1} (scope={2})",
                code, player.PlayerName, quest.Scope);
            return true;
        }

        /// <summary>
        /// Asks an objective's handler to make progress, for example by taking items, and finishes
        /// the objective and the quest when their thresholds are met. Returns false without changes
        /// on every failed check.
        /// </summary>
        public bool TryDeliver(IServerPlayer player, string questCode, string objectiveCode, Entity npc)
        {
            questCode = ResolveCode(questCode);
            var quest = GetQuest(questCode);
            if (quest == null)
            {
                api?.Logger.Warning("[Quest] TryDeliver: unknown quest '{0}'", questCode);
                return false;
            }

            var qs = GetStatus(player, questCode);
            // Completed quests are still accepted, so objectives beyond RequiredObjectiveCount can
            // still be handed in after the quest is done.
            if (qs != QuestStatus.Active && qs != QuestStatus.Completed)
            {
                api?.Logger.Warning("[Quest] TryDeliver: quest '{0}' is {1}, not deliverable", questCode, qs);
                return false;
            }

            // The objective code is matched exactly, with case counting.
            var obj = quest.Objectives.Find(o => o.Code == objectiveCode);
            if (obj == null)
            {
                api?.Logger.Warning("[Quest] TryDeliver: no objective '{0}' in quest '{1}'", objectiveCode, questCode);
                return false;
            }

            if (IsObjectiveComplete(player, questCode, objectiveCode))
            {
                api?.Logger.Notification("[Quest] TryDeliver: objective '{0}/{1}' already complete", questCode, objectiveCode);
                return false;
            }

            if (!objectiveHandlers.TryGetValue(obj.Type, out var handler))
            {
                api?.Logger.Warning("[Quest] TryDeliver: no handler registered for objective type '{0}'", obj.Type);
                return false;
            }

            var objTree = GetOrAddObjectiveTree(player, quest, objectiveCode);

            // The context offers both inventory helper overloads, exact item code and requirement
            // pattern, under two pairs of names. The handler decides which to use and writes its
            // progress into ObjTree.
            var ctx = new QuestProgressContext
            {
                Api = sapi,
                ObjTree = objTree,
                CountInInventory = CountInInventory,
                TakeFromInventory = TakeFromInventory,

                CountReq = CountInInventory,
                TakeReq = TakeFromInventory,
                Npc = npc,
            };

            // A false result from the handler leaves everything unchanged: no events, no dirty
            // mark and no sync.
            if (!handler.TryProgress(player, quest, obj, ctx))
                return false;

            // Progress is read after the handler has run, because the handler is what updates it
            // in objTree.
            int progress = objTree.GetInt("progress", 0);

            ObjectiveProgressed?.Invoke(player, quest, obj);

            // Objective rewards are applied once, on the call that pushes progress to Required or
            // beyond. Later calls stop at the IsObjectiveComplete check.
            if (progress >= obj.Required)
            {
                objTree.SetString("status", "completed");
                ApplyRewards(player, obj.Rewards, quest, npc);
                ObjectiveCompleted?.Invoke(player, quest, obj);
            }

            MarkDirty(player, quest);
            SyncFlat(player, quest);

            // This check runs after the sync, so quest completion happens on top of state that is
            // already marked and mirrored.
            if (AllObjectivesComplete(player, quest))
            {
                CompleteQuest(player, quest, npc);
            }

            return true;
        }

        /// <summary>
        /// Marks the quest completed, records the time, syncs, grants the quest-level rewards and
        /// sends the player a chat message built from the quest title.
        /// </summary>
        private void CompleteQuest(IServerPlayer player, Quest quest, Entity npc)
        {
            var node = GetQuestNode(player, quest.Code, create: true);
            // The early return makes sure quest rewards and the completed event happen only once,
            // even though TryDeliver still accepts completed quests.
            if (node.GetString("status") == "completed") return;

            node.SetString("status", "completed");
            node.SetLong("completedAt", player.Entity.World.ElapsedMilliseconds);
            MarkDirty(player, quest);
            SyncFlat(player, quest);

            ApplyRewards(player, quest.Rewards, quest, npc);
            QuestCompleted?.Invoke(player, quest);

            api?.Logger.Notification("[Quest] {0} completed quest {1}",
                player.PlayerName, quest.Code);

            sapi?.SendMessage(player, 0,
                Lang.Get("seafarer:quest-completed", Lang.Get(quest.TitleLangKey ?? quest.Code)),
                EnumChatType.Notification);
        }

        /// <summary>
        /// With three objectives and a RequiredObjectiveCount of 2, any two completed objectives
        /// count as done. Without that count, every objective must be completed.
        /// </summary>
        private bool AllObjectivesComplete(IServerPlayer player, Quest quest)
        {
            int required = quest.RequiredObjectiveCount ?? quest.Objectives.Count;
            int done = 0;
            foreach (var obj in quest.Objectives)
            {
                if (IsObjectiveComplete(player, quest.Code, obj.Code)) done++;
            }
            return done >= required;
        }

        /// <summary>
        /// Writes only the flat "quest-&lt;code&gt;-status" variable as "active". It does not touch
        /// any attribute tree, and for player-scope quests it writes under this entity's player
        /// UID.
        /// </summary>
        public void MirrorStartOnClient(EntityPlayer playerEntity, string code)
        {
            code = ResolveCode(code);
            var quest = GetQuest(code);
            if (quest == null) return;

            var varSys = api?.ModLoader.GetModSystem<VariablesModSystem>(true);
            if (varSys == null) return;

            string statusName = "quest-" + CodeToVarName(code) + "-status";
            WriteFlatVar(varSys, playerEntity, quest, statusName, "active");
        }

        /// <summary>
        /// Guesses a delivery's result in the flat variables, working from this entity's inventory
        /// or the kill counter and following the same thresholds as TryDeliver. It never takes
        /// items or applies rewards.
        /// </summary>
        public void MirrorDeliveryOnClient(EntityPlayer playerEntity, string questCode, string objectiveCode)
        {
            questCode = ResolveCode(questCode);
            var quest = GetQuest(questCode);
            if (quest == null) return;

            var obj = quest.Objectives.Find(o => o.Code == objectiveCode);
            if (obj == null) return;

            var varSys = api?.ModLoader.GetModSystem<VariablesModSystem>(true);
            if (varSys == null) return;

            string progressName = $"quest-{CodeToVarName(quest.Code)}-{objectiveCode}-progress";
            int currentProgress = ReadFlatInt(varSys, playerEntity, quest, progressName);

            int newProgress = currentProgress;

            if (obj.Type.Equals("delivery", StringComparison.OrdinalIgnoreCase))
            {
                // Only the remaining amount can be applied: with Required 5 and progress 2, at
                // most 3 more.
                int delta = obj.Required - currentProgress;
                if (delta <= 0) return;

                // Each requirement limits progress to how many full sets the inventory holds. With
                // 7 fish at 2 each and 4 rope at 1 each, that is min(3, 4) = 3. With no
                // requirement of positive quantity, the value stays int.MaxValue and the full
                // remaining amount is applied.
                int maxRatio = int.MaxValue;
                foreach (var req in obj.Items)
                {
                    if (req.Quantity <= 0) continue;
                    int have = CountInInventoryEntity(playerEntity, req);
                    int ratio = have / req.Quantity;
                    if (ratio < maxRatio) maxRatio = ratio;
                }
                int applied = Math.Min(maxRatio, delta);
                if (applied <= 0) return;

                newProgress = currentProgress + applied;
            }
            else if (obj.Type.Equals("kill", StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(obj.Pattern)) return;

                // Kill progress uses the same baseline formula as on the server, reading the
                // shared counter and the objective's baseline from flat variables.
                int live = int.TryParse(varSys.GetVariable(EnumActivityVariableScope.GlobalScope,
                    "pf:killcount:" + obj.Pattern), out int n) ? n : 0;
                string baselineName = $"quest-{CodeToVarName(quest.Code)}-{objectiveCode}-baseline";
                int baseline = ReadFlatInt(varSys, playerEntity, quest, baselineName);
                newProgress = Math.Min(obj.Required, Math.Max(0, live - baseline));
            }
            else
            {
                return;
            }

            bool completed = newProgress >= obj.Required;
            WriteFlatVar(varSys, playerEntity, quest, progressName, newProgress.ToString());

            if (!completed) return;

            string statusName = $"quest-{CodeToVarName(quest.Code)}-{objectiveCode}-status";
            WriteFlatVar(varSys, playerEntity, quest, statusName, "completed");

            // The current objective counts as completed without reading it back. Other objectives
            // are read from their flat status variables, and the quest is flagged completed once
            // enough of them say "completed".
            int requiredCount = quest.RequiredObjectiveCount ?? quest.Objectives.Count;
            int doneCount = 0;
            foreach (var o in quest.Objectives)
            {
                string n = $"quest-{CodeToVarName(quest.Code)}-{o.Code}-status";
                string val = (o.Code == objectiveCode) ? "completed" : ReadFlatString(varSys, playerEntity, quest, n);
                if (val == "completed") doneCount++;
            }
            if (doneCount >= requiredCount)
            {
                string qStatus = "quest-" + CodeToVarName(quest.Code) + "-status";
                WriteFlatVar(varSys, playerEntity, quest, qStatus, "completed");
            }
        }

        /// <summary>
        /// Adds up the stack sizes of every slot whose item code matches the requirement or one of
        /// its alternates.
        /// </summary>
        private static int CountInInventoryEntity(EntityPlayer playerEntity, QuestItemRequirement req)
        {
            int count = 0;
            playerEntity.WalkInventory(s =>
            {
                if (s?.Itemstack?.Collectible?.Code is AssetLocation loc && RequirementMatches(loc, req))
                    count += s.Itemstack.StackSize;
                return true;
            });
            return count;
        }

        /// <summary>
        /// Server-scope quests write global variables. Player-scope quests write the variables of
        /// the entity's player UID.
        /// </summary>
        private static void WriteFlatVar(VariablesModSystem varSys, EntityPlayer player, Quest quest, string name, string value)
        {
            if (quest.Scope == QuestScope.Server)
            {
                varSys.VarData.GlobalVariables[name] = value;
            }
            else
            {
                varSys.SetPlayerVariable(player.PlayerUID, name, value);
            }
        }

        /// <summary>
        /// Reads a flat variable for the quest's scope. A missing player entry or a null value
        /// gives an empty string, which ReadFlatInt turns into 0.
        /// </summary>
        private static string ReadFlatString(VariablesModSystem varSys, EntityPlayer player, Quest quest, string name)
        {
            if (quest.Scope == QuestScope.Server)
            {
                return varSys.VarData.GlobalVariables[name] ?? "";
            }
            if (!varSys.VarData.PlayerVariables.TryGetValue(player.PlayerUID, out var vars)) return "";
            return vars[name] ?? "";
        }

        private static int ReadFlatInt(VariablesModSystem varSys, EntityPlayer player, Quest quest, string name)
        {
            return int.TryParse(ReadFlatString(varSys, player, quest, name), out int n) ? n : 0;
        }

        /// <summary>
        /// Each reward runs in its own try block, so an unknown type or a throwing handler is
        /// logged and the remaining rewards are still granted.
        /// </summary>
        private void ApplyRewards(IServerPlayer player, List<QuestReward> rewards, Quest quest, Entity npc)
        {
            foreach (var reward in rewards)
            {
                try
                {
                    if (rewardHandlers.TryGetValue(reward.Type, out var handler))
                        handler.Grant(reward, player, npc, api);
                    else
                        api?.Logger.Warning("[Quest] Unknown reward type '{0}' in quest {1}", reward.Type, quest.Code);
                }
                catch (Exception ex)
                {
                    api?.Logger.Error("[Quest] Failed to apply reward {0} for quest {1}: {2}\n{3}",
                        reward.Type, quest.Code, ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Compares the full "domain:path" item code against the main wildcard first and then
        /// against each alternate. The first match wins.
        /// </summary>
        internal static bool RequirementMatches(AssetLocation code, QuestItemRequirement req)
        {
            string s = code.ToString();
            if (Vintagestory.API.Util.WildcardUtil.Match(req.Item, s)) return true;
            foreach (var alt in req.Alternates)
            {
                if (Vintagestory.API.Util.WildcardUtil.Match(alt, s)) return true;
            }
            return false;
        }

        /// <summary>
        /// Counts items whose code equals itemCode exactly, with no wildcard matching.
        /// </summary>
        private static int CountInInventory(IServerPlayer player, string itemCode)
        {
            int count = 0;
            var loc = new AssetLocation(itemCode);
            player.Entity.WalkInventory(slot =>
            {
                var stack = slot?.Itemstack;
                if (stack?.Collectible?.Code == loc)
                    count += stack.StackSize;
                return true;
            });
            return count;
        }

        /// <summary>
        /// Removes up to quantity items, slot by slot, in walk order. Asking for 10 from slots of 6
        /// and 8 takes 6, then 4, leaving 4 in the second slot. The callback returns false once
        /// nothing remains, which ends the walk.
        /// </summary>
        private static void TakeFromInventory(IServerPlayer player, string itemCode, int quantity)
        {
            var loc = new AssetLocation(itemCode);
            int remaining = quantity;
            player.Entity.WalkInventory(slot =>
            {
                if (remaining <= 0) return false;
                if (slot?.Itemstack?.Collectible?.Code != loc) return true;

                int take = Math.Min(slot.Itemstack.StackSize, remaining);
                slot.TakeOut(take);
                slot.MarkDirty();
                remaining -= take;

                return remaining > 0;
            });
        }

        /// <summary>
        /// The requirement overload of the item count, matched through RequirementMatches with
        /// wildcards and alternates.
        /// </summary>
        private static int CountInInventory(IServerPlayer player, QuestItemRequirement req)
        {
            int count = 0;
            player.Entity.WalkInventory(slot =>
            {
                if (slot?.Itemstack?.Collectible?.Code is AssetLocation loc && RequirementMatches(loc, req))
                    count += slot.Itemstack.StackSize;
                return true;
            });
            return count;
        }

        /// <summary>
        /// Removes matching items in the same way as the item-code overload, but uses
        /// RequirementMatches to choose the slots.
        /// </summary>
        private static void TakeFromInventory(IServerPlayer player, QuestItemRequirement req, int quantity)
        {
            int remaining = quantity;
            player.Entity.WalkInventory(slot =>
            {
                if (remaining <= 0) return false;
                if (!(slot?.Itemstack?.Collectible?.Code is AssetLocation loc)) return true;
                if (!RequirementMatches(loc, req)) return true;

                int take = Math.Min(slot.Itemstack.StackSize, remaining);
                slot.TakeOut(take);
                slot.MarkDirty();
                remaining -= take;
                return remaining > 0;
            });
        }

        /// <summary>
        /// Returns a quest's node without creating one. Server-scope quests read the client copy on
        /// the client and the saved dictionary on the server. Player-scope quests read the player's
        /// watched attributes and need a non-null player.
        /// </summary>
        private ITreeAttribute GetQuestNodeReadonly(IPlayer player, string code)
        {
            var quest = GetQuest(code);
            if (quest == null) return null;
            if (quest.Scope == QuestScope.Server)
            {
                if (api?.Side == EnumAppSide.Client)
                    return clientServerQuestState.TryGetValue(code, out var ct) ? ct : null;

                return serverQuestState.TryGetValue(code, out var t) ? t : null;
            }
            if (player == null) return null;
            var root = player.Entity.WatchedAttributes.GetTreeAttribute(PlayerQuestTreeKey);
            return root?.GetTreeAttribute(code);
        }

        /// <summary>
        /// With create set, missing nodes and the player's root quest tree are added. Without it,
        /// any missing level returns null. Server-scope quests ignore the player argument.
        /// </summary>
        private ITreeAttribute GetQuestNode(IServerPlayer player, string code, bool create)
        {
            var quest = GetQuest(code);
            if (quest == null) return null;

            if (quest.Scope == QuestScope.Server)
            {
                if (!serverQuestState.TryGetValue(code, out var t))
                {
                    if (!create) return null;
                    t = new TreeAttribute();
                    serverQuestState[code] = t;
                }
                return t;
            }

            if (player == null) return null;
            var root = create
                ? player.Entity.WatchedAttributes.GetOrAddTreeAttribute(PlayerQuestTreeKey)
                : player.Entity.WatchedAttributes.GetTreeAttribute(PlayerQuestTreeKey);
            if (root == null) return null;

            var qt = root.GetTreeAttribute(code);
            if (qt == null && create)
            {
                qt = new TreeAttribute();
                root[code] = qt;
            }
            return qt;
        }

        /// <summary>
        /// Always creates the quest node and objectives subtree when missing. A new objective
        /// starts with status "pending" and progress 0, and no baseline is written here.
        /// </summary>
        private ITreeAttribute GetOrAddObjectiveTree(IServerPlayer player, Quest quest, string objectiveCode)
        {
            var quest_node = GetQuestNode(player, quest.Code, create: true);
            var objs = quest_node.GetTreeAttribute("objectives");
            if (objs == null)
            {
                objs = new TreeAttribute();
                quest_node["objectives"] = objs;
            }

            var obj = objs.GetTreeAttribute(objectiveCode);
            if (obj == null)
            {
                obj = new TreeAttribute();
                obj.SetString("status", "pending");
                obj.SetInt("progress", 0);
                objs[objectiveCode] = obj;
            }
            return obj;
        }

        /// <summary>
        /// Player-scope changes reach clients through the watched attribute path being marked
        /// dirty. Server-scope changes go out as a ServerQuestUpdate broadcast.
        /// </summary>
        private void MarkDirty(IServerPlayer player, Quest quest)
        {
            if (quest.Scope == QuestScope.Player)
            {
                player.Entity.WatchedAttributes.MarkPathDirty(PlayerQuestTreeKey);
            }
            else
            {
                MarkServerQuestDirty(quest.Code);
            }
        }

        /// <summary>
        /// Copies a quest's tree into flat variables named "quest-&lt;code&gt;-status" and, for
        /// each objective with a tree, "-status", "-progress" and "-baseline". It then sends the
        /// whole VarData. It does nothing until VariablesModSystem has global variable data.
        /// </summary>
        private void SyncFlat(IServerPlayer player, Quest quest)
        {
            var varSys = api?.ModLoader.GetModSystem<VariablesModSystem>(true);
            if (varSys == null) return;

            if (varSys.VarData == null || varSys.VarData.GlobalVariables == null)
            {
                return;
            }

            // A missing node is written as "unavailable". The objective variables are then left
            // untouched.
            var node = GetQuestNode(player, quest.Code, false);
            string status = node?.GetString("status", "unavailable") ?? "unavailable";

            string statusName = "quest-" + CodeToVarName(quest.Code) + "-status";
            if (quest.Scope == QuestScope.Server)
            {
                varSys.VarData.GlobalVariables[statusName] = status;
            }
            else if (player != null)
            {
                varSys.SetPlayerVariable(player.PlayerUID, statusName, status);
            }

            if (node != null)
            {
                var objs = node.GetTreeAttribute("objectives");
                if (objs != null)
                {
                    foreach (var obj in quest.Objectives)
                    {
                        var objTree = objs.GetTreeAttribute(obj.Code);
                        if (objTree != null)
                        {
                            string objStatus = objTree.GetString("status", "pending");
                            string objProgress = objTree.GetInt("progress", 0).ToString();
                            string objBaseline = objTree.GetInt("baseline", 0).ToString();

                            if (quest.Scope == QuestScope.Server)
                            {
                                varSys.VarData.GlobalVariables[$"quest-{CodeToVarName(quest.Code)}-{obj.Code}-status"] = objStatus;
                                varSys.VarData.GlobalVariables[$"quest-{CodeToVarName(quest.Code)}-{obj.Code}-progress"] = objProgress;
                                varSys.VarData.GlobalVariables[$"quest-{CodeToVarName(quest.Code)}-{obj.Code}-baseline"] = objBaseline;
                            }
                            else if (player != null)
                            {
                                varSys.SetPlayerVariable(player.PlayerUID, $"quest-{CodeToVarName(quest.Code)}-{obj.Code}-status", objStatus);
                                varSys.SetPlayerVariable(player.PlayerUID, $"quest-{CodeToVarName(quest.Code)}-{obj.Code}-progress", objProgress);
                                varSys.SetPlayerVariable(player.PlayerUID, $"quest-{CodeToVarName(quest.Code)}-{obj.Code}-baseline", objBaseline);
                            }
                        }
                    }
                }
            }

            // For a player-scope quest with a null player, no variables are written and nothing is
            // sent.
            BroadcastVarData(varSys, quest, player);
        }

        /// <summary>
        /// Sends the full VarData over the "variable" channel: to every client for server-scope
        /// quests, or to the one player for player-scope quests.
        /// </summary>
        private void BroadcastVarData(VariablesModSystem varSys, Quest quest, IServerPlayer player)
        {
            if (sapi == null) return;
            if (varSys.VarData == null) return;
            var channel = sapi.Network.GetChannel("variable");
            if (channel == null) return;

            if (quest.Scope == QuestScope.Server)
            {
                channel.BroadcastPacket(varSys.VarData);
            }
            else if (player != null)
            {
                channel.SendPacket(varSys.VarData, player);
            }
        }

        /// <summary>
        /// Maps stored status strings to QuestStatus. Any other string, including objective values
        /// such as "pending", becomes Unavailable.
        /// </summary>
        private static QuestStatus ParseStatus(string s) => s switch
        {
            "active" => QuestStatus.Active,
            "completed" => QuestStatus.Completed,
            "available" => QuestStatus.Available,
            "disabled" => QuestStatus.Disabled,
            _ => QuestStatus.Unavailable,
        };

        /// <summary>
        /// Kill patterns from all loaded kill objectives. LoadQuests rebuilds this set, and
        /// OnEntityDeath reads it to choose which counters to raise.
        /// </summary>
        private readonly HashSet<string> killPatterns = new();
    }
}
