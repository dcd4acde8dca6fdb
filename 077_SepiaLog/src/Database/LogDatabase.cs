/*
 * Stores player actions in one SQLite table and reads them back by position, player, cube, entity
 * or code text. One connection is opened in the constructor and kept open until Dispose. Every
 * public method takes the same lock, and once the object is disposed each one returns an empty
 * list or zero. Each query method builds its WHERE clause and lets AddActionTypeFilter append an
 * optional action-type restriction. It then adds newest-first ordering and paging, and ReadEntries
 * maps the rows to ActionLogEntry objects by column position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Data.Sqlite;
using Vintagestory.API.Server;

namespace SepiaLog.Database
{
    /// <summary>
    /// These numeric values are what action_type stores and what filters bind, so renumbering a
    /// member changes the meaning of rows already written.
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
    /// SQLite database handler for action logs.
    /// </summary>
    public class LogDatabase : IDisposable
    {
        /// <summary>
        /// Single connection shared by every method; a Microsoft.Data.Sqlite connection is not
        /// meant for concurrent use, so each access goes through _lock.
        /// </summary>
        private readonly SqliteConnection _connection;
        /// <summary>
        /// Set once, under the lock, by Dispose and checked at the top of every public method.
        /// </summary>
        private bool _disposed = false;
        private readonly object _lock = new();

        /// <summary>
        /// Opens actions.db under the server's ModData/SepiaLog folder, creating the folder and
        /// database file if needed, then makes sure the schema exists; an exception here reaches
        /// the caller.
        /// </summary>
        public LogDatabase(ICoreServerAPI api)
        {
            // Use ModData folder for persistence
            var dataPath = api.GetOrCreateDataPath("ModData");
            var dbFolder = Path.Combine(dataPath, "SepiaLog");
            Directory.CreateDirectory(dbFolder);
            
            var dbPath = Path.Combine(dbFolder, "actions.db");
            _connection = new SqliteConnection($"Data Source={dbPath}");
            _connection.Open();

            InitializeSchema();
        }

        /// <summary>
        /// Can run on every start because each statement uses IF NOT EXISTS; an existing table with
        /// a different layout is left as it is, while ReadEntries depends on the column order
        /// defined here.
        /// </summary>
        private void InitializeSchema()
        {
            using var cmd = _connection.CreateCommand();
            cmd.CommandText = @"
            CREATE TABLE IF NOT EXISTS action_logs (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                timestamp INTEGER NOT NULL,
                player_uid TEXT NOT NULL,
                player_name TEXT NOT NULL,
                action_type INTEGER NOT NULL,
                x INTEGER NOT NULL,
                y INTEGER NOT NULL,
                z INTEGER NOT NULL,
                block_code TEXT,
                entity_code TEXT,
                item_code TEXT,
                quantity INTEGER DEFAULT 0,
                extra_data TEXT
            );
            
            CREATE INDEX IF NOT EXISTS idx_position ON action_logs(x, y, z);
            CREATE INDEX IF NOT EXISTS idx_player ON action_logs(player_uid);
            CREATE INDEX IF NOT EXISTS idx_timestamp ON action_logs(timestamp);
            CREATE INDEX IF NOT EXISTS idx_action_type ON action_logs(action_type);
        ";
            // All statements in the text run in turn, so this one call creates the table and its
            // four indexes.
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Records a new action log entry.
        /// </summary>
        public void LogAction(
            string playerUid,
            string playerName,
            ActionType actionType,
            int x, int y, int z,
            string? blockCode = null,
            string? entityCode = null,
            string? itemCode = null,
            int quantity = 0,
            string? extraData = null)
        {
            lock (_lock)
            {
                // A call after Dispose drops the entry without throwing.
                if (_disposed) return;

                using var cmd = _connection.CreateCommand();
                cmd.CommandText = @"
                INSERT INTO action_logs 
                (timestamp, player_uid, player_name, action_type, x, y, z, block_code, entity_code, item_code, quantity, extra_data)
                VALUES (@ts, @uid, @name, @action, @x, @y, @z, @block, @entity, @item, @qty, @extra)
            ";

                // Whole seconds since the Unix epoch in UTC, the same unit CleanupOldLogs compares
                // against.
                cmd.Parameters.AddWithValue("@ts", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                // Null uid or name becomes an empty string so the NOT NULL columns accept the row.
                cmd.Parameters.AddWithValue("@uid", playerUid ?? "");
                cmd.Parameters.AddWithValue("@name", playerName ?? "");
                cmd.Parameters.AddWithValue("@action", (int)actionType);
                cmd.Parameters.AddWithValue("@x", x);
                cmd.Parameters.AddWithValue("@y", y);
                cmd.Parameters.AddWithValue("@z", z);
                // Null optional values are sent as DBNull because a plain null would leave the
                // parameter without a value; ReadEntries turns DBNull back into null.
                cmd.Parameters.AddWithValue("@block", (object?)blockCode ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@entity", (object?)entityCode ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@item", (object?)itemCode ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@qty", quantity);
                cmd.Parameters.AddWithValue("@extra", (object?)extraData ?? DBNull.Value);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Queries logs by exact position.
        /// </summary>
        public List<ActionLogEntry> QueryByPosition(int x, int y, int z, ActionType[]? filter = null, int page = 0, int pageSize = 10)
        {
            lock (_lock)
            {
                if (_disposed) return new List<ActionLogEntry>();

                using var cmd = _connection.CreateCommand();
                var sql = new StringBuilder(@"
                SELECT * FROM action_logs 
                WHERE x = @x AND y = @y AND z = @z
            ");

                cmd.Parameters.AddWithValue("@x", x);
                cmd.Parameters.AddWithValue("@y", y);
                cmd.Parameters.AddWithValue("@z", z);
                // Must run after the base WHERE text and before ORDER BY, because it appends an
                // AND clause to the same builder and binds its own parameters on cmd.
                AddActionTypeFilter(sql, cmd, filter);

                // Page is zero-based: page 2 with pageSize 10 gives OFFSET 20, returning rows 21
                // to 30 of the newest-first list.
                sql.Append(" ORDER BY timestamp DESC LIMIT @limit OFFSET @offset");
                cmd.Parameters.AddWithValue("@limit", pageSize);
                cmd.Parameters.AddWithValue("@offset", page * pageSize);

                // CommandText is set only once every fragment is appended; parameters added along
                // the way are bound by name.
                cmd.CommandText = sql.ToString();
                return ReadEntries(cmd);
            }
        }

        /// <summary>
        /// Queries logs by player UID or name.
        /// </summary>
        public List<ActionLogEntry> QueryByPlayer(string playerIdentifier, ActionType[]? filter = null, int page = 0, int pageSize = 10)
        {
            lock (_lock)
            {
                if (_disposed) return new List<ActionLogEntry>();

                using var cmd = _connection.CreateCommand();
                var sql = new StringBuilder(@"
                SELECT * FROM action_logs 
                WHERE (player_uid = @id OR player_name LIKE @name)
            ");

                cmd.Parameters.AddWithValue("@id", playerIdentifier);
                // The name is matched as a substring, so ab finds any name containing ab, and
                // SQLite's LIKE ignores case for ASCII letters; the uid must match exactly.
                cmd.Parameters.AddWithValue("@name", $"%{playerIdentifier}%");
                AddActionTypeFilter(sql, cmd, filter);

                sql.Append(" ORDER BY timestamp DESC LIMIT @limit OFFSET @offset");
                cmd.Parameters.AddWithValue("@limit", pageSize);
                cmd.Parameters.AddWithValue("@offset", page * pageSize);

                cmd.CommandText = sql.ToString();
                return ReadEntries(cmd);
            }
        }

        /// <summary>
        /// Queries logs within a cubic radius.
        /// </summary>
        public List<ActionLogEntry> QueryByRadius(int cx, int cy, int cz, int radius, ActionType[]? filter = null, int page = 0, int pageSize = 10)
        {
            lock (_lock)
            {
                if (_disposed) return new List<ActionLogEntry>();

                using var cmd = _connection.CreateCommand();
                var sql = new StringBuilder(@"
                SELECT * FROM action_logs 
                WHERE x BETWEEN @x1 AND @x2 
                  AND y BETWEEN @y1 AND @y2
                  AND z BETWEEN @z1 AND @z2
            ");

                // The box is inclusive on every side: centre 100, 64, 100 with radius 5 covers x
                // and z from 95 to 105 and y from 59 to 69.
                cmd.Parameters.AddWithValue("@x1", cx - radius);
                cmd.Parameters.AddWithValue("@x2", cx + radius);
                cmd.Parameters.AddWithValue("@y1", cy - radius);
                cmd.Parameters.AddWithValue("@y2", cy + radius);
                cmd.Parameters.AddWithValue("@z1", cz - radius);
                cmd.Parameters.AddWithValue("@z2", cz + radius);
                AddActionTypeFilter(sql, cmd, filter);

                sql.Append(" ORDER BY timestamp DESC LIMIT @limit OFFSET @offset");
                cmd.Parameters.AddWithValue("@limit", pageSize);
                cmd.Parameters.AddWithValue("@offset", page * pageSize);

                cmd.CommandText = sql.ToString();
                return ReadEntries(cmd);
            }
        }

        /// <summary>
        /// Queries logs by entity code.
        /// </summary>
        public List<ActionLogEntry> QueryByEntity(string entityCode, ActionType[]? filter = null, int page = 0, int pageSize = 10)
        {
            lock (_lock)
            {
                if (_disposed) return new List<ActionLogEntry>();

                using var cmd = _connection.CreateCommand();
                var sql = new StringBuilder(@"
                SELECT * FROM action_logs 
                WHERE entity_code LIKE @code
            ");

                // Substring match, so a short code also finds longer entity codes that contain it;
                // rows with a null entity_code never match.
                cmd.Parameters.AddWithValue("@code", $"%{entityCode}%");
                AddActionTypeFilter(sql, cmd, filter);

                sql.Append(" ORDER BY timestamp DESC LIMIT @limit OFFSET @offset");
                cmd.Parameters.AddWithValue("@limit", pageSize);
                cmd.Parameters.AddWithValue("@offset", page * pageSize);

                cmd.CommandText = sql.ToString();
                return ReadEntries(cmd);
            }
        }

        /// <summary>
        /// Simple search by action codes or strings (block code, item code, entity code).
        /// </summary>
        public List<ActionLogEntry> SearchByCode(string searchTerm, ActionType[]? filter = null, int page = 0, int pageSize = 10)
        {
            lock (_lock)
            {
                if (_disposed) return new List<ActionLogEntry>();

                using var cmd = _connection.CreateCommand();
                var sql = new StringBuilder(@"
                SELECT * FROM action_logs 
                WHERE (block_code LIKE @term OR item_code LIKE @term OR entity_code LIKE @term)
            ");

                // One parameter serves all three columns; a row matches when any of them contains
                // the term, and null columns never match.
                cmd.Parameters.AddWithValue("@term", $"%{searchTerm}%");
                AddActionTypeFilter(sql, cmd, filter);

                sql.Append(" ORDER BY timestamp DESC LIMIT @limit OFFSET @offset");
                cmd.Parameters.AddWithValue("@limit", pageSize);
                cmd.Parameters.AddWithValue("@offset", page * pageSize);

                cmd.CommandText = sql.ToString();
                return ReadEntries(cmd);
            }
        }

        /// <summary>
        /// Helper to add ActionType filter to SQL query.
        /// </summary>
        private void AddActionTypeFilter(StringBuilder sql, SqliteCommand cmd, ActionType[]? filter)
        {
            // No filter means every action type.
            if (filter == null || filter.Length == 0) return;

            var paramNames = new List<string>();
            for (int i = 0; i < filter.Length; i++)
            {
                // Each value gets its own numbered parameter, so a filter of BlockBreak and
                // EntityKill appends AND action_type IN (@actionType0, @actionType1) bound to 0
                // and 7.
                string paramName = $"@actionType{i}";
                paramNames.Add(paramName);
                cmd.Parameters.AddWithValue(paramName, (int)filter[i]);
            }

            sql.Append($" AND action_type IN ({string.Join(", ", paramNames)})");
        }

        /// <summary>
        /// Deletes logs older than the specified number of days.
        /// </summary>
        public int CleanupOldLogs(int retentionDays)
        {
            // Zero or negative retention turns cleanup off and reports that no rows were deleted.
            if (retentionDays <= 0) return 0;

            lock (_lock)
            {
                if (_disposed) return 0;

                // With 30 days the cutoff is now minus 30 days in Unix seconds; only rows strictly
                // older than it are deleted, and the number of deleted rows is returned.
                var cutoffTimestamp = DateTimeOffset.UtcNow.AddDays(-retentionDays).ToUnixTimeSeconds();
                
                using var cmd = _connection.CreateCommand();
                cmd.CommandText = "DELETE FROM action_logs WHERE timestamp < @cutoff";
                cmd.Parameters.AddWithValue("@cutoff", cutoffTimestamp);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs inside the caller's lock. Reads columns by index, following the CREATE TABLE order
        /// that SELECT * returns; quantity is read without a null check because every insert here
        /// supplies it.
        /// </summary>
        private List<ActionLogEntry> ReadEntries(SqliteCommand cmd)
        {
            var entries = new List<ActionLogEntry>();
            using var reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                entries.Add(new ActionLogEntry
                {
                    Id = reader.GetInt64(0),
                    Timestamp = reader.GetInt64(1),
                    PlayerUid = reader.GetString(2),
                    PlayerName = reader.GetString(3),
                    ActionType = (ActionType)reader.GetInt32(4),
                    X = reader.GetInt32(5),
                    Y = reader.GetInt32(6),
                    Z = reader.GetInt32(7),
                    BlockCode = reader.IsDBNull(8) ? null : reader.GetString(8),
                    EntityCode = reader.IsDBNull(9) ? null : reader.GetString(9),
                    ItemCode = reader.IsDBNull(10) ? null : reader.GetString(10),
                    Quantity = reader.GetInt32(11),
                    ExtraData = reader.IsDBNull(12) ? null : reader.GetString(12)
                });
            }

            return entries;
        }

        /// <summary>
        /// A second call returns at once because of the flag, and since the flag is set under the
        /// lock, no insert or query is running when the connection closes.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed) return;
                _disposed = true;
                _connection?.Close();
                _connection?.Dispose();
            }
        }
    }
}
