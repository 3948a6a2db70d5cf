// Stand-in for the GCO ERP's COM API: the order (ProgID GCOAPI.Encomenda). InserirNovo starts a
// header whose number is the next of its type and series; Gravar writes EncCB (insert, then update);
// Linha hands out the line object (EncLn) and MoradaEspecial the special address (EncMo).
using System;
using System.Data.SqlClient;
using GcoAPIInterfaces;

namespace GCOAPI
{
    public class Encomenda : Encomenda_1403001
    {
        internal Coneccao Ligacao;
        private int numero;
        private bool gravada;

        public Coneccao_1403001 Coneccao { set { Ligacao = (Coneccao)value; } }
        public eRecordStatus_0801001 Status { get; private set; }
        public string TipoLancamento { get; set; }
        public string SerieNumeracao { get; set; }
        public string ReferenciaCliente { get; set; }
        public int CodigoCliente { get; set; }
        public double CambioDocumento { get; set; }
        public string CampoVariavel1 { get; set; }
        public string CampoVariavel2 { get; set; }
        public string CampoVariavel3 { get; set; }
        public string CodigoAreaComercial { get; set; }
        public string CodigoCondicaoPagamento { get; set; }
        public string CodigoMeioExpedicao { get; set; }
        public string CodigoVendedor { get; set; }
        public string CodigoMoradaCliente { get; set; }
        public string CodigoProcesso { get; set; }
        public DateTime DataDocumento { get; set; }
        public DateTime DataCarga { get; set; }
        public DateTime DataDesCarga { get; set; }
        public sgEspacoFiscal_0801001 EspacoFiscal { get; set; }
        public short LocalDescargaCodigoPais { get; set; }
        public string LocalDescargaMorada { get; set; }
        public string LocalDescargaLocalidade { get; set; }
        public string LocalDescargaCodigoPostal { get; set; }
        public short LocalIniTranspCodigoPais { get; set; }
        public string LocalIniTranspMorada { get; set; }
        public string LocalIniTranspLocalidade { get; set; }
        public string LocalIniTranspCodigoPostal { get; set; }
        public string Observacoes { get; set; }
        public double Percentagem { get; set; }
        public string SenhaMeioExpedicao { get; set; }
        public bool TemMoradaEspecial { get; set; }
        public bool ValoresComIvaIncluido { get; set; }
        public bool Fechado { get; set; }

        public void InserirNovo()
        {
            GCOAPI.Coneccao.Limpar(this);
            DataDocumento = DateTime.Today;
            numero = 0;
            gravada = false;
            Status = eRecordStatus_0801001.sgNovo;
        }

        /// <summary>
        /// The next number of the type and series, until the header is written.
        /// </summary>
        public int NumeroDocumento
        {
            get
            {
                if (numero == 0)
                    return Convert.ToInt32(Ligacao.Valor("SELECT COALESCE(MAX(NReg), 0) + 1 FROM EncCB WHERE CLan = @p0 AND CSer = @p1", TipoLancamento, SerieNumeracao));
                return numero;
            }
        }

        public void Gravar()
        {
            if (!gravada)
            {
                numero = NumeroDocumento;
                Ligacao.Valor("INSERT INTO EncCB (CLan, CSer, NReg) VALUES (@p0, @p1, @p2)", TipoLancamento, SerieNumeracao, numero);
                gravada = true;
            }
            using (var cmd = new SqlCommand("UPDATE EncCB SET VRef = @VRef, CCli = @CCli, Data = @Data, CArea = @CArea, CPag = @CPag, CMExp = @CMExp, " +
                "CVen = @CVen, CMor = @CMor, CProc = @CProc, CVar1 = @CVar1, CVar2 = @CVar2, CVar3 = @CVar3, EspFisc = @EspFisc, " +
                "LDPais = @LDPais, LDMorada = @LDMorada, LDLocal = @LDLocal, LDCPost = @LDCPost, LIPais = @LIPais, Obs = @Obs, " +
                "Perc = @Perc, TemMorEsp = @TemMorEsp, ValIvaInc = @ValIvaInc, Fechado = @Fechado, " +
                "Total = (SELECT COALESCE(SUM(Valor), 0) FROM EncLn WHERE EncLn.CLan = EncCB.CLan AND EncLn.CSer = EncCB.CSer AND EncLn.NReg = EncCB.NReg) " +
                "WHERE CLan = @CLan AND CSer = @CSer AND NReg = @NReg", Ligacao.Sql))
            {
                var p = cmd.Parameters;
                p.AddWithValue("@VRef", ReferenciaCliente ?? ""); p.AddWithValue("@CCli", CodigoCliente); p.AddWithValue("@Data", DataDocumento);
                p.AddWithValue("@CArea", CodigoAreaComercial ?? ""); p.AddWithValue("@CPag", CodigoCondicaoPagamento ?? "");
                p.AddWithValue("@CMExp", CodigoMeioExpedicao ?? ""); p.AddWithValue("@CVen", CodigoVendedor ?? "");
                p.AddWithValue("@CMor", CodigoMoradaCliente ?? ""); p.AddWithValue("@CProc", CodigoProcesso ?? "");
                p.AddWithValue("@CVar1", CampoVariavel1 ?? ""); p.AddWithValue("@CVar2", CampoVariavel2 ?? ""); p.AddWithValue("@CVar3", CampoVariavel3 ?? "");
                p.AddWithValue("@EspFisc", (int)EspacoFiscal); p.AddWithValue("@LDPais", LocalDescargaCodigoPais);
                p.AddWithValue("@LDMorada", LocalDescargaMorada ?? ""); p.AddWithValue("@LDLocal", LocalDescargaLocalidade ?? "");
                p.AddWithValue("@LDCPost", LocalDescargaCodigoPostal ?? ""); p.AddWithValue("@LIPais", LocalIniTranspCodigoPais);
                p.AddWithValue("@Obs", Observacoes ?? ""); p.AddWithValue("@Perc", Percentagem); p.AddWithValue("@TemMorEsp", TemMoradaEspecial);
                p.AddWithValue("@ValIvaInc", ValoresComIvaIncluido); p.AddWithValue("@Fechado", Fechado);
                p.AddWithValue("@CLan", TipoLancamento); p.AddWithValue("@CSer", SerieNumeracao); p.AddWithValue("@NReg", numero);
                cmd.ExecuteNonQuery();
            }
        }

        public EncomendaMora_0801001 MoradaEspecial { get { return new EncomendaMora(this); } }

        public EncomendaLinha_1403001 Linha { get { return new EncomendaLinha(this); } }

        internal object[] Chave { get { return new object[] { TipoLancamento, SerieNumeracao, numero }; } }
    }

    public class EncomendaMora : EncomendaMora_0801001
    {
        private readonly Encomenda encomenda;

        internal EncomendaMora(Encomenda vEncomenda) { encomenda = vEncomenda; }

        public string Nome { get; set; }
        public string Morada { get; set; }
        public string Localidade { get; set; }
        public string CodigoPostal { get; set; }
        public string NumeroContribuinte { get; set; }

        public void Gravar()
        {
            object[] k = encomenda.Chave;
            encomenda.Ligacao.Valor("DELETE FROM EncMo WHERE CLan = @p0 AND CSer = @p1 AND NReg = @p2", k[0], k[1], k[2]);
            encomenda.Ligacao.Valor("INSERT INTO EncMo (CLan, CSer, NReg, Nome, Morada, Local, CPost, NContrib) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                k[0], k[1], k[2], Nome, Morada, Localidade, CodigoPostal, NumeroContribuinte);
        }
    }

    public class EncomendaLinha : EncomendaLinha_1403001
    {
        private readonly Encomenda encomenda;
        private string artigo;

        internal EncomendaLinha(Encomenda vEncomenda) { encomenda = vEncomenda; }

        public string Descricao { get; set; }
        public double Quantidade { get; set; }
        public int CodigoArmazem { get; set; }
        public string CodigoLote { get; set; }
        public string CodigoProcesso { get; set; }
        public DateTime DataLimiteEntrega { get; set; }
        public DateTime DataPrevistaEntrega { get; set; }
        public double Medida1 { get; set; }
        public double Medida2 { get; set; }
        public double Medida3 { get; set; }
        public double TaxaIva { get; private set; }
        public string MotivoIsencaoIva { get; set; }
        public string Observacoes { get; set; }
        public double PercentagemDesconto1 { get; set; }
        public double PercentagemDesconto2 { get; set; }
        public double PercentagemDesconto3 { get; set; }
        public double QuantidadeAnulada { get; set; }
        public double QuantidadeBonus { get; set; }
        public double QuantidadeBonusAnulada { get; set; }
        public double QuantidadeUnidadesStock { get; set; }
        public bool TemStockCativo { get; set; }
        public sgTipoTransaccaoVenda_0801001 TipoTransaccao { get; set; }
        public string Unidade { get; set; }
        public sgUnidadePrecoVenda_0801001 UnidadePreco { get; set; }
        public decimal PrecoUnitario { get; set; }
        public decimal Valor { get; set; }

        /// <summary>
        /// Setting the article takes its description and VAT rate from Artig.
        /// </summary>
        public string CodigoArtigo
        {
            get { return artigo; }
            set
            {
                artigo = value;
                TaxaIva = Convert.ToDouble(encomenda.Ligacao.Valor("SELECT TaxaIva FROM Artig WHERE CArt = @p0", value) ?? 0.0);
                if (string.IsNullOrEmpty(Descricao))
                    Descricao = (string)encomenda.Ligacao.Valor("SELECT Descr FROM Artig WHERE CArt = @p0", value) ?? "";
            }
        }

        public void InserirNovo()
        {
            GCOAPI.Coneccao.Limpar(this);
            artigo = "";
            TaxaIva = 0;
        }

        public void Gravar()
        {
            object[] k = encomenda.Chave;
            decimal valor = Valor > 0 ? Valor : PrecoUnitario * (decimal)Quantidade;
            int linha = Convert.ToInt32(encomenda.Ligacao.Valor("SELECT COALESCE(MAX(NLin), 0) + 1 FROM EncLn WHERE CLan = @p0 AND CSer = @p1 AND NReg = @p2", k[0], k[1], k[2]));
            encomenda.Ligacao.Valor("INSERT INTO EncLn (CLan, CSer, NReg, NLin, CArt, CLot, Descr, Qtd, PUnit, Valor, TaxaIva, MotIsIva, CArm, Desc1, StkCativo) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14)",
                k[0], k[1], k[2], linha, artigo ?? "", CodigoLote ?? "", Descricao ?? "", Quantidade, PrecoUnitario, valor, TaxaIva,
                MotivoIsencaoIva ?? "", CodigoArmazem, PercentagemDesconto1, TemStockCativo);
        }
    }
}
