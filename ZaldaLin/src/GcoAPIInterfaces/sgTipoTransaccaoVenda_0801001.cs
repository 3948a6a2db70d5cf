/*
 * Sales transaction type of an order line, set through EncomendaLinha_1403001.TipoTransaccao;
 * values run from 1 to 8.
 */
namespace GcoAPIInterfaces
{
	public enum sgTipoTransaccaoVenda_0801001
	{
		sgNacional = 1,
		sgNacionalNotaCredito = 2,
		sgCEE = 3,
		sgTransporteIntracomunitario = 4,
		sgBemIntraComunitario = 5,
		sgEstranjeiro = 6,
		sgExportação = 7,
		sgIvaLiquidadoAdquirente = 8
	}
}
