/*
 * Price unit of an order line, set through EncomendaLinha_1403001.UnidadePreco.
 */
namespace GcoAPIInterfaces
{
	public enum sgUnidadePrecoVenda_0801001
	{
		sgUnidadeStock = 1,
		sgUnidadeVenda = 2
	}
}
