namespace GcoAPIInterfaces
{
	/// <summary>
	/// sgEmpty: no record started; sgNovo: a record started by InserirNovo and not yet ended.
	/// </summary>
	public enum eRecordStatus_0801001
	{
		sgEmpty = 0,
		sgNovo = 1
	}
}
