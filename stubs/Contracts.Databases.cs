// A stand-in for the host's SDK: its database access, over SQLite (Microsoft.Data.Sqlite) in place
// of SQL Server, both for the source database and for the host's own database.
using System;
using System.Buffers.Binary;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Contracts.Databases
{
    public static class Databases
    {
        /// <summary>
        /// Where the host keeps its own database. This is the host's setting, not one of a connector's.
        /// </summary>
        public static string HostConnectionString { get; set; } = "Data Source=host.db";

        /// <summary>
        /// Opens the host's own database, in a transaction that CommitChanges commits where one is asked for.
        /// </summary>
        public static IDatabase Create(bool use_transaction)
        {
            var db = new SqliteDatabase(HostConnectionString, use_transaction);
            db.CreateCommand("CREATE TABLE IF NOT EXISTS ConnectorConfig (name TEXT PRIMARY KEY, value TEXT)").ExecuteNonQuery();
            return db;
        }

        /// <summary>
        /// Opens the database that the connection string names, for example "Data Source=abtrac.db".
        /// </summary>
        public static IDatabase CreateManual(string connection_string)
        {
            return new SqliteDatabase(connection_string, false);
        }
    }

    public interface IDatabase : IDisposable
    {
        DBCommand CreateCommand(string sql);
        void CommitChanges();
    }

    public interface IDBReader : IDisposable
    {
        bool Read();
        string GetString(string column);
        int GetInt32(string column);
        object GetValue(string column);
        bool IsDBNull(string column);
        int GetColumn(string column);
    }

    class SqliteDatabase : IDatabase
    {
        readonly SqliteConnection _connection;
        readonly SqliteTransaction _transaction;

        public SqliteDatabase(string connection_string, bool use_transaction)
        {
            _connection = new SqliteConnection(connection_string);
            _connection.Open();
            if (use_transaction)
                _transaction = _connection.BeginTransaction();
        }

        public DBCommand CreateCommand(string sql)
        {
            var command = _connection.CreateCommand();
            command.Transaction = _transaction;
            command.CommandText = sql;
            return new DBCommand(command);
        }

        public void CommitChanges()
        {
            _transaction?.Commit();
        }

        public void Dispose()
        {
            _transaction?.Dispose();
            _connection.Dispose();
        }
    }

    /// <summary>
    /// A command written with positional ? parameters. Microsoft.Data.Sqlite binds by name only, so each ?
    /// outside a bracketed or quoted name and a string becomes ?1, ?2, … and the parameters are named to match.
    /// </summary>
    public class DBCommand
    {
        static readonly Regex Placeholders = new Regex(@"\[[^\]]*\]|""[^""]*""|'[^']*'|\?");
        readonly SqliteCommand _command;

        internal DBCommand(SqliteCommand command)
        {
            int count = 0;
            command.CommandText = Placeholders.Replace(command.CommandText, m => m.Value == "?" ? "?" + ++count : m.Value);
            _command = command;
        }

        public void AddParameter(object value)
        {
            _command.Parameters.AddWithValue("?" + (_command.Parameters.Count + 1), value);
        }

        public IDBReader ExecuteReader()
        {
            return new SqliteReader(_command.ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            return _command.ExecuteNonQuery();
        }
    }

    class SqliteReader : IDBReader
    {
        readonly SqliteDataReader _reader;

        public SqliteReader(SqliteDataReader reader)
        {
            _reader = reader;
        }

        public bool Read()
        {
            return _reader.Read();
        }

        /// <summary>
        /// The column's position, found by name case-insensitively as SQL Server does, or -1 where there is none.
        /// </summary>
        public int GetColumn(string column)
        {
            for (int i = 0; i < _reader.FieldCount; i++)
            {
                if (string.Equals(_reader.GetName(i), column, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        int Ordinal(string column)
        {
            int i = GetColumn(column);
            return i >= 0 ? i : throw new IndexOutOfRangeException(column);
        }

        public bool IsDBNull(string column)
        {
            return _reader.IsDBNull(Ordinal(column));
        }

        public string GetString(string column)
        {
            return _reader.GetString(Ordinal(column));
        }

        public int GetInt32(string column)
        {
            return _reader.GetInt32(Ordinal(column));
        }

        /// <summary>
        /// The value typed as SQL Server hands it over for the column's declared type, or DBNull.Value for a NULL.
        /// A rowversion (timestamp), stored as an integer, comes back as its 8 bytes, big-endian.
        /// </summary>
        public object GetValue(string column)
        {
            int i = Ordinal(column);
            if (_reader.IsDBNull(i))
                return DBNull.Value;

            switch (_reader.GetDataTypeName(i).ToLowerInvariant())
            {
                case "int": return _reader.GetInt32(i);
                case "bit": return _reader.GetBoolean(i);
                case "datetime": return _reader.GetDateTime(i);
                case "money": return _reader.GetDecimal(i);
                case "timestamp":
                    var bytes = new byte[8];
                    BinaryPrimitives.WriteInt64BigEndian(bytes, _reader.GetInt64(i));
                    return bytes;
                default: return _reader.GetValue(i);
            }
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
