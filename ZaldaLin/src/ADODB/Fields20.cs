namespace ADODB
{
	/// <summary>
	/// Empty base interface of Fields; the code calls none of its members.
	/// </summary>
	public interface Fields20
	{
	}
}
