// Stand-in for the OLE DB providers (System.Data.OleDb throws on Linux). Provider=SQLOLEDB hands on
// to System.Data.SqlClient; Provider=Microsoft.Jet.OLEDB.4.0 stands in for an Access file with a
// SQLite file, through the SQL Server stand-in's Catalogo (same TOP rewrite and column types).
// "?" markers become numbered parameters. Results are read whole (client-side).
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using SqlServerStub;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal SqlConnection Sql;
        internal Catalogo Jet;

        public string ConnectionString { get; set; }

        public void Open()
        {
            var partes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string parte in ConnectionString.Split(';'))
            {
                int i = parte.IndexOf('=');
                if (i > 0) partes[parte.Substring(0, i).Trim()] = parte.Substring(i + 1).Trim();
            }
            string fornecedor;
            partes.TryGetValue("Provider", out fornecedor);
            if (fornecedor != null && fornecedor.StartsWith("Microsoft.Jet.OLEDB", StringComparison.OrdinalIgnoreCase))
            {
                if (!File.Exists(partes["Data Source"]))
                    throw new InvalidOperationException("Could not find file '" + partes["Data Source"] + "'.");
                Jet = new Catalogo(partes["Data Source"]);
                return;
            }
            // Only Data Source, Initial Catalog, User ID and Password are passed on, so any other
            // keyword, such as Integrated Security, is dropped. A string with no Provider also
            // lands here, where OleDbConnection would refuse it.
            var sb = new SqlConnectionStringBuilder();
            foreach (string chave in new[] { "Data Source", "Initial Catalog", "User ID", "Password" })
                if (partes.ContainsKey(chave)) sb[chave] = partes[chave];
            Sql = new SqlConnection(sb.ConnectionString);
            Sql.Open();
        }

        public void Close()
        {
            if (Sql != null) Sql.Close();
            if (Jet != null) Jet.Dispose();
            Jet = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> Valores = new List<object>();

        public object AddWithValue(string vNome, object vValor)
        {
            // The name is ignored and the value itself is returned, whereas
            // OleDbParameterCollection.AddWithValue returns the new OleDbParameter.
            Valores.Add(vValor);
            return vValor;
        }
    }

    public class OleDbCommand : IDisposable
    {
        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public OleDbCommand(string vCommandText, OleDbConnection vConnection)
        {
            CommandText = vCommandText;
            Connection = vConnection;
        }

        public object ExecuteScalar()
        {
            OleDbDataReader r = ExecuteReader();
            return r.Read() && r.FieldCount > 0 ? r.GetValue(0) : null;
        }

        /// <summary>
        /// "?" markers (outside quoted text) become @p1, @p2, ... bound in order.
        /// </summary>
        public OleDbDataReader ExecuteReader()
        {
            var sql = new StringBuilder();
            var valores = new Dictionary<string, object>();
            bool texto = false;
            foreach (char c in CommandText)
            {
                if (c == '\'') texto = !texto;
                if (c == '?' && !texto)
                {
                    string nome = "@p" + (valores.Count + 1);
                    valores[nome] = Parameters.Valores[valores.Count];
                    sql.Append(nome);
                }
                else sql.Append(c);
            }
            var leitor = new OleDbDataReader();
            // CommandType is not used on this path, so StoredProcedure or TableDirect text runs as
            // plain SQL.
            if (Connection.Jet != null)
            {
                int afetadas;
                List<Resultado> resultados = Connection.Jet.Executar(sql.ToString(), valores, out afetadas);
                if (resultados.Count > 0) leitor.Carregar(resultados[0]);
                return leitor;
            }
            using (var cmd = new SqlCommand(sql.ToString(), Connection.Sql))
            {
                cmd.CommandType = CommandType;
                foreach (var v in valores) cmd.Parameters.AddWithValue(v.Key, v.Value ?? DBNull.Value);
                // Only the first result set is copied, and this reader has no NextResult, so later
                // SELECTs in the same batch cannot be read as they can with OleDbDataReader.
                using (SqlDataReader r = cmd.ExecuteReader())
                {
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        leitor.Nomes.Add(r.GetName(i));
                        leitor.Tipos.Add(r.GetFieldType(i));
                    }
                    while (r.Read())
                    {
                        var linha = new object[r.FieldCount];
                        r.GetValues(linha);
                        leitor.Linhas.Add(linha);
                    }
                }
            }
            return leitor;
        }

        public void Dispose() { }
    }

    public class OleDbDataReader : IDisposable
    {
        internal readonly List<string> Nomes = new List<string>();
        internal readonly List<Type> Tipos = new List<Type>();
        internal readonly List<object[]> Linhas = new List<object[]>();
        private int posicao = -1;

        /// <summary>
        /// Rows of the Jet (SQLite) stand-in, typed as its column types say.
        /// </summary>
        internal void Carregar(Resultado vResultado)
        {
            foreach (Coluna c in vResultado.Colunas)
            {
                Nomes.Add(c.Nome);
                Tipos.Add(Catalogo.TipoNet(c.Tipo));
            }
            foreach (object[] linha in vResultado.Linhas)
            {
                var valores = new object[linha.Length];
                for (int i = 0; i < linha.Length; i++)
                    valores[i] = Catalogo.Tipado(linha[i], vResultado.Colunas[i].Tipo);
                Linhas.Add(valores);
            }
        }

        public bool HasRows { get { return Linhas.Count > 0; } }
        public int FieldCount { get { return Nomes.Count; } }

        public bool Read()
        {
            posicao++;
            return posicao < Linhas.Count;
        }

        public string GetName(int i) { return Nomes[i]; }
        public Type GetFieldType(int i) { return Tipos[i]; }
        public object GetValue(int i) { return Linhas[posicao][i]; }
        public DateTime GetDateTime(int i) { return (DateTime)Linhas[posicao][i]; }
        public bool GetBoolean(int i) { return (bool)Linhas[posicao][i]; }
        public void Close() { }
        public void Dispose() { }
    }
}
