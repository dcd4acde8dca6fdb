/*
 * Stores player actions in a single SQLite table and reads them back in pages. The constructor
 * opens one connection to SepiaLog.db under the API's data path, switches it to WAL journaling and
 * creates the table and indexes if they are missing. Each Log method fills an ActionLogEntry with
 * the current Unix time and hands it to WriteLog. The query methods build SQL with an optional
 * action_type IN clause, order newest first and map rows through ReadEntries. Every use of the
 * shared connection, including cleanup and Dispose, runs under the same lock, so calls from
 * different threads are serialized.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Vintagestory.API.Common;

namespace SepiaLog.Database
{
    /// <summary>
    /// These numeric values are what the action_type column stores. Renumbering or reordering the
    /// members would make existing rows read back as different actions.
    /// </summary>
    public enum ActionType
    {
        BlockBreak = 0,
        BlockPlace = 1,
        ContainerOpen = 2,
        ContainerClose = 3,
        ContainerItemAdd = 4,
        ContainerItemRemove = 5,
        EntityDamage = 6,
        EntityKill = 7
    }

    /// <summary>
    /// Owns one connection for its whole lifetime; no shown method reopens it after Dispose.
    /// </summary>
    public class LogDatabase
    {
        private readonly ICoreAPI _api;
        /// <summary>
        /// Null only after Dispose. Every other method dereferences it with ! and assumes it is
        /// open.
        /// </summary>
        private SqliteConnection? _connection;
        private readonly string _dbPath;
        /// <summary>
        /// Serializes all commands on the single connection. Inserts, queries, cleanup and disposal
        /// all take this lock.
        /// </summary>
        private readonly object _dbLock = new();

        public LogDatabase(ICoreAPI api)
        {
            _api = api;
            _dbPath = Path.Combine(_api.DataBasePath, "SepiaLog.db");
            InitializeDatabase();
        }

        /// <summary>
        /// Runs from the constructor, so a failure to open the file or run the setup statements
        /// throws out of construction.
        /// </summary>
        private void InitializeDatabase()
        {
            var connectionString = $"Data Source={_dbPath}";
            _connection = new SqliteConnection(connectionString);
            _connection.Open();

            // Enable WAL mode for better concurrent write performance
            using (var walCmd = _connection.CreateCommand())
            {
                // Once set, WAL mode is stored in the database file itself, and it lets readers
                // proceed while a write is in progress.
                walCmd.CommandText = "PRAGMA journal_mode=WAL;";
                walCmd.ExecuteNonQuery();
            }

            // Must run after Open, because CreateTables issues its statements on this connection.
            CreateTables();
            _api.Logger.Notification("[SepiaLog] SQLite database initialized at: " + _dbPath);
        }

        /// <summary>
        /// IF NOT EXISTS makes this idempotent, so it runs on every startup without touching
        /// existing rows. The column order defines the ordinals ReadEntries uses with SELECT *,
        /// from id at 0 through extra_data at 12. The indexes cover timestamp for ordering and
        /// cleanup, plus the columns the queries filter on.
        /// </summary>
        private void CreateTables()
        {
            var createTableSql = @"
                CREATE TABLE IF NOT EXISTS action_log (
                    id INTEGER PRIMARY KEY AUTOINCREMENT,
                    timestamp INTEGER NOT NULL,
                    action_type INTEGER NOT NULL,
                    player_uid TEXT NOT NULL,
                    player_name TEXT NOT NULL,
                    x INTEGER NOT NULL,
                    y INTEGER NOT NULL,
                    z INTEGER NOT NULL,
                    block_code TEXT,
                    item_code TEXT,
                    quantity INTEGER,
                    entity_code TEXT,
                    extra_data TEXT
                );

                CREATE INDEX IF NOT EXISTS idx_timestamp ON action_log(timestamp);
                CREATE INDEX IF NOT EXISTS idx_player_uid ON action_log(player_uid);
                CREATE INDEX IF NOT EXISTS idx_position ON action_log(x, y, z);
                CREATE INDEX IF NOT EXISTS idx_action_type ON action_log(action_type);
                CREATE INDEX IF NOT EXISTS idx_block_code ON action_log(block_code);
                CREATE INDEX IF NOT EXISTS idx_item_code ON action_log(item_code);
                CREATE INDEX IF NOT EXISTS idx_entity_code ON action_log(entity_code);
                CREATE INDEX IF NOT EXISTS idx_player_name ON action_log(player_name);
            ";

            // The command text holds several statements. Microsoft.Data.Sqlite executes all of
            // them in this single ExecuteNonQuery call.
            using var cmd = _connection!.CreateCommand();
            cmd.CommandText = createTableSql;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Each Log method stamps the entry with the current UTC time in whole seconds, the same
        /// unit CleanupOldLogs compares against. It fills only the columns its action uses; the
        /// rest stay NULL in the row.
        /// </summary>
        public void LogBlockBreak(string playerUid, string playerName, int x, int y, int z, string blockCode)
        {
            var entry = new ActionLogEntry
            {
                Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ActionType = ActionType.BlockBreak,
                PlayerUid = playerUid,
                PlayerName = playerName,
                X = x,
                Y = y,
                Z = z,
                BlockCode = blockCode
            };
            WriteLog(entry);
        }

        public void LogBlockPlace(string playerUid, string playerName, int x, int y, int z, string blockCode)
        {
            var entry = new ActionLogEntry
            {
                Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ActionType = ActionType.BlockPlace,
                PlayerUid = playerUid,
                PlayerName = playerName,
                X = x,
                Y = y,
                Z = z,
                BlockCode = blockCode
            };
            WriteLog(entry);
        }

        public void LogContainerOpen(string playerUid, string playerName, int x, int y, int z, string blockCode)
        {
            var entry = new ActionLogEntry
            {
                Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ActionType = ActionType.ContainerOpen,
                PlayerUid = playerUid,
                PlayerName = playerName,
                X = x,
                Y = y,
                Z = z,
                BlockCode = blockCode
            };
            WriteLog(entry);
        }

        public void LogContainerClose(string playerUid, string playerName, int x, int y, int z, string blockCode)
        {
            var entry = new ActionLogEntry
            {
                Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ActionType = ActionType.ContainerClose,
                PlayerUid = playerUid,
                PlayerName = playerName,
                X = x,
                Y = y,
                Z = z,
                BlockCode = blockCode
            };
            WriteLog(entry);
        }

        /// <summary>
        /// Item changes record the container's block code along with the item code and quantity, so
        /// SearchByCode can find them by either code.
        /// </summary>
        public void LogContainerItemAdd(string playerUid, string playerName, int x, int y, int z, string blockCode, string itemCode, int quantity)
        {
            var entry = new ActionLogEntry
            {
                Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ActionType = ActionType.ContainerItemAdd,
                PlayerUid = playerUid,
                PlayerName = playerName,
                X = x,
                Y = y,
                Z = z,
                BlockCode = blockCode,
                ItemCode = itemCode,
                Quantity = quantity
            };
            WriteLog(entry);
        }

        public void LogContainerItemRemove(string playerUid, string playerName, int x, int y, int z, string blockCode, string itemCode, int quantity)
        {
            var entry = new ActionLogEntry
            {
                Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ActionType = ActionType.ContainerItemRemove,
                PlayerUid = playerUid,
                PlayerName = playerName,
                X = x,
                Y = y,
                Z = z,
                BlockCode = blockCode,
                ItemCode = itemCode,
                Quantity = quantity
            };
            WriteLog(entry);
        }

        /// <summary>
        /// The damage amount is stored as the text "damage:N" in ExtraData rather than in Quantity.
        /// For example, 5 damage is stored as "damage:5", which the lookup output shows as it is.
        /// </summary>
        public void LogEntityDamage(string playerUid, string playerName, int x, int y, int z, string entityCode, int damage)
        {
            var entry = new ActionLogEntry
            {
                Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ActionType = ActionType.EntityDamage,
                PlayerUid = playerUid,
                PlayerName = playerName,
                X = x,
                Y = y,
                Z = z,
                EntityCode = entityCode,
                ExtraData = $"damage:{damage}"
            };
            WriteLog(entry);
        }

        public void LogEntityKill(string playerUid, string playerName, int x, int y, int z, string entityCode)
        {
            var entry = new ActionLogEntry
            {
                Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ActionType = ActionType.EntityKill,
                PlayerUid = playerUid,
                PlayerName = playerName,
                X = x,
                Y = y,
                Z = z,
                EntityCode = entityCode
            };
            WriteLog(entry);
        }

        /// <summary>
        /// Inserts one row using named parameters, sending null optional fields as DBNull so the
        /// columns hold SQL NULL. Any exception is caught and logged, so a failed insert never
        /// reaches the caller and the entry is dropped.
        /// </summary>
        private void WriteLog(ActionLogEntry entry)
        {
            lock (_dbLock)
            {
                try
                {
                    var sql = @"
                        INSERT INTO action_log (
                            timestamp, action_type, player_uid, player_name,
                            x, y, z, block_code, item_code, quantity, entity_code, extra_data
                        ) VALUES (
                            $timestamp, $action_type, $player_uid, $player_name,
                            $x, $y, $z, $block_code, $item_code, $quantity, $entity_code, $extra_data
                        )";

                    using var cmd = _connection!.CreateCommand();
                    cmd.CommandText = sql;
                    cmd.Parameters.AddWithValue("$timestamp", entry.Timestamp);
                    cmd.Parameters.AddWithValue("$action_type", (int)entry.ActionType);
                    cmd.Parameters.AddWithValue("$player_uid", entry.PlayerUid);
                    cmd.Parameters.AddWithValue("$player_name", entry.PlayerName);
                    cmd.Parameters.AddWithValue("$x", entry.X);
                    cmd.Parameters.AddWithValue("$y", entry.Y);
                    cmd.Parameters.AddWithValue("$z", entry.Z);
                    cmd.Parameters.AddWithValue("$block_code", (object?)entry.BlockCode ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("$item_code", (object?)entry.ItemCode ?? DBNull.Value);
                    // Quantity is an int?, so casting to object? keeps null distinct from 0 before
                    // it is replaced with DBNull.
                    cmd.Parameters.AddWithValue("$quantity", (object?)entry.Quantity ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("$entity_code", (object?)entry.EntityCode ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("$extra_data", (object?)entry.ExtraData ?? DBNull.Value);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    _api.Logger.Error("[SepiaLog] Failed to write log: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Matches the exact coordinate and returns one page, newest first.
        /// </summary>
        public List<ActionLogEntry> QueryByPosition(int x, int y, int z, ActionType[]? actionTypes = null, int page = 0, int pageSize = 10)
        {
            var sql = @"
                SELECT * FROM action_log
                WHERE x = $x AND y = $y AND z = $z";
            if (actionTypes != null && actionTypes.Length > 0)
            {
                // Action types are inserted as their integer values, so the blocks filter adds "
                // AND action_type IN (0,1)". A null or empty array leaves the clause out and
                // matches every type.
                var types = string.Join(",", actionTypes.Select(t => (int)t));
                sql += $" AND action_type IN ({types})";
            }
            sql += @" ORDER BY timestamp DESC
                      LIMIT $pageSize OFFSET $offset";

            lock (_dbLock)
            {
                using var cmd = _connection!.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("$x", x);
                cmd.Parameters.AddWithValue("$y", y);
                cmd.Parameters.AddWithValue("$z", z);
                cmd.Parameters.AddWithValue("$pageSize", pageSize);
                // The offset is page times pageSize, so page 0 starts at the first row and page 2
                // with size 10 skips 20 rows.
                cmd.Parameters.AddWithValue("$offset", page * pageSize);

                return ReadEntries(cmd);
            }
        }

        /// <summary>
        /// COLLATE NOCASE makes the comparison ignore ASCII case, so "steve" matches "Steve". It
        /// compares the name stored when the action was logged, not the UID.
        /// </summary>
        public List<ActionLogEntry> QueryByPlayer(string playerName, ActionType[]? actionTypes = null, int page = 0, int pageSize = 10)
        {
            var sql = @"
                SELECT * FROM action_log
                WHERE player_name = $playerName COLLATE NOCASE";
            if (actionTypes != null && actionTypes.Length > 0)
            {
                var types = string.Join(",", actionTypes.Select(t => (int)t));
                sql += $" AND action_type IN ({types})";
            }
            sql += @" ORDER BY timestamp DESC
                      LIMIT $pageSize OFFSET $offset";

            lock (_dbLock)
            {
                using var cmd = _connection!.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("$playerName", playerName);
                cmd.Parameters.AddWithValue("$pageSize", pageSize);
                cmd.Parameters.AddWithValue("$offset", page * pageSize);

                return ReadEntries(cmd);
            }
        }

        /// <summary>
        /// Matches entity_code with LIKE against a pattern built from the argument.
        /// </summary>
        public List<ActionLogEntry> QueryByEntity(string entityCode, ActionType[]? actionTypes = null, int page = 0, int pageSize = 10)
        {
            var sql = @"
                SELECT * FROM action_log
                WHERE entity_code LIKE $entityCode";
            if (actionTypes != null && actionTypes.Length > 0)
            {
                var types = string.Join(",", actionTypes.Select(t => (int)t));
                sql += $" AND action_type IN ({types})";
            }
            sql += @" ORDER BY timestamp DESC
                      LIMIT $pageSize OFFSET $offset";

            lock (_dbLock)
            {
                using var cmd = _connection!.CreateCommand();
                cmd.CommandText = sql;
                // Wrapping the code in % makes this a substring match, so "wolf" becomes "%wolf%".
                cmd.Parameters.AddWithValue("$entityCode", $"%{entityCode}%");
                cmd.Parameters.AddWithValue("$pageSize", pageSize);
                cmd.Parameters.AddWithValue("$offset", page * pageSize);

                return ReadEntries(cmd);
            }
        }

        /// <summary>
        /// Selects an axis-aligned cube, not a sphere. Each axis spans from center minus radius to
        /// center plus radius, and BETWEEN includes both ends, so radius 2 spans 5 blocks per axis.
        /// </summary>
        public List<ActionLogEntry> QueryByRadius(int centerX, int centerY, int centerZ, int radius, ActionType[]? actionTypes = null, int page = 0, int pageSize = 10)
        {
            var minX = centerX - radius;
            var maxX = centerX + radius;
            var minY = centerY - radius;
            var maxY = centerY + radius;
            var minZ = centerZ - radius;
            var maxZ = centerZ + radius;

            // The $@ prefix allows interpolation, but the bounds still go in as parameters.
            var sql = $@"
                SELECT * FROM action_log
                WHERE x BETWEEN $minX AND $maxX
                AND y BETWEEN $minY AND $maxY
                AND z BETWEEN $minZ AND $maxZ";
            if (actionTypes != null && actionTypes.Length > 0)
            {
                var types = string.Join(",", actionTypes.Select(t => (int)t));
                sql += $" AND action_type IN ({types})";
            }
            sql += @" ORDER BY timestamp DESC
                      LIMIT $pageSize OFFSET $offset";

            lock (_dbLock)
            {
                using var cmd = _connection!.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("$minX", minX);
                cmd.Parameters.AddWithValue("$maxX", maxX);
                cmd.Parameters.AddWithValue("$minY", minY);
                cmd.Parameters.AddWithValue("$maxY", maxY);
                cmd.Parameters.AddWithValue("$minZ", minZ);
                cmd.Parameters.AddWithValue("$maxZ", maxZ);
                cmd.Parameters.AddWithValue("$pageSize", pageSize);
                cmd.Parameters.AddWithValue("$offset", page * pageSize);

                return ReadEntries(cmd);
            }
        }

        /// <summary>
        /// Tests one LIKE pattern against the block, item and entity codes. A row matches if any of
        /// them contains the term, and NULL columns simply fail their comparison.
        /// </summary>
        public List<ActionLogEntry> SearchByCode(string searchTerm, ActionType[]? actionTypes = null, int page = 0, int pageSize = 10)
        {
            var sql = @"
                SELECT * FROM action_log
                WHERE (block_code LIKE $searchTerm OR item_code LIKE $searchTerm OR entity_code LIKE $searchTerm)";
            if (actionTypes != null && actionTypes.Length > 0)
            {
                var types = string.Join(",", actionTypes.Select(t => (int)t));
                sql += $" AND action_type IN ({types})";
            }
            sql += @" ORDER BY timestamp DESC
                      LIMIT $pageSize OFFSET $offset";

            lock (_dbLock)
            {
                using var cmd = _connection!.CreateCommand();
                cmd.CommandText = sql;
                // The % on both sides turns the term into a substring pattern, just as in
                // QueryByEntity.
                cmd.Parameters.AddWithValue("$searchTerm", $"%{searchTerm}%");
                cmd.Parameters.AddWithValue("$pageSize", pageSize);
                cmd.Parameters.AddWithValue("$offset", page * pageSize);

                return ReadEntries(cmd);
            }
        }

        /// <summary>
        /// Reads columns by ordinal and relies on SELECT * returning them in the table's declared
        /// order. Nullable columns are checked with IsDBNull and mapped to null. action_type is
        /// cast to ActionType without any range check.
        /// </summary>
        private List<ActionLogEntry> ReadEntries(SqliteCommand cmd)
        {
            var entries = new List<ActionLogEntry>();
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    entries.Add(new ActionLogEntry
                    {
                        Id = reader.GetInt32(0),
                        Timestamp = reader.GetInt64(1),
                        ActionType = (ActionType)reader.GetInt32(2),
                        PlayerUid = reader.GetString(3),
                        PlayerName = reader.GetString(4),
                        X = reader.GetInt32(5),
                        Y = reader.GetInt32(6),
                        Z = reader.GetInt32(7),
                        BlockCode = reader.IsDBNull(8) ? null : reader.GetString(8),
                        ItemCode = reader.IsDBNull(9) ? null : reader.GetString(9),
                        Quantity = reader.IsDBNull(10) ? null : reader.GetInt32(10),
                        EntityCode = reader.IsDBNull(11) ? null : reader.GetString(11),
                        ExtraData = reader.IsDBNull(12) ? null : reader.GetString(12)
                    });
                }
            }
            return entries;
        }

        /// <summary>
        /// Deletes rows older than retentionDays and returns how many were removed. The
        /// multiplication uses long arithmetic, and 30 days subtracts 2,592,000 seconds from the
        /// current Unix time.
        /// </summary>
        public int CleanupOldLogs(int retentionDays)
        {
            lock (_dbLock)
            {
                long cutoffTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - (retentionDays * 24L * 60L * 60L);

                var sql = "DELETE FROM action_log WHERE timestamp < $cutoffTime";
                using var cmd = _connection!.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("$cutoffTime", cutoffTime);

                int deleted = cmd.ExecuteNonQuery();

                // VACUUM rewrites the whole database file, so it runs only when something was
                // deleted. It runs while the lock is held, so logging and lookups wait until it
                // finishes.
                if (deleted > 0)
                {
                    _api.Logger.Notification($"[SepiaLog] Cleaned up {deleted} old log entries");

                    // Vacuum to reclaim disk space
                    using var vacuumCmd = _connection.CreateCommand();
                    vacuumCmd.CommandText = "VACUUM;";
                    vacuumCmd.ExecuteNonQuery();
                }

                return deleted;
            }
        }

        /// <summary>
        /// Closes and releases the connection under the lock, so it cannot close in the middle of
        /// an insert or query. The field is then cleared.
        /// </summary>
        public void Dispose()
        {
            lock (_dbLock)
            {
                _connection?.Close();
                _connection?.Dispose();
                _connection = null;
            }
        }
    }
}
