// Stand-in for SQL Server: one catalog is one SQLite file (<dados>/<catalogo>.db). Runs the
// project's T-SQL (through TradutorSql), keeps stored procedures in the file, and gives each
// result column the SQL Server type that its declared column type names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    public class Coluna
    {
        public string Nome;
        public string Tipo; // INT, BIGINT, SMALLINT, TINYINT, BIT, MONEY, FLOAT, DATETIME, NVARCHAR
    }

    public class Resultado
    {
        public List<Coluna> Colunas = new List<Coluna>();
        public List<object[]> Linhas = new List<object[]>();
    }

    public class Catalogo : IDisposable
    {
        private readonly SqliteConnection ligacao;

        public static string Ficheiro(string vDados, string vNome)
        {
            return Path.Combine(vDados, vNome + ".db");
        }

        public static bool Existe(string vDados, string vNome)
        {
            return !string.IsNullOrEmpty(vNome) && File.Exists(Ficheiro(vDados, vNome));
        }

        public Catalogo(string vFicheiro)
        {
            ligacao = new SqliteConnection("Data Source=" + vFicheiro + ";Pooling=False");
            ligacao.Open();
            // GETDATE gives the local time as ISO text rather than the datetime value SQL Server
            // returns.
            ligacao.CreateFunction("GETDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            // This gives the rowid of the latest insert on this connection into any table,
            // __Procedimentos included, and 0 when there was none. SQL Server limits
            // SCOPE_IDENTITY to identity inserts in the current scope and gives NULL when there
            // was none.
            ligacao.CreateFunction("SCOPE_IDENTITY", () => SQLitePCL.raw.sqlite3_last_insert_rowid(ligacao.Handle));
            using (var cmd = ligacao.CreateCommand())
            {
                cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA busy_timeout=30000; " +
                    "CREATE TABLE IF NOT EXISTS __Procedimentos (Nome TEXT PRIMARY KEY COLLATE NOCASE, Corpo TEXT)";
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            ligacao.Dispose();
        }

        /// <summary>
        /// Creates the catalog (when new) and runs a T-SQL script into it, batch by batch (GO lines).
        /// </summary>
        public static void CorrerScript(string vDados, string vNome, string vScript)
        {
            Directory.CreateDirectory(vDados);
            using (var cat = new Catalogo(Ficheiro(vDados, vNome)))
            {
                foreach (string lote in Regex.Split(File.ReadAllText(vScript), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (lote.Trim().Length == 0) continue;
                    int afetadas;
                    cat.Executar(lote, new Dictionary<string, object>(), out afetadas);
                }
            }
        }

        /// <summary>
        /// Runs one batch. A CREATE PROCEDURE is kept in the catalog; anything else goes to SQLite.
        /// </summary>
        public List<Resultado> Executar(string vSql, IDictionary<string, object> vParametros, out int vAfetadas)
        {
            Match proc = Regex.Match(vSql, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(?:dbo\.)?(\w+)(.*?)\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (proc.Success)
            {
                string corpo = Regex.Replace(proc.Groups[3].Value, @"^\s*BEGIN\b(.*)\bEND\s*;?\s*$", "$1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                var dic = new Dictionary<string, object> { { "@Nome", proc.Groups[1].Value }, { "@Corpo", corpo } };
                // INSERT OR REPLACE lets a second CREATE PROCEDURE of the same name overwrite the
                // first, which SQL Server rejects. The parameter list in group 2 is dropped, so
                // parameter defaults are never applied.
                Correr("INSERT OR REPLACE INTO __Procedimentos (Nome, Corpo) VALUES (@Nome, @Corpo)", dic, out vAfetadas);
                vAfetadas = -1;
                return new List<Resultado>();
            }
            return Correr(TradutorSql.ParaSqlite(vSql), vParametros, out vAfetadas);
        }

        /// <summary>
        /// Runs a stored procedure's statements with its parameters; SET @x = expr assigns a
        /// parameter, so output parameters come back in vParametros.
        /// </summary>
        public List<Resultado> ExecutarProcedimento(string vNome, IDictionary<string, object> vParametros, out int vAfetadas)
        {
            vNome = Regex.Replace(vNome, @"^(\[?dbo\]?\.)", "", RegexOptions.IgnoreCase).Trim('[', ']');
            int n;
            var lista = Correr("SELECT Corpo FROM __Procedimentos WHERE Nome = @Nome", new Dictionary<string, object> { { "@Nome", vNome } }, out n);
            if (lista[0].Linhas.Count == 0)
                throw new SqliteException("Could not find stored procedure '" + vNome + "'.", 2812);
            var resultados = new List<Resultado>();
            vAfetadas = -1;
            foreach (string instrucao in Instrucoes((string)lista[0].Linhas[0][0]))
            {
                Match set = Regex.Match(instrucao, @"^SET\s+(@\w+)\s*=\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                int afetadas;
                if (set.Success)
                {
                    var r = Correr("SELECT " + TradutorSql.ParaSqlite(set.Groups[2].Value), vParametros, out afetadas);
                    // Only a name already in vParametros is assigned. A SET on any other variable
                    // is silently skipped, where SQL Server raises an undeclared-variable error.
                    foreach (string chave in new List<string>(vParametros.Keys))
                        if (chave.Equals(set.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                            vParametros[chave] = r[0].Linhas.Count > 0 ? r[0].Linhas[0][0] : null;
                    continue;
                }
                resultados.AddRange(Executar(instrucao, vParametros, out afetadas));
                if (afetadas >= 0) vAfetadas = Math.Max(vAfetadas, 0) + afetadas;
            }
            return resultados;
        }

        /// <summary>
        /// Splits a body on ";" outside quoted text.
        /// </summary>
        private static List<string> Instrucoes(string vCorpo)
        {
            var lista = new List<string>();
            bool texto = false;
            int inicio = 0;
            for (int i = 0; i <= vCorpo.Length; i++)
            {
                if (i < vCorpo.Length && vCorpo[i] == '\'') texto = !texto;
                if (i == vCorpo.Length || (vCorpo[i] == ';' && !texto))
                {
                    string s = vCorpo.Substring(inicio, i - inicio).Trim();
                    if (s.Length > 0) lista.Add(s);
                    inicio = i + 1;
                }
            }
            return lista;
        }

        private List<Resultado> Correr(string vSql, IDictionary<string, object> vParametros, out int vAfetadas)
        {
            var resultados = new List<Resultado>();
            using (var cmd = ligacao.CreateCommand())
            {
                cmd.CommandText = vSql;
                foreach (var p in vParametros)
                {
                    if (vSql.IndexOf(p.Key, StringComparison.OrdinalIgnoreCase) < 0) continue;
                    object v = p.Value;
                    // A decimal is bound as double, so it can lose digits that SQL Server keeps
                    // exactly.
                    if (v is DateTime) v = ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    else if (v is bool) v = (bool)v ? 1 : 0;
                    else if (v is decimal) v = (double)(decimal)v;
                    cmd.Parameters.AddWithValue(p.Key, v ?? DBNull.Value);
                }
                using (var leitor = cmd.ExecuteReader())
                {
                    do
                    {
                        if (leitor.FieldCount == 0) continue;
                        var r = new Resultado();
                        var tipos = new string[leitor.FieldCount];
                        var grande = new bool[leitor.FieldCount];
                        while (leitor.Read())
                        {
                            var linha = new object[leitor.FieldCount];
                            leitor.GetValues(linha);
                            for (int i = 0; i < linha.Length; i++)
                            {
                                if (linha[i] is long && ((long)linha[i] > int.MaxValue || (long)linha[i] < int.MinValue)) grande[i] = true;
                                // Column types come from the values and declared types seen by
                                // each query, not from a fixed schema as in SQL Server. An INTEGER
                                // column turns BIGINT only when some value exceeds int range, so
                                // the same column can change type between queries.
                                if (tipos[i] == null || (tipos[i] == "BLOB" && !(linha[i] is DBNull)))
                                    tipos[i] = leitor.GetDataTypeName(i).ToUpperInvariant();
                            }
                            r.Linhas.Add(linha);
                        }
                        for (int i = 0; i < leitor.FieldCount; i++)
                        {
                            string tipo = tipos[i];
                            if (r.Linhas.Count == 0)
                            {
                                try { tipo = leitor.GetDataTypeName(i).ToUpperInvariant(); }
                                catch (Exception) { tipo = "TEXT"; }
                            }
                            r.Colunas.Add(new Coluna { Nome = leitor.GetName(i), Tipo = TipoSqlServer(tipo, grande[i]) });
                        }
                        resultados.Add(r);
                    } while (leitor.NextResult());
                    vAfetadas = leitor.RecordsAffected;
                }
            }
            return resultados;
        }

        /// <summary>
        /// The .NET type of a result column's SQL Server type.
        /// </summary>
        public static Type TipoNet(string vTipo)
        {
            switch (vTipo)
            {
                case "INT": return typeof(int);
                case "BIGINT": return typeof(long);
                case "SMALLINT": return typeof(short);
                case "TINYINT": return typeof(byte);
                case "BIT": return typeof(bool);
                case "MONEY": return typeof(decimal);
                case "FLOAT": return typeof(double);
                case "DATETIME": return typeof(DateTime);
                default: return typeof(string);
            }
        }

        /// <summary>
        /// A stored value as the .NET value of its column's SQL Server type (null becomes DBNull):
        /// BIT from 0/1 or "1"/"true", DATETIME from ISO text.
        /// </summary>
        public static object Tipado(object v, string vTipo)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (v == null || v is DBNull) return DBNull.Value;
            if (vTipo == "BIT")
                return v is string ? ((string)v == "1" || ((string)v).Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ToDouble(v, inv) != 0;
            if (vTipo == "DATETIME")
                return v is DateTime ? v : DateTime.Parse(Convert.ToString(v, inv), inv);
            return Convert.ChangeType(v, TipoNet(vTipo), inv);
        }

        private static string TipoSqlServer(string vDeclarado, bool vGrande)
        {
            switch (vDeclarado)
            {
                case "INT":
                case "SMALLINT":
                case "TINYINT":
                case "BIGINT":
                case "BIT":
                case "MONEY":
                case "DATETIME":
                    return vDeclarado;
                case "INTEGER":
                    return vGrande ? "BIGINT" : "INT";
                case "SMALLMONEY":
                    return "MONEY";
                case "FLOAT":
                case "REAL":
                // DECIMAL and NUMERIC come back as FLOAT, and DATE as DATETIME, unlike SQL Server,
                // which returns decimal and date values.
                case "DECIMAL":
                case "NUMERIC":
                    return "FLOAT";
                case "DATE":
                case "SMALLDATETIME":
                case "DATETIME2":
                    return "DATETIME";
                default:
                    return "NVARCHAR";
            }
        }
    }
}
