namespace ADODB
{
	/// <summary>
	/// Only Close is called; the connection is opened by the GCO API that hands it out.
	/// </summary>
	public interface _Connection : _ADO
	{
		void Close();
	}
}
