/*
 * Stores coin designs in an SQLite table named cointypes. The constructor creates the table with
 * Id, Name and VoxelMap columns and asks TryMigrateColumns for a CreatedBy TEXT column. Each
 * method opens its own connection, runs one statement and disposes the connection through using.
 * Rows are mapped to and from CoinType by the ExecuteInsert, ExecuteQuery and ExecuteCount
 * helpers, and values are passed as named parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Coinage.Database.Entities;
using Coinage.Extensions;
using Microsoft.Data.Sqlite;

namespace Coinage.Database;

internal class CoinTypeDB : SqliteDBBase
{
    public CoinTypeDB(string filePath) : base(filePath, "cointypes")
    {
        using var connection = GetConnection();

        connection.Open();
        // Id INTEGER PRIMARY KEY makes Id SQLite's row id, so an insert that leaves Id out is
        // given a new one.
        connection.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + Table + " (Id INTEGER PRIMARY KEY, Name TEXT, VoxelMap BLOB)");
        // CreatedBy is not part of the CREATE statement, so it has to be listed here for the table
        // to get it; later columns go in this dictionary as name and SQL type.
        TryMigrateColumns(connection, new Dictionary<string, string>
        {
            { "CreatedBy", "TEXT" }
        });
        connection.Close();
    }

    public CoinType CreateCoinType(CoinType coinType)
    {
        using var connection = GetConnection();

        connection.Open();
        var result = connection.ExecuteInsert<CoinType>("INSERT INTO " + Table + " (Name, CreatedBy, VoxelMap) VALUES (@Name, @CreatedBy, @VoxelMap)", coinType);
        connection.Close();
        return result;
    }

    public CoinType GetCoinType(long coinTypeId)
    {
        using var connection = GetConnection();

        connection.Open();
        var result = connection.ExecuteQuery<CoinType>("SELECT * FROM " + Table + " WHERE Id = @id LIMIT 1", new { id = coinTypeId });
        connection.Close();
        // FirstOrDefault yields null when no row has the requested id.
        return result.FirstOrDefault();
    }

    public IEnumerable<CoinType> GetCoinTypes(long skip, long take)
    {
        using var connection = GetConnection();

        connection.Open();
        // Rows come back in Id order, so skip 20 and take 10 returns the 21st to 30th coin types.
        var result = connection.ExecuteQuery<CoinType>("SELECT * FROM " + Table + " ORDER BY Id LIMIT @take OFFSET @skip", new { skip, take });
        connection.Close();
        return result;
    }

    public int CountCoinTypes()
    {
        using var connection = GetConnection();

        connection.Open();
        return connection.ExecuteCount(Table);
    }

    public bool DeleteCoinType(long coinTypeId)
    {
        using var connection = GetConnection();

        connection.Open();
        var result = connection.ExecuteNonQuery("DELETE FROM cointypes WHERE Id = @id", new { id = coinTypeId });
        connection.Close();
        // The statement result is compared with zero, so false means nothing was deleted for that
        // id.
        return result > 0;
    }
}
