/*
 * Gives the cursor-type codes for Recordset.Open, which defaults to adOpenUnspecified (-1).
 */
using System.Runtime.InteropServices;

namespace ADODB
{
	[TypeIdentifier("2a75196c-d9eb-4129-b803-931327f72d5c", "ADODB.CursorTypeEnum")]
	[Guid("0000051B-0000-0010-8000-00AA006D2EA4")]
	public enum CursorTypeEnum
	{
		adOpenUnspecified = -1,
		adOpenForwardOnly = 0,
		adOpenKeyset = 1,
		adOpenDynamic = 2,
		adOpenStatic = 3
	}
}
