/*
 * Keeps one process-wide set of default codes for orders, the connection to the GCO API, and the
 * database lookups built on that connection. A caller resets the defaults with inicializar, fills
 * them with setValorDef, and checks with configuracoes that the required ones were given. It then
 * opens the connection with LoginAPI, confirms with configuracoesOk that each code exists, and
 * closes with TerminarAPI. Lookups read through a client-side, read-only Recordset on
 * mGcoConnection, and the lot methods can also insert ArLot rows with an ADO Command. Most methods
 * report failure through a false or default result and a message in the shared UltimoErro.
 */
using ADODB;
using System;
// ReSharper disable InconsistentNaming

namespace ZaldaLin
{
    /// <summary>
    /// All state is static, so the whole process shares one set of defaults, one connection and one
    /// UltimoErro. UltimoErro holds the last error text. Most methods reset it to an empty string
    /// on entry and, on an exception, write a message built from the exception's Message, Source
    /// and HResult, plus the query or arguments and a method tag. Callers should read it right
    /// after a false or default result, since the next call may overwrite it.
    /// </summary>
    public class Principal
    {
        // VARIÁVEIS
        public static string UltimoErro = "";
        /// <summary>
        /// Null until LoginAPI creates it, and set back to null by TerminarAPI once Close succeeds.
        /// Every lookup dereferences it inside its try block, so a lookup run before a login throws
        /// NullReferenceException there. The catch turns that into a false or default result. The
        /// exists-style methods also put the message in UltimoErro, while the SqlReadValue
        /// overloads just return the default.
        /// </summary>
        public static GcoAPIInterfaces.Coneccao_1403001 mGcoConnection = null;

        // DEF INTERFACE
        private static string defCodigoActividade;
        /// <summary>
        /// Filled by the "CAct" key in setValorDef. configuracoes requires it to be non-empty, and
        /// configuracoesOk looks it up in the Activ table through existeCliAtividade.
        /// </summary>
        public static string DefCodigoActividade 
        {
            get { return defCodigoActividade;  } 
            set { defCodigoActividade = value; }
        }
        private static string defCodigoAreaComercial;
        /// <summary>
        /// Filled by the "CArea" key. It is required and is checked against the Areas table. It is
        /// also the fallback value dadosCliente puts in vCArea when the customer's own area cannot
        /// be read.
        /// </summary>
        public static string DefCodigoAreaComercial 
        {
            get { return defCodigoAreaComercial; } 
            set { defCodigoAreaComercial = value; }
        }
        private static string defCodigoClassificacaoCliente;
        /// <summary>
        /// Filled by the "CClas" key. It is required and is checked against the ClasC table through
        /// existeCliClassif.
        /// </summary>
        public static string DefCodigoClassificacaoCliente 
        {
            get { return defCodigoClassificacaoCliente; } 
            set { defCodigoClassificacaoCliente = value; } 
        }
        private static short defCodigoConcelho;
        /// <summary>
        /// Filled by the "CConc" key through Convert.ToInt16, so the text must be a whole number in
        /// the short range, and 0 counts as not given. configuracoesOk renders it back to text and
        /// existeCliConcelho parses it again, so 15 becomes the literal 15 in the Conce lookup.
        /// </summary>
        public static short DefCodigoConcelho 
        {
            get { return defCodigoConcelho; } 
            set { defCodigoConcelho = value; }
        }
        private static string defCodigoCondicaoPagamento;
        /// <summary>
        /// Filled by the "CPag" key. It is required, is checked against CdPag, and is used by
        /// dadosCliente as the fallback for vCPag.
        /// </summary>
        public static string DefCodigoCondicaoPagamento 
        {
            get { return defCodigoCondicaoPagamento; } 
            set { defCodigoCondicaoPagamento = value; }
        }
        private static short defCodigoDelegacao;
        /// <summary>
        /// Filled by the "CDelg" key as a short, and 0 counts as not given. configuracoesOk matches
        /// it against the CDlg column of Deleg.
        /// </summary>
        public static short DefCodigoDelegacao 
        {
            get { return defCodigoDelegacao; }
            set { defCodigoDelegacao = value; }
        }
        private static string defCodigoGrupoCliente;
        /// <summary>
        /// Filled by the "CGrpC" key. It is required and is checked against GrpCl through
        /// existeCliGrupo.
        /// </summary>
        public static string DefCodigoGrupoCliente 
        {
            get { return defCodigoGrupoCliente; } 
            set { defCodigoGrupoCliente = value; }
        }
        private static string defCodigoIdioma;
        /// <summary>
        /// Filled by the "CIdi" key. It is required and is checked against Idiom through
        /// existeCliIdioma.
        /// </summary>
        public static string DefCodigoIdioma 
        {
            get { return defCodigoIdioma; } 
            set { defCodigoIdioma = value; }
        }
        private static string defCodigoMeioExpedicaoOpt;
        /// <summary>
        /// Filled by the "CMExp" key. Unlike most codes it is optional: configuracoes ignores it,
        /// and configuracoesOk checks MeExp only when it is non-empty. dadosCliente uses it as the
        /// fallback for vCMExp.
        /// </summary>
        public static string DefCodigoMeioExpedicaoOpt 
        {
            get { return defCodigoMeioExpedicaoOpt; } 
            set { defCodigoMeioExpedicaoOpt = value; }
        }
        private static string defCodigoMoeda;
        /// <summary>
        /// Filled by the "CMoe" key. It is required and is checked against the Moeda table.
        /// </summary>
        public static string DefCodigoMoeda 
        {
            get { return defCodigoMoeda; } 
            set { defCodigoMoeda = value; }
        }
        private static short defCodigoPais;
        /// <summary>
        /// Filled by the "CZona" key, and 0 counts as not given. configuracoesOk looks it up in
        /// ZPais through existeCliZona, the same table used for DefPaisDocumento.
        /// </summary>
        public static short DefCodigoPais 
        {
            get { return defCodigoPais; } 
            set { defCodigoPais = value; }
        }
        private static int defCodigoPocOpt;
        /// <summary>
        /// Filled by the "CPoc" key as an int. It is optional: configuracoes skips it, and
        /// configuracoesOk checks POCTr only when the value is above 0, so a negative value is also
        /// left unchecked.
        /// </summary>
        public static int DefCodigoPocOpt 
        {
            get { return defCodigoPocOpt; } 
            set { defCodigoPocOpt = value; }
        }
        private static byte defCodigoPrecario;
        /// <summary>
        /// Filled by the "CPre" key. Because it is a byte, 0 is the only value that reads as not
        /// given, and the lookup in Preca uses its decimal text.
        /// </summary>
        public static byte DefCodigoPrecario 
        {
            get { return defCodigoPrecario; } 
            set { defCodigoPrecario = value; }
        }
        private static string defCodigoVendedor;
        /// <summary>
        /// Filled by the "CVen" key. It is required, is checked against Vendr, and is the fallback
        /// dadosCliente puts in vCVen.
        /// </summary>
        public static string DefCodigoVendedor 
        {
            get { return defCodigoVendedor; } 
            set { defCodigoVendedor = value; }
        }
        private static bool defFichaCli;
        /// <summary>
        /// Set by the "DefFichaCli" key. Neither configuracoes nor configuracoesOk reads it.
        /// </summary>
        public static bool DefFichaCli 
        {
            get { return defFichaCli; } 
            set { defFichaCli = value; }
        }
        private static string defTipoLancamento;
        /// <summary>
        /// Filled by the "TpLanc" key. configuracoesOk accepts it only as an active class ENC type
        /// in TLanc. It then uses it again as the document type the series must belong to, so
        /// changing it also affects the series check.
        /// </summary>
        public static string DefTipoLancamento 
        {
            get { return defTipoLancamento; } 
            set { defTipoLancamento = value; }
        }
        private static string defSerieNumeracao;
        /// <summary>
        /// Filled by the "Serie" key. It is checked together with DefTipoLancamento, because
        /// existeSerieDocumento looks for the pair, so a series that is valid only for another type
        /// fails.
        /// </summary>
        public static string DefSerieNumeracao 
        {
            get { return defSerieNumeracao; } 
            set { defSerieNumeracao = value; }
        }
        private static bool defConsumidorFinal;
        /// <summary>
        /// No setValorDef key sets this flag. inicializar copies its argument here, and when it is
        /// true configuracoes also demands DefNumConsumidorFinal.
        /// </summary>
        public static bool DefConsumidorFinal
        {
            get { return defConsumidorFinal; }
            set { defConsumidorFinal = value; }
        }
        private static int defNumConsumidorFinal;
        /// <summary>
        /// Filled by the "FConsFinal" key as an int customer number. configuracoesOk checks it
        /// against active customers whenever it is above 0, whatever the flag says.
        /// </summary>
        public static int DefNumConsumidorFinal 
        {
            get { return defNumConsumidorFinal; }
            set { defNumConsumidorFinal = value; }
        }
        private static bool defValComIvaIncluido;
        /// <summary>
        /// Set by the "ValIVA" key. Neither configuration check validates it.
        /// </summary>
        public static bool DefValComIvaIncluido 
        {
            get { return defValComIvaIncluido; } 
            set { defValComIvaIncluido = value; }
        }
        private static short defPaisDocumento;
        /// <summary>
        /// Filled by the "EncCZona" key as a short. It is a separate setting from DefCodigoPais but
        /// is checked against the same ZPais table, and 0 counts as not given.
        /// </summary>
        public static short DefPaisDocumento 
        {
            get { return defPaisDocumento; } 
            set { defPaisDocumento = value; }
        }
        private static int defCodigoArmazem;
        /// <summary>
        /// Filled by the "Arm" key as an int, and 0 counts as not given. configuracoesOk accepts it
        /// only for a warehouse with EArm = 1.
        /// </summary>
        public static int DefCodigoArmazem 
        {
            get { return defCodigoArmazem; } 
            set { defCodigoArmazem = value; }
        }
        private static string defMotivoIsencaoIva;
        /// <summary>
        /// Filled by the "CodIseAT" key. It is required and is checked against MotIs through
        /// existeMotIseIVA.
        /// </summary>
        public static string DefMotivoIsencaoIva 
        {
            get { return defMotivoIsencaoIva; } 
            set { defMotivoIsencaoIva = value; }
        }
        private static bool defTemStockCativo;
        /// <summary>
        /// Set by the "EncCativaStk" key. Neither configuration check validates it.
        /// </summary>
        public static bool DefTemStockCativo 
        {
            get { return defTemStockCativo; } 
            set { defTemStockCativo = value; }
        }
        private static string defArtigoPortes;
        /// <summary>
        /// Filled by the "Portes" key with an item code. configuracoesOk accepts it only for an
        /// item in Artig whose TipVal is not 3.
        /// </summary>
        public static string DefArtigoPortes 
        {
            get { return defArtigoPortes; } 
            set { defArtigoPortes = value; }
        }

        // Funções & Métodos
        public static void inicializar(bool vConsFinal)
        {
            // Every default goes back to an empty string, 0 or false, so values from an earlier
            // configuration do not carry into the next one. Right after this reset, configuracoes
            // fails at its first check until setValorDef supplies the values.
            DefCodigoActividade = "";
            DefCodigoAreaComercial = "";
            DefCodigoClassificacaoCliente = "";
            DefCodigoConcelho = 0;
            DefCodigoCondicaoPagamento = "";
            DefCodigoDelegacao = 0;
            DefCodigoGrupoCliente = "";
            DefCodigoIdioma = "";
            DefCodigoMeioExpedicaoOpt = "";
            DefCodigoMoeda = "";
            DefCodigoPais = 0;
            DefCodigoPocOpt = 0;
            DefCodigoPrecario = 0;
            DefCodigoVendedor = "";
            DefFichaCli = false;
            DefTipoLancamento = "";
            DefSerieNumeracao = "";
            // This is the only default taken from the caller. It decides whether configuracoes
            // treats the final-consumer number as required.
            DefConsumidorFinal = vConsFinal;
            DefNumConsumidorFinal = 0;
            DefValComIvaIncluido = false;
            DefPaisDocumento = 0;
            DefCodigoArmazem = 0;
            DefMotivoIsencaoIva = "";
            DefTemStockCativo = false;
            DefArtigoPortes = "";
        }

        /// <summary>
        /// The keys are matched with exact, case-sensitive comparison, and unknown keys are
        /// ignored. Numeric keys throw FormatException or OverflowException on bad text. For
        /// example, "CPre" must fit a byte (0-255) and "CConc" must fit a short. Flag keys are true
        /// only for the exact text "S".
        /// </summary>
        public static void setValorDef(string vCampo, string vValor)
        {
            // Each recognized key sets exactly one default, and a key given twice keeps the last
            // value. Key and property names do not always match: for example, "CZona" sets
            // DefCodigoPais and "FConsFinal" sets DefNumConsumidorFinal. A null key matches no
            // case and changes nothing. A conversion error throws before the assignment, so that
            // property keeps its earlier value.
            switch (vCampo)
            {
                case "CAct":
                    DefCodigoActividade = vValor;
                    break;
                case "CArea":
                    DefCodigoAreaComercial = vValor;
                    break;
                case "CClas":
                    DefCodigoClassificacaoCliente = vValor;
                    break;
                case "CConc":
                    // Convert.ToInt16 accepts surrounding spaces and a sign, so " 12 " gives 12,
                    // while "12.5" throws FormatException. A null value gives 0 through Convert,
                    // which configuracoes then reports as not given.
                    DefCodigoConcelho = Convert.ToInt16(vValor);
                    break;
                case "CPag":
                    DefCodigoCondicaoPagamento = vValor;
                    break;
                case "CDelg":
                    DefCodigoDelegacao = Convert.ToInt16(vValor);
                    break;
                case "CGrpC":
                    DefCodigoGrupoCliente = vValor;
                    break;
                case "CIdi":
                    DefCodigoIdioma = vValor;
                    break;
                case "CMExp":
                    DefCodigoMeioExpedicaoOpt = vValor;
                    break;
                case "CMoe":
                    DefCodigoMoeda = vValor;
                    break;
                case "CZona":
                    // This key fills the customer's country code. The order's country comes from
                    // the separate "EncCZona" key.
                    DefCodigoPais = Convert.ToInt16(vValor);
                    break;
                case "CPoc":
                    DefCodigoPocOpt = Convert.ToInt32(vValor);
                    break;
                case "CPre":
                    DefCodigoPrecario = Convert.ToByte(vValor);
                    break;
                case "CVen":
                    DefCodigoVendedor = vValor;
                    break;
                case "TpLanc":
                    DefTipoLancamento = vValor;
                    break;
                case "Serie":
                    DefSerieNumeracao = vValor;
                    break;
                case "FConsFinal":
                    // This key only stores the number. The flag that makes the number required is
                    // DefConsumidorFinal, which inicializar sets.
                    DefNumConsumidorFinal = Convert.ToInt32(vValor);
                    break;
                case "ValIVA":
                    DefValComIvaIncluido = vValor.Equals("S");
                    break;
                case "EncCZona":
                    DefPaisDocumento = Convert.ToInt16(vValor);
                    break;
                case "Arm":
                    DefCodigoArmazem = Convert.ToInt32(vValor);
                    break;
                case "CodIseAT":
                    DefMotivoIsencaoIva = vValor;
                    break;
                case "EncCativaStk":
                    DefTemStockCativo = vValor.Equals("S");
                    break;
                case "Portes":
                    DefArtigoPortes = vValor;
                    break;
                case "DefFichaCli":
                    DefFichaCli = vValor.Equals("S");
                    break;

            }
        }

        /// <summary>
        /// This only checks that each required default was given, and it stops at the first missing
        /// one, with its message in UltimoErro. The shipping method and POC defaults are optional
        /// and are not checked here. Numeric codes treat 0 as "not given".
        /// </summary>
        public static bool configuracoes()
        {
            // The checks run in a fixed order and return at the first failure, so the order
            // decides which message a caller sees. For example, after inicializar alone every
            // value is missing, yet only the activity message is reported.
            if (string.IsNullOrEmpty(DefCodigoActividade))
            {
                UltimoErro = "Código actividade não indicado (configurações)";
                return false;
            }
            if (string.IsNullOrEmpty(DefCodigoAreaComercial))
            {
                UltimoErro = "Código área comercial não indicado (configurações)";
                return false;
            }
            if (string.IsNullOrEmpty(DefCodigoClassificacaoCliente))
            {
                UltimoErro = "Código classificação de cliente não indicado (configurações)";
                return false;
            }
            // Numeric codes have no empty state, so 0 stands for not given, and a code of 0 is
            // rejected here.
            if (DefCodigoConcelho == 0)
            {
                UltimoErro = "Código zona concelho de cliente não indicado (configurações)";
                return false;
            }
            if (string.IsNullOrEmpty(DefCodigoCondicaoPagamento))
            {
                UltimoErro = "Código condição de pagamento de cliente não indicado (configurações)";
                return false;
            }
            if (DefCodigoDelegacao == 0)
            {
                UltimoErro = "Código de delegação não indicado (configurações)";
                return false;
            }
            if (string.IsNullOrEmpty(DefCodigoGrupoCliente))
            {
                UltimoErro = "Código grupo de cliente não indicado (configurações)";
                return false;
            }
            if (string.IsNullOrEmpty(DefCodigoIdioma))
            {
                UltimoErro = "Código de idioma de cliente não indicado (configurações)";
                return false;
            }
            if (string.IsNullOrEmpty(DefCodigoMoeda))
            {
                UltimoErro = "Código de moeda de cliente não indicado (configurações)";
                return false;
            }
            if (DefCodigoPais == 0)
            {
                UltimoErro = "Código zona país de cliente não indicado (configurações)";
                return false;
            }
            // The price list is a byte, so any value from 1 to 255 passes this step.
            if (DefCodigoPrecario == 0)
            {
                UltimoErro = "Código preçário de cliente não indicado (configurações)";
                return false;
            }
            if (string.IsNullOrEmpty(DefCodigoVendedor))
            {
                UltimoErro = "Código de vendedor não indicado (configurações)";
                return false;
            }
            if (string.IsNullOrEmpty(DefTipoLancamento))
            {
                UltimoErro = "Tipo lançamento encomenda não indicado (configurações)";
                return false;
            }
            if (string.IsNullOrEmpty(DefSerieNumeracao))
            {
                UltimoErro = "Série de numeração encomenda não indicado (configurações)";
                return false;
            }
            // A final-consumer number is required only when inicializar was called with true.
            if (DefConsumidorFinal && DefNumConsumidorFinal == 0)
            {
                UltimoErro = "Número de cliente Consumidor Final não indicado (configurações)";
                return false;
            }
            // The order's country is checked separately from the customer's country, even though
            // both are country zones.
            if (DefPaisDocumento == 0)
            {
                UltimoErro = "Zona País da encomenda não indicado (configurações)";
                return false;
            }
            if (DefCodigoArmazem == 0)
            {
                UltimoErro = "Armazém na encomenda não indicado (configurações)";
                return false;
            }
            if (string.IsNullOrEmpty(DefMotivoIsencaoIva))
            {
                UltimoErro = "Motivo de isenção do IVA por defeito não indicado (configurações)";
                return false;
            }
            if (string.IsNullOrEmpty(DefArtigoPortes))
            {
                UltimoErro = "Código artigo para portes não indicado (configurações)";
                return false;
            }

            // A true result only shows that each required value is present. Whether the codes
            // exist in the database is left to configuracoesOk.
            return true;
        }

        /// <summary>
        /// This checks each configured code against the database, and it must run after LoginAPI. A
        /// query failure also makes a check return false, so the message here replaces the database
        /// error left by the lookup.
        /// </summary>
        public static bool configuracoesOk()
        {
            // Each step needs a live connection. Without one, the first lookup fails and the
            // message reported is the activity one, not a connection error.
            if (!existeCliAtividade(DefCodigoActividade))
            {
                UltimoErro = "Código de actividade não existe ou inválido (configurações)";
                return false;
            }
            if (!existeCliAreaComercial(DefCodigoAreaComercial))
            {
                UltimoErro = "Código área comercial não existe ou inválido (configurações)";
                return false;
            }
            if (!existeCliClassif(DefCodigoClassificacaoCliente))
            {
                UltimoErro = "Código classificação de cliente não existe ou inválido (configurações)";
                return false;
            }
            // The short is turned into text here and parsed back by SqlNumero, so 15 reaches the
            // query as the number 15.
            if (!existeCliConcelho(DefCodigoConcelho.ToString()))
            {
                UltimoErro = "Código zona concelho de cliente não existe ou inválido (configurações)";
                return false;
            }
            if (!existeCliCondPag(DefCodigoCondicaoPagamento))
            {
                UltimoErro = "Código condição de pagamento de cliente não existe ou inválido (configurações)";
                return false;
            }
            if (!existeCliDeleg(DefCodigoDelegacao.ToString()))
            {
                UltimoErro = "Código de delegação não existe ou inválido (configurações)";
                return false;
            }
            if (!existeCliGrupo(DefCodigoGrupoCliente))
            {
                UltimoErro = "Código grupo de cliente não existe ou inválido (configurações)";
                return false;
            }
            if (!existeCliIdioma(DefCodigoIdioma))
            {
                UltimoErro = "Código de idioma de cliente não existe ou inválido (configurações)";
                return false;
            }
            if (!existeMoeda(DefCodigoMoeda))
            {
                UltimoErro = "Código de moeda de cliente não existe ou inválido (configurações)";
                return false;
            }
            // This checks the customer's country zone. The order's zone is checked later against
            // the same table, with its own message.
            if (!existeCliZona(DefCodigoPais.ToString()))
            {
                UltimoErro = "Código zona país de cliente não existe ou inválido (configurações)";
                return false;
            }
            // A byte of 3 becomes "3", and the Preca lookup compares it as a number.
            if (!existePrecario(DefCodigoPrecario.ToString()))
            {
                UltimoErro = "Código preçário de cliente não existe ou inválido (configurações)";
                return false;
            }
            if (!existeVendedor(DefCodigoVendedor))
            {
                UltimoErro = "Código de vendedor não existe ou inválido (configurações)";
                return false;
            }
            // Only document types of class ENC that are not inactive are accepted as the order
            // posting type.
            if (!existeTipoDocumento("ENC", DefTipoLancamento))
            {
                UltimoErro = "Tipo lançamento encomenda não existe ou inválido (configurações)";
                return false;
            }
            // The series must belong to the chosen posting type, be active and have origin 0.
            if (!existeSerieDocumento(DefTipoLancamento, DefSerieNumeracao, "0"))
            {
                UltimoErro = "Série de numeração encomenda não existe ou inválido (configurações)";
                return false;
            }
            // The final-consumer customer is validated whenever a number is set, even when
            // DefConsumidorFinal is false.
            if (DefNumConsumidorFinal>0)
            {
                // A customer whose Inact is not 0 fails here, even when the number exists.
                if (!existeCliente(DefNumConsumidorFinal.ToString()))
                {
                    UltimoErro = "Número de cliente Consumidor Final não existe ou inválido (configurações)";
                    return false;
                }

            }
            // This is the same ZPais lookup as the customer's country, used here for the order's
            // country.
            if (!existeCliZona(DefPaisDocumento.ToString()))
            {
                UltimoErro = "Zona País da encomenda não existe ou inválido (configurações)";
                return false;
            }
            // The warehouse must exist and have EArm = 1, so a warehouse that exists with another
            // EArm value fails.
            if (!existeArmazem(DefCodigoArmazem.ToString()))
            {
                UltimoErro = "Armazém na encomenda não existe ou inválido (configurações)";
                return false;
            }
            // The exemption reason is matched exactly against CMIIva in MotIs.
            if (!existeMotIseIVA(DefMotivoIsencaoIva))
            {
                UltimoErro = "Motivo de isenção do IVA por defeito não existe ou inválido (configurações)";
                return false;
            }
            // An item whose TipVal is 3 fails here, even though it exists in Artig.
            if (!existeArtigo(DefArtigoPortes))
            {
                UltimoErro = "Código de artigo para portes não existe ou inválido (configurações)";
                return false;
            }
            // These optional codes are validated only when given: a non-empty shipping method and
            // a POC account above 0.
            if (!string.IsNullOrEmpty(DefCodigoMeioExpedicaoOpt))
            {
                if (!existeCliMeioExp(DefCodigoMeioExpedicaoOpt))
                {
                    UltimoErro = "Código do meio de expedição não existe ou inválido (configurações)";
                    return false;
                }
            }
            if (DefCodigoPocOpt > 0)
            {
                if (!existeCliPoc(DefCodigoPocOpt.ToString()))
                {
                    UltimoErro = "Código de ligação á contabilidade POC não existe ou inválido (configurações)";
                    return false;
                }
            }

            // Reaching here means every required code exists and each optional one was either
            // absent or found.
            return true;
        }
        // API
        public static bool LoginAPI(string strServer, string strUsername, string strPassword, string strCEmp, short shtAnoP)
        {
            // Starts as false, so any path that neither throws nor reaches the open status reports
            // failure.
            bool mLoginAPI = false;
            UltimoErro = "";

            try
            {
                // The ProgID resolves through COM when available, or else through the fallback in
                // TipoProgID. If neither lookup finds the type, typP1 is null and CreateInstance
                // throws, which the catch reports.
                Type typP1 = TipoProgID("GCOAPI.Coneccao");

                // Each call builds a new connection object and replaces mGcoConnection, which
                // every later query uses.
                mGcoConnection = (GcoAPIInterfaces.Coneccao_1403001)Activator.CreateInstance(typP1);
                // The arguments go by ref as the interface signature demands, so the catch message
                // shows whatever values the variables hold after the call.
                mGcoConnection.Abre(ref strServer, ref strUsername, ref strPassword, ref strCEmp, ref shtAnoP);

                // Abre may return without throwing and still leave the connection closed. Only the
                // sgConnectionOpen status counts as a successful login.
                if (mGcoConnection.Status == GcoAPIInterfaces.eConnectionStatus_1403001.sgConnectionOpen)
                    mLoginAPI = true;
            }
            catch (Exception exLoginAPI)
            {
                // The error text includes server, user, company and year to help trace a failed
                // login. The password is not included.
                UltimoErro = exLoginAPI.Message + "-" + exLoginAPI.Source + " : " + exLoginAPI.HResult + "(" + strServer + ";" + strUsername + ";" + strCEmp + ";" + shtAnoP + ") :: ZaldaLin.Principal.LoginAPI";
            }

            // When Abre returns but the status is not open, the result is false while UltimoErro
            // stays empty, so callers must rely on the return value, not on the message.
            return mLoginAPI;
        }

        /// <summary>
        /// The type behind a COM ProgID. Where there is no COM (.NET on Linux) GetTypeFromProgID
        /// returns null: then the class named by the ProgID in the assembly named by its first part.
        /// </summary>
        public static Type TipoProgID(string vProgID)
        {
            Type tipo = Type.GetTypeFromProgID(vProgID);
            // Example: when "GCOAPI.Coneccao" has no COM type, the lookup becomes
            // Type.GetType("GCOAPI.Coneccao, GCOAPI"). A name without a dot uses itself as the
            // assembly name.
            if (tipo == null)
                tipo = Type.GetType(vProgID + ", " + vProgID.Split('.')[0]);
            // The result is null when both lookups fail, because this GetType overload returns
            // null rather than throwing, so the caller receives that null.
            return tipo;
        }

        /// <summary>
        /// Calling this before LoginAPI, or calling it twice, hits a null connection. The catch
        /// reports that failure as false.
        /// </summary>
        public static bool TerminarAPI()
        {
            bool mTerminarAPI = false;
            UltimoErro = "";

            try
            {
                // The connection is closed through the ADO object held by the API connection.
                mGcoConnection.ConeccaoADOGco.Close();
                // Cleared only after Close succeeds. When Close throws, mGcoConnection keeps its
                // reference.
                mGcoConnection = null;

                mTerminarAPI = true;
            }
            catch (Exception exTerminarAPI)
            {
                UltimoErro = exTerminarAPI.Message + "-" + exTerminarAPI.Source + " : " + exTerminarAPI.HResult + " :: ZaldaLin.Principal.TerminarAPI";
            }

            return mTerminarAPI;
        }

        /// <summary>
        /// Only FormatException is absorbed, mapping to DateTime.MinValue. A null input gives
        /// MinValue through Convert itself. Parsing follows the current culture.
        /// </summary>
        public static DateTime ConvertToDateTime(string value)
        {
            DateTime result;
            try
            {
                // An empty string also throws FormatException here, so it too yields MinValue.
                result = Convert.ToDateTime(value);
            }
            catch (FormatException)
            {
                // MinValue is the value callers can compare against to detect unreadable text.
                result = DateTime.MinValue;
            }
            return result;
        }

        /// <summary>
        /// Unparsable text gives 0, and so does null. An OverflowException, for example
        /// "99999999999", is not caught and propagates to the caller.
        /// </summary>
        public static int ConvertToInt(string value)
        {
            int result;
            try
            {
                // Int32 parsing accepts surrounding spaces and a sign, so " 12 " gives 12 and "-5"
                // gives -5, while "12.5" and "" give 0.
                result = Convert.ToInt32(value);
            }
            catch (FormatException)
            {
                // A parsed zero and a failed parse both give 0, so callers cannot tell "0" from
                // "abc" by the result.
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Doubling single quotes keeps a value inside its SQL string literal. For example, O'Brien
        /// becomes O''Brien. A null value becomes an empty literal.
        /// </summary>
        private static string SqlTexto(string valor)
        {
            // Every text key that this class places between single quotes goes through here.
            return valor == null ? "" : valor.Replace("'", "''");
        }

        /// <summary>
        /// Numeric keys are re-rendered through long parsing. Anything that is not an integer turns
        /// into NULL, and a comparison with NULL is never true, so the lookup simply finds no row.
        /// For example, "12a" becomes NULL, while " 7 " becomes 7.
        /// </summary>
        private static string SqlNumero(string valor)
        {
            long numero;
            // long.TryParse uses the integer style with the current culture. "+7" gives 7 and "-3"
            // gives -3, while "1,000", "7.0" and a number beyond the long range all give NULL.
            return long.TryParse(valor, out numero) ? numero.ToString() : "NULL";
        }

        /// <summary>
        /// These four overloads return the first column of the first row, or the caller's default
        /// when the query fails, returns no rows, or the value cannot be converted. They only clear
        /// UltimoErro in the string version, and they never set it.
        /// </summary>
        public static string SqlReadValue(string SqlQuery, string ValorPorDefeito)
        {
            // A new Recordset is created on each call, and the value is copied out before it is
            // closed.
            Recordset rs1 = new Recordset();

            UltimoErro = "";

            string mSqlReadValue;

            try
            {
                mSqlReadValue = ValorPorDefeito;

                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                // The client cursor is static and read-only, so the rows come back as a snapshot
                // and nothing is written back. The -1 leaves the open options unspecified.
                rs1.Open(SqlQuery, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                // An empty recordset or a DBNull value throws here, and the catch turns that into
                // the default.
                mSqlReadValue = rs1.Fields[0].Value.ToString();
                rs1.Close();
            }
            catch (Exception)
            {
                mSqlReadValue = ValorPorDefeito;
            }

            // Example: a query returning 42 gives "42", and a query returning no rows gives
            // ValorPorDefeito.
            return mSqlReadValue;
        }

        /// <summary>
        /// Unlike the string overload, this one leaves UltimoErro untouched.
        /// </summary>
        public static int SqlReadValue(string SqlQuery, int ValorPorDefeito)
        {
            Recordset rs1 = new Recordset();

            int mSqlReadValue;

            try
            {
                mSqlReadValue = ValorPorDefeito;

                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(SqlQuery, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                // The dynamic field value is converted to int at runtime. A value of another type
                // throws and falls back to the default.
                mSqlReadValue = rs1.Fields[0].Value;
                rs1.Close();
            }
            catch (Exception)
            {
                mSqlReadValue = ValorPorDefeito;
            }

            // Example: a query returning 7 gives 7. NULL, text, or a bigint or decimal value gives
            // ValorPorDefeito, since only implicit conversions to int succeed at runtime.
            return mSqlReadValue;
        }

        public static DateTime SqlReadValue(string SqlQuery, DateTime ValorPorDefeito)
        {
            Recordset rs1 = new Recordset();

            DateTime mSqlReadValue;

            try
            {
                mSqlReadValue = ValorPorDefeito;

                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(SqlQuery, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                // The field must already hold a DateTime. NULL or text falls back to
                // ValorPorDefeito, and UltimoErro is left as it was.
                mSqlReadValue = rs1.Fields[0].Value;
                rs1.Close();
            }
            catch (Exception)
            {
                mSqlReadValue = ValorPorDefeito;
            }

            return mSqlReadValue;
        }

        public static bool SqlReadValue(string SqlQuery, bool ValorPorDefeito)
        {
            Recordset rs1 = new Recordset();

            bool mSqlReadValue;

            try
            {
                mSqlReadValue = ValorPorDefeito;

                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(SqlQuery, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                // A bit column comes back as bool and converts. A numeric 1 or 0 has no implicit
                // conversion to bool, so it yields ValorPorDefeito.
                mSqlReadValue = rs1.Fields[0].Value;
                rs1.Close();
            }
            catch (Exception)
            {
                mSqlReadValue = ValorPorDefeito;
            }

            return mSqlReadValue;
        }

        // Valores
        public static bool existeCliAtividade(string valor)
        {
            // Like the other exists checks, this returns false on no row and on a query error.
            // Only the error case sets UltimoErro. Unlike the others, this one does not clear
            // UltimoErro first.
            Recordset rs1 = new Recordset();
            // The code goes in as a quoted text literal after SqlTexto doubles any single quote.
            string query = "SELECT 1 FROM Activ WHERE (CAct = '" + SqlTexto(valor) + "')";
            bool mExisteCliAtividade = false;

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                // EOF is false when at least one row came back. The row itself is never read, only
                // whether it is there.
                if (!rs1.EOF)
                    mExisteCliAtividade = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeCliAtividade";
            }

            return mExisteCliAtividade;
        }

        public static bool existeCliAreaComercial(string valor)
        {
            Recordset rs1 = new Recordset();
            // configuracoesOk calls this for DefCodigoAreaComercial. Because UltimoErro is cleared
            // first, a true result leaves it empty.
            string query = "SELECT 1 FROM Areas WHERE (CArea = '" + SqlTexto(valor) + "')";
            bool mExisteCliAreaComercial = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteCliAreaComercial = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeCliAreaComercial";
            }

            return mExisteCliAreaComercial;
        }

        public static bool existeCliClassif(string valor)
        {
            Recordset rs1 = new Recordset();
            // Matches CClas in ClasC, and configuracoesOk uses it for the customer classification
            // default.
            string query = "SELECT 1 FROM ClasC WHERE (CClas = '" + SqlTexto(valor) + "')";
            bool mExisteCliClassif = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteCliClassif = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeCliClassif";
            }

            return mExisteCliClassif;
        }

        public static bool existeCliConcelho(string valor)
        {
            Recordset rs1 = new Recordset();
            // The key goes through SqlNumero, so "15" becomes CConc = 15. "abc" becomes CConc =
            // NULL, which returns no row, so the result is false with UltimoErro left empty.
            string query = "SELECT 1 FROM Conce WHERE (CConc = " + SqlNumero(valor) + ")";
            bool mExisteCliConcelho = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteCliConcelho = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeCliConcelho";
            }

            return mExisteCliConcelho;
        }

        public static bool existeCliDistrito(string valor)
        {
            Recordset rs1 = new Recordset();
            // Uses the same numeric pattern against CDist in Distr. configuracoesOk has no
            // district setting and does not call it.
            string query = "SELECT 1 FROM Distr WHERE (CDist = " + SqlNumero(valor) + ")";
            bool mExisteCliDistrito = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteCliDistrito = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeCliDistrito";
            }

            return mExisteCliDistrito;
        }

        public static bool existeCliZona(string valor)
        {
            Recordset rs1 = new Recordset();
            // Looks up CPais in ZPais. configuracoesOk calls it twice, for the customer country
            // and for the order country.
            string query = "SELECT 1 FROM ZPais WHERE (CPais = " + SqlNumero(valor) + ")";
            bool mExisteCliZona = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteCliZona = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeCliZona";
            }

            return mExisteCliZona;
        }

        public static bool existeCliCondPag(string valor)
        {
            Recordset rs1 = new Recordset();
            // Matches CPag in CdPag for the payment condition default.
            string query = "SELECT 1 FROM CdPag WHERE (CPag = '" + SqlTexto(valor) + "')";
            bool mExisteCliCondPag = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteCliCondPag = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeCliCondPag";
            }

            return mExisteCliCondPag;
        }

        public static bool existeCliDeleg(string valor)
        {
            Recordset rs1 = new Recordset();
            // Compares the numeric key with the CDlg column of Deleg.
            string query = "SELECT 1 FROM Deleg WHERE (CDlg = " + SqlNumero(valor) + ")";
            bool mExisteCliDeleg = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteCliDeleg = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeCliDeleg";
            }

            return mExisteCliDeleg;
        }

        public static bool existeCliGrupo(string valor)
        {
            Recordset rs1 = new Recordset();
            // Matches CGrpC in GrpCl by exact text.
            string query = "SELECT 1 FROM GrpCl WHERE (CGrpC = '" + SqlTexto(valor) + "')";
            bool mExisteCliGrupo = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteCliGrupo = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeCliGrupo";
            }

            return mExisteCliGrupo;
        }

        public static bool existeCliIdioma(string valor)
        {
            Recordset rs1 = new Recordset();
            // Matches CIdi in Idiom by exact text.
            string query = "SELECT 1 FROM Idiom WHERE (CIdi = '" + SqlTexto(valor) + "')";
            bool mExisteCliIdioma = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteCliIdioma = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeCliIdioma";
            }

            return mExisteCliIdioma;
        }

        public static bool existeCliMeioExp(string valor)
        {
            Recordset rs1 = new Recordset();
            // Matches CMExp in MeExp. configuracoesOk reaches it only when the optional shipping
            // method is non-empty.
            string query = "SELECT 1 FROM MeExp WHERE (CMExp = '" + SqlTexto(valor) + "')";
            bool mExisteCliMExp = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteCliMExp = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeCliMeioExp";
            }

            return mExisteCliMExp;
        }

        public static bool existeMoeda(string valor)
        {
            Recordset rs1 = new Recordset();
            // Matches CMoe in Moeda by exact text.
            string query = "SELECT 1 FROM Moeda WHERE (CMoe = '" + SqlTexto(valor) + "')";
            bool mExisteMoeda = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteMoeda = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeMoeda";
            }

            return mExisteMoeda;
        }

        /// <summary>
        /// The account number goes through SqlNumero. configuracoesOk passes DefCodigoPocOpt only
        /// when it is above 0.
        /// </summary>
        public static bool existeCliPoc(string valor)
        {
            Recordset rs1 = new Recordset();
            // Only POC accounts with TCon 'C' are accepted.
            string query = "SELECT 1 FROM POCTr WHERE (TCon = 'C') AND (CPOC = " + SqlNumero(valor) + ")";
            bool mExisteCliPoc = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteCliPoc = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeCliPoc";
            }

            return mExisteCliPoc;
        }

        public static bool existePrecario(string valor)
        {
            Recordset rs1 = new Recordset();
            // Price list numbers are compared numerically against CPre in Preca.
            string query = "SELECT 1 FROM Preca WHERE (CPre = " + SqlNumero(valor) + ")";
            bool mExistePrecario = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExistePrecario = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existePrecario";
            }

            return mExistePrecario;
        }

        public static bool existeVendedor(string valor)
        {
            Recordset rs1 = new Recordset();
            // Matches CVen in Vendr by exact text.
            string query = "SELECT 1 FROM Vendr WHERE (CVen = '" + SqlTexto(valor) + "')";
            bool mExisteVendedor = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteVendedor = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeVendedor";
            }

            return mExisteVendedor;
        }

        public static bool existeMotIsencaoIVA(string valor)
        {
            Recordset rs1 = new Recordset();
            // configuracoesOk does not call this method. It uses existeMotIseIVA, which runs the
            // same query.
            string query = "SELECT 1 FROM MotIs WHERE (CMIIva = '" + SqlTexto(valor) + "')";
            bool mExisteMotIse = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteMotIse = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeMotIsencaoIVA";
            }

            return mExisteMotIse;
        }

        /// <summary>
        /// The customer number arrives as text: "120" matches CCli = 120, and a non-number turns
        /// into NULL and finds nothing.
        /// </summary>
        public static bool existeCliente(string valor)
        {
            Recordset rs1 = new Recordset();
            // Only active customers count: Inact must be 0.
            string query = "SELECT 1 FROM Clien WHERE (CCli = " + SqlNumero(valor) + ") AND (Inact = 0)";
            bool mExisteCliente = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteCliente = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeCliente";
            }

            return mExisteCliente;
        }

        public static bool existeClienteNif(string valor)
        {
            // An empty or null tax number returns at once, before UltimoErro is reset, so the
            // field keeps its earlier content.
            if (string.IsNullOrEmpty(valor))
                return false;

            Recordset rs1 = new Recordset();
            // Any number of matching active customers gives true, and the tax number is compared
            // as text.
            string query = "SELECT 1 FROM Clien WHERE (NContrib = '" + SqlTexto(valor) + "') AND (Inact = 0)";
            bool mExisteClienteNif = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteClienteNif = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeClienteNif";
            }

            return mExisteClienteNif;
        }

        /// <summary>
        /// When several active customers share the tax number, only the first row's CCli is
        /// returned. No ORDER BY is given, so which row comes first is not fixed.
        /// </summary>
        public static bool existeClienteNif(string valor, out string vCliente)
        {
            // Assigned first, so the out parameter has a value on every return path, including the
            // empty-input one.
            vCliente = "";

            if (string.IsNullOrEmpty(valor))
                return false;

            Recordset rs1 = new Recordset();
            string query = "SELECT CCli FROM Clien WHERE (NContrib = '" + SqlTexto(valor) + "') AND (Inact = 0)";
            bool mExisteClienteNif = false;
            int vValClien;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                {
                    // The cast assumes CCli reads back as a 32-bit integer. Any other numeric type
                    // throws, which leaves vCliente empty and returns false.
                    vValClien = (int)rs1.Fields[0].Value;
                    // vCliente holds the decimal text of the number, so 120 becomes "120". That
                    // form suits the lookups here that take the customer number as text.
                    vCliente = vValClien.ToString();
                    mExisteClienteNif = true;
                }

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeClienteNif";
            }

            return mExisteClienteNif;
        }

        /// <summary>
        /// True only when the active customer's stored tax number equals vNif exactly. The
        /// comparison is ordinal and case-sensitive, and stray spaces count as a mismatch. A NULL
        /// NContrib throws on the cast and is reported as false.
        /// </summary>
        public static bool ClienteNifOk(string vNif, string vCliente)
        {
            if (string.IsNullOrEmpty(vNif) || string.IsNullOrEmpty(vCliente))
                return false;

            Recordset rs1 = new Recordset();
            // A non-numeric vCliente becomes NULL here, so the method returns false without an
            // error message.
            string query = "SELECT NContrib FROM Clien WHERE (CCli = " + SqlNumero(vCliente) + ") AND (Inact = 0)";
            bool mExisteClientNifOk = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);
                if (!rs1.EOF)
                {
                    string vValTemp = (string)rs1.Fields[0].Value;
                    if (vNif.Equals(vValTemp))
                        mExisteClientNifOk = true;
                }

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.ClienteNifOk";
            }

            return mExisteClientNifOk;
        }

        public static bool existeClienteMail(string valor)
        {
            // Empty input returns false at once and leaves UltimoErro untouched.
            if (string.IsNullOrEmpty(valor))
                return false;

            Recordset rs1 = new Recordset();
            string query = "SELECT 1 FROM Clien WHERE (Email = '" + SqlTexto(valor) + "') AND (Inact = 0)";
            bool mExisteClienteMail = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteClienteMail = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeClienteMail";
            }

            return mExisteClienteMail;
        }

        /// <summary>
        /// Same contract as the tax-number overload: the first matching active customer wins, and
        /// the error tag ends in OUT so the two overloads can be told apart.
        /// </summary>
        public static bool existeClienteMail(string valor, out string vCliente)
        {
            vCliente = "";

            if (string.IsNullOrEmpty(valor))
                return false;

            Recordset rs1 = new Recordset();
            string query = "SELECT CCli FROM Clien WHERE (Email = '" + SqlTexto(valor) + "') AND (Inact = 0)";
            bool mExisteClienteMail = false;
            int vValClien;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                {
                    // This is the same int cast as in the tax-number overload. A CCli stored as
                    // another numeric type throws, and the method returns false with vCliente
                    // empty.
                    vValClien = (int)rs1.Fields[0].Value;
                    vCliente = vValClien.ToString();
                    mExisteClienteMail = true;
                }

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeClienteMail OUT";
            }

            return mExisteClienteMail;
        }

        public static bool existeTipoDocumento(string classe, string valor)
        {
            Recordset rs1 = new Recordset();
            // The class argument comes first in the signature but is the second filter in the
            // query. For example, existeTipoDocumento("ENC", "X") looks for CLan = 'X' AND Cls0 =
            // 'ENC'.
            string query = "SELECT 1 FROM TLanc WHERE (CLan = '" + SqlTexto(valor) + "') AND (Cls0 = '" + SqlTexto(classe) + "') AND (Inact = 0)";
            bool mExisteTipoDocumento = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteTipoDocumento = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeTipoDocumento";
            }

            return mExisteTipoDocumento;
        }

        public static bool existeSerieDocumento(string vTipoDoc, string valor, string SerieOrg)
        {
            Recordset rs1 = new Recordset();
            // SerieOrg is text but is compared numerically through SqlNumero, so "0" becomes
            // Origem = 0 and a non-numeric origin finds nothing. EActiva must also be 1.
            string query = "SELECT 1 FROM Serie WHERE (CLan = '" + SqlTexto(vTipoDoc) + "') AND (CSer = '" + SqlTexto(valor) + "') AND (Origem = " + SqlNumero(SerieOrg) + ") AND (EActiva = 1)";
            bool mExisteSerieDocumento = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteSerieDocumento = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeSerieDocumento";
            }

            return mExisteSerieDocumento;
        }

        public static bool existeCliMorada(string vCliente, string valor)
        {
            Recordset rs1 = new Recordset();
            // The customer number and the address code must both match on the same CliMo row.
            string query = "SELECT 1 FROM CliMo WHERE (CCli = " + SqlNumero(vCliente) + ") AND (CMor = '" + SqlTexto(valor) + "')";
            bool mExisteCliMorada = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteCliMorada = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeCliMorada";
            }

            return mExisteCliMorada;
        }

        public static bool existeProcesso(string valor)
        {
            Recordset rs1 = new Recordset();
            // Matches CProc in Proce by exact text.
            string query = "SELECT 1 FROM Proce WHERE (CProc = '" + SqlTexto(valor) + "')";
            bool mExisteProcesso = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteProcesso = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeProcesso";
            }

            return mExisteProcesso;
        }

        /// <summary>
        /// The warehouse number arrives as text and becomes a numeric literal through SqlNumero.
        /// configuracoesOk passes DefCodigoArmazem.ToString().
        /// </summary>
        public static bool existeArmazem(string valor)
        {
            Recordset rs1 = new Recordset();
            // Only warehouses with EArm = 1 are accepted.
            string query = "SELECT 1 FROM Armaz WHERE (CArm = " + SqlNumero(valor) + ") AND (EArm = 1)";
            bool mExisteArmazem = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteArmazem = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeArmazem";
            }

            return mExisteArmazem;
        }

        /// <summary>
        /// This duplicates existeMotIsencaoIVA but does not clear UltimoErro first, so a stale
        /// message can survive a success.
        /// </summary>
        public static bool existeMotIseIVA(string valor)
        {
            Recordset rs1 = new Recordset();
            // configuracoesOk uses this variant for the VAT exemption reason. Its error tag has no
            // namespace, unlike the other methods.
            string query = "SELECT 1 FROM MotIs WHERE (CMIIva = '" + SqlTexto(valor) + "')";
            bool mExisteMotIse = false;

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteMotIse = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: Principal.existeMotIseIVA";
            }

            return mExisteMotIse;
        }

        /// <summary>
        /// The order number is an int and is concatenated directly, so it needs no quoting.
        /// </summary>
        public static bool existeEncomenda(string vTipoLanc, string vSerieDoc, int vNumeroDoc)
        {
            Recordset rs1 = new Recordset();
            // Looks for an order header in EncCB by type, series and number together, so an order
            // with the same number under another series does not count.
            string query = "SELECT 1 FROM EncCB WHERE (CLan = '" + SqlTexto(vTipoLanc) + "') AND (CSer = '" + SqlTexto(vSerieDoc) + "')" +
                            "  AND (NReg = " + vNumeroDoc + ")";
            bool mExisteDocumento = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteDocumento = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeEncomenda";
            }

            return mExisteDocumento;
        }

        public static bool existeEncomenda(string vTipoLanc, string vSerieDoc, string vRef)
        {
            Recordset rs1 = new Recordset();
            // This overload matches on the VRef reference text instead of the number. Both
            // overloads use the same error tag, so UltimoErro does not show which one failed.
            string query = "SELECT 1 FROM EncCB WHERE (CLan = '" + SqlTexto(vTipoLanc) + "') AND (CSer = '" + SqlTexto(vSerieDoc) + "')" +
                            "  AND (VRef = '" + SqlTexto(vRef) + "')";
            bool mExisteDocumento = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteDocumento = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeEncomenda";
            }

            return mExisteDocumento;
        }

        public static bool existeArtigo(string vArtigo)
        {
            Recordset rs1 = new Recordset();
            // Items with TipVal 3 are treated as not existing.
            string query = "SELECT 1 FROM Artig WHERE (CArt = '" + SqlTexto(vArtigo) + "') AND (TipVal<>3)";
            bool mExisteArtigo = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mExisteArtigo = true;

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeArtigo";
            }

            return mExisteArtigo;
        }

        /// <summary>
        /// The return value is the TemLotEnc column, not a plain success flag. For an unknown item,
        /// or when a read fails, the return value is false and the outs keep their zero defaults.
        /// The casts expect TemLot, CGreV and CGreH to come back as byte and the two flags as bool.
        /// Any other stored type throws, and the catch only records the message in UltimoErro.
        /// </summary>
        public static bool ArtigoComLotes(string vArtigo, out byte vTemLot, out bool vTemLotTab, out short vCGreV, out short vCGreH)
        {
            Recordset rs1 = new Recordset();
            // The field indexes read below follow this column order: 0 TemLot, 1 TemLotEnc, 2
            // TemLotTab, 3 CGreV, 4 CGreH.
            string query = "SELECT TemLot, TemLotEnc, TemLotTab, CGreV, CGreH FROM Artig WHERE (CArt = '" + SqlTexto(vArtigo) + "')";
            bool mRetorno = false;

            UltimoErro = "";
            // The outs are set before the query, so they hold defined zero values on every path,
            // as out parameters must.
            vTemLot = 0;
            vTemLotTab = false;
            vCGreV = 0;
            vCGreH = 0;

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                {
                    // The fields are read one by one. If a later cast throws, the outs already
                    // read keep their database values and the rest stay zero.
                    vTemLot = (byte)rs1.Fields[0].Value;
                    vTemLotTab = (bool)rs1.Fields[2].Value;
                    // Field 1 (TemLotEnc) is deliberately read into the return value, while field
                    // 2 goes to vTemLotTab. Keep the column order in the SELECT in step with these
                    // indexes.
                    mRetorno = (bool)rs1.Fields[1].Value;
                    // The value is unboxed as a byte and then widened to short, so a stored 4
                    // comes out as 4.
                    vCGreV = (byte)rs1.Fields[3].Value;
                    vCGreH = (byte)rs1.Fields[4].Value;
                }

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.ArtigoComLotes";
            }

            return mRetorno;
        }
		
		/// <summary>
		/// This returns the lot recorded for the item at the given grid position (PosV, PosH). When
		/// none exists, it creates one named after the position descriptions and returns that name.
		/// When the lookup and the insert both fail, it returns an empty string. A null description
		/// throws here, because Length is read before any null check.
		/// </summary>
		public static string LoteArtCoresTam(string vArtigo, short vPosV, short vPosH, string vPosVDescr, string vPosHDescr)
        {
            Recordset rs1 = new Recordset();
            // The position values are shorts and are concatenated directly as numbers.
            string query = "SELECT CLot FROM ArLot WHERE (CArt = '" + SqlTexto(vArtigo) + "') AND (PosV = " + vPosV + ") AND (PosH = " + vPosH + ")";
            string mRetorno = "";

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                {
                    // A DBNull CLot makes this cast throw. The catch then leaves mRetorno empty,
                    // so a new lot is created below.
                    mRetorno = (string)rs1.Fields[0].Value;
                }

                rs1.Close();
            }
            catch (Exception e)
            {
                // The lookup's error text still carries the ArtigoComLotes tag. A failed lookup
                // does not stop the method: it falls through and tries to create the lot.
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.ArtigoComLotes";
            }

            // This branch runs when no lot was found, when the lookup failed, or when the stored
            // lot code was empty.
            if (string.IsNullOrEmpty(mRetorno))
            {
                string vTemp1 = "";
                // A lot code is built from the two descriptions joined by "-". When their lengths
                // add up to more than 13, each part is cut to 7 characters, so the result is at
                // most 15. Example: "Vermelho" (8) and "XXL-Largo" (9) add up to 17, so the code
                // becomes "Vermelh-XXL-Lar". At 13 or less they are joined in full, which is also
                // at most 14 characters.
                if (vPosVDescr.Length + vPosHDescr.Length > 13)
                {
                    if (vPosVDescr.Length > 7)
                        vTemp1 = vPosVDescr.Substring(0, 7);
                    else
                        vTemp1 = vPosVDescr;

                    if (vPosHDescr.Length > 7)
                        vTemp1 = vTemp1 + "-" + vPosHDescr.Substring(0, 7);
                    else
                        vTemp1 = vTemp1 + "-" + vPosHDescr;
                }
                else
                {
                    // Example: "Azul" and "M" have a total length of 5, so the lot code is
                    // "Azul-M", inserted with the given PosV and PosH.
                    vTemp1 = vPosVDescr + "-" + vPosHDescr;
                }

                // vTemp1 always holds at least the "-" separator at this point, so this check
                // never skips the insert. When both descriptions are empty, the lot code is just
                // "-".
                if (!string.IsNullOrEmpty(vTemp1))
                {
                    // A newly inserted lot is returned only when the insert succeeded. Otherwise
                    // the method returns an empty string and UltimoErro holds the insert's
                    // message.
                    bool vTemB = criarLoteTab(vArtigo, vTemp1, vPosV, vPosH);
                    if (vTemB)
                        mRetorno = vTemp1;
                }
            }

            return mRetorno;
        }

        /// <summary>
        /// This inserts one row into ArLot for the item and lot, dated with today's local date in
        /// yyyy-MM-dd form, and uses the lot code as its description too. The return value is true
        /// only when Execute does not throw. A duplicate key or a missing item surfaces as false,
        /// with the message in UltimoErro.
        /// </summary>
        private static bool criarLoteTab(string vArtigo, string vLote, short vPosV, short vPosH)
        {
            Recordset rs1 = new Recordset();
            // The date is sent as text in the ISO yyyy-MM-dd form, so the server does not depend
            // on the client culture to read it.
            string vData = DateTime.Now.ToString("yyyy-MM-dd");
            // ROWLOCK asks SQL Server to take row-level locks for the insert. The lot code and the
            // description get the same escaped text.
            string query = "INSERT INTO dbo.ArLot WITH (ROWLOCK)  (CArt, CLot, Descr, Data, PosV, PosH)" +
                            "  VALUES ('" + SqlTexto(vArtigo) + "', '" + SqlTexto(vLote) + "', '" + SqlTexto(vLote) + "', '" + vData + "' , " + vPosV + ", " + vPosH + ")";
            bool mRetorno = false;

            UltimoErro = "";

            try
            {
                // The command runs on the same ADO connection as the lookups. Type.Missing passes
                // no parameters, and nRegA receives the affected-record count.
                ADODB.Command cmdExec = new Command();
                cmdExec.CommandType = CommandTypeEnum.adCmdText;
                cmdExec.ActiveConnection = mGcoConnection.ConeccaoADOGco;
                cmdExec.CommandText = query;
                object pmrParametro = Type.Missing;
                object nRegA;
                // A true result only means Execute returned without an exception. The
                // affected-record count in nRegA is not checked.
                cmdExec.Execute(out nRegA, ref pmrParametro, Convert.ToInt32(ADODB.CommandTypeEnum.adCmdText));
                mRetorno = true;
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeLoteTab";
            }

            return mRetorno;
        }

        /// <summary>
        /// Despite the name, this also creates the lot at grid position 0/0 when it is missing.
        /// True means the lot existed or was just inserted.
        /// </summary>
        public static bool existeLoteTab(string vArtigo, string vLote)
        {
            Recordset rs1 = new Recordset();
            string query = "SELECT 1 FROM ArLot WHERE (CArt = '" + SqlTexto(vArtigo) + "') AND (CLot = '" + SqlTexto(vLote) + "')";
            bool mRetorno = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                    mRetorno = true;

                rs1.Close();

                // The insert resets UltimoErro itself, so after a failed insert the message left
                // behind is the one from the insert.
                if (!mRetorno)
                    mRetorno = criarLoteTab(vArtigo, vLote,0,0);
            }
            catch (Exception e)
            {
                // When the SELECT itself throws, the insert is never tried and the result stays
                // false.
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.existeLoteTab";
            }

            return mRetorno;
        }

        /// <summary>
        /// The outs start from the configured defaults, so callers get usable values even when the
        /// customer is unknown or the read fails. Unlike the other customer lookups, this one does
        /// not filter out inactive customers.
        /// </summary>
        public static bool dadosCliente(string vCodCliente, out string vCArea, out string vCVen, out string vCPag, out string vCMExp)
        {
            // The outs get the defaults before any check, so even the empty-code return hands back
            // the configured values.
            vCArea = DefCodigoAreaComercial;
            vCVen = DefCodigoVendedor;
            vCPag = DefCodigoCondicaoPagamento;
            vCMExp = DefCodigoMeioExpedicaoOpt;

            // An empty code returns false before UltimoErro is reset.
            if (string.IsNullOrEmpty(vCodCliente))
                return false;

            Recordset rs1 = new Recordset();
            // The customer number passes through SqlNumero. A non-numeric code yields no row, so
            // the method returns false with UltimoErro empty and the outs still at the defaults.
            string query = "SELECT CArea, CVen, CPag, CMExp FROM Clien WHERE (CCli = " + SqlNumero(vCodCliente) + ")";
            bool mDadosOk = false;

            UltimoErro = "";

            try
            {
                rs1.CursorLocation = CursorLocationEnum.adUseClient;
                rs1.Open(query, mGcoConnection.ConeccaoADOGco, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);

                if (!rs1.EOF)
                {
                    // A NULL column comes back as DBNull, and the string cast then throws. The
                    // catch records the error, but any outs already assigned keep the database
                    // values, while the rest keep the defaults.
                    vCArea = (string)rs1.Fields[0].Value;
                    vCVen = (string)rs1.Fields[1].Value;
                    vCPag = (string)rs1.Fields[2].Value;
                    vCMExp = (string)rs1.Fields[3].Value;

                    // Set only after all four fields were read, so a cast failure partway through
                    // returns false.
                    mDadosOk = true;
                }

                rs1.Close();
            }
            catch (Exception e)
            {
                UltimoErro = e.Message + "-" + e.Source + " : " + e.HResult + "(" + query + ") :: ZaldaLin.Principal.dadosCliente";
            }

            return mDadosOk;
        }

    }

    
}
