/*
 * Tests of the Elk Materializer mod system. It tracks mounts that carry an "ownedby" tree, keeps
 * the far chunks of online owners' mounts loaded, and saves its entries under the
 * "elkmaterializer_chunks" save key. It also serves the /emdebug, /emconjure and /emclear commands
 * and writes a range from its YAML config into "cometoowner" AI tasks. Start registers a plain
 * deer entity class and type before the mod starts. SpawnDeer places a deer with an optional
 * owner, and Saved reads the stored JSON back as text. The tests tick the host for 5000 ms so the
 * tracking pass runs before checks are made.
 */
using System;
using System.IO;
using System.Text;
using ElkMaterializer;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.Common;
using Xunit;

namespace Tests.P023
{
    public class P023ElkMaterializerTests
    {
        const string Part = "023_ElkMaterializer";
        /// <summary>
        /// Key of the tracked entries in the save game; both the save test and Saved read it.
        /// </summary>
        const string SaveKey = "elkmaterializer_chunks";

        /// <summary>
        /// A plain entity class, registered under "P023Deer" so the deer entity type can be
        /// created.
        /// </summary>
        public class P023Deer : EntityAgent { }

        static GameHost Start(Action<GameHost> beforeStart = null) => TestHost.Start(typeof(ElkMaterializerModSystem), Part, h =>
        {
            h.Server.RegisterEntity("P023Deer", typeof(P023Deer));
            h.Server.WorldImpl.EntityTypes.Add(new EntityProperties { Code = new AssetLocation("game:tameddeer-stag"), Class = "P023Deer" });
            beforeStart?.Invoke(h);
        });

        /// <summary>Players stand at 512000/120/512000; by default the deer is 1000 blocks east of them.</summary>
        static Entity SpawnDeer(GameHost host, string ownerName, double x = 513000)
        {
            var deer = host.Server.ClassRegistry.CreateEntity(host.Server.WorldImpl.GetEntityType(new AssetLocation("game:tameddeer-stag")));
            deer.ServerPos.SetPos(x, 120, 512000);
            if (ownerName != null)
            {
                // The owner tree holds a uid and a name; the debug output shows the name, and the
                // orphan check treats an entry without an owner uid as orphaned.
                var owner = deer.WatchedAttributes.GetOrAddTreeAttribute("ownedby");
                owner.SetString("uid", "uid-" + ownerName);
                owner.SetString("name", ownerName);
            }
            host.Server.WorldImpl.SpawnEntity(deer);
            return deer;
        }

        static string Saved(GameHost host) => Encoding.UTF8.GetString(host.Server.WorldManagerImpl.SaveGameImpl.GetData(SaveKey));

        [Fact]
        public void TickTracksOwnedMountsAndKeepsOnlyFarChunksOfOnlineOwnersLoaded()
        {
            using var host = Start();
            host.Join("Bob");
            var far = SpawnDeer(host, "Bob");
            SpawnDeer(host, "Bob", 512010);      // near the players: the game keeps it loaded
            SpawnDeer(host, "Carl", 514000);     // owner offline
            SpawnDeer(host, null, 515000);       // no owner: not tracked

            host.Tick(5000);

            var chunks = host.Server.WorldManagerImpl.MapChunks;
            // The key is the chunk column (513000 / 32 = 16031, 512000 / 32 = 16000). Only this
            // chunk is marked, since the near deer is kept loaded by the players, Carl is offline
            // and the unowned deer is not tracked.
            Assert.Equal(1, chunks[(513000 / 32, 16000)].FreshMarks);
            Assert.Single(chunks);
            var debug = host.RunLine("/emdebug");
            // Three entries are counted: the three owned deer. The ownerless one is left out.
            Assert.Contains("Tracked (3):", debug);
            Assert.Contains($"ID=[{far.EntityId}] LOADED game:tameddeer-stag", debug);
            Assert.Contains("owner: Bob [ONLINE]", debug);
            Assert.Contains("owner: Carl [offline]", debug);
        }

        [Fact]
        public void SaveKeepsSnapshotsAndALoadedSaveBringsEntriesBackUnloaded()
        {
            SaveGame save;
            long id;
            using (var first = Start())
            {
                first.Join("Bob");
                id = SpawnDeer(first, "Bob").EntityId;
                first.Tick(5000);
                // A world save makes the system store its entries with the entity code snapshot
                // and chunk position.
                first.Server.EventImpl.TriggerGameWorldSave();
                save = first.Server.WorldManagerImpl.SaveGameImpl;
            }
            // Entries are keyed by the entity id as a string.
            var entry = JObject.Parse(Encoding.UTF8.GetString(save.GetData(SaveKey)))[id.ToString()];
            Assert.Equal("game:tameddeer-stag", (string)entry["SnapshotEntityCode"]);
            Assert.Equal(new[] { 513000 / 32, 16000 }, entry["ChunkPos"].ToObject<int[]>());

            // The second host starts on the first one's save without spawning anything, so the
            // entry comes back marked unloaded.
            using var second = Start(h => h.Server.WorldManagerImpl.SaveGameImpl = save);
            var debug = second.RunLine("/emdebug");
            Assert.Contains($"ID=[{id}] UNLOADED game:tameddeer-stag", debug);
            // The x shown is the chunk centre minus 512000: 16031 * 32 + 16 - 512000 = 1008. The z
            // of 16 is the same as 16000 * 32 + 16 - 512000.
            Assert.Contains($"chunk approx ({(513000 / 32) * 32 + 16 - 512000}, ?, 16)", debug);
        }

        [Fact]
        public void ConjureRespawnsAnUnloadedMountFromItsSnapshotAtTheCaller()
        {
            using var host = Start();
            host.Join("Bob");
            var deer = SpawnDeer(host, "Bob");
            host.Tick(5000);
            // A loaded entity cannot be conjured.
            Assert.Equal($"Error: Entity {deer.EntityId} is already loaded.", host.RunLine($"/emconjure {deer.EntityId}"));

            // An unload despawn keeps the tracked entry, so the mount can be conjured afterwards.
            host.Server.WorldImpl.DespawnEntity(deer, new EntityDespawnData { Reason = EnumDespawnReason.Unload });
            var answer = host.RunLine($"/emconjure {deer.EntityId}");

            Assert.StartsWith("Restored 'game:tameddeer-stag' as new id=", answer);
            // The new id is read from the answer's end after "id=", with its trailing full stop
            // removed.
            long newId = long.Parse(answer.Substring(answer.IndexOf("id=") + 3).TrimEnd('.'));
            var restored = host.Server.World.GetEntityById(newId);
            // The deer is restored at the players' x of 512000, not at its old spot 1000 blocks
            // east, and it keeps its owner tree.
            Assert.Equal(512000, restored.Pos.X);
            Assert.Equal("uid-Bob", restored.WatchedAttributes.GetTreeAttribute("ownedby").GetString("uid"));
            Assert.Contains($"ID=[{newId}] LOADED", host.RunLine("/emdebug"));
            // Conjuring replaces the old id's entry with the new one, so the old id is no longer
            // found.
            Assert.Equal($"Error: No tracked entry found for id {deer.EntityId}.", host.RunLine($"/emconjure {deer.EntityId}"));
        }

        [Fact]
        public void DeathStopsTracking()
        {
            using var host = Start();
            host.Join("Bob");
            var deer = SpawnDeer(host, "Bob");
            host.Tick(5000);
            // Despawning with the Death reason drops the entry, unlike the Unload reason in the
            // conjure test.
            host.Server.WorldImpl.DespawnEntity(deer, new EntityDespawnData { Reason = EnumDespawnReason.Death });
            Assert.Contains("Tracked (0):", host.RunLine("/emdebug"));
        }

        [Fact]
        public void ClearDropsOrphansOrEverythingAndStopsDiscovery()
        {
            // Seeds the save with two entries: id 7 has no owner uid and id 8 is owned by uid-Bob.
            using var host = Start(h => h.Server.WorldManagerImpl.SaveGameImpl.StoreData(SaveKey,
                Encoding.UTF8.GetBytes("{\"7\":{\"ChunkPos\":[1,2]},\"8\":{\"ChunkPos\":[3,4],\"OwnerUid\":\"uid-Bob\"}}")));
            // Without an argument the command only answers with its usage and removes nothing.
            Assert.Equal("Error: Usage: /emclear forreal  /emclear orphan", host.RunLine("/emclear"));
            // Only entry 7 lacks an owner uid, so it is the single orphan removed; entry 8 stays.
            Assert.Equal("Removed 1 orphaned entries.", host.RunLine("/emclear orphan"));
            Assert.Contains("ID=[8]", host.RunLine("/emdebug"));

            // "forreal" clears every entry and writes an empty object to the save.
            Assert.StartsWith("Cleared 1 tracked entities.", host.RunLine("/emclear forreal"));
            Assert.Equal("{}", Saved(host));
            host.Join("Bob");
            SpawnDeer(host, "Bob");
            host.Tick(5000);
            host.Server.EventImpl.TriggerGameWorldSave();
            // After a clear, a new owned deer is not picked up again, and the next save still
            // stores an empty object.
            Assert.Contains("Tracked (0):", host.RunLine("/emdebug"));
            Assert.Equal("{}", Saved(host));
        }

        [Fact]
        public void ConfigRangeIsWrittenIntoCometoownerTasksOfTypesMatchingTheWholeGlob()
        {
            // Registers an entity type whose taskai behavior lists a "wander" and a "cometoowner"
            // task, and returns it so the test can inspect the JSON after start.
            EntityProperties Type(GameHost h, string code)
            {
                var type = new EntityProperties { Code = new AssetLocation(code) };
                type.Server.BehaviorsAsJsonObj = new[] { JsonObject.FromJson("{code:'taskai',aitasks:[{code:'wander'},{code:'cometoowner'}]}") };
                h.Server.WorldImpl.EntityTypes.Add(type);
                return type;
            }
            EntityProperties match = null, longer = null;
            using var host = Start(h =>
            {
                Directory.CreateDirectory(GamePaths.ModConfig);
                // The YAML has a commented-out line, an inline comment after the range, a negative
                // tick-ms, and a glob list with a trailing comma.
                File.WriteAllText(Path.Combine(GamePaths.ModConfig, "elkmaterializer.yaml"),
                    "# range: 5\nteleport-max-range: 250   # comment\ntick-ms: -3\nentity-codes: elk-*-tame, ");
                match = Type(h, "game:elk-red-tame");
                longer = Type(h, "game:elk-red-tame-2");
            });

            var tasks = match.Server.BehaviorsAsJsonObj[0]["aitasks"].AsArray();
            // The wander task gets no range; only cometoowner tasks are written.
            Assert.Null(tasks[0]["teleportMaxRange"].Token);
            Assert.Equal(250, tasks[1]["teleportMaxRange"].AsInt());
            // "elk-red-tame-2" has extra text after the glob's end, so the whole code must match
            // and this type is left untouched.
            Assert.Null(longer.Server.BehaviorsAsJsonObj[0]["aitasks"].AsArray()[1]["teleportMaxRange"].Token);
        }
    }
}
