// Stand-in support: rewrites the T-SQL that the project sends into SQLite's dialect.
// Only what the project's SQL needs: dbo., WITH (ROWLOCK), TOP (100) PERCENT, TOP n -> LIMIT n,
// IDENTITY(1,1) keys. Shared by the SQL Server and the OLE DB (Jet) stand-ins.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    public static class TradutorSql
    {
        public static string ParaSqlite(string sql)
        {
            sql = Regex.Replace(sql, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bWITH\s*\(\s*ROWLOCK\s*\)", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bTOP\s*\(\s*100\s*\)\s*PERCENT\b", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\b(?:BIG|SMALL|TINY)?INT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)[^,()]*?PRIMARY\s+KEY",
                "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            Match m;
            while ((m = Regex.Match(sql, @"\bTOP\s*(?:\(\s*(\d+)\s*\)|(\d+)\b)", RegexOptions.IgnoreCase)).Success)
            {
                string n = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
                int fim = FimDoSelect(sql, m.Index + m.Length);
                var sb = new StringBuilder();
                sb.Append(sql, 0, m.Index);
                sb.Append(sql, m.Index + m.Length, fim - m.Index - m.Length);
                sb.Append(" LIMIT ").Append(n).Append(' ');
                sb.Append(sql, fim, sql.Length - fim);
                sql = sb.ToString();
            }
            return sql;
        }

        /// <summary>
        /// Where the SELECT that holds position vInicio ends: the closing parenthesis of its
        /// subquery, a ";" at its level, or the end of the text.
        /// </summary>
        private static int FimDoSelect(string sql, int vInicio)
        {
            int nivel = 0;
            bool texto = false;
            for (int i = vInicio; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'') texto = !texto;
                else if (texto) continue;
                else if (c == '(') nivel++;
                else if (c == ')') { if (nivel == 0) return i; nivel--; }
                else if (c == ';' && nivel == 0) return i;
            }
            return sql.Length;
        }
    }
}
