// Turns T-SQL statements (ScriptDom) into SQLite SQL for the SQL Server stand-in. Column names are
// bound as SQL Server binds them (an ON clause sees only the tables joined so far) and written out
// qualified, so SQLite's wider binding can't make them ambiguous.
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

/// <summary>
/// Select, Insert, Update and Delete each build SQLite text from a ScriptDom statement node. They
/// hand a chain of Scope objects down through From, Expr and Bool. Each Scope holds the Source
/// entries added so far and points to the scope of the enclosing query, so Find looks up a column
/// in the innermost scope first and then in outer ones. Expr also records every variable it meets
/// in UsedVariables.
/// </summary>
public sealed class Source
{
    public string Exposed, Table;
    public List<string> Columns;
}

public sealed class Scope
{
    public readonly Scope Parent;
    public readonly List<Source> Sources = new();
    public Scope(Scope parent) { Parent = parent; }
}

public sealed class Translator
{
    readonly Database db;
    readonly IDictionary<string, object> variables;
    public readonly HashSet<string> UsedVariables = new(StringComparer.OrdinalIgnoreCase);

    public Translator(Database db, IDictionary<string, object> variables)
    {
        this.db = db;
        this.variables = variables;
    }

    public static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    public static string TableName(SchemaObjectName n)
    {
        string schema = n.SchemaIdentifier?.Value?.ToLowerInvariant();
        string b = n.BaseIdentifier.Value;
        if (schema == "information_schema") return "information_schema_" + b.ToLowerInvariant();
        if (schema == "sys") return "sys_" + b.ToLowerInvariant();
        return b;
    }

    // ---------------------------------------------------------------- statements

    public string Select(SelectStatement s, out List<string> hints)
    {
        // A WITH clause is refused here, whereas SQL Server accepts common table expressions
        // before a SELECT.
        if (s.WithCtesAndXmlNamespaces != null) throw new NotSupportedException("WITH");
        hints = new List<string>();
        return Query(s.QueryExpression, new Scope(null), null, hints);
    }

    public string Insert(InsertSpecification ins)
    {
        string table = TableName(((NamedTableReference)ins.Target).SchemaObject);
        var cols = db.Columns(table) ?? throw new InvalidOperationException($"Invalid object name '{table}'.");
        var target = ins.Columns.Count > 0
            ? ins.Columns.Select(c => cols.FirstOrDefault(x => x.Name.Equals(c.MultiPartIdentifier.Identifiers.Last().Value, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"Invalid column name '{c.MultiPartIdentifier.Identifiers.Last().Value}'.")).ToList()
            : cols.Where(c => !c.Identity).ToList();
        string Wrap(int i, string sql) => i < target.Count ? Convert(target[i], sql) : sql;
        var sb = new StringBuilder("INSERT INTO ").Append(Q(table)).Append(" (").Append(string.Join(", ", target.Select(c => Q(c.Name)))).Append(") ");
        switch (ins.InsertSource)
        {
            case ValuesInsertSource v:
                sb.Append("VALUES ").Append(string.Join(", ", v.RowValues.Select(r =>
                    "(" + string.Join(", ", r.ColumnValues.Select((e, i) => Wrap(i, Expr(e, new Scope(null))))) + ")")));
                break;
            case SelectInsertSource q:
                sb.Append(Query(q.Select, new Scope(null), Wrap, null));
                break;
            default: throw new NotSupportedException(ins.InsertSource.GetType().Name);
        }
        return sb.ToString();
    }

    /// <summary>Makes a value fit a column as SQL Server would convert it on assignment.</summary>
    static string Convert(ColumnInfo c, string sql) => c.Type.Kind switch
    {
        SqlType.TypeKind.DateTime => "tsql_datetime(" + sql + ")",
        SqlType.TypeKind.NVarChar => "tsql_str(" + sql + ")",
        _ => sql
    };

    public string Update(UpdateSpecification u)
    {
        if (u.FromClause == null)
        {
            string table = TableName(((NamedTableReference)u.Target).SchemaObject);
            var scope = new Scope(null);
            AddNamed(scope, (NamedTableReference)u.Target);
            var cols = db.Columns(table);
            var sets = u.SetClauses.Cast<AssignmentSetClause>().Select(a =>
                Q(a.Column.MultiPartIdentifier.Identifiers.Last().Value) + " = " + Convert(Col(cols, a.Column), Expr(a.NewValue, scope)));
            return "UPDATE " + Q(table) + " SET " + string.Join(", ", sets) + Where(u.WhereClause, scope);
        }
        var from = new Scope(null);
        string fromSql = From(u.FromClause, from);
        var inst = Target(u.Target, from);
        var targetCols = db.Columns(inst.Table);
        var clauses = u.SetClauses.Cast<AssignmentSetClause>().ToList();
        var inner = new StringBuilder("SELECT ").Append(Q(inst.Exposed)).Append(".rowid AS __rid");
        for (int i = 0; i < clauses.Count; i++) inner.Append(", ").Append(Convert(Col(targetCols, clauses[i].Column), Expr(clauses[i].NewValue, from))).Append(" AS __v").Append(i);
        inner.Append(fromSql).Append(Where(u.WhereClause, from));
        return "UPDATE " + Q(inst.Table) + " SET " + string.Join(", ", clauses.Select((a, i) => Q(a.Column.MultiPartIdentifier.Identifiers.Last().Value) + " = __u.__v" + i))
            + " FROM (" + inner + ") AS __u WHERE " + Q(inst.Table) + ".rowid = __u.__rid";
    }

    static ColumnInfo Col(List<ColumnInfo> cols, ColumnReferenceExpression c)
    {
        string n = c.MultiPartIdentifier.Identifiers.Last().Value;
        return cols.FirstOrDefault(x => x.Name.Equals(n, StringComparison.OrdinalIgnoreCase)) ?? throw new InvalidOperationException($"Invalid column name '{n}'.");
    }

    public string Delete(DeleteSpecification d)
    {
        if (d.FromClause == null)
        {
            var scope = new Scope(null);
            var named = (NamedTableReference)d.Target;
            AddNamed(scope, named);
            return "DELETE FROM " + Q(TableName(named.SchemaObject)) + Where(d.WhereClause, scope);
        }
        var from = new Scope(null);
        string fromSql = From(d.FromClause, from);
        var inst = Target(d.Target, from);
        return "DELETE FROM " + Q(inst.Table) + " WHERE rowid IN (SELECT " + Q(inst.Exposed) + ".rowid" + fromSql + Where(d.WhereClause, from) + ")";
    }

    /// <summary>The FROM instance that an UPDATE or DELETE target names: an alias, else a table.</summary>
    static Source Target(TableReference target, Scope from)
    {
        string name = ((NamedTableReference)target).SchemaObject.BaseIdentifier.Value;
        return from.Sources.FirstOrDefault(s => s.Exposed.Equals(name, StringComparison.OrdinalIgnoreCase) && s.Table != null)
            ?? from.Sources.FirstOrDefault(s => name.Equals(s.Table, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"The object '{name}' is not in the FROM clause.");
    }

    string Where(WhereClause w, Scope s) => w == null ? "" : " WHERE " + Bool(w.SearchCondition, s);

    // ---------------------------------------------------------------- queries

    public string Query(QueryExpression q, Scope outer, Func<int, string, string> wrap, List<string> hints)
    {
        string sql = QueryBody(q, outer, wrap, hints, out var scope);
        if (q.OrderByClause != null && !(q is QuerySpecification))
            sql += " ORDER BY " + string.Join(", ", q.OrderByClause.OrderByElements.Select(o => OrderItem(o, null)));
        return sql;
    }

    string QueryBody(QueryExpression q, Scope outer, Func<int, string, string> wrap, List<string> hints, out Scope scope)
    {
        scope = null;
        switch (q)
        {
            case QuerySpecification spec: return Spec(spec, outer, wrap, hints, out scope);
            case BinaryQueryExpression bin:
                {
                    string op = bin.BinaryQueryExpressionType switch
                    {
                        BinaryQueryExpressionType.Union => bin.All ? " UNION ALL " : " UNION ",
                        BinaryQueryExpressionType.Except => " EXCEPT ",
                        _ => " INTERSECT "
                    };
                    return QueryBody(bin.FirstQueryExpression, outer, wrap, hints, out scope) + op + QueryBody(bin.SecondQueryExpression, outer, wrap, null, out _);
                }
            case QueryParenthesisExpression p:
                return "SELECT * FROM (" + Query(p.QueryExpression, outer, wrap, hints) + ")";
        }
        throw new NotSupportedException(q.GetType().Name);
    }

    string Spec(QuerySpecification spec, Scope outer, Func<int, string, string> wrap, List<string> hints, out Scope result)
    {
        var scope = result = new Scope(outer);
        string from = spec.FromClause == null ? "" : From(spec.FromClause, scope);
        var sb = new StringBuilder("SELECT ");
        if (spec.UniqueRowFilter == UniqueRowFilter.Distinct) sb.Append("DISTINCT ");
        var items = new List<string>();
        int index = 0;
        foreach (var e in spec.SelectElements)
        {
            switch (e)
            {
                case SelectStarExpression star:
                    {
                        var sources = star.Qualifier == null ? scope.Sources : scope.Sources.Where(s => s.Exposed.Equals(star.Qualifier.Identifiers.Last().Value, StringComparison.OrdinalIgnoreCase)).ToList();
                        foreach (var src in sources)
                            foreach (var c in src.Columns)
                            {
                                items.Add(wrap != null ? wrap(index, Q(src.Exposed) + "." + Q(c)) + " AS " + Q(c) : Q(src.Exposed) + "." + Q(c));
                                hints?.Add(Hint(src, c));
                                index++;
                            }
                        break;
                    }
                case SelectScalarExpression se:
                    {
                        string sql = Expr(se.Expression, scope);
                        if (wrap != null) sql = wrap(index, sql);
                        string alias = se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression cr ? cr.MultiPartIdentifier.Identifiers.Last().Value : null);
                        items.Add(alias != null ? sql + " AS " + Q(alias) : sql + " AS " + Q(""));
                        hints?.Add(TypeOf(se.Expression, scope));
                        index++;
                        break;
                    }
                case SelectSetVariable sv:
                    items.Add(Expr(sv.Expression, scope) + " AS " + Q(sv.Variable.Name));
                    hints?.Add(TypeOf(sv.Expression, scope));
                    index++;
                    break;
                default: throw new NotSupportedException(e.GetType().Name);
            }
        }
        sb.Append(string.Join(", ", items)).Append(from);
        if (spec.WhereClause != null) sb.Append(Where(spec.WhereClause, scope));
        // Grouping other than by plain expressions, such as ROLLUP, CUBE or GROUPING SETS, fails
        // this cast here, whereas SQL Server accepts them.
        if (spec.GroupByClause != null)
            sb.Append(" GROUP BY ").Append(string.Join(", ", spec.GroupByClause.GroupingSpecifications.Cast<ExpressionGroupingSpecification>().Select(g => Expr(g.Expression, scope))));
        if (spec.HavingClause != null) sb.Append(" HAVING ").Append(Bool(spec.HavingClause.SearchCondition, scope));
        if (spec.OrderByClause != null)
        {
            sb.Append(" ORDER BY ").Append(string.Join(", ", spec.OrderByClause.OrderByElements.Select(o => OrderItem(o, scope, spec))));
        }
        // Only the TOP count is kept: PERCENT and WITH TIES are dropped here, whereas SQL Server
        // honors both.
        if (spec.TopRowFilter != null) sb.Append(" LIMIT ").Append(Expr(spec.TopRowFilter.Expression, scope));
        return sb.ToString();
    }

    string OrderItem(ExpressionWithSortOrder o, Scope s, QuerySpecification spec = null)
    {
        string sql;
        if (o.Expression is ColumnReferenceExpression c && c.MultiPartIdentifier.Count == 1 && spec != null
            && spec.SelectElements.OfType<SelectScalarExpression>().Any(e => e.ColumnName?.Value?.Equals(c.MultiPartIdentifier[0].Value, StringComparison.OrdinalIgnoreCase) == true))
            sql = Q(c.MultiPartIdentifier[0].Value);
        else sql = s == null ? Plain(o.Expression) : Expr(o.Expression, s);
        return sql + (o.SortOrder == SortOrder.Descending ? " DESC" : "");
    }

    static string Plain(ScalarExpression e) => e switch
    {
        IntegerLiteral i => i.Value,
        ColumnReferenceExpression c => Q(c.MultiPartIdentifier.Identifiers.Last().Value),
        _ => throw new NotSupportedException("ORDER BY of a set operation")
    };

    string From(FromClause f, Scope scope) => " FROM " + string.Join(", ", f.TableReferences.Select(t => TableRef(t, scope)));

    string TableRef(TableReference t, Scope scope)
    {
        switch (t)
        {
            case NamedTableReference n:
                {
                    var src = AddNamed(scope, n);
                    return Q(src.Table) + (src.Exposed.Equals(src.Table, StringComparison.OrdinalIgnoreCase) ? "" : " AS " + Q(src.Exposed));
                }
            case QueryDerivedTable d:
                {
                    string sql = Query(d.QueryExpression, scope.Parent, null, null);
                    var cols = d.Columns.Count > 0 ? d.Columns.Select(c => c.Value).ToList() : OutputNames(d.QueryExpression, scope.Parent);
                    scope.Sources.Add(new Source { Exposed = d.Alias.Value, Table = null, Columns = cols });
                    if (d.Columns.Count > 0)
                        return "(SELECT * FROM (" + sql + ") AS __d) AS " + Q(d.Alias.Value);
                    return "(" + sql + ") AS " + Q(d.Alias.Value);
                }
            case QualifiedJoin j:
                {
                    string left = TableRef(j.FirstTableReference, scope);
                    string right = TableRef(j.SecondTableReference, scope);
                    string kind = j.QualifiedJoinType switch
                    {
                        QualifiedJoinType.Inner => " INNER JOIN ",
                        QualifiedJoinType.LeftOuter => " LEFT JOIN ",
                        QualifiedJoinType.RightOuter => " RIGHT JOIN ",
                        _ => " FULL JOIN "
                    };
                    if (j.SecondTableReference is JoinTableReference) right = "(" + right + ")";
                    return left + kind + right + " ON " + Bool(j.SearchCondition, scope);
                }
            // CROSS APPLY and OUTER APPLY fall through to NotSupportedException here, whereas SQL
            // Server accepts them.
            case UnqualifiedJoin u when u.UnqualifiedJoinType == UnqualifiedJoinType.CrossJoin:
                {
                    string left = TableRef(u.FirstTableReference, scope);
                    string right = TableRef(u.SecondTableReference, scope);
                    if (u.SecondTableReference is JoinTableReference) right = "(" + right + ")";
                    return left + " CROSS JOIN " + right;
                }
            case JoinParenthesisTableReference p:
                return "(" + TableRef(p.Join, scope) + ")";
        }
        throw new NotSupportedException(t.GetType().Name);
    }

    Source AddNamed(Scope scope, NamedTableReference n)
    {
        string table = TableName(n.SchemaObject);
        var cols = db.Columns(table) ?? throw new InvalidOperationException($"Invalid object name '{n.SchemaObject.BaseIdentifier.Value}'.");
        var src = new Source { Exposed = n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value, Table = table, Columns = cols.Select(c => c.Name).ToList() };
        scope.Sources.Add(src);
        return src;
    }

    List<string> OutputNames(QueryExpression q, Scope outer)
    {
        while (q is BinaryQueryExpression b) q = b.FirstQueryExpression;
        while (q is QueryParenthesisExpression p) q = p.QueryExpression;
        var spec = (QuerySpecification)q;
        var names = new List<string>();
        Scope scope = null;
        foreach (var e in spec.SelectElements)
        {
            if (e is SelectScalarExpression se)
                names.Add(se.ColumnName?.Value ?? (se.Expression as ColumnReferenceExpression)?.MultiPartIdentifier.Identifiers.Last().Value ?? "");
            else if (e is SelectStarExpression)
            {
                if (scope == null) { scope = new Scope(outer); if (spec.FromClause != null) From(spec.FromClause, scope); }
                names.AddRange(scope.Sources.SelectMany(s => s.Columns));
            }
        }
        return names;
    }

    // ---------------------------------------------------------------- expressions

    string Column(ColumnReferenceExpression c, Scope scope)
    {
        if (c.ColumnType != ColumnType.Regular) throw new NotSupportedException(c.ColumnType.ToString());
        var ids = c.MultiPartIdentifier.Identifiers;
        var src = Find(c, scope);
        if (src != null) return Q(src.Exposed) + "." + Q(ids.Last().Value);
        return ids.Count == 1 ? Q(ids[0].Value) : Q(ids[ids.Count - 2].Value) + "." + Q(ids.Last().Value);
    }

    /// <summary>The declared type an expression yields, where it can be told; null otherwise.</summary>
    public string TypeOf(ScalarExpression e, Scope scope)
    {
        switch (e)
        {
            case ColumnReferenceExpression c:
                {
                    var src = Find(c, scope);
                    if (src?.Table == null) return null;
                    string name = c.MultiPartIdentifier.Identifiers.Last().Value;
                    return db.Columns(src.Table)?.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Decl;
                }
            case CastCall cast: return DataType(cast.DataType);
            case ParenthesisExpression p: return TypeOf(p.Expression, scope);
            case FunctionCall f:
                switch (f.FunctionName.Value.ToLowerInvariant())
                {
                    case "count": return "int";
                    case "getdate": case "dateadd": return "datetime";
                    case "datediff": case "len": case "isnumeric": return "int";
                    case "max": case "min": case "isnull": case "sum": return f.Parameters.Count > 0 ? TypeOf(f.Parameters[0], scope) : null;
                    case "char": case "space": case "replicate": case "ltrim": case "rtrim": case "upper": case "lower": case "substring": case "quotename": return "varchar";
                }
                return null;
            case CoalesceExpression co: return TypeOf(co.Expressions[0], scope);
            case NullIfExpression ni: return TypeOf(ni.FirstExpression, scope);
            case SearchedCaseExpression sc: return sc.WhenClauses.Select(w => TypeOf(w.ThenExpression, scope)).FirstOrDefault(t => t != null) ?? (sc.ElseExpression == null ? null : TypeOf(sc.ElseExpression, scope));
            case SimpleCaseExpression sc: return sc.WhenClauses.Select(w => TypeOf(w.ThenExpression, scope)).FirstOrDefault(t => t != null) ?? (sc.ElseExpression == null ? null : TypeOf(sc.ElseExpression, scope));
            case BinaryExpression b when b.BinaryExpressionType == BinaryExpressionType.Add:
                {
                    string l = TypeOf(b.FirstExpression, scope), r = TypeOf(b.SecondExpression, scope);
                    return l != null && SqlType.Parse(l).IsText || r != null && SqlType.Parse(r).IsText ? "varchar" : l ?? r;
                }
            case LeftFunctionCall: case RightFunctionCall: return "varchar";
            case StringLiteral: return "varchar";
            case IntegerLiteral: return "int";
            case VariableReference v: return variables.TryGetValue(v.Name, out var val) && val is DateTime ? "datetime" : val is string ? "varchar" : null;
        }
        return null;
    }

    Source Find(ColumnReferenceExpression c, Scope scope)
    {
        var ids = c.MultiPartIdentifier.Identifiers;
        string name = ids.Last().Value;
        for (var s = scope; s != null; s = s.Parent)
        {
            var src = ids.Count == 1
                ? s.Sources.FirstOrDefault(x => x.Columns.Any(n => n.Equals(name, StringComparison.OrdinalIgnoreCase)))
                : s.Sources.FirstOrDefault(x => x.Exposed.Equals(ids[ids.Count - 2].Value, StringComparison.OrdinalIgnoreCase)) ?? s.Sources.FirstOrDefault(x => ids[ids.Count - 2].Value.Equals(x.Table, StringComparison.OrdinalIgnoreCase));
            if (src != null) return src;
        }
        return null;
    }

    string Hint(Source src, string column) =>
        src.Table == null ? null : db.Columns(src.Table)?.FirstOrDefault(x => x.Name.Equals(column, StringComparison.OrdinalIgnoreCase))?.Decl;

    /// <summary>A declared type as text; (max) is written (-1), which SQLite accepts in a column type.</summary>
    public static string DataType(DataTypeReference t)
    {
        if (t is SqlDataTypeReference s)
        {
            string name = s.Name.BaseIdentifier.Value.ToLowerInvariant();
            if (s.Parameters.Count == 0) return name;
            return name + "(" + string.Join(",", s.Parameters.Select(p => p is MaxLiteral ? "-1" : p.Value)) + ")";
        }
        string u = t.Name.BaseIdentifier.Value.ToLowerInvariant();
        return u == "sysname" ? "nvarchar(128)" : u;
    }

    public string Expr(ScalarExpression e, Scope s)
    {
        switch (e)
        {
            case ColumnReferenceExpression c: return Column(c, s);
            case IntegerLiteral i: return i.Value;
            case NumericLiteral n: return n.Value;
            case RealLiteral r: return r.Value;
            case MoneyLiteral m: return m.Value.TrimStart('$');
            case StringLiteral str: return "'" + str.Value.Replace("'", "''") + "'";
            case NullLiteral: return "NULL";
            case VariableReference v:
                UsedVariables.Add(v.Name);
                return "@" + v.Name.TrimStart('@').ToLowerInvariant();
            case GlobalVariableExpression g:
                switch (g.Name.ToLowerInvariant())
                {
                    // @@TRANCOUNT is written as a literal read when the statement is translated,
                    // whereas SQL Server reads it when the statement runs.
                    case "@@trancount": return db.TranCount.ToString();
                    case "@@rowcount": return "changes()";
                    // @@ERROR is always 0 here, whereas SQL Server gives the error number of the
                    // previous statement.
                    case "@@error": return "0";
                    case "@@identity": return "last_insert_rowid()";
                    // @@VERSION is fixed text here, unlike SQL Server, which reports its own
                    // build.
                    case "@@version": return "'Microsoft SQL Server 2019 (stand-in)'";
                }
                throw new NotSupportedException(g.Name);
            case ParenthesisExpression p: return "(" + Expr(p.Expression, s) + ")";
            case UnaryExpression u:
                return u.UnaryExpressionType switch
                {
                    UnaryExpressionType.Negative => "-" + Expr(u.Expression, s),
                    UnaryExpressionType.Positive => Expr(u.Expression, s),
                    _ => "~" + Expr(u.Expression, s)
                };
            case BinaryExpression b:
                {
                    string l = Expr(b.FirstExpression, s), r = Expr(b.SecondExpression, s);
                    return b.BinaryExpressionType switch
                    {
                        BinaryExpressionType.Add => "tsql_add(" + l + ", " + r + ")",
                        BinaryExpressionType.Subtract => "(tsql_number(" + l + ") - tsql_number(" + r + "))",
                        BinaryExpressionType.Multiply => "(tsql_number(" + l + ") * tsql_number(" + r + "))",
                        BinaryExpressionType.Divide => "(tsql_number(" + l + ") / tsql_number(" + r + "))",
                        BinaryExpressionType.Modulo => "(" + l + " % " + r + ")",
                        BinaryExpressionType.BitwiseAnd => "(" + l + " & " + r + ")",
                        BinaryExpressionType.BitwiseOr => "(" + l + " | " + r + ")",
                        _ => throw new NotSupportedException(b.BinaryExpressionType.ToString())
                    };
                }
            case CastCall cast: return Cast(DataType(cast.DataType), Expr(cast.Parameter, s));
            case ConvertCall conv: return Cast(DataType(conv.DataType), Expr(conv.Parameter, s));
            case LeftFunctionCall lf: return "tsql_left(" + Expr(lf.Parameters[0], s) + ", " + Expr(lf.Parameters[1], s) + ")";
            case RightFunctionCall rf: return "tsql_right(" + Expr(rf.Parameters[0], s) + ", " + Expr(rf.Parameters[1], s) + ")";
            case CoalesceExpression co: return "coalesce(" + string.Join(", ", co.Expressions.Select(x => Expr(x, s))) + ")";
            case NullIfExpression ni: return "nullif(" + Expr(ni.FirstExpression, s) + ", " + Expr(ni.SecondExpression, s) + ")";
            case SearchedCaseExpression sc:
                return "CASE" + string.Concat(sc.WhenClauses.Select(w => " WHEN " + Bool(w.WhenExpression, s) + " THEN " + Expr(w.ThenExpression, s)))
                    + (sc.ElseExpression != null ? " ELSE " + Expr(sc.ElseExpression, s) : "") + " END";
            case SimpleCaseExpression sc:
                return "CASE " + Expr(sc.InputExpression, s) + " COLLATE NOCASE" + string.Concat(sc.WhenClauses.Select(w => " WHEN " + Expr(w.WhenExpression, s) + " THEN " + Expr(w.ThenExpression, s)))
                    + (sc.ElseExpression != null ? " ELSE " + Expr(sc.ElseExpression, s) : "") + " END";
            case ScalarSubquery sq: return "(" + Query(sq.QueryExpression, s, null, null) + ")";
            case FunctionCall f: return Function(f, s);
            case ParameterlessCall pc when pc.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp: return "tsql_getdate()";
        }
        throw new NotSupportedException(e.GetType().Name);
    }

    static string Cast(string type, string sql)
    {
        var t = SqlType.Parse(type);
        switch (t.Kind)
        {
            case SqlType.TypeKind.Int: case SqlType.TypeKind.BigInt: case SqlType.TypeKind.SmallInt: case SqlType.TypeKind.TinyInt:
                return "CAST(tsql_number(" + sql + ") AS INTEGER)";
            case SqlType.TypeKind.Bit: return "(CASE WHEN (" + sql + ") IS NULL THEN NULL WHEN tsql_number(" + sql + ") <> 0 THEN 1 ELSE 0 END)";
            case SqlType.TypeKind.Money: return "round(CAST(tsql_number(" + sql + ") AS REAL), 4)";
            case SqlType.TypeKind.Decimal: return "round(CAST(tsql_number(" + sql + ") AS REAL), " + t.Scale + ")";
            case SqlType.TypeKind.Float: case SqlType.TypeKind.Real: return "CAST(tsql_number(" + sql + ") AS REAL)";
            case SqlType.TypeKind.DateTime: return "tsql_datetime(" + sql + ")";
            default: return "tsql_str(" + sql + ")";
        }
    }

    string Function(FunctionCall f, Scope s)
    {
        string name = f.FunctionName.Value.ToLowerInvariant();
        var args = f.Parameters;
        string A(int i) => Expr(args[i], s);
        string Part(int i) => "'" + (args[i] is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers.Last().Value : ((Literal)args[i]).Value) + "'";
        switch (name)
        {
            case "getdate": case "current_timestamp": case "sysdatetime": return "tsql_getdate()";
            case "isnull": return "ifnull(" + A(0) + ", " + A(1) + ")";
            case "dateadd": return "tsql_dateadd(" + Part(0) + ", " + A(1) + ", " + A(2) + ")";
            case "datediff": return "tsql_datediff(" + Part(0) + ", " + A(1) + ", " + A(2) + ")";
            case "len": return "tsql_len(" + A(0) + ")";
            case "ltrim": return "ltrim(" + A(0) + ", ' ')";
            case "rtrim": return "rtrim(" + A(0) + ", ' ')";
            case "upper": case "lower": case "abs": case "round": return name + "(" + string.Join(", ", args.Select(x => Expr(x, s))) + ")";
            case "substring": return "substr(" + A(0) + ", " + A(1) + ", " + A(2) + ")";
            case "char": return "char(" + A(0) + ")";
            case "space": return "tsql_space(" + A(0) + ")";
            case "replicate": return "tsql_replicate(" + A(0) + ", " + A(1) + ")";
            case "quotename": return "tsql_quotename(" + A(0) + ")";
            case "isnumeric": return "tsql_isnumeric(" + A(0) + ")";
            // OBJECT_ID finds only tables and ignores any second argument, whereas SQL Server also
            // finds views, procedures and other schema objects and can filter by object type.
            case "object_id": return "(SELECT rowid FROM main.sqlite_master WHERE type = 'table' AND name = tsql_objname(" + A(0) + ") COLLATE NOCASE)";
            // OBJECTPROPERTY ignores the property name and gives 1 for any non-null id, whereas
            // SQL Server returns the value of the named property, which can be 0.
            case "objectproperty": return "(CASE WHEN (" + A(0) + ") IS NULL THEN NULL ELSE 1 END)";
            case "count":
                if (args.Count == 1 && args[0] is ColumnReferenceExpression star && star.ColumnType == ColumnType.Wildcard) return "count(*)";
                return "count(" + (f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + A(0) + ")";
            case "max": case "min": case "sum": case "avg":
                return name + "(" + (f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + A(0) + ")";
        }
        throw new NotSupportedException("function " + name);
    }

    // ---------------------------------------------------------------- predicates

    public string Bool(BooleanExpression b, Scope s)
    {
        switch (b)
        {
            case BooleanComparisonExpression c:
                {
                    string l = Expr(c.FirstExpression, s), r = Expr(c.SecondExpression, s);
                    string lt = TypeOf(c.FirstExpression, s), rt = TypeOf(c.SecondExpression, s);
                    bool ld = IsDate(lt), rd = IsDate(rt);
                    if (ld && !rd) r = "tsql_datetime(" + r + ")";
                    if (rd && !ld) l = "tsql_datetime(" + l + ")";
                    string op = c.ComparisonType switch
                    {
                        BooleanComparisonType.Equals => " = ",
                        BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => " <> ",
                        BooleanComparisonType.GreaterThan => " > ",
                        BooleanComparisonType.GreaterThanOrEqualTo => " >= ",
                        BooleanComparisonType.LessThan => " < ",
                        BooleanComparisonType.LessThanOrEqualTo => " <= ",
                        BooleanComparisonType.NotLessThan => " >= ",
                        BooleanComparisonType.NotGreaterThan => " <= ",
                        _ => throw new NotSupportedException(c.ComparisonType.ToString())
                    };
                    return l + op + r + " COLLATE NOCASE";
                }
            case BooleanBinaryExpression bb:
                return Bool(bb.FirstExpression, s) + (bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + Bool(bb.SecondExpression, s);
            case BooleanNotExpression n: return "NOT " + Bool(n.Expression, s);
            case BooleanParenthesisExpression p: return "(" + Bool(p.Expression, s) + ")";
            case BooleanIsNullExpression isn: return Expr(isn.Expression, s) + (isn.IsNot ? " IS NOT NULL" : " IS NULL");
            case InPredicate inp:
                return Expr(inp.Expression, s) + " COLLATE NOCASE" + (inp.NotDefined ? " NOT IN (" : " IN (")
                    + (inp.Subquery != null ? Query(inp.Subquery.QueryExpression, s, null, null) : string.Join(", ", inp.Values.Select(v => Expr(v, s)))) + ")";
            case LikePredicate like:
                return (like.NotDefined ? "NOT " : "") + "like(" + Expr(like.SecondExpression, s) + ", " + Expr(like.FirstExpression, s) + ")";
            case ExistsPredicate ex: return "EXISTS (" + Query(ex.Subquery.QueryExpression, s, null, null) + ")";
            case BooleanTernaryExpression t:
                return Expr(t.FirstExpression, s) + (t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? " NOT BETWEEN " : " BETWEEN ")
                    + Expr(t.SecondExpression, s) + " AND " + Expr(t.ThirdExpression, s);
        }
        throw new NotSupportedException(b.GetType().Name);
    }

    static bool IsDate(string decl) => decl != null && SqlType.Parse(decl).Kind == SqlType.TypeKind.DateTime;
}
