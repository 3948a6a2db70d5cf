namespace ADODB
{
	/// <summary>
	/// Empty base interface of Field; the code calls none of its members.
	/// </summary>
	public interface Field20
	{
	}
}
