// One database of the SQL Server stand-in: a SQLite file, its transaction and catalog views.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class ColumnInfo
{
    public string Name, Decl;
    public bool NotNull, Identity;
    public SqlType Type => SqlType.Parse(Decl);
}

public sealed class Database
{
    public readonly string Name;
    public readonly SqliteConnection Connection;
    public SqliteTransaction Transaction;
    /// <summary>
    /// Counts at most one transaction, since Begin does nothing while one is open, whereas SQL
    /// Server counts each nested BEGIN TRANSACTION.
    /// </summary>
    public int TranCount => Transaction == null ? 0 : 1;
    readonly Dictionary<string, List<ColumnInfo>> columns = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The catalog views put every table in schema dbo and list every index also as a constraint.
    /// They leave out tables whose names start with two underscores, such as __procs.
    /// </summary>
    const string Views = @"
CREATE TEMP VIEW information_schema_tables AS SELECT name COLLATE NOCASE AS TABLE_NAME, 'dbo' AS TABLE_SCHEMA, 'BASE TABLE' AS TABLE_TYPE FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND name NOT LIKE '\_\_%' ESCAPE '\';
CREATE TEMP VIEW information_schema_columns AS SELECT m.name COLLATE NOCASE AS TABLE_NAME, 'dbo' AS TABLE_SCHEMA, CAST(p.name AS TEXT) COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION,
    CASE WHEN p.""notnull"" = 1 OR (p.pk = 1 AND upper(p.type) = 'INTEGER') THEN 'NO' ELSE 'YES' END AS IS_NULLABLE,
    CASE WHEN upper(p.type) = 'INTEGER' THEN 'int' ELSE lower(trim(substr(p.type, 1, instr(p.type || '(', '(') - 1))) END AS DATA_TYPE,
    CASE WHEN instr(p.type, '(') > 0 AND upper(p.type) LIKE '%CHAR%' THEN CAST(substr(p.type, instr(p.type, '(') + 1) AS INTEGER)
         WHEN upper(p.type) LIKE '%CHAR%' THEN -1 END AS CHARACTER_MAXIMUM_LENGTH,
    p.dflt_value AS COLUMN_DEFAULT
    FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite_%' AND m.name NOT LIKE '\_\_%' ESCAPE '\' ORDER BY m.name, p.cid;
CREATE TEMP VIEW sys_objects AS SELECT rowid AS object_id, name COLLATE NOCASE AS name, 'U' AS type, 'USER_TABLE' AS type_desc FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND name NOT LIKE '\_\_%' ESCAPE '\';
CREATE TEMP VIEW sysobjects AS SELECT rowid AS id, name COLLATE NOCASE AS name, 'U' AS xtype, 'U' AS type FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND name NOT LIKE '\_\_%' ESCAPE '\';
CREATE TEMP VIEW sysindexes AS SELECT (SELECT t.rowid FROM main.sqlite_master t WHERE t.type = 'table' AND t.name = i.tbl_name) AS id, i.name COLLATE NOCASE AS name, i.rowid AS indid FROM main.sqlite_master i WHERE i.type = 'index' AND i.name NOT LIKE 'sqlite_%';
CREATE TEMP VIEW sysconstraints AS SELECT i.rowid AS constid, (SELECT t.rowid FROM main.sqlite_master t WHERE t.type = 'table' AND t.name = i.tbl_name) AS id, 0 AS colid, i.name COLLATE NOCASE AS name FROM main.sqlite_master i WHERE i.type = 'index' AND i.name NOT LIKE 'sqlite_%';
";

    public Database(string name, string path)
    {
        Name = name;
        Connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false, DefaultTimeout = 60 }.ToString());
        Connection.Open();
        Exec("PRAGMA journal_mode=WAL; PRAGMA busy_timeout=60000; CREATE TABLE IF NOT EXISTS __procs (name TEXT COLLATE NOCASE PRIMARY KEY, body TEXT)");
        Exec(Views);
        Functions.Register(Connection);
    }

    public void Exec(string sql)
    {
        using var cmd = Command(sql);
        cmd.ExecuteNonQuery();
    }

    public SqliteCommand Command(string sql)
    {
        var cmd = Connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Transaction = Transaction;
        return cmd;
    }

    public void Begin() { if (Transaction == null) Transaction = Connection.BeginTransaction(); }
    public void Commit() { Transaction?.Commit(); Transaction = null; Forget(); }
    public void Rollback() { Transaction?.Rollback(); Transaction = null; Forget(); }
    public void Close() { try { Rollback(); } catch { } Connection.Dispose(); }

    /// <summary>Schema changed: column lists are read again.</summary>
    public void Forget() => columns.Clear();

    /// <summary>The columns of a table or view, in order; null when there is none of that name.</summary>
    public List<ColumnInfo> Columns(string table)
    {
        if (columns.TryGetValue(table, out var list)) return list;
        list = new List<ColumnInfo>();
        bool autoincrement = false;
        using (var cmd = Command("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = $n COLLATE NOCASE"))
        {
            cmd.Parameters.AddWithValue("$n", table);
            autoincrement = (cmd.ExecuteScalar() as string ?? "").Contains("AUTOINCREMENT", StringComparison.OrdinalIgnoreCase);
        }
        using (var cmd = Command("SELECT name, type, \"notnull\", pk FROM pragma_table_info($n)"))
        {
            cmd.Parameters.AddWithValue("$n", table);
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                bool identity = autoincrement && r.GetInt64(3) == 1;
                string decl = identity ? "int" : r.GetString(1);
                list.Add(new ColumnInfo { Name = r.GetString(0), Decl = decl.Length == 0 ? null : decl, NotNull = r.GetInt64(2) == 1 || identity, Identity = identity });
            }
        }
        if (list.Count == 0) return null;
        columns[table] = list;
        return list;
    }

    /// <summary>
    /// Milliseconds are kept exactly, whereas SQL Server's datetime rounds them to steps of .000,
    /// .003 or .007 seconds; decimals are likewise stored as double below.
    /// </summary>
    public static string Canonical(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

    /// <summary>A .NET value as SQLite stores it.</summary>
    public static object ToSqlite(object v) => v switch
    {
        null => DBNull.Value,
        DateTime d => Canonical(d),
        bool b => b ? 1L : 0L,
        decimal m => (double)m,
        _ => v
    };
}
