// Stand-in for the ADO library (ADODB): no ADO/COM on Linux. A connection wraps a SqlConnection.
using System.Data.SqlClient;

namespace ADODB
{
	public class ConnectionClass : Connection
	{
		internal SqlConnection Ligacao;

		/// <summary>
		/// Opens the connection with an ADO-style connection string (Provider= is dropped).
		/// </summary>
		public void Open(string ConnectionString)
		{
			var partes = new SqlConnectionStringBuilder();
			foreach (string parte in ConnectionString.Split(';'))
			{
				int i = parte.IndexOf('=');
				if (i > 0 && !parte.Substring(0, i).Trim().Equals("Provider", System.StringComparison.OrdinalIgnoreCase))
					partes[parte.Substring(0, i).Trim()] = parte.Substring(i + 1).Trim();
			}
			Ligacao = new SqlConnection(partes.ConnectionString);
			Ligacao.Open();
		}

		public void Close()
		{
			if (Ligacao != null)
				Ligacao.Close();
		}
	}
}
