/*
 * Fiscal space of an order header, set through Encomenda_1403001.EspacoFiscal.
 */
namespace GcoAPIInterfaces
{
	public enum sgEspacoFiscal_0801001
	{
		sgContinente = 1,
		sgMadeira = 2,
		sgAcores = 3
	}
}
