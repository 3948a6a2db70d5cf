using System.Runtime.InteropServices;

namespace ADODB
{
	/// <summary>
	/// Coclass interface, so "new Recordset()" creates a RecordsetClass.
	/// </summary>
	[CoClass(typeof(RecordsetClass))]
	[ComImport]
	[Guid("00000535-0000-0010-8000-00AA006D2EA4")]
	public interface Recordset : _Recordset
	{
	}
}
