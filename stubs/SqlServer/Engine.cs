// Runs T-SQL batches for the SQL Server stand-in: control flow, variables, procedures, CREATE
// DATABASE and the bulk load here; each other statement is translated (Translator) and run on the
// session's SQLite database.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

public sealed class SqlError : Exception
{
    public readonly int Number, Class;
    public SqlError(string message, int number = 50000, int cls = 16) : base(message) { Number = number; Class = cls; }
}

public sealed class ExecContext
{
    public readonly Session Session;
    public readonly TdsWriter Writer;
    public readonly IDictionary<string, object> Variables;
    public readonly bool InProc;
    public bool FmtOnly, Failed, Returned;
    public ExecContext(Session session, TdsWriter w, IDictionary<string, object> variables, bool inProc)
    {
        Session = session; Writer = w; Variables = variables; InProc = inProc;
    }
    public Database Db => Session.Db;

    public void Done(long? rows) => Writer.Done(InProc ? 0xFF : 0xFD, TdsWriter.DoneMore | (rows.HasValue ? TdsWriter.DoneCount : 0), rows ?? 0);

    public void Error(string message, int number, int cls)
    {
        Writer.Message(true, number, cls, message, "standin");
        Writer.Done(InProc ? 0xFF : 0xFD, TdsWriter.DoneMore | TdsWriter.DoneError, 0);
        Failed = true;
    }

    public void Finish() => Writer.Done(0xFD, Failed ? TdsWriter.DoneError : 0, 0);

    public void FinishProc()
    {
        Writer.U8(0x79); Writer.I32(Failed ? -6 : 0);
        Writer.Done(0xFE, Failed ? TdsWriter.DoneError : 0, 0);
    }
}

public sealed class Engine
{
    readonly string dataDir;
    readonly object masterLock = new();

    public Engine(string dataDir)
    {
        this.dataDir = dataDir;
        Directory.CreateDirectory(dataDir);
        var master = new Database("master", Path.Combine(dataDir, "master.db"));
        master.Exec("CREATE TABLE IF NOT EXISTS sysdatabases (name TEXT COLLATE NOCASE PRIMARY KEY, dbid INTEGER, crdate datetime)");
        master.Exec("INSERT OR IGNORE INTO sysdatabases VALUES ('master', 1, tsql_getdate())");
        master.Close();
    }

    /// <summary>Opens a database listed in master; null when it does not exist.</summary>
    public Database Open(string name)
    {
        lock (masterLock)
        {
            var master = new Database("master", Path.Combine(dataDir, "master.db"));
            string found;
            using (var cmd = master.Command("SELECT name FROM sysdatabases WHERE name = $n"))
            {
                cmd.Parameters.AddWithValue("$n", name);
                found = cmd.ExecuteScalar() as string;
            }
            if (found == null) { master.Close(); return null; }
            if (found.Equals("master", StringComparison.OrdinalIgnoreCase)) return master;
            master.Close();
            return new Database(found, FileOf(found));
        }
    }

    string FileOf(string name) => Path.Combine(dataDir, name.ToLowerInvariant() + ".db");

    void CreateDatabase(string name)
    {
        name = name.Trim().Trim('[', ']');
        lock (masterLock)
        {
            var master = new Database("master", Path.Combine(dataDir, "master.db"));
            try
            {
                using var cmd = master.Command("INSERT INTO sysdatabases (name, dbid, crdate) SELECT $n, (SELECT max(dbid) + 1 FROM sysdatabases), tsql_getdate() WHERE NOT EXISTS (SELECT 1 FROM sysdatabases WHERE name = $n)");
                cmd.Parameters.AddWithValue("$n", name);
                if (cmd.ExecuteNonQuery() == 0) throw new SqlError($"Database '{name}' already exists. Choose a different database name.", 1801);
                File.Delete(FileOf(name));
                new Database(name, FileOf(name)).Close();
            }
            finally { master.Close(); }
        }
    }

    static readonly Regex InsertBulk = new(@"^\s*insert\s+bulk\s+(?<t>\S+)\s*\((?<cols>.*)\)(\s*with\s*\((?<opts>[^)]*)\))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    public void ExecuteBatch(ExecContext ctx, string sql)
    {
        var m = InsertBulk.Match(sql);
        if (m.Success)
        {
            ctx.Session.PendingBulk = new BulkTarget
            {
                Table = m.Groups["t"].Value.Split('.').Last().Trim('[', ']'),
                KeepNulls = m.Groups["opts"].Value.Contains("KEEP_NULLS", StringComparison.OrdinalIgnoreCase)
            };
            ctx.Done(null);
            return;
        }
        var parser = new TSql160Parser(true);
        var fragment = (TSqlScript)parser.Parse(new StringReader(sql), out IList<ParseError> errors);
        if (errors.Count > 0)
        {
            ctx.Error($"Incorrect syntax near line {errors[0].Line}: {errors[0].Message}", 102, 15);
            return;
        }
        // Text that ScriptDom splits at GO lines runs here as several batches, and a failed batch
        // stops the rest; SQL Server itself would reject GO as a syntax error.
        foreach (var batch in fragment.Batches)
            if (!Run(ctx, batch.Statements)) return;
    }

    public void ExecuteProcedure(ExecContext ctx, string name)
    {
        name = name.Split('.').Last().Trim('[', ']');
        if (name.Equals("sp_tablecollations_100", StringComparison.OrdinalIgnoreCase))
        {
            TableCollations(ctx, ctx.Variables.Values.FirstOrDefault()?.ToString() ?? "");
            return;
        }
        string body;
        using (var cmd = ctx.Db.Command("SELECT body FROM __procs WHERE name = $n"))
        {
            cmd.Parameters.AddWithValue("$n", name);
            body = cmd.ExecuteScalar() as string;
        }
        if (body == null) { ctx.Error($"Could not find stored procedure '{name}'.", 2812, 16); return; }
        // The procedure's declared parameters and defaults are never applied: the body sees only
        // the variables passed in, so an omitted parameter with a default stays undeclared, unlike
        // in SQL Server.
        var proc = (CreateProcedureStatement)((TSqlScript)new TSql160Parser(true).Parse(new StringReader(body), out _)).Batches[0].Statements[0];
        var inner = new ExecContext(ctx.Session, ctx.Writer, new Dictionary<string, object>(ctx.Variables, StringComparer.OrdinalIgnoreCase), true);
        Run(inner, proc.StatementList?.Statements ?? new List<TSqlStatement>());
        ctx.Failed |= inner.Failed;
    }

    bool Run(ExecContext ctx, IList<TSqlStatement> statements)
    {
        foreach (var st in statements)
        {
            try
            {
                Statement(ctx, st);
            }
            catch (Exception ex) when (ex is SqlError || ex is SqliteException || ex is InvalidOperationException || ex is NotSupportedException || ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                var e = ex as SqlError;
                string message = ex is SqliteException se ? SqliteMessage(se) : ex.Message;
                ctx.Error(message, e?.Number ?? 50000, e?.Class ?? 16);
                Console.Error.WriteLine($"[{ctx.Db.Name}] {message}\n  in: {st.GetType().Name}");
                // The first failing statement ends the whole batch or procedure, while SQL Server
                // goes on with the next statement after most errors, such as a duplicate key.
                return false;
            }
            if (ctx.Failed || ctx.Returned) return !ctx.Failed;
        }
        return true;
    }

    static string SqliteMessage(SqliteException e)
    {
        string m = e.Message.Replace("SQLite Error " + e.SqliteErrorCode + ": ", "");
        // These errors keep number 50000, where SQL Server reports 2627 or 2601 for a duplicate
        // key and 515 for a NULL in a NOT NULL column.
        if (m.Contains("UNIQUE constraint failed")) return "Violation of PRIMARY KEY constraint. Cannot insert duplicate key. " + m;
        if (m.Contains("NOT NULL constraint failed")) return "Cannot insert the value NULL into column; column does not allow nulls. " + m;
        return m;
    }

    void Statement(ExecContext ctx, TSqlStatement st)
    {
        var db = ctx.Db;
        var tr = new Translator(db, ctx.Variables);
        switch (st)
        {
            case BeginEndBlockStatement be:
                if (!Run(ctx, be.StatementList.Statements)) ctx.Failed = true;
                return;
            case IfStatement ifs:
                {
                    bool cond = Convert.ToInt64(Scalar(ctx, tr, "SELECT CASE WHEN " + tr.Bool(ifs.Predicate, new Scope(null)) + " THEN 1 ELSE 0 END")) == 1;
                    var next = cond ? ifs.ThenStatement : ifs.ElseStatement;
                    if (next != null) Statement(ctx, next);
                    return;
                }
            case DeclareVariableStatement dv:
                foreach (var d in dv.Declarations)
                    ctx.Variables[d.VariableName.Value] = d.Value == null ? null : Scalar(ctx, tr, "SELECT " + tr.Expr(d.Value, new Scope(null)));
                return;
            case SetVariableStatement sv:
                ctx.Variables[sv.Variable.Name] = Scalar(ctx, tr, "SELECT " + tr.Expr(sv.Expression, new Scope(null)));
                return;
            case PredicateSetStatement ps:
                // Only SELECT looks at FMTONLY; other statements still run while it is on, unlike
                // SQL Server, which then returns metadata only.
                if (ps.Options.HasFlag(SetOptions.FmtOnly)) ctx.FmtOnly = ps.IsOn;
                return;
            // RETURN's value is not evaluated and FinishProc reports 0 or -6, whereas SQL Server
            // gives the caller the integer that RETURN names.
            case ReturnStatement:
                ctx.Returned = true;
                return;
            case RaiseErrorStatement re:
                {
                    string msg = Scalar(ctx, tr, "SELECT " + tr.Expr(re.FirstParameter, new Scope(null)))?.ToString() ?? "";
                    int severity = Convert.ToInt32(Scalar(ctx, tr, "SELECT " + tr.Expr(re.SecondParameter, new Scope(null))));
                    var args = re.OptionalParameters.Select(p => Scalar(ctx, tr, "SELECT " + tr.Expr(p, new Scope(null)))).ToList();
                    int k = 0;
                    // Only bare %s, %d and %i are filled in; width or precision forms and SQL
                    // Server's other specifiers, such as %x or %u, stay in the message as written.
                    msg = Regex.Replace(msg, "%[sdi]", _ => k < args.Count ? Functions.Str(args[k++]) ?? "(null)" : "");
                    if (severity >= 11) throw new SqlError(msg, 50000, severity);
                    ctx.Writer.Message(false, 50000, severity, msg, "standin");
                    return;
                }
            case ExecuteStatement ex:
                Execute(ctx, tr, ex);
                return;
            case CreateDatabaseStatement cd:
                CreateDatabase(cd.DatabaseName.Value);
                ctx.Done(null);
                return;
            case CreateProcedureStatement cp:
                {
                    // INSERT OR REPLACE overwrites a procedure of the same name, where SQL
                    // Server's CREATE PROCEDURE fails because the object already exists.
                    string text = string.Concat(cp.ScriptTokenStream.Skip(cp.FirstTokenIndex).Take(cp.LastTokenIndex - cp.FirstTokenIndex + 1).Select(t => t.Text));
                    using var cmd = db.Command("INSERT OR REPLACE INTO __procs (name, body) VALUES ($n, $b)");
                    cmd.Parameters.AddWithValue("$n", cp.ProcedureReference.Name.BaseIdentifier.Value);
                    cmd.Parameters.AddWithValue("$b", text);
                    cmd.ExecuteNonQuery();
                    ctx.Done(null);
                    return;
                }
            case SelectStatement sel:
                Select(ctx, tr, sel);
                return;
            case InsertStatement ins: NonQuery(ctx, tr, tr.Insert(ins.InsertSpecification)); return;
            case UpdateStatement up: NonQuery(ctx, tr, tr.Update(up.UpdateSpecification)); return;
            case DeleteStatement del: NonQuery(ctx, tr, tr.Delete(del.DeleteSpecification)); return;
            // DELETE leaves SQLite's AUTOINCREMENT counter as it was, so identity values go on
            // from the old maximum, whereas SQL Server's TRUNCATE TABLE resets the identity seed.
            case TruncateTableStatement tt: Ddl(ctx, "DELETE FROM " + Translator.Q(Translator.TableName(tt.TableName))); return;
            case CreateTableStatement ct: Ddl(ctx, DdlTranslator.CreateTable(ct, tr)); return;
            case DropTableStatement dt:
                Ddl(ctx, string.Join(";", dt.Objects.Select(o => "DROP TABLE " + (dt.IsIfExists ? "IF EXISTS " : "") + Translator.Q(Translator.TableName(o)))));
                return;
            case CreateIndexStatement ci:
                Ddl(ctx, "CREATE " + (ci.Unique ? "UNIQUE " : "") + "INDEX " + Translator.Q(ci.Name.Value) + " ON " + Translator.Q(Translator.TableName(ci.OnName))
                    + " (" + string.Join(", ", ci.Columns.Select(c => Translator.Q(c.Column.MultiPartIdentifier.Identifiers.Last().Value))) + ")");
                return;
            case DropIndexStatement di:
                Ddl(ctx, string.Join(";", di.DropIndexClauses.Select(c => "DROP INDEX IF EXISTS " + Translator.Q(c switch
                {
                    BackwardsCompatibleDropIndexClause b => b.Index.ChildIdentifier?.Value ?? b.Index.BaseIdentifier.Value,
                    DropIndexClause d => d.Index.Value,
                    _ => throw new NotSupportedException(c.GetType().Name)
                }))));
                return;
            case AlterIndexStatement ai:
                // Every ALTER INDEX, whatever its action (REBUILD, REORGANIZE, DISABLE), rebuilds
                // all indexes of the table; SQL Server would, for example, disable the index.
                Ddl(ctx, "REINDEX " + Translator.Q(Translator.TableName(ai.OnName)));
                return;
            case AlterTableDropTableElementStatement ad:
                // DROP CONSTRAINT becomes DROP INDEX IF EXISTS, so a constraint that does not
                // exist passes silently, whereas SQL Server raises an error.
                Ddl(ctx, string.Join(";", ad.AlterTableDropTableElements.Select(e => e.TableElementType == TableElementType.Column
                    ? "ALTER TABLE " + Translator.Q(Translator.TableName(ad.SchemaObjectName)) + " DROP COLUMN " + Translator.Q(e.Name.Value)
                    : "DROP INDEX IF EXISTS " + Translator.Q(e.Name.Value))));
                return;
            case AlterTableAddTableElementStatement aa:
                Ddl(ctx, DdlTranslator.AddElements(aa, tr));
                return;
        }
        // BEGIN TRANSACTION, COMMIT, ROLLBACK and every other statement not handled above end in
        // this error, though SQL Server would run them.
        throw new NotSupportedException("statement " + st.GetType().Name);
    }

    void Execute(ExecContext ctx, Translator tr, ExecuteStatement ex)
    {
        var spec = ex.ExecuteSpecification;
        switch (spec.ExecutableEntity)
        {
            case ExecutableStringList list:
                {
                    string text = string.Concat(list.Strings.Select(s => Functions.Str(Scalar(ctx, tr, "SELECT " + tr.Expr(s, new Scope(null))))));
                    var inner = new ExecContext(ctx.Session, ctx.Writer, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), ctx.InProc);
                    ExecuteBatch(inner, text);
                    ctx.Failed |= inner.Failed;
                    return;
                }
            case ExecutableProcedureReference pr:
                {
                    string name = pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value;
                    var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    int i = 0;
                    foreach (var p in pr.Parameters)
                        args[p.Variable?.Name ?? "@p" + i++] = Scalar(ctx, tr, "SELECT " + tr.Expr(p.ParameterValue, new Scope(null)));
                    var inner = new ExecContext(ctx.Session, ctx.Writer, args, true) { FmtOnly = ctx.FmtOnly };
                    ExecuteProcedure(inner, name);
                    ctx.Failed |= inner.Failed;
                    return;
                }
        }
        throw new NotSupportedException(spec.ExecutableEntity.GetType().Name);
    }

    /// <summary>SqlBulkCopy asks this for the collation of each column, one row a column.</summary>
    void TableCollations(ExecContext ctx, string name)
    {
        string table = name.Split('.').Last().Trim('[', ']');
        var cols = ctx.Db.Columns(table) ?? throw new SqlError($"Invalid object name '{table}'.", 208);
        var meta = new List<SqlType>
        {
            new() { Kind = SqlType.TypeKind.Int, Name = "colid" }, new() { Kind = SqlType.TypeKind.NVarChar, Name = "name" },
            new() { Kind = SqlType.TypeKind.VarBinary, Name = "tds_collation" }, new() { Kind = SqlType.TypeKind.NVarChar, Name = "collation_name" }
        };
        var rows = cols.Select((c, i) => new object[] { (long)(i + 1), c.Name, c.Type.IsText ? TdsWriter.Collation : null, c.Type.IsText ? "SQL_Latin1_General_CP1_CI_AS" : null }).ToList();
        Send(ctx, meta, rows);
    }

    static void Bind(ExecContext ctx, Translator tr, SqliteCommand cmd)
    {
        foreach (var name in tr.UsedVariables)
        {
            string key = "@" + name.TrimStart('@').ToLowerInvariant();
            if (!ctx.Variables.TryGetValue(name, out object value))
                throw new SqlError($"Must declare the scalar variable \"{name}\".", 137, 15);
            if (!cmd.Parameters.Contains(key)) cmd.Parameters.AddWithValue(key, Database.ToSqlite(value));
        }
    }

    object Scalar(ExecContext ctx, Translator tr, string sql)
    {
        using var cmd = ctx.Db.Command(sql);
        Bind(ctx, tr, cmd);
        var v = cmd.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    void NonQuery(ExecContext ctx, Translator tr, string sql)
    {
        using var cmd = ctx.Db.Command(sql);
        Bind(ctx, tr, cmd);
        ctx.Done(cmd.ExecuteNonQuery());
    }

    void Ddl(ExecContext ctx, string sql)
    {
        foreach (var part in sql.Split(";\n"))
            if (part.Trim().Length > 0) ctx.Db.Exec(part);
        ctx.Db.Forget();
        ctx.Done(null);
    }

    void Select(ExecContext ctx, Translator tr, SelectStatement sel)
    {
        string sql = tr.Select(sel, out var hints);
        var spec = sel.QueryExpression as QuerySpecification;
        if (spec != null && spec.SelectElements.Count > 0 && spec.SelectElements.All(e => e is SelectSetVariable))
        {
            using var c = ctx.Db.Command(sql);
            Bind(ctx, tr, c);
            using var r = c.ExecuteReader();
            while (r.Read())
                for (int i = 0; i < spec.SelectElements.Count; i++)
                    ctx.Variables[((SelectSetVariable)spec.SelectElements[i]).Variable.Name] = r.IsDBNull(i) ? null : r.GetValue(i);
            return;
        }
        // SELECT * from one table reports that table's columns, with identity and nullability.
        List<ColumnInfo> tableCols = null;
        if (spec?.FromClause?.TableReferences.Count == 1 && spec.FromClause.TableReferences[0] is NamedTableReference only
            && spec.SelectElements.Count == 1 && spec.SelectElements[0] is SelectStarExpression)
            tableCols = ctx.Db.Columns(Translator.TableName(only.SchemaObject));
        if (ctx.FmtOnly) sql = "SELECT * FROM (" + sql + ") LIMIT 0";
        using var cmd = ctx.Db.Command(sql);
        Bind(ctx, tr, cmd);
        using var reader = cmd.ExecuteReader();
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        var meta = new List<SqlType>();
        for (int i = 0; i < reader.FieldCount; i++)
        {
            SqlType t;
            if (tableCols != null && i < tableCols.Count && tableCols[i].Decl != null)
            {
                t = tableCols[i].Type;
                t.Nullable = !tableCols[i].NotNull;
                t.Identity = tableCols[i].Identity;
            }
            else
            {
                string decl = i < hints.Count ? hints[i] : null;
                // Expression columns get a type guessed from the returned values, such as nvarchar
                // when there are no rows, where SQL Server reports the expression's own type.
                t = decl != null ? SqlType.Parse(decl) : Infer(rows, i);
            }
            t.Name = reader.GetName(i);
            meta.Add(t);
        }
        Send(ctx, meta, rows);
    }

    static readonly Regex CanonicalDate = new(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}$");

    static SqlType Infer(List<object[]> rows, int i)
    {
        var values = rows.Select(r => r[i]).Where(v => v != null && !(v is DBNull)).ToList();
        if (values.Count == 0) return SqlType.Of(SqlType.TypeKind.NVarChar);
        if (values.All(v => v is long)) return SqlType.Of(values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? SqlType.TypeKind.Int : SqlType.TypeKind.BigInt);
        if (values.All(v => v is long || v is double)) return SqlType.Of(SqlType.TypeKind.Float);
        if (values.All(v => v is string s && CanonicalDate.IsMatch(s))) return SqlType.Of(SqlType.TypeKind.DateTime);
        if (values.All(v => v is byte[])) return SqlType.Of(SqlType.TypeKind.VarBinary);
        return new SqlType { Kind = SqlType.TypeKind.NVarChar, Max = values.Any(v => v.ToString().Length > 4000) };
    }

    static void Send(ExecContext ctx, List<SqlType> meta, List<object[]> rows)
    {
        var w = ctx.Writer;
        w.ColMetadata(meta);
        foreach (var row in rows)
        {
            w.U8(0xD1);
            for (int i = 0; i < meta.Count; i++) w.Value(meta[i], ToClr(meta[i], row[i]));
        }
        ctx.Done(rows.Count);
    }

    /// <summary>A SQLite value as the .NET type of the reported column.</summary>
    public static object ToClr(SqlType t, object v)
    {
        if (v == null || v is DBNull) return null;
        switch (t.Kind)
        {
            case SqlType.TypeKind.Int: case SqlType.TypeKind.BigInt: case SqlType.TypeKind.SmallInt: case SqlType.TypeKind.TinyInt:
                return v is string s ? long.Parse(s, CultureInfo.InvariantCulture) : Convert.ToInt64(v is double d ? Math.Truncate(d) : v);
            case SqlType.TypeKind.Bit: return v is string b ? b == "1" || b.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToInt64(v) != 0;
            case SqlType.TypeKind.Money: case SqlType.TypeKind.Decimal:
                return v is string m ? decimal.Parse(m, NumberStyles.Any, CultureInfo.InvariantCulture) : Convert.ToDecimal(v);
            case SqlType.TypeKind.Float: case SqlType.TypeKind.Real: return Convert.ToDouble(v is string f ? double.Parse(f, CultureInfo.InvariantCulture) : v);
            case SqlType.TypeKind.DateTime: return Functions.ParseDate(v);
            case SqlType.TypeKind.VarBinary: return v as byte[] ?? System.Text.Encoding.Unicode.GetBytes(v.ToString());
            default: return Functions.Str(v);
        }
    }

    /// <summary>Inserts the rows of a BULK_LOAD message, inside the session's transaction if any.</summary>
    public long BulkInsert(Database db, BulkTarget target, List<string> names, List<object[]> rows)
    {
        var cols = db.Columns(target.Table) ?? throw new SqlError($"Invalid object name '{target.Table}'.", 208);
        var types = names.Select(n => cols.FirstOrDefault(c => c.Name.Equals(n, StringComparison.OrdinalIgnoreCase))
            ?? throw new SqlError($"Invalid column name '{n}'.", 207)).ToList();
        bool own = db.Transaction == null;
        if (own) db.Begin();
        try
        {
            foreach (var row in rows)
            {
                var use = Enumerable.Range(0, names.Count).Where(i => target.KeepNulls || row[i] != null).ToList();
                using var cmd = db.Command("INSERT INTO " + Translator.Q(target.Table) + " (" + string.Join(", ", use.Select(i => Translator.Q(types[i].Name)))
                    + ") VALUES (" + string.Join(", ", use.Select(i => "$p" + i)) + ")");
                foreach (int i in use)
                {
                    object v = row[i];
                    if (v is string s && types[i].Type.Kind == SqlType.TypeKind.DateTime) v = Functions.ParseDate(s);
                    cmd.Parameters.AddWithValue("$p" + i, Database.ToSqlite(v));
                }
                cmd.ExecuteNonQuery();
            }
            if (own) db.Commit();
        }
        catch (SqliteException e)
        {
            if (own) db.Rollback();
            throw new SqlError(SqliteMessage(e));
        }
        return rows.Count;
    }
}
