// Stand-in for the ADO library (ADODB): a command that runs its text on the connection.
using System.Data.SqlClient;

namespace ADODB
{
	public class CommandClass : Command
	{
		public Connection ActiveConnection { get; set; }
		public string CommandText { get; set; }
		public CommandTypeEnum CommandType { get; set; }

		/// <summary>
		/// Runs CommandText; RecordsAffected gets the rows changed. Returns no recordset.
		/// </summary>
		public Recordset Execute(out object RecordsAffected, ref object Parameters, int Options = -1)
		{
			using (var cmd = new SqlCommand(CommandText, ((ConnectionClass)ActiveConnection).Ligacao))
			{
				cmd.CommandType = CommandType == CommandTypeEnum.adCmdStoredProc ? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;
				RecordsAffected = cmd.ExecuteNonQuery();
			}
			return null;
		}
	}
}
