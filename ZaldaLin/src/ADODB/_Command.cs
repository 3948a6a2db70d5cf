/*
 * Embedded COM view of an ADO command that holds a connection, command text and command type, with
 * Execute returning a Recordset. Each member is bound by its DispId.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace ADODB
{
	[TypeIdentifier]
	[Guid("B08400BD-F9D1-4D02-B856-71D5DBA123E9")]
	[ComImport]
	[DefaultMember("Parameters")]
	public interface _Command : Command25, Command15, _ADO
	{
		Connection ActiveConnection
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(1)]
			get;
			[param: MarshalAs(UnmanagedType.Interface)]
			[param: In]
			[DispId(1)]
			set;
		}

		string CommandText
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(2)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[DispId(2)]
			set;
		}

		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(5)]
		Recordset Execute([Optional][MarshalAs(UnmanagedType.Struct)] out object RecordsAffected, [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Parameters, [In] int Options = -1);

		CommandTypeEnum CommandType
		{
			[DispId(7)]
			get;
			[param: In]
			[DispId(7)]
			set;
		}
	}
}
