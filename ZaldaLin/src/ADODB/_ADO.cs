namespace ADODB
{
	/// <summary>
	/// Empty base interface of the ADO objects; the code calls none of its members.
	/// </summary>
	public interface _ADO
	{
	}
}
