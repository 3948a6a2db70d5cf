// Stand-in for the ADO library (ADODB): no ADO/COM on Linux. A connection wraps a SqlConnection.
using System.Data.SqlClient;

namespace ADODB
{
	public class ConnectionClass : Connection
	{
		internal SqlConnection Ligacao;

		/// <summary>
		/// Opens the connection (a SqlClient connection string: Data Source, Initial Catalog, ...).
		/// </summary>
		public void Open(string ConnectionString)
		{
			Ligacao = new SqlConnection(ConnectionString);
			Ligacao.Open();
		}

		public void Close()
		{
			if (Ligacao != null)
				Ligacao.Close();
		}
	}
}
