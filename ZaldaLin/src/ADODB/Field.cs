/*
 * Embedded COM view of one recordset column, with Value as its default member.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace ADODB
{
	[TypeIdentifier]
	[Guid("00000569-0000-0010-8000-00AA006D2EA4")]
	[ComImport]
	[DefaultMember("Value")]
	public interface Field : Field20, _ADO
	{
		/// <summary>
		/// Marshalled as a VARIANT and typed dynamic, so callers must check the runtime type.
		/// </summary>
		dynamic Value
		{
			[return: MarshalAs(UnmanagedType.Struct)]
			[DispId(0)]
			get;
			[param: MarshalAs(UnmanagedType.Struct)]
			[param: In]
			[DispId(0)]
			set;
		}
	}
}
