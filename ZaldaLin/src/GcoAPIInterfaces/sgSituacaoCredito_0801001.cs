/*
 * Customer credit situation; the Cliente stub stores its number in SitCred.
 */
namespace GcoAPIInterfaces
{
	public enum sgSituacaoCredito_0801001
	{
		sgIlimitado = 1,
		sgLimitado = 2,
		sgNaoEntrega = 3,
		sgCancelado = 4
	}
}
