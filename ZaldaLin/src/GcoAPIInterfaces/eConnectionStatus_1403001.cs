/*
 * States of a GCO API connection, read through Coneccao_1403001.Status.
 */
namespace GcoAPIInterfaces
{
	public enum eConnectionStatus_1403001
	{
		sgConnectionClosed = 0,
		sgConnectionOpen = 1
	}
}
