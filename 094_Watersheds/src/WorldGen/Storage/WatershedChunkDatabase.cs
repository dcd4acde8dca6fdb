using Microsoft.Data.Sqlite;
using System.Threading;
using Vintagestory.API.Common;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.Storage;

/// <summary>
/// Per-save SQLite store for drainage tiles at two scales ("small" and "large" rows of one table)
/// plus the world settings they were generated with. Each thread gets its own connection, so calls
/// may come from several worker threads at once.
/// </summary>
public class WatershedChunkDatabase : IDisposable
{
  private readonly string dbPath;
  private readonly string connectionString;
  private readonly ICoreAPI api;
  /// <summary>
  /// Tracks every connection it creates (trackAllValues: true) so that Dispose can close
  /// connections opened by other threads. Each connection is opened lazily on its thread's first
  /// database call.
  /// </summary>
  private readonly ThreadLocal<SqliteConnection> threadLocalConnection;
  private const string WORK_UNIT_CONFIG_KEY = "WorkUnitConfig";

  public WatershedChunkDatabase(ICoreAPI api, string databaseName = "WatershedsDatabase.sqlite")
  {
    this.api = api;
    // Keyed by the save's identifier, so each world gets its own database file.
    string modDataPath = api.GetOrCreateDataPath(Path.Combine("ModData", api.World.SavegameIdentifier, "Watersheds"));
    dbPath = Path.Combine(modDataPath, databaseName);
    connectionString = $"Data Source={dbPath};Cache=Shared;Pooling=true;";
    // Initialize the database with proper thread-local connection for schema creation
    threadLocalConnection = new ThreadLocal<SqliteConnection>(CreateAndOpenConnection, true);

    SetupTable();
  }

  private SqliteConnection CreateAndOpenConnection()
  {
    SqliteConnection connection = new(connectionString);
    connection.Open();
    // Set connection-specific pragmas
    using var pragmaCmd = new SqliteCommand("PRAGMA synchronous=NORMAL;", connection);
    pragmaCmd.ExecuteNonQuery();
    return connection;
  }


  private SqliteConnection GetConnection()
  {
    return threadLocalConnection.Value;
  }

  private void SetupTable()
  {
    try
    {
      SqliteConnection connection = GetConnection();

      // journal_mode=WAL is stored in the database file, so setting it once here covers every
      // later connection. WAL lets readers keep working while another connection writes.
      // synchronous is per connection, so CreateAndOpenConnection sets it again for each new one.
      using var cmd = new SqliteCommand("PRAGMA journal_mode=WAL;", connection);
      cmd.ExecuteNonQuery();
      using var syncCmd = new SqliteCommand("PRAGMA synchronous=NORMAL;", connection);
      syncCmd.ExecuteNonQuery();

      // Create the ChunkData table with composite primary key
      using var createChunkDataTableCmd = new SqliteCommand(
        @"CREATE TABLE IF NOT EXISTS ChunkData (
                    ChunkScale TEXT NOT NULL DEFAULT 'small',
                    X INTEGER,
                    Z INTEGER,
                    ChunkData BLOB,
                    PRIMARY KEY (ChunkScale, X, Z)
                )", connection);
      createChunkDataTableCmd.ExecuteNonQuery();

      // Create the WorldConfig table for storing configuration
      using var createWorldConfigTableCmd = new SqliteCommand(
        @"CREATE TABLE IF NOT EXISTS WorldConfig (
                    Key TEXT PRIMARY KEY,
                    Value BLOB
                )", connection);
      createWorldConfigTableCmd.ExecuteNonQuery();
    }
    catch (Exception ex)
    {
      api.Logger.Error($"WatershedsMod: Failed to create thread-specific database connection: {ex.Message}");
      throw;
    }
  }

  /// <summary>
  /// Retries only when the error message contains "database is locked", up to 5 attempts in total,
  /// then rethrows that exception. Other errors are logged and rethrown at once. Each attempt
  /// reuses the calling thread's connection, so an operation must be safe to run again from the
  /// start.
  /// </summary>
  private T ExecuteWithRetry<T>(Func<SqliteConnection, T> operation)
  {
    const int maxRetries = 5;
    SqliteConnection connection = GetConnection();

    for (int attempt = 0; attempt < maxRetries; attempt++)
    {
      try
      {
        return operation(connection);
      }
      catch (SqliteException ex) when (ex.Message.Contains("database is locked"))
      {
        if (attempt == maxRetries - 1)
          throw;

        // Wait before retrying
        Thread.Sleep(50 * (attempt + 1) + System.Random.Shared.Next(0, 50));
      }
      catch (Exception ex)
      {
        api.Logger.Error($"Database operation failed: {ex.Message}");
        throw;
      }
    }
    // Only satisfies the compiler, since the last attempt either returns or throws.
    throw new InvalidOperationException("Database operation failed after multiple attempts");
  }

  public void Dispose()
  {
    if (threadLocalConnection != null)
    {
      // Dispose all thread-local connections
      foreach (var connection in threadLocalConnection.Values)
      {
        try
        {
          connection?.Dispose();
        }
        catch { /* Ignore disposal errors */ }
      }
      threadLocalConnection.Dispose();
    }
  }

  /// <summary>
  /// Stores or updates chunk data in the database.
  /// </summary>
  /// <param name="chunkCoordinate">The coordinate of the chunk.</param>
  /// <param name="data">The serialized chunk data to store.</param>
  public void StoreChunkData(ValueTuple<int, int> chunkCoordinate, byte[] data)
  {
    ExecuteWithRetry(connection =>
    {
      // Same SQL as StoreLargeChunkData except for the scale value. Keep the two in step.
      using var cmd = new SqliteCommand(
            @"INSERT OR REPLACE INTO ChunkData (ChunkScale, X, Z, ChunkData)
                  VALUES (@ChunkScale, @X, @Z, @Data)", connection);
      cmd.Parameters.AddWithValue("@ChunkScale", "small");
      cmd.Parameters.AddWithValue("@X", chunkCoordinate.Item1);
      cmd.Parameters.AddWithValue("@Z", chunkCoordinate.Item2);
      cmd.Parameters.AddWithValue("@Data", data);
      cmd.ExecuteNonQuery();
      return true;
    });
  }

  /// <summary>
  /// Retrieves chunk data from the database.
  /// </summary>
  /// <param name="chunkCoordinate">The coordinate of the chunk to retrieve.</param>
  /// <returns>The serialized chunk data, or null if not found.</returns>
  public byte[]? RetrieveChunkData(ValueTuple<int, int> chunkCoordinate)
  {
    return ExecuteWithRetry(connection =>
    {
      using var cmd = new SqliteCommand(
              @"SELECT ChunkData FROM ChunkData
                  WHERE ChunkScale = @ChunkScale AND X = @X AND Z = @Z", connection);
      cmd.Parameters.AddWithValue("@ChunkScale", "small");
      cmd.Parameters.AddWithValue("@X", chunkCoordinate.Item1);
      cmd.Parameters.AddWithValue("@Z", chunkCoordinate.Item2);
      using SqliteDataReader reader = cmd.ExecuteReader();
      if (reader.Read())
      {
        // Returns null both when the row is missing and when its blob is NULL, so callers cannot
        // tell the two apart.
        return reader.IsDBNull(0) ? null : (byte[])reader[0];
      }
      return null;
    });
  }

  /// <summary>
  /// Stores or updates large chunk data in the database.
  /// </summary>
  /// <param name="chunkCoordinate">The coordinate of the chunk.</param>
  /// <param name="data">The serialized chunk data to store.</param>
  public void StoreLargeChunkData(ValueTuple<int, int> chunkCoordinate, byte[] data)
  {
    ExecuteWithRetry(connection =>
    {
      using var cmd = new SqliteCommand(
              @"INSERT OR REPLACE INTO ChunkData (ChunkScale, X, Z, ChunkData)
                  VALUES (@ChunkScale, @X, @Z, @Data)", connection);
      cmd.Parameters.AddWithValue("@ChunkScale", "large");
      cmd.Parameters.AddWithValue("@X", chunkCoordinate.Item1);
      cmd.Parameters.AddWithValue("@Z", chunkCoordinate.Item2);
      cmd.Parameters.AddWithValue("@Data", data);
      cmd.ExecuteNonQuery();
      return true;
    });
  }

  /// <summary>
  /// Retrieves large chunk data from the database.
  /// </summary>
  /// <param name="chunkCoordinate">The coordinate of the large chunk to retrieve.</param>
  /// <returns>The serialized large chunk data, or null if not found.</returns>
  public byte[]? RetrieveLargeChunkData(ValueTuple<int, int> chunkCoordinate)
  {
    return ExecuteWithRetry(connection =>
    {
      using var cmd = new SqliteCommand(
              @"SELECT ChunkData FROM ChunkData
                  WHERE ChunkScale = @ChunkScale AND X = @X AND Z = @Z", connection);
      cmd.Parameters.AddWithValue("@ChunkScale", "large");
      cmd.Parameters.AddWithValue("@X", chunkCoordinate.Item1);
      cmd.Parameters.AddWithValue("@Z", chunkCoordinate.Item2);
      using SqliteDataReader reader = cmd.ExecuteReader();
      if (reader.Read())
      {
        return reader.IsDBNull(0) ? null : (byte[])reader[0];
      }
      return null;
    });
  }

  /// <summary>
  /// Deletes chunk data from the database.
  /// </summary>
  /// <param name="chunkCoordinate">The coordinate of the chunk to delete.</param>
  public void DeleteChunkData(ValueTuple<int, int> chunkCoordinate)
  {
    // Matches the small row at this coordinate only; the large row is left in place.
    ExecuteWithRetry(connection =>
      {
        using var cmd = new SqliteCommand(
              @"DELETE FROM ChunkData
              WHERE ChunkScale = @ChunkScale AND X = @X AND Z = @Z", connection);
        cmd.Parameters.AddWithValue("@ChunkScale", "small");
        cmd.Parameters.AddWithValue("@X", chunkCoordinate.Item1);
        cmd.Parameters.AddWithValue("@Z", chunkCoordinate.Item2);
        cmd.ExecuteNonQuery();
        return true;
      }
  );
  }

  /// <summary>
  /// Stores the work unit world configuration in the database.
  /// </summary>
  /// <param name="config">The configuration to store.</param>
  public void StoreWorkUnitConfig(WorkUnitWorldConfig config)
  {
    // Serialize outside ExecuteWithRetry to avoid issues with retries
    byte[] serializedConfig;
    using (var stream = new MemoryStream())
    {
      ProtoBuf.Serializer.Serialize(stream, config);
      serializedConfig = stream.ToArray();
    }

    ExecuteWithRetry(connection =>
    {
      using var cmd = new SqliteCommand(
          @"INSERT OR REPLACE INTO WorldConfig (Key, Value)
                  VALUES (@Key, @Value)", connection);
      cmd.Parameters.AddWithValue("@Key", WORK_UNIT_CONFIG_KEY);
      cmd.Parameters.AddWithValue("@Value", serializedConfig);
      cmd.ExecuteNonQuery();
      return true;
    });
  }

  /// <summary>
  /// Retrieves the stored work unit world configuration from the database.
  /// </summary>
  /// <returns>The stored configuration, or null if not found.</returns>
  public WorkUnitWorldConfig? RetrieveWorkUnitConfig()
  {
    return ExecuteWithRetry(connection =>
    {
      using var cmd = new SqliteCommand(
          @"SELECT Value FROM WorldConfig WHERE Key = @Key", connection);
      cmd.Parameters.AddWithValue("@Key", WORK_UNIT_CONFIG_KEY);
      using SqliteDataReader reader = cmd.ExecuteReader();
      // A missing row or a NULL value both yield null, which ValidateOrStoreWorkUnitConfig treats
      // as a new world.
      if (reader.Read() && !reader.IsDBNull(0))
      {
        byte[] serializedConfig = (byte[])reader[0];
        using MemoryStream stream = new(serializedConfig);
        return ProtoBuf.Serializer.Deserialize<WorkUnitWorldConfig>(stream);
      }
      return null;
    });
  }

  /// <summary>
  /// Validates the current world config against the stored config.
  /// If no config is stored, stores the current config.
  /// </summary>
  /// <returns>Validation result indicating if configs match or mismatch details.</returns>
  public ConfigValidationResult ValidateOrStoreWorkUnitConfig()
  {
    WorkUnitWorldConfig? storedConfig = RetrieveWorkUnitConfig();

    if (storedConfig == null)
    {
      // First time running - store current config
      WorkUnitWorldConfig currentConfig = WorkUnitWorldConfig.CreateFromCurrentConfig();
      StoreWorkUnitConfig(currentConfig);
      api.Logger.Notification($"WatershedsMod: Stored work unit config for new world: {currentConfig}");
      return new ConfigValidationResult
      {
        IsValid = true,
        StoredConfig = currentConfig,
        MismatchDetails = []
      };
    }

    // Compare with current config
    ConfigValidationResult validation = storedConfig.CheckAgainstCurrentConfig();

    if (validation.IsValid)
    {
      api.Logger.Notification($"WatershedsMod: Work unit config validated: {storedConfig}");
    }

    return validation;
  }
}
