using System.Runtime.InteropServices;

namespace ADODB
{
	/// <summary>
	/// Coclass interface, so "new Connection()" creates a ConnectionClass.
	/// </summary>
	[CoClass(typeof(ConnectionClass))]
	[ComImport]
	[Guid("00000550-0000-0010-8000-00AA006D2EA4")]
	public interface Connection : _Connection
	{
	}
}
