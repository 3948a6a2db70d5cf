/*
 * Embedded COM view of a recordset's column collection, indexed to return one Field.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace ADODB
{
	[TypeIdentifier]
	[Guid("00000564-0000-0010-8000-00AA006D2EA4")]
	[ComImport]
	public interface Fields : Fields20, Fields15, _Collection, IEnumerable
	{
		/// <summary>
		/// The key is marshalled as a VARIANT, and DispId 0 makes this the default member.
		/// </summary>
		Field this[[MarshalAs(UnmanagedType.Struct)][In] object Index]
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(0)]
			get;
		}
	}
}
