/*
 * Stores serialized stream map blobs in a SQLite file under the current world's mod data folder,
 * keyed by scale and drain coordinate. Each thread gets its own open connection from a
 * ThreadLocal, and the constructor creates the table in WAL mode before any store or retrieve can
 * run. Store and Retrieve send their SQL through ExecuteWithRetry, which retries "database is
 * locked" errors with growing, jittered sleeps. Dispose closes the connection of every thread that
 * opened one, so it belongs after all use has ended.
 */
using System;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;
using Vintagestory.API.Common;

namespace Watersheds.WorldGen.Storage;

public class StreamMapDatabase : IDisposable
{
    private readonly string dbPath;
    private readonly string connectionString;
    private readonly ICoreAPI api;

    // One connection per thread, opened on first use
    private readonly System.Threading.ThreadLocal<SqliteConnection> threadLocalConnection;


    public StreamMapDatabase(
        ICoreAPI api,
        string databaseName = "StreamMaps.sqlite"
        )
    {
        this.api = api;

        // The path includes the savegame identifier, so each world gets its own database file.
        string dataPath = api.GetOrCreateDataPath(Path.Combine("ModData", api.World.SavegameIdentifier, "Watersheds"));
        this.dbPath = Path.Combine(dataPath, databaseName);

        this.connectionString = $"Data Source={dbPath};Cache=Shared;Pooling=true;";

        // Passing true to trackAllValues is what lets Dispose enumerate Values; without it,
        // reading Values throws.
        this.threadLocalConnection = new System.Threading.ThreadLocal<SqliteConnection>(CreateAndOpenConnection, true);

        SetupTable();
    }

    /// <summary>
    /// Runs lazily the first time a thread reads Value. synchronous is a per-connection setting, so
    /// every new connection sets it again; WAL mode is kept in the database file and is set only
    /// once, in SetupTable.
    /// </summary>
    private SqliteConnection CreateAndOpenConnection()
    {
        var connection = new SqliteConnection(connectionString);
        connection.Open();

        using (var command = new SqliteCommand("PRAGMA synchronous=NORMAL;", connection))
            command.ExecuteNonQuery();

        return connection;
    }

    private SqliteConnection GetConnection()
    {
        return threadLocalConnection.Value;
    }


    /// <summary>
    /// Runs on the constructing thread, so that thread's connection is opened here. Failures are
    /// logged and rethrown, so the constructor fails instead of leaving a database without a table.
    /// </summary>
    private void SetupTable()
    {
        try
        {
            var connection = GetConnection();

            using (var command = new SqliteCommand("PRAGMA journal_mode=WAL;", connection))
                command.ExecuteNonQuery();

            using (var command = new SqliteCommand("PRAGMA synchronous=NORMAL;", connection))
                command.ExecuteNonQuery();

            // The composite primary key allows one row per scale and drain, so Store's INSERT OR
            // REPLACE overwrites an earlier map for the same drain.
            string sql = @"CREATE TABLE IF NOT EXISTS StreamMapData (
                    Scale TEXT NOT NULL DEFAULT 'small',
                    DrainX INTEGER,
                    DrainZ INTEGER,
                    Data BLOB,
                    PRIMARY KEY (Scale, DrainX, DrainZ)
                )";

            using var createCommand = new SqliteCommand(sql, connection);
            createCommand.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            api.Logger.Error("WatershedsMod: Failed to create stream map database connection: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Only lock errors are retried. With r random in [0, 50), the sleeps are 50+r, 100+r, 150+r
    /// and 200+r ms, and the fifth lock error is rethrown. Any other exception is logged and
    /// rethrown at once. The same thread's connection is reused across attempts.
    /// </summary>
    private T ExecuteWithRetry<T>(Func<SqliteConnection, T> operation)
    {
        int maxRetries = 5;
        var connection = GetConnection();

        for (int i = 0; i < maxRetries; i++)
        {
            try
            {
                return operation(connection);
            }
            catch (SqliteException ex) when (ex.Message.Contains("database is locked"))
            {
                if (i == maxRetries - 1) throw;

                System.Threading.Thread.Sleep(50 * (i + 1) + System.Random.Shared.Next(0, 50));
                continue;
            }
            catch (Exception ex)
            {
                api.Logger.Error("StreamMap database operation failed: " + ex.Message);
                throw;
            }
        }

        // The loop returns or throws on its last pass, so this is reached only if maxRetries is
        // zero or less.
        throw new InvalidOperationException("StreamMap database operation failed after multiple attempts");
    }


    public void Dispose()
    {
        if (threadLocalConnection != null)
        {
            // Errors from a single connection are swallowed so the remaining connections still get
            // closed.
            foreach (var connection in threadLocalConnection.Values)
            {
                try
                {
                    connection?.Dispose();
                }
                catch { }
            }
            threadLocalConnection.Dispose();
        }
    }

    /// <summary>
    /// Both scales share one table and differ only in the Scale text, so a small and a large map
    /// can exist for the same drain.
    /// </summary>
    public void StoreSmall((int x, int z) drainCoordinate, byte[] data)
        => Store(drainCoordinate, data, "small");

    public byte[]? RetrieveSmall((int x, int z) drainCoordinate)
        => Retrieve(drainCoordinate, "small");

    public void StoreLarge((int x, int z) drainCoordinate, byte[] data)
        => Store(drainCoordinate, data, "large");

    public byte[]? RetrieveLarge((int x, int z) drainCoordinate)
        => Retrieve(drainCoordinate, "large");

    private void Store((int x, int z) drainCoordinate, byte[] data, string scale)
    {
        ExecuteWithRetry(connection =>
        {
            using var command = new SqliteCommand(
              @"INSERT OR REPLACE INTO StreamMapData (Scale, DrainX, DrainZ, Data)
                  VALUES (@Scale, @X, @Z, @Data)", connection);
            command.Parameters.AddWithValue("@Scale", scale);
            command.Parameters.AddWithValue("@X", drainCoordinate.x);
            command.Parameters.AddWithValue("@Z", drainCoordinate.z);
            command.Parameters.AddWithValue("@Data", data);
            command.ExecuteNonQuery();
            return true;
        });
    }

    private byte[]? Retrieve((int x, int z) drainCoordinate, string scale)
    {
        return ExecuteWithRetry(connection =>
        {
            using var command = new SqliteCommand(
              @"SELECT Data FROM StreamMapData
                  WHERE Scale = @Scale AND DrainX = @X AND DrainZ = @Z", connection);
            command.Parameters.AddWithValue("@Scale", scale);
            command.Parameters.AddWithValue("@X", drainCoordinate.x);
            command.Parameters.AddWithValue("@Z", drainCoordinate.z);
            using var reader = command.ExecuteReader();
            // Returns null both for a missing row and for a row whose Data is NULL.
            if (reader.Read()) return !reader.IsDBNull(0) ? (byte[])reader[0] : null;
            else return null;
        });
    }
}
