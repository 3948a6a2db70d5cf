/*
 * Gives the COM library's numeric codes for where a cursor lives.
 */
using System.Runtime.InteropServices;

namespace ADODB
{
	[TypeIdentifier("2a75196c-d9eb-4129-b803-931327f72d5c", "ADODB.CursorLocationEnum")]
	[Guid("0000052F-0000-0010-8000-00AA006D2EA4")]
	public enum CursorLocationEnum
	{
		adUseNone = 1,
		adUseServer = 2,
		adUseClient = 3,
		/// <summary>
		/// Shares 3 with adUseClient, so the two compare equal.
		/// </summary>
		adUseClientBatch = 3
	}
}
