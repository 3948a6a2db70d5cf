using System;

namespace GcoAPIInterfaces
{
	/// <summary>
	/// One order line, handed out by Encomenda_1403001.Linha; InserirNovo starts it, Gravar stores it.
	/// </summary>
	public interface EncomendaLinha_1403001
	{
		void InserirNovo();
		void Gravar();
		string Descricao { get; set; }
		double Quantidade { get; set; }
		int CodigoArmazem { get; set; }
		string CodigoArtigo { get; set; }
		string CodigoLote { get; set; }
		string CodigoProcesso { get; set; }
		DateTime DataLimiteEntrega { get; set; }
		DateTime DataPrevistaEntrega { get; set; }
		double Medida1 { get; set; }
		double Medida2 { get; set; }
		double Medida3 { get; set; }
		/// <summary>
		/// The article's VAT rate, known once CodigoArtigo is set.
		/// </summary>
		double TaxaIva { get; }
		string MotivoIsencaoIva { get; set; }
		string Observacoes { get; set; }
		double PercentagemDesconto1 { get; set; }
		double PercentagemDesconto2 { get; set; }
		double PercentagemDesconto3 { get; set; }
		double QuantidadeAnulada { get; set; }
		double QuantidadeBonus { get; set; }
		double QuantidadeBonusAnulada { get; set; }
		double QuantidadeUnidadesStock { get; set; }
		bool TemStockCativo { get; set; }
		sgTipoTransaccaoVenda_0801001 TipoTransaccao { get; set; }
		string Unidade { get; set; }
		sgUnidadePrecoVenda_0801001 UnidadePreco { get; set; }
		decimal PrecoUnitario { get; set; }
		decimal Valor { get; set; }
	}
}
