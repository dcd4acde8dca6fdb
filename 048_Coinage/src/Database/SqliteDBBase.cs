using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;

namespace Coinage.Database
{
    /// <summary>
    /// an object-relational mapper for SQLite
    /// </summary>
    internal abstract class SqliteDBBase
    {
        private string ConnStr { get; set; }
        protected string Table { get; private set; }

        public SqliteDBBase(string filePath, string table)
        {
            // Every table shares one "database.db" file inside filePath.
            string fileName = $"{filePath}{Path.DirectorySeparatorChar}database.db";
            ConnStr = $"Data Source={fileName}";
            Table = table;

            // Creates the directory only. The file itself is created by SQLite when the connection
            // is first opened.
            if (!File.Exists(fileName))
            {
                Directory.CreateDirectory(filePath);
            }
        }

        /// <summary>
        /// add columns if they don't exist
        /// </summary>
        /// <param name="columnsAndTypes">column name and corresponding SQLite data type</param>
        protected void TryMigrateColumns(SqliteConnection conn, IDictionary<string, string> columnsAndTypes)
        {
            foreach (KeyValuePair<string, string> columnAndType in columnsAndTypes)
            {
                TryAddColumn(conn, columnAndType.Key, columnAndType.Value);
            }
        }

        /// <summary>
        /// Tries to add the column and swallows the SqliteException when it already exists. Any
        /// other SQL error raised as a SqliteException is passed on to the caller.
        /// </summary>
        private void TryAddColumn(SqliteConnection conn, string column, string datatype)
        {
            try
            {
                conn.ExecuteNonQuery($"ALTER TABLE {Table} ADD COLUMN {column} {datatype}");
            }
            catch (SqliteException ex) when (ex.Message.Contains("duplicate column name", StringComparison.OrdinalIgnoreCase))
            {
            }
        }
        public void Compact()
        {
            using SqliteConnection conn = GetConnection();
            conn.Open();
            // VACUUM rebuilds the whole file to reclaim space. It cannot run inside an open
            // transaction.
            conn.ExecuteNonQuery("vacuum;");
            conn.Close();
        }

        protected SqliteConnection GetConnection()
        {
            // Each call returns a new, unopened connection, which the caller must dispose.
            if (string.IsNullOrEmpty(ConnStr)) { throw new ArgumentNullException(nameof(ConnStr)); }
            return new SqliteConnection(ConnStr);
        }
    }
}
