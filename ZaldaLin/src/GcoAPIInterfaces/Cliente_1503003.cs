namespace GcoAPIInterfaces
{
	/// <summary>
	/// Coclass interface of the customer object that the GCO API creates for ProgID GCOAPI.Cliente.
	/// </summary>
	public interface Cliente_1503003 : _Cliente_1503003
	{
	}
}
