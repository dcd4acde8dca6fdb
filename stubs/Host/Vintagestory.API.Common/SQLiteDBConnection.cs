// Stand-in for the host game's API.
using System;
using Microsoft.Data.Sqlite;

namespace Vintagestory.API.Common
{
    /// <summary>A SQLite database file: OpenOrCreate opens (creating it if missing), lets the subclass create its tables, then calls OnOpened.</summary>
    public class SQLiteDBConnection : IDisposable
    {
        protected SqliteConnection sqliteConn;
        protected ILogger logger;
        protected string databaseFileName;

        public SQLiteDBConnection(ILogger logger) { this.logger = logger; }

        public bool IsReadOnly { get; private set; }

        /// <summary>False with errorMessage set when the file can't be opened (or fails the integrity check).</summary>
        public bool OpenOrCreate(string filename, ref string errorMessage, bool requireWriteAccess, bool corruptionProtection, bool doIntegrityCheck)
        {
            databaseFileName = filename;
            try
            {
                // corruptionProtection is ignored in this stub, unlike the host, which uses it to
                // set how SQLite journals its writes.
                var builder = new SqliteConnectionStringBuilder
                {
                    DataSource = filename,
                    Mode = requireWriteAccess ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadOnly,
                    Pooling = false
                };
                IsReadOnly = !requireWriteAccess;
                sqliteConn = new SqliteConnection(builder.ConnectionString);
                sqliteConn.Open();
                if (doIntegrityCheck)
                {
                    using var check = sqliteConn.CreateCommand();
                    check.CommandText = "PRAGMA integrity_check";
                    var result = check.ExecuteScalar() as string;
                    if (result != "ok") { errorMessage = "Integrity check failed: " + result; return false; }
                }
                if (requireWriteAccess) CreateTablesIfNotExists(sqliteConn);
                OnOpened();
                return true;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                logger?.Error("Failed opening database {0}: {1}", filename, e.Message);
                return false;
            }
        }

        public virtual void OnOpened() { }

        protected virtual void CreateTablesIfNotExists(SqliteConnection sqliteConn) { }

        public virtual void Close()
        {
            sqliteConn?.Close();
        }

        public virtual void Dispose()
        {
            sqliteConn?.Dispose();
            sqliteConn = null;
        }
    }
}
