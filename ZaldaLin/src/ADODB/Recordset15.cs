namespace ADODB
{
	/// <summary>
	/// Empty base interface of _Recordset; the code calls none of its members.
	/// </summary>
	public interface Recordset15
	{
	}
}
