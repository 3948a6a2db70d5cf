// Stand-in for the GCO ERP's COM API: the connection (ProgID GCOAPI.Coneccao). Abre opens the
// company database (catalog = company code) on the server, as an ADO connection for the caller's
// lookups and a SqlConnection for the API's own writes.
using System;
using System.Data.SqlClient;
using GcoAPIInterfaces;

namespace GCOAPI
{
    public class Coneccao : Coneccao_1403001
    {
        internal SqlConnection Sql;
        private ADODB.ConnectionClass ado;

        public eConnectionStatus_1403001 Status { get; private set; }

        public ADODB.Connection ConeccaoADOGco { get { return ado; } }

        public void Abre(ref string pServidor, ref string pUtilizador, ref string pPalavraChave, ref string pCodigoEmpresa, ref short pAno)
        {
            Status = eConnectionStatus_1403001.sgConnectionClosed;
            string ligacao = "Data Source=" + pServidor + ";Initial Catalog=" + pCodigoEmpresa + ";User ID=" + pUtilizador +
                (string.IsNullOrEmpty(pPalavraChave) ? "" : ";Password=" + pPalavraChave);
            Sql = new SqlConnection(ligacao);
            Sql.Open();
            ado = new ADODB.ConnectionClass();
            ado.Open(ligacao);
            Status = eConnectionStatus_1403001.sgConnectionOpen;
        }

        /// <summary>
        /// Empties an API object for InserirNovo: its public settable properties become "" for text
        /// and 0/false otherwise (Coneccao and CodigoArtigo are left alone).
        /// </summary>
        internal static void Limpar(object vObjeto)
        {
            foreach (var p in vObjeto.GetType().GetProperties())
                if (p.GetSetMethod() != null && p.Name != "Coneccao" && p.Name != "CodigoArtigo")
                    p.SetValue(vObjeto, p.PropertyType == typeof(string) ? "" : Activator.CreateInstance(p.PropertyType));
        }

        /// <summary>
        /// First column of the first row (null when none), with @p0, @p1, ... bound in order.
        /// </summary>
        internal object Valor(string vSql, params object[] vValores)
        {
            using (var cmd = new SqlCommand(vSql, Sql))
            {
                for (int i = 0; i < vValores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, vValores[i] ?? DBNull.Value);
                object v = cmd.ExecuteScalar();
                return v is DBNull ? null : v;
            }
        }
    }
}
