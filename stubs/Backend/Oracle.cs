/*
 * Part of the backend stand-in: lets SQLite run the Oracle-dialect SQL that the view models send.
 * It registers decode, nlssort, wm_concat and upper, and rewrites what SQLite reads otherwise:
 * listagg ... within group, the (+) outer join, ? parameters and Oracle's || (nulls as empty text).
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

static class Oracle
{
    static readonly CompareInfo Pinyin = CultureInfo.GetCultureInfo("zh-CN").CompareInfo;
    const string Parens = @"\((?>[^()]+|\((?<d>)|\)(?<-d>))*(?(d)(?!))\)";
    static readonly string Operand = $@"(?:'(?:[^']|'')*'|{Parens}|[\w.]+(?:{Parens})?)";
    static readonly Regex Concat = new Regex($@"{Operand}(?:\s*\|\|\s*{Operand})+");
    static readonly Regex Listagg = new Regex(@"listagg\s*\(([^()]*)\)\s*within\s+group\s*\(\s*(order\s+by[^()]*)\)", RegexOptions.IgnoreCase);
    static readonly Regex OuterJoin = new Regex(@"(\w+\.\w+\s*=\s*\w+\.\w+)\(\+\)(\s+and\b)?", RegexOptions.IgnoreCase);

    public static void Register(SqliteConnection connection)
    {
        connection.CreateFunction("decode", (object[] args) =>
        {
            for (int i = 1; i + 1 < args.Length; i += 2)
                if (Equals(Text(args[0]), Text(args[i]))) return args[i + 1];
            return args.Length % 2 == 0 ? args[^1] : null;
        });
        // The format argument is ignored here: every call sorts by the zh-CN culture's order,
        // whereas Oracle applies the sort named in the format. A null value gives null, as in
        // Oracle.
        connection.CreateFunction("nlssort", (string value, string format) => value == null ? null : Pinyin.GetSortKey(value).KeyData);
        connection.CreateFunction("upper", (string value) => value?.ToUpperInvariant());
        connection.CreateFunction("oconcat", (object[] args) => { var s = string.Concat(args.Select(Text)); return s == "" ? null : s; });
        connection.CreateAggregate("wm_concat", (string acc, string value) => value == null ? acc : acc == null ? value : acc + "," + value);
        using var pragma = connection.CreateCommand();
        pragma.CommandText = "pragma case_sensitive_like = on";
        pragma.ExecuteNonQuery();
    }

    /// <summary>Oracle's text of a value: numbers without trailing zeros.</summary>
    static string Text(object value) => value switch
    {
        null or DBNull => null,
        double d => ((decimal)d).ToString("0.############", CultureInfo.InvariantCulture),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture)
    };

    public static string Rewrite(string sql)
    {
        sql = Listagg.Replace(sql, "group_concat($1 $2)");
        Match m;
        while ((m = Concat.Match(sql)).Success)
            sql = sql[..m.Index] + "oconcat(" + string.Join(", ", SplitTop(m.Value, "||")) + ")" + sql[(m.Index + m.Length)..];
        // Only a (+) directly after an equality of two qualified columns is rewritten. Oracle's
        // other (+) forms, such as one on a constant, are left as they are.
        while ((m = OuterJoin.Match(sql)).Success)
        {
            // "from a x, b y where x.c = y.c(+) and ..." becomes "from a x left join b y on x.c = y.c where ..."
            int where = sql.LastIndexOf("where", m.Index, StringComparison.OrdinalIgnoreCase);
            int comma = where, depth = 0;
            while (--comma > 0 && !(sql[comma] == ',' && depth == 0))
                depth += sql[comma] == ')' ? 1 : sql[comma] == '(' ? -1 : 0;
            string rest = m.Groups[2].Success ? "" : "1 = 1";
            sql = sql[..comma] + " left join" + sql[(comma + 1)..where] + "on " + m.Groups[1].Value + " where "
                + sql[(where + 5)..m.Index] + rest + sql[(m.Index + m.Length)..];
        }
        var result = new StringBuilder();
        int n = 0;
        bool quoted = false;
        foreach (char c in sql)
        {
            quoted ^= c == '\'';
            result.Append(c == '?' && !quoted ? "@p" + n++ : c.ToString());
        }
        return result.ToString();
    }

    static IEnumerable<string> SplitTop(string text, string separator)
    {
        int depth = 0, start = 0;
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c == '\'') quoted = !quoted;
            else if (!quoted && c == '(') depth++;
            else if (!quoted && c == ')') depth--;
            else if (!quoted && depth == 0 && string.CompareOrdinal(text, i, separator, 0, separator.Length) == 0)
            {
                yield return text[start..i].Trim();
                start = i + separator.Length;
            }
        }
        yield return text[start..].Trim();
    }
}
