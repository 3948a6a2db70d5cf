/*
 * Gives the locking codes for Recordset.Open, which defaults to adLockUnspecified (-1).
 */
using System.Runtime.InteropServices;

namespace ADODB
{
	[TypeIdentifier("2a75196c-d9eb-4129-b803-931327f72d5c", "ADODB.LockTypeEnum")]
	[Guid("0000051D-0000-0010-8000-00AA006D2EA4")]
	public enum LockTypeEnum
	{
		adLockUnspecified = -1,
		adLockReadOnly = 1,
		adLockPessimistic = 2,
		adLockOptimistic = 3,
		adLockBatchOptimistic = 4
	}
}
