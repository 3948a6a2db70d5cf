/*
 * Collects a customer record for the ERP through setters that cut text or refuse values, silently
 * keeping the old value when a check fails. Many code setters also ask Principal whether the code
 * exists. The constructor creates the GCOAPI.Cliente object through its ProgID, connects it and
 * calls iniPropriedades. podeGuardar checks required fields and duplicates, fills empty codes with
 * Principal defaults, and derives the NIB parts, credit situation and VAT flags. It marks the
 * record as validated only when it returns 1. Guardar needs that mark, copies the fields to the
 * API object after InserirNovo, and calls Gravar.
 */
using GcoAPIInterfaces;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Net.Mail;
using System.Globalization;

namespace ZaldaLin
{
    public class ClienteGco
    {
        /// <summary>
        /// Only the constructor sets this to empty; iniPropriedades leaves it alone, so after a
        /// reset it can still hold an earlier record's message. podeGuardar writes it on most
        /// failures, but not when the customer code is empty.
        /// </summary>
        public string UltimoErro { get; set; }

        private string mAnotacoesParaDocumentosVenda;
        public string AnotacoesParaDocumentosVenda
        {
            get { return mAnotacoesParaDocumentosVenda; }
            set
            {
                // Longer text is cut rather than refused: a 450-character value keeps its first
                // 400 characters.
                if (value.Length > 400)
                    mAnotacoesParaDocumentosVenda = value.Substring(0, 400);
                else
                    mAnotacoesParaDocumentosVenda = value;
            }
        }
        private string mCodigoActividade;
        public string CodigoActividade
        {
            get { return mCodigoActividade; }
            set
            {
                // Null or empty is ignored, so the field keeps its current value; podeGuardar
                // later replaces an empty one with Principal.DefCodigoActividade.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // A value is kept only when it has at most 5 characters and Principal confirms the
                // code exists. Otherwise the setter returns without raising an error and without
                // touching UltimoErro.
                if (value.Length < 6)
                    if (Principal.existeCliAtividade(value))
                        mCodigoActividade = value;
            }
        }
        private string mCodigoAreaComercial;
        public string CodigoAreaComercial
        {
            get { return mCodigoAreaComercial; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // Same rule as CodigoActividade with a limit of 8 characters; an unknown or longer
                // code leaves the field unchanged.
                if (value.Length < 9)
                    if (Principal.existeCliAreaComercial(value))
                        mCodigoAreaComercial = value;
            }
        }
        private string mCodigoClassificacaoCliente;
        public string CodigoClassificacaoCliente
        {
            get { return mCodigoClassificacaoCliente; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // At most 5 characters and known to Principal.existeCliClassif; anything else is
                // dropped without notice.
                if (value.Length < 6)
                    if (Principal.existeCliClassif(value))
                        mCodigoClassificacaoCliente = value;
            }
        }
        private string mCodigoCliente;
        public string CodigoCliente
        {
            get { return mCodigoCliente; }
            set
            {
                // Codes of more than 10 characters are dropped without notice. podeGuardar later
                // requires the stored code to parse as an Int32.
                if (value.Length < 11)
                    mCodigoCliente = value;
            }
        }
        private short mCodigoConcelho;
        public short CodigoConcelho
        {
            get { return mCodigoConcelho; }
            set
            {
                // Zero and negative numbers are ignored. A positive number is looked up as its
                // decimal text, so 12 is checked as "12".
                if (value > 0)
                    if (Principal.existeCliConcelho(value.ToString()))
                        mCodigoConcelho = value;
            }
        }
        private string mCodigoCondicaoPagamento;
        public string CodigoCondicaoPagamento
        {
            get { return mCodigoCondicaoPagamento; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // At most 6 characters and known to Principal.existeCliCondPag; an empty value
                // leaves it empty, and podeGuardar then uses the default.
                if (value.Length < 7)
                    if (Principal.existeCliCondPag(value))
                        mCodigoCondicaoPagamento = value;
            }
        }
        private short mCodigoDelegacao;
        public short CodigoDelegacao
        {
            get { return mCodigoDelegacao; }
            set
            {
                // As with the municipality code, only a positive number that Principal recognises
                // replaces the stored value.
                if (value > 0)
                    if (Principal.existeCliDeleg(value.ToString()))
                        mCodigoDelegacao = value;
            }
        }
        private string mCodigoDescontoLinha;
        public string CodigoDescontoLinha
        {
            get { return mCodigoDescontoLinha; }
            set
            {
                // Accepts one to six digits only. An empty string fails the pattern, and Guardar
                // skips this field while it stays empty.
                if (value.Length < 7)
                    if (Regex.IsMatch(value, "^[0-9]+$"))
                        mCodigoDescontoLinha = value;
            }
        }
        private string mCodigoGrupoCliente;
        public string CodigoGrupoCliente
        {
            get { return mCodigoGrupoCliente; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // At most 8 characters and a group known to Principal; otherwise the field is
                // unchanged.
                if (value.Length < 9)
                    if (Principal.existeCliGrupo(value))
                        mCodigoGrupoCliente = value;
            }
        }
        private string mCodigoIdioma;
        public string CodigoIdioma
        {
            get { return mCodigoIdioma; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // At most 8 characters and a language code known to Principal; otherwise the field
                // is unchanged.
                if (value.Length < 9)
                    if (Principal.existeCliIdioma(value))
                        mCodigoIdioma = value;
            }
        }
        private string mCodigoMeioExpedicao;
        public string CodigoMeioExpedicao
        {
            get { return mCodigoMeioExpedicao; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // Allows up to 20 characters, the widest code limit among these setters, and the
                // code must be known to Principal.existeCliMeioExp.
                if (value.Length < 21)
                    if (Principal.existeCliMeioExp(value))
                        mCodigoMeioExpedicao = value;
            }
        }
        private string mCodigoMoeda;
        public string CodigoMoeda
        {
            get { return mCodigoMoeda; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // At most 5 characters and a currency known to Principal.existeMoeda.
                if (value.Length < 6)
                    if (Principal.existeMoeda(value))
                        mCodigoMoeda = value;
            }
        }
        private short mCodigoPais;
        public short CodigoPais
        {
            get { return mCodigoPais; }
            set
            {
                // Checked with Principal.existeCliZona. podeGuardar also uses this number: below
                // 500, a NIF starting with 5 sets mSujeitoPassivoIva to 1.
                if (value > 0)
                    if (Principal.existeCliZona(value.ToString()))
                        mCodigoPais = value;
            }
        }
        private int mCodigoPoc;
        public int CodigoPoc
        {
            get { return mCodigoPoc; }
            set
            {
                // Zero means unset: podeGuardar fills it from Principal.DefCodigoPocOpt, and
                // Guardar writes it only when it is positive.
                if (value > 0)
                    if (Principal.existeCliPoc(value.ToString()))
                        mCodigoPoc = value;
            }
        }
        /// <summary>
        /// When both parts are non-empty, podeGuardar joins them with one space into the postal
        /// code, so "A" and "B" become "A B". It also uses the second part as the locality if none
        /// was given.
        /// </summary>
        public string CodigoPostalNum { get; set; }
        public string CodigoPostalLoc { get; set; }
        private string mCodigoPostal;
        public string CodigoPostal
        {
            get { return mCodigoPostal; }
            set
            {
                // Values of up to 40 characters are kept as given, and longer ones are cut to
                // their first 40 characters.
                if (value.Length < 41)
                    mCodigoPostal = value;
                else
                    mCodigoPostal = value.Substring(0, 40);
            }
        }
        private byte mCodigoPrecario;
        public byte CodigoPrecario
        {
            get { return mCodigoPrecario; }
            set
            {
                // A byte, so only 1 to 255 can pass; 0 stays the unset marker that podeGuardar
                // replaces with Principal.DefCodigoPrecario.
                if (value > 0)
                    if (Principal.existePrecario(value.ToString()))
                        mCodigoPrecario = value;
            }
        }
        private string mCodigoVendedor;
        public string CodigoVendedor
        {
            get { return mCodigoVendedor; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // At most 15 characters and a seller known to Principal.existeVendedor.
                if (value.Length < 16)
                    if (Principal.existeVendedor(value))
                        mCodigoVendedor = value;
            }
        }
        /// <summary>
        /// Stored as a fraction. The Perc properties below read and write the same fields scaled by
        /// 100.
        /// </summary>
        private double mDescontoCabecalhoFactura;
        public double DescontoCabecalhoFactura
        {
            get { return mDescontoCabecalhoFactura; }
            set
            {
                mDescontoCabecalhoFactura = value;
            }
        }
        private double mDescontoCabecalhoVendaDinheiro;
        public double DescontoCabecalhoVendaDinheiro
        {
            get { return mDescontoCabecalhoVendaDinheiro; }
            set
            {
                mDescontoCabecalhoVendaDinheiro = value;
            }
        }
        public double DescontoCabecalhoFacturaPerc
        {
            get { return mDescontoCabecalhoFactura * 100; }
            set
            {
                // Reset first so that a zero or negative percentage leaves no discount. Setting
                // 12.5 stores 0.125 and the getter gives back 12.5, while setting -3 stores 0.
                mDescontoCabecalhoFactura = 0;
                if (value > 0)
                    mDescontoCabecalhoFactura = value / 100;
            }
        }
        public double DescontoCabecalhoVendaDinheiroPerc
        {
            get { return mDescontoCabecalhoVendaDinheiro * 100; }
            set
            {
                mDescontoCabecalhoVendaDinheiro = 0;
                if (value > 0)
                    mDescontoCabecalhoVendaDinheiro = value / 100;
            }
        }
        /// <summary>
        /// The byte flags hold 0 for false, 1 for true and 2 for not set, which iniPropriedades
        /// puts there. The setters accept any byte, and Guardar writes a flag only when it is below
        /// 2.
        /// </summary>
        private byte mEIsentoEcoTaxas;
        public byte EIsentoEcoTaxas
        {
            get { return mEIsentoEcoTaxas; }
            set
            {
                mEIsentoEcoTaxas = value;
            }
        }
        private byte mEIsentoIva;
        public byte EIsentoIva
        {
            get { return mEIsentoIva; }
            set
            {
                mEIsentoIva = value;
            }
        }
        private byte mTemActividadeIvaTxRed;
        public byte TemActividadeIvaTxRed
        {
            get { return mTemActividadeIvaTxRed; }
            set
            {
                mTemActividadeIvaTxRed = value;
            }
        }
        private string mEMail;
        public string EMail
        {
            get { return mEMail; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // At most 60 characters and accepted by mailValido. podeGuardar later refuses the
                // record if Principal already has a customer with this e-mail.
                if (value.Length < 61)
                    if (mailValido(value))
                        mEMail = value;
            }
        }
        private byte mEmiteAvisosVencimento;
        public byte EmiteAvisosVencimento
        {
            get { return mEmiteAvisosVencimento; }
            set
            {
                mEmiteAvisosVencimento = value;
            }
        }
        private byte mEPotencialCliente;
        public byte EPotencialCliente
        {
            get { return mEPotencialCliente; }
            set
            {
                mEPotencialCliente = value;
            }
        }
        private byte mESujeitoPassivoIva;
        public byte ESujeitoPassivoIva
        {
            get { return mESujeitoPassivoIva; }
            set
            {
                mESujeitoPassivoIva = value;
            }
        }
        private string mFax;
        public string Fax
        {
            get { return mFax; }
            set
            {
                // Values of up to 15 characters are kept; longer ones are dropped, not cut.
                if (value.Length < 16)
                    mFax = value;
            }
        }
        private string mIBAN;
        public string IBAN
        {
            get { return mIBAN; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // Up to 34 characters. The pattern is anchored only at the start, so it tests just
                // the first character for an uppercase letter or a digit.
                if (value.Length < 35)
                {
                    if (Regex.IsMatch(value, "^[A-Z0-9]"))
                        mIBAN = value;
                }
            }
        }
        private byte mInactivo;
        public byte Inactivo
        {
            get { return mInactivo; }
            set
            {
                mInactivo = value;
            }
        }
        private string mLocalidade;
        public string Localidade
        {
            get { return mLocalidade; }
            set
            {
                if (value.Length < 41)
                    mLocalidade = value;
                else
                    mLocalidade = value.Substring(0, 40);
            }
        }
        private decimal mMaximoContaCorrente;
        /// <summary>
        /// Each limit accepts only positive amounts, so only iniPropriedades can set it back to
        /// zero. podeGuardar reads the four limits to choose the credit situation.
        /// </summary>
        public decimal MaximoContaCorrente
        {
            get { return mMaximoContaCorrente; }
            set
            {
                if (value > 0)
                    mMaximoContaCorrente = value;
            }
        }
        private short mMaximoDiasAtraso;
        public short MaximoDiasAtraso
        {
            get { return mMaximoDiasAtraso; }
            set
            {
                if (value > 0)
                    mMaximoDiasAtraso = value;
            }
        }
        private decimal mMaximoSaldo;
        public decimal MaximoSaldo
        {
            get { return mMaximoSaldo; }
            set
            {
                if (value > 0)
                    mMaximoSaldo = value;
            }
        }
        private decimal mMaximoTotalDocumento;
        public decimal MaximoTotalDocumento
        {
            get { return mMaximoTotalDocumento; }
            set
            {
                if (value > 0)
                    mMaximoTotalDocumento = value;
            }
        }
        private string mMorada;
        public string Morada
        {
            get { return mMorada; }
            set
            {
                // The address is cut to 100 characters, unlike the 60 allowed for the name.
                if (value.Length < 101)
                    mMorada = value;
                else
                    mMorada = value.Substring(0, 100);
            }
        }
        private string mMotivoIsencaoIva;
        public string MotivoIsencaoIva
        {
            get { return mMotivoIsencaoIva; }
            set
            {
                // Up to 3 characters known to Principal.existeMotIsencaoIVA. A stored non-empty
                // reason makes podeGuardar set the VAT exemption flag to 1.
                if (value.Length < 4)
                    if (Principal.existeMotIsencaoIVA(value))
                        mMotivoIsencaoIva = value;
            }
        }
        private string mNIBBalcao;
        public string NIBBalcao
        {
            get { return mNIBBalcao; }
            set
            {
                // Each NIB part accepts a digit string up to its own length: 4 for bank and
                // branch, 11 for the account and 2 for the check digits.
                if (value.Length < 5)
                    if (Regex.IsMatch(value, "^[0-9]+$"))
                        mNIBBalcao = value;
            }
        }
        private string mNIBBanco;
        public string NIBBanco
        {
            get { return mNIBBanco; }
            set
            {
                if (value.Length < 5)
                    if (Regex.IsMatch(value, "^[0-9]+$"))
                        mNIBBanco = value;
            }
        }
        private string mNIBCheckDigito;
        public string NIBCheckDigito
        {
            get { return mNIBCheckDigito; }
            set
            {
                if (value.Length < 3)
                    if (Regex.IsMatch(value, "^[0-9]+$"))
                        mNIBCheckDigito = value;
            }
        }
        private string mNIBConta;
        public string NIBConta
        {
            get { return mNIBConta; }
            set
            {
                if (value.Length < 12)
                    if (Regex.IsMatch(value, "^[0-9]+$"))
                        mNIBConta = value;
            }
        }
        public string NIB
        {
            // Joins the parts in bank, branch, account, check order. Unset parts are empty, so the
            // result can be shorter than 21 characters.
            get { return mNIBBanco + mNIBBalcao + mNIBConta + mNIBCheckDigito; }
            set
            {
                // Only a string of exactly 21 digits is split. It fills all four parts at once:
                // digits 0-3 for the bank, 4-7 for the branch, 8-18 for the account and 19-20 for
                // the check digits.
                if (value.Length == 21)
                    if (Regex.IsMatch(value, "^[0-9]+$"))
                    {
                        mNIBBanco = value.Substring(0, 4);
                        mNIBBalcao = value.Substring(4, 4);
                        mNIBConta = value.Substring(8, 11);
                        mNIBCheckDigito = value.Substring(19, 2);
                    }
            }
        }
        private string mNome;
        public string Nome
        {
            get { return mNome; }
            set
            {
                // Cut to 60 characters: a 75-character name keeps its first 60.
                if (value.Length < 61)
                    mNome = value;
                else
                    mNome = value.Substring(0, 60);
            }
        }
        private string mNumeroContribuinte;
        public string NumeroContribuinte
        {
            get { return mNumeroContribuinte; }
            set
            {
                // Kept as given up to 15 characters. podeGuardar looks it up for duplicates and
                // reads its first character to decide the VAT taxable flag.
                if (value.Length < 16)
                    mNumeroContribuinte = value;
            }
        }
        private string mObservacoes;
        public string Observacoes
        {
            get { return mObservacoes; }
            set
            {
                // Cut to 60 characters like the name.
                if (value.Length < 61)
                    mObservacoes = value;
                else
                    mObservacoes = value.Substring(0, 60);
            }
        }
        private byte mPermiteEncomendasDoutraDelegacao;
        public byte PermiteEncomendasDoutraDelegacao
        {
            get { return mPermiteEncomendasDoutraDelegacao; }
            set
            {
                mPermiteEncomendasDoutraDelegacao = value;
            }
        }
        private byte mPermiteMovimentosDoutrasAreasComerciais;
        public byte PermiteMovimentosDoutrasAreasComerciais
        {
            get { return mPermiteMovimentosDoutrasAreasComerciais; }
            set
            {
                mPermiteMovimentosDoutrasAreasComerciais = value;
            }
        }
        private byte mPermiteRecebimentosDoutraDelegacao;
        public byte PermiteRecebimentosDoutraDelegacao
        {
            get { return mPermiteRecebimentosDoutraDelegacao; }
            set
            {
                mPermiteRecebimentosDoutraDelegacao = value;
            }
        }
        private byte mPermiteVendasDoutraDelegacao;
        public byte PermiteVendasDoutraDelegacao
        {
            get { return mPermiteVendasDoutraDelegacao; }
            set
            {
                mPermiteVendasDoutraDelegacao = value;
            }
        }
        private byte mSituacaoCredito;
        public byte SituacaoCredito
        {
            get { return mSituacaoCredito; }
            set
            {
                // Only 0 to 4 are kept, the range of the switch in Guardar. podeGuardar overwrites
                // this with 1 or 2 on every successful run.
                if (value < 5)
                    mSituacaoCredito = value;
            }
        }
        private byte mSujeitoPassivoIva;
        public byte SujeitoPassivoIva
        {
            get { return mSujeitoPassivoIva; }
            set
            {
                mSujeitoPassivoIva = value;
            }
        }
        private string mTelefone;
        public string Telefone
        {
            get { return mTelefone; }
            set
            {
                if (value.Length < 16)
                    mTelefone = value;
            }
        }
        /// <summary>
        /// Set only by podeGuardar when it returns 1, and cleared by iniPropriedades. Guardar
        /// returns 2 without saving while it is false.
        /// </summary>
        private bool mValidado;
        /// <summary>
        /// When true, Guardar does not write the customer code, leaving whatever the API object
        /// holds after InserirNovo.
        /// </summary>
        private bool ClienteNumSeq = false;
        /// <summary>
        /// One API object serves every save made through this instance; each Guardar starts a new
        /// record on it with InserirNovo.
        /// </summary>
        private Cliente_1503003 ClienteApi = null;

        public ClienteGco(bool vNumSeq)
        {
            mValidado = false;
            UltimoErro = "";
            ClienteNumSeq = vNumSeq;

            // Resolves the COM type from its ProgID and creates it late-bound. The cast requires
            // the object to implement Cliente_1503003, and the connection is taken from whatever
            // Principal.mGcoConnection holds at this moment.
            Type Tipo = Principal.TipoProgID("GCOAPI.Cliente");
            ClienteApi = (Cliente_1503003)Activator.CreateInstance(Tipo);
            ClienteApi.Coneccao = Principal.mGcoConnection;

            iniPropriedades();
        }
        /// <summary>
        /// Puts every backing field back to its default and clears mValidado so the instance can be
        /// reused for another customer. It writes the fields directly, so no setter checks or
        /// Principal lookups run. Numeric codes start at 0 and text at empty, which podeGuardar
        /// reads as "use the default".
        /// </summary>
        public void iniPropriedades()
        {
            mValidado = false;
            mAnotacoesParaDocumentosVenda = "";
            mCodigoActividade = "";
            mCodigoAreaComercial = "";
            mCodigoClassificacaoCliente = "";
            mCodigoCliente = "";
            mCodigoConcelho = 0;
            mCodigoCondicaoPagamento = "";
            mCodigoDelegacao = 0;
            mCodigoDescontoLinha = "";
            mCodigoGrupoCliente = "";
            mCodigoIdioma = "";
            mCodigoMeioExpedicao = "";
            mCodigoMoeda = "";
            mCodigoPais = 0;
            mCodigoPoc = 0;
            // Starts non-empty, so the postal-code requirement in podeGuardar is met unless a
            // caller sets an empty string.
            mCodigoPostal = "0000-000";
            mCodigoPrecario = 0;
            mCodigoVendedor = "";
            mDescontoCabecalhoFactura = 0;
            mDescontoCabecalhoVendaDinheiro = 0;
            mEIsentoEcoTaxas = 2;
            mEIsentoIva = 2;
            mTemActividadeIvaTxRed = 2;
            mEMail = "";
            mEmiteAvisosVencimento = 2;
            mEPotencialCliente = 2;
            mESujeitoPassivoIva = 2;
            mFax = "";
            mIBAN = "";
            mInactivo = 2;
            mLocalidade = "";
            mMaximoContaCorrente = 0;
            mMaximoDiasAtraso = 0;
            mMaximoSaldo = 0;
            mMaximoTotalDocumento = 0;
            mMorada = "";
            mMotivoIsencaoIva = "";
            mNIBBalcao = "";
            mNIBBanco = "";
            mNIBCheckDigito = "";
            mNIBConta = "";
            mNome = "";
            mNumeroContribuinte = "";
            mObservacoes = "";
            mPermiteEncomendasDoutraDelegacao = 2;
            mPermiteMovimentosDoutrasAreasComerciais = 2;
            mPermiteRecebimentosDoutraDelegacao = 2;
            mPermiteVendasDoutraDelegacao = 2;
            mSituacaoCredito = 0;
            mSujeitoPassivoIva = 2;
            mTelefone = "";
        }

        /// <summary>
        /// Relies on the MailAddress constructor throwing FormatException for a badly formed
        /// address; other exception types are not caught. The EMail setter never passes null or
        /// empty here.
        /// </summary>
        static bool mailValido(string emailaddress)
        {
            try
            {
                MailAddress m = new MailAddress(emailaddress);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
        /// <summary>
        /// Mod-97 test for an IBAN. The first four characters move to the end, each letter becomes
        /// its code minus 55 (A is 10, B is 11) and each digit stays as it is. The resulting digit
        /// string is reduced mod 97, and the IBAN passes when the remainder is 1.
        /// </summary>
        private static bool validarIBAN(string bankAccount)
        {
            bankAccount = bankAccount.ToUpper();
            if (string.IsNullOrEmpty(bankAccount))
                return false;

            if (!Regex.IsMatch(bankAccount, "^[A-Z0-9]"))
                return false;

            // Spaces are removed only after the pattern test, so a value beginning with a space is
            // refused.
            bankAccount = bankAccount.Replace(" ", string.Empty);
            string bank =
                bankAccount.Substring(4, bankAccount.Length - 4) + bankAccount.Substring(0, 4);

            int asc = 55;
            StringBuilder builder = new StringBuilder();
            foreach (char c in bank)
            {
                int v;
                if (char.IsLetter(c))
                    v = (int)c - asc;
                else
                    v = int.Parse(c.ToString());

                builder.Append(v);
            }

            string checkSumString = builder.ToString();
            // Reduces the digit string one digit at a time: each step multiplies the remainder by
            // 10, adds the next digit and takes mod 97. The running value never exceeds 969, so an
            // int does not overflow however long the IBAN is.
            int checksum = int.Parse(checkSumString.Substring(0, 1));

            for (int i = 1; i < checkSumString.Length; i++)
            {
                int v = int.Parse(checkSumString.Substring(i, 1));

                checksum *= 10;
                checksum += v;
                checksum %= 97;
            }

            return checksum == 1;
        }
        /// <summary>
        /// Checks a 21-digit account number. The first 19 digits are folded mod 97, and the
        /// expected check is 98 minus the result shifted by another factor of 10. It must equal the
        /// last two digits, so with nineteen zeros the remainder is 0 and the check digits must be
        /// "98".
        /// </summary>
        public static bool NibIsValid(string nib)
        {
            Regex nibRegex = new Regex(@"^\d{21}$", RegexOptions.Compiled);

            if (string.IsNullOrEmpty(nib))
                return false;

            if (!nibRegex.IsMatch(nib))
                return false;

            int checksum = 0;

            for (int i = 0; i < 19; i++)
            {
                checksum +=
                    Convert.ToInt32(nib[i].ToString(CultureInfo.InvariantCulture));
                checksum *= 10;
                checksum %= 97;
            }

            checksum = 98 - ((checksum * 10) % 97);

            // The computed check ranges from 2 to 98, and the "00" format keeps the leading zero
            // for values below 10.
            return nib.Substring(19).Equals(checksum.ToString("00"));
        }
        /// <summary>
        /// Weighted mod-11 check on a 9-character tax number whose first digit is 1, 2, 5, 6 or 9.
        /// Digits 0 to 7 get weights 9 down to 2, and the check is 11 minus the remainder of the
        /// sum. It must match the ninth digit.
        /// </summary>
        private static bool validarContrib(string Contrib)
        {
            bool passed = false;

            string[] chars = new string[9];

            string readd = null;
            int mod = 0;
            long total = 0;

            // The input must have at least nine characters, because they are read before the
            // length is tested.
            chars[0] = Convert.ToString(Contrib[0]);
            chars[1] = Convert.ToString(Contrib[1]);
            chars[2] = Convert.ToString(Contrib[2]);
            chars[3] = Convert.ToString(Contrib[3]);
            chars[4] = Convert.ToString(Contrib[4]);
            chars[5] = Convert.ToString(Contrib[5]);
            chars[6] = Convert.ToString(Contrib[6]);
            chars[7] = Convert.ToString(Contrib[7]);
            chars[8] = Convert.ToString(Contrib[8]);

            if (Contrib.Length == 9)
            {
                readd = chars[0];
                if (chars[0] == "1" || chars[0] == "2" || chars[0] == "5" || chars[0] == "6" || chars[0] == "9")
                {
                    // Worked example for "123456789": 1*9+2*8+3*7+4*6+5*5+6*4+7*3+8*2 = 156, 156 %
                    // 11 = 2, and 11 - 2 = 9, which matches the last digit, so it passes.
                    total = Convert.ToInt32(readd) * 9;
                    for (mod = 2; mod <= 8; mod++)
                    {
                        total = total + (Convert.ToInt32(chars[mod - 1]) * (10 - mod));
                    }
                    // A remainder of 0 or 1 would give 11 or 10; both become check digit 0.
                    total = 11 - (total % 11);
                    if (!(total < 10))
                       total = 0;
                    if (total == Convert.ToInt32(chars[8]))
                        passed = true;
                }
            }
            return passed;
        }
        /// <summary>
        /// Same weighted mod-11 check as validarContrib, but it first requires digits only and also
        /// allows a leading 8. It compares the computed check with the last digit as text.
        /// </summary>
        private static bool IsValidNIF(string nif)
        {

            if (Regex.IsMatch(nif, "^[0-9]+$"))
            {
                if (nif.Length == 9)
                {
                    var primeiro = nif[0];

                    if (primeiro.Equals('1') || primeiro.Equals('2') || primeiro.Equals('5') || primeiro.Equals('6') || primeiro.Equals('8') || primeiro.Equals('9'))
                    {
                        var total = Convert.ToInt32(primeiro.ToString()) * 9;

                        for (var i = 2; i <= 8; i++)
                        {
                            total = total + (Convert.ToInt32(nif[i - 1].ToString()) * (10 - i));
                        }

                        total = 11 - (total % 11);

                        if (!(total < 10))
                        {
                            total = 0;
                        }

                        if (total.ToString() == nif[8].ToString())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns 0 when a required value is missing or invalid, and 2 when Principal already
        /// holds a customer with the same code, NIF or e-mail. It returns 1 after filling defaults
        /// and derived fields, and only that case sets mValidado for Guardar. Defaults are written
        /// to the backing fields directly, so they skip the setters' checks.
        /// </summary>
        public byte podeGuardar()
        {
            byte ret = 0;

            // An empty code returns 0 without setting UltimoErro, so the caller may still see an
            // older message.
            if (string.IsNullOrEmpty(mCodigoCliente))
                return 0;

            int vCodCli;
            // A numeric code is required even when ClienteNumSeq is true, and this parse lets
            // Guardar convert the code with Convert.ToInt32.
            bool isNumeric = Int32.TryParse(mCodigoCliente, out vCodCli);
            if (!isNumeric)
            {
                UltimoErro = "Código de cliente não é numérico " + mCodigoCliente;
                return 0;
            }

            // Duplicate checks run in order: code, NIF, then e-mail. The first match returns 2,
            // and the later checks are not tried.
            if (Principal.existeCliente(mCodigoCliente))
            {
                UltimoErro = "Cliente " + mCodigoCliente + " já existe no ERP";
                return 2;
            }

            if (!string.IsNullOrEmpty(mNumeroContribuinte))
            {
                if (Principal.existeClienteNif(mNumeroContribuinte))
                {
                    UltimoErro = "Cliente com o NIF " + mNumeroContribuinte + " já existe no ERP";
                    return 2;
                }
            }
            if (!string.IsNullOrEmpty(mEMail))
            {
                if (Principal.existeClienteMail(mEMail))
                {
                    UltimoErro = "Cliente com o e-mail " + mEMail + " já existe no ERP";
                    return 2;
                }
            }

            // Name, address and postal code are the only required fields. Every code below falls
            // back to a Principal default instead.
            if (string.IsNullOrEmpty(mNome))
            {
                UltimoErro = "Nome do Cliente não indicado";
                return 0;
            }

            if (string.IsNullOrEmpty(mMorada))
            {
                UltimoErro = "Morada do Cliente não indicado";
                return 0;
            }

            if (string.IsNullOrEmpty(mCodigoPostal))
            {
                UltimoErro = "Código Postal do Cliente não indicado";
                return 0;
            }

            // Each empty text code or zero numeric code takes its Principal default. Some defaults
            // come from properties named with "Opt", and those may themselves be empty or zero.
            if (string.IsNullOrEmpty(mCodigoActividade))
                mCodigoActividade = Principal.DefCodigoActividade;

            if (string.IsNullOrEmpty(mCodigoAreaComercial))
                mCodigoAreaComercial = Principal.DefCodigoAreaComercial;

            if (string.IsNullOrEmpty(mCodigoClassificacaoCliente))
                mCodigoClassificacaoCliente = Principal.DefCodigoClassificacaoCliente;

            if (mCodigoConcelho == 0)
                mCodigoConcelho = Principal.DefCodigoConcelho;

            if (string.IsNullOrEmpty(mCodigoCondicaoPagamento))
                mCodigoCondicaoPagamento = Principal.DefCodigoCondicaoPagamento;

            if (mCodigoDelegacao == 0)
                mCodigoDelegacao = Principal.DefCodigoDelegacao;

            if (string.IsNullOrEmpty(mCodigoGrupoCliente))
                mCodigoGrupoCliente = Principal.DefCodigoGrupoCliente;

            if (string.IsNullOrEmpty(mCodigoIdioma))
                mCodigoIdioma = Principal.DefCodigoIdioma;

            if (string.IsNullOrEmpty(mCodigoMeioExpedicao))
                mCodigoMeioExpedicao = Principal.DefCodigoMeioExpedicaoOpt;

            if (string.IsNullOrEmpty(mCodigoMoeda))
                mCodigoMoeda = Principal.DefCodigoMoeda;

            if (mCodigoPais == 0)
                mCodigoPais = Principal.DefCodigoPais;

            if (mCodigoPoc == 0)
                mCodigoPoc = Principal.DefCodigoPocOpt;

            if (mCodigoPrecario == 0)
                mCodigoPrecario = Principal.DefCodigoPrecario;

            if (string.IsNullOrEmpty(mCodigoVendedor))
                mCodigoVendedor = Principal.DefCodigoVendedor;

            // The separate postal parts win over CodigoPostal when both are filled. The locality
            // comes from the second part only if none was set.
            if (!string.IsNullOrEmpty(CodigoPostalNum) && !string.IsNullOrEmpty(CodigoPostalLoc))
            {
                mCodigoPostal = CodigoPostalNum + " " + CodigoPostalLoc;
                if (string.IsNullOrEmpty(mLocalidade))
                    mLocalidade = CodigoPostalLoc;
            }

            // Locality is never left empty; the fixed text "Desconhecido" is used instead.
            if (string.IsNullOrEmpty(mLocalidade))
                mLocalidade = "Desconhecido";

            // The NIB parts come from the last 21 characters, whatever the IBAN's prefix. For a
            // 25-character IBAN: bank is characters 4-7, branch 8-11, account 12-22 and check
            // digits 23-24. These overwrite any NIB parts set earlier.
            if (!string.IsNullOrEmpty(mIBAN) && mIBAN.Length >= 21)
            {
                mNIBBanco = mIBAN.Substring(mIBAN.Length - 21, 4);
                mNIBBalcao = mIBAN.Substring(mIBAN.Length - 17, 4);
                mNIBConta = mIBAN.Substring(mIBAN.Length - 13, 11);
                mNIBCheckDigito = mIBAN.Substring(mIBAN.Length - 2, 2);
            }

            // Exactly one of these two tests applies, because the limit setters accept only
            // positive values and the defaults are 0. Any positive limit gives 2, and none gives
            // 1, replacing whatever the caller set.
            if (mMaximoContaCorrente > 0 || mMaximoDiasAtraso > 0 || mMaximoSaldo > 0 || mMaximoTotalDocumento > 0)
                SituacaoCredito = 2;

            if (mMaximoContaCorrente == 0 && mMaximoDiasAtraso == 0 && mMaximoSaldo == 0 && mMaximoTotalDocumento == 0)
                SituacaoCredito = 1;

            // A country code below 500 and a NIF whose first character is '5' set the taxable flag
            // to 1. Otherwise the caller's value stays, which is 2 if it was never set.
            if (mCodigoPais < 500 && !string.IsNullOrEmpty(mNumeroContribuinte))
            {
                if (mNumeroContribuinte.Substring(0, 1).Equals("5"))
                    mSujeitoPassivoIva = 1;
            }

            if (mSujeitoPassivoIva == 1)
            {
                if (string.IsNullOrEmpty(mLocalidade))
                    mLocalidade = "Desconhecido";

                if (string.IsNullOrEmpty(mNome) || string.IsNullOrEmpty(mMorada) || string.IsNullOrEmpty(mCodigoPostal))
                {
                    UltimoErro = "Cliente tem que ter nome, morada, localidade, código postal preenchido";
                }
            }

            // Any stored exemption reason forces the exemption flag to true, overriding a caller's
            // 0.
            if (!string.IsNullOrEmpty(mMotivoIsencaoIva))
                mEIsentoIva = 1;

            // Reached only when Principal.DefCodigoDelegacao was also 0; delegation 1 is then
            // used.
            if (mCodigoDelegacao == 0)
                mCodigoDelegacao = 1;

            ret = 1;
            mValidado = true;
            return ret;
        }
        /// <summary>
        /// Writes the validated fields to the COM client object and saves it. It returns 2 when
        /// podeGuardar has not returned 1 since the last iniPropriedades, and otherwise 1.
        /// </summary>
        public byte Guardar()
        {
            byte ret = 0;

            if (!mValidado)
                return 2;

            // InserirNovo comes first so the assignments below fill a new record and not the one
            // left by a previous Guardar.
            ClienteApi.InserirNovo();
            // The conversion cannot fail here, because podeGuardar already parsed this code as an
            // Int32 before setting mValidado.
            if (!ClienteNumSeq)
                ClienteApi.CodigoCliente = Convert.ToInt32(mCodigoCliente);

            ClienteApi.Nome = mNome;
            ClienteApi.CodigoMoeda = mCodigoMoeda;
            ClienteApi.CodigoPais = mCodigoPais;
            ClienteApi.Morada = mMorada;
            ClienteApi.Localidade = mLocalidade;
            ClienteApi.CodigoPostal = mCodigoPostal;
            ClienteApi.NumeroContribuinte = mNumeroContribuinte;
            // Only 0 or 1 reach the API as false or true; 2 leaves the API's own value.
            if (mSujeitoPassivoIva < 2)
                ClienteApi.SujeitoPassivoIva = (mSujeitoPassivoIva == 1);
            ClienteApi.Telefone = mTelefone;
            ClienteApi.AnotacoesParaDocumentosVenda = mAnotacoesParaDocumentosVenda;
            ClienteApi.CodigoActividade = mCodigoActividade;
            ClienteApi.CodigoAreaComercial = mCodigoAreaComercial;
            ClienteApi.CodigoClassificacaoCliente = mCodigoClassificacaoCliente;
            ClienteApi.CodigoConcelho = mCodigoConcelho;
            ClienteApi.CodigoCondicaoPagamento = mCodigoCondicaoPagamento;
            ClienteApi.CodigoDelegacao = mCodigoDelegacao;
            // Empty optional values are skipped so the API keeps whatever InserirNovo put there.
            if (!string.IsNullOrEmpty(mCodigoDescontoLinha))
                ClienteApi.CodigoDescontoLinha = mCodigoDescontoLinha;
            ClienteApi.CodigoGrupoCliente = mCodigoGrupoCliente;
            ClienteApi.CodigoIdioma = mCodigoIdioma;
            ClienteApi.CodigoMeioExpedicao = mCodigoMeioExpedicao;
            if (mCodigoPoc > 0)
                ClienteApi.CodigoPoc = mCodigoPoc;
            ClienteApi.CodigoPrecario = mCodigoPrecario;
            ClienteApi.CodigoVendedor = mCodigoVendedor;
            ClienteApi.DescontoCabecalhoFactura = mDescontoCabecalhoFactura;
            ClienteApi.DescontoCabecalhoVendaDinheiro = mDescontoCabecalhoVendaDinheiro;
            if (mEIsentoEcoTaxas < 2)
                ClienteApi.EIsentoEcoTaxas = (mEIsentoEcoTaxas == 1);
            if (mEIsentoIva < 2)
                ClienteApi.EIsentoIva = (mEIsentoIva == 1);
            if (mTemActividadeIvaTxRed < 2)
                ClienteApi.TemActividadeIvaTxRed = (mTemActividadeIvaTxRed == 1);
            ClienteApi.EMail = mEMail;
            if (mEmiteAvisosVencimento < 2)
                ClienteApi.EmiteAvisosVencimento = (mEmiteAvisosVencimento == 1);
            if (mEPotencialCliente < 2)
                ClienteApi.EPotencialCliente = (mEPotencialCliente == 1);
            if (mESujeitoPassivoIva < 2)
                ClienteApi.ESujeitoPassivoIva = (mESujeitoPassivoIva == 1);
            ClienteApi.Fax = mFax;
            if (!string.IsNullOrEmpty(mIBAN))
                ClienteApi.IBAN = mIBAN;
            if (mInactivo < 2)
                ClienteApi.Inactivo = (mInactivo == 1);

            // Value 1, which podeGuardar picks when no limit is set, becomes 0 before the switch,
            // so no case matches and the API keeps its own credit status. Value 2 maps to
            // sgLimitado. Values 3 and 4 can only be present if a caller sets SituacaoCredito
            // after podeGuardar.
            if (mSituacaoCredito == 1)
                mSituacaoCredito = 0;

            switch (mSituacaoCredito)
            {
                case 1:
                    ClienteApi.SituacaoCredito = sgSituacaoCredito_0801001.sgIlimitado;
                    break;
                case 2:
                    ClienteApi.SituacaoCredito = sgSituacaoCredito_0801001.sgLimitado;
                    break;
                case 3:
                    ClienteApi.SituacaoCredito = sgSituacaoCredito_0801001.sgNaoEntrega;
                    break;
                case 4:
                    ClienteApi.SituacaoCredito = sgSituacaoCredito_0801001.sgCancelado;
                    break;
            }

            // The limits are written even at 0, unlike most optional fields above.
            ClienteApi.MaximoContaCorrente = mMaximoContaCorrente;
            ClienteApi.MaximoDiasAtraso = mMaximoDiasAtraso;
            ClienteApi.MaximoSaldo = mMaximoSaldo;
            ClienteApi.MaximoTotalDocumento = mMaximoTotalDocumento;
            ClienteApi.MotivoIsencaoIva = mMotivoIsencaoIva;
            // Each NIB part is written only when non-empty. It comes either from the caller or
            // from podeGuardar's split of the IBAN.
            if (!string.IsNullOrEmpty(mNIBBanco))
                ClienteApi.NIBBanco = mNIBBanco;
            if (!string.IsNullOrEmpty(mNIBBalcao))
                ClienteApi.NIBBalcao = mNIBBalcao;
            if (!string.IsNullOrEmpty(mNIBConta))
                ClienteApi.NIBConta = mNIBConta;
            if (!string.IsNullOrEmpty(mNIBCheckDigito))
                ClienteApi.NIBCheckDigito = mNIBCheckDigito;
            ClienteApi.Observacoes = mObservacoes;
            if (mPermiteEncomendasDoutraDelegacao < 2)
                ClienteApi.PermiteEncomendasDoutraDelegacao = (mPermiteEncomendasDoutraDelegacao == 1);
            if (mPermiteMovimentosDoutrasAreasComerciais < 2)
                ClienteApi.PermiteMovimentosDoutrasAreasComerciais = (mPermiteMovimentosDoutrasAreasComerciais == 1);
            if (mPermiteRecebimentosDoutraDelegacao < 2)
                ClienteApi.PermiteRecebimentosDoutraDelegacao = (mPermiteRecebimentosDoutraDelegacao == 1);
            if (mPermiteVendasDoutraDelegacao < 2)
                ClienteApi.PermiteVendasDoutraDelegacao = (mPermiteVendasDoutraDelegacao == 1);

            // The flag asks the API to ignore the user's permissions.
            bool ignoraPermissoes = true;
            // Gravar takes its flag by reference, so it must be passed as a variable and not as a
            // literal.
            ClienteApi.Gravar(ref ignoraPermissoes);

            // Returns 1 once Gravar completes without an exception. mValidado stays true
            // afterwards, so another Guardar runs without a new podeGuardar.
            ret = 1;
            return ret;
        }
    }
}
