// Stand-in for SQL Server: the databases are SQLite files named after the SQL database, in one
// data folder. Statements arrive in SQL Server's dialect; only what SQLite can't take is rewritten.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal enum ColumnType { Int, BigInt, Bit, Float, Decimal, DateTime, NVarChar, VarBinary }

    /// <summary>An error that the server reports to the client with SQL Server's number.</summary>
    internal sealed class StandInError : Exception
    {
        public readonly int Number;
        public StandInError(int number, string message) : base(message) { Number = number; }
    }

    /// <summary>What one statement gives back: a result set (Names not null) or a row count.</summary>
    internal sealed class StatementResult
    {
        public string[] Names;
        public ColumnType[] Types;
        public byte[] Scales;
        public List<object[]> Rows = new List<object[]>();
        public int RecordsAffected;
    }

    internal sealed class SqliteDatabases
    {
        private static readonly string[] SystemDatabases = { "master", "tempdb", "model", "msdb" };
        private readonly string _folder;

        public SqliteDatabases(string folder) { _folder = folder; }

        /// <summary>The data files, compared without regard to case as SQL Server names are.</summary>
        public List<string> UserDatabases()
        {
            return Directory.GetFiles(_folder).Select(Path.GetFileName)
                .Where(name => !name.EndsWith("-journal") && !name.EndsWith("-wal") && !name.EndsWith("-shm"))
                .OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        public SqliteSession Open(string database)
        {
            string file = UserDatabases().FirstOrDefault(name => string.Equals(name, database, StringComparison.OrdinalIgnoreCase));
            if (file == null && !SystemDatabases.Contains(database, StringComparer.OrdinalIgnoreCase))
                throw new StandInError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
            // System databases open empty in memory, so master has no tables, unlike SQL Server's.
            string source = file == null ? ":memory:" : Path.Combine(_folder, file);
            SqliteConnection connection = new SqliteConnection("Data Source=" + source + ";Default Timeout=30");
            connection.Open();
            return new SqliteSession(this, connection);
        }

        public void Create(string database)
        {
            // An existing name is silently kept, where SQL Server raises an error instead.
            if (!UserDatabases().Contains(database, StringComparer.OrdinalIgnoreCase))
                using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(_folder, database)))
                {
                    connection.Open();
                    new SqliteCommand("PRAGMA user_version = 1", connection).ExecuteNonQuery();
                }
        }

        /// <summary>master's list of databases, with the system ones first as SQL Server numbers them.</summary>
        public IEnumerable<string> AllDatabases() => SystemDatabases.Concat(UserDatabases());
    }

    internal sealed class SqliteSession : IDisposable
    {
        private static readonly Regex SetOption = new Regex(@"\bSET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\b", RegexOptions.IgnoreCase);
        private static readonly Regex Top = new Regex(@"^\s*SELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
        private static readonly Regex CreateDatabase = new Regex(@"^\s*CREATE\s+DATABASE\s+\[?(\w+)\]?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex SysDatabases = new Regex(@"\b(master\.)?sys\.databases\b", RegexOptions.IgnoreCase);
        private static readonly Regex InformationSchemaTables = new Regex(@"(\[[^\]]*\]\.|\b\w+\.)?INFORMATION_SCHEMA\.TABLES\b", RegexOptions.IgnoreCase);
        private static readonly Regex Collate = new Regex(@"\bCOLLATE\s+(\w+)", RegexOptions.IgnoreCase);
        private static readonly Regex DateLiteral = new Regex(@"^\d{1,2}/\d{1,2}/\d{4}(\s+\d{1,2}:\d{2}(:\d{2})?)?$");

        /// <summary>Day/month/year, as a server whose language is Spanish reads a date-time text.</summary>
        private static readonly CultureInfo Spanish = new CultureInfo("es-ES");
        private readonly SqliteDatabases _databases;
        private readonly SqliteConnection _connection;
        private bool _fmtOnly;

        public SqliteSession(SqliteDatabases databases, SqliteConnection connection)
        {
            _databases = databases;
            _connection = connection;
            // SQL Server's default collation compares text without regard to case.
            _connection.CreateCollation("BINARY", (a, b) => string.Compare(a, b, StringComparison.OrdinalIgnoreCase));
        }

        public void Dispose() => _connection.Dispose();

        /// <summary>Called when the client reuses a pooled connection.</summary>
        public void Reset() => _fmtOnly = false;

        /// <summary>
        /// Runs a batch; in a procedure (sp_executesql) the SET options last until it ends, as in
        /// SQL Server.
        /// </summary>
        public List<StatementResult> Execute(string batch, IDictionary<string, object> parameters, bool procedure)
        {
            List<StatementResult> results = new List<StatementResult>();
            bool fmtOnly = _fmtOnly;
            try
            {
                foreach (string statement in Split(batch))
                {
                    Match option = SetOption.Match(statement);
                    Match create = CreateDatabase.Match(statement);
                    // Every SET but FMTONLY is dropped, so SET NOCOUNT ON still leaves the row
                    // counts in, unlike SQL Server.
                    if (option.Success && option.Index == 0)
                    {
                        if (option.Groups[1].Value.Equals("FMTONLY", StringComparison.OrdinalIgnoreCase))
                            _fmtOnly = option.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
                    }
                    else if (statement.StartsWith("SET ", StringComparison.OrdinalIgnoreCase))
                    {
                        // Session options have no SQLite counterpart.
                    }
                    else if (create.Success)
                    {
                        _databases.Create(create.Groups[1].Value);
                        results.Add(new StatementResult());
                    }
                    else if (!_fmtOnly || statement.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
                    {
                        results.Add(Run(statement, parameters));
                    }
                }
            }
            finally
            {
                if (procedure)
                    _fmtOnly = fmtOnly;
            }
            return results;
        }

        private StatementResult Run(string statement, IDictionary<string, object> parameters)
        {
            // Only a leading TOP becomes LIMIT. A TOP in a subquery reaches SQLite and fails,
            // though SQL Server accepts it.
            Match top = Top.Match(statement);
            if (top.Success)
                statement = "SELECT " + top.Groups[1].Value + statement.Substring(top.Length) + " LIMIT " + top.Groups[2].Value;
            if (SysDatabases.IsMatch(statement))
            {
                FillSysDatabases();
                statement = SysDatabases.Replace(statement, "sys_databases");
            }
            statement = InformationSchemaTables.Replace(statement, "(SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table')");
            foreach (Match collation in Collate.Matches(statement))
            {
                StringComparison comparison = collation.Groups[1].Value.IndexOf("_CS", StringComparison.OrdinalIgnoreCase) >= 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                _connection.CreateCollation(collation.Groups[1].Value, (a, b) => string.Compare(a, b, comparison));
            }

            using (SqliteCommand command = new SqliteCommand(statement, _connection))
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                    if (statement.IndexOf(parameter.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                try
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        StatementResult result = new StatementResult { RecordsAffected = Math.Max(reader.RecordsAffected, 0) };
                        if (reader.FieldCount == 0)
                            return result;
                        result.Names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                        string[] declared = Enumerable.Range(0, reader.FieldCount).Select(reader.GetDataTypeName).ToArray();
                        // Under FMTONLY no rows are read, so an expression column is reported as
                        // NVarChar, unlike SQL Server.
                        while (!_fmtOnly && reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            result.Rows.Add(row);
                        }
                        result.Types = new ColumnType[declared.Length];
                        result.Scales = new byte[declared.Length];
                        for (int i = 0; i < declared.Length; i++)
                            result.Types[i] = TypeOf(declared[i], result.Rows.Select(row => row[i]).Where(value => value != DBNull.Value).ToList(), out result.Scales[i]);
                        return result;
                    }
                }
                catch (SqliteException ex)
                {
                    throw Translate(ex);
                }
            }
        }

        private void FillSysDatabases()
        {
            new SqliteCommand("CREATE TEMP TABLE IF NOT EXISTS sys_databases (name TEXT COLLATE NOCASE, database_id INT); DELETE FROM sys_databases;", _connection).ExecuteNonQuery();
            int id = 1;
            foreach (string name in _databases.AllDatabases())
            {
                SqliteCommand insert = new SqliteCommand("INSERT INTO sys_databases VALUES (@name, @id)", _connection);
                insert.Parameters.AddWithValue("@name", name);
                insert.Parameters.AddWithValue("@id", id++);
                insert.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The column's SQL Server type: from its declared type, or, for an expression, from its
        /// values (COUNT(*) stays int).
        /// </summary>
        private static ColumnType TypeOf(string declared, List<object> values, out byte scale)
        {
            scale = 0;
            string type = (declared ?? "").ToLowerInvariant();
            if (type == "integer" || type == "real" || type == "text" || type == "blob" || type == "")
            {
                if (values.Any(value => value is string) || values.Count == 0) return ColumnType.NVarChar;
                if (values.Any(value => value is byte[])) return ColumnType.VarBinary;
                if (values.Any(value => value is double)) return ColumnType.Float;
                return values.All(value => (long)value >= int.MinValue && (long)value <= int.MaxValue) ? ColumnType.Int : ColumnType.BigInt;
            }
            if (type == "bit") return ColumnType.Bit;
            if (type.Contains("bigint")) return ColumnType.BigInt;
            if (type.Contains("int")) return ColumnType.Int;
            if (type.Contains("date") || type.Contains("time")) return ColumnType.DateTime;
            if (type.Contains("float") || type.Contains("real") || type.Contains("double")) return ColumnType.Float;
            if (type.Contains("dec") || type.Contains("num") || type.Contains("money"))
            {
                scale = (byte)values.Select(value => (decimal.GetBits(Convert.ToDecimal(value, CultureInfo.InvariantCulture) / 1.000000000000000000000000000000000m)[3] >> 16) & 0xFF).DefaultIfEmpty(2).Max();
                return ColumnType.Decimal;
            }
            if (type.Contains("binary") || type.Contains("image") || type.Contains("blob")) return ColumnType.VarBinary;
            return ColumnType.NVarChar;
        }

        private static StandInError Translate(SqliteException ex)
        {
            string message = ex.SqliteErrorCode == 1 ? Regex.Match(ex.Message, "'(.*)'").Groups[1].Value : ex.Message;
            Match column = Regex.Match(message, @"no such column: ([\w.]+)");
            if (column.Success)
                return new StandInError(207, "Invalid column name '" + column.Groups[1].Value.Split('.').Last() + "'.");
            Match table = Regex.Match(message, @"no such table: ([\w.]+)");
            if (table.Success)
                return new StandInError(208, "Invalid object name '" + table.Groups[1].Value + "'.");
            // All other errors get 50000, not SQL Server's own number.
            return new StandInError(50000, message);
        }

        /// <summary>
        /// Splits a batch into statements at top-level semicolons and at the SET options that the
        /// client puts around a query, rewriting outside the string literals: string '+' becomes
        /// '||', and a day/month/year date-time literal becomes an ISO one.
        /// </summary>
        private static IEnumerable<string> Split(string batch)
        {
            List<string> pieces = Regex.Split(batch, @"('(?:[^']|'')*')").ToList();
            for (int i = 0; i < pieces.Count; i++)
            {
                bool literal = i % 2 == 1;
                if (literal)
                {
                    string text = pieces[i].Substring(1, pieces[i].Length - 2);
                    if (DateLiteral.IsMatch(text) && DateTime.TryParse(text, Spanish, DateTimeStyles.None, out DateTime date))
                        pieces[i] = "'" + date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
                    continue;
                }
                pieces[i] = SetOption.Replace(pieces[i], ";$0;");
                // Only a '+' next to a literal becomes '||'. Between two text columns SQLite adds
                // numbers, where SQL Server joins the text.
                if (i > 0) pieces[i] = Regex.Replace(pieces[i], @"^\s*\+", " ||");
                if (i < pieces.Count - 1) pieces[i] = Regex.Replace(pieces[i], @"\+\s*$", "|| ");
            }

            string current = "";
            for (int i = 0; i < pieces.Count; i++)
            {
                if (i % 2 == 1)
                {
                    current += pieces[i];
                    continue;
                }
                string[] parts = pieces[i].Split(';');
                for (int p = 0; p < parts.Length; p++)
                {
                    current += parts[p];
                    if (p < parts.Length - 1)
                    {
                        if (current.Trim().Length > 0) yield return current.Trim();
                        current = "";
                    }
                }
            }
            if (current.Trim().Length > 0) yield return current.Trim();
        }
    }
}
