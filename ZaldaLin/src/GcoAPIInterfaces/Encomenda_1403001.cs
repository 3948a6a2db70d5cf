/*
 * Declares the GCO API's order header as an interface. A caller sets the connection through the
 * write-only Coneccao, starts a header, fills in its customer, dates, fiscal space, loading and
 * unloading places and flags, then stores it. Order lines and the special address are reached
 * through Linha and MoradaEspecial, which hand out separate objects, each with its own Gravar.
 */
using System;

namespace GcoAPIInterfaces
{
	/// <summary>
	/// Order header of the GCO API (ProgID GCOAPI.Encomenda). InserirNovo starts a header whose
	/// NumeroDocumento is the next of its type and series; Gravar stores it.
	/// </summary>
	public interface Encomenda_1403001
	{
		Coneccao_1403001 Coneccao { set; }
		void InserirNovo();
		void Gravar();
		eRecordStatus_0801001 Status { get; }
		string TipoLancamento { get; set; }
		string SerieNumeracao { get; set; }
		int NumeroDocumento { get; }
		string ReferenciaCliente { get; set; }
		int CodigoCliente { get; set; }
		double CambioDocumento { get; set; }
		string CampoVariavel1 { get; set; }
		string CampoVariavel2 { get; set; }
		string CampoVariavel3 { get; set; }
		string CodigoAreaComercial { get; set; }
		string CodigoCondicaoPagamento { get; set; }
		string CodigoMeioExpedicao { get; set; }
		string CodigoVendedor { get; set; }
		string CodigoMoradaCliente { get; set; }
		string CodigoProcesso { get; set; }
		DateTime DataDocumento { get; set; }
		DateTime DataCarga { get; set; }
		DateTime DataDesCarga { get; set; }
		sgEspacoFiscal_0801001 EspacoFiscal { get; set; }
		short LocalDescargaCodigoPais { get; set; }
		string LocalDescargaMorada { get; set; }
		string LocalDescargaLocalidade { get; set; }
		string LocalDescargaCodigoPostal { get; set; }
		short LocalIniTranspCodigoPais { get; set; }
		string LocalIniTranspMorada { get; set; }
		string LocalIniTranspLocalidade { get; set; }
		string LocalIniTranspCodigoPostal { get; set; }
		string Observacoes { get; set; }
		double Percentagem { get; set; }
		string SenhaMeioExpedicao { get; set; }
		bool TemMoradaEspecial { get; set; }
		bool ValoresComIvaIncluido { get; set; }
		bool Fechado { get; set; }
		EncomendaMora_0801001 MoradaEspecial { get; }
		EncomendaLinha_1403001 Linha { get; }
	}
}
