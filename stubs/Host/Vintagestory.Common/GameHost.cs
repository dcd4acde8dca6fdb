// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    /// <summary>
    /// The host's part: loads mods, starts their ModSystems on a server and a client stand-in, joins players,
    /// runs typed chat lines and advances time.
    /// </summary>
    public class GameHost : IDisposable
    {
        public class LoadedMod
        {
            public Assembly Assembly;
            public string Folder;
            public ModInfo Info;
            public Mod ServerMod;
            public Mod ClientMod;
            public readonly List<string> Report = new List<string>();
            public readonly List<Exception> Errors = new List<Exception>();
        }

        readonly bool ownsDataPath;
        readonly List<(ModSystem system, LoadedMod mod)> started = new List<(ModSystem, LoadedMod)>();
        public readonly List<LoadedMod> Mods = new List<LoadedMod>();
        /// <summary>The host game's own content: its ModSystems (e.g. WeatherSystemServer) start before the parts' ones.</summary>
        public readonly LoadedMod Game;
        public readonly NetworkHub Hub = new NetworkHub();
        public ServerCoreAPI Server { get; }
        public ClientCoreAPI Client { get; }
        public string DataPath { get; }
        public string AdminName = "Admin";
        public int FrameMs = 50;
        bool levelFinalized;

        public GameHost(string dataPath = null)
        {
            ownsDataPath = dataPath == null;
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "vshost-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Vintagestory.API.Config.GamePaths.DataPath = DataPath;
            var assets = new AssetManager();
            assets.AddFolder(Path.Combine(AppContext.BaseDirectory, "hostassets"));
            Server = new ServerCoreAPI(DataPath, assets, Hub);
            Client = new ClientCoreAPI(DataPath, assets, Hub);
            Server.WorldImpl.SavegameIdentifierSource = Client.WorldImpl.SavegameIdentifierSource = () => Server.WorldManagerImpl.SaveGameImpl.SavegameIdentifier;
            Client.WorldImpl.SeedSource = () => Server.WorldManagerImpl.Seed;
            Hub.ClientPlayer = () => Server.ServerImpl.Players.FirstOrDefault(p => p.PlayerName != AdminName) ?? Server.ServerImpl.Players.FirstOrDefault();
            Hub.ServerEntity = id => Server.WorldImpl.GetEntityById(id);
            Hub.ServerBlockEntity = pos => Server.WorldImpl.BlockAccessor.GetBlockEntity(pos);
            Hub.ClientBlockEntity = pos => Client.WorldImpl.BlockAccessor.GetBlockEntity(pos);
            Hub.ClientEntity = id => Client.WorldImpl.GetEntityById(id);
            Client.SendToServer = line => RunServerLine(line, (ServerPlayer)Hub.ClientPlayer());
            Game = new LoadedMod { Assembly = typeof(GameHost).Assembly, Info = new ModInfo { ModID = "game", Name = "Game" } };
            Game.ServerMod = NewMod(Game, Server);
            Game.ClientMod = NewMod(Game, Client);
            // The game's own classes that its entity types (hostassets/game/entities) name.
            foreach (CoreAPIBase api in new CoreAPIBase[] { Server, Client })
            {
                api.RegisterEntity("EntityPlayer", typeof(EntityPlayer));
                api.RegisterEntity("EntityAgent", typeof(EntityAgent));
                api.RegisterEntityBehaviorClass("health", typeof(Vintagestory.GameContent.EntityBehaviorHealth));
                api.RegisterEntityBehaviorClass("hunger", typeof(Vintagestory.GameContent.EntityBehaviorHunger));
                api.RegisterEntityBehaviorClass("taskai", typeof(Vintagestory.GameContent.EntityBehaviorTaskAI));
                api.RegisterEntityBehaviorClass("collectitems", typeof(Vintagestory.GameContent.EntityBehaviorCollectEntities));
                api.RegisterEntityBehaviorClass("playerinventory", typeof(Vintagestory.GameContent.EntityBehaviorPlayerInventory));
                api.RegisterEntityBehaviorClass("temporalstabilityaffected", typeof(Vintagestory.GameContent.EntityBehaviorTemporalStabilityAffected));
                api.RegisterEntityBehaviorClass("bodytemperature", typeof(Vintagestory.GameContent.EntityBehaviorBodyTemperature));
                api.RegisterEntityBehaviorClass("skinnableplayer", typeof(Vintagestory.GameContent.EntityBehaviorExtraSkinnable));
                api.RegisterEntityBehaviorClass("controlledphysics", typeof(Vintagestory.GameContent.EntityBehaviorControlledPhysics));
                api.RegisterEntityBehaviorClass("passivephysics", typeof(Vintagestory.GameContent.EntityBehaviorPassivePhysics));
            }
            Vintagestory.GameContent.AiTaskRegistry.Register<Vintagestory.GameContent.AiTaskIdle>("idle");
            Vintagestory.GameContent.AiTaskRegistry.Register<Vintagestory.GameContent.AiTaskSeekEntity>("seekentity");
            Vintagestory.GameContent.AiTaskRegistry.Register<Vintagestory.GameContent.AiTaskMeleeAttack>("meleeattack");
            Vintagestory.GameContent.AiTaskRegistry.Register<Vintagestory.GameContent.AiTaskFleeEntity>("fleeentity");
        }

        /// <summary>Adds a mod: its assembly and its folder (modinfo.json, assets/).</summary>
        public LoadedMod AddMod(Assembly assembly, string folder)
        {
            var info = new ModInfo { ModID = Path.GetFileName(folder)?.ToLowerInvariant(), Name = Path.GetFileName(folder) };
            var infoPath = folder == null ? null : Path.Combine(folder, "modinfo.json");
            if (infoPath != null && File.Exists(infoPath))
            {
                // Only modid, name, version, type, description and side are read from modinfo.json
                // here; a mod's declared dependencies are not checked, unlike the game, which
                // refuses to load a mod whose required dependencies are missing.
                var j = JObject.Parse(File.ReadAllText(infoPath));
                info.ModID = (string)(j["modid"] ?? j["modID"] ?? j["ModID"]) ?? info.ModID;
                info.Name = (string)(j["name"] ?? j["Name"]) ?? info.Name;
                info.Version = (string)(j["version"] ?? j["Version"]) ?? info.Version;
                info.Type = (string)(j["type"] ?? j["Type"]) ?? info.Type;
                info.Description = (string)(j["description"] ?? j["Description"]);
                var side = (string)(j["side"] ?? j["Side"]);
                if (side != null && Enum.TryParse<EnumAppSide>(side, true, out var s)) info.Side = s;
            }
            if (folder != null)
            {
                Server.AssetsImpl.AddFolder(Path.Combine(folder, "assets"));
            }
            var mod = new LoadedMod { Assembly = assembly, Folder = folder, Info = info };
            mod.ServerMod = NewMod(mod, Server);
            mod.ClientMod = NewMod(mod, Client);
            Mods.Add(mod);
            return mod;
        }

        static Mod NewMod(LoadedMod mod, CoreAPIBase api)
        {
            var m = new Mod { Info = mod.Info, Logger = new LoggerBase("[" + mod.Info.ModID + "] "), SourcePath = mod.Folder, FileName = mod.Assembly.GetName().Name + ".dll" };
            api.ModLoaderImpl.ModList.Add(m);
            return m;
        }

        public static IEnumerable<Type> SystemTypes(Assembly asm)
        {
            Type[] types;
            try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.Where(t => typeof(ModSystem).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null);
        }

        /// <summary>Starts every mod's systems on the server, then on the client.</summary>
        public void Start()
        {
            StartSide(Server, m => m.ServerMod);
            Server.ServerImpl.CurrentRunPhase = EnumServerRunPhase.RunGame;
            foreach (var phase in new[] { EnumServerRunPhase.Initialization, EnumServerRunPhase.Configuration, EnumServerRunPhase.LoadGamePre, EnumServerRunPhase.ModsAndConfigReady, EnumServerRunPhase.GameReady, EnumServerRunPhase.LoadGame, EnumServerRunPhase.WorldReady, EnumServerRunPhase.RunGame })
            {
                // The save game is loaded before the game runs.
                if (phase == EnumServerRunPhase.RunGame) Guard(null, "SaveGameLoaded", () => Server.EventImpl.TriggerSaveGameLoaded());
                // The world generators are set up once the game is loaded, before the world is.
                if (phase == EnumServerRunPhase.WorldReady) Guard(null, "InitWorldGenerator", () => Server.EventImpl.TriggerInitWorldGenerator("standard"));
                Guard(null, "RunPhase " + phase, () => Server.EventImpl.TriggerRunPhase(phase));
            }
            // The client gets the server's world config, as a joining client does.
            Client.WorldImpl.Config.MergeTree(Server.WorldImpl.Config);
            StartSide(Client, m => m.ClientMod);
            Guard(null, "BlockTexturesLoaded", () => Client.EventImpl.TriggerBlockTexturesLoaded());
        }

        void StartSide(CoreAPIBase api, Func<LoadedMod, Mod> modOf)
        {
            var systems = new List<(ModSystem sys, LoadedMod mod)>();
            int order = 0;
            var ordered = new List<(ModSystem, LoadedMod, int)>();
            foreach (var lm in Mods.Prepend(Game))
            {
                if (!lm.Info.Side.HasFlag(api.Side)) continue;
                foreach (var t in SystemTypes(lm.Assembly).OrderBy(t => t.FullName, StringComparer.Ordinal))
                {
                    ModSystem sys;
                    try
                    {
                        sys = (ModSystem)Activator.CreateInstance(t, true);
                        sys.Mod = modOf(lm);
                        if (!sys.ShouldLoad(api)) continue;
                    }
                    catch (Exception e) { Record(lm, t.Name + " create/ShouldLoad", e); continue; }
                    ordered.Add((sys, lm, order++));
                }
            }
            foreach (var (sys, lm, _) in ordered.OrderBy(x => x.Item1.ExecuteOrder()).ThenBy(x => x.Item3))
            {
                systems.Add((sys, lm));
                modOf(lm).SystemsList.Add(sys);
                api.ModLoaderImpl.SystemList.Add(sys);
            }
            foreach (var (sys, lm) in systems) Call(api, sys, lm, "StartPre", () => sys.StartPre(api));
            foreach (var (sys, lm) in systems) Call(api, sys, lm, "Start", () => sys.Start(api));
            foreach (var (sys, lm) in systems) Call(api, sys, lm, "AssetsLoaded", () => sys.AssetsLoaded(api));
            LoadEntityTypes(api);
            foreach (var (sys, lm) in systems) Call(api, sys, lm, "AssetsFinalize", () => sys.AssetsFinalize(api));
            foreach (var (sys, lm) in systems)
            {
                if (api is ServerCoreAPI s) Call(api, sys, lm, "StartServerSide", () => sys.StartServerSide(s));
                else Call(api, sys, lm, "StartClientSide", () => sys.StartClientSide((ClientCoreAPI)api));
                lm.Report.Add($"{api.Side}: {sys.GetType().FullName} started");
                started.Add((sys, lm));
            }
        }

        /// <summary>Loads the types of the assets' entities/, blocktypes/ and itemtypes/ folders into the side's world, after the
        /// patches/ assets are applied: each variant's code (in the asset's domain) with its class, attributes and behaviours (a block's shape too).</summary>
        static void LoadEntityTypes(CoreAPIBase api)
        {
            var patches = new List<(JObject op, string domain)>();
            foreach (var asset in api.AssetsImpl.GetMany("patches/"))
            {
                try { foreach (JObject op in JArray.Parse(asset.ToText())) patches.Add((op, asset.Location.Domain)); }
                catch (Exception e) { api.Logger.Warning("Patch {0} not loaded: {1}", asset.Location, e.Message); }
            }
            foreach (var folder in new[] { "entities/", "blocktypes/", "itemtypes/" })
            foreach (var asset in api.AssetsImpl.GetMany(folder))
            {
                try
                {
                    var j = JObject.Parse(asset.ToText());
                    // Every patch operation aimed at this file is applied, whatever side or
                    // dependsOn fields it carries, unlike the game, which skips patches that those
                    // fields rule out.
                    foreach (var (op, domain) in patches)
                    {
                        var file = AssetLocation.Create((string)op["file"], domain);
                        if (file.Domain != asset.Location.Domain || !file.Path.ToLowerInvariant().Equals(asset.Location.Path) && file.Path.ToLowerInvariant() + ".json" != asset.Location.Path) continue;
                        try { ApplyPatch(j, op); }
                        catch (Exception e) { api.Logger.Warning("Patch {0} on {1} not applied: {2}", op["path"], asset.Location, e.Message); }
                    }
                    foreach (var (suffix, variant) in Variants(j))
                    {
                        // Properties written per variant with a ByType key are not resolved here,
                        // so every variant of a type gets the same class, attributes, behaviours
                        // and shape, unlike the game, which picks each ByType value by matching
                        // the variant's code.
                        var code = AssetLocation.Create(Value(j, "code") + suffix, asset.Location.Domain);
                        var attributes = j.GetValue("attributes", StringComparison.OrdinalIgnoreCase) is JToken a ? new Vintagestory.API.Datastructures.JsonObject(a) : null;
                        if (folder == "entities/")
                        {
                            if (api.WorldImpl.GetEntityType(code) != null) continue;
                            Vintagestory.API.Datastructures.JsonObject[] Sided(string side) => (j[side]?["behaviors"] as JArray)?.Select(b => new Vintagestory.API.Datastructures.JsonObject(b)).ToArray() ?? new Vintagestory.API.Datastructures.JsonObject[0];
                            var box = j.GetValue("collisionBoxSize", StringComparison.OrdinalIgnoreCase);
                            api.WorldImpl.EntityTypes.Add(new Vintagestory.API.Common.Entities.EntityProperties { Code = code, Class = Value(j, "class"), Variant = variant, Attributes = attributes,
                                CollisionBoxSize = box == null ? new Vintagestory.API.MathTools.Vec2f(0.5f, 0.5f) : new Vintagestory.API.MathTools.Vec2f((float)box["x"], (float)box["y"]),
                                EyeHeight = (double?)j.GetValue("eyeHeight", StringComparison.OrdinalIgnoreCase) ?? 0.1,
                                Server = new Vintagestory.API.Common.Entities.EntityServerProperties { BehaviorsAsJsonObj = Sided("server") },
                                Client = new Vintagestory.API.Common.Entities.EntityClientProperties { BehaviorsAsJsonObj = Sided("client"), RendererName = (string)j["client"]?["renderer"] } });
                            continue;
                        }
                        if (api.WorldImpl.GetBlock(code) != null || api.WorldImpl.GetItem(code) != null) continue;
                        var cls = Value(j, "class");
                        var type = cls == null ? (folder == "blocktypes/" ? typeof(Block) : typeof(Item)) : (folder == "blocktypes/" ? api.Registered.GetBlockClass(cls) : api.Registered.GetItemClass(cls)) ?? throw new Exception("no class registered as " + cls);
                        var obj = (CollectibleObject)Activator.CreateInstance(type);
                        obj.Code = code;
                        obj.Class = cls;
                        obj.VariantStrict = variant;
                        obj.Attributes = attributes;
                        var behaviors = new List<CollectibleBehavior>();
                        foreach (var b in j.GetValue("behaviors", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray())
                        {
                            var name = (string)b["name"];
                            var bt = (obj is Block ? api.Registered.GetBlockBehaviorClass(name) : null) ?? api.Registered.GetCollectibleBehaviorClass(name) ?? throw new Exception("no behavior class registered as " + name);
                            var behavior = (CollectibleBehavior)Activator.CreateInstance(bt, obj);
                            behavior.Initialize(b["properties"] == null ? null : new Vintagestory.API.Datastructures.JsonObject(b["properties"]));
                            behaviors.Add(behavior);
                        }
                        obj.CollectibleBehaviors = behaviors.ToArray();
                        if (obj is Block block)
                        {
                            block.BlockBehaviors = behaviors.OfType<BlockBehavior>().ToArray();
                            block.EntityClass = Value(j, "entityClass");
                            if (j.GetValue("shape", StringComparison.OrdinalIgnoreCase)?["base"] is JToken shape) block.Shape = new CompositeShape { Base = AssetLocation.Create((string)shape, asset.Location.Domain) };
                            if (Value(j, "blockmaterial") is string mat) block.BlockMaterial = Enum.Parse<EnumBlockMaterial>(mat, true);
                            api.WorldImpl.AddBlock(block);
                        }
                        else api.WorldImpl.AddItem((Item)obj);
                    }
                }
                catch (Exception e) { api.Logger.Warning("Type {0} not loaded: {1}", asset.Location, e.Message); }
            }
        }

        static string Value(JObject j, string key) => (string)j.GetValue(key, StringComparison.OrdinalIgnoreCase);

        /// <summary>Each variant of the type's variantgroups (all combinations of their states, in order): its code suffix and values.</summary>
        static IEnumerable<(string suffix, Dictionary<string, string> variant)> Variants(JObject j)
        {
            // Every group's states are always multiplied together here; a variant group's combine,
            // skipVariants and allowedVariants settings are not read, unlike the game, which uses
            // them to add groups side by side or to drop or keep chosen variants.
            IEnumerable<(string, Dictionary<string, string>)> all = new[] { ("", new Dictionary<string, string>()) };
            foreach (var g in j.GetValue("variantgroups", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray())
            {
                var group = (string)g["code"];
                var states = g["states"].Select(st => (string)st).ToList();
                all = all.SelectMany(v => states.Select(st => (v.Item1 + "-" + st, new Dictionary<string, string>(v.Item2) { [group] = st }))).ToList();
            }
            return all;
        }

        /// <summary>One operation of a patch asset: "add" (a path ending in "/-" appends to the array), "replace" or "remove" at the slash-separated path.</summary>
        static void ApplyPatch(JObject root, JObject op)
        {
            var path = ((string)op["path"]).Trim('/').Split('/');
            JToken parent = root;
            foreach (var key in path.Take(path.Length - 1)) parent = parent is JArray pa ? pa[int.Parse(key)] : parent[key] ?? throw new Exception("no " + key);
            var last = path[^1];
            // Any op other than remove acts as replace here, and add differs from it only inside
            // an array; ops the game also accepts, such as addmerge, addeach, move and copy, just
            // set the op's value (null when it carries none) instead of merging, moving or
            // copying.
            var kind = (string)op["op"];
            var value = op["value"]?.DeepClone();
            if (parent is JArray arr)
            {
                if (kind == "remove") arr.RemoveAt(int.Parse(last));
                else if (last == "-") arr.Add(value);
                else if (kind == "add") arr.Insert(int.Parse(last), value);
                else arr[int.Parse(last)] = value;
            }
            else if (kind == "remove") ((JObject)parent).Remove(last);
            else parent[last] = value;
        }

        void Call(CoreAPIBase api, ModSystem sys, LoadedMod lm, string what, Action action)
        {
            int regs = api.Registered.Log.Count;
            var cmds = api.ChatCommandsImpl.Names.ToHashSet();
            var chans = ChannelNames(api).ToHashSet();
            int ticks = api.EventBase.ListenerCount;
            int renderers = (api as ClientCoreAPI)?.EventImpl.Renderers.Count ?? 0;
            int gens = (api as ServerCoreAPI)?.EventImpl.ChunkColumnGenerationHandlers.Count ?? 0;
            var weather = api.ModLoaderImpl.GetModSystem<Vintagestory.GameContent.WeatherSystemServer>();
            int strikes = weather?.LightningImpactEndHandlerCount ?? 0;
            var aiTasks = Vintagestory.GameContent.AiTaskRegistry.TaskTypes.Keys.ToHashSet();
            try { action(); }
            catch (Exception e) { Record(lm, $"{api.Side} {sys.GetType().Name}.{what}", e); }
            foreach (var r in api.Registered.Log.Skip(regs)) lm.Report.Add($"{api.Side}: registered {r}");
            foreach (var t in Vintagestory.GameContent.AiTaskRegistry.TaskTypes.Where(t => !aiTasks.Contains(t.Key))) lm.Report.Add($"{api.Side}: registered aitask {t.Key} -> {t.Value.FullName}");
            foreach (var c in api.ChatCommandsImpl.Names.Where(n => !cmds.Contains(n))) lm.Report.Add($"{api.Side}: command {(api.Side == EnumAppSide.Server ? "/" : ".")}{c}");
            foreach (var c in ChannelNames(api).Where(n => !chans.Contains(n))) lm.Report.Add($"{api.Side}: channel {c}");
            if (api is ClientCoreAPI capi) foreach (var r in capi.EventImpl.Renderers.Skip(renderers)) lm.Report.Add($"Client: renderer {r.renderer.GetType().Name} ({r.stage})");
            if (api.EventBase.ListenerCount > ticks) lm.Report.Add($"{api.Side}: {api.EventBase.ListenerCount - ticks} tick listener(s)");
            if (api is ServerCoreAPI sapi) foreach (var g in sapi.EventImpl.ChunkColumnGenerationHandlers.Skip(gens)) lm.Report.Add($"Server: world-gen handler {g.pass} {g.worldType}");
            if ((weather?.LightningImpactEndHandlerCount ?? 0) > strikes) lm.Report.Add($"{api.Side}: lightning impact handler");
        }

        IEnumerable<string> ChannelNames(CoreAPIBase api) => api is ServerCoreAPI ? Hub.ServerChannels.Keys : Hub.ClientChannels.Keys;

        void Record(LoadedMod lm, string where, Exception e)
        {
            if (e is TargetInvocationException tie && tie.InnerException != null) e = tie.InnerException;
            lm?.Errors.Add(e);
            lm?.Report.Add($"FAILED {where}: {e.GetType().Name}: {e.Message}");
            if (lm == null) Errors.Add(e);
        }

        public readonly List<Exception> Errors = new List<Exception>();
        public IEnumerable<Exception> AllErrors => Errors.Concat(Mods.Prepend(Game).SelectMany(m => m.Errors));

        void Guard(LoadedMod lm, string where, Action action)
        {
            try { action(); } catch (Exception e) { Record(lm, where, e); if (lm == null) Console.Error.WriteLine($"FAILED {where}: {e}"); }
        }

        /// <summary>A player joins the server; the first joined (non-admin) player is the stand-in client's own player.</summary>
        public ServerPlayer Join(string name, string roleCode = null)
        {
            var existing = Server.ServerImpl.Players.OfType<ServerPlayer>().FirstOrDefault(p => p.PlayerName == name);
            if (existing != null) return existing;
            // The uid is built from the name, unlike the game, where a player's uid comes from
            // their account.
            var uid = "uid-" + name;
            var sp = new ServerPlayer { PlayerUID = uid, PlayerName = name, ClientId = Server.WorldImpl.Players.Count + 1 };
            sp.Data.PlayerUID = uid;
            sp.Data.LastKnownPlayername = name;
            sp.World.PlayerUID = uid;
            // Any role code other than admin gets privilege level 0 and the same fixed privilege
            // list here, unlike the game, where each role's privilege level and privileges come
            // from the server config.
            sp.RoleLookup = code => new PlayerRole { Code = code, Name = code, PrivilegeLevel = code == "admin" ? 99999 : 0, Privileges = code == "admin" ? Privilege.AllCodes().ToList() : new List<string> { Privilege.chat, Privilege.buildblocks, Privilege.useblock, Privilege.attackcreatures, Privilege.attackplayers, Privilege.selfkill, Privilege.ownchatgroups, Privilege.claimland } };
            sp.SetRole(roleCode ?? (name == AdminName ? "admin" : Server.ServerImpl.ConfigImpl.DefaultRoleCode));
            sp.Inventory = new PlayerInventoryManager(sp, Server);
            sp.OnDisconnect = p => Leave(p.PlayerName);
            var entity = new EntityPlayer { PlayerUID = uid, Code = new AssetLocation("game:player") };
            // Every joining player's entity starts at this one fixed position, unlike the game,
            // which places a player at the world spawn or where they last were.
            entity.ServerPos.SetPos(512000, 120, 512000);
            sp.Entity = entity;
            // The last hotbar slot is the player's off hand.
            entity.LeftHandItemSlot = sp.Inventory.GetHotbarInventory()[InventoryPlayerHotbar.OffHandSlotId];
            Server.WorldImpl.Players.Add(sp);
            Server.WorldImpl.SpawnEntity(entity);
            Guard(null, "PlayerCreate", () => Server.EventImpl.TriggerPlayerCreate(sp));
            Guard(null, "PlayerJoin", () => Server.EventImpl.TriggerPlayerJoin(sp));
            Guard(null, "PlayerNowPlaying", () => Server.EventImpl.TriggerPlayerNowPlaying(sp));

            var cp = new ClientPlayer { PlayerUID = uid, PlayerName = name, ClientId = sp.ClientId, Privileges = sp.Privileges, RoleCode = sp.RoleCode };
            cp.World.PlayerUID = uid;
            cp.Inventory = new PlayerInventoryManager(cp, Client);
            // The server hands the player's own further inventories to the client, made there from the client's registered class.
            foreach (var inv in sp.Inventory.Inventories.Values.OfType<InventoryBase>().Where(i => !cp.Inventory.Inventories.ContainsKey(i.InventoryID)).ToList())
            {
                var copy = Client.Registered.CreateInventory(inv.ClassName, inv.InventoryID, Client);
                if (copy == null) continue;
                var tree = new Vintagestory.API.Datastructures.TreeAttribute();
                inv.ToTreeAttributes(tree);
                copy.FromTreeAttributes(tree);
                cp.Inventory.Inventories[copy.InventoryID] = copy;
            }
            var centity = new EntityPlayer { PlayerUID = uid, Code = entity.Code, EntityId = entity.EntityId };
            centity.ServerPos.SetPos(entity.ServerPos);
            cp.Entity = centity;
            centity.LeftHandItemSlot = cp.Inventory.GetHotbarInventory()[InventoryPlayerHotbar.OffHandSlotId];
            Client.WorldImpl.Players.Add(cp);
            bool own = Hub.ClientPlayer()?.PlayerUID == uid;
            if (own) Client.WorldImpl.Player = cp;
            // The client knows its own player's uid from its login, before its entity arrives.
            if (own) Client.SettingsImpl.String["playeruid"] = uid;
            Client.WorldImpl.SpawnEntity(centity);
            SyncWatchedAttributes();
            Guard(null, "client PlayerJoin", () => Client.EventImpl.TriggerPlayerJoin(cp));
            Guard(null, "client PlayerEntitySpawn", () => Client.EventImpl.TriggerPlayerEntitySpawn(cp));
            if (own && !levelFinalized)
            {
                levelFinalized = true;
                Guard(null, "hotbar", () => Client.GuiImpl.RegisterDialog(new Vintagestory.Client.NoObf.HudHotbar(Client)));
                Guard(null, "character dialog", () => Client.GuiImpl.RegisterDialog(new Vintagestory.Client.NoObf.GuiDialogCharacter(Client)));
                Guard(null, "LevelFinalize", () => Client.EventImpl.TriggerLevelFinalize());
                // The dialogs registered so far learn that the own player's data arrived.
                foreach (var dialog in Client.GuiImpl.LoadedGuis.ToList()) Guard(null, "OnOwnPlayerDataReceived " + dialog.GetType().Name, () => dialog.OnOwnPlayerDataReceived());
                Guard(null, "IsPlayerReady", () => Client.EventImpl.TriggerIsPlayerReady());
                Client.PlayerReadyFired = true;
            }
            return sp;
        }

        public void Leave(string name)
        {
            var sp = Server.ServerImpl.Players.OfType<ServerPlayer>().FirstOrDefault(p => p.PlayerName == name);
            if (sp == null) return;
            Guard(null, "PlayerDisconnect", () => Server.EventImpl.TriggerPlayerDisconnect(sp));
            Guard(null, "PlayerLeave", () => Server.EventImpl.TriggerPlayerLeave(sp));
            sp.ConnectionState = EnumClientState.Offline;
            Server.WorldImpl.Players.Remove(sp);
            if (sp.Entity != null) Server.WorldImpl.DespawnEntity(sp.Entity, new Vintagestory.API.Common.Entities.EntityDespawnData { Reason = Vintagestory.API.Common.Entities.EnumDespawnReason.Disconnect });
            var cp = Client.WorldImpl.Players.FirstOrDefault(p => p.PlayerUID == sp.PlayerUID) as ClientPlayer;
            if (cp != null)
            {
                Guard(null, "client PlayerLeave", () => Client.EventImpl.TriggerPlayerLeave(cp));
                Client.WorldImpl.Players.Remove(cp);
                if (cp.Entity != null) Client.WorldImpl.LoadedEntities.TryRemove(cp.Entity.EntityId, out _);
            }
        }

        /// <summary>"/cmd args" runs a server command as the admin player, ".cmd args" a client command; returns the answer.</summary>
        public string RunLine(string line)
        {
            line = line.Trim();
            if (line.StartsWith("/")) return RunServerLine(line, Join(AdminName));
            if (line.StartsWith(".")) return Format(Client.ChatCommandsImpl.Run(line.Substring(1), new Caller { Type = EnumCallerType.Player, Player = Client.WorldImpl.Player, FromChatGroupId = 0 }));
            return "Type /command on the server or .command on the client";
        }

        public string RunServerLine(string line, ServerPlayer asPlayer)
        {
            var caller = new Caller { Type = EnumCallerType.Player, Player = asPlayer, Entity = asPlayer?.Entity, Pos = asPlayer?.Entity?.ServerPos.XYZ, FromChatGroupId = 0, CallerRole = asPlayer?.RoleCode, CallerPrivileges = asPlayer?.Privileges };
            return Format(Server.ChatCommandsImpl.Run(line.Substring(1), caller));
        }

        public static string Format(TextCommandResult r)
        {
            if (r == null) return "";
            return r.Status == EnumCommandStatus.Success ? r.StatusMessage ?? "" : $"{r.Status}: {r.StatusMessage}";
        }

        /// <summary>Advances both sides by ms in frames: due listeners and callbacks run, loaded entities tick, the calendar moves.</summary>
        public void Tick(int ms)
        {
            while (ms > 0)
            {
                int step = Math.Min(FrameMs, ms);
                ms -= step;
                Server.EventImpl.Tick(step);
                Server.WorldImpl.CalendarImpl.Tick(step);
                foreach (var e in Server.WorldImpl.LoadedEntities.Values.OrderBy(e => e.EntityId).ToList())
                {
                    // A dead entity stays loaded and ticks until it despawns.
                    Guard(null, "entity tick " + e.Code, () => e.OnGameTick(step / 1000f));
                }
                SyncWatchedAttributes();
                Client.EventImpl.Tick(step);
                Guard(null, "player controls", () => Client.PlayerControl.OnGameTick(step / 1000f));
                foreach (var e in Client.WorldImpl.LoadedEntities.Values.OrderBy(e => e.EntityId).ToList())
                {
                    Guard(null, "client entity tick " + e.Code, () => e.OnGameTick(step / 1000f));
                    if (e is EntityPlayer ep) Guard(null, "player physics " + e.Code, () => ep.PhysicsUpdateWatcher?.Invoke(step / 1000f, ep.Pos.XYZ));
                    Guard(null, "client animation frame " + e.Code, () => (e.AnimManager as AnimationManager)?.OnClientFrame(step / 1000f));
                    if (e.Properties?.Client?.Renderer is Vintagestory.API.Client.EntityRenderer r) Guard(null, "entity renderer " + e.Code, () => { r.BeforeRender(step / 1000f); r.DoRender3DOpaque(step / 1000f, false); });
                }
                Client.WorldImpl.CalendarImpl.TotalHoursValue = Server.WorldImpl.CalendarImpl.TotalHoursValue;
                // The camera looks along the own player's view; the projection takes the field of view setting.
                if (Client.WorldImpl.Player?.Entity is EntityPlayer eye) Client.RenderImpl.LookAlong(eye.Pos.Pitch, eye.Pos.Yaw);
                Guard(null, "3D projection", () => Client.Game.Set3DProjection(Vintagestory.Client.NoObf.ClientSettings.ViewDistance, Client.Settings.Int["fieldOfView"]));
                Guard(null, "sun and moon", () => Client.SunMoonRenderer.OnRenderFrame3D(step / 1000f));
                Client.EventImpl.RenderFrame(step / 1000f);
                Guard(null, "looked-at block", LookAt);
            }
        }

        Vintagestory.API.MathTools.BlockPos lookedAt, serverLookedAt;

        /// <summary>Each frame the client's player's aim picks the block or entity ahead of the eye within picking range (none when it
        /// reaches nothing); the server's player gets the block selection, and on each side the selected block hears of it, firstTick
        /// when the selection changed.</summary>
        void LookAt()
        {
            if (Client.WorldImpl.Player is not ClientPlayer cp || cp.Entity == null) return;
            BlockSelection bs = null; EntitySelection es = null;
            ((IWorldAccessor)Client.WorldImpl).RayTraceForSelection(cp.Entity.Pos.XYZ.Add(cp.Entity.LocalEyePos), cp.Entity.Pos.Pitch, cp.Entity.Pos.Yaw, cp.WorldData.PickingRange, ref bs, ref es);
            cp.CurrentBlockSelection = bs;
            cp.CurrentEntitySelection = es;
            HearLookedAt(cp, bs, ref lookedAt);
            if (Server.WorldImpl.PlayerByUid(cp.PlayerUID) is not ServerPlayer sp) return;
            sp.CurrentBlockSelection = bs?.Clone();
            if (bs != null) sp.CurrentBlockSelection.Block = Server.WorldImpl.BlockAccessor.GetBlock(bs.Position);
            HearLookedAt(sp, sp.CurrentBlockSelection, ref serverLookedAt);
        }

        static void HearLookedAt(IPlayer player, BlockSelection sel, ref Vintagestory.API.MathTools.BlockPos last)
        {
            bool first = sel != null && (last == null || !last.Equals(sel.Position));
            last = sel?.Position.Copy();
            sel?.Block?.OnBeingLookedAt(player, sel, first);
        }

        readonly Dictionary<long, Dictionary<string, byte[]>> syncedWatched = new Dictionary<long, Dictionary<string, byte[]>>();

        /// <summary>The server's watched attributes that changed since the last sync reach the client's copy of the entity, whose listeners hear of each changed path.</summary>
        public void SyncWatchedAttributes()
        {
            foreach (var e in Server.WorldImpl.LoadedEntities.Values.OrderBy(e => e.EntityId).ToList())
            {
                var copy = Client.WorldImpl.GetEntityById(e.EntityId);
                if (copy == null || copy == e) continue;
                if (!syncedWatched.TryGetValue(e.EntityId, out var last)) syncedWatched[e.EntityId] = last = new Dictionary<string, byte[]>();
                var now = new Dictionary<string, byte[]>();
                foreach (var (key, value) in e.WatchedAttributes)
                {
                    using var ms = new MemoryStream();
                    using (var w = new BinaryWriter(ms)) { w.Write(value.GetAttributeId()); value.ToBytes(w); }
                    now[key] = ms.ToArray();
                    // A value reaches the client whenever its bytes differ from the last sync,
                    // even a change inside a nested tree that the server never marked dirty,
                    // unlike the game, where such a nested change is only sent once its path is
                    // marked dirty on the server.
                    if (last.TryGetValue(key, out var was) && was.AsSpan().SequenceEqual(now[key])) continue;
                    copy.WatchedAttributes.SetAttribute(key, value.Clone());
                    copy.WatchedAttributes.MarkPathDirty(key);
                }
                foreach (var key in last.Keys.Where(k => !now.ContainsKey(k)))
                {
                    copy.WatchedAttributes.RemoveAttribute(key);
                    copy.WatchedAttributes.MarkPathDirty(key);
                }
                syncedWatched[e.EntityId] = now;
            }
        }

        public void Dispose()
        {
            for (int i = started.Count - 1; i >= 0; i--)
            {
                var (sys, lm) = started[i];
                try { sys.Dispose(); } catch (Exception e) { Record(lm, sys.GetType().Name + ".Dispose", e); }
            }
            started.Clear();
            if (ownsDataPath) try { Directory.Delete(DataPath, true); } catch (Exception) { }
        }
    }
}
