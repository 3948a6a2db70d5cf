namespace GcoAPIInterfaces
{
	/// <summary>
	/// Connection of the GCO API (ProgID GCOAPI.Coneccao); Abre opens it on a company and year.
	/// </summary>
	public interface Coneccao_1403001
	{
		void Abre(ref string pServidor, ref string pUtilizador, ref string pPalavraChave, ref string pCodigoEmpresa, ref short pAno);

		eConnectionStatus_1403001 Status { get; }

		/// <summary>
		/// The ADO connection to the company database, used for the lookups in Principal.
		/// </summary>
		ADODB.Connection ConeccaoADOGco { get; }
	}
}
