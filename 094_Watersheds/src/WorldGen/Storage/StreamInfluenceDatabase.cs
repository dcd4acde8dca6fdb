using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Data.Sqlite;
using Vintagestory.API.Common;

namespace Watersheds.WorldGen.Storage;

/// <summary>
///     Handles database operations for caching stream influence data per chunk.
/// </summary>
public class StreamInfluenceDatabase
{
    private readonly string dbPath;
    private readonly ICoreAPI api;

    public StreamInfluenceDatabase(ICoreAPI api, string databaseName = "StreamInfluenceDatabase.sqlite")
    {
        this.api = api;
        // Place storage into savegame-specific ModData directory
        string dbDirectory = api.GetOrCreateDataPath(Path.Combine("ModData", api.World.SavegameIdentifier, "Watersheds"));
        dbPath = Path.Combine(dbDirectory, databaseName);
        // Setup database
        SetupTable();
    }

    /// <summary>
    /// Retrieves an open SQLite database connection based on the pooling property in the connection string.
    /// </summary>
    private SqliteConnection GetConnection()
    {
        // With pooling enabled, disposing the connection returns it to the pool. Each operation
        // opens its own connection.
        string connectionString = "Data Source=" + dbPath + ";Cache=Shared;Pooling=true;";
        SqliteConnection sqliteConnection = new(connectionString);
        sqliteConnection.Open();
        return sqliteConnection;
    }

    /// <summary>
    /// Ensures the stream influence caching table schema is instantiated.
    /// </summary>
    private void SetupTable()
    {
        try
        {
            using SqliteConnection connection = new("Data Source=" + dbPath + ";Cache=Shared;");
            connection.Open();

            // WAL lets readers work alongside a single writer. Journal mode is persisted in the
            // file, so it is set once here.
            using (SqliteCommand walCmd = new("PRAGMA journal_mode=WAL;", connection))
                walCmd.ExecuteNonQuery();

            // synchronous=NORMAL is a per-connection setting, so pooled connections opened later
            // do not inherit it.
            using (SqliteCommand syncCmd = new("PRAGMA synchronous=NORMAL;", connection))
                syncCmd.ExecuteNonQuery();

            string createTable = @"CREATE TABLE IF NOT EXISTS StreamInfluence (
                    ChunkX INTEGER,
                    ChunkZ INTEGER,
                    StreamData BLOB,
                    PRIMARY KEY (ChunkX, ChunkZ)
                )";

            using SqliteCommand command = new(createTable, connection);
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            api.Logger.Error("WatershedsMod: Failed to create stream influence database connection: " + e.Message);
            throw;
        }
    }

    /// <summary>
    /// Only "database is locked" errors are retried, up to 5 attempts. Any other error is logged
    /// and rethrown immediately.
    /// </summary>
    private T ExecuteWithRetry<T>(Func<SqliteConnection, T> operation)
    {
        const int maxRetries = 5;

        for (int attempt = 0; attempt < maxRetries; attempt++)
        {
            using SqliteConnection connection = GetConnection();

            try
            {
                return operation(connection);
            }
            catch (SqliteException sqliteException) when (sqliteException.Message.Contains("database is locked"))
            {
                if (attempt == maxRetries - 1)
                    throw;

                // The backoff grows linearly with jitter: 50–99 ms on the first attempt and
                // 250–299 ms on the last retry.
                int delay = 50 * (attempt + 1) + new Random().Next(0, 50);
                System.Threading.Thread.Sleep(delay);
                continue;
            }
            catch (Exception e)
            {
                api.Logger.Error("Stream influence database operation failed: " + e.Message);
                throw;
            }
        }

        // This line is reached only if the loop exits without returning or throwing.
        throw new InvalidOperationException("Stream influence database operation failed after multiple attempts");
    }

    /// <summary>
    /// Saves or updates stream influence data for a chunk.
    /// </summary>
    /// <param name="chunkCoordinate">The (x,z) coordinate of the chunk.</param>
    /// <param name="data">The encoded stream influence data.</param>
    public void StoreStreamInfluence((int x, int z) chunkCoordinate, byte[] data)
    {
        ExecuteWithRetry(connection =>
        {
            // The primary key on (ChunkX, ChunkZ) makes this an upsert with one row per chunk.
            const string insertSql = @"INSERT OR REPLACE INTO StreamInfluence (ChunkX, ChunkZ, StreamData)
                  VALUES (@X, @Z, @Data)";

            using SqliteCommand command = new(insertSql, connection);
            _ = command.Parameters.AddWithValue("@X", chunkCoordinate.x);
            _ = command.Parameters.AddWithValue("@Z", chunkCoordinate.z);
            _ = command.Parameters.AddWithValue("@Data", data);

            _ = command.ExecuteNonQuery();
            return true;
        });
    }

    /// <summary>
    /// Retrieves stream influence data for a chunk from the database.
    /// </summary>
    /// <param name="chunkCoordinate">The (x,z) coordinate of the chunk.</param>
    /// <returns>The binary data if found, otherwise null.</returns>
    public byte[]? RetrieveStreamInfluence((int x, int z) chunkCoordinate)
    {
        return ExecuteWithRetry(connection =>
        {
            const string selectSql = @"SELECT StreamData FROM StreamInfluence
                  WHERE ChunkX = @X AND ChunkZ = @Z";

            using SqliteCommand command = new(selectSql, connection);
            _ = command.Parameters.AddWithValue("@X", chunkCoordinate.x);
            _ = command.Parameters.AddWithValue("@Z", chunkCoordinate.z);

            using SqliteDataReader reader = command.ExecuteReader();
            // Both a missing row and a NULL blob return null, so callers cannot tell the two
            // apart.
            return reader.Read()
                ? !reader.IsDBNull(0)
                    ? (byte[])reader[0]
                    : null
                : null;
        });
    }

    /// <summary>
    /// Deletes stream influence data for a chunk.
    /// Used when recalculating influence due to nearby digging/building changes.
    /// </summary>
    /// <param name="chunkCoordinate">The (x,z) coordinate of the chunk.</param>
    public void DeleteStreamInfluence((int x, int z) chunkCoordinate)
    {
        _ = ExecuteWithRetry(connection =>
        {
            const string deleteSql = @"DELETE FROM StreamInfluence
              WHERE ChunkX = @X AND ChunkZ = @Z";

            using SqliteCommand command = new(deleteSql, connection);
            _ = command.Parameters.AddWithValue("@X", chunkCoordinate.x);
            _ = command.Parameters.AddWithValue("@Z", chunkCoordinate.z);

            _ = command.ExecuteNonQuery();
            return true;
        });
    }

    /// <summary>
    /// Clears all stream influence data from the database.
    /// Used when bed width calculation method changes to invalidate cached data.
    /// </summary>
    public void ClearAllStreamInfluence()
    {
        _ = ExecuteWithRetry(connection =>
        {
            const string deleteSql = @"DELETE FROM StreamInfluence";

            using SqliteCommand command = new(deleteSql, connection);
            int deletedCount = command.ExecuteNonQuery();
            api.Logger.Notification($"WatershedsMod: Cleared {deletedCount} stream influence entries from database");
            return true;
        });
    }
}
