// Part of the SQL Server stand-in: turns the T-SQL that ValdeRel sends into SQLite's dialect.
// Only what the project's statements use: [names], ISNULL, GETDATE(), CAST(x AS DATE), CONVERT(DATE, x),
// DATEDIFF(day, a, b) and DECLARE @V TYPE = expr; before the statement that uses @V.
using System.Text.RegularExpressions;

namespace ValdeRel.Stubs;

public static class TSql
{
    const RegexOptions Harfsiz = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    public static string Cevir(string sql)
    {
        // SQL Server evaluates a DECLARE initializer once; here its text is copied into every use,
        // so GETDATE() runs again at each place.
        for (Match m = Regex.Match(sql, @"DECLARE\s+(@\w+)\s+\w+\s*=\s*(.+?);", Harfsiz); m.Success; m = Regex.Match(sql, @"DECLARE\s+(@\w+)\s+\w+\s*=\s*(.+?);", Harfsiz))
            sql = Regex.Replace(sql.Remove(m.Index, m.Length), Regex.Escape(m.Groups[1].Value) + @"\b", "(" + m.Groups[2].Value + ")", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\[(\w+)\]", "\"$1\"");
        sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
        sql = Fonksiyon(sql, "CAST", a => a.Count == 1 && Regex.IsMatch(a[0], @"\sAS\s+DATE\s*$", Harfsiz)
            ? $"date({Regex.Replace(a[0], @"\sAS\s+DATE\s*$", "", Harfsiz)})" : null);
        sql = Fonksiyon(sql, "CONVERT", a => a.Count == 2 && a[0].Trim().Equals("DATE", StringComparison.OrdinalIgnoreCase)
            ? $"date({a[1]})" : null);
        return Fonksiyon(sql, "DATEDIFF", a => a.Count == 3 && a[0].Trim().Equals("day", StringComparison.OrdinalIgnoreCase)
            ? $"CAST(julianday(date({a[2]})) - julianday(date({a[1]})) AS INTEGER)" : null);
    }

    // Replaces each call NAME(args) whose rewrite is not null, the innermost first
    static string Fonksiyon(string sql, string ad, Func<List<string>, string?> yeniden)
    {
        MatchCollection cagrilar = Regex.Matches(sql, $@"\b{ad}\s*\(", RegexOptions.IgnoreCase);
        for (int c = cagrilar.Count - 1; c >= 0; c--)
        {
            int bas = cagrilar[c].Index + cagrilar[c].Length, derinlik = 0, parca = bas;
            bool tirnak = false;
            List<string> argumanlar = new();
            for (int i = bas; i < sql.Length; i++)
            {
                char k = sql[i];
                if (k == '\'') tirnak = !tirnak;
                if (tirnak) continue;
                if (k == '(') derinlik++;
                else if (k == ',' && derinlik == 0) { argumanlar.Add(sql[parca..i]); parca = i + 1; }
                else if (k == ')' && derinlik-- == 0)
                {
                    argumanlar.Add(sql[parca..i]);
                    string? yeni = yeniden(argumanlar);
                    if (yeni != null) sql = sql[..cagrilar[c].Index] + yeni + sql[(i + 1)..];
                    break;
                }
            }
        }
        return sql;
    }
}
