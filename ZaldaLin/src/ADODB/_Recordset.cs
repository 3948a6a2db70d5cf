/*
 * Embedded COM view of an ADO recordset that exposes Open, Close, EOF, Fields and CursorLocation.
 * Each member is bound by its DispId.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace ADODB
{
	[TypeIdentifier]
	[DefaultMember("Fields")]
	[Guid("00000556-0000-0010-8000-00AA006D2EA4")]
	[ComImport]
	public interface _Recordset : Recordset21, Recordset20, Recordset15, _ADO
	{
		//
		// Properties
		//
		bool EOF
		{
			[DispId(1006)]
			get;
		}

		/// <summary>
		/// DispId 0 with DefaultMember makes Fields the recordset's default member.
		/// </summary>
		Fields Fields
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(0)]
			get;
		}

		//
		// Methods
		//
		[DispId(1014)]
		void Close();

		/// <summary>
		/// When CursorType and LockType are not supplied, they default to their Unspecified (-1)
		/// members. Options stays a plain int with default -1.
		/// </summary>
		[DispId(1022)]
		void Open([Optional][In][MarshalAs(UnmanagedType.Struct)] object Source, [Optional][In][MarshalAs(UnmanagedType.Struct)] object ActiveConnection, [In] CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified, [In] LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, [In] int Options = -1);
		
		//
		// Properties
		//
		CursorLocationEnum CursorLocation
		{
			[DispId(1051)]
			get;
			[param: In]
			[DispId(1051)]
			set;
		}
	}
}
