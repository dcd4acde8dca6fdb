using Coinage.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using Coinage.Database.Entities;
using Microsoft.Data.Sqlite;

namespace Coinage.Database
{
    /// <summary>
    /// adds simplifying methods to <see cref="DbConnection"/>
    /// </summary>
    internal static class DbConnectionExtensions
    {
        /// <summary>
        /// programmatically creates a table from a class <typeparamref name="T"/>
        /// class properties become table columns
        /// class property of type <see cref="Enum"/> becomes INT column
        /// class partial method "Deserialize{Property}" can be implemented to deserialize the property manually (byte[], object, ...)
        /// </summary>
        /// <typeparam name="T">class ideally implements <see cref="EntityBase"/></typeparam>
        /// <param name="table">table name</param>
        public static void CreateTableFor<T>(this DbConnection conn, string table)
        {
            // Only properties with both a getter and a setter become columns, and "Id" is skipped
            // because the create statement declares it itself. Matching is on the type name, so a
            // nullable int (named "Nullable`1") or a bool hits the throw.
            IEnumerable<string> columnDefs =
                typeof(T).GetProperties()
                .Where(prop => prop.CanRead && prop.CanWrite && prop.Name != "Id")
                .Select(prop => prop.Name + " " +
                    (prop.PropertyType.IsEnum ? "INT" :
                    prop.PropertyType.Name switch
                    {
                        nameof(String) => "TEXT",
                        nameof(Int32) => "INT",
                        nameof(Int64) => "INT",
                        nameof(Byte) => "INT",
                        _ => throw new NotImplementedException("no column type assigned for " + prop.PropertyType.Name),
                    })
                );
            // The table name is spliced into the SQL text as is, so it has to be a plain
            // identifier. IF NOT EXISTS makes repeat calls do nothing, which also means new
            // properties never reach an existing table.
            string createQuery = $"CREATE TABLE IF NOT EXISTS {table} (Id INTEGER PRIMARY KEY, {string.Join(",", columnDefs)})";
            conn.ExecuteNonQuery(createQuery);
        }

        /// <inheritdoc cref="DbConnection.CreateCommand"/>
        public static int ExecuteNonQuery(this DbConnection conn, string sql, object parameters = null)
        {
            // Opens a closed connection on first use and leaves it open afterwards, so the caller
            // still owns closing or disposing it.
            if (conn.State == ConnectionState.Closed) { conn.Open(); }
            using DbCommand cmd = conn.CreateCommand(sql, parameters);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// get the row count of a table
        /// </summary>
        /// <param name="table">the table to count</param>
        public static int ExecuteCount(this DbConnection conn, string table)
        {
            if (conn.State == ConnectionState.Closed) { conn.Open(); }
            // This command is disposed, like the ones built through the parameter helper.
            using DbCommand cmd = conn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT COUNT(*) FROM " + table;
            using DbDataReader reader = cmd.ExecuteReader();
            // COUNT(*) always yields one row. The 0 is only a fallback for when no row can be
            // read.
            return reader.Read() ? reader.GetInt32(0) : 0;
        }

        /// <summary>
        /// executes a query that is expected to return objects of type <typeparamref name="T"/>
        /// <para>
        /// class <typeparamref name="T"/> should implement <see cref="EntityBase"/>
        /// </para>
        /// <para>
        /// class property of type <see cref="Enum"/> gets deserialized from INT
        /// </para>
        /// <para>
        /// class partial method "Deserialize{Property}" can be implemented to deserialize the property manually (byte[], object, ...)
        /// </para>
        /// </summary>
        /// <returns>all query results, or an empty <see cref="IEnumerable{T}"/></returns>
        public static IEnumerable<T> ExecuteQuery<T>(this DbConnection conn, string sql, object parameters = null) where T : EntityBase
        {
            if (conn.State == ConnectionState.Closed) { conn.Open(); }
            using DbCommand cmd = conn.CreateCommand(sql, parameters);

            using DbDataReader reader = cmd.ExecuteReader();
            Type type = typeof(T);
            // Unlike the create path, "Id" is included here, so the primary key is read back into
            // the entity.
            IEnumerable<PropertyInfo> props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(prop => prop.CanRead && prop.CanWrite);
            // The method is an iterator, so none of this runs until the result is enumerated. The
            // command and reader stay open until enumeration ends or is disposed.
            while (reader.Read())
            {
                T entity = Activator.CreateInstance<T>();
                foreach (PropertyInfo prop in props)
                {
                    try
                    {
                        // A property with no matching column makes the indexer throw. The catch
                        // below logs it and the property keeps its default value.
                        object val = reader[prop.Name] is DBNull ? null : reader[prop.Name];
                        if (val == null)
                        {
                            // A NULL column leaves the property at whatever the constructor set.
                            continue;
                        }
                        if (prop.PropertyType.IsEnum)
                        {
                            // The stored INT is turned back into the enum type, ignoring case when
                            // it is given as a name.
                            prop.SetValue(entity, val?.ToEnum(prop.PropertyType, true));
                        }
                        else
                        {
                            // Looks for a private instance method on the entity, for example
                            // "DeserializeData", which takes the raw column value and returns the
                            // property value.
                            MethodInfo method = type.GetMethod("Deserialize" + prop.Name, BindingFlags.NonPublic | BindingFlags.Instance);
                            if (method != null) // custom de-serialization method(!)
                            {
                                prop.SetValue(entity, method?.Invoke(entity, new[] { val }));
                            }
                            else
                            {
                                // SQLite returns integers as Int64, so an int or byte property
                                // needs this conversion. An Int64 value too big for the target
                                // throws, and that is logged and skipped.
                                prop.SetValue(entity, Convert.ChangeType(val, prop.PropertyType));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one column does not drop the row; the entity is still
                        // returned with that property unset.
                        Console.Error.WriteLine(ex);
                    }
                }
                yield return entity;
            }
        }

        /// <summary>
        /// executes an insert query
        /// </summary>
        /// <returns>id of inserted row</returns>
        public static long ExecuteInsert(this SqliteConnection conn, string sql, object parameters = null)
        {
            if (conn.State == ConnectionState.Closed) { conn.Open(); }
            conn.ExecuteNonQuery(sql, parameters);
            using DbCommand getIdLastCmd = conn.CreateCommand("SELECT last_insert_rowid();");
            // last_insert_rowid() applies to this connection, so it has to run on the same
            // connection as the insert.
            return (long)getIdLastCmd.ExecuteScalar();
        }

        /// <summary>
        /// executes an insert and queries the inserted row. used so we can update the Id of a provided entity
        /// </summary>
        /// <returns>the inserted entity</returns>
        public static T ExecuteInsert<T>(this SqliteConnection conn, string sql, object parameters = null) where T : EntityBase
        {
            if (conn.State == ConnectionState.Closed) { conn.Open(); }
            // The table name is taken as the word right after "INTO". For example, "INSERT INTO
            // coins (A) VALUES (@A)" gives "coins". If there is no INTO, First() throws.
            string table = sql.Split(' ', StringSplitOptions.RemoveEmptyEntries).SkipWhile(part => !part.Equals("INTO", StringComparison.OrdinalIgnoreCase)).Skip(1).First();
            long id = conn.ExecuteInsert(sql, parameters);
            // Returns null if the new row can't be read back.
            return conn.ExecuteQuery<T>("SELECT * FROM " + table + " WHERE Id = @id", new { id }).FirstOrDefault();
        }

        private static DbCommand CreateCommand(this DbConnection conn, string sql, object parameters = null)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            if (parameters != null)
            {
                Type type = parameters.GetType();
                foreach (PropertyInfo prop in type.GetProperties())
                {
                    // A private "Serialize{Property}" method on the parameter object's type
                    // converts the value before binding. Anonymous objects never have one, so for
                    // them the value is bound as is.
                    MethodInfo method = type.GetMethod("Serialize" + prop.Name, BindingFlags.NonPublic | BindingFlags.Instance);
                    if (method != null) // custom serialization method(!)
                    {
                        cmd.Parameters.Add(new SqliteParameter("@" + prop.Name, method?.Invoke(parameters, new[] { prop.GetValue(parameters) })));
                    }
                    else
                    {
                        // Every public property is bound as "@Name", whether or not the SQL uses
                        // it.
                        cmd.Parameters.Add(new SqliteParameter("@" + prop.Name, prop.GetValue(parameters)));
                    }
                }
            }
            return cmd;
        }
    }
}
