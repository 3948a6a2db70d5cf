// Stand-in for the GCO ERP's COM API: the customer object (ProgID GCOAPI.Cliente). InserirNovo
// clears it; Gravar inserts it into Clien (with the next code when CodigoCliente is 0).
using System;
using System.Data.SqlClient;
using GcoAPIInterfaces;

namespace GCOAPI
{
    public class Cliente : Cliente_1503003
    {
        private Coneccao ligacao;

        public Coneccao_1403001 Coneccao { set { ligacao = (Coneccao)value; } }

        public int CodigoCliente { get; set; }
        public string Nome { get; set; }
        public string Morada { get; set; }
        public string Localidade { get; set; }
        public string CodigoPostal { get; set; }
        public short CodigoPais { get; set; }
        public short CodigoConcelho { get; set; }
        public string CodigoIdioma { get; set; }
        public string EMail { get; set; }
        public string Telefone { get; set; }
        public string Fax { get; set; }
        public string NumeroContribuinte { get; set; }
        public string CodigoGrupoCliente { get; set; }
        public string CodigoActividade { get; set; }
        public short CodigoDelegacao { get; set; }
        public string CodigoAreaComercial { get; set; }
        public string CodigoClassificacaoCliente { get; set; }
        public bool EPotencialCliente { get; set; }
        public bool SujeitoPassivoIva { get; set; }
        public bool Inactivo { get; set; }
        public string Observacoes { get; set; }
        public string AnotacoesParaDocumentosVenda { get; set; }
        public short CodigoPrecario { get; set; }
        public string CodigoMoeda { get; set; }
        public string CodigoVendedor { get; set; }
        public double DescontoCabecalhoFactura { get; set; }
        public double DescontoCabecalhoVendaDinheiro { get; set; }
        public string CodigoDescontoLinha { get; set; }
        public string CodigoCondicaoPagamento { get; set; }
        public string CodigoMeioExpedicao { get; set; }
        public bool EmiteAvisosVencimento { get; set; }
        public sgSituacaoCredito_0801001 SituacaoCredito { get; set; }
        public decimal MaximoContaCorrente { get; set; }
        public decimal MaximoSaldo { get; set; }
        public short MaximoDiasAtraso { get; set; }
        public decimal MaximoTotalDocumento { get; set; }
        public int CodigoPoc { get; set; }
        public bool PermiteEncomendasDoutraDelegacao { get; set; }
        public bool PermiteVendasDoutraDelegacao { get; set; }
        public bool PermiteRecebimentosDoutraDelegacao { get; set; }
        public bool PermiteMovimentosDoutrasAreasComerciais { get; set; }
        public bool EIsentoEcoTaxas { get; set; }
        public bool ESujeitoPassivoIva { get; set; }
        public bool EIsentoIva { get; set; }
        public string MotivoIsencaoIva { get; set; }
        public bool TemActividadeIvaTxRed { get; set; }
        public string NIBBanco { get; set; }
        public string NIBBalcao { get; set; }
        public string NIBConta { get; set; }
        public string NIBCheckDigito { get; set; }
        public string IBAN { get; set; }

        public void InserirNovo()
        {
            GCOAPI.Coneccao.Limpar(this);
        }

        public void Gravar(ref bool pIgnoraPermissoes)
        {
            if (CodigoCliente == 0)
                CodigoCliente = Convert.ToInt32(ligacao.Valor("SELECT COALESCE(MAX(CCli), 0) + 1 FROM Clien"));
            using (var cmd = new SqlCommand("INSERT INTO Clien (CCli, Nome, Morada, Local, CPost, CPais, CConc, CIdi, Email, Telef, Fax, NContrib, CGrpC, CAct, CDlg, CArea, CClas, Inact, Obs, CPre, CMoe, CVen, CPag, CMExp, SitCred, CPOC, MotIsIva, IBAN) VALUES (@CCli, @Nome, @Morada, @Local, @CPost, @CPais, @CConc, @CIdi, @Email, @Telef, @Fax, @NContrib, @CGrpC, @CAct, @CDlg, @CArea, @CClas, @Inact, @Obs, @CPre, @CMoe, @CVen, @CPag, @CMExp, @SitCred, @CPOC, @MotIsIva, @IBAN)", ligacao.Sql))
            {
                cmd.Parameters.AddWithValue("@CCli", (object)CodigoCliente ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Nome", (object)Nome ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Morada", (object)Morada ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Local", (object)Localidade ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CPost", (object)CodigoPostal ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CPais", (object)CodigoPais ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CConc", (object)CodigoConcelho ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CIdi", (object)CodigoIdioma ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Email", (object)EMail ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Telef", (object)Telefone ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Fax", (object)Fax ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@NContrib", (object)NumeroContribuinte ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CGrpC", (object)CodigoGrupoCliente ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CAct", (object)CodigoActividade ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CDlg", (object)CodigoDelegacao ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CArea", (object)CodigoAreaComercial ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CClas", (object)CodigoClassificacaoCliente ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Inact", (object)Inactivo ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Obs", (object)Observacoes ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CPre", (object)CodigoPrecario ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CMoe", (object)CodigoMoeda ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CVen", (object)CodigoVendedor ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CPag", (object)CodigoCondicaoPagamento ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CMExp", (object)CodigoMeioExpedicao ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@SitCred", (object)(int)SituacaoCredito ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CPOC", (object)CodigoPoc ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@MotIsIva", (object)MotivoIsencaoIva ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@IBAN", (object)IBAN ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
