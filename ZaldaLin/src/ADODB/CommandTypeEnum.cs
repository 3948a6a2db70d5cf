/*
 * Gives the COM library's numeric codes for how command text is interpreted.
 */
using System.Runtime.InteropServices;

namespace ADODB
{
	[TypeIdentifier("2a75196c-d9eb-4129-b803-931327f72d5c", "ADODB.CommandTypeEnum")]
	[Guid("0000052E-0000-0010-8000-00AA006D2EA4")]
	public enum CommandTypeEnum
	{
		/// <summary>
		/// At -1 it is the only negative member.
		/// </summary>
		adCmdUnspecified = -1,
		adCmdUnknown = 8,
		adCmdText = 1,
		adCmdTable = 2,
		adCmdStoredProc = 4,
		adCmdFile = 256,
		adCmdTableDirect = 512
	}
}
