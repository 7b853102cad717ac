// CREATE TABLE and ALTER TABLE ADD for the SQL Server stand-in. An IDENTITY column becomes SQLite's
// INTEGER PRIMARY KEY AUTOINCREMENT; PRIMARY KEY and UNIQUE constraints become unique indexes named
// as the constraint, so that sysindexes, DROP CONSTRAINT and ADD CONSTRAINT find them.
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

public static class DdlTranslator
{
    static string Column(ColumnDefinition c, Translator tr, List<string> indexes, string table)
    {
        string decl = Translator.DataType(c.DataType);
        var sb = new StringBuilder(Translator.Q(c.ColumnIdentifier.Value)).Append(' ');
        // IDENTITY's seed and increment are not carried over: SQLite gives each new row one more
        // than the largest key used so far, unlike SQL Server, which follows IDENTITY(seed,
        // increment).
        if (c.IdentityOptions != null) return sb.Append("INTEGER PRIMARY KEY AUTOINCREMENT").ToString();
        sb.Append(decl);
        if (c.Constraints.OfType<NullableConstraintDefinition>().Any(n => !n.Nullable)) sb.Append(" NOT NULL");
        if (c.DefaultConstraint != null) sb.Append(" DEFAULT (").Append(Default(c.DefaultConstraint.Expression, tr)).Append(')');
        if (SqlType.Parse(decl).IsText) sb.Append(" COLLATE NOCASE");
        foreach (var u in c.Constraints.OfType<UniqueConstraintDefinition>())
            indexes.Add(Index(u.ConstraintIdentifier?.Value ?? (u.IsPrimaryKey ? "PK_" : "UQ_") + table + "_" + c.ColumnIdentifier.Value, table, new[] { c.ColumnIdentifier.Value }));
        return sb.ToString();
    }

    static string Default(ScalarExpression e, Translator tr)
    {
        while (e is ParenthesisExpression p) e = p.Expression;
        if (e is FunctionCall f && f.FunctionName.Value.Equals("getdate", StringComparison.OrdinalIgnoreCase))
            return "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')";
        return tr.Expr(e, new Scope(null));
    }

    static string Index(string name, string table, IEnumerable<string> columns) =>
        "CREATE UNIQUE INDEX " + Translator.Q(name) + " ON " + Translator.Q(table) + " (" + string.Join(", ", columns.Select(Translator.Q)) + ")";

    /// <summary>
    /// Only PRIMARY KEY and UNIQUE constraints are kept; CHECK and FOREIGN KEY constraints, at
    /// table or column level, are dropped without error, whereas SQL Server enforces them.
    /// </summary>
    static IEnumerable<string> Constraints(IEnumerable<ConstraintDefinition> constraints, string table)
    {
        int n = 0;
        foreach (var u in constraints.OfType<UniqueConstraintDefinition>())
            yield return Index(u.ConstraintIdentifier?.Value ?? (u.IsPrimaryKey ? "PK_" : "UQ_") + table + "_" + n++, table,
                u.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers.Last().Value));
    }

    public static string CreateTable(CreateTableStatement ct, Translator tr)
    {
        string table = Translator.TableName(ct.SchemaObjectName);
        var indexes = new List<string>();
        var cols = ct.Definition.ColumnDefinitions.Select(c => Column(c, tr, indexes, table)).ToList();
        indexes.AddRange(Constraints(ct.Definition.TableConstraints, table));
        return "CREATE TABLE " + Translator.Q(table) + " (" + string.Join(", ", cols) + ");\n" + string.Join(";\n", indexes);
    }

    public static string AddElements(AlterTableAddTableElementStatement aa, Translator tr)
    {
        string table = Translator.TableName(aa.SchemaObjectName);
        var indexes = new List<string>();
        var parts = aa.Definition.ColumnDefinitions.Select(c => "ALTER TABLE " + Translator.Q(table) + " ADD COLUMN " + Column(c, tr, indexes, table)).ToList();
        parts.AddRange(indexes);
        parts.AddRange(Constraints(aa.Definition.TableConstraints, table));
        return string.Join(";\n", parts);
    }
}
