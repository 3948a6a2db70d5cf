namespace ADODB
{
	/// <summary>
	/// Empty base interface of _Command; the code calls none of its members.
	/// </summary>
	public interface Command15
	{
	}
}
