using System.Runtime.InteropServices;

namespace ADODB
{
	/// <summary>
	/// Coclass interface, so "new Command()" creates a CommandClass.
	/// </summary>
	[CoClass(typeof(CommandClass))]
	[ComImport]
	[Guid("986761E8-7269-4890-AA65-AD7C03697A6D")]
	public interface Command : _Command
	{
	}
}
