// T-SQL functions and conversions as SQLite functions, for the SQL Server stand-in.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// Registers T-SQL operators and functions on a SQLite connection as tsql_ functions, and replaces
/// SQLite's like with a T-SQL LIKE, so that translated queries can call them. Dates are parsed from
/// DateTime values, day counts or strings, and date results pass through Database.Canonical.
/// </summary>
public static class Functions
{
    static readonly string[] DateFormats =
    {
        "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff",
        "yyyyMMdd", "M/d/yyyy", "M/d/yyyy H:mm", "M/d/yyyy H:mm:ss", "M/d/yyyy H:mm:ss.fff", "M/d/yyyy h:mm:ss tt", "MM/dd/yyyy HH:mm:ss.fff"
    };

    public static DateTime? ParseDate(object v)
    {
        switch (v)
        {
            case null: case DBNull: return null;
            case DateTime d: return d;
            case long l: return new DateTime(1900, 1, 1).AddDays(l);
            case double x: return new DateTime(1900, 1, 1).AddDays(x);
        }
        string s = v.ToString().Trim();
        if (DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var r)) return r;
        if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out r)) return r;
        if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out r)) return r;
        throw new InvalidOperationException($"Conversion failed when converting date and/or time from character string '{s}'.");
    }

    public static string Str(object v) => v switch
    {
        null or DBNull => null,
        double d => d.ToString("0.############", CultureInfo.InvariantCulture),
        _ => Convert.ToString(v, CultureInfo.InvariantCulture)
    };

    static bool IsText(object v) => v is string;

    static object Number(object v)
    {
        if (v is string s)
        {
            if (long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
            // A string such as '1.5' becomes a double here, so '1.5' + 1 gives 2.5. SQL Server
            // converts such a varchar to int and fails.
            if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            throw new InvalidOperationException($"Conversion failed when converting the varchar value '{s}' to data type int.");
        }
        return v;
    }

    /// <summary>T-SQL "+": concatenation when both sides are text, else addition.</summary>
    static object Add(object a, object b)
    {
        if (a == null || a is DBNull || b == null || b is DBNull) return null;
        if (IsText(a) && IsText(b)) return (string)a + (string)b;
        a = Number(a); b = Number(b);
        if (a is long x && b is long y) return x + y;
        return Convert.ToDouble(a) + Convert.ToDouble(b);
    }

    /// <summary>
    /// Dateparts that SQL Server also accepts, such as quarter or weekday, throw here as
    /// unrecognized.
    /// </summary>
    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => "year", "mm" or "m" or "month" => "month", "dd" or "d" or "day" or "dy" or "y" or "dayofyear" => "day",
        "hh" or "hour" => "hour", "mi" or "n" or "minute" => "minute", "ss" or "s" or "second" => "second", "ms" or "millisecond" => "millisecond",
        "wk" or "ww" or "week" => "week", _ => throw new InvalidOperationException($"'{p}' is not a recognized datepart option.")
    };

    static object DateAdd(string part, object n, object d)
    {
        var date = ParseDate(d);
        if (date == null || n == null || n is DBNull) return null;
        long k = Convert.ToInt64(Number(n));
        var r = Part(part) switch
        {
            "year" => date.Value.AddYears((int)k), "month" => date.Value.AddMonths((int)k), "day" => date.Value.AddDays(k),
            "week" => date.Value.AddDays(7 * k), "hour" => date.Value.AddHours(k), "minute" => date.Value.AddMinutes(k),
            "second" => date.Value.AddSeconds(k), _ => date.Value.AddMilliseconds(k)
        };
        return Database.Canonical(r);
    }

    static object DateDiff(string part, object a, object b)
    {
        var x = ParseDate(a); var y = ParseDate(b);
        if (x == null || y == null) return null;
        DateTime s = x.Value, e = y.Value;
        return Part(part) switch
        {
            "year" => (long)(e.Year - s.Year),
            "month" => (long)((e.Year - s.Year) * 12 + e.Month - s.Month),
            "day" => (long)(e.Date - s.Date).TotalDays,
            "week" => (long)((e.Date.AddDays(-(int)e.DayOfWeek) - s.Date.AddDays(-(int)s.DayOfWeek)).TotalDays / 7),
            "hour" => (long)(new DateTime(e.Year, e.Month, e.Day, e.Hour, 0, 0) - new DateTime(s.Year, s.Month, s.Day, s.Hour, 0, 0)).TotalHours,
            "minute" => (long)(Trunc(e, TimeSpan.TicksPerMinute) - Trunc(s, TimeSpan.TicksPerMinute)).TotalMinutes,
            "second" => (long)(Trunc(e, TimeSpan.TicksPerSecond) - Trunc(s, TimeSpan.TicksPerSecond)).TotalSeconds,
            _ => (long)(e - s).TotalMilliseconds
        };
    }

    static DateTime Trunc(DateTime d, long unit) => new DateTime(d.Ticks / unit * unit);

    static long IsNumeric(object v)
    {
        if (v == null || v is DBNull) return 0;
        if (v is long || v is double) return 1;
        string s = v.ToString().Trim();
        return s.Length > 0 && decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out _) ? 1 : 0;
    }

    /// <summary>T-SQL LIKE: % _ [set] [^set], case-insensitive.</summary>
    static long Like(string pattern, object value)
    {
        if (pattern == null || value == null || value is DBNull) return 0;
        var re = new StringBuilder("^");
        for (int i = 0; i < pattern.Length; i++)
        {
            char c = pattern[i];
            if (c == '%') re.Append(".*");
            else if (c == '_') re.Append('.');
            else if (c == '[')
            {
                int end = pattern.IndexOf(']', i + 1);
                if (end < 0) { re.Append("\\["); continue; }
                string set = pattern.Substring(i + 1, end - i - 1);
                re.Append('[').Append(set.StartsWith("^") ? "^" + Regex.Escape(set[1..]).Replace("\\-", "-") : Regex.Escape(set).Replace("\\-", "-")).Append(']');
                i = end;
            }
            else re.Append(Regex.Escape(c.ToString()));
        }
        re.Append('$');
        return Regex.IsMatch(Str(value), re.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline) ? 1 : 0;
    }

    public static void Register(SqliteConnection c)
    {
        c.CreateFunction("tsql_add", (object a, object b) => Add(a, b), isDeterministic: true);
        c.CreateFunction("tsql_datetime", (object v) => ParseDate(v) is DateTime d ? Database.Canonical(d) : null, isDeterministic: true);
        c.CreateFunction("tsql_dateadd", (string p, object n, object d) => DateAdd(p, n, d), isDeterministic: true);
        c.CreateFunction("tsql_datediff", (string p, object a, object b) => DateDiff(p, a, b), isDeterministic: true);
        c.CreateFunction("tsql_getdate", () => Database.Canonical(DateTime.Now));
        c.CreateFunction("tsql_isnumeric", (object v) => IsNumeric(v), isDeterministic: true);
        c.CreateFunction("tsql_len", (object v) => v == null || v is DBNull ? null : (object)(long)Str(v).TrimEnd(' ').Length, isDeterministic: true);
        c.CreateFunction("tsql_left", (object v, long n) => v == null || v is DBNull ? null : Str(v)[..(int)Math.Min(n, Str(v).Length)], isDeterministic: true);
        c.CreateFunction("tsql_right", (object v, long n) => v == null || v is DBNull ? null : Str(v)[(int)Math.Max(0, Str(v).Length - n)..], isDeterministic: true);
        // A negative count throws here. SQL Server's SPACE returns NULL for it.
        c.CreateFunction("tsql_space", (long n) => new string(' ', (int)n), isDeterministic: true);
        c.CreateFunction("tsql_replicate", (object v, long n) => v == null || v is DBNull || n < 0 ? null : string.Concat(Enumerable.Repeat(Str(v), (int)n)), isDeterministic: true);
        c.CreateFunction("tsql_str", (object v) => Str(v), isDeterministic: true);
        c.CreateFunction("tsql_number", (object v) => v == null || v is DBNull ? null : Number(v), isDeterministic: true);
        c.CreateFunction("tsql_quotename", (object v) => v == null || v is DBNull ? null : "[" + Str(v).Replace("]", "]]") + "]", isDeterministic: true);
        c.CreateFunction("tsql_objname", (object v) => v == null || v is DBNull ? null : Str(v).Split('.').Last().Trim('[', ']', '"'), isDeterministic: true);
        c.CreateFunction("like", (string p, object v) => Like(p, v), isDeterministic: true);
    }
}
